/*
 * Obtains and caches access tokens for the API. CheckTokenValidity compares the current Unix time
 * with a stored expiry. Once that expiry has passed, it calls GetAuthTokenResponse, which sends
 * the secret as a Basic credential to the auth endpoint and stores the returned TokenResponse.
 * GetTokenData then hands that cached token to callers.
 */
using Mongoose.Common;
using Newtonsoft.Json;
using SmartConnector.Utilities;
using SxL.Common;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class AuthHelper
    {
        /// <summary>
        /// Unix seconds; starting at 0 makes the first CheckTokenValidity call always fetch a
        /// token.
        /// </summary>
        private long tokenExpirationTimeInUtc = 0;
        private readonly EcowattApiConfigOptions configOptions;
        private TokenResponse tokenResponse = null;
        public HttpClient Client { get; }
        public string AuthEndPoint { get; }
        public AuthHelper(EcowattApiConfigOptions configOptions, HttpClient client, string authEndPoint)
        {
            this.configOptions = configOptions;
            this.Client = client;
            this.AuthEndPoint = authEndPoint;
            

        }
        public long GetTokenExpirationTimeInUtc()
        {
            return tokenExpirationTimeInUtc;
        }

        public TokenResponse GetTokenData()
        {
           return tokenResponse;
        }

        public void SetTokenExpirationTimeInUtc(long value)
        {
            tokenExpirationTimeInUtc=value; 
        }
        public async Task<TokenResponse> GetAuthTokenResponse()
        {
            try
            {
                if (configOptions == null ||
                    string.IsNullOrEmpty(AuthEndPoint))
                {
                    throw new InvalidOperationException("Token Credential or AuthEndpoint infomration not sufficient");
                }
               
                HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, AuthEndPoint);
                // SecretKey is sent unchanged after "Basic ", so it must already be the encoded
                // credential string.
                req.Headers.Add("Authorization", $"Basic {configOptions.SecretKey}");
                HttpResponseMessage res = await Client.SendAsync(req);
                res.EnsureSuccessStatusCode();
                string content = await res.Content.ReadAsStringAsync();
                // The cached token is replaced only after a success status; a failed request
                // leaves the previous token in place.
                tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(content);
                return tokenResponse;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public async Task<bool> CheckTokenValidity()
        {
            bool isTokenValid = true;
            try
            {
                var currentTime = DateTimeOffset.UtcNow;
                if (currentTime.ToUnixTimeSeconds() >= GetTokenExpirationTimeInUtc())
                {
                    //refresh Token
                    await GetAuthTokenResponse();
                    var expirationTimeInSeconds = tokenResponse.ExpiresIn;
                    // The expiry is set 120 seconds early so renewal happens before the token
                    // lapses; for example, ExpiresIn 7200 at Unix time 1000 stores 8080.
                    tokenExpirationTimeInUtc = DateTimeOffset.UtcNow.AddSeconds(expirationTimeInSeconds).ToUnixTimeSeconds() - 120; // 2 mts token renewal span  
                    isTokenValid = true;
                    Logger.LogInfo(LogCategory.Processor, "Token Renewal Success");
                }

            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Processor, "Unable to retrive token successfull" + ex.Message + ex.InnerException?.ToString());
                isTokenValid = false;
                // Failures are logged and then rethrown, so this method only ever returns true.
                throw ex;
            }

            return isTokenValid;
        }
    }
}
