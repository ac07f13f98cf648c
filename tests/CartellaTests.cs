using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using EldaTo;
using GardeLin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Issue 6: each folder's sync (CCartella, through CServerCloud) against the WebDAV server.
    /// Every test has an options database of its own (a fresh XDG_DATA_HOME, where COpzioni makes
    /// DORSATO/GardeLin.db3), saves its servers and folders through COpzioni.SalvaOpzioni as the
    /// options window does, and starts the folders as F_Sync.AvviaSincronizzazioni does: a COpzioni
    /// that has read its options and one CCartella per non-paused folder, each on its own task.
    /// The folder states that COpzioni.AggiornaStatoCartella sends to F_Sync's pipe are read from a
    /// pipe of this test. Server folders are subfolders of the WebDAV server's folder, checked on
    /// disk; local files get dates in the past, as the sync leaves alone files younger than 20
    /// seconds.
    /// </summary>
    public class CartellaTests : IDisposable
    {
        readonly string xdgPrima = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string dir = TestEnv.NewDir("cart");
        readonly List<COpzioni> avviate = new List<COpzioni>();
        readonly List<Task<CCartella>> cartelle = new List<Task<CCartella>>();
        readonly Dictionary<int, Task<CCartella>> perId = new Dictionary<int, Task<CCartella>>();
        readonly List<Process> processi = new List<Process>();
        readonly List<IDisposable> altro = new List<IDisposable>();
        readonly Stati stati = new Stati();
        // Dates in whole seconds, as the server gives them.
        static readonly DateTime T0 = Secondi(DateTime.Now.AddMinutes(-30));
        COpzioni arr;
        COpzioni copz;

        public CartellaTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
        }

        public void Dispose()
        {
            // As F_Sync on exit: g_reset ends every folder's loop.
            foreach (var c in avviate) c.g_reset = true;
            try { Task.WaitAll(cartelle.ToArray(), 3000); } catch (AggregateException) { }
            foreach (var p in processi) { try { p.Kill(); p.WaitForExit(3000); } catch { } }
            foreach (var d in altro) { try { d.Dispose(); } catch { } }
            stati.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdgPrima);
        }

        // ------------------------------------------------------------------ arranging

        static DateTime Secondi(DateTime d) => new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, DateTimeKind.Local);

        static void Scrivi(string path, string text, DateTime data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetLastWriteTime(path, data);
        }

        /// <summary>Gives every folder below root (and root) a date in the past.</summary>
        static void Invecchia(string root)
        {
            foreach (var d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).OrderByDescending(x => x.Length))
                Directory.SetLastWriteTime(d, T0);
            Directory.SetLastWriteTime(root, T0);
        }

        /// <summary>
        /// A new folder on the WebDAV server; returns it on disk, and its cloud path. It is made
        /// over WebDAV, so that the server knows it at once; what goes in it is arranged on disk
        /// before the server lists it, and changed over WebDAV afterwards.
        /// </summary>
        static string Remota(string nome, out string cloud)
        {
            cloud = nome + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Dav("MKCOL", cloud);
            string d = Path.Combine(TestEnv.DavDir, cloud);
            Assert.True(Directory.Exists(d), d);
            cloud = "/" + cloud;
            return d;
        }

        /// <summary>A WebDAV request to the server, on a path below its root.</summary>
        static void Dav(string method, string path, string testo = null)
        {
            using (var c = new HttpClient())
            {
                c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(TestEnv.DavUser + ":" + TestEnv.DavPass)));
                var req = new HttpRequestMessage(new HttpMethod(method),
                    TestEnv.DavUrl + string.Join("/", path.Trim('/').Split('/').Select(Uri.EscapeDataString)));
                if (testo != null) req.Content = new StringContent(testo);
                var r = c.SendAsync(req).Result;
                Assert.True(r.IsSuccessStatusCode, method + " " + path + ": " + (int)r.StatusCode);
            }
        }

        string Locale(string nome)
        {
            string d = Path.Combine(dir, nome);
            Directory.CreateDirectory(d);
            return d;
        }

        COpzioni Arr()
        {
            if (arr == null)
            {
                arr = new COpzioni();
                arr.LeggiOpzioni();
            }
            return arr;
        }

        /// <summary>A server row saved as the options window saves it; returns its AKS_ID.</summary>
        int Server(string url, string user, string psw, string dati = "")
        {
            var a = Arr();
            DataRow r = a.t_serv.NewRow();
            r["AKS_PROTOCOL"] = "WEBDAV";
            r["AKS_SERVER"] = url;
            r["AKS_PORTA"] = new Uri(url).Port;
            r["AKS_UTENTE"] = user;
            r["AKS_PASSWORD"] = psw;
            r["AKS_DATI"] = dati;
            r["AKS_TIMEOUT"] = 10;
            r["AKS_ELIMINATO"] = "N";
            a.t_serv.Rows.Add(r);
            a.SalvaOpzioni();
            a.LeggiOpzioni();
            return Convert.ToInt32(a.LeggiTabella("SELECT MAX(AKS_ID) FROM AKS_SERVER").Rows[0][0]);
        }

        int ServerDav(string dati = "") => Server(TestEnv.DavUrl.TrimEnd('/'), TestEnv.DavUser, TestEnv.DavPass, dati);

        /// <summary>A folder pair saved as the options window saves it; returns its AK_ID.</summary>
        int Cartella(string cloud, string loc, string tipo, int idServer)
        {
            var a = Arr();
            DataRow r = a.t_cartelle.NewRow();
            r["AKC_CCLOUD"] = cloud;
            r["AKC_CLOC"] = loc;
            r["AKC_TIPOSYNC"] = tipo;
            r["AKC_S_ID"] = idServer;
            r["AKC_PAUSA"] = false;
            a.t_cartelle.Rows.Add(r);
            a.SalvaOpzioni();
            a.LeggiOpzioni();
            return Convert.ToInt32(a.LeggiTabella("SELECT MAX(AK_ID) FROM AKC_CARTELLE").Rows[0][0]);
        }

        /// <summary>
        /// As F_Sync.AvviaSincronizzazioni: a COpzioni that reads the options, and one CCartella
        /// per non-paused folder (or per folder named), each on a task of its own, pausa ms apart.
        /// The constructor runs the folder's loop and returns when it ends.
        /// </summary>
        COpzioni Avvia(int pausa = 500, params int[] solo)
        {
            copz = new COpzioni();
            copz.LeggiOpzioni();
            stati.Collega(copz);
            avviate.Add(copz);
            for (int i = 0; i < copz.t_cartelle.Rows.Count; i++)
            {
                bool inPausa = true;
                try { inPausa = Convert.ToBoolean(copz.t_cartelle.Rows[i]["AKC_PAUSA"]); } catch { }
                DataRow row = copz.t_cartelle.Rows[i];
                int id = Convert.ToInt32(row["AK_ID"]);
                if (inPausa || (solo.Length > 0 && !solo.Contains(id))) continue;
                var c = copz;
                var t = Task.Run(() => new CCartella(row, c));
                cartelle.Add(t);
                perId[id] = t;
                Thread.Sleep(pausa);
            }
            return copz;
        }

        /// <summary>Starts a WebDAV server of this test (rclone) over a folder; returns its URL.</summary>
        string AvviaRclone(string folder, int port, params string[] extra)
        {
            var psi = new ProcessStartInfo("rclone", "serve webdav \"" + folder + "\" --addr 127.0.0.1:" + port +
                " --user " + TestEnv.DavUser + " --pass " + TestEnv.DavPass + " --dir-cache-time 0s --poll-interval 0 " + string.Join(" ", extra))
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            var p = Process.Start(psi);
            p.BeginErrorReadLine();
            p.BeginOutputReadLine();
            processi.Add(p);
            Assert.True(Attendi(() => PortaAperta(port), 10000), "rclone did not start on " + port);
            return "http://127.0.0.1:" + port;
        }

        static int PortaLibera()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        static bool PortaAperta(int port)
        {
            try { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }
            catch { return false; }
        }

        // ------------------------------------------------------------------ checking

        static bool Attendi(Func<bool> cond, int ms = 30000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                try { if (cond()) return true; } catch (IOException) { }
                Thread.Sleep(100);
            }
            return cond();
        }

        static string Testo(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        /// <summary>Waits until the files hold these texts (null: the file is gone).</summary>
        static void AttendiFile(string root, int ms, params string[] nomeTesto)
        {
            Func<string> diff = () =>
            {
                var d = new StringBuilder();
                for (int i = 0; i < nomeTesto.Length; i += 2)
                {
                    string t = Testo(Path.Combine(root, nomeTesto[i]));
                    if (t != nomeTesto[i + 1]) d.Append(nomeTesto[i] + "=[" + t + "] ");
                }
                return d.ToString();
            };
            Attendi(() => diff() == "", ms);
            Assert.True(diff() == "", "in " + root + " still different: " + diff());
        }

        /// <summary>Waits for a pass with nothing to transfer (a state line "2 ...", as g_volta reaches 2).</summary>
        void AttendiQuiete(int id, int ms = 30000)
        {
            int da = stati.Conta;
            Assert.True(Attendi(() => stati.Di(id, da).Any(c => c[4].StartsWith("2 ")), ms), "no quiet pass of folder " + id + ": " + stati.Testo(id));
        }

        /// <summary>Events of the options database (AKL_LOG) of a folder: "TIPO|descr|esito|nome2".</summary>
        List<string> Eventi(int id)
        {
            var t = copz.LeggiTabella("SELECT AKL_TIPO, AKL_DESCR, AKL_ESITO, AKL_NOME2 FROM AKL_LOG WHERE AKL_C_ID=" + id + " ORDER BY AKL_ID");
            return t.Rows.Cast<DataRow>().Select(r => r[0] + "|" + r[1] + "|" + r[2] + "|" + r[3]).ToList();
        }

        /// <summary>
        /// Renames a local file as the folder's watcher sees it. Mono's FileSystemWatcher on Linux
        /// reports a rename as a deletion and a creation, never as Renamed: the file is renamed
        /// with the folder's watcher (found among Mono's running watchers) muted, and the watcher
        /// is handed the Renamed event that Windows' watcher raises.
        /// </summary>
        static void Rinomina(string cartella, string vecchio, string nuovo)
        {
            FileSystemWatcher w = null;
            Assert.True(Attendi(() => (w = Osservatore(cartella)) != null, 30000), "the folder has no watcher: " + cartella);
            w.EnableRaisingEvents = false;
            File.Move(Path.Combine(cartella, vecchio), Path.Combine(cartella, nuovo));
            typeof(FileSystemWatcher).GetMethod("OnRenamed", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(w, new object[] { new RenamedEventArgs(WatcherChangeTypes.Renamed, cartella, nuovo, vecchio) });
            w.EnableRaisingEvents = true;
        }

        /// <summary>The running FileSystemWatcher (Mono's, on Linux) of a folder, or null.</summary>
        static FileSystemWatcher Osservatore(string cartella)
        {
            var proxy = typeof(FileSystemWatcher).Assembly.GetType("System.IO.CoreFXFileSystemWatcherProxy");
            Assert.NotNull(proxy);
            var interni = (System.Collections.IDictionary)proxy.GetField("internal_map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var esterni = proxy.GetField("external_map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (interni == null || esterni == null) return null;
            var cerca = esterni.GetType().GetMethod("TryGetValue");
            object[] chiavi;
            lock (interni) chiavi = interni.Keys.Cast<object>().ToArray();
            foreach (var k in chiavi)
            {
                var a = new object[] { k, null };
                if ((bool)cerca.Invoke(esterni, a) && a[1] is FileSystemWatcher w && w.Path == cartella && w.EnableRaisingEvents)
                    return w;
            }
            return null;
        }

        void NessunErrore()
        {
            foreach (var t in cartelle.Where(x => x.IsFaulted))
                Assert.Fail("a folder's sync failed: " + t.Exception);
        }

        // ------------------------------------------------------------------ the jobs

        [Fact]
        public void Job1_Upload_NewFilesAndNestedFolders_ChangedFileSentAgain_LocalDeletionDeletedOnServer()
        {
            string rem = Remota("up", out string cloud);
            string loc = Locale("up");
            Scrivi(Path.Combine(loc, "a.txt"), "alpha", T0);
            Scrivi(Path.Combine(loc, "b.txt"), "beta", T0);
            Scrivi(Path.Combine(loc, "x #1.txt"), "hash", T0);
            Scrivi(Path.Combine(loc, "con spazi", "c.txt"), "gamma", T0);
            Scrivi(Path.Combine(loc, "con spazi", "deep", "d.txt"), "delta", T0);
            Directory.CreateDirectory(Path.Combine(loc, "vuota"));
            // Already on both sides with the same date: in step.
            Scrivi(Path.Combine(loc, "keep.txt"), "keep v1", T0);
            Scrivi(Path.Combine(rem, "keep.txt"), "keep v1", T0);
            Invecchia(loc);
            int id = Cartella(cloud, loc, "U", ServerDav());

            Avvia();
            AttendiFile(rem, 30000, "a.txt", "alpha", "b.txt", "beta", "x #1.txt", "hash",
                "con spazi/c.txt", "gamma", "con spazi/deep/d.txt", "delta", "keep.txt", "keep v1");
            Assert.True(Attendi(() => Directory.Exists(Path.Combine(rem, "vuota")), 10000), "empty folder not made on the server");
            AttendiQuiete(id);

            // A changed file is sent again, a deleted one is deleted on the server.
            Scrivi(Path.Combine(loc, "keep.txt"), "keep v2, changed", T0.AddMinutes(10));
            File.Delete(Path.Combine(loc, "b.txt"));
            AttendiFile(rem, 30000, "keep.txt", "keep v2, changed", "b.txt", null, "a.txt", "alpha");
            AttendiQuiete(id);
            Assert.True(File.Exists(Path.Combine(rem, "con spazi", "deep", "d.txt")));
            // Upload only: nothing came down, nothing else went away.
            Assert.Equal(new[] { "a.txt", "keep.txt", "x #1.txt" }, Directory.GetFiles(loc).Select(Path.GetFileName).OrderBy(x => x));
            var ev = Eventi(id);
            Assert.Contains(ev, e => e.StartsWith("UPLOAD|x #1.txt|"));
            Assert.Contains(ev, e => e.StartsWith("DEL|") && e.Contains("b.txt"));
            Assert.DoesNotContain(ev, e => e.StartsWith("DOWNLOAD|"));
            NessunErrore();
        }

        [Fact]
        public void Job2_Download_NewFilesAndFoldersWithServerDates_ServerDeletionRemovedLocally_MissingServerIsState8()
        {
            string rem = Remota("down", out string cloud);
            string loc = Locale("down");
            Scrivi(Path.Combine(rem, "r1.txt"), "uno", T0);
            Scrivi(Path.Combine(rem, "r 2.txt"), "due", T0.AddMinutes(1));
            Scrivi(Path.Combine(rem, "r#3.txt"), "tre", T0.AddMinutes(2));
            Scrivi(Path.Combine(rem, "sub", "r4.txt"), "quattro", T0.AddMinutes(3));
            Scrivi(Path.Combine(rem, "sub", "deep", "r5.txt"), "cinque", T0.AddMinutes(4));
            Directory.CreateDirectory(Path.Combine(rem, "vuota"));
            Invecchia(rem);
            int id = Cartella(cloud, loc, "D", ServerDav());
            // The harmless mistake: a folder whose server does not exist.
            int idx = Cartella("/nessuno", Locale("orfana"), "UD", 999);

            Avvia();
            AttendiFile(loc, 30000, "r1.txt", "uno", "r 2.txt", "due", "r#3.txt", "tre",
                "sub/r4.txt", "quattro", "sub/deep/r5.txt", "cinque");
            Assert.True(Attendi(() => Directory.Exists(Path.Combine(loc, "vuota")), 10000), "empty folder not made locally");
            // The local files carry the server's dates.
            foreach (var f in new[] { "r1.txt", "r 2.txt", "r#3.txt", "sub/r4.txt", "sub/deep/r5.txt" })
                Assert.Equal(File.GetLastWriteTime(Path.Combine(rem, f)), File.GetLastWriteTime(Path.Combine(loc, f)));
            AttendiQuiete(id);

            // On the server: one file deleted, one new, one changed.
            Dav("DELETE", cloud + "/sub/r4.txt");
            Dav("PUT", cloud + "/sub/r6.txt", "sei");
            Dav("PUT", cloud + "/r1.txt", "uno, cambiato");
            AttendiFile(loc, 30000, "sub/r4.txt", null, "sub/r6.txt", "sei", "r1.txt", "uno, cambiato", "sub/deep/r5.txt", "cinque");
            Assert.Equal(Secondi(File.GetLastWriteTime(Path.Combine(rem, "r1.txt"))), File.GetLastWriteTime(Path.Combine(loc, "r1.txt")));
            // Download only: nothing went up.
            Assert.Equal(new[] { "r 2.txt", "r#3.txt", "r1.txt" }, Directory.GetFiles(rem).Select(Path.GetFileName).OrderBy(x => x));
            var ev = Eventi(id);
            Assert.Contains(ev, e => e.StartsWith("DOWNLOAD|r#3.txt|"));
            Assert.Contains(ev, e => e.StartsWith("DEL|") && e.Contains("r4.txt"));
            Assert.DoesNotContain(ev, e => e.StartsWith("UPLOAD|"));

            // The folder without a server stopped at once with state 8 and its reason.
            Assert.Contains(stati.Di(idx, 0), c => c[1] == "8" && c[2] == "1" && c[3] == "Non esiste il server 999");
            Assert.True(perId[idx].IsCompleted);
            Assert.Equal(8, perId[idx].Result.stato);
            Assert.Equal("Non esiste il server 999", perId[idx].Result.Errore);
            Assert.False(perId[id].IsCompleted);
            NessunErrore();
        }

        [Fact]
        public void Job3_BothWays_ChangesOnBothSidesMeet_WatcherRenameBecomesServerRename()
        {
            string rem = Remota("ud", out string cloud);
            string loc = Locale("ud");
            Scrivi(Path.Combine(loc, "l1.txt"), "locale", T0);
            Scrivi(Path.Combine(loc, "lsub", "l2.txt"), "locale 2", T0);
            Scrivi(Path.Combine(rem, "r1.txt"), "remoto", T0);
            Scrivi(Path.Combine(rem, "rsub", "r2.txt"), "remoto 2", T0);
            foreach (var root in new[] { loc, rem })
            {
                Scrivi(Path.Combine(root, "doc.txt"), "doc v1", T0);
                Scrivi(Path.Combine(root, "sdoc.txt"), "sdoc v1", T0);
                Scrivi(Path.Combine(root, "ren.txt"), "da rinominare", T0);
                Invecchia(root);
            }
            int id = Cartella(cloud, loc, "UD", ServerDav());

            Avvia();
            AttendiFile(rem, 30000, "l1.txt", "locale", "lsub/l2.txt", "locale 2");
            AttendiFile(loc, 30000, "r1.txt", "remoto", "rsub/r2.txt", "remoto 2");
            // Two quiet passes: the watcher is on.
            AttendiQuiete(id);

            // Changes on both sides, and a rename seen by the watcher.
            Scrivi(Path.Combine(loc, "doc.txt"), "doc v2 dal pc", T0.AddMinutes(10));
            Dav("PUT", cloud + "/sdoc.txt", "sdoc v2 dal server");
            Rinomina(loc, "ren.txt", "ren2.txt");
            AttendiFile(rem, 30000, "doc.txt", "doc v2 dal pc", "ren2.txt", "da rinominare", "ren.txt", null);
            AttendiFile(loc, 30000, "sdoc.txt", "sdoc v2 dal server", "ren2.txt", "da rinominare", "ren.txt", null);
            AttendiQuiete(id);
            AttendiFile(rem, 1000, "sdoc.txt", "sdoc v2 dal server", "r1.txt", "remoto", "l1.txt", "locale");
            AttendiFile(loc, 1000, "doc.txt", "doc v2 dal pc", "l1.txt", "locale", "lsub/l2.txt", "locale 2");
            Assert.True(Eventi(id).Any(e => e.StartsWith("RENAME|ren.txt|") && e.EndsWith("|ren2.txt")), string.Join("\n", Eventi(id)));
            NessunErrore();
        }

        [Fact]
        public void Job4_FSync_FolderGridShowsStates_EventsGridShowsUploadDownloadDelRename()
        {
            // A folder both ways with work on both sides, and one with a wrong password.
            string rem = Remota("stato", out string cloud);
            string loc = Locale("stato");
            Scrivi(Path.Combine(loc, "su.txt"), "verso il server", T0);
            Scrivi(Path.Combine(rem, "giu.txt"), "verso il pc", T0);
            foreach (var root in new[] { loc, rem })
            {
                Scrivi(Path.Combine(root, "via.txt"), "da cancellare", T0);
                Scrivi(Path.Combine(root, "nome.txt"), "da rinominare", T0);
                Invecchia(root);
            }
            int id = Cartella(cloud, loc, "UD", ServerDav());
            string loc2 = Locale("stato2");
            Scrivi(Path.Combine(loc2, "x.txt"), "x", T0);
            Invecchia(loc2);
            Remota("stato2", out string cloud2);
            int id2 = Cartella(cloud2, loc2, "U", Server(TestEnv.DavUrl.TrimEnd('/'), TestEnv.DavUser, "sbagliata"));

            var visti = new Dictionary<int, List<string>> { { id, new List<string>() }, { id2, new List<string>() } };
            var tipi = new List<string>();
            string errore2 = null;
            TestEnv.Sta(() =>
            {
                // The exit question is answered Yes, as the user does.
                var si = new System.Windows.Forms.Timer { Interval = 200 };
                si.Tick += (o, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        if (f.GetType().Name == "MessageBoxForm")
                            f.DialogResult = DialogResult.Yes;
                };
                si.Start();
                var fs = new F_Sync();
                fs.Show();
                try
                {
                    var cf = (COpzioni)typeof(F_Sync).GetField("copz", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fs);
                    // The states as the folders grid gets them (its rows are t_cartelledv's).
                    cf.t_cartelledv.ColumnChanged += (o, e) =>
                    {
                        int r = Convert.ToInt32(e.Row["AK_ID"]);
                        if (e.Column.ColumnName == "Status" && visti.ContainsKey(r) && !visti[r].Contains(e.ProposedValue.ToString()))
                            visti[r].Add(e.ProposedValue.ToString());
                    };
                    // Back from the tray, so that timer1 refreshes the events grid.
                    typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(
                        typeof(F_Sync).GetField("aknot", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fs),
                        new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });

                    Assert.True(TestEnv.WaitFor(() => Testo(Path.Combine(rem, "su.txt")) == "verso il server" && Testo(Path.Combine(loc, "giu.txt")) == "verso il pc", 30000), "no upload or download");
                    // Once the watcher is on, a deletion and a rename.
                    Assert.True(TestEnv.WaitFor(() => Osservatore(loc) != null, 30000), "no watcher");
                    File.Delete(Path.Combine(loc, "via.txt"));
                    Rinomina(loc, "nome.txt", "nome2.txt");
                    Assert.True(TestEnv.WaitFor(() => !File.Exists(Path.Combine(rem, "via.txt")) && !File.Exists(Path.Combine(rem, "nome.txt"))
                        && Testo(Path.Combine(rem, "nome2.txt")) == "da rinominare", 30000), "no deletion or rename on the server");

                    var gv = (DevExpress.XtraGrid.Views.Grid.GridView)typeof(F_Sync).GetField("gv_eventi", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fs);
                    Func<List<string>> righe = () => Enumerable.Range(0, gv.RowCount).Select(i => Convert.ToString(gv.GetRowCellValue(i, "AKL_TIPO"))).ToList();
                    TestEnv.WaitFor(() => new[] { "UPLOAD", "DOWNLOAD", "DEL", "RENAME" }.All(righe().Contains), 10000);
                    tipi.AddRange(righe());
                    TestEnv.WaitFor(() => visti[id2].Contains("Idle"), 10000);
                    var gc = (DevExpress.XtraGrid.Views.Grid.GridView)typeof(F_Sync).GetField("gv_cartelle", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fs);
                    for (int i = 0; i < gc.RowCount; i++)
                        if (Convert.ToInt32(gc.GetRowCellValue(i, "AK_ID")) == id2)
                            errore2 = Convert.ToString(gc.GetRowCellValue(i, "Error"));
                }
                finally
                {
                    // Exit: every folder's loop ends.
                    fs.Close();
                    si.Stop();
                }
            });
            Assert.True(new[] { "Connected", "Analyzing", "Sync" }.All(visti[id].Contains), "states shown: " + string.Join(", ", visti[id]));
            Assert.Contains("Idle", visti[id2]);
            Assert.Equal("401", errore2);
            foreach (var t in new[] { "UPLOAD", "DOWNLOAD", "DEL", "RENAME" })
                Assert.Contains(t, tipi);
        }

        [Fact]
        public void Job5_Errors_WrongPasswordAndServerDown_ReportedAndRetried_FileRefusedCountedInFE_Errori()
        {
            // A wrong password on the test server; a server that is down (started later); a
            // server that refuses every write.
            string rem1 = Remota("pwd", out string cloud1);
            string loc1 = Locale("pwd");
            Scrivi(Path.Combine(loc1, "p.txt"), "password", T0);
            Invecchia(loc1);
            int id1 = Cartella(cloud1, loc1, "U", Server(TestEnv.DavUrl.TrimEnd('/'), TestEnv.DavUser, "sbagliata"));

            string rem2 = Remota("giu", out string cloud2);
            string loc2 = Locale("giu");
            Scrivi(Path.Combine(loc2, "g.txt"), "giu e su", T0);
            Invecchia(loc2);
            int porta = PortaLibera();
            int id2 = Cartella(cloud2, loc2, "U", Server("http://127.0.0.1:" + porta, TestEnv.DavUser, TestEnv.DavPass));

            string rem3 = Remota("ro", out string cloud3);
            string loc3 = Locale("ro");
            Scrivi(Path.Combine(loc3, "rifiutato.txt"), "non passa", T0);
            Invecchia(loc3);
            string ro = AvviaRclone(TestEnv.DavDir, PortaLibera(), "--read-only");
            int id3 = Cartella(cloud3, loc3, "U", Server(ro, TestEnv.DavUser, TestEnv.DavPass));

            // The file the server refuses: tried, counted, then listed among the errors.
            var c3 = Avvia(500, id3);
            Assert.True(Attendi(() => c3.ElencoFilesNonTrasferiti().Rows.Count > 0, 30000), stati.Testo(id3));
            var err = c3.ElencoFilesNonTrasferiti();
            Assert.Equal(1, err.Rows.Count);
            Assert.Equal(loc3, err.Rows[0]["Cartella"].ToString());
            Assert.Equal("rifiutato.txt", err.Rows[0]["File"].ToString());
            // The server's refusal of the upload is the reason listed.
            Assert.StartsWith("PUT ", err.Rows[0]["Errore"].ToString());
            Assert.Contains("rifiutato.txt: 4", err.Rows[0]["Errore"].ToString());
            Assert.Equal(3, Convert.ToInt32(c3.LeggiTabella("SELECT AKF_NUMTENTATIVI FROM AKF_FILES WHERE AKF_C_ID=" + id3 + " AND AKF_FILE='rifiutato.txt'").Rows[0][0]));
            Assert.False(File.Exists(Path.Combine(rem3, "rifiutato.txt")));
            // FE_Errori, as b_errori opens it, lists it.
            DataTable vista = null;
            TestEnv.Sta(() =>
            {
                using (var f = new FE_Errori { copz = c3 })
                {
                    f.Show();
                    TestEnv.WaitFor(() => false, 300);
                    var grid = (DevExpress.XtraGrid.GridControl)f.GetType().GetField("gc_errori", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    vista = grid.DataSource as DataTable;
                    f.Close();
                }
            });
            Assert.NotNull(vista);
            Assert.Contains(vista.Rows.Cast<DataRow>(), r => r["File"].ToString() == "rifiutato.txt");
            c3.g_reset = true;

            // Both report the error and wait (Idle, state 6). They are started 3 s apart, so that
            // their retries a minute later do not meet.
            Avvia(3000, id2, id1);
            Assert.True(Attendi(() => stati.Di(id1, 0).Any(c => c[1] == "6" && c[2] == "401"), 20000), stati.Testo(id1));
            Assert.True(Attendi(() => stati.Di(id2, 0).Any(c => c[1] == "6" && c[2] == "1"), 20000), stati.Testo(id2));
            Assert.Contains(stati.Di(id1, 0), c => c[3].Contains("401"));
            Assert.Contains(stati.Di(id2, 0), c => c[3].Contains("127.0.0.1:" + porta));

            // The server comes up: after its wait the folder tries again and syncs; the wrong
            // password is tried again and refused again.
            AvviaRclone(TestEnv.DavDir, porta);
            int n1 = stati.Di(id1, 0).Count(c => c[1] == "6");
            AttendiFile(rem2, 80000, "g.txt", "giu e su");
            Assert.True(Attendi(() => stati.Di(id1, 0).Count(c => c[1] == "6") > n1, 10000), stati.Testo(id1));
            Assert.False(File.Exists(Path.Combine(rem1, "p.txt")));
            NessunErrore();
        }

        [Fact]
        public void Job6_ApiListing_CloudSideReadFromJson_NoApiFallsBackToWebDav()
        {
            // Files on the server; the listing names only some of them, with dates of its own.
            string rem = Remota("api", out string cloud);
            string loc = Locale("api");
            Scrivi(Path.Combine(rem, "a.txt"), "api a", T0);
            Scrivi(Path.Combine(rem, "sub", "b.txt"), "api b", T0);
            Scrivi(Path.Combine(rem, "fuori.txt"), "not in the listing", T0);
            Invecchia(rem);
            DateTime da = T0.AddMinutes(5), db = T0.AddMinutes(6);
            long ua = new DateTimeOffset(da).ToUnixTimeSeconds(), ub = new DateTimeOffset(db).ToUnixTimeSeconds();
            string nome = cloud.Substring(1);
            string json = "[{\"path\":\"files/" + nome + "/sub\",\"type\":2,\"mtime\":" + ub + ",\"size\":0}," +
                          "{\"path\":\"files/" + nome + "/a.txt\",\"type\":1,\"mtime\":" + ua + ",\"size\":5}," +
                          "{\"path\":\"files/" + nome + "/sub/b.txt\",\"type\":1,\"mtime\":" + ub + ",\"size\":5}]";
            var richieste = new List<string>();
            int porta = PortaLibera();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            http.Start();
            altro.Add(http);
            Task.Run(() =>
            {
                while (http.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = http.GetContext(); } catch { return; }
                    lock (richieste) richieste.Add(ctx.Request.RawUrl + " " + ctx.Request.Headers["Authorization"]);
                    byte[] b = Encoding.UTF8.GetBytes(json);
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });
            int id = Cartella(cloud, loc, "D", ServerDav("http://127.0.0.1:" + porta + "/api/list"));

            // A listing that does not answer: error 24, and the cloud side is read through WebDAV.
            string rem2 = Remota("noapi", out string cloud2);
            string loc2 = Locale("noapi");
            Scrivi(Path.Combine(rem2, "w.txt"), "via webdav", T0);
            Invecchia(rem2);
            int id2 = Cartella(cloud2, loc2, "D", ServerDav("http://127.0.0.1:" + PortaLibera() + "/api/list"));

            Avvia();
            AttendiFile(loc, 30000, "a.txt", "api a", "sub/b.txt", "api b");
            AttendiFile(loc2, 30000, "w.txt", "via webdav");
            AttendiQuiete(id);
            // The dates are the listing's, and what it does not name stays on the server only.
            Assert.Equal(da, File.GetLastWriteTime(Path.Combine(loc, "a.txt")));
            Assert.Equal(db, File.GetLastWriteTime(Path.Combine(loc, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(loc, "fuori.txt")));
            string auth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(TestEnv.DavUser + ":" + TestEnv.DavPass));
            lock (richieste)
                Assert.Contains(richieste, r => r.StartsWith("/api/list?path=" + Uri.EscapeDataString(cloud)) && r.EndsWith(auth));
            Assert.Contains(stati.Di(id2, 0), c => c[2] == "24" && c[3] == "no API");
            Assert.DoesNotContain(stati.Di(id, 0), c => c[2] == "24");
            NessunErrore();
        }

        // ------------------------------------------------------------------ F_Sync's pipe

        /// <summary>
        /// Stands for F_Sync's pipe server: the lines "id;state;error;message;prefix" that
        /// COpzioni.AggiornaStatoCartella writes, read from a pipe of this test (its own name, so
        /// that no F_Sync of another test gets them).
        /// </summary>
        class Stati : IDisposable
        {
            readonly string nome = "ABKNP-" + Guid.NewGuid().ToString("N");
            readonly List<string> righe = new List<string>();
            readonly List<IDisposable> pipe = new List<IDisposable>();

            public void Collega(COpzioni c)
            {
                var srv = new NamedPipeServerStream(nome, PipeDirection.In, 10);
                var cl = new NamedPipeClientStream(".", nome, PipeDirection.Out);
                pipe.Add(srv);
                pipe.Add(cl);
                Task.Run(() =>
                {
                    try
                    {
                        srv.WaitForConnection();
                        var r = new StreamReader(srv);
                        string l;
                        while ((l = r.ReadLine()) != null)
                            lock (righe) righe.Add(l);
                    }
                    catch { }
                });
                cl.Connect(5000);
                typeof(COpzioni).GetField("np_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(c, cl);
            }

            public int Conta { get { lock (righe) return righe.Count; } }

            /// <summary>The lines of a folder from index da on: id, state, error, message, prefix.</summary>
            public List<string[]> Di(int id, int da)
            {
                lock (righe)
                    return righe.Skip(da).Select(Campi).Where(c => c != null && c[0] == id.ToString()).ToList();
            }

            static string[] Campi(string l)
            {
                var p = l.Split(';');
                if (p.Length < 5) return null;
                return new[] { p[0], p[1], p[2], string.Join(";", p.Skip(3).Take(p.Length - 4)), p[p.Length - 1] };
            }

            public string Testo(int id) => string.Join(" | ", Di(id, 0).Select(c => string.Join(";", c)).Reverse().Take(15));

            public void Dispose()
            {
                foreach (var p in pipe) { try { p.Dispose(); } catch { } }
            }
        }
    }
}
