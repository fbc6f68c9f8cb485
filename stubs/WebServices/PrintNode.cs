// Stand-in for the PrintNode API (https://api.printnode.com), which these machines cannot reach. Its account has one
// printer: id 1, named "Office", online. Any Basic key that is not empty is an account key; each key sees only the
// print jobs it submitted. GET printers, GET printers/{id}, POST printjobs (201 and the job's id), GET printjobs/{id}
// (the job as held: printer, title, contentType, source, options, the document's bytes as base64 content, state "new":
// no computer of the account takes the job), DELETE printjobs/{id}. Errors answer {"code":…,"message":…}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class PrintNode : WebService
    {
        private static readonly JObject[] printers =
        {
            new JObject { ["id"] = 1, ["name"] = "Office", ["description"] = "Office printer", ["state"] = "online" }
        };

        private readonly Dictionary<string, Dictionary<int, JObject>> jobsByKey = new Dictionary<string, Dictionary<int, JObject>>();
        private int lastJobId;

        public override ServiceResponse Handle(ServiceRequest request)
        {
            var authorization = request.Headers["Authorization"] ?? "";
            var key = authorization.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))) : "";
            if (key.Length == 0)
                return Error(401, "Unauthorized", "The API key is missing.");
            Dictionary<int, JObject> jobs;
            if (!jobsByKey.TryGetValue(key, out jobs))
                jobsByKey[key] = jobs = new Dictionary<int, JObject>();

            var route = request.Method + " " + string.Join("/", request.Segments.Select((segment, index) => index == 0 ? segment : "{id}"));
            int id;
            int.TryParse(request.Segments.ElementAtOrDefault(1), out id);
            switch (route)
            {
                case "GET printers":
                    return ServiceResponse.Json(printers);
                case "GET printers/{id}":
                    var printer = printers.FirstOrDefault(p => (int)p["id"] == id);
                    return printer == null ? Error(404, "NotFound", $"Printer {request.Segments[1]} not found.") : ServiceResponse.Json(new[] { printer });
                case "POST printjobs":
                    return Submit((JObject)request.Json, jobs);
                case "GET printjobs/{id}":
                    return jobs.ContainsKey(id) ? ServiceResponse.Json(new[] { jobs[id] }) : JobNotFound(request);
                case "DELETE printjobs/{id}":
                    return jobs.Remove(id) ? ServiceResponse.Json(new[] { id }) : JobNotFound(request);
                default:
                    return Error(404, "NotFound", $"No endpoint {route}.");
            }
        }

        private ServiceResponse Submit(JObject job, Dictionary<int, JObject> jobs)
        {
            var printer = printers.FirstOrDefault(p => (int)p["id"] == (int?)job["printerId"]);
            if (printer == null)
                return Error(400, "BadRequest", $"Printer {job["printerId"]} not found.");
            if ((string)job["contentType"] != "pdf_base64")
                return Error(400, "BadRequest", "This stand-in takes pdf_base64 content only.");
            var held = new JObject
            {
                ["id"] = ++lastJobId,
                ["printer"] = printer,
                ["title"] = job["title"],
                ["contentType"] = job["contentType"],
                ["source"] = job["source"],
                ["options"] = job["options"],
                ["content"] = Convert.FromBase64String((string)job["content"]),
                ["state"] = "new",
                ["createTimestamp"] = DateTime.UtcNow
            };
            jobs[lastJobId] = held;
            return ServiceResponse.Json(lastJobId, 201);
        }

        private static ServiceResponse JobNotFound(ServiceRequest request)
        {
            return Error(404, "NotFound", $"Print job {request.Segments[1]} not found.");
        }

        private static ServiceResponse Error(int status, string code, string message)
        {
            return ServiceResponse.Json(new { code, message }, status);
        }
    }
}
