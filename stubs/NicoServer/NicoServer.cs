// Stand-in for Niconico's sign-in (OAuth 2.0) and live API servers, which can't be reached here:
// an HttpListener on 127.0.0.1 that registers one client and one account from a data file
// (account.json beside it), signs that account in at once, and answers from the codes and tokens it
// issued and the account's programs, whose times count from the server's start.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace NicoServer
{
    public class ServerData
    {
        public string ClientId, ClientSecret, RedirectUri, UserId, Nickname;
        public bool Premium;
        public int TokenLifetimeSeconds;
        public List<ProgramData> Programs = new List<ProgramData>();

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path));
        }
    }

    /// <summary>
    /// A program of the account; its start and end are minutes from the server's start.
    /// </summary>
    public class ProgramData
    {
        public string Id;
        public double StartMinutes, EndMinutes;
    }

    public class Server
    {
        private readonly ServerData data;
        private readonly HttpListener listener = new HttpListener();
        private readonly DateTime started = DateTime.UtcNow;
        private readonly HashSet<string> codes = new HashSet<string>(), refreshTokens = new HashSet<string>();
        private readonly Dictionary<string, DateTime> accessTokens = new Dictionary<string, DateTime>();
        private readonly Dictionary<string, string> streamKeys = new Dictionary<string, string>();

        public Server(ServerData data)
        {
            this.data = data;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8901;
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "account.json");
            new Server(ServerData.Load(dataFile)).Start(port);
            Console.WriteLine("Niconico stand-in listening on http://127.0.0.1:{0}/", port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    Handle(listener.GetContext());
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Ends every access token issued so far, as their expires_in running out would.
        /// </summary>
        internal void ExpireAccessTokens()
        {
            foreach (var accessToken in accessTokens.Keys.ToList())
            {
                accessTokens[accessToken] = DateTime.MinValue;
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            object body;
            switch (request.Url.AbsolutePath)
            {
                case "/oauth2/authorize":
                    body = Authorize(request.QueryString, response);
                    break;
                case "/oauth2/token":
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = Token(HttpUtility.ParseQueryString(reader.ReadToEnd()), response);
                    }
                    break;
                case "/v2/user.json":
                    body = SignedIn(request, response) ?? Data(new { userId = data.UserId, nickname = data.Nickname, hasPremiumOrStrongerRights = data.Premium });
                    break;
                case "/api/v1/unama/user/onairs":
                    body = SignedIn(request, response) ?? OnAirs(request.QueryString["userId"], response);
                    break;
                case "/api/v1/unama/programs/broadcast_stream":
                    body = SignedIn(request, response) ?? BroadcastStream(request.QueryString["userId"], request.QueryString["nicoliveProgramId"], response);
                    break;
                default:
                    body = Error(response, 404, "NOT_FOUND", "No such page.");
                    break;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body == null ? "" : JsonConvert.SerializeObject(body));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private static object Data(object data)
        {
            return new { meta = new { status = 200 }, data };
        }

        private static object Error(HttpListenerResponse response, int status, string errorCode, string errorMessage)
        {
            response.StatusCode = status;
            return new { meta = new { status, errorCode, errorMessage } };
        }

        /// <summary>
        /// An OAuth error body, with the meta block of the other answers.
        /// </summary>
        private static object OAuthError(HttpListenerResponse response, string error, string description)
        {
            response.StatusCode = 400;
            return new { error, error_description = description, meta = new { status = 400, errorCode = error.ToUpperInvariant(), errorMessage = description } };
        }

        /// <summary>
        /// The sign-in page: the account signs in at once and goes back to the client with a code.
        /// </summary>
        private object Authorize(NameValueCollection query, HttpListenerResponse response)
        {
            // In this stub a bad response_type gets a JSON 400 answer. An OAuth 2.0 server reports
            // errors other than a bad client or redirect address by redirecting to the client with
            // an error parameter.
            if (query["client_id"] != data.ClientId || query["redirect_uri"] != data.RedirectUri || query["response_type"] != "code")
            {
                return OAuthError(response, "invalid_request", "Unknown client, redirect address or response type.");
            }
            // The code is issued with no sign-in or consent page. The redirect carries only the
            // code: a state parameter sent by the client is not passed back, whereas an OAuth 2.0
            // authorization server must return state unchanged when the request had one.
            string code = NewSecret();
            codes.Add(code);
            response.StatusCode = 302;
            response.RedirectLocation = data.RedirectUri + "?code=" + code;
            return null;
        }

        private object Token(NameValueCollection form, HttpListenerResponse response)
        {
            // Client credentials are read only from the form body. An OAuth 2.0 server must also
            // accept them through HTTP Basic authentication in the Authorization header, which
            // this stub ignores.
            if (form["client_id"] != data.ClientId || form["client_secret"] != data.ClientSecret)
            {
                return OAuthError(response, "invalid_client", "The client is not registered or its secret is wrong.");
            }
            if (form["grant_type"] == "authorization_code")
            {
                if (form["redirect_uri"] != data.RedirectUri || !codes.Remove(form["code"] ?? ""))
                {
                    return OAuthError(response, "invalid_grant", "The authorization code is not valid.");
                }
            }
            else if (form["grant_type"] != "refresh_token" || !refreshTokens.Remove(form["refresh_token"] ?? ""))
            {
                return OAuthError(response, "invalid_grant", "The refresh token is not valid.");
            }
            string accessToken = NewSecret(), refreshToken = NewSecret();
            accessTokens[accessToken] = DateTime.UtcNow.AddSeconds(data.TokenLifetimeSeconds);
            refreshTokens.Add(refreshToken);
            return new { access_token = accessToken, token_type = "Bearer", expires_in = data.TokenLifetimeSeconds, refresh_token = refreshToken };
        }

        /// <summary>
        /// Null for a request with a live access token; else the 401 answer.
        /// </summary>
        private object SignedIn(HttpListenerRequest request, HttpListenerResponse response)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            DateTime expires;
            if (authorization.StartsWith("Bearer ") && accessTokens.TryGetValue(authorization.Substring(7), out expires) && DateTime.UtcNow < expires)
            {
                return null;
            }
            return Error(response, 401, "UNAUTHORIZED", "The access token is missing, unknown or expired.");
        }

        /// <summary>
        /// programId: the program on air, else the next scheduled one; nextProgramId: the next
        /// scheduled one while a program is on air.
        /// </summary>
        private object OnAirs(string userId, HttpListenerResponse response)
        {
            if (userId != data.UserId)
            {
                return Error(response, 404, "NOT_FOUND", "No such user.");
            }
            double now = (DateTime.UtcNow - started).TotalMinutes;
            var onAir = data.Programs.FirstOrDefault(p => p.StartMinutes <= now && now < p.EndMinutes);
            var next = data.Programs.Where(p => p.StartMinutes > now).OrderBy(p => p.StartMinutes).FirstOrDefault();
            var programs = new Dictionary<string, string>();
            if (onAir != null)
            {
                programs["programId"] = onAir.Id;
                if (next != null)
                {
                    programs["nextProgramId"] = next.Id;
                }
            }
            else if (next != null)
            {
                programs["programId"] = next.Id;
            }
            return Data(programs);
        }

        private object BroadcastStream(string userId, string programId, HttpListenerResponse response)
        {
            if (userId != data.UserId || !data.Programs.Any(p => p.Id == programId))
            {
                return Error(response, 404, "NOT_FOUND", "No such program of this user.");
            }
            if (!streamKeys.ContainsKey(programId))
            {
                streamKeys[programId] = NewSecret();
            }
            return Data(new { url = "rtmp://localhost/live/" + programId, name = streamKeys[programId] });
        }

        private static string NewSecret()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
