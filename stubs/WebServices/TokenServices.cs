// Stand-in for the maker's token services (a sign-in service, not rebuilt): POST {Service}/AccessToken with a refresh
// token ({"refresh_token":…}, {"refreshToken":…} or, from the Exchange client, {"Value":…}) answers
// {"success":true,"message":<access token>}; any refresh token that is not empty is taken. A refresh token stands for
// its user: it is given the same access token of a service on each call, so that what a stand-in keeps by the token
// (the Outlook calendars) is that user's. The other stand-ins accept the access tokens issued here.
using System;
using System.Collections.Generic;

namespace StandIns.WebServices
{
    public class TokenServices : WebService
    {
        private static readonly Dictionary<string, string> issued = new Dictionary<string, string>();

        /// <summary>
        /// Whether a request's "Authorization: Bearer …" carries an access token issued here.
        /// </summary>
        public static bool Accepts(ServiceRequest request)
        {
            var authorization = request.Headers["Authorization"] ?? "";
            lock (issued)
                return authorization.StartsWith("Bearer ") && issued.ContainsValue(authorization.Substring(7));
        }

        public override ServiceResponse Handle(ServiceRequest request)
        {
            if (request.Method != "POST" || request.Segments.Length != 2 || request.Segments[1] != "AccessToken")
                return ServiceResponse.Json(new { Message = "No such token service." }, 404);
            var body = request.Json;
            var refreshToken = (string)(body?["refresh_token"] ?? body?["refreshToken"] ?? body?["Value"]);
            if (string.IsNullOrWhiteSpace(refreshToken))
                return ServiceResponse.Json(new { success = false, message = "The refresh token is empty." });
            string accessToken;
            lock (issued)
            {
                var user = request.Segments[0] + "\n" + refreshToken;
                if (!issued.TryGetValue(user, out accessToken))
                    issued[user] = accessToken = request.Segments[0] + "-" + Guid.NewGuid().ToString("N");
            }
            return ServiceResponse.Json(new { success = true, message = accessToken });
        }
    }
}
