/*
 * Sends requests to the Yammer REST API (v1 by default) and turns JSON replies and errors into
 * .NET objects and exceptions. Each operation builds its own WebClient through CreateWebClient,
 * which sets the bearer token, JSON accept, form content type and base address, then writes a
 * URL-encoded form or query string. Most calls go through RunRequest, which retries when a rate
 * limit is hit. Failed calls go to ThrowOnErrorResponse, which maps Yammer error codes and HTTP
 * statuses to specific exceptions. Calls aimed at a named group or an email first resolve an id
 * through GetGroupId or RetrieveUserProfile, then send the real request, and FromJson parses
 * replies into the data contract classes below.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Web;

namespace WelteNo.Common.Social
{
    /// <summary>
    /// Thrown when no token is given or the API answers 401; TokenUrl tells the caller where a
    /// token can be obtained.
    /// </summary>
    public class InvalidYammerTokenException : Exception
    {
        /// <summary>
        /// Set only in the message constructor, but the parameterless constructor chains into it,
        /// so both ways of building the exception fill it from OwnAuthenticationUrl.
        /// </summary>
        public string TokenUrl { get; private set; }

        public InvalidYammerTokenException()
            : this(
                "You are not authorized to use Yammer from SharePoint workflow action. Please follow this link to get access token or use software tool provided by FenmeBex.")
        {
        }

        public InvalidYammerTokenException(string message)
            : base(message)
        {
            TokenUrl = YammerClient.OwnAuthenticationUrl;
        }
    }

    /// <summary>
    /// Raised by ThrowOnErrorResponse for Yammer error code 33 or HTTP 429; RunRequest catches this
    /// type, and only this one, to wait and retry.
    /// </summary>
    public class YammerApiRateExceededException : Exception
    {
        public YammerApiRateExceededException()
            : base("API rate limit exceeded. Too many requests per second.")
        {
        }
    }

    public partial class YammerClient
    {
        /// <summary>
        /// Sent as "Bearer" authorization by every client from CreateWebClient; it is fixed for the
        /// life of the instance.
        /// </summary>
        protected readonly string AccessToken;

        /// <summary>
        /// A null or empty token throws InvalidYammerTokenException at once, so no client exists
        /// without a token.
        /// </summary>
        public YammerClient(string accessToken, int sleepInterval = 1000)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                ThrowInvalidTokenException();
            }

            AccessToken = accessToken;
        }

        /// <summary>
        /// The body is always sent. A group name is turned into an id on the same client before the
        /// post, and an attachment is uploaded first so that its returned id can be linked as
        /// pending_attachment1. For example, body "Hi all" with no group or attachment sends
        /// "body=Hi+all".
        /// </summary>
        public void PostMessage(YammerPost post)
        {
            using (WebClient wc = CreateWebClient())
            {
                StringBuilder data = new StringBuilder();

                data.AppendFormat("body={0}", HttpUtility.UrlEncode(post.Body));

                if (!string.IsNullOrEmpty(post.Group))
                {
                    // GetGroupId throws when no group title matches exactly, so the message is
                    // never posted to an unresolved group.
                    string groupId = GetGroupId(wc, post.Group);

                    data.AppendFormat("&group_id={0}", HttpUtility.UrlEncode(groupId));
                }

                if (post.Attachment != null)
                {
                    // Reads the attachment stream during this call, on a separate client with a
                    // multipart content type.
                    string attachmentId = UploadAttachment(post.Attachment.Filename, post.Attachment.Content);

                    data.AppendFormat("&pending_attachment1={0}", attachmentId);
                }

                RunRequest(() => wc.UploadString(MessagesUrl, data.ToString()));
            }
        }

        /// <summary>
        /// private is always sent as the literal true or false, and description only when it is
        /// non-empty, so an empty description leaves the server default in place.
        /// </summary>
        public void CreateGroup(string groupName, string description, bool isPrivate)
        {
            using (WebClient wc = CreateWebClient())
            {
                StringBuilder data = new StringBuilder();

                data.AppendFormat("name={0}", HttpUtility.UrlEncode(groupName));
                data.AppendFormat("&private={0}", isPrivate ? "true" : "false");

                if (!string.IsNullOrEmpty(description))
                {
                    data.AppendFormat("&description={0}", HttpUtility.UrlEncode(description));
                }

                RunRequest(() => wc.UploadString(GroupsUrl, data.ToString()));
            }
        }

        /// <summary>
        /// Finds the group id from the current name, then sends every field in the query string of
        /// a PUT with an empty body. The name is compared ordinally, so renaming "sales" to "Sales"
        /// still sends a name parameter.
        /// </summary>
        public void UpdateGroup(string groupName, string newGroupName, string description, bool isPrivate)
        {
            using (WebClient wc = CreateWebClient())
            {
                string groupId = GetGroupId(wc, groupName);

                StringBuilder data = new StringBuilder();

                data.AppendFormat("private={0}", isPrivate ? "true" : "false");

                if (groupName != newGroupName)
                {
                    data.AppendFormat("&name={0}", HttpUtility.UrlEncode(newGroupName));
                }

                if (!string.IsNullOrEmpty(description))
                {
                    data.AppendFormat("&description={0}", HttpUtility.UrlEncode(description));
                }

                // Example: id "42", private, new name "Ops" gives
                // "groups/42?private=true&name=Ops", resolved against the base address.
                string url = GroupsUrl + "/" + HttpUtility.UrlPathEncode(groupId) + "?" + data.ToString();

                RunRequest(() => wc.UploadString(url, "PUT", string.Empty));
            }
        }

        public void SendInvitation(string email)
        {
            using (WebClient wc = CreateWebClient())
            {
                StringBuilder data = new StringBuilder();

                data.AppendFormat("email={0}", HttpUtility.UrlEncode(email));

                RunRequest(() => wc.UploadString(InvitationsUrl, data.ToString()));
            }
        }

        /// <summary>
        /// Builds a multipart/form-data body by hand with one part named "attachment", posts it to
        /// pending_attachments and returns the id from the JSON reply. The boundary constant
        /// already carries the leading "--" that delimiter lines need.
        /// </summary>
        private string UploadAttachment(string filename, Stream stream)
        {
            string boundary = "--Asrf456BGe4h";

            using (WebClient wc = CreateWebClient())
            {
                // Trimming the leading dashes makes the header declare the bare boundary, while
                // the delimiter lines in the body keep them.
                wc.Headers[HttpRequestHeader.ContentType] =
                    "multipart/form-data; boundary=" + boundary.TrimStart('-');
                using (MemoryStream postData = new MemoryStream())
                {
                    StringBuilder sb = new StringBuilder();

                    sb.AppendLine(boundary);
                    // The file name is inserted without escaping, and the blank line after this
                    // header separates the part headers from the raw file bytes.
                    sb.AppendLine(string.Format("Content-Disposition: form-data; name=\"attachment\"; filename=\"{0}\"",
                        filename));
                    sb.AppendLine();

                    byte[] buffer = Encoding.UTF8.GetBytes(sb.ToString());

                    postData.Write(buffer, 0, buffer.Length);

                    // Copies from the stream's current position to its end; the stream is neither
                    // rewound nor closed here.
                    stream.CopyTo(postData);

                    // CRLF ends the file content so that the closing delimiter starts on its own
                    // line.
                    postData.WriteByte((byte) '\r');
                    postData.WriteByte((byte) '\n');

                    sb = new StringBuilder();
                    // The trailing "--" marks the closing delimiter, which ends the multipart
                    // body.
                    sb.AppendLine(boundary + "--");

                    buffer = Encoding.UTF8.GetBytes(sb.ToString());

                    postData.Write(buffer, 0, buffer.Length);

                    try
                    {
                        // This call is not passed through RunRequest, so a rate-limit reply
                        // reaches the caller at once, via ThrowOnErrorResponse.
                        byte[] result = wc.UploadData("pending_attachments", "POST", postData.ToArray());

                        string response = Encoding.UTF8.GetString(result);

                        return FromJson<UploadAttachmentResponse>(response).id;
                    }
                    catch (WebException we)
                    {
                        ThrowOnErrorResponse(we);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Looks the user up by email and returns the first element of the returned array.
        /// </summary>
        public User RetrieveUserProfile(string email)
        {
            using (WebClient wc = CreateWebClient())
            {
                try
                {
                    StringBuilder url = new StringBuilder();
                    url.AppendFormat("email={0}", HttpUtility.UrlEncode(email));

                    string response = string.Empty;

                    // The lambda assigns the captured local, which is how the downloaded text gets
                    // out of RunRequest.
                    RunRequest(() => response = wc.DownloadString(UsersUrl + "/by_email.json?" + url.ToString()));

                    return FromJson<User[]>(response)[0];
                }
                catch (WebException we)
                {
                    HttpWebResponse resp = we.Response as HttpWebResponse;
                    if (resp != null && resp.StatusCode == HttpStatusCode.NotFound)
                    {
                        throw new Exception("Could not find user " + email);
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Needs two round trips: a lookup of the id by email, then a PUT whose form body holds one
        /// encoded pair, for example "job_title=Lead+Engineer".
        /// </summary>
        public void UpdateUserProperty(string email, string propertyName, string propertyValue)
        {
            string userId = RetrieveUserProfile(email).id;

            using (WebClient wc = CreateWebClient())
            {
                StringBuilder url = new StringBuilder();
                url.AppendFormat("{0}={1}", HttpUtility.UrlEncode(propertyName),
                    HttpUtility.UrlEncode(propertyValue));

                RunRequest(() => wc.UploadString(UsersUrl + "/" + userId, "PUT", url.ToString()));
            }
        }

        /// <summary>
        /// Pairs are joined with "&amp;" in list order, and duplicate keys are sent as they are. An
        /// empty collection sends a PUT with an empty body.
        /// </summary>
        public void UpdateMultipleUserProperties(string email, PropertyCollection coll)
        {
            string userId = RetrieveUserProfile(email).id;

            using (WebClient wc = CreateWebClient())
            {
                StringBuilder url = new StringBuilder();

                for (int i = 0; i < coll.Count; i++)
                {
                    if (i > 0)
                    {
                        url.Append("&");
                    }
                    url.AppendFormat("{0}={1}", HttpUtility.UrlEncode(coll[i].Key),
                        HttpUtility.UrlEncode(coll[i].Value));
                }

                RunRequest(() => wc.UploadString(UsersUrl + "/" + userId, "PUT", url.ToString()));
            }
        }

        /// <summary>
        /// Uses the caller's client, so the lookup shares its headers. It asks the autocomplete
        /// endpoint for groups starting with the name and returns the id of the first one whose
        /// full_name equals groupName, ignoring case. A prefix match alone is not enough.
        /// </summary>
        public string GetGroupId(WebClient wc, string groupName)
        {
            try
            {
                string response = string.Empty;

                RunRequest(
                    () =>
                        response =
                            wc.DownloadString(AutocompleteUrl +
                                              string.Format("?prefix={0}&models=group:5",
                                                  HttpUtility.UrlEncode(groupName))));

                GetGroupIdResponse parsedResponse = FromJson<GetGroupIdResponse>(response);

                foreach (Group group in parsedResponse.group)
                {
                    // title is bound to the JSON "full_name" field, so this compares against the
                    // group's full name.
                    if (group.title != null && group.title.Equals(groupName, StringComparison.OrdinalIgnoreCase))
                    {
                        return group.id;
                    }
                }
            }
            catch (WebException we)
            {
                HttpWebResponse resp = we.Response as HttpWebResponse;
                if (resp != null && resp.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new Exception("Could not find group " + groupName);
                }

                ThrowOnErrorResponse(we);
            }

            // Reached when the lookup succeeded but no returned group title matched.
            throw new Exception(string.Format("Could not find group '{0}'.", groupName));
        }

        /// <summary>
        /// Only email is required. Optional fields default to null and are added only when
        /// non-empty, so they never overwrite data with blanks.
        /// </summary>
        public void CreateUser(string email, string fullName = null, string jobTitle = null, string department = null)
        {
            using (WebClient wc = CreateWebClient())
            {
                StringBuilder data = new StringBuilder();

                data.AppendFormat("email={0}", HttpUtility.UrlEncode(email));

                if (!string.IsNullOrEmpty(fullName))
                {
                    data.AppendFormat("&full_name={0}", HttpUtility.UrlEncode(fullName));
                }

                if (!string.IsNullOrEmpty(jobTitle))
                {
                    data.AppendFormat("&job_title={0}", HttpUtility.UrlEncode(jobTitle));
                }

                if (!string.IsNullOrEmpty(department))
                {
                    data.AppendFormat("&department_name={0}", HttpUtility.UrlEncode(department));
                }

                RunRequest(() => wc.UploadString(UsersUrl, data.ToString()));
            }
        }

        /// <summary>
        /// Resolves the id by email first, so an unknown email fails before any delete is sent.
        /// DELETE goes through UploadString with an empty body.
        /// </summary>
        public void DeleteUser(string email)
        {
            string userId = RetrieveUserProfile(email).id;

            using (WebClient wc = CreateWebClient())
            {
                RunRequest(() => wc.UploadString(UsersUrl + "/" + userId, "DELETE", string.Empty));
            }
        }

        /// <summary>
        /// Runs the request up to 10 times and stops at the first success. Each WebException goes
        /// through ThrowOnErrorResponse, which always throws. Only the rate-limit exception is
        /// caught here; any other exception leaves at once. Waits grow linearly at 1000 × attempt
        /// ms, so attempts 1–9 wait 1+2+…+9 = 45 s in total, and a tenth failure is rethrown.
        /// </summary>
        protected void RunRequest(Action sendRequest)
        {
            for (int attempt = 1; attempt <= 10; attempt++)
            {
                try
                {
                    try
                    {
                        sendRequest();
                        break;
                    }
                    catch (WebException we)
                    {
                        ThrowOnErrorResponse(we);
                    }
                }
                catch (YammerApiRateExceededException)
                {
                    if (attempt == 10)
                    {
                        throw;
                    }
                    Thread.Sleep(1000*attempt);
                }
            }
        }

        /// <summary>
        /// An ordered list of property name/value pairs for UpdateMultipleUserProperties. The
        /// two-string Add lets collection initializers such as { {"job_title", "Lead"} } fill it.
        /// </summary>
        public class PropertyCollection : List<KeyValuePair<string, string>>
        {
            public PropertyCollection() : base()
            {
            }
            public void Add(string propertyName, string value)
            {
                // Calls the inherited Add(KeyValuePair) overload, so it does not recurse.
                this.Add(new KeyValuePair<string, string>(propertyName, value));
            }
        }

        /// <summary>
        /// Matches error bodies shaped as {"response": {"stat", "code", "message"}}.
        /// </summary>
        [DataContract]
        private class ErrorResponseContainer
        {
            [DataMember]
            public ErrorResponse response;
        }

        [DataContract]
        private class ErrorResponse
        {
            [DataMember]
            public string stat;

            [DataMember]
            public int code;

            [DataMember]
            public string message;
        }

        /// <summary>
        /// Never returns normally. For an HTTP reply it reads the body: Yammer code 17 raises an
        /// admin-rights exception and code 33 raises a rate-limit exception. After that, status 401
        /// raises InvalidYammerTokenException, 429 raises a rate-limit exception, and any other
        /// status raises a generic exception carrying the message and the body. Without an HTTP
        /// reply, such as a connection failure, the original WebException is rethrown.
        /// </summary>
        protected void ThrowOnErrorResponse(WebException e)
        {
            HttpWebResponse webResponse = e.Response as HttpWebResponse;

            if (webResponse != null)
            {
                string responseBody = string.Empty;

                using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
                {
                    responseBody = sr.ReadToEnd();

                    if (!string.IsNullOrEmpty(responseBody))
                    {
                        ErrorResponseContainer data = null;
                        // Parse errors are swallowed so that non-JSON or differently shaped bodies
                        // fall through to the status-code checks.
                        try
                        {
                            data = FromJson<ErrorResponseContainer>(responseBody);
                        }
                        catch
                        {
                        }

                        if (data != null && data.response != null)
                        {
                            switch (data.response.code)
                            {
                                case 17:
                                    throw new Exception(
                                        "Current user should be a verified admin in a paid Yammer network to perform this action.");
                                case 33:
                                    throw new YammerApiRateExceededException();
                            }
                        }
                    }
                }

                // Status checks come after the body check, so a Yammer error code takes precedence
                // over the HTTP status.
                switch (webResponse.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        ThrowInvalidTokenException();
                        break;

                    case (HttpStatusCode) 429:
                        throw new YammerApiRateExceededException();
                }

                // Uses responseBody, which was read above, because the response stream can be read
                // only once.
                throw new Exception(e.Message + Environment.NewLine + responseBody);
            }
            throw e;
        }

        /// <summary>
        /// Has no members and is used only as a known type in FromJson.
        /// </summary>
        [DataContract]
        private class PostMessageResponse
        {
        }

        /// <summary>
        /// Maps the "group" array of the autocomplete reply read by GetGroupId.
        /// </summary>
        [DataContract]
        private class GetGroupIdResponse
        {
            [DataMember]
            public Group[] group;
        }

        [DataContract]
        private class Group
        {
            [DataMember]
            public string id;

            [DataMember]
            public string name;

            [DataMember(Name = "full_name")]
            public string title;

            [DataMember]
            public string description;

            [DataMember]
            public string web_url;
        }

        [DataContract]
        private class UploadAttachmentResponse
        {
            [DataMember]
            public string id;
        }

        /// <summary>
        /// A user profile as returned by the users endpoints. The properties below flatten the
        /// nested contact, employer and school data into single strings and return an empty string
        /// when that data is missing.
        /// </summary>
        [DataContract]
        public class User
        {
            [DataMember]
            public string id;

            [DataMember]
            public string activated_at;

            [DataMember]
            public string birth_date;

            [DataMember]
            public string department;

            [DataMember]
            public string expertise;

            [DataMember]
            public string first_name;

            [DataMember]
            public string last_name;

            [DataMember]
            public string full_name;

            [DataMember]
            public string interests;

            [DataMember]
            public string job_title;

            [DataMember]
            public string kids_names;

            [DataMember]
            public string location;

            [DataMember]
            public string summary;

            [DataMember]
            public string significant_other;

            [DataMember]
            public string[] external_urls;

            /// <summary>
            /// Has no access modifier, so it is private and reached only through the phone and IM
            /// properties.
            /// </summary>
            [DataMember]
            Contact contact;

            [DataMember]
            public Employer[] previous_companies;

            [DataMember]
            public School[] schools;

            /// <summary>
            /// Returns the first number whose type equals "work" exactly, which is case-sensitive,
            /// or an empty string if there is none.
            /// </summary>
            public string WorkPhone
            {
                get
                {
                    if (contact == null || contact.phone_numbers == null)
                    {
                        return string.Empty;
                    }

                    foreach (PhoneNumber n in contact.phone_numbers)
                    {
                        if (n.type == PhoneNumber.WorkPhoneType)
                        {
                            return n.number;
                        }
                    }

                    return string.Empty;
                }
            }

            public string MobilePhone
            {
                get
                {
                    if (contact == null || contact.phone_numbers == null)
                    {
                        return string.Empty;
                    }

                    foreach (PhoneNumber n in contact.phone_numbers)
                    {
                        if (n.type == PhoneNumber.MobilePhoneType)
                        {
                            return n.number;
                        }
                    }

                    return string.Empty;
                }
            }

            /// <summary>
            /// Empty when there is no IM block; if the block exists but has no provider, the value
            /// may be null instead.
            /// </summary>
            public string im_provider
            {
                get
                {
                    if (contact == null || contact.im == null)
                    {
                        return string.Empty;
                    }

                    return contact.im.provider;
                }
            }

            public string im_username
            {
                get
                {
                    if (contact == null || contact.im == null)
                    {
                        return string.Empty;
                    }

                    return contact.im.username;
                }
            }

            /// <summary>
            /// Reads the first entry of previous_companies, not the one GetLastEmployerId chooses.
            /// </summary>
            public string emp_name
            {
                get
                {
                    if (previous_companies == null || previous_companies.Length == 0)
                    {
                        return string.Empty;
                    }

                    return previous_companies[0].employer;
                }
            }

            /// <summary>
            /// Picks the most recent employer. An end_year that converts to 0 (null or "0") counts
            /// as ongoing, and that index is returned at once. Otherwise it returns the index of
            /// the largest end_year, and the earliest index wins ties. Example:
            /// "2010","2015","2012" gives 1, and "2010",null gives 1. A non-numeric year throws,
            /// and callers must make sure the array is non-empty.
            /// </summary>
            int GetLastEmployerId()
            {
                int lastId = 0;
                int maxYear = Convert.ToInt32(previous_companies[0].end_year);
                for (int i = 0; i < previous_companies.Length; i++)
                {
                    int year = Convert.ToInt32(previous_companies[i].end_year);
                    if (year == 0)
                        return i;
                    if (year > maxYear)
                    {
                        lastId = i;
                        maxYear = year;
                    }
                }

                return lastId;
            }

            /// <summary>
            /// Applies the same rule as GetLastEmployerId to schools: an entry with a zero or null
            /// end year wins at once, otherwise the latest end year wins.
            /// </summary>
            int GetLastSchoolId()
            {
                int lastId = 0;
                int maxYear = Convert.ToInt32(schools[0].end_year);
                for (int i = 0; i < schools.Length; i++)
                {
                    int year = Convert.ToInt32(schools[i].end_year);
                    if (year == 0)
                        return i;
                    if (year > maxYear)
                    {
                        lastId = i;
                        maxYear = year;
                    }
                }

                return lastId;
            }

            /// <summary>
            /// This and the emp_ properties below read the employer chosen by GetLastEmployerId,
            /// after guarding against a null or empty list.
            /// </summary>
            public string emp_position
            {
                get
                {
                    if (previous_companies == null || previous_companies.Length == 0)
                    {
                        return string.Empty;
                    }

                    return previous_companies[GetLastEmployerId()].position;
                }
            }

            public string emp_description
            {
                get
                {
                    if (previous_companies == null || previous_companies.Length == 0)
                    {
                        return string.Empty;
                    }

                    return previous_companies[GetLastEmployerId()].description;
                }
            }

            public string emp_start
            {
                get
                {
                    if (previous_companies == null || previous_companies.Length == 0)
                    {
                        return string.Empty;
                    }

                    return previous_companies[GetLastEmployerId()].start_year;
                }
            }

            public string emp_end
            {
                get
                {
                    if (previous_companies == null || previous_companies.Length == 0)
                    {
                        return string.Empty;
                    }

                    return previous_companies[GetLastEmployerId()].end_year;
                }
            }

            /// <summary>
            /// The school_ properties read the entry chosen by GetLastSchoolId, after guarding
            /// against a null or empty list.
            /// </summary>
            public string school_name
            {
                get
                {
                    if (schools == null || schools.Length == 0)
                    {
                        return string.Empty;
                    }

                    return schools[GetLastSchoolId()].school;
                }
            }

            public string school_degree
            {
                get
                {
                    if (schools == null || schools.Length == 0)
                    {
                        return string.Empty;
                    }

                    return schools[GetLastSchoolId()].degree;
                }
            }

            public string school_description
            {
                get
                {
                    if (schools == null || schools.Length == 0)
                    {
                        return string.Empty;
                    }

                    return schools[GetLastSchoolId()].description;
                }
            }

            public string school_start
            {
                get
                {
                    if (schools == null || schools.Length == 0)
                    {
                        return string.Empty;
                    }

                    return schools[GetLastSchoolId()].start_year;
                }
            }

            public string school_end
            {
                get
                {
                    if (schools == null || schools.Length == 0)
                    {
                        return string.Empty;
                    }

                    return schools[GetLastSchoolId()].end_year;
                }
            }
        }

        [DataContract]
        public class IM
        {
            [DataMember]
            public string provider;

            [DataMember]
            public string username;
        }

        /// <summary>
        /// Years are kept as strings and parsed only when GetLastSchoolId compares them.
        /// </summary>
        [DataContract]
        public class School
        {
            [DataMember]
            public string school;

            [DataMember]
            public string degree;

            [DataMember]
            public string description;

            [DataMember]
            public string start_year;

            [DataMember]
            public string end_year;
        }

        [DataContract]
        public class Employer
        {
            [DataMember]
            public string employer;

            [DataMember]
            public string position;

            [DataMember]
            public string description;

            [DataMember]
            public string start_year;

            [DataMember]
            public string end_year;
        }

        /// <summary>
        /// Private nested type reached only through User's contact field.
        /// </summary>
        [DataContract]
        class Contact
        {
            [DataMember]
            public PhoneNumber[] phone_numbers;

            [DataMember]
            public IM im;
        }

        [DataContract]
        class PhoneNumber
        {
            /// <summary>
            /// Matched exactly against the deserialized type value in WorkPhone, as is
            /// MobilePhoneType.
            /// </summary>
            public static readonly string WorkPhoneType = "work";

            public static readonly string MobilePhoneType = "mobile";

            [DataMember]
            public string number;

            [DataMember]
            public string type;
        }

        /// <summary>
        /// Shared by the constructor and the 401 branch of ThrowOnErrorResponse.
        /// </summary>
        protected void ThrowInvalidTokenException()
        {
            throw new InvalidYammerTokenException();
        }

        /// <summary>
        /// Read from appSettings on every use, with the public v1 address as the fallback.
        /// WebClient resolves the relative paths below against it as a URI, so the value needs a
        /// trailing slash to keep its last segment: ".../api/v1/" + "users" gives
        /// ".../api/v1/users".
        /// </summary>
        protected static string YammerEndpoint => ConfigurationManager.AppSettings["YammerEndpoint"] ?? "https://www.yammer.com/api/v1/";

        protected static readonly string MessagesUrl = "messages.json";
        protected static readonly string GroupsUrl = "groups";
        protected static readonly string AutocompleteUrl = "autocomplete/ranked";
        protected static readonly string InvitationsUrl = "invitations.json";
        protected static readonly string UsersUrl = "users";

        /// <summary>
        /// Returns a new client on each call, and the caller disposes it. The form content type is
        /// a default that UploadAttachment overrides.
        /// </summary>
        protected WebClient CreateWebClient()
        {
            return new WebClient
            {
                Headers =
                {
                    {"Authorization", "Bearer " + AccessToken},
                    {"Accept", "application/json"},
                    {HttpRequestHeader.ContentType, "application/x-www-form-urlencoded"}
                },
                Encoding = Encoding.UTF8,
                BaseAddress = YammerEndpoint
            };
        }

        /// <summary>
        /// Lists the nested contract types as known types for the serializer, decodes the input as
        /// UTF-8, and throws a serialization exception when the JSON does not fit T.
        /// </summary>
        protected T FromJson<T>(string input)
        {
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof (T), new[]
            {
                typeof (GetGroupIdResponse),
                typeof (PostMessageResponse),
                typeof (Group),
                typeof (UploadAttachmentResponse),
                typeof (User),
                typeof (PhoneNumber),
                typeof (ErrorResponse),
                typeof (ErrorResponseContainer),
                typeof (Employer),
                typeof (IM),
                typeof (School)
            });

            using (MemoryStream memStream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                return (T) serializer.ReadObject(memStream);
            }
        }

        /// <summary>
        /// Copied into TokenUrl of every InvalidYammerTokenException.
        /// </summary>
        public static readonly string OwnAuthenticationUrl = "https://auth.pelriria.com/Yammer";
    }
}
