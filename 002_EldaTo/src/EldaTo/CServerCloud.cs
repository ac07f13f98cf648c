using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using GardeLin;
using WebDav;

namespace EldaTo
{
    /// <summary>
    /// One folder's server (an AKS_SERVER row) as CCartella uses it: listings, transfers, folders,
    /// deletions and renames, done through WebDav.WebDavClient, and the optional JSON listing
    /// (API) named by AKS_DATI.
    /// Paths reach it relative to the server address, with '\' or '/' and with "%23" for '#'.
    /// A failure sets errore and err_status: 1 when the server can't be reached, the HTTP status
    /// when the server refuses us (401, 5xx), 99 for a download that a retry can't help. While
    /// err_status is not 0, Sincronizza reports Idle and retries later. A single file that the
    /// server refuses (other 4xx) only sets errore, so the folder goes on with the other files.
    /// </summary>
    public class CServerCloud
    {
        /// <summary>One entry of a server folder: its name (unescaped), date, size, kind.</summary>
        public class DorsatoFiles
        {
            public string nome = "";
            public DateTime lastmodified = DateTime.MinValue;
            public long Lenght = 0;
            public bool isfolder = false;
        }

        /// <summary>The folder's cloud root (AKC_CCLOUD), set by CCartella.</summary>
        public string g_pref = "";
        public int err_status = 0;
        public string errore = "";
        /// <summary>On when AKS_DATI names a JSON listing (API); CCartella turns it off when that fails.</summary>
        public bool fl_api = false;

        private readonly COpzioni copz;
        private readonly int id_cart;
        private readonly string g_base;     // server address without the trailing '/'
        private readonly string g_api;      // address of the JSON listing, or ""
        private readonly string g_user;
        private readonly string g_psw;
        private readonly TimeSpan g_timeout = TimeSpan.FromSeconds(100);
        private readonly WebDavClient client;
        private int g_codice = 0;           // HTTP status of the last refusal

        public CServerCloud(DataRow ds, COpzioni xcopz, int idcart)
        {
            copz = xcopz;
            id_cart = idcart;
            g_base = ds["AKS_SERVER"].ToString().Trim().TrimEnd('/');
            g_user = ds["AKS_UTENTE"].ToString();
            g_psw = ds["AKS_PASSWORD"].ToString();
            g_api = ds.Table.Columns.Contains("AKS_DATI") ? ds["AKS_DATI"].ToString().Trim() : "";
            fl_api = g_api.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || g_api.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            int tout = 0;
            if (ds.Table.Columns.Contains("AKS_TIMEOUT") && int.TryParse(ds["AKS_TIMEOUT"].ToString(), out tout) && tout > 0)
            {
                g_timeout = TimeSpan.FromSeconds(tout);
            }

            string proto = ds["AKS_PROTOCOL"].ToString().Trim().ToUpperInvariant();
            if (proto != "" && proto != "WEBDAV")
            {
                Errore(99, "Protocollo non gestito: " + proto);
                return;
            }
            try
            {
                client = new WebDavClient(new WebDavClientParams
                {
                    BaseAddress = new Uri(g_base + "/"),
                    Credentials = new NetworkCredential(g_user, g_psw),
                    Timeout = g_timeout
                });
            }
            catch (Exception e)
            {
                Errore(99, "Indirizzo del server non valido: " + g_base + " " + e.Message);
                return;
            }
            // The server is tried once here: one that can't be reached, or that refuses the
            // credentials, leaves err_status set and Sincronizza waits before trying again.
            Esegui("PROPFIND " + g_base, () => client.Propfind(g_base + "/", Depth0()).Result, false);
        }

        /// <summary>
        /// The folders (onlyFolders) or the files directly in a server folder; null when the
        /// folder can't be read.
        /// </summary>
        public List<DorsatoFiles> ListDirectory(string folder, bool onlyFolders)
        {
            string url = Url(folder);
            var r = Esegui("PROPFIND " + folder, () => client.Propfind(url).Result, false) as PropfindResponse;
            if (r == null)
            {
                return null;
            }
            string self = PathOf(url);
            var list = new List<DorsatoFiles>();
            foreach (var res in r.Resources)
            {
                if (res.Uri == null)
                {
                    continue;
                }
                string p = PathOf(res.Uri);
                if (p == self)
                {
                    continue;
                }
                string nome = p.Substring(p.LastIndexOf('/') + 1);
                if (nome == "" || res.IsCollection != onlyFolders)
                {
                    continue;
                }
                list.Add(new DorsatoFiles
                {
                    nome = nome,
                    lastmodified = res.LastModifiedDate ?? DateTime.MinValue,
                    Lenght = res.ContentLength ?? 0,
                    isfolder = res.IsCollection
                });
            }
            return list;
        }

