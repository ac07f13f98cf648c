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
    /// deletions and renames through WebDav.WebDavClient, and the JSON listing (API) that AKS_DATI
    /// names. Paths come relative to the server address, with '\' or '/' and "%23" for '#'.
    /// A failure sets errore and err_status: 1 when the server can't be reached, the HTTP status
    /// when the server refuses us (401, 5xx), 99 for a download that a retry can't help. While
    /// err_status is not 0, Sincronizza reports Idle and tries again later. A single item that
    /// the server refuses (any other 4xx) only sets errore, and the folder goes on.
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
        /// <summary>On when AKS_DATI names a JSON listing; CCartella turns it off when that fails.</summary>
        public bool fl_api = false;

        private COpzioni copz;
        private int id_cart;
        private string g_base;      // server address without the trailing '/'
        private string g_api;       // address of the JSON listing, or ""
        private string g_user;
        private string g_psw;
        private TimeSpan g_timeout = TimeSpan.FromSeconds(100);
        private WebDavClient client;

        public CServerCloud(DataRow ds, COpzioni xcopz, int idcart)
        {
            copz = xcopz;
            id_cart = idcart;
            g_base = ds["AKS_SERVER"].ToString().Trim().TrimEnd('/');
            g_user = ds["AKS_UTENTE"].ToString();
            g_psw = ds["AKS_PASSWORD"].ToString();
            g_api = ds["AKS_DATI"].ToString().Trim();
            fl_api = g_api != "";
            int tout;
            if (int.TryParse(ds["AKS_TIMEOUT"].ToString(), out tout) && tout > 0)
            {
                g_timeout = TimeSpan.FromSeconds(tout);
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
            // credentials, leaves err_status set.
            Esegui("PROPFIND " + g_base, () => client.Propfind(g_base + "/", new PropfindParameters
            {
                Headers = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Depth", "0") }
            }).Result);
        }

        /// <summary>The folders (onlyFolders) or the files directly in a server folder; null when it can't be read.</summary>
        public List<DorsatoFiles> ListDirectory(string folder, bool onlyFolders)
        {
            string url = Url(folder);
            var r = Esegui("PROPFIND " + folder, () => client.Propfind(url).Result) as PropfindResponse;
            if (r == null)
            {
                return null;
            }
            // The listed folder itself comes back too: it is left out.
            string self = PathOf(url);
            var list = new List<DorsatoFiles>();
            foreach (var res in r.Resources)
            {
                string p = PathOf(res.Uri ?? "");
                string nome = p.Substring(p.LastIndexOf('/') + 1);
                if (p == self || nome == "" || res.IsCollection != onlyFolders)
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
                    try
                    {
                        using (var fs = new FileStream(local, FileMode.Create, FileAccess.Write))
                        {
                            r.Stream.CopyTo(fs);
                        }
                        File.SetLastWriteTime(local, date);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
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
            FileStream fs;
            try
            {
                fs = new FileStream(local, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Errore(0, "Impossibile leggere il file locale " + local + ": " + e.Message);
                return false;
            }
            using (fs)
            {
                return Esegui("PUT " + remote, () => client.PutFile(Url(remote), fs, par).Result) != null;
            }
        }

        public bool CreaCartella(string folder)
        {
            return Esegui("MKCOL " + folder, () => client.Mkcol(Url(folder)).Result) != null;
        }

        public bool CancellaFile(string file)
        {
            return Cancella(file);
        }

        public bool CancellaCartella(string folder)
        {
            return Cancella(folder);
        }

        public bool RinominaFile(string org, string dst)
        {
            return Sposta(org, dst);
        }

        public bool RinominaCartella(string org, string dst)
        {
            return Sposta(org, dst);
        }

        /// <summary>
        /// The JSON listing of a cloud folder from AKS_DATI (GET, the folder as "path" in the query,
        /// the server's credentials), or null when it can't be read.
        /// </summary>
        public string LeggiCartellaRemotaAPI(string folder)
        {
            errore = "";
            string url = g_api + (g_api.Contains("?") ? "&" : "?") + "path=" + Uri.EscapeDataString("/" + string.Join("/", Segmenti(folder)));
            try
            {
                using (var http = new HttpClient { Timeout = g_timeout })
                using (var req = new HttpRequestMessage(HttpMethod.Get, url))
                {
                    req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(g_user + ":" + g_psw)));
                    using (var resp = http.SendAsync(req).Result)
                    {
                        if (resp.IsSuccessStatusCode)
                        {
                            return resp.Content.ReadAsStringAsync().Result;
                        }
                        errore = "API " + url + ": " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                errore = "API " + url + ": " + e.GetBaseException().Message;
            }
            copz.WriteLog(1, "CServerCloud", errore);
            return null;
        }

        /// <summary>The non-empty segments of a path given with '\' or '/', "%23" read as '#'.</summary>
        private static IEnumerable<string> Segmenti(string path)
        {
            return path.Replace("%23", "#").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>Full escaped URL of a server path.</summary>
        private string Url(string path)
        {
            return g_base + "/" + string.Join("/", Segmenti(path).Select(Uri.EscapeDataString));
        }

        /// <summary>Unescaped path of an href or URL, without the trailing '/'.</summary>
        private static string PathOf(string href)
        {
            int ix = href.IndexOf("://");
            if (ix >= 0)
            {
                int slash = href.IndexOf('/', ix + 3);
                href = slash >= 0 ? href.Substring(slash) : "/";
            }
            return Uri.UnescapeDataString(href).TrimEnd('/');
        }

        /// <summary>Clears the last failure; false (with errore set) when there is no client.</summary>
        private bool Pronto()
        {
            errore = "";
            err_status = 0;
            if (client == null)
            {
                Errore(99, "Indirizzo del server non valido: " + g_base);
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

        private void Irraggiungibile(string op, Exception e)
        {
            Errore(1, "Server non raggiungibile (" + op + "): " + e.GetBaseException().Message);
        }

        /// <summary>An HTTP error: 401 and 5xx concern the whole server, any other only this item.</summary>
        private void Rifiuto(string op, WebDavResponse r)
        {
            string msg = op + ": " + r.StatusCode + " " + r.Description;
            if (r.StatusCode == 401)
            {
                msg = "Accesso negato: utente o password errati (" + msg + ")";
            }
            Errore(r.StatusCode == 401 || r.StatusCode >= 500 ? r.StatusCode : 0, msg);
        }

        /// <summary>Runs one request: null when the server refused it or could not be reached.</summary>
        private WebDavResponse Esegui(string op, Func<WebDavResponse> req)
        {
            if (!Pronto())
            {
                return null;
            }
            try
            {
                var r = req();
                if (r.IsSuccessful)
                {
                    return r;
                }
                Rifiuto(op, r);
            }
            catch (Exception e)
            {
                Irraggiungibile(op, e);
            }
            return null;
        }

        /// <summary>DELETE; an item already gone counts as deleted.</summary>
        private bool Cancella(string path)
        {
            if (!Pronto())
            {
                return false;
            }
            try
            {
                var r = client.Delete(Url(path)).Result;
                if (r.IsSuccessful || r.StatusCode == 404)
                {
                    return true;
                }
                Rifiuto("DELETE " + path, r);
            }
            catch (Exception e)
            {
                Irraggiungibile("DELETE " + path, e);
            }
            return false;
        }

        private bool Sposta(string org, string dst)
        {
            return Esegui("MOVE " + org + " > " + dst, () => client.Move(Url(org), Url(dst)).Result) != null;
        }
    }
}
