using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;

namespace FenmeBex.Activities.Common
{
    public static partial class SpExtensions
    {
        /// <summary>
        /// Waits for an executed query; a refusal with the HTTP status given fails with statusMessage, any other
        /// SharePoint error with notFoundMessage.
        /// </summary>
        public static void CatchOnExecute(this Task<bool> query, string notFoundMessage, int statusCode, string statusMessage)
        {
            try
            {
                query.GetAwaiter().GetResult();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == (HttpStatusCode)statusCode)
            {
                throw new HweException(statusMessage, ex);
            }
            catch (ServerException ex)
            {
                throw new HweException(notFoundMessage, ex);
            }
        }

        /// <summary>
        /// Waits for an executed query; a failure is written to the trace with the message, and fails the action
        /// unless ignoreErrors.
        /// </summary>
        public static void CatchOnExecuteLog(this Task<bool> query, bool ignoreErrors, string message)
        {
            try
            {
                query.GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning(message + " " + ex);
                if (!ignoreErrors) throw new HweException(message + " " + ex.Message, ex);
            }
        }
    }
}
