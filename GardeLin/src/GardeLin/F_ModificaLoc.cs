/*
 * Opens one remote WebDAV document for viewing or editing and writes back any changes. A one-shot
 * timer started at load runs Init on a worker thread, which builds the WebDAV client (ApriWD),
 * hands the file to Modifica and disposes the client (ChiudiWD). Modifica downloads the file into
 * the local application-data folder, posts a lock to a web service, opens the copy with its
 * associated program, polls until the file is released, uploads it only in "/M" mode when its
 * write time changed, then posts an unlock. Credentials are kept in a four-line text file read by
 * LeggiCred and written by SalvaCred. Worker-thread code reaches controls only through Invoke.
 */
using DevExpress.XtraEditors.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using WebDav;

namespace GardeLin
{
    public partial class F_ModificaLoc : Form
    {
        /// <summary>
        /// Mode flag: "/V" marks the local copy read-only, "/M" uploads changes, "P" only shows the
        /// credentials panel and closes after save or cancel, and "p" disables the timer and hides
        /// the marquee.
        /// </summary>
        public string g_tipomod = "/V";
        /// <summary>
        /// Full URL of the remote document. The part before its last '/' is the WebDAV base address
        /// and decides which credentials file is used. SalvaCred (when non-empty), Pwd_Lock and
        /// ApriWD call Substring(0, x), so a URL without '/' makes them throw.
        /// </summary>
        public string g_file = "";
        /// <summary>
        /// When non-empty, replaces the fileid that Pwd_Lock derives from the path.
        /// </summary>
        public string g_fileID = "";
        /// <summary>
        /// When non-empty, replaces the userid sent by Pwd_Lock.
        /// </summary>
        public string g_ext_utente = "";
        /// <summary>
        /// Byte count of the last chunk read in Pwd_Download's copy loop; 0 ends the loop.
        /// </summary>
        int count;
        /// <summary>
        /// Created by ApriWD, used by the download, upload and delete calls, then disposed and set
        /// to null by ChiudiWD, so those calls are valid only between the two.
        /// </summary>
        WebDavClient client;
        /// <summary>
        /// Credentials file name inside g_appdata; the demo variant is the same name with a "demo"
        /// prefix.
        /// </summary>
        string g_abkc = "DorsatoCred.txt";
        string g_log = "DorsatoClient.log";
        /// <summary>
        /// Gates the detailed trace calls to WriteLog; download failures are logged regardless.
        /// </summary>
        bool fl_log = true;
        /// <summary>
        /// Description of the last unsuccessful download response, appended to the credentials
        /// prompt by Modifica.
        /// </summary>
        string g_errore = "";
        /// <summary>
        /// Local path of the downloaded copy, set by Pwd_Download and used by Modifica for opening,
        /// polling and upload.
        /// </summary>
        string aa_file = "";
        /// <summary>
        /// Set when Init starts a transfer and cleared only after a failed download, so
        /// sb_test_Click does not start a second Init while one is running.
        /// </summary>
        bool fl_run = false;
        string lock_d = "";
        COpzioni copz = new COpzioni();
        string g_appdata = "";
        /// <summary>
        /// Write time of the local copy right after download; Modifica compares it with the write
        /// time once the editor has released the file.
        /// </summary>
        DateTime g_lastmod = DateTime.Now;
        /// <summary>
        /// Date of the last activation check, stored as the fourth line of the credentials file.
        /// DateTime.MinValue means none and forces a refresh in ApriWD.
        /// </summary>
        DateTime g_lastaccess = DateTime.MinValue;
        /// <summary>
        /// Set by Modifica when the download fails, so that Init leaves the form open for new
        /// credentials.
        /// </summary>
        bool fl_errore = false;
        /// <summary>
        /// Helper form used for the update check, the activation check and the update action; Load
        /// gives it this form's copz.
        /// </summary>
        F_AttivaDORSATO fatt = new F_AttivaDORSATO("");
        string h_file = "";
        public F_ModificaLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Logs the arguments, shows the update button when one is available, and makes sure the
        /// application-data folder exists. It then loads credentials chosen from the host in g_file
        /// and applies the mode.
        /// </summary>
        private void F_ModificaLoc_Load(object sender, EventArgs e)
        {
            Text = "DORSATO Zalvilix Client - Ver. " + Application.ProductVersion;
            if (fl_log)
            {
                copz.WriteLog(0, "F_ModificaLoc_Load", "File: <" + g_file + ">" + 
                    "\r\nTipomod: " + g_tipomod + 
                    "\r\nFileID: " + g_fileID);
                string[] args = Environment.GetCommandLineArgs();
                for (int x = 0; x < args.Length; x++)
                {
                    copz.WriteLog(0, "F_ModificaLoc_Load", "Args [" + x.ToString() + "] = <" + args[x] + ">");
                }
            }
            gc_par.Visible = false;
            sb_update.Visible = false;
            // Assigned before fatt is first called below, so both forms share one options object.
            fatt.copz = copz;
            if (fatt.CheckUpdate(sender, e)) sb_update.Visible = true;
            gc_par.Visible = false;
            // Processes pending window messages before the file-system and credential work that
            // follows.
            Application.DoEvents();
            g_appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                @"\DORSATO\";
            if (!Directory.Exists(g_appdata)) Directory.CreateDirectory(g_appdata);
            // Any failure here is swallowed and leaves the text boxes as they are. An empty user
            // makes Init show the credentials panel instead of downloading.
            try
            {
                string link = "cloud.example";
                int x = g_file.LastIndexOf('/');
                try
                {
                    if (x >= 0) link = g_file.Substring(0, x);
                }
                catch { }
                if (link.ToLower().IndexOf("demo.example") >= 0)
                {
                    LeggiCred("demo");
                }
                else
                {
                    LeggiCred("J");
                }
                sb_api.Text = "Accesso effettuato con (" + t_user.Text + ")";
                if (fl_log) copz.WriteLog(0, "F_ModificaLoc_Load", "User: " + t_user.Text +
                    "\r\nServer: " + t_zalvilix.Text);
            }
            catch { }
            // Credentials-only mode: with the timer off Init never runs, and the panel is shown at
            // once.
            if (g_tipomod == "P")
            {
                timer1.Enabled = false;
                sb_api.Visible = false;
                gc_par.Visible = true;
            }
            // With the timer off nothing is downloaded; the marquee and the access button are
            // hidden.
            if (g_tipomod == "p")
            {
                timer1.Enabled = false;
                marpb.Visible = false;
                sb_api.Visible = false;
            }
        }
        /// <summary>
        /// Can be called from the worker thread because the UI work is marshalled through Invoke.
        /// With mar true the text goes into the marquee bar and l_msg is cleared; with mar false
        /// the bar is hidden and the text goes into l_msg. Invoke failures, such as on a closed
        /// form, are swallowed.
        /// </summary>
        void VisMsg(string msg, Bitmap bmp, bool mar)
        {
            try
            {
                Invoke(new MethodInvoker(delegate
                {
                    if (fl_log)
                        copz.WriteLog(0, "F_ModificaLoc.VisMsg", msg + " Mar: " + mar.ToString());
                    p_icona.Image = bmp;
                    if (mar)
                    {
                        marpb.Visible = true;
                        marpb.Text = msg;
                        l_msg.Text = "";
                    }
                    else
                    {
                        marpb.Visible = false;
                        l_msg.Text = msg;
                    }
                }));
            }
            catch { }
        }
        /// <summary>
        /// Runs on a worker thread started by timer1_Tick or sb_test_Click. ApriWD and ChiudiWD
        /// contain no await, so their bodies finish before each call returns even though the tasks
        /// are not awaited. The form closes only when Modifica did not flag a failed download.
        /// </summary>
        void Init()
        {
            if (t_user.Text != "")
            {
                fl_run = true;
                VisMsg("Download del file ...", Properties.Resources.download, true);
                ApriWD(g_file);
                Modifica(g_file);
                ChiudiWD();
                if (!fl_errore)
                    Invoke(new MethodInvoker(delegate
                    {
                        Close();
                    }));
            }
            else
            {
                // No stored user: the credentials panel is shown instead, and its save button
                // starts Init again.
                Invoke(new MethodInvoker(delegate
                {
                    sb_api.Visible = false;
                    gc_par.Visible = true;
                }));
            }
        }