        /// <summary>Writes the remote file to local and gives it the date passed.</summary>
        public bool DownloadFile(string remote, string local, DateTime date)
        {
            if (!Pronto())
            {
                return false;
            }
            try
            {
                using (var r = client.GetRawFile(Url(remote)).Result)
                {
                    if (!r.IsSuccessful)
                    {
                        Rifiuto("GET " + remote, r);
                        // Not there or not allowed: trying again will not help.
                        if (r.StatusCode == 403 || r.StatusCode == 404 || r.StatusCode == 410)
                        {
                            err_status = 99;
                        }
                        return false;
                    }
                    string dir = Path.GetDirectoryName(local);
                    try
                    {
                        if (!string.IsNullOrEmpty(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        if (File.Exists(local))
                        {
                            File.SetAttributes(local, FileAttributes.Normal);
                        }
                        using (var fs = new FileStream(local, FileMode.Create, FileAccess.Write))
                        {
                            r.Stream.CopyTo(fs);
                        }
                        if (date != DateTime.MinValue)
                        {
                            File.SetLastWriteTime(local, date);
                        }
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException
                        || e is ArgumentException || e is NotSupportedException)
                    {
                        Errore(99, "Impossibile scrivere il file locale " + local + ": " + e.Message);
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Irraggiungibile("GET " + remote, e);
                return false;
            }
        }

        /// <summary>Sends the local file, with the date passed as X-OC-MTime.</summary>
        public bool UploadFile(string remote, string local, DateTime date)
        {
            if (!Pronto())
            {
                return false;
            }
            var par = new PutFileParameters
            {
                Headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("X-OC-MTime", new DateTimeOffset(date).ToUnixTimeSeconds().ToString())
                }
            };
            Func<WebDavResponse> put = () =>
            {
                using (var fs = new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                {
                    return client.PutFile(Url(remote), fs, par).Result;
                }
            };
            WebDavResponse r;
            try
            {
                r = put();
                // 409: a folder above it is missing on the server. It is made and the file sent again.
                if (r.StatusCode == 409 && CreaCartelle(Padre(remote)))
                {
                    r = put();
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Errore(0, "Impossibile leggere il file locale " + local + ": " + e.Message);
                return false;
            }
            catch (Exception e)
            {
                Irraggiungibile("PUT " + remote, e);
                return false;
            }
            if (!r.IsSuccessful)
            {
                Rifiuto("PUT " + remote, r);
                return false;
            }
            return true;
        }

        /// <summary>Makes a server folder (and the ones above it that are missing).</summary>
        public bool CreaCartella(string folder)
        {
            return Pronto() && CreaCartelle(folder);
        }

        public bool CancellaFile(string file)
        {
            return Pronto() && Cancella(file);
        }

        public bool CancellaCartella(string folder)
        {
            return Pronto() && Cancella(folder);
        }

        public bool RinominaFile(string org, string dst)
        {
            return Pronto() && Sposta(org, dst);
        }

        public bool RinominaCartella(string org, string dst)
        {
            return Pronto() && Sposta(org, dst);
        }

        /// <summary>
        /// The JSON listing of a cloud folder read from AKS_DATI (GET, folder as "path" in the
        /// query, the server's credentials), or null when it can't be read.
        /// </summary>
        public string LeggiCartellaRemotaAPI(string folder)
        {
            errore = "";
            err_status = 0;
            if (g_api == "")
            {
                errore = "API non configurate";
                return null;
            }
            string f = "/" + string.Join("/", Segmenti(folder));
            string url = g_api + (g_api.Contains("?") ? "&" : "?") + "path=" + Uri.EscapeDataString(f);
            try
            {
                using (var http = new HttpClient { Timeout = g_timeout })
                using (var req = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(g_user + ":" + g_psw)));
                    using (var resp = http.SendAsync(req).Result)
                    {
                        string body = resp.Content.ReadAsStringAsync().Result;
                        if (!resp.IsSuccessStatusCode)
                        {
                            errore = "API " + url + ": " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                            copz.WriteLog(1, "CServerCloud", errore);
                            return null;
                        }
                        return body;
                    }
                }
            }
            catch (Exception e)
            {
                errore = "API " + url + ": " + e.GetBaseException().Message;
                copz.WriteLog(1, "CServerCloud", errore);
                return null;
            }
        }

        // ---------------------------------------------------------------- helpers

        private static PropfindParameters Depth0()
        {
            return new PropfindParameters
            {
                Headers = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Depth", "0") }
            };
        }

        /// <summary>The non-empty segments of a path given with '\' or '/', "%23" read as '#'.</summary>
        private static IEnumerable<string> Segmenti(string path)
        {
            return (path ?? "").Replace("%23", "#").Replace('\\', '/')
                .Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Full escaped URL of a server path.</summary>
        private string Url(string path)
        {
            return g_base + "/" + string.Join("/", Segmenti(path).Select(Uri.EscapeDataString));
        }

        /// <summary>The parent of a server path.</summary>
        private static string Padre(string path)
        {
            var s = Segmenti(path).ToList();
            return string.Join("/", s.Take(Math.Max(0, s.Count - 1)));
        }

        /// <summary>Unescaped path of an href or URL, without the trailing '/'.</summary>
        private static string PathOf(string href)
        {
            string p = href;
            int ix = p.IndexOf("://");
            if (ix >= 0)
            {
                int slash = p.IndexOf('/', ix + 3);
                p = slash >= 0 ? p.Substring(slash) : "/";
            }
            return Uri.UnescapeDataString(p).TrimEnd('/');
        }

        /// <summary>False (with errore set) when the client could not be made.</summary>
        private bool Pronto()
        {
            errore = "";
            err_status = 0;
            if (client == null)
            {
                Errore(99, "Server non configurato: " + g_base);
                return false;
            }
            return true;
        }

        private void Errore(int status, string msg)
        {
            err_status = status;
            errore = msg;
            copz.WriteLog(2, "CServerCloud", id_cart.ToString() + " " + msg);
        }

        /// <summary>The server could not be reached (or did not answer in time).</summary>
        private void Irraggiungibile(string op, Exception e)
        {
            Errore(1, "Server non raggiungibile (" + op + "): " + e.GetBaseException().Message);
        }

        /// <summary>
        /// The server answered with an error. 401 and 5xx concern the whole server (err_status
        /// set, Sincronizza waits); any other refusal concerns this item only.
        /// </summary>
        private void Rifiuto(string op, WebDavResponse r)
        {
            g_codice = r.StatusCode;
            int st = (r.StatusCode == 401 || r.StatusCode >= 500) ? r.StatusCode : 0;
            string msg = op + ": " + r.StatusCode + " " + r.Description;
            if (r.StatusCode == 401)
            {
                msg = "Accesso negato: utente o password errati (" + msg + ")";
            }
            Errore(st, msg);
        }

        /// <summary>
        /// Runs one request. A refusal (HTTP error) or a failed connection gives null; with
        /// okIfMissing a 404 counts as done.
        /// </summary>
        private WebDavResponse Esegui(string op, Func<WebDavResponse> req, bool okIfMissing)
        {
            errore = "";
            err_status = 0;
            g_codice = 0;
            if (client == null)
            {
                Errore(99, "Server non configurato: " + g_base);
                return null;
            }
            try
            {
                var r = req();
                if (r.IsSuccessful || (okIfMissing && r.StatusCode == 404))
                {
                    return r;
                }
                Rifiuto(op, r);
                return null;
            }
            catch (Exception e)
            {
                Irraggiungibile(op, e);
                return null;
            }
        }

        private bool Cancella(string path)
        {
            return Esegui("DELETE " + path, () => client.Delete(Url(path)).Result, true) != null;
        }

        private bool Sposta(string org, string dst)
        {
            var r = Esegui("MOVE " + org + " > " + dst, () => client.Move(Url(org), Url(dst)).Result, false);
            if (r == null && g_codice == 409)
            {
                // The folder that should hold it is missing: it is made and the move tried again.
                if (CreaCartelle(Padre(dst)))
                {
                    r = Esegui("MOVE " + org + " > " + dst, () => client.Move(Url(org), Url(dst)).Result, false);
                }
            }
            return r != null;
        }

        /// <summary>MKCOL of a folder, making the missing ones above it first.</summary>
        private bool CreaCartelle(string folder)
        {
            var segs = Segmenti(folder).ToList();
            if (segs.Count == 0)
            {
                return true;
            }
            string path = string.Join("/", segs);
            var r = Esegui("MKCOL " + path, () => client.Mkcol(Url(path)).Result, false);
            if (r != null)
            {
                return true;
            }
            if (err_status != 0)
            {
                return false;
            }
            // 405: it is already there. 409: the folder above it is missing.
            if (g_codice == 405 && Esiste(path))
            {
                errore = "";
                return true;
            }
            if (g_codice == 409 && segs.Count > 1 && CreaCartelle(Padre(path)))
            {
                return Esegui("MKCOL " + path, () => client.Mkcol(Url(path)).Result, false) != null;
            }
            return false;
        }

        private bool Esiste(string path)
        {
            try
            {
                var r = client.Propfind(Url(path), Depth0()).Result;
                return r.IsSuccessful && r.Resources.Any(x => x.IsCollection);
            }
            catch
            {
                return false;
            }
        }
    }
}
