// Stand-in for Microsoft.SharePoint (server object model): the server's error.
using System;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException(string message) : base(message)
        {
        }
    }
}
