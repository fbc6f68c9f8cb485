using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Newtonsoft.Json;

namespace WelteNo
{
    public abstract partial class DirectActionWF<T, V>
    {
        /// <summary>
        /// Signs in to the site at a URL: with the action's login/password or token container, else with the saved
        /// login/password, the saved SharePoint token (allowToken) or the auto logon token (allowAutoLogon).
        /// </summary>
        protected Task<SPAuthenticationResult> Authenticate(string loginPassSharePoint, string tokenOrLoginPass, bool allowAutoLogon,
            string tokenSharePoint, string tokenSPAutoLogon, string url, bool allowToken)
        {
            var uri = new Uri(url);
            var context = string.IsNullOrWhiteSpace(tokenOrLoginPass)
                ? GetClientContextByTokenOrLoginPass(uri, allowToken ? tokenSharePoint : null, loginPassSharePoint, allowAutoLogon ? tokenSPAutoLogon : null)
                : GetClientContext(url, tokenOrLoginPass);
            return Task.FromResult(new SPAuthenticationResult(context, GetCookieContainerForUrlByLoginAndPass(uri, loginPassSharePoint)));
        }

        /// <summary>
        /// Sends a JSON body to SharePoint's REST API with the sign-in's cookies and credentials and reads the answer;
        /// a failure gives its message, or a body shaped by errorBody.
        /// </summary>
        protected Result<TOutput> PostToApiJson<TOutput>(SPAuthenticationResult authentication, string url, object body, HttpMethod method,
            Func<string, object> errorBody, Func<string, Task<TOutput>> readOutput)
        {
            try
            {
                using (var handler = new HttpClientHandler { CookieContainer = authentication.CookieContainer, Credentials = authentication.Context.Credentials })
                using (var client = new HttpClient(handler))
                using (var request = new HttpRequestMessage(method, url))
                {
                    request.Headers.Accept.ParseAdd("application/json;odata=verbose");
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    var response = client.SendAsync(request).GetAwaiter().GetResult();
                    var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    return response.IsSuccessStatusCode
                        ? Result<TOutput>.Success(readOutput(content).GetAwaiter().GetResult())
                        : Result<TOutput>.Failure(content);
                }
            }
            catch (Exception ex)
            {
                WriteToServerLog(ex);
                return Result<TOutput>.Failure(JsonConvert.SerializeObject(errorBody(ex.Message)));
            }
        }

        /// <summary>
        /// JSON read into the shape of a template object.
        /// </summary>
        protected TShape JsonToObject<TShape>(string json, TShape template)
        {
            return JsonConvert.DeserializeAnonymousType(json, template);
        }
    }
}
