// Stand-in for the host program's add-in framework: the host object, its settings, the helpers
// that plug-ins call for web requests and JSON, and the browser window that runs a sign-in.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using SplitMediaLabs.Xsplit.AddinFramework.Classes;
using XSplit.ControlLibrary;

namespace SplitMediaLabs.Xsplit.AddinFramework
{
    /// <summary>
    /// The host program as a plug-in sees it.
    /// </summary>
    public class AddinHost
    {
        public AddinHost()
        {
            LocalizationPath = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// The folder that holds the plug-ins' localized resource files.
        /// </summary>
        public string LocalizationPath { get; set; }

        /// <summary>
        /// The host's licence check: without a licence it answers false. Only tests set it.
        /// </summary>
        internal bool Licensed { get; set; }

        public bool HasLicense()
        {
            return Licensed;
        }
    }

    /// <summary>
    /// A channel's sign-in, as the host and its browser window call it.
    /// </summary>
    public interface IStreamAuth
    {
        /// <summary>
        /// The browser window hands over the code of a finished sign-in; true when it was taken.
        /// </summary>
        bool AuthorizeWithCode(string code);

        /// <summary>
        /// The host asks where to send the stream when the channel goes live; a failure throws.
        /// </summary>
        void GetStreamTarget(out string url, out string streamName);
    }

    /// <summary>
    /// The host's browser window for a plug-in's web sign-in. This stand-in signs in as the page
    /// would: it follows the page to its redirect to the host's callback address and hands the
    /// code on that address to the plug-in.
    /// </summary>
    public class ExternalAuth : IDisposable
    {
        public void DoAuthProc(IStreamAuth auth, IWin32Window owner, AddinHost host, string authUrl, out bool success)
        {
            success = false;
            var request = (HttpWebRequest)WebRequest.Create(authUrl);
            request.AllowAutoRedirect = false;
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = (HttpWebResponse)e.Response;
                if (response == null)
                {
                    frmMessageBox.Show(owner, e.Message, "Sign in", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    return;
                }
            }
            string location;
            using (response)
            {
                location = response.Headers[HttpResponseHeader.Location];
            }
            if (location == null || !location.StartsWith(StaticClass.PluginAuthCallbackUrl + "?"))
            {
                return;
            }
            string code = HttpUtility.ParseQueryString(new Uri(location).Query)["code"];
            success = code != null && auth.AuthorizeWithCode(code);
        }

        public void Dispose()
        {
        }
    }

    public static class Utils
    {
        /// <summary>
        /// The host's web request timeout in milliseconds.
        /// </summary>
        public static int RequestTimeout
        {
            get { return 30 * 1000; }
        }

        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(object o)
        {
            return JsonConvert.SerializeObject(o);
        }
    }

    public static class Utility
    {
        public static void WriteToDebugView(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void WriteToDebugView(string message, string category)
        {
            Console.Error.WriteLine("[{0}] {1}", category, message);
        }

        public static void WriteException(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        public static string GenerateStringFromStream(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static string ToQueryString(IDictionary<string, string> queries)
        {
            return string.Join("&", queries.Select(q => EscapeUriDataStringRfc3986(q.Key) + "=" + EscapeUriDataStringRfc3986(q.Value)));
        }

        public static string ToQueryString(IDictionary<string, object> queries)
        {
            return ToQueryString(queries.ToDictionary(q => q.Key, q => Convert.ToString(q.Value)));
        }

        public static NameValueCollection ToNameValueCollection(IDictionary<string, string> queries)
        {
            var collection = new NameValueCollection();
            foreach (var q in queries)
            {
                collection.Add(q.Key, q.Value);
            }
            return collection;
        }

        /// <summary>
        /// Escapes all but RFC 3986's unreserved characters; a null value is empty.
        /// </summary>
        public static string EscapeUriDataStringRfc3986(string value)
        {
            var escaped = new StringBuilder(Uri.EscapeDataString(value ?? ""));
            foreach (char c in "!*'()")
            {
                escaped.Replace(c.ToString(), Uri.HexEscape(c));
            }
            return escaped.ToString();
        }
    }

    /// <summary>
    /// A WebClient whose requests time out after the given milliseconds.
    /// </summary>
    public class TimedWebClient : WebClient
    {
        private readonly int timeout;

        public TimedWebClient(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = timeout;
            return request;
        }
    }

    public sealed class HttpRequestType
    {
        public static readonly HttpRequestType GET = new HttpRequestType("GET");
        public static readonly HttpRequestType POST = new HttpRequestType("POST");
        public static readonly HttpRequestType PUT = new HttpRequestType("PUT");
        public static readonly HttpRequestType DELETE = new HttpRequestType("DELETE");
        /// <summary>
        /// A POST whose body is a plain string.
        /// </summary>
        public static readonly HttpRequestType POST_STRING = new HttpRequestType("POST");

        private HttpRequestType(string value)
        {
            Value = value;
        }

        /// <summary>
        /// The HTTP verb.
        /// </summary>
        public string Value { get; private set; }
    }

    public static class MultipartFormPost
    {
        /// <summary>
        /// Posts the parameters as multipart/form-data fields and returns the response.
        /// </summary>
        public static HttpWebResponse MultipartFormDataPost(string url, string userAgent, Dictionary<string, object> parameters)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.UserAgent = userAgent;
            var body = new StringBuilder();
            foreach (var p in parameters)
            {
                body.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, p.Key, p.Value);
            }
            body.AppendFormat("--{0}--\r\n", boundary);
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());
            using (var stream = request.GetRequestStream())
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }
    }
}

namespace SplitMediaLabs.Xsplit.AddinFramework.Classes
{
    public static class StaticClass
    {
        /// <summary>
        /// The host's address for the end of a plug-in's web sign-in; the browser window stops
        /// there and nothing requests it.
        /// </summary>
        public static readonly string PluginAuthCallbackUrl = "http://localhost/addin/oauth/callback";

        public static bool DevDebug
        {
            get { return CheckConfig("DEVDEBUG", "devdebug", false); }
        }

        /// <summary>
        /// The environment variable name, else the host's setting configName, else the default.
        /// </summary>
        public static bool CheckConfig(string name, string configName, bool defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name) ?? Convert.ToString(AppDomain.CurrentDomain.GetData(configName));
            bool result;
            return bool.TryParse(value, out result) ? result : defaultValue;
        }
    }
}
