/*
 * Sends authenticated JSON requests to the API and deserializes the replies. The constructor
 * builds an AuthHelper on the same HttpClient, using the configured auth URL. SendRequestAsync
 * first has that helper check or refresh the token, then attaches the cached access token as a
 * Bearer header, sends the request and maps the response body to T.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BRARETIA.SmartConnector.EcowattApiExtension
{
    public class BaseApiHelper
    {
        private readonly EcowattApiConfigOptions ecowattApiConfigOptions;
        protected readonly HttpClient client;
        private readonly AuthHelper authHelper;
        public EcowattApiConfigOptions EcowattApiConfigOptions {
            get { return ecowattApiConfigOptions; }
        }
        protected AuthHelper AuthHelper
        {
            get { return authHelper; }
        }

        
        public BaseApiHelper(EcowattApiConfigOptions _ecowattApiConfigOptions, HttpClient client)
        {
            ecowattApiConfigOptions=_ecowattApiConfigOptions;
            this.client = client;
            // A null auth URL becomes an empty string, which makes AuthHelper throw
            // InvalidOperationException on the first token fetch, because the initial expiry of 0
            // forces a fetch.
            authHelper = new AuthHelper(_ecowattApiConfigOptions, client, ecowattApiConfigOptions.EcowattApiAuthUrl ??  "");
        }
        protected async Task<T> SendRequestAsync<T>(string endpoint, HttpMethod action, string reqBody)
        {
            try
            {
                // CheckTokenValidity either returns true or throws, so in practice the else branch
                // below is not reached by a false result.
                if (await this.AuthHelper.CheckTokenValidity())
                {
                    string token = this.AuthHelper?.GetTokenData().AccessToken;
                    var request = new HttpRequestMessage(action, endpoint);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    // A body is attached only when reqBody is non-empty, so GET calls that pass ""
                    // are sent without content.
                    if (!string.IsNullOrEmpty(reqBody))
                        request.Content = new StringContent(reqBody, Encoding.UTF8, "application/json");

                    var response = await client.SendAsync(request);
                    // A non-success status code throws HttpRequestException here, before any
                    // deserialization is attempted.
                    response.EnsureSuccessStatusCode();
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync())!;
                }
                else
                {
                    throw new OperationCanceledException($"Failed to fetch data from {endpoint}");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
