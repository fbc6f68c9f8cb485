// Stand-in for Yammer's REST API v1 (https://www.yammer.com/api/v1/), served under yammer/api/v1/: one network whose
// users, groups, pending attachments and messages are kept in memory. Every call needs "Authorization: Bearer …" with
// an access token of the maker's token service stand-in (auth/Yammer/AccessToken), else 401; errors come as
// {"response":{"stat":"error","message":…}}.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class Yammer : WebService
    {
        private readonly List<JObject> users = new List<JObject>();
        private readonly List<JObject> groups = new List<JObject>();
        private readonly List<JObject> messages = new List<JObject>();
        private readonly Dictionary<string, JObject> pendingAttachments = new Dictionary<string, JObject>();
        private int lastId;

        public override ServiceResponse Handle(ServiceRequest request)
        {
            if (!TokenServices.Accepts(request))
                return Error(401, "Token not found.");
            var path = request.Segments.Skip(2).ToArray();
            if (!request.Segments.Take(2).SequenceEqual(new[] { "api", "v1" }) || path.Length == 0)
                return Error(404, "No such API.");
            var id = path.Length > 1 ? path[1] : null;
            switch (request.Method + " " + path[0])
            {
                case "POST users":
                    var email = request.Form["email"];
                    if (string.IsNullOrEmpty(email) || FindUser(email) != null)
                        return Error(400, "Email is empty or already taken.");
                    var user = NewUser(email, "active");
                    user["activated_at"] = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss +0000");
                    return ServiceResponse.Json(Update(user, request.Form), 201);
                case "GET users":
                    user = FindUser(request.Query["email"]);
                    return id != "by_email.json" || user == null ? Error(404, "User not found.") : ServiceResponse.Json(new[] { user });
                case "PUT users":
                    user = users.FirstOrDefault(u => (string)u["id"] == id);
                    return user == null ? Error(404, "User not found.") : ServiceResponse.Json(Update(user, request.Form));
                case "DELETE users":
                    // DELETE always removes the user here, unlike Yammer, where DELETE suspends
                    // the user unless delete=true is given.
                    return users.RemoveAll(u => (string)u["id"] == id) == 0 ? Error(404, "User not found.") : ServiceResponse.Empty(200);
                case "POST invitations.json":
                    email = request.Form["email"];
                    if (string.IsNullOrEmpty(email))
                        return Error(400, "Email is empty.");
                    if (FindUser(email) == null)
                        NewUser(email, "pending");
                    return ServiceResponse.Empty(200);
                case "POST groups":
                    return CreateGroup(request.Form);
                case "PUT groups":
                    var group = groups.FirstOrDefault(g => (string)g["id"] == id);
                    return group == null ? Error(404, "Group not found.") : ServiceResponse.Json(SetGroup(group, request.Query));
                case "GET autocomplete":
                    var models = Regex.Match(request.Query["models"] ?? "", @"group:(\d+)");
                    var prefix = request.Query["prefix"] ?? "";
                    var found = groups.Where(g => ((string)g["full_name"]).StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
                    return ServiceResponse.Json(new { group = models.Success ? found.Take(int.Parse(models.Groups[1].Value)) : found.Take(0) });
                case "POST pending_attachments":
                    return UploadAttachment(request);
                case "POST messages.json":
                    return PostMessage(request.Form);
                case "GET messages.json":
                    // Every message is returned newest first, with no 20-message limit and no
                    // older_than or newer_than paging as Yammer has, and references is always
                    // empty.
                    return ServiceResponse.Json(new { messages = Enumerable.Reverse(messages), references = new object[0] });
            }
            return Error(404, "No such API.");
        }

        private static ServiceResponse Error(int status, string message)
        {
            return ServiceResponse.Json(new { response = new { stat = "error", message } }, status);
        }

        private long NextId()
        {
            return ++lastId;
        }

        private JObject FindUser(string email)
        {
            return users.FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
        }

        private JObject NewUser(string email, string state)
        {
            var user = new JObject
            {
                ["id"] = NextId(), ["type"] = "user", ["state"] = state, ["email"] = email,
                ["contact"] = new JObject { ["phone_numbers"] = new JArray(), ["im"] = new JObject() },
                ["previous_companies"] = new JArray(), ["schools"] = new JArray()
            };
            users.Add(user);
            return user;
        }

        /// <summary>
        /// Sets a user's properties as the form of POST/PUT users names them: department_name, work_telephone,
        /// mobile_telephone, im_provider, im_username, previous_companies[] and education[] ("a,b,c,start,end" each)
        /// land where GET shows them; any other name is kept as it is.
        /// </summary>
        private static JObject Update(JObject user, NameValueCollection form)
        {
            foreach (var key in form.AllKeys.Where(k => k != null))
            {
                var value = form[key];
                var contact = (JObject)user["contact"];
                switch (key)
                {
                    case "department_name":
                        user["department"] = value;
                        break;
                    case "work_telephone":
                    case "mobile_telephone":
                        var type = key.Substring(0, key.IndexOf('_'));
                        var phones = (JArray)contact["phone_numbers"];
                        phones.Where(p => (string)p["type"] == type).ToList().ForEach(p => p.Remove());
                        if (!string.IsNullOrEmpty(value))
                            phones.Add(new JObject { ["number"] = value, ["type"] = type });
                        break;
                    case "im_provider":
                    case "im_username":
                        contact["im"][key.Substring(3)] = value;
                        break;
                    case "previous_companies[]":
                        user["previous_companies"] = Records(form.GetValues(key), "employer", "position");
                        break;
                    case "education[]":
                        user["schools"] = Records(form.GetValues(key), "school", "degree");
                        break;
                    default:
                        user[key] = value;
                        break;
                }
            }
            return user;
        }

        private static JArray Records(string[] values, string name, string title)
        {
            var fields = new[] { name, title, "description", "start_year", "end_year" };
            return new JArray(values.Select(v => new JObject(v.Split(',').Zip(fields, (part, field) => new JProperty(field, part)))));
        }

        private ServiceResponse CreateGroup(NameValueCollection form)
        {
            var name = form["name"];
            if (string.IsNullOrEmpty(name) || groups.Any(g => string.Equals((string)g["full_name"], name, StringComparison.OrdinalIgnoreCase)))
                return Error(400, "Group name is empty or already taken.");
            var group = new JObject { ["id"] = NextId(), ["type"] = "group" };
            groups.Add(group);
            return ServiceResponse.Json(SetGroup(group, form), 201);
        }

        private static JObject SetGroup(JObject group, NameValueCollection values)
        {
            if (values["name"] != null)
            {
                group["full_name"] = values["name"];
                group["name"] = Regex.Replace(values["name"], @"\W", "").ToLowerInvariant();
            }
            if (values["description"] != null)
                group["description"] = values["description"];
            group["privacy"] = values["private"] == "true" ? "private" : "public";
            return group;
        }

        /// <summary>
        /// A multipart upload of one file ("attachment"), kept until a message takes it.
        /// </summary>
        private ServiceResponse UploadAttachment(ServiceRequest request)
        {
            var boundary = Regex.Match(request.ContentType, "boundary=\"?([^\";]+)").Groups[1].Value;
            var body = Encoding.GetEncoding("ISO-8859-1").GetString(request.Body);
            var part = Regex.Match(body, "--" + Regex.Escape(boundary) + "\r?\n(.*?)\r?\n\r?\n(.*?)\r?\n--" + Regex.Escape(boundary), RegexOptions.Singleline);
            var filename = Regex.Match(part.Groups[1].Value, "name=\"attachment\"; filename=\"([^\"]*)\"");
            if (boundary == "" || !filename.Success)
                return Error(400, "No attachment.");
            var attachment = new JObject
            {
                ["id"] = NextId(), ["type"] = "file", ["name"] = filename.Groups[1].Value, ["size"] = part.Groups[2].Length
            };
            pendingAttachments[(string)attachment["id"]] = attachment;
            return ServiceResponse.Json(attachment, 201);
        }

        private ServiceResponse PostMessage(NameValueCollection form)
        {
            var groupId = form["group_id"];
            if (string.IsNullOrEmpty(form["body"]))
                return Error(400, "The message body is empty.");
            if (groupId != null && !groups.Any(g => (string)g["id"] == groupId))
                return Error(404, "Group not found.");
            var attachments = new JArray();
            foreach (var key in form.AllKeys.Where(k => k != null && k.StartsWith("pending_attachment")))
            {
                JObject attachment;
                if (!pendingAttachments.TryGetValue(form[key], out attachment))
                    return Error(404, "Attachment not found.");
                pendingAttachments.Remove(form[key]);
                attachments.Add(attachment);
            }
            var message = new JObject
            {
                ["id"] = NextId(), ["group_id"] = groupId == null ? null : (JToken)long.Parse(groupId),
                ["body"] = new JObject { ["plain"] = form["body"] }, ["attachments"] = attachments,
                ["created_at"] = DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss +0000")
            };
            messages.Add(message);
            return ServiceResponse.Json(new { messages = new[] { message } }, 201);
        }
    }
}
