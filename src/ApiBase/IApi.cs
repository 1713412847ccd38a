/*
 * Generic HTTP request pipeline for service clients: a subclass supplies JSON (de)serialization
 * and may override client setup, error recovery and logging. Every Send* overload except the
 * multipart one funnels into one SendHttpUploadRequest, which builds or reuses a WebClient, adds
 * headers, dispatches by request type, lets TryHandleWebException turn an HTTP error into a
 * response string, and parses the result with TryParseResponse. Bad bodies and unhandled
 * WebExceptions surface as ApiException, while an empty body yields null rather than an error.
 * Debug output goes through WriteToDebug and appears only when ShowDebugMessages is true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

using SplitMediaLabs.Xsplit.AddinFramework;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;

namespace NicoVideo.ApiBase
{
    public abstract class IApi
    {
        protected abstract T Deserialize<T>(string s) where T : IResponse;
        protected abstract string Serialize<T>(T s) where T : IResponse;

        protected IApi(string displayName, string baseUrl)
        {
            DisplayName = displayName;
            BaseUrl = baseUrl;
            // Timeout never falls below MinimumTimeout: a RequestTimeout of 10000 gives 20000,
            // while 30000 stays 30000.
            Timeout = MinimumTimeout >= Utils.RequestTimeout ? MinimumTimeout : Utils.RequestTimeout;
        }

        public virtual bool ShowDebugMessages { get { return StaticClass.DevDebug; } }
        /// <summary>
        /// Read each time a preset client is built, so a change applies only to clients created
        /// afterwards.
        /// </summary>
        public virtual int Timeout { get; set; }

        /// <summary>
        /// Timeout in miliseconds.
        /// </summary>
        private const int MinimumTimeout = 20 * 1000;

        protected string DisplayName { get; private set; }
        protected string BaseUrl { get; private set; }

        /// <summary>
        /// Log summary only; a failed UserJson, for example, prints "Request failed.
        /// NicoVideo.UserJson", and a null response counts as failed.
        /// </summary>
        protected virtual string PrintResponse<T>(T response) where T : IResponse
        {
            return (response == null || !response.IsSuccessful ? "Request failed. " : "Request succeeded. ") + typeof(T).ToString();
        }

        protected virtual void WriteToDebug(string message)
        {
            if (ShowDebugMessages)
            {
                Utility.WriteToDebugView(string.Format("{0} :: {1}", DisplayName, message), "devdebug");
            }
        }

        /// <summary>
        /// Every request that is not handed a client uses this, so the base address set here
        /// decides where relative request paths go.
        /// </summary>
        protected virtual WebClient GetPresetWebClient()
        {
            var wc = new TimedWebClient(Timeout);
            wc.BaseAddress = BaseUrl;
            return wc;
        }

        /// <summary>
        /// The default declines every error, so the pipeline throws ApiException wrapping the
        /// WebException.
        /// </summary>
        protected virtual bool TryHandleWebException(WebException e, out string response)
        {
            response = null;
            return false;
        }

        protected virtual void WriteHttpRequestToDebug(string request, IDictionary<string, string> queries, HttpRequestType requestType)
        {
            WriteToDebug(string.Format("Sending {0} request. Relative URL: {1}{2}", requestType.Value, request,
                queries == null || queries.Count == 0 ? "" : "; Query string: " + Utility.ToQueryString(queries)));
        }

        protected virtual void WriteHttpRequestToDebug(string request, IDictionary<string, object> queries, HttpRequestType requestType)
        {
            WriteToDebug(string.Format("Sending {0} request. Relative URL: {1}{2}", requestType.Value, request,
                queries == null || queries.Count == 0 ? "" : "; Query string: " + Utility.ToQueryString(queries)));
        }

        protected virtual string UrlEncode(string input)
        {
            return Utility.EscapeUriDataStringRfc3986(input);
        }

        /// <summary>
        /// Private, so subclasses must use the constructor that sets DisplayName, BaseUrl and
        /// Timeout.
        /// </summary>
        private IApi()
        {
            
        }

        /// <summary>
        /// Overloads without a client argument pass null, which makes the pipeline create and
        /// dispose its own client.
        /// </summary>
        protected T SendGetRequest<T>(string request) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, null, null, HttpRequestType.GET, null);
        }
        protected T SendGetRequest<T>(string request, IDictionary<string, string> queries) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, null, HttpRequestType.GET, null);
        }

        protected T SendGetRequest<T>(string request, IDictionary<string, string> queries, IDictionary<string, string> headers) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, headers, HttpRequestType.GET, null);
        }
        protected T SendGetRequest<T>(string request, IDictionary<string, string> queries, IDictionary<string, string> headers, WebClient client) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, headers, HttpRequestType.GET, client);
        }

        protected T SendPostRequest<T>(string request, IDictionary<string, string> queries) where T : IResponse
        {
            return SendPostRequest<T>(request, queries, null);
        }
        protected T SendPostRequest<T>(string request, IDictionary<string, string> queries, IDictionary<string, string> headers) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, headers, HttpRequestType.POST, null);
        }
        protected T SendPostRequest<T>(string request, IDictionary<string, string> queries, IDictionary<string, string> headers, WebClient client) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, headers, HttpRequestType.POST, client);
        }

        protected T SendPostRequest<T>(string request, string data) where T : IResponse
        {
            return SendPostRequest<T>(request, data, null);
        }
        /// <summary>
        /// Sends data as the raw request body rather than as form fields; the value travels through
        /// the queries dictionary under the key "data".
        /// </summary>
        protected T SendPostRequest<T>(string request, string data, WebClient client) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, new Dictionary<string, string>() { { "data", data } }, null, HttpRequestType.POST_STRING, client);
        }

        protected T SendPutRequest<T>(string request, IDictionary<string, string> queries) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, HttpRequestType.PUT);
        }

        protected T SendDeleteRequest<T>(string request) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, null, HttpRequestType.DELETE);
        }

        private T SendHttpUploadRequest<T>(string request, IDictionary<string, string> queries, HttpRequestType requestType) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, null, requestType);
        }
        private T SendHttpUploadRequest<T>(string request, IDictionary<string, string> queries, IDictionary<string, string> headers, HttpRequestType requestType) where T : IResponse
        {
            return SendHttpUploadRequest<T>(request, queries, headers, requestType, null);
        }
        /// <summary>
        /// Core of the request methods above. Headers are added only to a client that has none yet,
        /// so a reused client keeps its first headers and ignores later ones.
        /// </summary>
        private T SendHttpUploadRequest<T>(string request, IDictionary<string, string> queries, IDictionary<string, string> headers, HttpRequestType requestType, WebClient client) where T : IResponse
        {
            String responseStr = null;

            // Only clients created here are disposed here; a client passed in stays owned by the
            // caller.
            bool disposeWhenDone = false;
            if (client == null)
            {
                client = GetPresetWebClient();
                disposeWhenDone = true;
            }

            try
            {
                // Logs before sending, so requests that later fail still appear in the log.
                WriteHttpRequestToDebug(request, queries, requestType);

                try
                {
                    if (headers != null && client.Headers.Count == 0)
                    {
                        foreach (var pair in headers)
                        {
                            client.Headers.Add(pair.Key, pair.Value);
                        }
                    }

                    // request by GET method
                    if (requestType.Equals(HttpRequestType.GET))
                    {
                        if (queries != null)
                        {
                            // WebClient appends QueryString to the relative address when it sends
                            // the GET.
                            client.QueryString = Utility.ToNameValueCollection(queries);
                        }
                        responseStr = client.DownloadString(request);
                    }
                    else if (requestType.Equals(HttpRequestType.DELETE))
                    {
                        // DELETE goes through UploadString with an empty body, because
                        // DownloadString only issues GET.
                        responseStr = client.UploadString(request, requestType.Value, string.Empty);
                    }
                    else if (requestType.Equals(HttpRequestType.POST_STRING))
                    {
                        if (queries == null)
                        {
                            throw new ArgumentNullException("queries");
                        }
                        else
                        {
                            // UploadString without a method argument sends POST.
                            responseStr = client.UploadString(request, queries["data"]);
                        }
                    }
                    else
                    {
                        // POST and PUT land here as form fields sent with the request type's
                        // method name; the reply bytes are decoded as UTF-8 whatever the client's
                        // Encoding is.
                        byte[] tres = client.UploadValues(request, requestType.Value, Utility.ToNameValueCollection(queries));
                        responseStr = System.Text.Encoding.UTF8.GetString(tres);
                    }
                }
                catch (WebException e)
                {
                    // A handled exception supplies the body, which is then parsed below like a
                    // normal response.
                    if (!TryHandleWebException(e, out responseStr))
                    {
                        throw new ApiException(null, e);
                    }
                }
                // An empty or null body returns default(T), so callers must handle null as well as
                // IsSuccessful being false.
                return TryParseResponse<T>(responseStr);
            }
            finally
            {
                if (disposeWhenDone)
                {
                    client?.Dispose();
                }
            }
        }

        /// <summary>
        /// The multipart upload bypasses GetPresetWebClient and the header logic, but it shares the
        /// error recovery and parsing.
        /// </summary>
        protected T SendMultipartPostRequest<T>(string url, Dictionary<string, object> updateParams) where T : IResponse
        {
            var httpWebResponse = default(HttpWebResponse);
            var responseStream = default(StreamReader);

            var responseStr = default(string);
            WriteHttpRequestToDebug(url, updateParams, HttpRequestType.POST_STRING);
            try
            {
                httpWebResponse = MultipartFormPost.MultipartFormDataPost(url, null, updateParams);
                using (var streamResponse = httpWebResponse.GetResponseStream())
                {
                    responseStream = new StreamReader(streamResponse);
                    responseStr = responseStream.ReadToEnd();
                }
            }
            catch (WebException e)
            {
                if (!TryHandleWebException(e, out responseStr))
                {
                    throw new ApiException(null, e);
                }
            }
            finally
            {
                // Reader and response are closed in finally, so they are released on the error
                // path too.
                if (responseStream != null)
                {
                    responseStream.Close();
                }

                if (httpWebResponse != null)
                {
                    httpWebResponse.Close();
                }
            }
            return (string.IsNullOrEmpty(responseStr) ? default(T) : TryParseResponse<T>(responseStr));
        }

        /// <summary>
        /// Any deserialization exception, or a null result, becomes an ApiException wrapping a
        /// ReceiveFailure WebException, so callers see one exception type for bad bodies.
        /// </summary>
        protected T TryParseResponse<T>(string responseString) where T : IResponse
        {
            WriteToDebug( string.Format("Parsing response string: {0}", responseString) );
            var response = default(T);

            if (!string.IsNullOrEmpty(responseString))
            {
                try
                {
                    response = Deserialize<T>(responseString);
                    if (response == null)
                    {
                        throw new ArgumentException(
                                "Response string does not match type argument",
                                "responseType");
                    }
                }
                catch (Exception e)
                {
                    throw new ApiException(null, new WebException(
                    "The remote server returned an unexpected response.", e,
                    WebExceptionStatus.ReceiveFailure, null));
                }
            }

            // The raw body is logged as well, so debug output contains whatever the server sent.
            WriteToDebug(string.Format("Deserialized response: {0}; {1}", PrintResponse(response), responseString));

            return response;
        }
    }
}
