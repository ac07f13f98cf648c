// Stand-in for the WebDav client library (WebDav.Client); no registry here serves it.
// A small WebDAV client over HttpClient with only the requests GardeLin's code makes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WebDav
{
    /// <summary>
    /// WebDAV requests against a server. HTTP errors (401, 404, ...) come back as responses;
    /// only a failed connection throws. Relative paths are resolved against BaseAddress.
    /// </summary>
    public class WebDavClient : IDisposable
    {
        private static readonly XNamespace D = "DAV:";
        private readonly HttpClient http;
        private readonly Uri baseAddress;
        private readonly ICredentials credentials;

        public WebDavClient(WebDavClientParams p)
        {
            p = p ?? new WebDavClientParams();
            baseAddress = p.BaseAddress;
            credentials = p.Credentials;
            http = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });
            if (p.Timeout.HasValue) http.Timeout = p.Timeout.Value;
            http.DefaultRequestHeaders.ExpectContinue = false;
        }

        public Task<PropfindResponse> Propfind(string requestUri) => Propfind(ToUri(requestUri), new PropfindParameters());
        public Task<PropfindResponse> Propfind(string requestUri, PropfindParameters parameters) => Propfind(ToUri(requestUri), parameters);

        public async Task<PropfindResponse> Propfind(Uri requestUri, PropfindParameters parameters)
        {
            parameters = parameters ?? new PropfindParameters();
            var body = new XElement(D + "propfind", new XAttribute(XNamespace.Xmlns + "D", D.NamespaceName));
            AddNamespaces(body, parameters.Namespaces);
            var custom = (parameters.CustomProperties ?? new XName[0]).Select(n => new XElement(n)).ToList();
            if (parameters.RequestType == PropfindRequestType.NamedProperties)
                body.Add(new XElement(D + "prop", custom));
            else
            {
                body.Add(new XElement(D + "allprop"));
                if (custom.Count > 0) body.Add(new XElement(D + "include", custom));
            }
            var headers = (parameters.Headers ?? new KeyValuePair<string, string>[0]).ToList();
            if (!headers.Any(h => string.Equals(h.Key, "Depth", StringComparison.OrdinalIgnoreCase)))
                headers.Add(new KeyValuePair<string, string>("Depth", "1"));
            using (var resp = await Send("PROPFIND", requestUri, headers, XmlContent(body)).ConfigureAwait(false))
            {
                var resources = new List<WebDavResource>();
                if ((int)resp.StatusCode == 207)
                {
                    var doc = await ReadXml(resp).ConfigureAwait(false);
                    if (doc != null)
                        foreach (var r in doc.Descendants(D + "response"))
                            resources.Add(ParseResource(r));
                }
                return new PropfindResponse((int)resp.StatusCode, resp.ReasonPhrase, resources);
            }
        }

        public async Task<ProppatchResponse> Proppatch(Uri requestUri, ProppatchParameters parameters)
        {
            parameters = parameters ?? new ProppatchParameters();
            var body = new XElement(D + "propertyupdate", new XAttribute(XNamespace.Xmlns + "D", D.NamespaceName));
            AddNamespaces(body, parameters.Namespaces);
            body.Add(new XElement(D + "set", new XElement(D + "prop",
                (parameters.PropertiesToSet ?? new Dictionary<XName, string>()).Select(kv => new XElement(kv.Key, kv.Value)))));
            using (var resp = await Send("PROPPATCH", requestUri, null, XmlContent(body)).ConfigureAwait(false))
            {
                var statuses = new List<WebDavPropertyStatus>();
                if ((int)resp.StatusCode == 207)
                {
                    var doc = await ReadXml(resp).ConfigureAwait(false);
                    if (doc != null)
                        foreach (var ps in doc.Descendants(D + "propstat"))
                            statuses.AddRange(PropStatuses(ps));
                }
                return new ProppatchResponse((int)resp.StatusCode, resp.ReasonPhrase, statuses);
            }
        }

        public Task<WebDavResponse> PutFile(string requestUri, Stream stream, PutFileParameters parameters) => PutFile(ToUri(requestUri), stream, parameters);

        public async Task<WebDavResponse> PutFile(Uri requestUri, Stream stream, PutFileParameters parameters)
        {
            parameters = parameters ?? new PutFileParameters();
            var content = new StreamContent(stream);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using (var resp = await Send("PUT", requestUri, parameters.Headers, content).ConfigureAwait(false))
                return new WebDavResponse((int)resp.StatusCode, resp.ReasonPhrase);
        }

        public Task<WebDavStreamResponse> GetRawFile(string requestUri) => GetRawFile(ToUri(requestUri));

        public async Task<WebDavStreamResponse> GetRawFile(Uri requestUri)
        {
            var headers = new[] { new KeyValuePair<string, string>("Translate", "f") };
            var resp = await Send("GET", requestUri, headers, null).ConfigureAwait(false);
            var stream = resp.Content != null ? await resp.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
            return new WebDavStreamResponse((int)resp.StatusCode, resp.ReasonPhrase, stream, resp);
        }

        public Task<WebDavResponse> Delete(string requestUri) => Delete(ToUri(requestUri));

        public async Task<WebDavResponse> Delete(Uri requestUri)
        {
            using (var resp = await Send("DELETE", requestUri, null, null).ConfigureAwait(false))
                return new WebDavResponse((int)resp.StatusCode, resp.ReasonPhrase);
        }

        public async Task<WebDavResponse> Mkcol(string requestUri)
        {
            using (var resp = await Send("MKCOL", ToUri(requestUri), null, null).ConfigureAwait(false))
                return new WebDavResponse((int)resp.StatusCode, resp.ReasonPhrase);
        }

        /// <summary>MOVE with Overwrite: T; the destination goes resolved and escaped in the Destination header.</summary>
        public async Task<WebDavResponse> Move(string sourceUri, string destUri)
        {
            var headers = new[]
            {
                new KeyValuePair<string, string>("Destination", Resolve(ToUri(destUri)).AbsoluteUri),
                new KeyValuePair<string, string>("Overwrite", "T")
            };
            using (var resp = await Send("MOVE", ToUri(sourceUri), headers, null).ConfigureAwait(false))
                return new WebDavResponse((int)resp.StatusCode, resp.ReasonPhrase);
        }

        public void Dispose() => http.Dispose();

        // --- helpers ---

        /// <summary>Absolute http(s) URLs stay as given; anything else is a path relative to BaseAddress.</summary>
        private Uri ToUri(string s)
        {
            if (s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || s.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return new Uri(s);
            return new Uri(s, UriKind.Relative);
        }

        private Uri Resolve(Uri u)
        {
            // Mono reads "/x" as an absolute file URI: such a URI is taken as a server path.
            if (u.IsAbsoluteUri && !u.IsFile) return u;
            if (baseAddress == null) throw new InvalidOperationException("Relative URI without a BaseAddress: " + u);
            string rel = u.IsAbsoluteUri ? u.AbsolutePath : u.OriginalString;
            if (rel.StartsWith("/")) return new Uri(baseAddress.GetLeftPart(UriPartial.Authority) + rel);
            string b = baseAddress.AbsoluteUri;
            if (!b.EndsWith("/")) b = b.Substring(0, b.LastIndexOf('/') + 1);
            return new Uri(b + rel);
        }

        private async Task<HttpResponseMessage> Send(string method, Uri uri, IEnumerable<KeyValuePair<string, string>> headers, HttpContent content)
        {
            var target = Resolve(uri);
            var req = new HttpRequestMessage(new HttpMethod(method), target) { Content = content };
            var cred = credentials?.GetCredential(target, "Basic");
            if (cred != null && !string.IsNullOrEmpty(cred.UserName))
                req.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(cred.UserName + ":" + cred.Password)));
            if (headers != null)
                foreach (var h in headers)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (req.Content != null) req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                    }
                    else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            return await http.SendAsync(req, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        }

        private static StringContent XmlContent(XElement body) =>
            new StringContent(new XDocument(new XDeclaration("1.0", "utf-8", null), body).ToString(), Encoding.UTF8, "application/xml");

        private static void AddNamespaces(XElement body, IEnumerable<NamespaceAttr> nss)
        {
            if (nss == null) return;
            foreach (var ns in nss)
                body.Add(string.IsNullOrEmpty(ns.Prefix)
                    ? new XAttribute("xmlns", ns.Namespace)
                    : new XAttribute(XNamespace.Xmlns + ns.Prefix, ns.Namespace));
        }

        private static async Task<XDocument> ReadXml(HttpResponseMessage resp)
        {
            string text = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            try { return XDocument.Parse(text); } catch { return null; }
        }

        private static IEnumerable<WebDavPropertyStatus> PropStatuses(XElement propstat)
        {
            int code = 200; string desc = "";
            ParseStatus(propstat.Element(D + "status")?.Value, ref code, ref desc);
            var prop = propstat.Element(D + "prop");
            if (prop == null) return new WebDavPropertyStatus[0];
            return prop.Elements().Select(e => new WebDavPropertyStatus(e.Name, code, desc)).ToList();
        }

        /// <summary>"HTTP/1.1 200 OK" into 200 and "OK".</summary>
        private static void ParseStatus(string line, ref int code, ref string desc)
        {
            if (string.IsNullOrWhiteSpace(line)) return;
            var parts = line.Trim().Split(new[] { ' ' }, 3);
            if (parts.Length >= 2 && int.TryParse(parts[1], out int c)) code = c;
            desc = parts.Length >= 3 ? parts[2] : "";
        }

        private static WebDavResource ParseResource(XElement response)
        {
            var res = new WebDavResource { Uri = response.Element(D + "href")?.Value?.Trim() };
            var props = new List<WebDavProperty>();
            var statuses = new List<WebDavPropertyStatus>();
            var locks = new List<ActiveLock>();
            foreach (var ps in response.Elements(D + "propstat"))
            {
                var st = PropStatuses(ps).ToList();
                statuses.AddRange(st);
                if (st.Count == 0 || !st[0].IsSuccessful) continue;
                foreach (var e in ps.Element(D + "prop").Elements())
                {
                    props.Add(new WebDavProperty(e.Name, e.Value));
                    if (e.Name.Namespace != D) continue;
                    string v = e.Value.Trim();
                    switch (e.Name.LocalName)
                    {
                        case "resourcetype": res.IsCollection = e.Element(D + "collection") != null; break;
                        case "getlastmodified": res.LastModifiedDate = ParseDate(v); break;
                        case "creationdate": res.CreationDate = ParseDate(v); break;
                        case "getcontentlength": if (long.TryParse(v, out long l)) res.ContentLength = l; break;
                        case "getcontenttype": res.ContentType = v; break;
                        case "getcontentlanguage": res.ContentLanguage = v; break;
                        case "displayname": res.DisplayName = v; break;
                        case "getetag": res.ETag = v; break;
                        case "ishidden": res.IsHidden = v == "1" || v.Equals("true", StringComparison.OrdinalIgnoreCase); break;
                        case "lockdiscovery":
                            // This stub adds one empty ActiveLock per activelock element and reads
                            // none of its children, while the library fills in each lock's scope,
                            // owner, token and timeout.
                            locks.AddRange(e.Elements(D + "activelock").Select(al => new ActiveLock()));
                            break;
                    }
                }
            }
            res.Properties = props;
            res.PropertyStatuses = statuses;
            res.ActiveLocks = locks;
            return res;
        }

        /// <summary>RFC 1123 or ISO 8601 dates, as local time.</summary>
        private static DateTime? ParseDate(string v)
        {
            if (DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime d))
                return d.ToLocalTime();
            return null;
        }
    }
}
