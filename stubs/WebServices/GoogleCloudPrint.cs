// Stand-in for Google Cloud Print (https://www.google.com/cloudprint), which these machines cannot reach. It takes the
// access tokens that the maker's token services (TokenServices) issue, as "Authorization: OAuth …" (the client's
// scheme) or Bearer. Its account has one printer: id "office", named "Office", idle and online. POST printer, search
// (by display name), submit, job and deletejob with multipart/form-data fields answer {"success":…,"message":…} with
// the printers or the job; a submitted job (a dataUrl content) is held with its printer, title, content type, the
// document's bytes as base64 content and its ticket, QUEUED (no printer takes it), until deletejob.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class GoogleCloudPrint : WebService
    {
        private static readonly JObject[] printers =
        {
            new JObject { ["id"] = "office", ["name"] = "Office", ["displayName"] = "Office", ["uiState"] = new JObject { ["summary"] = "IDLE" }, ["connectionStatus"] = "ONLINE" }
        };

        private readonly Dictionary<string, JObject> jobs = new Dictionary<string, JObject>();

        public override ServiceResponse Handle(ServiceRequest request)
        {
            var authorization = request.Headers["Authorization"] ?? "";
            if (authorization.StartsWith("OAuth "))
                request.Headers["Authorization"] = "Bearer " + authorization.Substring(6);
            if (!TokenServices.Accepts(request))
                return ServiceResponse.Json(new { message = "The access token is missing or was not issued by the token service." }, 403);
            if (request.Method != "POST" || request.Segments.Length != 1)
                return ServiceResponse.Json(new { message = "No such interface." }, 404);

            var fields = Fields(request);
            var printer = printers.FirstOrDefault(p => (string)p["id"] == fields["printerid"]);
            JObject job;
            jobs.TryGetValue(fields["jobid"] ?? "", out job);
            switch (request.Segments[0])
            {
                case "printer":
                    return printer == null ? Failure("Printer not found.") : Success("Printer found.", "printers", new JArray(printer));
                case "search":
                    var query = fields["q"] ?? "";
                    return Success("Printers found.", "printers", new JArray(printers.Where(p => ((string)p["displayName"]).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)));
                case "submit":
                    return Submit(fields, printer);
                case "job":
                    return job == null ? Failure("Print job not found.") : Success("Print job found.", "job", job);
                case "deletejob":
                    return jobs.Remove(fields["jobid"] ?? "") ? Success("Print job deleted successfully.", "job", job) : Failure("Print job not found.");
                default:
                    return ServiceResponse.Json(new { message = "No such interface." }, 404);
            }
        }

        private ServiceResponse Submit(NameValueCollection fields, JObject printer)
        {
            if (printer == null)
                return Failure("Printer not found.");
            var content = Regex.Match(fields["content"] ?? "", "^data:([^;,]*);base64,(.*)$", RegexOptions.Singleline);
            if (fields["contentType"] != "dataUrl" || !content.Success)
                return Failure("The content must be a data URL (contentType dataUrl) in base64.");
            var job = new JObject
            {
                ["id"] = Guid.NewGuid().ToString(),
                ["printerid"] = printer["id"],
                ["title"] = fields["title"],
                ["contentType"] = content.Groups[1].Value,
                ["content"] = Convert.FromBase64String(content.Groups[2].Value),
                ["ticket"] = JObject.Parse(fields["ticket"] ?? "{}"),
                ["uiState"] = new JObject { ["summary"] = "QUEUED" },
                ["createTime"] = DateTime.UtcNow
            };
            jobs[(string)job["id"]] = job;
            return Success("Print job added.", "job", job);
        }

        /// <summary>
        /// The fields of a multipart/form-data body, by name (null for a field that is not there).
        /// </summary>
        private static NameValueCollection Fields(ServiceRequest request)
        {
            var fields = new NameValueCollection();
            var boundary = Regex.Match(request.ContentType, "boundary=\"?([^\";]+)").Groups[1].Value;
            foreach (var part in request.Text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                var headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var name = Regex.Match(headersEnd < 0 ? "" : part.Substring(0, headersEnd), "name=\"?([^\";\r\n]+)");
                if (name.Success)
                    fields[name.Groups[1].Value] = part.Substring(headersEnd + 4, part.Length - headersEnd - 6);
            }
            return fields;
        }

        private static ServiceResponse Success(string message, string name, JToken value)
        {
            return ServiceResponse.Json(new JObject { ["success"] = true, ["message"] = message, [name] = value });
        }

        private static ServiceResponse Failure(string message)
        {
            return ServiceResponse.Json(new { success = false, message });
        }
    }
}
