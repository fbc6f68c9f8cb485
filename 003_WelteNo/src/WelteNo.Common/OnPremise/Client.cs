/*
 * Calls a JSON-over-HTTP service hosted under the site URL. Each public call goes through
 * ExecuteMethod(string, object), which posts the serialized payload with a bearer token and
 * returns the response content, or throws HweException on a non-success status. The caller then
 * reads the body as a string and pulls out one property named after the call plus "Result". The
 * only shared state is the site URI, the token and the base address, all fixed in the constructor.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common.DocumentConversion;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WelteNo.Common.OnPremise
{
    public class Client : IWordAutomationClient
    {
        protected readonly string accessToken;
        protected const string ServicePath = "_vti_bin/HWE2013/sharepoint.svc";
        protected readonly string baseAddress;

        public Client(Uri siteUrl, string accessToken)
        {
            Uri = siteUrl ?? throw new ArgumentNullException(nameof(siteUrl));
            this.accessToken = accessToken ?? throw new ArgumentNullException(nameof(accessToken));
            // Trailing slashes are trimmed and added back, so a site URL ending in "/sites/a/" or
            // "/sites/a" both give ".../sites/a/_vti_bin/HWE2013/sharepoint.svc/", ready for a
            // method path to be appended.
            baseAddress = Uri.ToString().TrimEnd('/') + "/" + ServicePath.TrimEnd('/') + "/";
        }

        public Uri Uri { get; }

        public async Task<Guid> StartConversionJob(StartConversionSettings settings)
        {
            // Because the anonymous object wraps the argument, the request body is {"settings":
            // ...}. The response is read as {"StartConversionJobResult": "<guid>"}, and the
            // template object only supplies the shape for Json.NET.
            var resultString = await (await ExecuteMethod("/ConversionJob", new { settings })).ReadAsStringAsync();
            var anonymousResult = new { StartConversionJobResult = Guid.Empty };
            anonymousResult = JsonConvert.DeserializeAnonymousType(resultString, anonymousResult);
            return anonymousResult.StartConversionJobResult;
        }

        public async Task<string> ConversionJobStatus(string siteUrl, Guid jobId)
        {
            // The body carries both siteUrl and jobId as named properties, and the status comes
            // back as a string under ConversionJobStatusResult.
            var resultString = await (await ExecuteMethod("/ConversionJob/Status", new { siteUrl, jobId })).ReadAsStringAsync();
            var anonymousResult = new { ConversionJobStatusResult = string.Empty };
            anonymousResult = JsonConvert.DeserializeAnonymousType(resultString, anonymousResult);
            return anonymousResult.ConversionJobStatusResult;
        }

        public async Task<IEnumerable<string>> ConversionJobErrors(string siteUrl, Guid jobId)
        {
            var resultString = await (await ExecuteMethod("/ConversionJob/Errors", new { siteUrl, jobId })).ReadAsStringAsync();
            var anonymousResult = new { ConversionJobErrorsResult = new string[0] };
            anonymousResult = JsonConvert.DeserializeAnonymousType(resultString, anonymousResult);
            return anonymousResult.ConversionJobErrorsResult;
        }

        protected async Task<T> ExecuteMethod<T>(string method, object payload)
        {
            // The body is parsed without a fixed type and indexed by method + "Result", so "Pang"
            // reads "PangResult". The dynamic value is converted to T on return.
            dynamic anonymousResult = JsonConvert.DeserializeObject(await (await ExecuteMethod(method, payload)).ReadAsStringAsync());
            return anonymousResult[method + "Result"];
        }

        protected async Task<HttpContent> ExecuteMethod(string method, object payload)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                    "Bearer", accessToken);
                var body = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
                // The leading slash of the method is trimmed, so "/ConversionJob/Status" joins the
                // base address without a doubled slash.
                var response = await httpClient.PostAsync(baseAddress + method.TrimStart('/'), body);
                if (!response.IsSuccessStatusCode)
                {
                    var strErr = await response.Content.ReadAsStringAsync();
                    var message = strErr;
                    // If the error body is not JSON the parse throws, the exception is swallowed,
                    // and the raw body is used as the exception message.
                    try
                    {
                        var anonymousError = new { error_description = "" };
                        message = JsonConvert.DeserializeAnonymousType(strErr, anonymousError).error_description;
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                    throw new HweException(message);
                }

                return response.Content;
            }
        }

        public async Task<int> Pang(string payload)
        {
            // Posts {"payload": ...} and reads the integer under "PangResult" through the generic
            // overload.
            return await ExecuteMethod<int>("Pang", new { payload });
        }
    }
}
