/*
 * Calls the PrintNode REST API to list printers, read and delete print jobs and create new ones.
 * Each instance builds one HttpClient with a base address from the PrintNodeUrl setting and a
 * Basic credential from the API key, and every call reuses it. Each method sends a relative
 * request and reads the body. It deserializes the body only on the expected status code (200, or
 * 201 for creation). Any other status throws an Exception whose text ProccessError picks from the
 * body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Configuration;
using Newtonsoft.Json;

namespace WelteNo.Common.CloudPrinting.PrintNode
{
    using WelteNo.Common.CloudPrinting.PrintNode.Models;

    public class Client
    {
        /// <summary>
        /// Relative paths such as printers/5 resolve against BaseAddress, so a configured
        /// PrintNodeUrl that has a path must end in a slash, or its last segment is replaced.
        /// </summary>
        private HttpClient HttpClient { get; set; }

        public Client(string apiKey)
        {
            HttpClient = CreateClient(apiKey);
        }

        /// <summary>
        /// Create HttpClient for working with the PrintNode API
        /// </summary>
        /// <param name="apiKey"></param>
        private static HttpClient CreateClient(string apiKey)
        {
            HttpClient client = new HttpClient
            {
                BaseAddress = new Uri(ConfigurationManager.AppSettings["PrintNodeUrl"] ?? "https://api.printnode.com")
            };
            // The whole key, encoded with the platform default encoding, becomes the Basic
            // credential; no separate password part is appended.
            var authenticationBytes = System.Text.Encoding.Default.GetBytes(apiKey);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authenticationBytes));
            return client;

        }

        /// <summary>
        /// Picks the exception text in this order: the error field, else the message field, else
        /// the raw body. If the body is not JSON matching the template, deserialization fails
        /// quietly and the raw text is used.
        /// </summary>
        private async Task<Exception> ProccessError(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            var anonymousObject = new { error = "", code = "", message = "", raw = "" };
            try
            {
                anonymousObject = JsonConvert.DeserializeAnonymousType(content, anonymousObject);
            }
            catch { }
            if (!string.IsNullOrWhiteSpace(anonymousObject?.error))
            {
                return new Exception(anonymousObject?.error);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(anonymousObject?.message))
                {
                    return new Exception(anonymousObject?.message);
                }
            }
            return new Exception(content);
        }

        public async Task<Printer> GetPrinterById(int id)
        {
            var response = await HttpClient.GetAsync($"printers/{id}");

            var responseObject = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // The API answers with an array even for a single id, so the first element is
                // returned, or null when the array is empty.
                return JsonConvert.DeserializeObject<IEnumerable<Printer>>(responseObject).FirstOrDefault();
            }

            throw await ProccessError(response);
        }

        public async Task<IEnumerable<Printer>> GetPrinters()
        {
            var response = await HttpClient.GetAsync($"printers");

            var responseObject = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return JsonConvert.DeserializeObject<IEnumerable<Printer>>(responseObject);
            }

            throw await ProccessError(response);
        }

        public async Task<Job> GetJobById(int jobId)
        {

            var response = await HttpClient.GetAsync($"printjobs/{jobId}");

            var responseObject = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                // Same array-wrapped reply as GetPrinterById, so the first job or null is
                // returned.
                return JsonConvert.DeserializeObject<IEnumerable<Job>>(responseObject).FirstOrDefault();
            }

            throw await ProccessError(response);
        }

        public async Task DeleteJobById(int jobId)
        {

            var response = await HttpClient.DeleteAsync($"printjobs/{jobId}");

            var responseObject = await response.Content.ReadAsStringAsync();

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return;
            }

            throw await ProccessError(response);
        }

        public async Task<int> CreatePrintJob(JobDefinition job)
        {
            var jobString = new StringContent(JsonConvert.SerializeObject(job));
            var response = await HttpClient.PostAsync("printjobs", jobString);

            var responseObject = await response.Content.ReadAsStringAsync();

            // Creation is reported with 201 Created, and the body is just the new job id as a JSON
            // number.
            if (response.StatusCode == System.Net.HttpStatusCode.Created)
            {
                return JsonConvert.DeserializeObject<Int32>(responseObject);
            }

            throw await ProccessError(response);
        }

    }
}