        /// <summary>
        /// Reads the lines in the order SalvaCred writes them: server, user, encrypted password,
        /// last-access date. If the file is missing the controls stay unchanged. A missing fourth
        /// line gives null, which Convert.ToDateTime turns into DateTime.MinValue; an unparsable
        /// date leaves g_lastaccess as it was.
        /// </summary>
        private void LeggiCred(string jk)
        {
            string fname = g_appdata + "\\" + g_abkc;
            // Only the value "demo" selects the demo file; any other value reads the standard
            // file.
            if (jk == "demo") fname = g_appdata + "\\demo" + g_abkc;
            if (!File.Exists(fname)) return;
            StreamReader sr = new StreamReader(fname);
            t_zalvilix.Text = sr.ReadLine();
            t_user.Text = sr.ReadLine();
            string p = sr.ReadLine();
            try
            {
                g_lastaccess = Convert.ToDateTime(sr.ReadLine());
            }
            catch { }
            t_psw.Text = copz.DeCriptaPassword(p);
            sr.Close();
        }
        /// <summary>
        /// Overwrites the credentials file with four lines, encrypting the password through copz.
        /// The folder is created here too because this public method can run before Load has set
        /// g_appdata.
        /// </summary>
        public void SalvaCred(string kz, string user, string pwd)
        {
            if (kz == "") kz = "https://Cloud.example/";
            if (g_appdata == "")
            {
                g_appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\DORSATO\";
                if (!Directory.Exists(g_appdata)) Directory.CreateDirectory(g_appdata);
            }
            string fname = g_appdata + "\\" + g_abkc;
            if (g_file != "")
            {
                int x = g_file.LastIndexOf('/');
                string link = g_file.Substring(0, x);
                if (link.ToLower().IndexOf("demo.example") >= 0)
                    fname = g_appdata + "\\demo" + g_abkc;
            }
            else
            {
                if (kz.ToLower().IndexOf("demo.example") >= 0)
                    fname = g_appdata + "\\demo" + g_abkc;
            }
            StreamWriter sw = new StreamWriter(fname);
            sw.WriteLine(kz);
            sw.WriteLine(user);
            pwd = copz.CriptaPassword(pwd);
            sw.WriteLine(pwd);
            // The yyyy-MM-dd format is read back by Convert.ToDateTime in LeggiCred.
            sw.WriteLine(g_lastaccess.ToString("yyyy-MM-dd"));
            sw.Close();
        }

