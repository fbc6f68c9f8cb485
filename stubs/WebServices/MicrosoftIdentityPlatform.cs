// Stand-in for the sign-in of Microsoft's identity platform (https://login.microsoftonline.com/, a sign-in service, not
// rebuilt) as the POP3 receiver's Office 365 login calls it: POST {tenant}/oauth2/v2.0/token with a form of client_id and
// client_secret (client credentials) answers {"access_token":…,"token_type":"Bearer","expires_in":…}; any client id and
// secret that are not empty are taken, else an error as Microsoft's ({"error":…,"error_description":…}, 400). A mail
// server checks a token it is given (XOAUTH2) with Issued.
using System;
using System.Collections.Generic;

namespace StandIns.WebServices
{
    public class MicrosoftIdentityPlatform : WebService
    {
        private static readonly HashSet<string> issued = new HashSet<string>();

        /// <summary>
        /// Whether an access token was issued here.
        /// </summary>
        public static bool Issued(string accessToken)
        {
            lock (issued)
                return issued.Contains(accessToken);
        }

        public override ServiceResponse Handle(ServiceRequest request)
        {
            if (request.Method != "POST" || request.Segments.Length != 4 || string.Join("/", request.Segments, 1, 3) != "oauth2/v2.0/token")
                return ServiceResponse.Json(new { error = "invalid_request", error_description = "No such endpoint." }, 404);
            var form = request.Form;
            if (string.IsNullOrWhiteSpace(form["client_id"]))
                return ServiceResponse.Json(new { error = "invalid_request", error_description = "The request body must contain the following parameter: 'client_id'." }, 400);
            if (string.IsNullOrWhiteSpace(form["client_secret"]))
                return ServiceResponse.Json(new { error = "invalid_client", error_description = "The request body must contain the following parameter: 'client_secret'." }, 400);
            var accessToken = request.Segments[0] + "-" + Guid.NewGuid().ToString("N");
            lock (issued)
                issued.Add(accessToken);
            return ServiceResponse.Json(new { access_token = accessToken, token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599 });
        }
    }
}
