/*
 * Deserialization target for the token endpoint's reply; ExpiresIn, in seconds, sets the cached
 * expiry in AuthHelper.
 */
using Newtonsoft.Json;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class TokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public double ExpiresIn { get; set; }
    }
}
