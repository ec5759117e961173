/*
 * Gives REST clients a base class that builds a private dependency-injection container holding one
 * named HttpClient registration, then offers GET, POST, PUT and DELETE helpers on top of it. Each
 * send helper gets a client through GetClient, builds the request with RequestMessage, adds
 * authorization headers, runs an optional caller callback, serialises any body to JSON and sends
 * it. A non-success status becomes ApiRequestFailedException. JSON replies go through
 * ParseJsonResponseAsync and binary replies through HttpContentHelper. WithRetryAsync can wrap any
 * of these calls, and disposing the instance disposes the container behind the client factory.
 */
using Solrarel.Net.RestApi;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Solrarel.Net
{
    /// <summary>
    /// Subclasses call the protected helpers. Each overload without accessToken and credential
    /// forwards to its full counterpart, passing null for both.
    /// </summary>
    public class ApiClientBase : IDisposable
    {
        /// <summary>
        /// Default for allowCompression on every send helper, so requests advertise deflate and
        /// gzip unless the caller passes false. RequestMessage's own default is false, so code that
        /// calls it directly must opt in.
        /// </summary>
        const bool CompressionIsOnByDefault = true;

        /// <summary>
        /// Set by the first Dispose call, so later calls, including the finalizer, skip the
        /// teardown.
        /// </summary>
        bool disposedValue;

        /// <summary>
        /// Name of the HttpClient registration made in the constructor. GetClient looks the client
        /// up by the same value, so the two must stay equal.
        /// </summary>
        string clientName;

        /// <summary>
        /// Container built in the constructor that owns the client factory. Dispose disposes it and
        /// clears the field.
        /// </summary>
        ServiceProvider serviceProvider;
        /// <summary>
        /// Resolved once from serviceProvider; GetClient creates every client from it.
        /// </summary>
        IHttpClientFactory httpClientFactory;

        string apiEnvironmentValue;
        /// <summary>
        /// Environment value passed to the constructor, kept for subclasses; only the constructor
        /// sets it.
        /// </summary>
        protected string ApiEnvironment
        {
            get
            {
                return apiEnvironmentValue;
            }
            private set
            {
                apiEnvironmentValue = value;
            }
        }

        string baseUrlValue;
        /// <summary>
        /// URL after UrlHelper.AdjustUrlForEnvironment has applied the environment. It becomes the
        /// BaseAddress of every client, so a relative requestUri resolves against it.
        /// </summary>
        protected string BaseUrl {  
            get
            {
                return baseUrlValue;
            }
            private set
            {
                baseUrlValue = value;
            }
        }

        /// <summary>
        /// BaseUrl must be set before the registration below, because the lambda reads it. The
        /// lambda does not run here: the factory runs it each time it creates a client. A BaseUrl
        /// that is not an absolute URI therefore surfaces as a UriFormatException on the first
        /// GetClient call, not in the constructor.
        /// </summary>
        public ApiClientBase(string name, string baseUrl, string apiEnvironment,
            Action<HttpClient> configureClient = null)
        {
            clientName = name;
            ApiEnvironment = apiEnvironment;
            BaseUrl = UrlHelper.AdjustUrlForEnvironment(baseUrl, apiEnvironment);

            var services = new ServiceCollection();
            services.AddHttpClient(name, c =>
            {
                c.BaseAddress = new Uri(BaseUrl);
                // These default headers go on every client this registration creates.
                // configureClient runs after them, so it can change or remove them.
                c.DefaultRequestHeaders.Add("X-Client-Type", "LUCIO");
                c.DefaultRequestHeaders.Add("X-Client-Version", "v1.0");

                // configureClient is optional. When supplied, it runs for every created client,
                // not just once.
                if (configureClient != null)
                {
                    configureClient(c);
                }
            });

            // Building the provider fixes the registration; any later change to services would not
            // reach it.
            serviceProvider = services.BuildServiceProvider();

            // AddHttpClient above registers the factory, so this lookup finds it rather than
            // returning null.
            httpClientFactory = serviceProvider.GetService<IHttpClientFactory>();
        }

        /// <summary>
        /// Runs only if Dispose was never called, since Dispose suppresses finalization; it takes
        /// the same teardown path.
        /// </summary>
        ~ApiClientBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after the teardown stops the finalizer from running the
            // same work again.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so both the explicit path and the finalizer path
        /// dispose the container. A subclass that overrides this should call the base method so the
        /// container is released and the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The null-conditional call tolerates a missing container. Setting the field to
                // null drops the reference once it is disposed.
                serviceProvider?.Dispose();
                serviceProvider = null;

                disposedValue = true;
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for null and for empty strings alike. accessToken is
        /// checked first, so when both values are missing only accessToken is reported.
        /// </summary>
        protected void CheckCredentials(string accessToken, string credential)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                throw new ArgumentNullException("accessToken", "Cannot be null or empty");
            }
            if (string.IsNullOrEmpty(credential))
            {
                throw new ArgumentNullException("credential", "Cannot be null or empty");
            }
        }

        /// <summary>
        /// Calls functionPtr up to timesToRetry times and returns the first successful result. Only
        /// WebException and HttpRequestException count as transient: each is recorded and followed
        /// by a wait before the next try. Any other exception, cancellation included, ends the loop
        /// at once and is thrown. With the defaults, three transient failures give calls at about 0
        /// s, 1 s and 2 s, then one more 1 s wait after the third failure before the last exception
        /// is thrown.
        /// </summary>
        protected async Task<T> WithRetryAsync<T>(Func<Task<T>> functionPtr, int timesToRetry = 3,
            int backoffIntervalMilliseconds = 1000)
        {
            // Holds the most recent failure so it can be thrown once the attempts run out. It
            // stays null when timesToRetry is zero or less, because functionPtr is then never
            // called.
            Exception lastEx = null;
            for (int times = 0; times < timesToRetry; times++)
            {
                try
                {
                    return await functionPtr();
                }
                catch (WebException ex)
                {
                    // Retry if this appears to be a transient error
                    lastEx = ex;
                }
                catch (HttpRequestException ex)
                {
                    // Retry if this appears to be a transient error
                    lastEx = ex;
                }
                catch (Exception ex)
                {
                    // A non-transient failure is recorded and the loop is left without waiting, so
                    // the caller sees it after a single attempt.
                    lastEx = ex;
                    break;
                }

                // The wait is fixed, not growing. It also runs after the final failed attempt,
                // because the loop condition is only checked after the wait.
                await Task.Delay(backoffIntervalMilliseconds);
            }

            // Throws the last recorded exception. If lastEx is still null, throwing it makes the
            // runtime raise a NullReferenceException instead.
            throw lastEx;
        }

        /// <summary>
        /// Same transient/non-transient rule as the generic overload, for calls with no result.
        /// Here timesToRetry has no default and there is no delay, so transient failures are
        /// retried immediately.
        /// </summary>
        protected async Task WithRetryAsync(Func<Task> functionPtr, int timesToRetry)
        {
            Exception lastEx = null;
            for (int times = 0; times < timesToRetry; times++)
            {
                try
                {
                    await functionPtr();
                    return;
                }
                catch (WebException ex)
                {
                    // WebException is treated as transient: it is recorded and the next attempt
                    // starts straight away.
                    lastEx = ex;
                }
                catch (HttpRequestException ex)
                {
                    lastEx = ex;
                }
                catch (Exception ex)
                {
                    // Any other exception stops retrying after this attempt.
                    lastEx = ex;
                    break;
                }
            }

            // Reached once every attempt failed transiently or after a non-transient break. A
            // timesToRetry of zero or less leaves lastEx null, which yields a
            // NullReferenceException.
            throw lastEx;
        }

        /// <summary>
        /// Wraps an already serialised JSON string as a UTF-8 body. Every JSON-sending helper uses
        /// it, so each body carries the application/json Content-Type with a utf-8 charset.
        /// </summary>
        HttpContent JsonContent(string jsonValue)
        {
            return new StringContent(jsonValue, Encoding.UTF8, /*Content-Type:*/ "application/json");
        }

        /// <summary>
        /// Turns a response into T in three steps. A non-success status first becomes
        /// ApiRequestFailedException. Then the Content-Type is checked. Finally the body bytes are
        /// decoded as UTF-8 and deserialised with Json.NET. The body is decoded as UTF-8 whatever
        /// charset the header names.
        /// </summary>
        protected async Task<T> ParseJsonResponseAsync<T>(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
            }

            using (HttpContent content = response.Content)
            {
                // expecting application/json
                // ensure that is the case, we know how to parse that format
                if ((content.Headers.ContentType?.MediaType?.IndexOf(
                    "application/json", StringComparison.OrdinalIgnoreCase) ?? -1) < 0)
                {
                    // Reached when the media type does not contain application/json or the header
                    // is absent. A missing header yields -1 through the ?? fallback, and the
                    // message then ends after Received. The match is a case-insensitive substring
                    // test on MediaType only, so application/JSON passes and text/json fails.
                    throw new ProtocolViolationException("Expected Content-Type application/json. "
                        + "Received " + content.Headers.ContentType?.MediaType);
                }

                var value = await Http.HttpContentHelper.ReadByteArrayResponseContentAsync(content);
                // A body consisting of the JSON literal null yields default(T) rather than an
                // exception. Malformed JSON throws from DeserializeObject.
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(value));
            }
        }

        /// <summary>
        /// Builds a request for requestUri, which is resolved against the client's BaseAddress when
        /// it is not absolute. When allowCompression is true, it adds the Accept-Encoding values
        /// deflate and gzip, both without a quality weight. This method only sets headers and
        /// decompresses nothing itself.
        /// </summary>
        protected HttpRequestMessage RequestMessage(HttpMethod method, string requestUri,
            bool allowCompression = false)
        {
            HttpRequestMessage requestMessage = new HttpRequestMessage(method, requestUri);

            if (allowCompression)
            {
                requestMessage.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
                requestMessage.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            }

            return requestMessage;
        }

        protected async Task<T> GetJsonAsync<T>(string requestUri, CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with a null access token and credential, leaving authorization to
            // TryAddAuthorizationHeaders and configureRequest.
            return await GetJsonAsync<T>(requestUri, null, null, cancellationToken,
                allowCompression, configureRequest);
        }

        /// <summary>
        /// Sends a GET and parses the JSON reply into T. Authorization headers are added before
        /// configureRequest runs, so the callback sees them and can override them.
        /// </summary>
        protected async Task<T> GetJsonAsync<T>(string requestUri, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Get, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                // The await inside the using finishes parsing before the response is disposed, so
                // the body is fully read while still available.
                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    return await ParseJsonResponseAsync<T>(response);
                }
            }
        }

        /// <summary>
        /// Credential-free overload of the bodiless DELETE below.
        /// </summary>
        protected async Task DeleteAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            await DeleteAsync(requestUri, null, null, cancellationToken, allowCompression,
                configureRequest);
        }

        /// <summary>
        /// Sends a DELETE without a body and ignores any reply body. Only the status is checked,
        /// and a failure status becomes ApiRequestFailedException.
        /// </summary>
        protected async Task DeleteAsync(string requestUri, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Delete, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }
                }
            }
        }

        /// <summary>
        /// Credential-free overload of the DELETE with a JSON body.
        /// </summary>
        protected async Task DeleteJsonAsync<T>(string requestUri, T content,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            await DeleteJsonAsync<T>(requestUri, content, null, null,
                cancellationToken, allowCompression, configureRequest);
        }

        /// <summary>
        /// DELETE with a JSON body. A null content sends no body at all, rather than the JSON text
        /// null.
        /// </summary>
        protected async Task DeleteJsonAsync<T>(string requestUri, T content,
            string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Delete, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                // The body is attached after configureRequest. Any Content the callback set is
                // therefore replaced when content is not null, and kept when it is null.
                if (content != null)
                {
                    string jsonValue = JsonConvert.SerializeObject(content, Formatting.None);
                    request.Content = JsonContent(jsonValue);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }
                }
            }
        }

        /// <summary>
        /// Credential-free overload of the bodiless POST.
        /// </summary>
        protected async Task PostAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            await PostAsync(requestUri, null, null, cancellationToken, allowCompression,
                configureRequest);
        }
        
        /// <summary>
        /// POST without a body. It returns normally on any 2xx status and throws
        /// ApiRequestFailedException otherwise.
        /// </summary>
        protected async Task PostAsync(string requestUri, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Post, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }
                }
            }
        }

        protected async Task<U> PostJsonAsync<T, U>(string requestUri, T content,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with null credentials to the POST whose reply is parsed into U.
            return await PostJsonAsync<T, U>(requestUri, content, null, null,
                cancellationToken, allowCompression,
                configureRequest);
        }

        /// <summary>
        /// POST with a JSON body whose reply is parsed into U. The status check happens inside
        /// ParseJsonResponseAsync, which also requires a JSON Content-Type on the reply.
        /// </summary>
        protected async Task<U> PostJsonAsync<T, U>(string requestUri, T content, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Post, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                if (content != null)
                {
                    string jsonValue = JsonConvert.SerializeObject(content, Formatting.None);
                    request.Content = JsonContent(jsonValue);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    return await ParseJsonResponseAsync<U>(response);
                }
            }
        }

        protected async Task PostJsonAsync<T>(string requestUri, T content,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with null credentials to the POST that ignores its reply body.
            await PostJsonAsync<T>(requestUri, content, null, null,
                cancellationToken, allowCompression, configureRequest);
        }
        
        /// <summary>
        /// POST with a JSON body where only the status matters; the reply body is not read.
        /// </summary>
        protected async Task PostJsonAsync<T>(string requestUri, T content, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Post, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                if (content != null)
                {
                    string jsonValue = JsonConvert.SerializeObject(content, Formatting.None);
                    request.Content = JsonContent(jsonValue);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }
                }
            }
        }

        protected async Task<byte[]> PostJsonReceiveByteArrayAsync<T>(
            string requestUri, T content,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with null credentials to the byte-returning POST below.
            return await PostJsonReceiveByteArrayAsync<T>(requestUri, content, null, null,
                cancellationToken, allowCompression, configureRequest);
        }

        /// <summary>
        /// POST with a JSON body that returns the raw reply bytes. Unlike the JSON readers, it
        /// makes no Content-Type check, so any media type is accepted.
        /// </summary>
        protected async Task<byte[]> PostJsonReceiveByteArrayAsync<T>(
            string requestUri, T content,
            string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Post, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                if (content != null)
                {
                    string jsonValue = JsonConvert.SerializeObject(content, Formatting.None);
                    request.Content = JsonContent(jsonValue);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }

                    using (HttpContent responseContent = response.Content)
                    {
                        return await Http.HttpContentHelper.ReadByteArrayResponseContentAsync(responseContent);
                    }
                }
            }
        }

        protected async Task PutAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Credential-free overload of the bodiless PUT.
            await PutAsync(requestUri, null, null, cancellationToken, allowCompression,
                configureRequest);
        }

        /// <summary>
        /// PUT without a body; only the status is checked.
        /// </summary>
        protected async Task PutAsync(string requestUri, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Put, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }
                }
            }
        }

        protected async Task<U> PutJsonAsync<T, U>(string requestUri, T content,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with null credentials to the PUT whose reply is parsed into U.
            return await PutJsonAsync<T, U>(requestUri, content, null, null,
                cancellationToken, allowCompression,
                configureRequest);
        }

        /// <summary>
        /// PUT with a JSON body whose reply is parsed into U.
        /// </summary>
        protected async Task<U> PutJsonAsync<T, U>(string requestUri, T content, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Put, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                if (content != null)
                {
                    string jsonValue = JsonConvert.SerializeObject(content, Formatting.None);
                    request.Content = JsonContent(jsonValue);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }

                    // The status is already known to be a success here, so ParseJsonResponseAsync
                    // goes straight on to its Content-Type check and deserialisation.
                    return await ParseJsonResponseAsync<U>(response);
                }
            }
        }

        protected async Task PutJsonAsync<T>(string requestUri, T content,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with null credentials to the PUT that ignores its reply body.
            await PutJsonAsync<T>(requestUri, content, null, null,
                cancellationToken, allowCompression, configureRequest);
        }

        /// <summary>
        /// PUT with a JSON body whose reply body is ignored. A null content sends no body.
        /// </summary>
        protected async Task PutJsonAsync<T>(string requestUri, T content, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Put, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                if (content != null)
                {
                    string jsonValue = JsonConvert.SerializeObject(content, Formatting.None);
                    request.Content = JsonContent(jsonValue);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }
                }
            }
        }

        protected async Task<byte[]> GetByteArrayAsync(string requestUri, CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            // Forwards with null credentials to the byte-returning GET below.
            return await GetByteArrayAsync(requestUri, null, null, cancellationToken, allowCompression,
                configureRequest);
        }

        /// <summary>
        /// GET returning the raw reply bytes, read through HttpContentHelper after the status
        /// check. No Content-Type check is made.
        /// </summary>
        protected async Task<byte[]> GetByteArrayAsync(string requestUri, string accessToken, string credential,
            CancellationToken cancellationToken = default(CancellationToken),
            bool allowCompression = CompressionIsOnByDefault,
            Action<HttpRequestMessage> configureRequest = null)
        {
            var client = GetClient();
            using (var request = RequestMessage(HttpMethod.Get, requestUri, allowCompression))
            {
                // Add/check the Authorization header
                request.TryAddAuthorizationHeaders(accessToken, credential);

                if (configureRequest != null)
                {
                    configureRequest(request);
                }

                using (HttpResponseMessage response = await client.SendAsync(request, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        throw await ApiRequestFailedException.FromHttpResponseMessageAsync(response);
                    }

                    using (var content = response.Content)
                    {
                        return await Http.HttpContentHelper.ReadByteArrayResponseContentAsync(content);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the factory for the client registered under clientName. Each call returns a new
        /// HttpClient instance with the registration's BaseAddress, default headers and
        /// configureClient applied again. The helpers do not dispose the client they get.
        /// </summary>
        protected HttpClient GetClient()
        {
            return httpClientFactory.CreateClient(clientName);
        }
    }
}
