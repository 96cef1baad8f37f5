// Stand-in for the six networks' servers (Sina Weibo, Tencent Weibo, Renren, Kaixin, SoHu,
// NetEase), which can't be reached from here. Written from what the library's clients send and
// read: only the paths and fields that they use. It listens on loopback (HttpListener) and
// registers with WebRequest.RegisterPrefix every host that the clients name, so their https
// addresses reach it unchanged. Its sign-in pages are a plain stand-in for the sign-in service:
// they approve the account that the caller names. PhoneBrowser, below, is a plain stand-in for
// the phone's WebBrowser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace SuperSocialShare.Stubs
{
    public class Picture
    {
        public byte[] Data { get; set; }
        public string FileName { get; set; }
    }

    public class Post
    {
        public SocialType Network { get; set; }
        public string Account { get; set; }
        public string Text { get; set; }
        public Picture Picture { get; set; }
    }

    /// <summary>
    /// The networks' servers. The newest instance answers every registered host until it is
    /// disposed; after that nothing listens there.
    /// </summary>
    public sealed class NetworkStandIn : IDisposable
    {
        public const int Lifetime = 7200;

        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        private static readonly Dictionary<SocialType, int> RefusedTokenCodes = new Dictionary<SocialType, int>
        {
            { SocialType.Sina, 21332 }, { SocialType.Tencent, 36 }, { SocialType.Renren, 2002 },
            { SocialType.KaiXin, 401 }, { SocialType.SoHu, 40101 }, { SocialType.NetEase, 401 }
        };
        private static NetworkStandIn current;

        private readonly HttpListener listener = new HttpListener();
        private readonly int port;
        private readonly object gate = new object();
        private readonly Dictionary<string, KeyValuePair<SocialType, Func<Call, Reply>>> routes = new Dictionary<string, KeyValuePair<SocialType, Func<Call, Reply>>>();
        private readonly Dictionary<string, string> apps = new Dictionary<string, string>();
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Grant> codes = new Dictionary<string, Grant>();
        private readonly Dictionary<string, Grant> tokens = new Dictionary<string, Grant>();
        private readonly List<Post> posts = new List<Post>();
        private readonly Dictionary<string, Picture> pictures = new Dictionary<string, Picture>();

        /// <summary>
        /// The account that the sign-in pages approve.
        /// </summary>
        public string ApprovedAccount { get; set; }

        public NetworkStandIn()
        {
            Route(SocialType.Sina, "open.weibo.cn/oauth2/authorize", Authorize);
            Route(SocialType.Sina, "api.weibo.com/oauth2/access_token", c => Exchange(c, SinaToken));
            Route(SocialType.Sina, "api.weibo.com/2/users/show.json", Profile);
            Route(SocialType.Sina, "api.weibo.com/2/statuses/update.json", Share("status", null));
            Route(SocialType.Sina, "upload.api.weibo.com/2/statuses/upload.json", Share("status", "pic"));
            Route(SocialType.Sina, "api.weibo.com/oauth2/revokeoauth2", Revoke);
            Route(SocialType.Tencent, "open.t.qq.com/cgi-bin/oauth2/authorize", Authorize);
            Route(SocialType.Tencent, "open.t.qq.com/cgi-bin/oauth2/access_token", c => Exchange(c, TencentToken));
            Route(SocialType.Tencent, "open.t.qq.com/api/t/add", Share("content", null));
            Route(SocialType.Tencent, "open.t.qq.com/api/t/add_pic", Share("content", "pic"));
            Route(SocialType.Renren, "graph.renren.com/oauth/authorize", Authorize);
            Route(SocialType.Renren, "graph.renren.com/oauth/token", c => Exchange(c, RenrenToken));
            Route(SocialType.Renren, "api.renren.com/v2/status/put", Share("content", null));
            Route(SocialType.Renren, "api.renren.com/v2/photo/upload", Share("description", "file"));
            Route(SocialType.KaiXin, "api.kaixin001.com/oauth2/authorize", Authorize);
            Route(SocialType.KaiXin, "api.kaixin001.com/users/me.json", Profile);
            Route(SocialType.KaiXin, "api.kaixin001.com/records/add.json", Share("content", "pic"));
            Route(SocialType.SoHu, "api.t.sohu.com/oauth2/authorize", Authorize);
            Route(SocialType.SoHu, "api.t.sohu.com/account/verify_credentials.json", Profile);
            Route(SocialType.SoHu, "api.t.sohu.com/statuses/update.json", Share("status", null));
            Route(SocialType.SoHu, "api.t.sohu.com/statuses/upload.json", Share("status", "pic"));
            Route(SocialType.NetEase, "api.t.163.com/oauth2/authorize", Authorize);
            Route(SocialType.NetEase, "api.t.163.com/users/show.json", Profile);
            Route(SocialType.NetEase, "api.t.163.com/statuses/update.json", Share("status", null));
            Route(SocialType.NetEase, "api.t.163.com/statuses/upload.json", UploadPicture);

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", IPAddress.Loopback, port));
            listener.Start();
            Task.Run(Listen);
            // The hosts are registered by the first stand-in; later ones only become the target.
            lock (Forwarder.Instance)
            {
                foreach (var host in routes.Keys.Select(k => k.Substring(0, k.IndexOf('/'))).Distinct())
                {
                    WebRequest.RegisterPrefix("https://" + host + "/", Forwarder.Instance);
                }
                current = this;
            }
        }

        public void RegisterApp(string clientId, string clientSecret)
        {
            lock (gate) apps[clientId] = clientSecret;
        }

        public IList<Post> Posts
        {
            get { lock (gate) return posts.ToList(); }
        }

        /// <summary>
        /// A picture kept by an upload, under the address that the upload answered.
        /// </summary>
        public Picture PictureAt(string address)
        {
            lock (gate) return pictures.TryGetValue(address, out var picture) ? picture : null;
        }

        public bool IsTokenActive(string token)
        {
            lock (gate) return tokens.TryGetValue(token, out var grant) && grant.IsActive;
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Route(SocialType network, string hostAndPath, Func<Call, Reply> handler)
        {
            routes[hostAndPath] = new KeyValuePair<SocialType, Func<Call, Reply>>(network, handler);
        }

        private async Task Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            Reply reply;
            var call = Call.Read(context.Request);
            if (routes.TryGetValue(call.HostAndPath, out var route))
            {
                call.Network = route.Key;
                lock (gate) reply = route.Value(call);
            }
            else
            {
                reply = new Reply(404, "text/plain", "No such address: " + call.HostAndPath);
            }
            var response = context.Response;
            response.StatusCode = reply.Status;
            response.ContentType = reply.ContentType + "; charset=utf-8";
            if (reply.Location != null) response.RedirectLocation = reply.Location;
            var body = Encoding.UTF8.GetBytes(reply.Body);
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        // The sign-in page: approves ApprovedAccount for a known app and sends the browser back to
        // redirect_uri with a code (response_type=code) or a token in the fragment.
        private Reply Authorize(Call call)
        {
            string clientId = call.Param("client_id"), redirect = call.Param("redirect_uri");
            // Any redirect_uri is accepted for a registered client_id, and no form is shown. A
            // real OAuth 2.0 sign-in page asks the user to sign in before redirecting, and it
            // checks redirect_uri against the callback the app registered.
            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(redirect) || !apps.ContainsKey(clientId) || ApprovedAccount == null)
            {
                return new Reply(400, "text/html", "<html><body>This sign-in request lacks a known client_id, a redirect_uri or an account.</body></html>");
            }
            var grant = new Grant { Network = call.Network, ClientId = clientId, Account = AccountNamed(ApprovedAccount) };
            string answer;
            if (call.Param("response_type") == "code")
            {
                string code = NewSecret();
                codes[code] = grant;
                answer = (redirect.Contains("?") ? "&" : "?") + "code=" + code;
                if (call.Network == SocialType.Tencent)
                {
                    answer += "&openid=" + grant.Account.OpenId + "&openkey=" + NewSecret();
                }
            }
            else
            {
                answer = "#access_token=" + Issue(grant) + "&expires_in=" + Lifetime;
                if (call.Network == SocialType.KaiXin)
                {
                    answer += "&encodeuid=" + grant.Account.Id;
                }
            }
            return new Reply(302, "text/html", string.Empty) { Location = redirect + answer };
        }

        // A code is good once, for the app it was issued to, with that app's secret.
        private Reply Exchange(Call call, Func<string, Account, Reply> answer)
        {
            string code = call.Param("code") ?? string.Empty, clientId = call.Param("client_id") ?? string.Empty;
            if (!codes.TryGetValue(code, out var grant) || grant.Network != call.Network || grant.ClientId != clientId
                || !apps.TryGetValue(clientId, out var secret) || secret != call.Param("client_secret"))
            {
                // Renren's token endpoint answers in OAuth's own shape, with no numeric code.
                return call.Network == SocialType.Renren ? Json(new { error = "invalid_grant", error_description = "unknown or used code" })
                    : Error(call, 400, "invalid_grant");
            }
            codes.Remove(code);
            return answer(Issue(grant), grant.Account);
        }

        private static Reply SinaToken(string token, Account account)
        {
            return Json(new { access_token = token, expires_in = Lifetime, uid = account.Id });
        }

        private static Reply RenrenToken(string token, Account account)
        {
            return Json(new { user = new { id = account.Id, name = account.Name }, access_token = token, expires_in = Lifetime });
        }

        private static Reply TencentToken(string token, Account account)
        {
            return new Reply(200, "text/plain", string.Format("access_token={0}&expires_in={1}&openid={2}&name={3}&nick={3}",
                token, Lifetime, account.OpenId, Uri.EscapeDataString(account.Name)));
        }

        private Reply Profile(Call call)
        {
            var grant = Holder(call);
            if (grant == null) return Refused(call);
            string uid = call.Param("uid");
            if (uid != null && uid != grant.Account.Id) return Error(call, 400, "no such user");
            return Json(new { screen_name = grant.Account.Name, name = grant.Account.Name, id = grant.Account.Id });
        }

        private Func<Call, Reply> Share(string textField, string pictureField)
        {
            return call =>
            {
                var grant = Holder(call);
                if (grant == null) return Refused(call);
                string text = call.Param(textField);
                // A form body's decoding undoes the clients' URL-encoding; Sina's and SoHu's also
                // URL-encode the status in a multipart body, which keeps it.
                if (call.IsMultipart && (call.Network == SocialType.Sina || call.Network == SocialType.SoHu))
                {
                    text = WebUtility.UrlDecode(text);
                }
                if (string.IsNullOrEmpty(text)) return Error(call, 400, "empty text");
                Picture picture = null;
                if (pictureField != null) call.Files.TryGetValue(pictureField, out picture);
                posts.Add(new Post { Network = call.Network, Account = grant.Account.Name, Text = text, Picture = picture });
                return Json(new { id = posts.Count, text = text });
            };
        }

        private Reply UploadPicture(Call call)
        {
            var grant = Holder(call);
            if (grant == null) return Refused(call);
            if (!call.Files.TryGetValue("pic", out var picture)) return Error(call, 400, "no picture");
            string address = "http://img.t.163.com/" + (pictures.Count + 1) + Path.GetExtension(picture.FileName);
            pictures[address] = picture;
            return Json(new { upload_image_url = address });
        }

        private Reply Revoke(Call call)
        {
            if (!tokens.TryGetValue(call.Param("access_token") ?? string.Empty, out var grant) || !grant.IsActive)
            {
                var error = Refused(call);
                error.Status = 400;
                return error;
            }
            grant.Revoked = true;
            return Json(new { result = true });
        }

        // The grant of the call's token, while active; Tencent also names the token's openid and app.
        private Grant Holder(Call call)
        {
            string token = call.Authorization != null && call.Authorization.StartsWith("OAuth2 ")
                ? call.Authorization.Substring("OAuth2 ".Length) : call.Param("access_token");
            if (token == null || !tokens.TryGetValue(token, out var grant) || !grant.IsActive || grant.Network != call.Network)
            {
                return null;
            }
            if (call.Network == SocialType.Tencent
                && (call.Param("openid") != grant.Account.OpenId || call.Param("oauth_consumer_key") != grant.ClientId))
            {
                return null;
            }
            return grant;
        }

        private string Issue(Grant grant)
        {
            string token = NewSecret();
            tokens[token] = new Grant { Network = grant.Network, ClientId = grant.ClientId, Account = grant.Account, Expires = DateTime.UtcNow.AddSeconds(Lifetime) };
            return token;
        }

        private Account AccountNamed(string name)
        {
            if (!accounts.TryGetValue(name, out var account))
            {
                account = new Account { Name = name, Id = (1001 + accounts.Count).ToString(), OpenId = NewSecret() };
                accounts[name] = account;
            }
            return account;
        }

        private static string NewSecret()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        private static Reply Refused(Call call)
        {
            return Error(call, RefusedTokenCodes[call.Network], "invalid_access_token");
        }

        // Errors come in the body of a 200 reply, in each network's own shape.
        private static Reply Error(Call call, int code, string message)
        {
            switch (call.Network)
            {
                case SocialType.Tencent:
                    return Json(new { errcode = code, msg = message });
                case SocialType.SoHu:
                    return Json(new { code = code, error = message });
                default:
                    return Json(new { error_code = code, error = message });
            }
        }

        private static Reply Json(object body)
        {
            return new Reply(200, "application/json", JsonSerializer.Serialize(body, JsonOptions));
        }

        private class Account
        {
            public string Name;
            public string Id;
            public string OpenId;
        }

        // What a code or a token was issued for.
        private class Grant
        {
            public SocialType Network;
            public string ClientId;
            public Account Account;
            public DateTime Expires;
            public bool Revoked;

            public bool IsActive
            {
                get { return !Revoked && DateTime.UtcNow < Expires; }
            }
        }

        private class Reply
        {
            public Reply(int status, string contentType, string body)
            {
                Status = status;
                ContentType = contentType;
                Body = body;
            }

            public int Status;
            public string ContentType;
            public string Body;
            public string Location;
        }

        // One request as HttpWebRequester sent it: query, form or multipart body, Authorization.
        private class Call
        {
            public string HostAndPath;
            public SocialType Network;
            public string Authorization;
            public bool IsMultipart;
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public readonly Dictionary<string, Picture> Files = new Dictionary<string, Picture>();

            public string Param(string name)
            {
                return Values.TryGetValue(name, out var value) ? value : null;
            }

            public static Call Read(HttpListenerRequest request)
            {
                string raw = request.RawUrl.Substring(1);
                int query = raw.IndexOf('?');
                var call = new Call
                {
                    HostAndPath = Uri.UnescapeDataString(query < 0 ? raw : raw.Substring(0, query)),
                    Authorization = request.Headers["Authorization"]
                };
                if (query >= 0) call.ReadPairs(raw.Substring(query + 1));

                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                string contentType = request.ContentType ?? string.Empty;
                if (contentType.StartsWith("multipart/form-data"))
                {
                    call.IsMultipart = true;
                    call.ReadMultipart(body.ToArray(), contentType.Substring(contentType.IndexOf("boundary=") + "boundary=".Length));
                }
                else
                {
                    call.ReadPairs(Encoding.UTF8.GetString(body.ToArray()));
                }
                return call;
            }

            private void ReadPairs(string text)
            {
                foreach (var pair in text.Split('&'))
                {
                    int equals = pair.IndexOf('=');
                    if (equals > 0)
                    {
                        Values[WebUtility.UrlDecode(pair.Substring(0, equals))] = WebUtility.UrlDecode(pair.Substring(equals + 1));
                    }
                }
            }

            // Parts start at "--boundary"; their lines may end in \n alone.
            private void ReadMultipart(byte[] body, string boundary)
            {
                byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
                int start = IndexOf(body, delimiter, 0);
                while (start >= 0)
                {
                    int pos = start + delimiter.Length;
                    int next = IndexOf(body, delimiter, pos);
                    if (next < 0) break;
                    ReadLine(body, ref pos, next);
                    string name = null, fileName = null;
                    int length = -1;
                    for (string line = ReadLine(body, ref pos, next); line.Length > 0; line = ReadLine(body, ref pos, next))
                    {
                        if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                        {
                            name = Attribute(line, "name");
                            fileName = Attribute(line, "filename");
                        }
                        else if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        {
                            length = int.Parse(line.Substring("Content-Length:".Length).Trim());
                        }
                    }
                    int end = next;
                    if (end > pos && body[end - 1] == '\n') end--;
                    if (end > pos && body[end - 1] == '\r') end--;
                    if (length >= 0) end = pos + length;
                    if (name != null && fileName != null)
                    {
                        Files[name] = new Picture { Data = body.AsSpan(pos, end - pos).ToArray(), FileName = fileName };
                    }
                    else if (name != null)
                    {
                        Values[name] = Encoding.UTF8.GetString(body, pos, end - pos);
                    }
                    start = next;
                }
            }

            private static string Attribute(string line, string attribute)
            {
                var match = Regex.Match(line, "\\b" + attribute + "=\"([^\"]*)\"");
                return match.Success ? match.Groups[1].Value : null;
            }

            private static string ReadLine(byte[] body, ref int pos, int limit)
            {
                int end = pos;
                while (end < limit && body[end] != '\n') end++;
                string line = Encoding.UTF8.GetString(body, pos, end - pos).TrimEnd('\r');
                pos = Math.Min(end + 1, limit);
                return line;
            }

            private static int IndexOf(byte[] body, byte[] part, int from)
            {
                for (int i = from; i <= body.Length - part.Length; i++)
                {
                    int j = 0;
                    while (j < part.Length && body[i + j] == part[j]) j++;
                    if (j == part.Length) return i;
                }
                return -1;
            }
        }

        // Hands each request for a registered host to the newest stand-in, with the same path and
        // query.
        private class Forwarder : IWebRequestCreate
        {
            public static readonly Forwarder Instance = new Forwarder();

            public WebRequest Create(Uri uri)
            {
                NetworkStandIn target;
                lock (this) target = current;
                var request = WebRequest.CreateHttp(string.Format("http://{0}:{1}/{2}{3}", IPAddress.Loopback, target.port, uri.Host, uri.PathAndQuery));
                request.Proxy = null;
                return request;
            }
        }
    }

    /// <summary>
    /// A plain stand-in for the phone's WebBrowser in AuthorizeControl.
    /// </summary>
    public static class PhoneBrowser
    {
        /// <summary>
        /// Opens the address, does not follow a redirect, and returns the address it lands on:
        /// what the control's Navigating handler hands to the client.
        /// </summary>
        public static string Navigate(string address)
        {
            var request = (HttpWebRequest)WebRequest.Create(address);
            request.AllowAutoRedirect = false;
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    // The phone's WebBrowser would go on to load the redirect target. Here only
                    // the first answer's Location header is read. A page that is not a redirect
                    // keeps the address unchanged, and so does an error status such as the sign-in
                    // page's 400, which makes GetResponse throw.
                    return response.Headers[HttpResponseHeader.Location] ?? address;
                }
            }
            catch (WebException)
            {
                // An error page: the browser stays on it.
                return address;
            }
        }
    }
}
