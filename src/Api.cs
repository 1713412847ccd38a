/*
 * Wraps the service's OAuth and live-broadcast HTTP calls behind static methods that share one
 * private ApiImpl instance, so the access token and token type stored on it are process-wide
 * state. A token comes from SetAuthToken or from the two token-exchange methods, which POST to the
 * auth host and, on success, store the token and fetch the user profile right away. GetUser,
 * GetProgram and GetBroadcastStream then send that token as an Authorization header to the API
 * host, so a token must be stored before they are called. ApiImpl plugs JSON (de)serialization,
 * UTF-8 decoding, error-body recovery and log redaction into the IApi request pipeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using SplitMediaLabs.Xsplit.AddinFramework;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;
using NicoVideo.ApiBase;

namespace NicoVideo
{
    class Api
    {
        // NICO_AUTH_BASE_URL and NICO_API_BASE_URL point these at other servers, such as a stand-in.
        internal static readonly string AuthBaseUrl = Environment.GetEnvironmentVariable("NICO_AUTH_BASE_URL") ?? "https://oauth.nicovideo.jp";
        internal static readonly string ApiBaseUrl = Environment.GetEnvironmentVariable("NICO_API_BASE_URL") ?? "https://api.live2.nicovideo.jp";

        private const string AuthEndpoint = "/oauth2/authorize";
        private const string TokenEndpoint = "/oauth2/token";

        /// <summary>
        /// Shared by the authorization URL and by both token requests as redirect_uri.
        /// </summary>
        internal static string CallbackUrl = StaticClass.PluginAuthCallbackUrl;
        /// <summary>
        /// The client credentials go into every token request and are dropped from debug logs by
        /// the WriteHttpRequestToDebug overrides below.
        /// </summary>
        private static string ClientId = Properties.Resources.ClientId;
        private static string ClientSecret = Properties.Resources.ClientSecret;

        /// <summary>
        /// The one instance behind every static method; its AccessToken and TokenType hold the
        /// current token for all later calls.
        /// </summary>
        private static readonly ApiImpl ApiInstance = new ApiImpl();

        /// <summary>
        /// Builds the browser URL for the authorization-code flow: auth host and authorize path,
        /// then client_id, response_type=code and redirect_uri as query parameters.
        /// </summary>
        internal static string GetWebServerAuthUrl()
        {
            return string.Format("{0}{1}?" +
                "client_id={2}&response_type=code&redirect_uri={3}",
                AuthBaseUrl, AuthEndpoint,
                ClientId,
                CallbackUrl);
        }

        /// <summary>
        /// Exchanges the code sent back to the callback for a token; on success the token is stored
        /// on the shared instance and userJson holds the profile, otherwise userJson is null.
        /// </summary>
        public static AuthTokenJson GetAccessTokenFromCode(string code, out UserJson userJson)
        {
            return ApiInstance.GetAccessTokenFromCode(code, out userJson);
        }

        /// <summary>
        /// Works like GetAccessTokenFromCode but with a refresh token; a successful result replaces
        /// the shared token.
        /// </summary>
        public static AuthTokenJson GetAccessTokenFromRefreshToken(string refreshToken, out UserJson userJson)
        {
            return ApiInstance.GetAccessTokenFromRefreshToken(refreshToken, out userJson);
        }

        /// <summary>
        /// Passing null makes the base pipeline create, and later dispose, its own client on the
        /// API host.
        /// </summary>
        public static UserJson GetUser()
        {
            // 既にトークンを設定しているのでnullチェッカに阻まれない
            return ApiInstance.GetUser(null);
        }

        /// <summary>
        /// Asks for the user's on-air programs with the stored token;
        /// ProgramJson.ActiveOrNextProgramId picks which id to use.
        /// </summary>
        internal static ProgramJson GetProgram(string userId)
        {
            return ApiInstance.GetProgram(userId);
        }

        /// <summary>
        /// Only the access token and its type are kept here; the refresh token and expiry in the
        /// object are not stored.
        /// </summary>
        internal static void SetAuthToken(AuthTokenJson token)
        {
            ApiInstance.AccessToken = token.access_token;
            ApiInstance.TokenType = token.token_type;
        }

        /// <summary>
        /// Sends both userId and programId as query parameters, with the stored token in the
        /// header.
        /// </summary>
        internal static BroadcastStreamJson GetBroadcastStream(string userId, string programId)
        {
            return ApiInstance.GetBroadcastStream(userId, programId);
        }

        /// <summary>
        /// Binds IApi to the service: the default base URL is the API host, and the token requests
        /// switch their own client's BaseAddress to the auth host.
        /// </summary>
        private class ApiImpl : ApiBase.IApi
        {
            public ApiImpl()
                : this(false)
            {
            }
            public ApiImpl(bool debug)
                : base(NicoProps.ServiceName, ApiBaseUrl)
            {
            }

            /// <summary>
            /// Joined as "{TokenType} {AccessToken}" into the Authorization header; for example
            /// token type Bearer and token abc give "Bearer abc".
            /// </summary>
            public string AccessToken { get; set; }
            public string TokenType { get; set; }

            protected override T Deserialize<T>(string s)
            {
                return Utils.FromJson<T>(s);
            }
            protected override string Serialize<T>(T o)
            {
                return Utils.ToJson(o);
            }

            /// <summary>
            /// With UTF-8 set, DownloadString and UploadString encode and decode bodies as UTF-8
            /// instead of the WebClient default.
            /// </summary>
            protected override WebClient GetPresetWebClient()
            {
                var wc = base.GetPresetWebClient();
                wc.Encoding = Encoding.UTF8;
                return wc;
            }

            /// <summary>
            /// Turns an HTTP error into a usable response string, so callers get a
            /// NicoResponse-shaped failure instead of an exception. It returns false, which lets
            /// the base class throw, when there is no response at all (such as a timeout) or when a
            /// non-protocol error returns a body that cannot be parsed.
            /// </summary>
            protected override bool TryHandleWebException(WebException e, out string response)
            {
                response = null;

                if (e.Response == null)
                {
                    return false;
                }
                string responseText;
                // The error body is read into a string, and its stream disposed, before any
                // parsing.
                using (var responseStream = e.Response.GetResponseStream())
                {
                    responseText = Utility.GenerateStringFromStream(responseStream);
                }

                // 何らかの文字列が返ってきたが、空白ならば無視。
                if (responseText != null && responseText.Trim() != "")
                {
                    Utility.WriteToDebugView("WebException response stream: " + responseText);

                    // レスポンスがDeserialize可能な形式であればOK
                    try
                    {
                        // This only checks that the body deserializes to a non-null NicoResponse;
                        // the raw text is handed back and parsed again as the caller's type.
                        TryParseResponse<NicoResponse>(responseText);

                        response = responseText;
                        return true; // return success
                    }
                    catch
                    {
                        // parse失敗ならば、沼に片足（形式不明レスポンス）。
                    }
                }

                {
                    // 何らかの文字列が返ってきたが、空白であったか、DoResでのDeserializeに失敗した

                    if (e.Status == WebExceptionStatus.ProtocolError)
                    {
                        // The cast holds because a ProtocolError status means an HTTP response was
                        // received.
                        var httpResponse = (HttpWebResponse)e.Response;

                        if (string.IsNullOrEmpty(response))
                        {
                            // レスポンスの作成（statusCode == 200は入らない）
                            int statusCode = (int)httpResponse.StatusCode;
                            // Builds a minimal body from the status alone. For a 404 with a blank
                            // body this gives meta.status "404", errorCode "404" and the status
                            // description as errorMessage, which makes NicoResponse.IsSuccessful
                            // false.
                            var res = new NicoResponse { meta = new NicoMeta { status = statusCode.ToString() } };
                            
                            // 4xx、5xxエラーの時のみerrorCode, errorMessage項目を設定
                            if (statusCode >= 400) // StatusCode 400以上はエラー（4xxはクライアント側、5xxはサーバー側）
                            {
                                // errorCode is what marks a NicoResponse as failed, so a status
                                // below 400 yields a body that the base rule treats as successful.
                                res.meta.errorCode = res.meta.status;
                                res.meta.errorMessage = httpResponse.StatusDescription;
                            }
                            response = Serialize( res );
                        }

                        // A synthesized body counts as handled; the caller parses it as its own
                        // type, and that type's IsSuccessful rule decides the outcome.
                        return true; // return success
                    }
                }

                // Non-protocol failures whose body was blank or could not be parsed end here, and
                // the base class rethrows them as ApiException.
                return false;
            }

            /// <summary>
            /// Drops the OAuth credentials and grant values from what is logged; the request still
            /// sends them because only a filtered copy is passed on. Keys match exactly and
            /// case-sensitively.
            /// </summary>
            protected override void WriteHttpRequestToDebug(string request, IDictionary<string, string> queries, HttpRequestType requestType)
            {
                if (queries != null && queries.Any())
                {
                    string[] allQueryKeysToHide = { "client_id", "client_secret", "code", "refresh_token" };
                    queries = queries
                        .Where(kvp => !allQueryKeysToHide.Contains(kvp.Key))
                        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }

                base.WriteHttpRequestToDebug(request, queries, requestType);
            }

            /// <summary>
            /// Same filtering for the object-valued overload used by multipart posts.
            /// </summary>
            protected override void WriteHttpRequestToDebug(string request, IDictionary<string, object> queries, HttpRequestType requestType)
            {
                if (queries != null && queries.Any())
                {
                    string[] allQueryKeysToHide = { "client_id", "client_secret", "code", "refresh_token" };
                    queries = queries
                        .Where(kvp => !allQueryKeysToHide.Contains(kvp.Key))
                        .ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                }

                base.WriteHttpRequestToDebug(request, queries, requestType);
            }

            /// <summary>
            /// The token exchange POSTs form fields to the auth host on a client built here, so
            /// Content-Type is its only header and no Authorization is sent.
            /// </summary>
            internal AuthTokenJson GetAccessTokenFromCode(string code, out UserJson userJson)
            {
                var headers = new Dictionary<string, string>
                {
                    {"Content-Type", "application/x-www-form-urlencoded"}
                };
                var queries = new Dictionary<string, string>
                {
                    // NOTE OAuthでは、redirec_uriパラメータが必要（リクエストのclient_id(client secret)にひもづいたリダイレクトURIになっているかをチェックしている）
                    // NOTE ニコニコ動画ではOAuth2.0の住様上は任意だが、登録して提示
                    { "grant_type", "authorization_code" },
                    { "redirect_uri", CallbackUrl },
                    { "client_id", ClientId },
                    { "client_secret", ClientSecret },
                    { "code", code }
                };

                // Declared outside the try so finally can dispose it; SendPostRequest does not
                // dispose a client it is given.
                WebClient client = null;
                try
                {
                    client = GetPresetWebClient();
                    // Replaces the API host that GetPresetWebClient set, because the token
                    // endpoint is on the auth host.
                    client.BaseAddress = AuthBaseUrl;

                    var ret = SendPostRequest<AuthTokenJson>(TokenEndpoint, queries, headers, client);
                    // A token response succeeds only with a non-empty access_token; see
                    // AuthTokenJson.
                    if (ret.IsSuccessful)
                    {
                        AccessToken = ret.access_token;
                        TokenType = ret.token_type;
                        // A fresh client on the API host: this one is on the OAuth host and already
                        // carries the Content-Type header, so the base class would not add GetUser's
                        // Authorization header to it.
                        userJson = GetUser();
                    }
                    else
                    {
                        userJson = null;
                    }
                    return ret;
                }
                catch (System.ArgumentException ae)
                {
                    // ArgumentException is logged and presented as a ReceiveFailure WebException,
                    // the same shape as a server response that could not be parsed.
                    Utility.WriteException(ae);
                    throw new ApiBase.ApiException("", new WebException(
                        "The remote server returned an unexpected response.",
                        ae,
                        WebExceptionStatus.ReceiveFailure, null));
                }
                catch (Exception e)
                {
                    // Everything else, including ApiException from the pipeline, is wrapped with
                    // an empty message; ApiException.Message then shows the wrapped exception's
                    // message.
                    throw new ApiBase.ApiException("", e);
                }
                finally
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
            }
            /// <summary>
            /// Mirrors GetAccessTokenFromCode with grant_type refresh_token; a new refresh_token in
            /// the reply is returned to the caller but not stored here.
            /// </summary>
            internal AuthTokenJson GetAccessTokenFromRefreshToken(string refreshToken, out UserJson userJson)
            {
                var headers = new Dictionary<string, string>
                {
                    {"Content-Type", "application/x-www-form-urlencoded"}
                };
                var queries = new Dictionary<string, string>
                {
                    // NOTE OAuthでは、redirec_uriパラメータが必要（リクエストのclient_id(client secret)にひもづいたリダイレクトURIになっているかをチェックしている）
                    // NOTE ニコニコ動画ではOAuth2.0の仕様上は任意だが、登録して提示
                    { "grant_type", "refresh_token" },
                    { "redirect_uri", CallbackUrl },
                    { "client_id", ClientId },
                    { "client_secret", ClientSecret },
                    { "refresh_token", refreshToken }
                };

                WebClient client = null;
                try
                {
                    client = GetPresetWebClient();
                    client.BaseAddress = AuthBaseUrl;

                    var ret = SendPostRequest<AuthTokenJson>(TokenEndpoint, queries, headers, client);
                    if (ret.IsSuccessful)
                    {
                        AccessToken = ret.access_token;
                        TokenType = ret.token_type;
                        // The profile is fetched again on refresh, so userJson matches the account
                        // behind the new token.
                        userJson = GetUser();
                    }
                    else
                    {
                        userJson = null;
                    }
                    return ret;
                }
                catch (System.ArgumentException ae)
                {
                    Utility.WriteException(ae);
                    throw new ApiBase.ApiException("", new WebException(
                        "The remote server returned an unexpected response.",
                        ae,
                        WebExceptionStatus.ReceiveFailure, null));
                }
                catch (Exception e)
                {
                    throw new ApiBase.ApiException("", e);
                }
                finally
                {
                    if (client != null)
                    {
                        client.Dispose();
                    }
                }
            }

            /// <summary>
            /// With a null client the base class makes one on the API host and adds the
            /// Authorization header; a passed client gets the header only if it has no headers yet.
            /// </summary>
            internal UserJson GetUser(WebClient client = null)
            {
                var headers = new Dictionary<string, string>
                {
                    {"Authorization", string.Format("{0} {1}", TokenType, AccessToken)},
                };
                try
                {
                    // The relative path resolves against the client's BaseAddress.
                    return SendGetRequest<UserJson>("v2/user.json", null, headers, client);
                }
                catch (System.ArgumentException ae)
                {
                    Utility.WriteException(ae);
                    throw new ApiBase.ApiException("", new WebException(
                        "The remote server returned an unexpected response.",
                        ae,
                        WebExceptionStatus.ReceiveFailure, null));
                }
                catch (Exception e)
                {
                    throw new ApiBase.ApiException("", e);
                }
            }

            internal ProgramJson GetProgram(string userId)
            {
                // The header is rebuilt on every call from the current token, so a token stored
                // later applies from the next call on.
                var headers = new Dictionary<string, string>
                {
                    {"Authorization", string.Format("{0} {1}", TokenType, AccessToken)},
                };
                var queries = new Dictionary<string, string>
                {
                    { "userId", userId },
                };
                try
                {
                    // Returns null when the server replies with an empty body, because
                    // TryParseResponse gives default(T) for empty input.
                    return SendGetRequest<ProgramJson>("api/v1/unama/user/onairs", queries, headers);
                }
                catch (System.ArgumentException ae)
                {
                    Utility.WriteException(ae);
                    throw new ApiBase.ApiException("", new WebException(
                        "The remote server returned an unexpected response.",
                        ae,
                        WebExceptionStatus.ReceiveFailure, null));
                }
                catch (Exception e)
                {
                    throw new ApiBase.ApiException("", e);
                }
            }

            internal BroadcastStreamJson GetBroadcastStream(string userId, string programId)
            {
                var headers = new Dictionary<string, string>
                {
                    {"Authorization", string.Format("{0} {1}", TokenType, AccessToken)},
                };
                var queries = new Dictionary<string, string>
                {
                    { "userId", userId },
                    { "nicoliveProgramId", programId },
                };
                try
                {
                    // Success needs both url and name; see BroadcastStreamJson.
                    return SendGetRequest<BroadcastStreamJson>("api/v1/unama/programs/broadcast_stream", queries, headers);
                }
                catch (System.ArgumentException ae)
                {
                    Utility.WriteException(ae);
                    throw new ApiBase.ApiException("", new WebException(
                        "The remote server returned an unexpected response.",
                        ae,
                        WebExceptionStatus.ReceiveFailure, null));
                }
                catch (Exception e)
                {
                    throw new ApiBase.ApiException("", e);
                }
            }
        }
    }
}
