/*
 * Wraps one HttpClient for JSON REST calls, with an async and a blocking form of PUT, GET, POST
 * and DELETE. Each method sends its request, turns a non-success status into an error through
 * EnsureSuccessStatusCode, and returns the response body in a RestAPIResult. Any exception,
 * including network failures and timeouts, becomes Success = false with the exception text in
 * Message, so none of these methods throws for a failed request. Construct the client, optionally
 * call Init to configure it, issue requests, then Dispose it.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Lib.Network
{
    public class RESTClient : IDisposable
    {
        HttpClient _httpClient;

        /// <summary>
        /// When isProxy is false the handler bypasses any proxy; when it is true the handler keeps
        /// its default proxy settings.
        /// </summary>
        public RESTClient(bool isProxy)
        {
            var handler = new HttpClientHandler();
            if (isProxy == false)
            {
                handler.UseProxy = false;
            }

            _httpClient = new HttpClient(handler);
        }

        /// <summary>
        /// Passes the shared HttpClient to the callback, for example to set BaseAddress, default
        /// headers or Timeout. HttpClient rejects changes to BaseAddress and Timeout after its
        /// first request, so Init belongs before any call.
        /// </summary>
        public void Init(Action<HttpClient> func)
        {
            func.Invoke(_httpClient);
        }

        public async Task<RestAPIResult> PutAsync(string url, string data)
        {
            try
            {
                var requestContent = new StringContent(data, Encoding.UTF8, "application/json");
                // StringContent already set application/json with charset=utf-8; replacing it
                // drops the charset parameter, so the header reads just application/json while the
                // body stays UTF-8.
                requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await _httpClient.PutAsync(url, requestContent).ConfigureAwait(false);
                // A non-2xx status throws HttpRequestException here, so an error response's body
                // is never returned; the catch turns it into Success = false.
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                // The message embeds exception.ToString(), so it carries the exception type,
                // message and stack trace.
                return new RestAPIResult { Success = false, Message = $"PutAsync error. {exception}" };
            }
        }

        public RestAPIResult PutSync(string url, string data)
        {
            try
            {
                var requestContent = new StringContent(data, Encoding.UTF8, "application/json");
                requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // Blocks the calling thread until the request completes; GetAwaiter().GetResult()
                // rethrows the original exception rather than an AggregateException, so the catch
                // sees the same error as in PutAsync.
                var response = _httpClient.PutAsync(url, requestContent).ConfigureAwait(false).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                string responseContent = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"PutSync error. {exception}" };
            }
        }

        /// <summary>
        /// Same success and error handling as PutAsync, without a request body.
        /// </summary>
        public async Task<RestAPIResult> GetAsync(string url)
        {
            try
            {
                var response = await _httpClient.GetAsync(url).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"GetAsync error. {exception}" };
            }
        }

        public RestAPIResult GetSync(string url)
        {
            try
            {
                // Blocking GET with the same unwrapped-exception behaviour as PutSync.
                var response = _httpClient.GetAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                string responseContent = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"GetSync error. {exception}" };
            }
        }

        /// <summary>
        /// Same flow as PutAsync but with POST; the JSON body and its content type are built in the
        /// same way.
        /// </summary>
        public async Task<RestAPIResult> PostAsync(string url, string data)
        {
            try
            {
                var requestContent = new StringContent(data, Encoding.UTF8, "application/json");
                requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                var response = await _httpClient.PostAsync(url, requestContent).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"PostAsync error. {exception}" };
            }
        }

        public RestAPIResult PostSync(string url, string data)
        {
            try
            {
                var requestContent = new StringContent(data, Encoding.UTF8, "application/json");
                requestContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // Blocking POST; a failure at any step returns Success = false with the exception
                // text instead of throwing.
                var response = _httpClient.PostAsync(url, requestContent).ConfigureAwait(false).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                string responseContent = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"PostSync error. {exception}" };
            }
        }

        public async Task<RestAPIResult> DeleteAsync(string url)
        {
            try
            {
                // DELETE sends no body; a successful response's body, possibly empty, is returned
                // in Message.
                var response = await _httpClient.DeleteAsync(url).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();

                string responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"DeleteAsync error. {exception}" };
            }
        }

        public RestAPIResult DeleteSync(string url)
        {
            try
            {
                // Blocking DELETE with the same error handling as the other sync methods.
                var response = _httpClient.DeleteAsync(url).ConfigureAwait(false).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                string responseContent = response.Content.ReadAsStringAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                return new RestAPIResult { Success = true, Message = responseContent };
            }
            catch (Exception exception)
            {
                return new RestAPIResult { Success = false, Message = $"DeleteSync error. {exception}" };
            }
        }

        /// <summary>
        /// Nulls the field after disposing, so a second Dispose does nothing; any later request
        /// method hits a NullReferenceException, which its catch returns as Success = false.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
            _httpClient = null;
        }
    }
}
