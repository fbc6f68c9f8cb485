// Stand-in for Microsoft.SharePoint.Client (CSOM): the error the in-memory SharePoint raises at ExecuteQuery.
using System;

namespace Microsoft.SharePoint.Client
{
    public class ServerException : Exception
    {
        public ServerException(string message, string serverErrorTypeName, int serverErrorCode) : base(message)
        {
            ServerErrorTypeName = serverErrorTypeName;
            ServerErrorCode = serverErrorCode;
        }

        public string ServerErrorTypeName { get; private set; }

        public int ServerErrorCode { get; private set; }
    }
}