        /// <summary>
        /// Saves the entered credentials and registers the URL protocol when its registry key is
        /// missing. In "P" mode the form then closes; otherwise Init is started on a worker unless
        /// one is already running.
        /// </summary>
        private void sb_test_Click(object sender, EventArgs e)
        {
            SalvaCred(t_zalvilix.Text, t_user.Text, t_psw.Text);
            if (!ControllaRegistro()) RegistraApp();
            sb_api.Text = "Accesso effettuato da " + t_user.Text;
            gc_par.Visible = false;
            sb_api.Visible = true;
            if (g_tipomod == "P")
            {
                Close();
                return;
            }
            if (!fl_run) Task.Run(() =>
                {
                    Init();
                });
        }
        bool LeggiProcessi(string nomef, bool log)
        {
            bool fl_found = false;
            Process[] ProcessList = Process.GetProcesses();
            StreamWriter sw = null;
            if (log) sw = new StreamWriter(@"c:\temp\ELENCOP.TXT");
            foreach (Process processo in ProcessList)
            {
                if (processo.MainWindowTitle.IndexOf(nomef) >= 0)
                {
                    fl_found = true;
                    break;
                }
                if (log)
                    sw.WriteLine(processo.Id.ToString() + " - [" + processo.ProcessName + "] - " + processo.MainWindowTitle);
            }
            if (log) sw.Close();
            return fl_found;
        }
        /// <summary>
        /// A FileStream opened with FileAccess.Read allows shared reading, so opening fails with
        /// IOException while another process holds the file without read sharing, and that counts
        /// as in use. A null or empty path throws ArgumentException.
        /// </summary>
        public static bool IsFileInUse(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentException("'path' cannot be null or empty.", "path");
            }

            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) { }
            }
            catch (IOException) { return true; }
            return false;
        }
        /// <summary>
        /// Runs on the worker thread from Init. The .Result calls block it until each step
        /// completes, which keeps download, lock, edit, upload and unlock strictly in this order.
        /// </summary>
        void Modifica(string file)
        {
            VisMsg("Download del file...", Properties.Resources.download, true);
            Application.DoEvents();
            fl_errore = false;
            if (Pwd_Download(g_file).Result)
            {
                bool ok = Pwd_Lock(g_file, true).Result;
                // In "/V" mode the copy becomes read-only so the editor cannot save over it.
                // Pwd_Download clears the attribute before deleting an old copy on the next run.
                if (g_tipomod == "/V")
                    File.SetAttributes(aa_file, FileAttributes.ReadOnly);
                FileInfo ii = new FileInfo(aa_file);
                // Baseline write time for the change check after editing.
                g_lastmod = ii.LastWriteTime;
                VisMsg("Apertura del file ...", Properties.Resources.download, true);
                Application.DoEvents();
                Process procApri = new Process();
                procApri.StartInfo.RedirectStandardOutput = false;
                // Shell execution opens the document in the program associated with its type
                // rather than running it.
                procApri.StartInfo.UseShellExecute = true;
                // Mono hands no document to the desktop's opener: on Unix the opener is started by name.
                procApri.StartInfo.FileName = Environment.OSVersion.Platform == PlatformID.Unix ? "xdg-open" : aa_file;
                // The quotes keep a path with spaces as a single argument for xdg-open.
                procApri.StartInfo.Arguments = Environment.OSVersion.Platform == PlatformID.Unix ? "\"" + aa_file + "\"" : "";
                procApri.Start();
                int pid = -1;
                // When the shell hands the document to a program that is already running, no new
                // process is started and reading Id throws; the catch then skips the "opened"
                // message.
                try
                {
                    if (procApri != null)
                    {
                        pid = procApri.Id;
                        VisMsg("Il file è stato aperto ", Properties.Resources.done, false);
                    }
                }
                catch { }
                Application.DoEvents();
                bool fl_inuse = false;
                // Waits up to 10 × 1 s for the editor to take hold of the file, stopping at the
                // first check that finds it in use.
                for (int i = 0; i < 10; i++)
                {
                    fl_inuse = IsFileInUse(aa_file);
                    if (fl_inuse) break;
                    Thread.Sleep(1000);
                    Application.DoEvents();
                }
                Thread.Sleep(5000);
                Application.DoEvents();
                try
                {
                    // Throws when no process is associated with procApri; the catch skips to the
                    // polling below.
                    procApri.WaitForExit();
                }
                catch { }
                Thread.Sleep(2000);
                Application.DoEvents();
                Application.DoEvents();
                // Starts as true so the file is checked at least once. The loop then polls every 2
                // s until the file can be opened for reading, which is taken as the editor having
                // closed it. The loop has no time limit.
                fl_inuse = true;
                while (fl_inuse)
                {
                    fl_inuse = IsFileInUse(aa_file);
                    if (fl_inuse)
                    {
                        Thread.Sleep(2000);
                        Application.DoEvents();
                    }
                }
                VisMsg("Il file è stato salvato / chiuso", Properties.Resources.done, false);
                Application.DoEvents();
                ii = new FileInfo(aa_file);
                Thread.Sleep(2000);
                Application.DoEvents();
                // Uploads only in "/M" mode when the write time moved. Example: baseline 10:00 and
                // a save at 10:05 triggers an upload; opening and closing without saving keeps
                // 10:00 and skips it.
                if ((g_tipomod == "/M") && (g_lastmod != ii.LastWriteTime))
                {
                    VisMsg("Caricamento del file su Zalvilix", Properties.Resources.upload, true);
                    Application.DoEvents();
                    bool kk = Pwd_Upload(aa_file, file, false).Result;
                }
                if (h_file != "")
                {
                    Pwd_Remove(h_file);
                }
                // The unlock is posted whether or not an upload took place.
                bool ok2 = Pwd_Lock(file, false).Result;
                VisMsg("Chiusura applicazione", Properties.Resources.done, true);
                Application.DoEvents();
            }
            else
            {
                // Download failed: the prompt includes g_errore, fl_errore keeps Init from closing
                // the form, and clearing fl_run lets the save button start a new run.
                VisMsg("Inserisci le credenziali di accesso del tuo Zalvilix per l'apertura del file. " + 
                    g_errore, Properties.Resources.icon_dorsato_zalvilix, false);
                fl_errore = true;
                fl_run = false;
            }
        }
        /// <summary>
        /// Posts a JSON body to the lock/ or unlock/ endpoint with the host, the user, a mode
        /// letter and the file id. It returns false only when the POST itself throws; a non-OK
        /// status is shown on l_ml. The timeout is infinite, so the call waits as long as the
        /// server takes.
        /// </summary>
        async Task<bool> Pwd_Lock(string file, bool lock_unlock)
        {
            bool fl_ok = true;
            string webServiceUrl = @"https://api.example/";
            int x = g_file.LastIndexOf('/');
            string link = g_file.Substring(0, x);
            try
            {
                Invoke(new MethodInvoker(delegate
                {
                    l_ml.Text = "";
                    Thread.Sleep(1000);
                }));
            }
            catch { }
            string lk = link.ToLower();
            if (lk.StartsWith("https")) lk = lk.Substring(8);
            if (lk.EndsWith("/")) lk = lk.Substring(0, lk.Length - 1);
            x = lk.IndexOf('/');
            string link2 = x >= 0 ? lk.Substring(0, x) : lk;
            if (lock_unlock)
                webServiceUrl = webServiceUrl + "lock/";
            else
                webServiceUrl = webServiceUrl + "unlock/";
            HttpClient httpClient = new HttpClient
            {
                BaseAddress = new Uri(webServiceUrl)
            };
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Add("apiagent", "dorsato_agent");
            httpClient.DefaultRequestHeaders.Add("token", "<API_TOKEN>");

            httpClient.DefaultRequestHeaders.Add("accept", "application/json");
            httpClient.Timeout = Timeout.InfiniteTimeSpan;
            string uid = t_user.Text.ToLower();
            string md = "V";
            if (g_tipomod == "/M") md = "M";
            string ext = Path.GetExtension(file).ToLower();
            // Any extension outside these Office types sends mode "G" in place of "V" or "M".
            if (ext != ".docx" && ext != ".xlsx" && ext != ".doc" && ext != ".xls" && ext != ".pptx" && ext != ".ppt")
                md = "G";
            string fileid = "Clienti/SOLMEREN.txt";
            // The lower-cased user id is searched for in the URL with a case-sensitive match.
            // Example: uid "u1" and file ".../u1/Docs/a.docx" gives fileid "Docs/a.docx" (the +1
            // skips the '/'). If the id is not found, the default fileid is kept.
            x = file.IndexOf(uid);
            if (x >= 0)
            {
                fileid = file.Substring(x + uid.Length + 1);
            }
            if (g_fileID != "") fileid = g_fileID;
            if (g_ext_utente != "") uid = g_ext_utente;

            var content = new StringContent("{\"kamzanurl\":\"" + link2.ToLower() + "\",\"userid\":\"" + uid + "\",\"mode\":\"" + md + "\",\"fileid\":\"" + fileid + "\"}", Encoding.UTF8, "application/json");
            string lun = " /lock ";
            if (!lock_unlock) lun = " /unlock ";
            HttpResponseMessage response = null;
            try
            {
                response = httpClient.PostAsync(webServiceUrl, content).Result;
            }
            catch (Exception errc)
            {
                try
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        l_ml.Visible = true;
                        l_ml.Text = lun + g_tipomod + " Error= " + errc.Message;
                        Thread.Sleep(1000);
                    }));
                }
                catch { }
                httpClient.Dispose();
                return false;
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                try
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        l_ml.Visible = true;
                        l_ml.Text = lun + g_tipomod + " Status= " + response.StatusCode.ToString() + " " + response.ReasonPhrase;
                        Thread.Sleep(1000);
                    }));
                }
                catch { }
            }
            else
            {
                try
                {
                    Invoke(new MethodInvoker(delegate
                    {
                        l_ml.Text = lun + g_tipomod + " OK! ";
                        Thread.Sleep(1000);
                    }));
                }
                catch { }
            }
            var res = response.Content.ReadAsStringAsync().Result;
            response.Dispose();
            httpClient.Dispose();
            return fl_ok;
        }
        async Task<bool> Pwd_Patch(string file, bool sr)
        {
            Uri uri = new Uri(file);
            var propFindParameters = new PropfindParameters
            {
                Headers = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("Depth", "1")
                },
                RequestType = PropfindRequestType.AllProperties,
                CustomProperties = new[]
                {
                    XName.Get("getlastmodified", "DAV:"),
                    XName.Get("fileid", "http://owncloud.org/ns"),
                    XName.Get("permissions", "http://owncloud.org/ns"),
                    XName.Get("size", "http://owncloud.org/ns"),
                    XName.Get("owner-display-name", "http://owncloud.org/ns"),
                    XName.Get("abkisopen", "DAV:")
                },
                Namespaces = new[]
                {
                    new NamespaceAttr("oc", "http://owncloud.org/ns"),
                    new NamespaceAttr("nc", "http://nextcloud.org/ns")
                }
            };
            var folders = await client.Propfind(uri, propFindParameters);
            var root = folders.Resources.First();
            if (sr)
            {
                var parameters = new ProppatchParameters
                {
                    PropertiesToSet = new Dictionary<XName, string>
                {
                    { XName.Get("{DAV:}abkisopen"), "[{\"Ottavio\":true}]" }
                },
                    Namespaces = new[]
                    {
                    new NamespaceAttr("nc", "http://nextcloud.org/ns")
                }
                };
                var result = await client.Proppatch(uri, parameters);
                Console.WriteLine(result.ToString());
                Console.WriteLine($"PropertyStatuses: [\r\n {string.Join("\r\n ", result.PropertyStatuses.Select(y => y.ToString()))}\r\n]");
                await TestPropfind(client, file);
                await Pwd_Patch(file, false);
            }
            return true;
        }
        public static async Task TestPropfind(WebDavClient webDavClient, string file)
        {
            if (webDavClient == null)
            {
                WebDavClientParams par = new WebDavClientParams
                {
                    BaseAddress = new Uri("https://dev1.example/remote.php/webdav"),
                    Credentials = new System.Net.NetworkCredential("<USERNAME>", "<PASSWORD>")
                };
                file = "https://dev1.example/remote.php/webdav/File%20di%20testo.txt";
                webDavClient = new WebDavClient(par);
            }
            var propFindParameters = new PropfindParameters
            {
                CustomProperties =
                    new[]
                    {
                        XName.Get("testprop"),
                    },
                Namespaces = new[]
                    {
                        new NamespaceAttr("http://example.com")
                    },
            };

            var response = await webDavClient.Propfind(file, propFindParameters);

            Console.WriteLine(response.ToString());
            foreach (var resource in response.Resources)
            {
                Console.WriteLine("====================================================");
                Console.WriteLine("URI: {0}", resource.Uri);
                Console.WriteLine("====================================================");
                foreach (var lockEntry in resource.ActiveLocks)
                {
                }

                Console.WriteLine("IsCollection: {0}", resource.IsCollection);
                Console.WriteLine("IsHidden: {0}", resource.IsHidden);
                Console.WriteLine("CreationDate: {0}", resource.CreationDate);
                Console.WriteLine("DisplayName: {0}", resource.DisplayName);
                Console.WriteLine("ContentLanguage: {0}", resource.ContentLanguage);
                Console.WriteLine("ContentLength: {0}", resource.ContentLength);
                Console.WriteLine("ContentType: {0}", resource.ContentType);
                Console.WriteLine("ETag: {0}", resource.ETag);
                Console.WriteLine("LastModifiedDate: {0}", resource.LastModifiedDate);
                Console.WriteLine("Properties: {0}", $"[\r\n {string.Join("\r\n ", resource.Properties.Select(x => $"{x.Name}: {x.Value}"))}\r\n]");
                Console.WriteLine("PropertyStatuses: {0}", $"[\r\n {string.Join("\r\n ", resource.PropertyStatuses.Select(x => $"{x.ToString()}"))}\r\n]");


                Console.WriteLine();
            }
        }
        /// <summary>
        /// Shows an error on l_ml through Invoke. Unlike VisMsg it does not catch Invoke failures,
        /// so they reach the caller.
        /// </summary>
        void VisLog(string errore)
        {
            Invoke(new MethodInvoker(delegate
            {
                l_ml.Visible = true;
                l_ml.Text = errore;
                Thread.Sleep(1000);
            }));
        }
        /// <summary>
        /// Streams the GET body of the remote file into the local application-data folder under the
        /// remote file name and sets aa_file. It returns false when the response is unsuccessful,
        /// the name is empty or executable, or any step throws; in the throwing case the exception
        /// message is shown instead of g_errore.
        /// </summary>
        async Task<bool> Pwd_Download(string file)
        {
            bool ok = true;
            FileStream binfile = null;
            WebDavStreamResponse response = null;
            string temp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            try
            {
                Uri uri = new Uri(file);
                if (fl_log) copz.WriteLog(0, "F_ModificaLoc.Pwd_Download", " Uri: " + uri.ToString());
                response = client.GetRawFile(uri).Result;
                if (!response.IsSuccessful)
                {
                    copz.WriteLog(0, "F_ModificaLoc.Pwd_Download", " Response not successful: " + response.Description);
                    VisLog(" Response not successful: " + response.Description);
                    g_errore = response.Description;
                    return false;
                }
                int m = file.LastIndexOf('/');
                // Example: ".../Docs/Rel%202.docx" gives "Rel%202.docx"; the name is not
                // URL-decoded, so the local copy keeps the %20.
                string fnames = Path.GetFileName(file.Substring(m + 1));
                if (string.IsNullOrEmpty(fnames) || IsEseguibile(fnames))
                {
                    copz.WriteLog(0, "F_ModificaLoc.Pwd_Download", " Tipo di file non consentito: " + fnames);
                    VisLog(" Tipo di file non consentito: " + fnames);
                    g_errore = "Tipo di file non consentito";
                    response.Dispose();
                    return false;
                }
                string fname = Path.Combine(temp, fnames);
                aa_file = fname;
                // A copy left from an earlier "/V" run is read-only, and File.Delete fails on
                // read-only files, so the attribute is reset first.
                if (File.Exists(aa_file))
                {
                    File.SetAttributes(aa_file, FileAttributes.Normal);
                    File.Delete(aa_file);
                }
                binfile = new FileStream(fname, FileMode.Create);
                // Copies in chunks of this buffer size until Read returns 0.
                byte[] bb = new byte[58192];
                do
                {
                    count = response.Stream.Read(bb, 0, bb.Length);
                    if (count != 0)
                    {
                        binfile.Write(bb, 0, count);
                    }
                }
                while (count > 0);
                binfile.Close();
                response.Dispose();
            }
            catch (Exception errc)
            {
                try
                {
                    if (response != null) response.Dispose();
                    if (binfile != null) binfile.Close();
                }
                catch { }
                copz.WriteLog(0, "F_ModificaLoc.Pwd_Download", " Exception: " + errc.Message);
                VisLog(" Exception: " + errc.Message);
                return false;
            }
            string ds = Path.GetDirectoryName(aa_file);
            string nf = Path.GetFileNameWithoutExtension(aa_file);
            h_file = ds + "\\" + nf + ".dorsato";
            StreamWriter fl = new StreamWriter(h_file);
            fl.WriteLine(file);
            fl.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + g_tipomod.Substring(1));
            fl.Close();
            int x = file.LastIndexOf('/');
            string fn = file.Substring(0, x) + "/." + nf + ".dorsato." + t_user.Text;
            bool ok2 = false;
            try
            {
                File.Delete(h_file);
            }
            catch { }
            if (!ok2) h_file = "";
            else h_file = fn;
            if (fl_log) copz.WriteLog(0, "F_ModificaLoc.Pwd_Download", " End. ok= " + ok.ToString());
            return ok;
        }
        /// <summary>
        /// Takes the extension after trimming trailing dots and spaces and compares it,
        /// case-insensitively, with the PATHEXT entries plus the fixed list. Example: "report.exe.
        /// " gives ".exe" and returns true; "a.docx" returns false, as does a name with no
        /// extension. A missing PATHEXT leaves only the fixed list.
        /// </summary>
        private static bool IsEseguibile(string nome)
        {
            string ext = Path.GetExtension(nome.TrimEnd('.', ' '));
            if (string.IsNullOrEmpty(ext)) return false;
            string pathext = Environment.GetEnvironmentVariable("PATHEXT");
            // PATHEXT lists only what the command line runs by name: the shell runs these types too, whatever PATHEXT says
            pathext += ";.COM;.EXE;.BAT;.CMD;.VBS;.VBE;.JS;.JSE;.WSF;.WSH;.MSC;.SCR;.PIF;.LNK;.HTA;.MSI;.MSP;.CPL;.JAR;.REG;.SCF;.URL;.WS;.PS1;.APPLICATION;.APPREF-MS;.GADGET;.DESKTOP";
            return pathext.Split(';').Any(p => string.Equals(p.Trim(), ext, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// PUTs the local copy to the remote URL. The X-OC-MTime header carries the local write
        /// time in Unix seconds. With nascosto true, the DisplayName header is "AAHidden" in place
        /// of the URL. Failures are shown in a message box and return false.
        /// </summary>
        private async Task<bool> Pwd_Upload(string locfile, string file, bool nascosto)
        {
            FileInfo fi = new FileInfo(locfile);
            DateTimeOffset dto = fi.LastWriteTime;
            long timestamp = dto.ToUnixTimeSeconds();
            string fname = file;
            if (nascosto) fname = "AAHidden";
            PutFileParameters pmet = new PutFileParameters
            {
                Headers = new List<KeyValuePair<string, string>> {
                    new KeyValuePair<string, string>("X-OC-MTime", timestamp.ToString()),
                    new KeyValuePair<string, string>("DisplayName", fname) }
            };
            Uri uri = new Uri(file);
            try
            {
                using (FileStream fs = File.OpenRead(locfile))
                {
                    var kk = client.PutFile(uri, fs, pmet).Result;
                    if (!kk.IsSuccessful)
                    {
                        MessageBox.Show("Impossibile trasferire file su Zalvilix: " + kk.StatusCode.ToString() + " " + kk.Description, "Errore");
                        return false;
                    }
                }
            }
            catch (Exception errc)
            {
                MessageBox.Show("Impossibile trasferire file su Zalvilix: " + errc.Message, "Errore");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Delete failures are shown in a message box; the result is true in every case.
        /// </summary>
        private async Task<bool> Pwd_Remove(string file)
        {
            Uri uri = new Uri(file);
            try
            {
                var kk = client.Delete(uri).Result;
            }
            catch (Exception errc)
            {
                MessageBox.Show("Impossibile eliminare file su Zalvilix: " + errc.Message, "Errore");
            }
            return true;
        }

        /// <summary>
        /// Uses the part of the URL before its last '/' as the client's base address and re-reads
        /// demo credentials for a demo host. It then runs the activation check through fatt.
        /// </summary>
        private async Task<bool> ApriWD(string file)
        {
            string lk = "";
            int x = file.LastIndexOf('/');
            lk = file.Substring(0, x);
            if (lk.ToLower().IndexOf("demo.example") >= 0) LeggiCred("demo");
            if (fl_log)
                copz.WriteLog(0, "F_ModificaLoc.ApriWD", "User: " + t_user.Text +
                    "\r\nServer: " + t_zalvilix.Text + "\r\nFile :" + file);
            WebDavClientParams options = new WebDavClientParams
            {
                BaseAddress = new Uri(lk),
                Credentials = new NetworkCredential(t_user.Text, t_psw.Text)
            };
            client = new WebDavClient(options);
            bool ok = fatt.CheckSOLMEREN(0, g_lastaccess, false, lk, t_user.Text, 0);
            // A "BLOCCA" command clears the last-access date, saves it, and shuts the application
            // down on the UI thread.
            if (fatt.g_comando == "BLOCCA")
            {
                Invoke(new MethodInvoker(delegate
                {
                    g_lastaccess = DateTime.MinValue;
                    SalvaCred(t_zalvilix.Text, t_user.Text, t_psw.Text);
                    MessageBox.Show("Impossibile verificare attivazione app", "Errore");
                    Close();
                    System.Windows.Forms.Application.Exit();
                }));
            }
            else
            {
                // Refreshes the stored date only when it is more than 8 days old. Example: 10 days
                // ago is above 8, so the date is reset to now and saved; 3 days ago leaves it as
                // it is. MinValue always counts as old.
                if ((DateTime.Now - g_lastaccess).TotalDays > 8)
                {
                    g_lastaccess = DateTime.Now;
                    SalvaCred(t_zalvilix.Text, t_user.Text, t_psw.Text);
                }
            }
            if (fl_log)
                copz.WriteLog(0, "F_ModificaLoc.ApriWD", "End. CheckSOLMEREN Ok= " + ok.ToString());
            return true;
        }
        /// <summary>
        /// Leaves client null, so the WebDAV calls are valid again only after the next ApriWD.
        /// </summary>
        private async Task<bool> ChiudiWD()
        {
            client.Dispose();
            client = null;
            return true;
        }
        /// <summary>
        /// Tests only whether the URL-protocol key exists under HKEY_CLASSES_ROOT, not what it
        /// contains.
        /// </summary>
        public bool ControllaRegistro()
        {
            if (Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("launchabkclient") == null)
                return false;
            else return true;
        }
        /// <summary>
        /// Registers a URL protocol under HKEY_CLASSES_ROOT. The "URL:" default value and the empty
        /// "URL Protocol" value mark the key as a URL scheme, and the command receives the launched
        /// URL as %1.
        /// </summary>
        public void RegistraApp()
        {
            try
            {
                var keyDel = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("launchabkclient");
                var key = Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("launchabkclient");
                key.SetValue("", "URL:abkclient");
                key.SetValue("URL Protocol", "");
                key = key.CreateSubKey(@"shell\open\command");
                key.SetValue("", @"C:\Program Files (x86)\DORSATO\DORSATOClient\DORSATOClient.exe %1");
            }
            catch (Exception e)
            {
                // For the HResult tested here, the user is told to run as administrator, and a
                // separate executable is started with /R under the "runas" verb, which requests
                // elevation. If that start throws, for example when the elevation prompt is
                // declined, the method returns without waiting.
                if (e.HResult == -2147024891)
                {
                    MessageBox.Show("Non registrato - eseguire come amministratore.");
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.FileName = "DORSATOWebDAV.exe";
                    p.StartInfo.Arguments = "/R";
                    p.StartInfo.Verb = "runas";
                    try
                    {
                        p.Start();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    p.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Reveals the credentials panel so the stored account can be changed.
        /// </summary>
        private void sb_api_Click(object sender, EventArgs e)
        {
            sb_api.Visible = false;
            gc_par.Visible = true;
        }

        /// <summary>
        /// Disabling the timer first makes this a single 500 ms startup tick. Init runs only when a
        /// file URL was supplied.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            timer1.Enabled = false;
            if (g_file != "")
                Task.Run(() =>
                {
                    Init();
                });
        }

        /// <summary>
        /// Hides the panel again; in credentials-only mode "P", cancelling closes the form.
        /// </summary>
        private void sb_cancel_Click(object sender, EventArgs e)
        {
            gc_par.Visible = false;
            sb_api.Visible = true;
            if (g_tipomod == "P") Close();
        }

        /// <summary>
        /// Hands the update to fatt, passing null event arguments, and hides the button.
        /// </summary>
        private void sb_update_Click(object sender, EventArgs e)
        {
            fatt.b_aggiorna_ItemClick(sender, null);
            sb_update.Visible = false;
        }
    }
}
