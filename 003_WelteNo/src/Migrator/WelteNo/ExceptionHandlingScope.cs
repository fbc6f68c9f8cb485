using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// Runs what an action queued on SharePoint and names the action, the site and the step in its error.
    /// </summary>
    public static class ExceptionHandlingScope
    {
        public static async Task TryCatchCSOMAsync(ClientContext context, IDirectActionWF action, string webUrl, string step)
        {
            try
            {
                await new RetryableClientQuery(context).ExecuteQueryAsync().ConfigureAwait(false);
            }
            catch (ServerException ex)
            {
                throw new HweException(string.Format("{0}: {1} failed at '{2}'. {3}", action.GetType().Name, step, webUrl, ex.Message), ex);
            }
        }
    }
}
