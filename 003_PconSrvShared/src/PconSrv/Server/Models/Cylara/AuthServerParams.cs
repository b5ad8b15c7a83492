/*
 * Groups the values sent to an auth server and two token result shapes with matching fields.
 */
using System;

namespace PconSrv.Server.Models.Cylara
{
    public class AuthServerParams
    {
        /// <summary>
        /// Public fields, not properties; System.Text.Json skips fields unless IncludeFields is
        /// enabled.
        /// </summary>
        public String Client_id;
        public String Client_secret;
        public String Audience;
        public String Grant_type;

        public AuthServerParams(String client_id, String client_secret, String audience, String grant_type)
        {
            Client_id = client_id;
            Client_secret = client_secret;
            Audience = audience;
            Grant_type = grant_type;
        }
    }


    /// <summary>
    /// The names follow the OAuth 2.0 token response, where expires_in counts seconds.
    /// </summary>
    public class TC_AuthServerParams_Result
    {
        public String? access_token { get; set; }
        public int expires_in { get; set; }
        public string token_type { get; set; }
    }

    /// <summary>
    /// Same as TC_AuthServerParams_Result except that token_type is nullable.
    /// </summary>
    public class RestResponseAuthTokenRecord
    {
        public String? access_token { get; set; }
        public int expires_in { get; set; }
        public String? token_type { get; set; }
    }
}
