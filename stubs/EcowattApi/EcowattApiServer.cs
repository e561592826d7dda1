// Stand-in for RTE's Ecowatt API: issues OAuth tokens for one secret key and serves the signals to their bearers.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace EcowattApi
{
    public class EcowattApiServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, DateTime> tokenExpiries = new Dictionary<string, DateTime>();
        private readonly string secretKey;
        private readonly string signals;
        private readonly TimeSpan tokenLifetime;

        /// <summary>
        /// Listens on the prefix (a wildcard host, such as http://*:8090/, also serves requests sent to it as a proxy).
        /// </summary>
        public EcowattApiServer(string prefix, string secretKey, string signals, TimeSpan tokenLifetime)
        {
            this.secretKey = secretKey;
            this.signals = signals;
            this.tokenLifetime = tokenLifetime;
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Listen);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string authorization = context.Request.Headers["Authorization"] ?? "";
            int status = 401;
            string body = "";
            switch (context.Request.Url.AbsolutePath.TrimEnd('/'))
            {
                case "/token/oauth":
                    if (authorization == "Basic " + secretKey)
                    {
                        string token = Guid.NewGuid().ToString("N");
                        tokenExpiries[token] = DateTime.UtcNow + tokenLifetime;
                        body = $"{{\"access_token\":\"{token}\",\"token_type\":\"Bearer\",\"expires_in\":{(int)tokenLifetime.TotalSeconds}}}";
                        status = 200;
                    }
                    break;
                case "/open_api/ecowatt/v4/signals":
                    if (authorization.StartsWith("Bearer ") && tokenExpiries.TryGetValue(authorization.Substring(7), out DateTime expiry) && expiry > DateTime.UtcNow)
                    {
                        body = signals;
                        status = 200;
                    }
                    break;
                default:
                    status = 404;
                    break;
            }
            byte[] content = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(content, 0, content.Length);
            context.Response.Close();
        }
    }
}
