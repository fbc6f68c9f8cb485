// Stand-in for Twitter's REST API 1.1 (https://api.twitter.com/1.1/), served under twitter/1.1/, and its xAuth sign-in
// POST twitter/oauth/access_token (a plain stand-in: any x_auth_username and x_auth_password open that account and give
// an access token and its secret). API calls carry an OAuth 1.0 HMAC-SHA1 Authorization header: the application's
// consumer key and the account's token must be known here and the signature must match (the signed address is taken
// as http://<Host>/twitter/…, the stand-in being served at the root of its prefix), else 401 code 32. Each account
// keeps its statuses; a status it already has is refused (403 code 187).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StandIns.WebServices
{
    public class Twitter : WebService
    {
        /// <summary>
        /// The applications registered here: consumer key and secret (the client's own).
        /// </summary>
        private static readonly Dictionary<string, string> consumers = new Dictionary<string, string> { { "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET" } };

        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        private readonly Dictionary<string, string> tokenSecrets = new Dictionary<string, string>();
        private long lastId;

        public override ServiceResponse Handle(ServiceRequest request)
        {
            var path = request.Method + " " + string.Join("/", request.Segments);
            if (path == "POST oauth/access_token")
                return SignIn(request.Form);
            var account = Authenticate(request);
            if (account == null)
                return Error(401, 32, "Could not authenticate you.");
            switch (path)
            {
                case "GET 1.1/account/verify_credentials.json":
                    return ServiceResponse.Json(account.User());
                case "POST 1.1/statuses/update.json":
                    // The status is read only from the query string here, unlike Twitter, which
                    // also takes it from a form-encoded body.
                    var text = request.Query["status"];
                    if (string.IsNullOrEmpty(text))
                        return Error(400, 170, "Missing required parameter: status.");
                    if (account.Statuses.Any(s => (string)s["text"] == text))
                        return Error(403, 187, "Status is a duplicate.");
                    // Ids come from one sequential counter that account ids share, so a status can
                    // get the next number after an account, unlike Twitter's time-based ids.
                    var status = new JObject { ["id"] = ++lastId, ["id_str"] = lastId.ToString(), ["text"] = text, ["created_at"] = DateTime.UtcNow.ToString("ddd MMM dd HH:mm:ss +0000 yyyy") };
                    account.Statuses.Add(status);
                    return ServiceResponse.Json(new JObject(status) { ["user"] = account.User() });
            }
            return Error(404, 34, "Sorry, that page does not exist.");
        }

        private static ServiceResponse Error(int status, int code, string message)
        {
            return ServiceResponse.Json(new { errors = new[] { new { code, message } } }, status);
        }

        private ServiceResponse SignIn(NameValueCollection form)
        {
            var name = form["x_auth_username"];
            if (form["x_auth_mode"] != "client_auth" || string.IsNullOrEmpty(name) || string.IsNullOrEmpty(form["x_auth_password"]))
                return Error(401, 32, "Could not authenticate you.");
            Account account;
            if (!accounts.TryGetValue(name, out account))
                accounts[name] = account = new Account { Id = ++lastId, ScreenName = name };
            var token = account.Id + "-" + Guid.NewGuid().ToString("N");
            tokens[token] = account;
            tokenSecrets[token] = Guid.NewGuid().ToString("N");
            var answer = string.Format("oauth_token={0}&oauth_token_secret={1}&user_id={2}&screen_name={3}", token, tokenSecrets[token], account.Id, Encode(name));
            return new ServiceResponse { Status = 200, ContentType = "application/x-www-form-urlencoded", Body = Encoding.UTF8.GetBytes(answer) };
        }

        /// <summary>
        /// The account whose token signed the request, when the OAuth 1.0 HMAC-SHA1 signature is right.
        /// </summary>
        private Account Authenticate(ServiceRequest request)
        {
            var oauth = Regex.Matches(request.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            string consumerKey, consumerSecret, token, method, signature;
            Account account;
            // oauth_timestamp and oauth_nonce are signed but never checked here, unlike Twitter,
            // which refuses a timestamp too far from its own clock.
            if (!oauth.TryGetValue("oauth_consumer_key", out consumerKey) || !consumers.TryGetValue(consumerKey, out consumerSecret)
                || !oauth.TryGetValue("oauth_token", out token) || !tokens.TryGetValue(token, out account)
                || !oauth.TryGetValue("oauth_signature_method", out method) || method != "HMAC-SHA1" || !oauth.TryGetValue("oauth_signature", out signature))
                return null;
            var parameters = oauth.Where(p => p.Key != "oauth_signature" && p.Key != "realm").ToList();
            foreach (var values in new[] { request.Query, request.ContentType.StartsWith("application/x-www-form-urlencoded") ? request.Form : new NameValueCollection() })
                parameters.AddRange(values.AllKeys.Where(k => k != null).SelectMany(k => values.GetValues(k).Select(v => new KeyValuePair<string, string>(k, v))));
            var normalized = string.Join("&", parameters.Select(p => Encode(p.Key) + "=" + Encode(p.Value)).OrderBy(p => p, StringComparer.Ordinal));
            var url = "http://" + request.Headers["Host"] + "/twitter/" + string.Join("/", request.Segments.Select(Uri.EscapeDataString));
            var baseString = request.Method + "&" + Encode(url) + "&" + Encode(normalized);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecrets[token]))))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) == signature ? account : null;
        }

        /// <summary>
        /// Percent-encoding of RFC 3986, as OAuth 1.0 signs.
        /// </summary>
        private static string Encode(string value)
        {
            return Regex.Replace(Uri.EscapeDataString(value ?? ""), "[!*'()]", m => "%" + ((int)m.Value[0]).ToString("X2"));
        }

        private class Account
        {
            public long Id { get; set; }

            public string ScreenName { get; set; }

            public List<JObject> Statuses { get; } = new List<JObject>();

            public JObject User()
            {
                return new JObject { ["id"] = Id, ["id_str"] = Id.ToString(), ["screen_name"] = ScreenName, ["name"] = ScreenName, ["statuses_count"] = Statuses.Count };
            }
        }
    }
}
