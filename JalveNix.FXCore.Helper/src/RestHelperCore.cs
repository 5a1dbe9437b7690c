/*
 * Wraps a JSON REST service under one base address: Post, PostForm, Put, Get, Delete and GetFile
 * go through Send, SendForm or SendFile, which run each attempt inside a retry policy, build a new
 * request for the base plus "/" plus the endpoint, and hand it to Execute or ExecuteFile.
 * ExecuteResponse then adds the accept header and, when a token is set, a bearer header, and sends
 * through one static HttpClient shared by every instance. The token is per-instance state set by
 * SetToken and read at each send, so it can change between calls. Upload works outside this path,
 * with its own client, a thirty-minute timeout and no retries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Polly;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace JalveNix.FXCore.Helper
{
    public class RestHelperCore
    {
        /// <summary>
        /// Prefix of every request URL; the code inserts exactly one slash between it and the
        /// endpoint, so neither side should carry its own slash there.
        /// </summary>
        private readonly string _endpointBase;
        /// <summary>
        /// Sent as a bearer token on each request when non-empty; null or empty sends no
        /// Authorization header.
        /// </summary>
        private string _token;
        /// <summary>
        /// Retries after the first attempt, so one call makes at most three attempts.
        /// </summary>
        private const int POLICY_RETRY_COUNT = 2;
        /// <summary>
        /// Base of the wait, raised to the retry number; with 1 every wait is one second.
        /// </summary>
        private const int SLEEP_DURATION_PROVIDER_FACTOR = 1;
        private const string ACCEPT = "application/json";
        private const string CONTENT_TYPE = "application/json";
        /// <summary>
        /// One client for every request but Upload, so connections are reused and not left open.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public RestHelperCore(string endpointBase)
        {
            _endpointBase = endpointBase;
        }

        public void SetToken(string token)
        {
            _token = token;
        }

        /// <summary>
        /// Serializes the request with camelCase property names, so a Name property goes out as
        /// name.
        /// </summary>
        public async Task<T> Post<T, R>(string endpoint, R request) where R : class
        {
            return await Send<T, R>(HttpMethod.Post, endpoint, request).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike Post, serializes with default settings, so property names keep their C# casing;
        /// the body is still JSON, not form-encoded.
        /// </summary>
        public async Task<T> PostForm<T, R>(string endpoint, R request) where R : class
        {
            return await SendForm<T, R>(HttpMethod.Post, endpoint, request).ConfigureAwait(false);
        }

        public async Task<T> Put<T, R>(string endpoint, R request) where R : class
        {
            return await Send<T, R>(HttpMethod.Put, endpoint, request).ConfigureAwait(false);
        }

        public async Task<T> Delete<T>(string endpoint)
        {
            return await Send<T>(HttpMethod.Delete, endpoint).ConfigureAwait(false);
        }

        public async Task<T> Get<T>(string endpoint)
        {
            return await Send<T>(HttpMethod.Get, endpoint).ConfigureAwait(false);
        }

        public async Task<byte[]> GetFile(string endpoint)
        {
            return await SendFile(HttpMethod.Get, endpoint, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends no body; Get and Delete use this.
        /// </summary>
        public async Task<T> Send<T>(HttpMethod method, string endpoint)
        {

            return await Send<T, object>(method, endpoint, null).ConfigureAwait(false);
        }

        /// <summary>
        /// Posts the bytes as a part named File plus one text part per field entry; a failure
        /// status throws HttpRequestException before the body is read.
        /// </summary>
        public async Task<T> Upload<T>(string endpoint, byte[] fileBytes, string fileName, Dictionary<string, string> fields)
        {
            using (var client = new HttpClient(new HttpClientHandler()))
            {
                client.Timeout = TimeSpan.FromMinutes(30);
                using (var content = new MultipartFormDataContent())
                {
                    client.DefaultRequestHeaders.TryAddWithoutValidation("content-type", "multipart/form-data; boundary=----WebKitFormBoundary7MA4YWxkTrZu0gW");
                    content.Add(new StreamContent(new System.IO.MemoryStream(fileBytes)), "File", fileName);
                    // fields must not be null, since it is enumerated directly.
                    foreach (var pair in fields)
                    {
                        content.Add(new StringContent(pair.Value), pair.Key);
                    }

                    var serviceUrl = _endpointBase + "/" + endpoint;

                    using (var response = await client.PostAsync(serviceUrl, content))
                    {
                        response.EnsureSuccessStatusCode();
                        return await GetResponse<T>(response);
                    }
                }
            }
        }

        /// <summary>
        /// The caller's content is attached as it is, with no serialization.
        /// </summary>
        public async Task<T> Send<T>(HttpMethod method, string endpoint, HttpContent content)
        {
            var policy = GetPolicy(endpoint);
            return await policy.ExecuteAsync(async () =>
            {
                // A new request message is built inside the retried delegate because HttpClient
                // refuses to send the same HttpRequestMessage twice.
                var message = new HttpRequestMessage(method, _endpointBase + "/" + endpoint);
                if (content != null)
                {
                    message.Content = content;
                }
                return await Execute<T>(message);
            });
        }

        private async Task<T> Send<T, R>(HttpMethod method, string endpoint, R request) where R : class
        {
            var policy = GetPolicy(endpoint);
            return await policy.ExecuteAsync(async () =>
            {
                var message = new HttpRequestMessage(method, _endpointBase + "/" + endpoint);
                if (request != null)
                {
                    // A null request sends no body.
                    message.Content = GetHttpContent(request);
                }
                return await Execute<T>(message);
            });
        }

        /// <summary>
        /// Returns the raw response body as bytes instead of deserializing JSON.
        /// </summary>
        public async Task<byte[]> SendFile(HttpMethod method, string endpoint, HttpContent content)
        {
            var policy = GetPolicy(endpoint);
            return await policy.ExecuteAsync(async () =>
            {
                var message = new HttpRequestMessage(method, _endpointBase + "/" + endpoint);
                if (content != null)
                {
                    message.Content = content;
                }
                return await ExecuteFile(message);
            });
        }

        private async Task<T> SendForm<T, R>(HttpMethod method, string endpoint, R request) where R : class
        {
            var policy = GetPolicy(endpoint);
            return await policy.ExecuteAsync(async () =>
            {
                var message = new HttpRequestMessage(method, _endpointBase + "/" + endpoint);
                if (request != null)
                {
                    message.Content = new StringContent(
                        JsonConvert.SerializeObject(request),
                        Encoding.UTF8,
                        CONTENT_TYPE);
                }
                return await Execute<T>(message);
            });
        }

        private async Task<T> Execute<T>(HttpRequestMessage message)
        {
            // An error status throws instead of its body being deserialized as T.
            using (var response = await ExecuteResponse(message).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await GetResponse<T>(response).ConfigureAwait(false);
            }
        }

        private async Task<byte[]> ExecuteFile(HttpRequestMessage message)
        {
            // An error status throws instead of its body being returned as the file.
            using (var response = await ExecuteResponse(message).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsByteArrayAsync();
            }
        }

        private async Task<HttpResponseMessage> ExecuteResponse(HttpRequestMessage message)
        {
            // Headers go on each message rather than on the shared client's defaults, because that
            // client serves every instance and each may hold a different token.
            message.Headers.TryAddWithoutValidation("accept", ACCEPT);
            if (!string.IsNullOrEmpty(_token))
            {
                message.Headers.TryAddWithoutValidation("Authorization", "Bearer " + _token);
            }
            return await Client.SendAsync(message).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a fresh policy for each call, waiting one second before each of the two retries;
        /// the retry callback does nothing.
        /// </summary>
        private AsyncPolicy GetPolicy(string endpoint)
        {
            // Only an HttpRequestException of a failed send, which holds its cause as the inner
            // exception, is retried; timeouts, cancellations and non-success status codes (the
            // exception of EnsureSuccessStatusCode holds none) are not.
            return Policy
                .Handle<HttpRequestException>(ex => ex.InnerException != null)
                .WaitAndRetryAsync(
                    POLICY_RETRY_COUNT,
                    retryAttempt => TimeSpan.FromSeconds(Math.Pow(SLEEP_DURATION_PROVIDER_FACTOR, retryAttempt)),
                    (ex, time, retry, ctx) =>
                        {
                        }
                );
        }

        private HttpContent GetHttpContent<T>(T content)
        {
            var settings = new JsonSerializerSettings();
            // Property names become camelCase at every nesting level, so OrderId is sent as
            // orderId.
            settings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return new StringContent(
                JsonConvert.SerializeObject(content, settings),
                Encoding.UTF8,
                CONTENT_TYPE);
        }

        /// <summary>
        /// An empty body yields default(T), null for reference types or 0 for int, so a reply with
        /// no content does not fail deserialization.
        /// </summary>
        private async Task<T> GetResponse<T>(HttpResponseMessage message)
        {
            var content = await message.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (string.IsNullOrEmpty(content))
            {
                return default(T);
            }
            // Newtonsoft matches property names case-insensitively by default, so camelCase
            // replies still fill PascalCase properties.
            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}
