/*
 * Runs one action request from end to end. Run records the action for the request, checks the
 * licence flag the request carried and restores the instance's stored properties, then calls
 * ActionBody. It returns an output with the log attached whether the action succeeded or failed.
 * The context overrides pick credentials in order: a login/password container, then the subject of
 * a SharePoint or auto logon token, then the request's user id.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common.Security;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;

namespace FenmeBex.Activities.Common.HWE2013
{
    /// <summary>
    /// Base of the actions served by the actions web application for SharePoint 2013/2016: the licence comes from the
    /// farm (hp-licensed), the user from its claim (hp-userid), the store lives in the running program.
    /// </summary>
    public abstract partial class DirectActionWF<T, V> : CommonActionWF, IDirectActionWF
        where T : WFActionInput, new()
        where V : WFActionOutput, new()
    {
        private readonly IWFStateStore stateStore;

        protected DirectActionWF(T input) : base(input)
        {
            Input = input;
            // Keyed by the input's instance id, so the actions of one workflow instance share
            // stored values.
            stateStore = new WFStateStore(this, input.InstanceWfId);
        }

        protected override IWFStateStore StateStore
        {
            get { return stateStore; }
        }

        /// <summary>
        /// The farm hands out no encrypted containers, so there is nothing to decrypt them with.
        /// </summary>
        protected override IWFActionDecription ActionEncription
        {
            get { return null; }
        }

        protected abstract Task<V> ActionBody();

        public async Task<V> Run()
        {
            try
            {
                // Set first so helpers called while authenticating or in the body can reach this
                // action.
                ActionRequestContext.Action = this;
                await Authentication();
                if (!await Authorization())
                    throw new HweException("The action is not licensed. Check the licence in Central Administration.");
                // Restored only after the licence check, so an unlicensed request never loads
                // state.
                RestoreStoreProperties();
                // A null body result counts as success, since WFActionOutput starts with Succeded
                // true.
                var output = await ActionBody() ?? new V();
                output.Log = Log;
                return output;
            }
            catch (Exception ex)
            {
                WriteToLog(ex);
                // Nothing escapes Run: the caller gets Succeded false and the exception's message.
                return new V { Succeded = false, Error = ex.Message, Log = Log };
            }
            finally
            {
                SendServerLog();
            }
        }

        #region Authentication

        protected override Task AuthenticationStage()
        {
            return Task.FromResult(0);
        }

        protected override Task<bool> AuthorizationStage()
        {
            // False unless the request set it, since an unset AsyncLocal<bool> reads false.
            return Task.FromResult(ActionRequestContext.Licensed);
        }

        #endregion

        #region SharePoint contexts

        public ClientContext GetClientContext(string url, string tokenOrLoginPass)
        {
            return GetClientContextByTokenOrLoginPass(string.IsNullOrWhiteSpace(url) ? TargetUri : new Uri(TargetUri, url), (ISPWF)this, tokenOrLoginPass);
        }

        protected override ClientContext GetClientContext(Uri targetUri, string refreshToken)
        {
            // The refresh token stands in for the SharePoint token, with no login/password or auto
            // logon token.
            return GetClientContextByTokenOrLoginPass(targetUri, refreshToken, null, null);
        }

        /// <summary>
        /// A context that acts for the application itself.
        /// </summary>
        protected override ClientContext GetAppClientContext(Uri targetUri)
        {
            return new ClientContext(targetUri);
        }

        /// <summary>
        /// A context for the login/password container, else for the subject of the SharePoint token, else for the
        /// user the workflow runs for (auto logon).
        /// </summary>
        protected override ClientContext GetClientContextByTokenOrLoginPass(Uri url, string tokenSharePoint, string loginPassSharePoint, string tokenSPAutoLogon)
        {
            // A login/password container wins over any token.
            if (!string.IsNullOrWhiteSpace(loginPassSharePoint))
                return GetAdminClientContextByLoginPass(url, loginPassSharePoint);
            var token = !string.IsNullOrWhiteSpace(tokenSharePoint) ? tokenSharePoint : tokenSPAutoLogon;
            // E.g. with no login/password, an empty SharePoint token and an auto logon token whose
            // Subject is user1, the context acts as user1; with neither token it acts as the
            // hp-userid user.
            var userName = !string.IsNullOrWhiteSpace(token) ? GetTokenSubject(token) : ActionRequestContext.UserId;
            if (string.IsNullOrWhiteSpace(userName))
                throw new HweException("SharePoint credentials are not set. Use the SetAuthentication action.");
            // Only the user name is sent; the password is always empty.
            return new ClientContext(url) { Credentials = new NetworkCredential(userName, string.Empty) };
        }

        protected override ClientContext GetAdminClientContextByLoginPass(Uri adminUri, string adminLoginPassSharePoint)
        {
            return new ClientContext(adminUri) { Credentials = GetCredential(adminLoginPassSharePoint) };
        }

        protected override CookieContainer GetCookieContainerForUrlByLoginAndPass(Uri uri, string loginPassSharePoint)
        {
            return new CookieContainer();
        }

        protected override Uri GetDefaultAdminUri(Uri targetUri)
        {
            return new Uri(targetUri.GetLeftPart(UriPartial.Authority) + "/");
        }

        private static NetworkCredential GetCredential(string loginPass)
        {
            if (string.IsNullOrWhiteSpace(loginPass))
                throw new HweException("SharePoint login and password are not set. Use the SetAuthentication action.");
            // The text must be JSON with Login and Password fields.
            dynamic credentials = JsonConvert.DeserializeObject(loginPass);
            return new NetworkCredential((string)credentials.Login, (string)credentials.Password);
        }

        private static string GetTokenSubject(string token)
        {
            // Text that is not base64 throws FormatException here.
            dynamic model = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(Convert.FromBase64String(token)));
            return (string)model.Subject;
        }

        #endregion

        protected override void SendServerLog()
        {
            foreach (var line in ServerLog)
                Trace.TraceInformation(line);
            // Cleared so a later call does not trace the same lines again.
            ServerLog.Clear();
        }
    }
}
