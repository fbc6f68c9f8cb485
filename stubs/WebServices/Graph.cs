// Stand-in for Microsoft Graph as the Azure AD client calls it (a sign-in service, not rebuilt): users, groups, group
// members, managers and invitations kept in memory; beta and v1.0 answer alike; a user is named by its id or its
// userPrincipalName, a group by its id, an @odata.id URL by its last segment. Only access tokens that the token
// services stand-in issued are taken; errors come as {"error":{"message":…}}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class Graph : WebService
    {
        private readonly List<JObject> users = new List<JObject>();
        private readonly List<JObject> groups = new List<JObject>();
        private readonly List<JObject> invitations = new List<JObject>();
        private readonly HashSet<Tuple<string, string>> members = new HashSet<Tuple<string, string>>();
        private readonly Dictionary<string, string> managers = new Dictionary<string, string>();

        public override ServiceResponse Handle(ServiceRequest request)
        {
            if (!TokenServices.Accepts(request))
                return Error(401, "Access token validation failure.");
            var path = request.Segments.Skip(1).ToArray();
            var route = request.Method + " " + string.Join("/", path.Select((segment, i) => i % 2 == 1 && segment != "$ref" ? "*" : segment));
            var select = request.Query["$select"];
            try
            {
                switch (route)
                {
                    case "POST users":
                        return ServiceResponse.Json(CreateUser((JObject)request.Json), 201);
                    case "GET users/*":
                        return ServiceResponse.Json(Select(Find(users, path[1]), select));
                    case "PATCH users/*":
                        var user = Find(users, path[1]);
                        foreach (var property in ((JObject)request.Json).Properties())
                            user[property.Name] = property.Value;
                        return ServiceResponse.Empty(204);
                    case "DELETE users/*":
                        DeleteUser(Find(users, path[1]));
                        return ServiceResponse.Empty(204);
                    case "GET users/*/memberOf":
                        var memberId = Id(Find(users, path[1]));
                        return List(groups.Where(group => members.Contains(Tuple.Create(Id(group), memberId))), select);
                    case "GET users/*/manager":
                        string managerId;
                        if (!managers.TryGetValue(Id(Find(users, path[1])), out managerId))
                            throw NotFound("manager");
                        return ServiceResponse.Json(Select(Find(users, managerId), select));
                    case "PUT users/*/manager/$ref":
                        managers[Id(Find(users, path[1]))] = Id(Find(users, Referenced(request)));
                        return ServiceResponse.Empty(204);
                    // Unlike Graph, which lists all groups when no $filter is given, this stub
                    // answers 400 unless the filter is exactly displayName eq '…'.
                    case "GET groups":
                        var filter = Regex.Match(request.Query["$filter"] ?? "", "^displayName eq '(.*)'$");
                        if (!filter.Success)
                            throw new ArgumentException("Invalid filter clause");
                        var name = filter.Groups[1].Value.Replace("''", "'");
                        return List(groups.Where(group => string.Equals((string)group["displayName"], name, StringComparison.OrdinalIgnoreCase)), select);
                    case "POST groups":
                        // This stub stores any body as the new group, while Graph requires
                        // displayName, mailEnabled, mailNickname and securityEnabled.
                        var newGroup = (JObject)request.Json;
                        newGroup["id"] = Guid.NewGuid().ToString();
                        groups.Add(newGroup);
                        return ServiceResponse.Json(newGroup, 201);
                    case "POST groups/*/members/$ref":
                        if (!members.Add(Tuple.Create(Id(Find(groups, path[1])), Id(Find(users, Referenced(request))))))
                            throw new ArgumentException("One or more added object references already exist for the following modified properties: 'members'.");
                        return ServiceResponse.Empty(204);
                    case "DELETE groups/*/members/*/$ref":
                        if (!members.Remove(Tuple.Create(Id(Find(groups, path[1])), Id(Find(users, path[3])))))
                            throw NotFound(path[3]);
                        return ServiceResponse.Empty(204);
                    case "POST invitations":
                        return ServiceResponse.Json(Invite((JObject)request.Json), 201);
                    default:
                        return Error(404, "Resource not found for the segment '" + string.Join("/", path) + "'.");
                }
            }
            catch (KeyNotFoundException ex)
            {
                return Error(404, ex.Message);
            }
            catch (ArgumentException ex)
            {
                return Error(400, ex.Message);
            }
        }

        /// <summary>
        /// Only a duplicate userPrincipalName is refused here; Graph also requires accountEnabled,
        /// displayName, mailNickname and passwordProfile.
        /// </summary>
        private JObject CreateUser(JObject user)
        {
            if (users.Any(other => string.Equals((string)other["userPrincipalName"], (string)user["userPrincipalName"], StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Another object with the same value for property userPrincipalName already exists.");
            user["id"] = Guid.NewGuid().ToString();
            users.Add(user);
            return user;
        }

        private void DeleteUser(JObject user)
        {
            var id = Id(user);
            // Graph moves a deleted user to its deleted items, where it can be restored; here the
            // user and its group memberships and manager links are gone at once.
            users.Remove(user);
            members.RemoveWhere(member => member.Item2 == id);
            foreach (var report in managers.Where(pair => pair.Key == id || pair.Value == id).Select(pair => pair.Key).ToList())
                managers.Remove(report);
        }

        /// <summary>
        /// An invitation makes a guest user named by the invited address (or invites the user of that name again).
        /// </summary>
        private JObject Invite(JObject invitation)
        {
            // sendInvitationMessage is ignored: this stub sends no mail, whereas Graph mails the
            // invitation when that flag is true.
            var address = (string)invitation["invitedUserEmailAddress"];
            var guest = users.FirstOrDefault(user => string.Equals((string)user["userPrincipalName"], address, StringComparison.OrdinalIgnoreCase))
                ?? CreateUser(new JObject { ["userPrincipalName"] = address, ["mail"] = address, ["displayName"] = invitation["invitedUserDisplayName"], ["userType"] = "Guest" });
            invitation["id"] = Guid.NewGuid().ToString();
            invitation["invitedUser"] = new JObject { ["id"] = Id(guest) };
            invitation["inviteRedeemUrl"] = "https://login.microsoftonline.com/redeem?rd=" + Id(invitation);
            invitation["status"] = "PendingAcceptance";
            invitations.Add(invitation);
            return invitation;
        }

        private static JObject Find(IEnumerable<JObject> items, string key)
        {
            return items.FirstOrDefault(item => new[] { "id", "userPrincipalName" }.Any(name => string.Equals((string)item[name], key, StringComparison.OrdinalIgnoreCase)))
                ?? throw NotFound(key);
        }

        private static string Id(JObject item)
        {
            return (string)item["id"];
        }

        private static string Referenced(ServiceRequest request)
        {
            return ((string)request.Json["@odata.id"]).Split('/').Last();
        }

        private static JObject Select(JObject item, string select)
        {
            if (select == null)
                return item;
            var selected = new JObject();
            foreach (var name in select.Split(',').Where(name => item[name] != null))
                selected[name] = item[name];
            return selected;
        }

        private static ServiceResponse List(IEnumerable<JObject> items, string select)
        {
            // Graph pages long lists with @odata.nextLink; this stub puts every match in one value
            // array.
            return ServiceResponse.Json(new { value = items.Select(item => Select(item, select)) });
        }

        private static KeyNotFoundException NotFound(string key)
        {
            return new KeyNotFoundException("Resource '" + key + "' does not exist or one of its queried reference-property objects are not present.");
        }

        private static ServiceResponse Error(int status, string message)
        {
            return ServiceResponse.Json(new { error = new { message } }, status);
        }
    }
}
