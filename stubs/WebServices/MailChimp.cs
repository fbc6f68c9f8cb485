// Stand-in for the MailChimp Marketing API 3.0 (https://<dc>.api.mailchimp.com/3.0/), served under mailchimp/<dc>/3.0/.
// Basic credentials "apikey:<key>" open the key's account: a key is 32 hexadecimal digits and "-<dc>" of the address it
// calls, else 401. An account keeps its lists (audiences) with their members, each at the MD5 of its lower-case address,
// and its campaigns (saved, scheduled, sent; replicated and deleted). Errors come as MailChimp's problem documents
// {"title","status","detail"}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class MailChimp : WebService
    {
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();

        public override ServiceResponse Handle(ServiceRequest request)
        {
            var authorization = request.Headers["Authorization"] ?? "";
            var credentials = authorization.StartsWith("Basic ") ? Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))) : "";
            var key = Regex.Match(credentials, "^[^:]*:([0-9a-f]{32}-([a-z]+[0-9]+))$");
            if (request.Segments.Length < 3 || request.Segments[1] != "3.0")
                return Problem(404, "Resource Not Found", "The requested resource could not be found.");
            if (!key.Success || key.Groups[2].Value != request.Segments[0])
                return Problem(401, "API Key Invalid", "Your API key may be invalid, or you've attempted to access the wrong datacenter.");
            Account account;
            if (!accounts.TryGetValue(key.Groups[1].Value, out account))
                accounts[key.Groups[1].Value] = account = new Account();
            var path = request.Segments.Skip(2).ToArray();
            // Only count is read here, with MailChimp's default of 10; offset, which MailChimp
            // uses for paging, is ignored, so each page starts at the first list or campaign.
            var count = int.Parse(request.Query["count"] ?? "10");
            switch (request.Method + " " + string.Join("/", path.Select((segment, i) => i == 1 || i == 3 && path[2] == "members" ? "{id}" : segment)))
            {
                case "GET lists":
                    return ServiceResponse.Json(new { lists = account.Lists.Values.Take(count), total_items = account.Lists.Count });
                case "POST lists":
                    var list = (JObject)request.Json;
                    if (string.IsNullOrEmpty((string)list?["name"]))
                        return Problem(400, "Invalid Resource", "The list needs a name.");
                    list["id"] = NewId();
                    account.Lists[(string)list["id"]] = list;
                    account.Members[(string)list["id"]] = new Dictionary<string, JObject>();
                    return ServiceResponse.Json(list);
                case "GET lists/{id}":
                    return Found(account.Lists, path[1]);
                case "GET lists/{id}/members/{id}":
                case "PUT lists/{id}/members/{id}":
                case "DELETE lists/{id}/members/{id}":
                    Dictionary<string, JObject> members;
                    return account.Members.TryGetValue(path[1], out members) ? Member(request, members, path[3]) : NotFound();
                case "GET campaigns":
                    return ServiceResponse.Json(new { campaigns = account.Campaigns.Values.Take(count), total_items = account.Campaigns.Count });
                case "POST campaigns":
                    var campaign = (JObject)request.Json;
                    if (!new[] { "regular", "plaintext" }.Contains((string)campaign?["type"]))
                        return Problem(400, "Invalid Resource", "The campaign type must be regular or plaintext.");
                    return ServiceResponse.Json(Save(account, campaign));
                case "GET campaigns/{id}":
                    return Found(account.Campaigns, path[1]);
                case "DELETE campaigns/{id}":
                    return account.Campaigns.Remove(path[1]) ? ServiceResponse.Empty(204) : NotFound();
                case "POST campaigns/{id}/actions/replicate":
                case "POST campaigns/{id}/actions/schedule":
                case "POST campaigns/{id}/actions/send":
                    return account.Campaigns.TryGetValue(path[1], out campaign) ? Act(account, campaign, path[3], request.Json) : NotFound();
            }
            return NotFound();
        }

        private static ServiceResponse Problem(int status, string title, string detail)
        {
            return ServiceResponse.Json(new { type = "https://mailchimp.com/developer/marketing/docs/errors/", title, status, detail }, status);
        }

        private static ServiceResponse NotFound()
        {
            return Problem(404, "Resource Not Found", "The requested resource could not be found.");
        }

        private static ServiceResponse Found(Dictionary<string, JObject> items, string id)
        {
            JObject item;
            return items.TryGetValue(id, out item) ? ServiceResponse.Json(item) : NotFound();
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        private static ServiceResponse Member(ServiceRequest request, Dictionary<string, JObject> members, string hash)
        {
            JObject member;
            members.TryGetValue(hash, out member);
            // DELETE drops the member record here, unlike MailChimp, which archives the member; a
            // later GET on the same hash gives 404 in this stub.
            if (request.Method == "DELETE")
                return members.Remove(hash) ? ServiceResponse.Empty(204) : NotFound();
            if (request.Method == "GET")
                return member == null ? NotFound() : ServiceResponse.Json(member);
            var given = (JObject)request.Json;
            var email = (string)given?["email_address"] ?? "";
            using (var md5 = MD5.Create())
                if (string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(email.ToLowerInvariant())).Select(b => b.ToString("x2"))) != hash)
                    return Problem(400, "Invalid Resource", "The email address does not match the member's hash.");
            // A new member's status is taken from status here, unlike MailChimp's add-or-update
            // call, which takes status_if_new for a member not yet on the list; status_if_new is
            // merged in but never read.
            if (!new[] { "subscribed", "unsubscribed", "cleaned", "pending" }.Contains((string)given["status"] ?? (string)member?["status"]))
                return Problem(400, "Invalid Resource", "The status must be subscribed, unsubscribed, cleaned or pending.");
            members[hash] = member = member ?? new JObject { ["id"] = hash, ["email_type"] = "html" };
            member.Merge(given);
            return ServiceResponse.Json(member);
        }

        private static JObject Save(Account account, JObject campaign)
        {
            campaign["id"] = NewId();
            campaign["status"] = "save";
            campaign["emails_sent"] = 0;
            campaign["create_time"] = DateTime.UtcNow.ToString("o");
            campaign["settings"] = campaign["settings"] ?? new JObject();
            campaign["settings"]["title"] = campaign["settings"]["title"] ?? "";
            account.Campaigns[(string)campaign["id"]] = campaign;
            return campaign;
        }

        /// <summary>
        /// The actions on a campaign: replicate (a saved copy), schedule (a saved or paused one, at a future time), send
        /// (to the subscribed members of its list, once).
        /// </summary>
        private static ServiceResponse Act(Account account, JObject campaign, string action, JToken body)
        {
            var status = (string)campaign["status"];
            switch (action)
            {
                case "replicate":
                    var copy = (JObject)campaign.DeepClone();
                    copy.Remove("send_time");
                    copy["settings"]["title"] = campaign["settings"]["title"] + " (copy 01)";
                    return ServiceResponse.Json(Save(account, copy));
                case "schedule":
                    DateTime time;
                    if (status != "save" && status != "paused")
                        return Problem(400, "Bad Request", "This campaign cannot be scheduled: it is " + status + ".");
                    var given = body?["schedule_time"]?.ToString(Formatting.None).Trim('"');
                    // Any future time is taken here, unlike MailChimp, which schedules only on the
                    // quarter-hour (:00, :15, :30, :45).
                    if (!DateTime.TryParse(given, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out time) || time <= DateTime.UtcNow)
                        return Problem(400, "Invalid Resource", "The schedule time must be a time to come.");
                    campaign["status"] = "schedule";
                    campaign["send_time"] = time.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'");
                    return ServiceResponse.Empty(204);
                default:
                    Dictionary<string, JObject> members;
                    if (status == "sent")
                        return Problem(400, "Bad Request", "This campaign has already been sent.");
                    // A list is the only thing checked before sending here, unlike MailChimp,
                    // whose send checklist also needs settings such as a subject line and a from
                    // name. No mail goes out; only emails_sent is set.
                    if (!account.Members.TryGetValue((string)campaign["recipients"]?["list_id"] ?? "", out members))
                        return Problem(400, "Bad Request", "Your Campaign is not ready to send: it has no list.");
                    campaign["status"] = "sent";
                    campaign["send_time"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'");
                    campaign["emails_sent"] = members.Values.Count(m => (string)m["status"] == "subscribed");
                    return ServiceResponse.Empty(204);
            }
        }

        private class Account
        {
            public Dictionary<string, JObject> Lists { get; } = new Dictionary<string, JObject>();

            public Dictionary<string, Dictionary<string, JObject>> Members { get; } = new Dictionary<string, Dictionary<string, JObject>>();

            public Dictionary<string, JObject> Campaigns { get; } = new Dictionary<string, JObject>();
        }
    }
}
