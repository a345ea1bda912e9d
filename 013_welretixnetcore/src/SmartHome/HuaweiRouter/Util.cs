using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Xml;

namespace welreTix.netcore.SmartHome.HuaweiRouter
{
    /// <summary>
    /// Requests to the router's web API (http://ip/api/…): every request carries the session cookie and
    /// the verification token the router handed out last (api/webserver/SesTokInfo or api/webserver/token);
    /// a reply that sets a new token replaces it. Answers are the XML documents the router sends;
    /// null when it cannot be reached.
    /// </summary>
    internal class Util
    {
        private readonly string _baseUrl;
        private readonly HttpClient _client;
        private string _session;
        private string _token;

        public Util(string ip)
        {
            _baseUrl = "http://" + ip + "/";
            _client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(10) };
        }

        /// <summary>Fetches session and token; true when both came, false when the reply had none, null when unreachable.</summary>
        public bool? GetTokens()
        {
            var info = Send(HttpMethod.Get, "api/webserver/SesTokInfo", null, false);
            if (info == null)
            {
                return null;
            }
            var session = info.SelectSingleNode("//SesInfo")?.InnerText;
            var token = info.SelectSingleNode("//TokInfo")?.InnerText;
            if (string.IsNullOrEmpty(session) || string.IsNullOrEmpty(token))
            {
                return false;
            }
            _session = session.StartsWith("SessionID=") ? session : "SessionID=" + session;
            _token = token;
            return true;
        }

        /// <summary>Fetches a fresh verification token from api/webserver/token (newer firmware).</summary>
        public bool GetTokensNew()
        {
            var info = Send(HttpMethod.Get, "api/webserver/token", null, false);
            var token = info?.SelectSingleNode("//token")?.InnerText;
            if (string.IsNullOrEmpty(token))
            {
                return GetTokens() == true;
            }
            _token = token.Length > 32 ? token.Substring(token.Length - 32) : token;
            return true;
        }

        /// <summary>Refreshes session and token before a request that needs a fresh pair.</summary>
        public void GetSesTOK()
        {
            GetTokens();
        }

        /// <summary>Basic credentials for the routers that ask for them besides the login.</summary>
        public void CreateAuth(string userName, string password)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes((userName ?? string.Empty) + ":" + (password ?? string.Empty))));
        }

        public XmlDocument GetApi(string path)
        {
            return Send(HttpMethod.Get, path, null, true);
        }

        /// <summary>A read with the session and token GetSesTOK fetched just before.</summary>
        public XmlDocument Get2(string path)
        {
            return Send(HttpMethod.Get, path, null, true);
        }

        public XmlDocument PostApi(string path, string content)
        {
            return Send(HttpMethod.Post, path, content, true);
        }

        private XmlDocument Send(HttpMethod method, string path, string content, bool withToken)
        {
            try
            {
                var request = new HttpRequestMessage(method, _baseUrl + path);
                if (content != null)
                {
                    request.Content = new StringContent(content, Encoding.UTF8, "application/x-www-form-urlencoded");
                }
                if (withToken && _session != null)
                {
                    request.Headers.TryAddWithoutValidation("Cookie", _session);
                }
                if (withToken && _token != null)
                {
                    request.Headers.TryAddWithoutValidation("__RequestVerificationToken", _token);
                }
                using var response = _client.Send(request);
                if (response.Headers.TryGetValues("__RequestVerificationToken", out var tokens))
                {
                    _token = tokens.First().Split('#')[0];
                }
                if (response.Headers.TryGetValues("Set-Cookie", out var cookies))
                {
                    _session = cookies.First().Split(';')[0];
                }
                string xml = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                var document = new XmlDocument();
                document.LoadXml(xml);
                return document;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
