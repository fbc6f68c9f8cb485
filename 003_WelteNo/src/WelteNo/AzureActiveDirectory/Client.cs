/*
 * Performs Microsoft Graph user and group operations using a refresh token held by the instance.
 * Every call first trades that refresh token for an access token by posting it to a configurable
 * token endpoint. It then sends one Graph request, or a loop of paged requests, with that bearer
 * token against a base URL from configuration. Reads return the parsed value and writes return
 * nothing on success. A non-success Graph reply becomes an HweException carrying the error.message
 * text from its body, while a failed token exchange raises a plain Exception. Each method creates
 * and disposes its own HttpClient, so no access token is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Helpers;
using FenmeBex.Activities.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelteNo.Common.AzureActiveDirectory
{
    /// <summary>
    /// The only state is the refresh token, so every public call pays for a fresh token exchange
    /// before reaching Graph.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Shape of the token endpoint's body on a non-success status; only Message is read, and it
        /// becomes the thrown exception's text.
        /// </summary>
        public class Error
        {
            public String Message { get; set; }
        }

        /// <summary>
        /// Shape of the token endpoint's body on a success status: success says whether the
        /// exchange worked, and message holds the access token when it did or the error text when
        /// it did not.
        /// </summary>
        public class Response
        {
            public Boolean success { get; set; }
            public String message { get; set; }
        }

        public String RefreshToken { get; private set; }

        /// <summary>
        /// Read from the GraphUrl app setting on every access. It must end with a slash, because
        /// paths such as beta/users are appended straight after it.
        /// </summary>
        private static String GraphUrl
        {
            get { return ConfigurationManager.AppSettings["GraphUrl"] ?? "https://graph.microsoft.com/"; }
        }

        public Client(String refreshToken)
        {
            RefreshToken = refreshToken;
        }

        /// <summary>
        /// Posts {"refreshToken": ...} as JSON to the AzureADAccessTokenUrl setting, or to the
        /// built-in address. It returns Response.message only when the status is 2xx and success is
        /// true. A 2xx reply with success false throws Exception(message), and any other status is
        /// read as Error and throws its Message.
        /// </summary>
        private async Task<String> GetAccessToken(String refreshToken)
        {
            var url = ConfigurationManager.AppSettings["AzureADAccessTokenUrl"] ?? $"https://auth.pelriria.com/AzureAD/AccessToken";
            using(var httpClient = new HttpClient())
            {
                var body = new
                {
                    refreshToken = refreshToken
                };
                var result = await httpClient.PostAsJsonAsync(url, body);
                if (result.IsSuccessStatusCode)
                {
                    Response response = await result.Content.ReadAsAsync<Response>();
                    if (response.success)
                        return response.message;
                    else
                        throw new Exception(response.message);
                }
                else
                {
                    Error error = await result.Content.ReadAsAsync<Error>();
                    throw new Exception(error.Message);
                }
            }
        }
        
        /// <summary>
        /// Collects the ids returned by the user's memberOf listing across all pages, in the order
        /// the server sends them. An empty listing returns an empty sequence.
        /// </summary>
        internal async Task<IEnumerable<String>> GetGroupsWhereUserIsMember(String userPrincipalName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var ids = new List<String>();
                // Only the first page's URL is built here; every later URL is taken whole from the
                // previous response.
                String nextLink = $"{ GraphUrl }beta/users/{ userPrincipalName }/memberOf?$select=id";
                while (!String.IsNullOrEmpty(nextLink))
                {
                    var result = await httpClient.GetAsync(nextLink);
                    if (!result.IsSuccessStatusCode)
                    {
                        var responseBody = await result.Content.ReadAsStringAsync();
                        // Graph error bodies are read through this template of the form
                        // {"error":{"message":...}}, and only the message reaches the exception.
                        // The same pattern is used by every method below.
                        var errorDefinition = new { error = new { message = "" } };
                        var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                        throw new HweException(error.error.message);
                    }

                    var resultBody = await result.Content.ReadAsStringAsync();
                    // Template for one page: value is an array of objects whose id string is kept,
                    // and all other fields are ignored.
                    var anonymousObject = new { value = new[] { new { id = "" } } };
                    anonymousObject = JsonConvert.DeserializeAnonymousType(resultBody, anonymousObject);
                    ids.AddRange(anonymousObject.value.Select(v => v.id));
                    // When a page has no @odata.nextLink the cast gives null, which ends the loop;
                    // so a single-page answer costs exactly one request.
                    nextLink = (String)JObject.Parse(resultBody)["@odata.nextLink"];
                }
                return ids;
            }
        }

        /// <summary>
        /// Finds a group by exact displayName and returns its id. Zero matches and more than one
        /// match both throw HweException, so the name must be unique for the lookup to succeed.
        /// </summary>
        internal async Task<String> GetGroupIDByName(String groupName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                // Single quotes are doubled because the name sits inside an OData string literal;
                // for example O'Brien becomes O''Brien before URL escaping. A null name becomes an
                // empty filter value.
                var filterValue = Uri.EscapeDataString(groupName?.Replace("'", "''") ?? "");
                var result = await httpClient.GetAsync($"{ GraphUrl }beta/groups?$filter=displayName+eq+'{ filterValue }'&$select=id");
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }

                var resultBody = await result.Content.ReadAsStringAsync();
                var anonymousObject = new { value = new[] { new { id = "" } } };
                anonymousObject = JsonConvert.DeserializeAnonymousType(resultBody, anonymousObject);
                if (anonymousObject.value.Any())
                {
                    // Duplicates are checked here so the caller gets a named message; Single below
                    // then only ever sees one element.
                    if (anonymousObject.value.Length > 1)
                        throw new HweException($"found several groups with the name { groupName }.");
                    return anonymousObject.value.Single().id;
                }
                else
                {
                    throw new HweException($"Group with name { groupName } not found.");
                }
            }
        }

        /// <summary>
        /// Returns the userPrincipalName of the user's manager. The input is trimmed before going
        /// into the URL path, and any non-success reply throws HweException.
        /// </summary>
        public async Task<String> GetUserManager(String userPrincipalName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var result = await httpClient.GetAsync($"{ GraphUrl }beta/users/{ userPrincipalName.Trim() }/manager?$select=userPrincipalName");
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }

                var resultBody = await result.Content.ReadAsStringAsync();
                var resultObject = JsonConvert.DeserializeObject<JObject>(resultBody);
                // $select narrows the reply, and the top-level userPrincipalName field is read
                // directly from it.
                return resultObject["userPrincipalName"].ToString();
            }
        }

        /// <summary>
        /// Removes the membership link between the group and the object with userId by sending
        /// DELETE to the v1.0 $ref endpoint. Unlike the name-based methods, userId is placed in the
        /// path untrimmed.
        /// </summary>
        public async Task RemoveMemberFromGroup(String userId, Guid groupId)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var request = new HttpRequestMessage(new HttpMethod("DELETE"), $"{ GraphUrl }v1.0/groups/{ groupId }/members/{ userId }/$ref");

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Adds the object with userId to the group by posting a reference to it on the v1.0
        /// members/$ref endpoint.
        /// </summary>
        public async Task AddMemberToGroup(String userId, Guid groupId)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new JObject();
                // The reference always names the public Graph v1.0 host rather than GraphUrl, so a
                // configured GraphUrl only changes where the request is sent.
                body["@odata.id"] = "https://graph.microsoft.com/v1.0/directoryObjects/" + userId;
                var content = new StringContent(JsonConvert.SerializeObject(body));
                // Set explicitly because StringContent otherwise labels the body text/plain; every
                // JSON-sending method below repeats this.
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(new HttpMethod("POST"), $"{ GraphUrl }v1.0/groups/{ groupId }/members/$ref")
                {
                    Content = content
                };

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Deletes the user addressed by the trimmed name from the beta users endpoint.
        /// </summary>
        public async Task RemoveUser(String userPrincipalName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var request = new HttpRequestMessage(new HttpMethod("DELETE"), GraphUrl + "beta/users/" + userPrincipalName.Trim());

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Points the user's manager reference at another user with a PUT to manager/$ref. Both
        /// names are trimmed before use.
        /// </summary>
        public async Task SetUserManager(String userPrincipalName, String managerPrincipalName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new JObject();
                // As in AddMemberToGroup, the reference URL uses the fixed public host, here with
                // the beta path.
                body["@odata.id"] = "https://graph.microsoft.com/beta/users/" + managerPrincipalName.Trim();
                var content = new StringContent(JsonConvert.SerializeObject(body));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(new HttpMethod("PUT"), GraphUrl + "beta/users/" + userPrincipalName.Trim() + "/manager/$ref")
                {
                    Content = content
                };

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Updates one property with PATCH. The body is {attributeName: attributeValue}, so
        /// ("jobTitle", "Engineer") sends {"jobTitle":"Engineer"}. Only the user name is trimmed,
        /// not the attribute name.
        /// </summary>
        public async Task SetUserAttribute(String userAccountName, String attributeName, String attributeValue)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new JObject();
                body[attributeName] = attributeValue;
                var content = new StringContent(JsonConvert.SerializeObject(body));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(new HttpMethod("PATCH"), GraphUrl + "beta/users/" + userAccountName.Trim())
                {
                    Content = content
                };

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Same PATCH as SetUserAttribute, but the value is a JSON array filled from the list in
        /// order. ["a","b"] sends {"name":["a","b"]}, and an empty list sends [].
        /// </summary>
        public async Task SetUserMVAttribute(String userAccountName, String attributeName, IList<String> attributeValue)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new JObject();
                var array = new JArray();
                foreach (var value in attributeValue)
                    array.Add(value);
                body[attributeName] = array;
                var content = new StringContent(JsonConvert.SerializeObject(body));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(new HttpMethod("PATCH"), GraphUrl + "beta/users/" + userAccountName.Trim())
                {
                    Content = content
                };

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Creates a user by POST to beta/users. onPremisesImmutableId is sent only when it has
        /// non-whitespace text; every other argument is always included, so blank values reach
        /// Graph exactly as given.
        /// </summary>
        public async Task CreateUser(String userPrincipalName, String displayName, String password, Boolean forceChangePasswordNextSignIn, Boolean accountEnabled, String mailNickname, String onPremisesImmutableId)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new JObject();
                body["accountEnabled"] = accountEnabled;
                body["displayName"] = displayName;
                body["mailNickname"] = mailNickname;
                body["userPrincipalName"] = userPrincipalName;
                if (!String.IsNullOrWhiteSpace(onPremisesImmutableId))
                {
                    body["onPremisesImmutableId"] = onPremisesImmutableId;
                }
                // The password and the change-at-next-sign-in flag travel together in a nested
                // passwordProfile object.
                var passwordProfile = new JObject();
                passwordProfile["forceChangePasswordNextSignIn"] = forceChangePasswordNextSignIn;
                passwordProfile["password"] = password;
                body["passwordProfile"] = passwordProfile;
                var content = new StringContent(JsonConvert.SerializeObject(body));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(new HttpMethod("POST"), GraphUrl + "beta/users")
                {
                    Content = content
                };

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }
            }
        }

        /// <summary>
        /// Posts a v1.0 invitation for an outside email address and returns the inviteRedeemUrl
        /// from the reply. resetRedemption is always sent as false, and isSendInvitation fills
        /// sendInvitationMessage.
        /// </summary>
        public async Task<string> InviteExternalUser(string invitedUserDisplayName, string invitedUserEmailAddress, string inviteRedirectUrl, bool isSendInvitation)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var body = new JObject();
                body["invitedUserDisplayName"] = invitedUserDisplayName;
                body["invitedUserEmailAddress"] = invitedUserEmailAddress;
                body["inviteRedirectUrl"] = inviteRedirectUrl;
                body["sendInvitationMessage"] = isSendInvitation;
                body["resetRedemption"] = false;
                var content = new StringContent(JsonConvert.SerializeObject(body));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var request = new HttpRequestMessage(new HttpMethod("POST"), GraphUrl + "v1.0/invitations")
                {
                    Content = content
                };

                var result = await httpClient.SendAsync(request);
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }

                var resultBody = await result.Content.ReadAsStringAsync();
                var resultObject = JsonConvert.DeserializeObject<JObject>(resultBody);
                return resultObject["inviteRedeemUrl"].ToString();
            }
        }

        /// <summary>
        /// Returns one property as a string. A property absent from the reply throws HweException.
        /// </summary>
        public async Task<String> GetUserAttribute(String userAccountName, String attributeName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var result = await httpClient.GetAsync($"{ GraphUrl }beta/users/{userAccountName.Trim()}?$select={ attributeName.Trim() }");
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }

                var resultBody = await result.Content.ReadAsStringAsync();
                var resultObject = JsonConvert.DeserializeObject<JObject>(resultBody);
                JToken value;
                // The lookup uses the untrimmed attributeName with an exact key match, while the
                // URL used the trimmed one. So " jobTitle " selects jobTitle, but the lookup then
                // fails and the method throws.
                if (resultObject.TryGetValue(attributeName, out value))
                    return value?.ToString();
                else
                    throw new HweException($"Attribute { attributeName } not exist.");
            }
        }

        /// <summary>
        /// Reads one property and returns its child tokens keyed by position strings. For example
        /// ["a","b"] gives {"0": a, "1": b}, with each value left as a JToken. A missing property
        /// throws, as in GetUserAttribute.
        /// </summary>
        public async Task<Dictionary<String, Object>> GetUserMVAttribute(String userAccountName, String attributeName)
        {
            using (var httpClient = new HttpClient())
            {
                var accessToken = await GetAccessToken(RefreshToken);
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var result = await httpClient.GetAsync($"{ GraphUrl }beta/users/{userAccountName.Trim()}?$select={ attributeName.Trim() }");
                if (!result.IsSuccessStatusCode)
                {
                    var responseBody = await result.Content.ReadAsStringAsync();
                    var errorDefinition = new { error = new { message = "" } };
                    var error = JsonConvert.DeserializeAnonymousType(responseBody, errorDefinition);
                    throw new HweException(error.error.message);
                }

                var resultBody = await result.Content.ReadAsStringAsync();
                var resultObject = JsonConvert.DeserializeObject<JObject>(resultBody);
                if (!resultObject.TryGetValue(attributeName, out var value))
                    throw new HweException($"Attribute { attributeName } not exist.");
                
                // Enumerating a JToken walks its children, so an array yields its elements, while
                // a scalar or null value yields nothing and an empty dictionary is returned.
                var collection = resultObject[attributeName].AsEnumerable();

                var dictionary = new Dictionary<String, Object>();
                int i = 0;
                foreach (JToken token in collection)
                {
                    dictionary.Add(i.ToString(), token);
                    i++;
                }
                return dictionary;
            }
        }
    }
}
