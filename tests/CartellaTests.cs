using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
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
    /// Each folder's sync (CCartella, through CServerCloud) against the WebDAV server.
    /// Each test has an options database of its own (a fresh XDG_DATA_HOME), saves servers and
    /// folders through COpzioni.SalvaOpzioni as the options window does, and starts the folders as
    /// F_Sync.AvviaSincronizzazioni does. The states that COpzioni.AggiornaStatoCartella sends to
    /// F_Sync's pipe are read from a pipe of the test. Local files get dates in the past, as the
    /// sync leaves alone files younger than 20 seconds.
    /// </summary>
    public class CartellaTests : IDisposable
    {
        const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly string xdgPrima = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string dir = TestEnv.NewDir("cart");
        readonly List<COpzioni> avviate = new List<COpzioni>();
        readonly Dictionary<int, Task<CCartella>> cartelle = new Dictionary<int, Task<CCartella>>();
        readonly List<IDisposable> altro = new List<IDisposable>();
        readonly List<Process> rclone = new List<Process>();
        readonly Stati stati = new Stati();
        // Dates in whole seconds, as the server gives them.
        static readonly DateTime T0 = Secondi(DateTime.Now.AddMinutes(-30));
        COpzioni arr, copz;

        public CartellaTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            altro.Add(stati);
        }

        public void Dispose()
        {
            // As F_Sync on exit: g_reset ends every folder's loop.
            foreach (var c in avviate) c.g_reset = true;
            try { Task.WaitAll(cartelle.Values.ToArray(), 3000); } catch (AggregateException) { }
            foreach (var p in rclone) { p.Kill(); p.WaitForExit(3000); }
            foreach (var d in altro) { try { d.Dispose(); } catch { } }
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdgPrima);
        }

        static DateTime Secondi(DateTime d) => new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, DateTimeKind.Local);

        static T Campo<T>(object o, string nome) => (T)o.GetType().GetField(nome, Priv).GetValue(o);

        /// <summary>Writes files (name, text, ...) dated T0 below root, then dates its folders T0.</summary>
        static void Prepara(string root, params string[] nomeTesto)
        {
            for (int i = 0; i < nomeTesto.Length; i += 2)
            {
                string f = Path.Combine(root, nomeTesto[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(f));
                if (nomeTesto[i + 1] == null) { Directory.CreateDirectory(f); continue; }
                File.WriteAllText(f, nomeTesto[i + 1]);
                File.SetLastWriteTime(f, T0);
            }
            foreach (var d in Directory.GetDirectories(root, "*", SearchOption.AllDirectories).Concat(new[] { root }).OrderByDescending(x => x.Length))
                Directory.SetLastWriteTime(d, T0);
        }

        /// <summary>
        /// A new server folder, made over WebDAV so that the server knows it at once; returns it
        /// on disk. What goes in it is arranged on disk before it is listed, changed over WebDAV after.
        /// </summary>
        static string Remota(string nome, out string cloud)
        {
            cloud = "/" + nome + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Dav("MKCOL", cloud);
            return TestEnv.DavDir + cloud;
        }

        static void Dav(string method, string path, string testo = null)
        {
            using (var c = new HttpClient())
            {
                c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(TestEnv.DavUser + ":" + TestEnv.DavPass)));
                var req = new HttpRequestMessage(new HttpMethod(method), TestEnv.DavUrl + string.Join("/", path.Trim('/').Split('/').Select(Uri.EscapeDataString)));
                if (testo != null) req.Content = new StringContent(testo);
                var r = c.SendAsync(req).Result;
                Assert.True(r.IsSuccessStatusCode, method + " " + path + ": " + (int)r.StatusCode);
            }
        }

        string Locale(string nome) => Directory.CreateDirectory(Path.Combine(dir, nome)).FullName;

        /// <summary>Adds a row (column, value, ...) as the options window does; returns the new id.</summary>
        int Salva(Func<COpzioni, DataTable> tabella, string chiave, params object[] colVal)
        {
            if (arr == null) { arr = new COpzioni(); arr.LeggiOpzioni(); }
            DataRow r = tabella(arr).NewRow();
            for (int i = 0; i < colVal.Length; i += 2) r[(string)colVal[i]] = colVal[i + 1];
            tabella(arr).Rows.Add(r);
            arr.SalvaOpzioni();
            arr.LeggiOpzioni();
            return tabella(arr).Rows.Cast<DataRow>().Max(x => Convert.ToInt32(x[chiave]));
        }

        int Server(string url, string psw, string dati = "") => Salva(c => c.t_serv, "AKS_ID", "AKS_PROTOCOL", "WEBDAV", "AKS_SERVER", url,
            "AKS_PORTA", new Uri(url).Port, "AKS_UTENTE", TestEnv.DavUser, "AKS_PASSWORD", psw, "AKS_DATI", dati, "AKS_TIMEOUT", 10, "AKS_ELIMINATO", "N");

        int ServerDav(string dati = "") => Server(TestEnv.DavUrl.TrimEnd('/'), TestEnv.DavPass, dati);

        int Cartella(string cloud, string loc, string tipo, int idServer) => Salva(c => c.t_cartelle, "AK_ID",
            "AKC_CCLOUD", cloud, "AKC_CLOC", loc, "AKC_TIPOSYNC", tipo, "AKC_S_ID", idServer, "AKC_PAUSA", false);

        /// <summary>
        /// As F_Sync.AvviaSincronizzazioni: a COpzioni that reads the options, and one CCartella
        /// per non-paused folder (or per folder named), each on its own task, pausa ms apart.
        /// </summary>
        COpzioni Avvia(int pausa = 500, params int[] solo)
        {
            copz = new COpzioni();
            copz.LeggiOpzioni();
            stati.Collega(copz);
            avviate.Add(copz);
            foreach (DataRow row in copz.t_cartelle.Rows)
            {
                int id = Convert.ToInt32(row["AK_ID"]);
                if (Convert.ToBoolean(row["AKC_PAUSA"]) || (solo.Length > 0 && !solo.Contains(id))) continue;
                var c = copz;
                cartelle[id] = Task.Run(() => new CCartella(row, c));
                Thread.Sleep(pausa);
            }
            return copz;
        }

        /// <summary>A WebDAV server of this test (rclone) over the server's folder; returns its URL.</summary>
        string AvviaRclone(int port, string extra = "")
        {
            var p = Process.Start(new ProcessStartInfo("rclone", "serve webdav " + TestEnv.DavDir + " --addr 127.0.0.1:" + port + " --user " + TestEnv.DavUser +
                " --pass " + TestEnv.DavPass + " --dir-cache-time 0s --poll-interval 0 " + extra) { UseShellExecute = false, RedirectStandardError = true });
            p.BeginErrorReadLine();
            rclone.Add(p);
            Assert.True(Attendi(() => { using (var c = new TcpClient()) { c.Connect(IPAddress.Loopback, port); return true; } }, 10000), "rclone on " + port);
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

        static bool Attendi(Func<bool> cond, int ms = 30000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < ms)
            {
                try { if (cond()) return true; } catch (Exception e) when (e is IOException || e is SocketException) { }
                Thread.Sleep(100);
            }
            return false;
        }

        static string Testo(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

        /// <summary>Waits until the files (name, text, ...) hold these texts (null: the file is gone).</summary>
        static void AttendiFile(string root, int ms, params string[] nomeTesto)
        {
            Func<string> diff = () => string.Concat(Enumerable.Range(0, nomeTesto.Length / 2)
                .Where(i => Testo(Path.Combine(root, nomeTesto[2 * i])) != nomeTesto[2 * i + 1])
                .Select(i => nomeTesto[2 * i] + "=[" + Testo(Path.Combine(root, nomeTesto[2 * i])) + "] "));
            Attendi(() => diff() == "", ms);
            Assert.True(diff() == "", "in " + root + " still different: " + diff());
        }

        /// <summary>Waits for a pass with nothing to transfer (state "2 ...": g_volta has reached 2).</summary>
        void AttendiQuiete(int id)
        {
            int da = stati.Conta;
            Assert.True(Attendi(() => stati.Di(id, da).Any(c => c[1].StartsWith("2 "))), "no quiet pass of folder " + id + ": " + stati.Testo(id));
        }

        /// <summary>The first column of a query with parameters @p0, @p1, ...</summary>
        static List<string> Sql(COpzioni c, string sql, params object[] v)
        {
            var cmd = new SQLiteCommand(sql, c.sq);
            for (int i = 0; i < v.Length; i++) cmd.Parameters.AddWithValue("@p" + i, v[i]);
            var r = new List<string>();
            using (var rd = cmd.ExecuteReader())
                while (rd.Read()) r.Add(rd.GetValue(0).ToString());
            return r;
        }

        /// <summary>Events of a folder in the options database: "TIPO|descr|esito|nome2".</summary>
        List<string> Eventi(int id) => Sql(copz, "SELECT AKL_TIPO || '|' || AKL_DESCR || '|' || AKL_ESITO || '|' || IFNULL(AKL_NOME2,'') FROM AKL_LOG WHERE AKL_C_ID=@p0 ORDER BY AKL_ID", id);

        /// <summary>
        /// Renames a local file as the folder's watcher sees it. Mono's FileSystemWatcher on Linux
        /// reports a rename as a deletion and a creation, never as Renamed: the file is renamed with
        /// the folder's watcher (found among Mono's running watchers) muted, and the watcher is
        /// handed the Renamed event that Windows' watcher raises.
        /// </summary>
        static void Rinomina(string cartella, string vecchio, string nuovo)
        {
            FileSystemWatcher w = null;
            Assert.True(Attendi(() => (w = Osservatore(cartella)) != null), "the folder has no watcher: " + cartella);
            w.EnableRaisingEvents = false;
            File.Move(Path.Combine(cartella, vecchio), Path.Combine(cartella, nuovo));
            typeof(FileSystemWatcher).GetMethod("OnRenamed", Priv).Invoke(w, new object[] { new RenamedEventArgs(WatcherChangeTypes.Renamed, cartella, nuovo, vecchio) });
            w.EnableRaisingEvents = true;
        }

        /// <summary>The running FileSystemWatcher (Mono's, on Linux) of a folder, or null.</summary>
        static FileSystemWatcher Osservatore(string cartella)
        {
            var proxy = typeof(FileSystemWatcher).Assembly.GetType("System.IO.CoreFXFileSystemWatcherProxy");
            var interni = (System.Collections.IDictionary)proxy.GetField("internal_map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var esterni = proxy.GetField("external_map", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (interni == null) return null;
            object[] chiavi;
            lock (interni) chiavi = interni.Keys.Cast<object>().ToArray();
            foreach (var k in chiavi)
            {
                var a = new object[] { k, null };
                if ((bool)esterni.GetType().GetMethod("TryGetValue").Invoke(esterni, a) && a[1] is FileSystemWatcher w && w.Path == cartella && w.EnableRaisingEvents)
                    return w;
            }
            return null;
        }

        void NessunErrore()
        {
            foreach (var t in cartelle.Values.Where(x => x.IsFaulted))
                Assert.Fail("a folder's sync failed: " + t.Exception);
        }

        // ------------------------------------------------------------------ the tests

        [Fact]
        public void Upload_NewFilesAndNestedFolders_ChangedFileSentAgain_LocalDeletionDeletedOnServer()
        {
            string rem = Remota("up", out string cloud);
            string loc = Locale("up");
            Prepara(loc, "a.txt", "alpha", "b.txt", "beta", "x #1.txt", "hash", "con spazi/c.txt", "gamma",
                "con spazi/deep/d.txt", "delta", "vuota", null, "keep.txt", "keep v1");
            // Already on both sides with the same date: in step.
            Prepara(rem, "keep.txt", "keep v1");
            int id = Cartella(cloud, loc, "U", ServerDav());

            Avvia();
            AttendiFile(rem, 30000, "a.txt", "alpha", "b.txt", "beta", "x #1.txt", "hash",
                "con spazi/c.txt", "gamma", "con spazi/deep/d.txt", "delta", "keep.txt", "keep v1");
            Assert.True(Attendi(() => Directory.Exists(Path.Combine(rem, "vuota")), 10000), "empty folder not made on the server");
            AttendiQuiete(id);

            // A changed file is sent again, a deleted one is deleted on the server.
            File.WriteAllText(Path.Combine(loc, "keep.txt"), "keep v2, changed");
            File.SetLastWriteTime(Path.Combine(loc, "keep.txt"), T0.AddMinutes(10));
            File.Delete(Path.Combine(loc, "b.txt"));
            AttendiFile(rem, 30000, "keep.txt", "keep v2, changed", "b.txt", null, "a.txt", "alpha", "con spazi/deep/d.txt", "delta");
            AttendiQuiete(id);
            // Upload only: nothing came down.
            Assert.Equal(new[] { "a.txt", "keep.txt", "x #1.txt" }, Directory.GetFiles(loc).Select(Path.GetFileName).OrderBy(x => x));
            var ev = Eventi(id);
            Assert.Contains(ev, e => e.StartsWith("UPLOAD|x #1.txt|"));
            Assert.Contains(ev, e => e.StartsWith("DEL|") && e.Contains("b.txt"));
            Assert.DoesNotContain(ev, e => e.StartsWith("DOWNLOAD|"));
            NessunErrore();
        }

        [Fact]
        public void Download_NewFilesAndFoldersWithServerDates_ServerDeletionRemovedLocally_MissingServerIsState8()
        {
            string rem = Remota("down", out string cloud);
            string loc = Locale("down");
            Prepara(rem, "r1.txt", "uno", "r 2.txt", "due", "r#3.txt", "tre", "sub/r4.txt", "quattro", "sub/deep/r5.txt", "cinque", "vuota", null);
            File.SetLastWriteTime(Path.Combine(rem, "r#3.txt"), T0.AddMinutes(3));
            int id = Cartella(cloud, loc, "D", ServerDav());
            // The harmless mistake: a folder whose server does not exist.
            int idx = Cartella("/nessuno", Locale("orfana"), "UD", 999);

            Avvia();
            AttendiFile(loc, 30000, "r1.txt", "uno", "r 2.txt", "due", "r#3.txt", "tre", "sub/r4.txt", "quattro", "sub/deep/r5.txt", "cinque");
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
            Assert.True(cartelle[idx].IsCompleted && !cartelle[id].IsCompleted);
            NessunErrore();
        }

        [Fact]
        public void BothWays_ChangesOnBothSidesMeet_WatcherRenameBecomesServerRename()
        {
            string rem = Remota("ud", out string cloud);
            string loc = Locale("ud");
            string[] inPasso = { "doc.txt", "doc v1", "sdoc.txt", "sdoc v1", "ren.txt", "da rinominare" };
            Prepara(loc, inPasso.Concat(new[] { "l1.txt", "locale", "lsub/l2.txt", "locale 2" }).ToArray());
            Prepara(rem, inPasso.Concat(new[] { "r1.txt", "remoto", "rsub/r2.txt", "remoto 2" }).ToArray());
            int id = Cartella(cloud, loc, "UD", ServerDav());

            Avvia();
            AttendiFile(rem, 30000, "l1.txt", "locale", "lsub/l2.txt", "locale 2");
            AttendiFile(loc, 30000, "r1.txt", "remoto", "rsub/r2.txt", "remoto 2");
            // Two quiet passes: the watcher is on.
            AttendiQuiete(id);

            // Changes on both sides, and a rename seen by the watcher.
            File.WriteAllText(Path.Combine(loc, "doc.txt"), "doc v2 dal pc");
            File.SetLastWriteTime(Path.Combine(loc, "doc.txt"), T0.AddMinutes(10));
            Dav("PUT", cloud + "/sdoc.txt", "sdoc v2 dal server");
            Rinomina(loc, "ren.txt", "ren2.txt");
            AttendiFile(rem, 30000, "doc.txt", "doc v2 dal pc", "ren2.txt", "da rinominare", "ren.txt", null);
            AttendiFile(loc, 30000, "sdoc.txt", "sdoc v2 dal server", "ren2.txt", "da rinominare");
            AttendiQuiete(id);
            AttendiFile(rem, 1000, "sdoc.txt", "sdoc v2 dal server", "l1.txt", "locale");
            AttendiFile(loc, 1000, "doc.txt", "doc v2 dal pc", "r1.txt", "remoto");
            Assert.True(Eventi(id).Any(e => e.StartsWith("RENAME|ren.txt|") && e.EndsWith("|ren2.txt")), string.Join("\n", Eventi(id)));
            NessunErrore();
        }

        [Fact]
        public void FSync_FolderGridShowsStates_EventsGridShowsUploadDownloadDelRename()
        {
            // A folder both ways with work on both sides, and one with a wrong password.
            string rem = Remota("stato", out string cloud);
            string loc = Locale("stato");
            string[] inPasso = { "via.txt", "da cancellare", "nome.txt", "da rinominare" };
            Prepara(loc, inPasso.Concat(new[] { "su.txt", "verso il server" }).ToArray());
            Prepara(rem, inPasso.Concat(new[] { "giu.txt", "verso il pc" }).ToArray());
            int id = Cartella(cloud, loc, "UD", ServerDav());
            string loc2 = Locale("stato2");
            Prepara(loc2, "x.txt", "x");
            Remota("stato2", out string cloud2);
            int id2 = Cartella(cloud2, loc2, "U", Server(TestEnv.DavUrl.TrimEnd('/'), "sbagliata"));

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
                    // The states as the folders grid shows them (its rows are t_cartelledv's), as
                    // the folder names them: "<pass> Connesso", "<pass> Sync <to do>", ...
                    Campo<COpzioni>(fs, "copz").t_cartelledv.ColumnChanged += (o, e) =>
                    {
                        int r = Convert.ToInt32(e.Row["AK_ID"]);
                        if (e.Column.ColumnName == "Status" && visti.ContainsKey(r) && !visti[r].Contains(e.ProposedValue.ToString()))
                            visti[r].Add(e.ProposedValue.ToString());
                    };
                    // Back from the tray, so that timer1 refreshes the events grid.
                    typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", Priv).Invoke(Campo<NotifyIcon>(fs, "aknot"), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                    Assert.True(TestEnv.WaitFor(() => Testo(Path.Combine(rem, "su.txt")) != null && Testo(Path.Combine(loc, "giu.txt")) != null), "no upload or download");
                    // Once the watcher is on, a deletion and a rename.
                    Assert.True(TestEnv.WaitFor(() => Osservatore(loc) != null), "no watcher");
                    File.Delete(Path.Combine(loc, "via.txt"));
                    Rinomina(loc, "nome.txt", "nome2.txt");
                    Assert.True(TestEnv.WaitFor(() => !File.Exists(Path.Combine(rem, "via.txt")) && !File.Exists(Path.Combine(rem, "nome.txt"))
                        && Testo(Path.Combine(rem, "nome2.txt")) == "da rinominare"), "no deletion or rename on the server");

                    var gv = Campo<DevExpress.XtraGrid.Views.Grid.GridView>(fs, "gv_eventi");
                    Func<List<string>> righe = () => Enumerable.Range(0, gv.RowCount).Select(i => Convert.ToString(gv.GetRowCellValue(i, "AKL_TIPO"))).ToList();
                    TestEnv.WaitFor(() => new[] { "UPLOAD", "DOWNLOAD", "DEL", "RENAME" }.All(righe().Contains), 10000);
                    tipi.AddRange(righe());
                    TestEnv.WaitFor(() => visti[id2].Any(v => v.EndsWith(" Idle")), 10000);
                    var gc = Campo<DevExpress.XtraGrid.Views.Grid.GridView>(fs, "gv_cartelle");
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
            Assert.True(new[] { " Connesso", " Analisi", " Sync " }.All(k => visti[id].Any(v => v.Contains(k))), "states shown: " + string.Join(", ", visti[id]));
            Assert.Contains(visti[id2], v => v.EndsWith(" Idle"));
            Assert.Equal("401", errore2);
            foreach (var t in new[] { "UPLOAD", "DOWNLOAD", "DEL", "RENAME" })
                Assert.Contains(t, tipi);
        }

        [Fact]
        public void NoStatusPipe_StateWrittenIntoTheFolderRow()
        {
            // No F_Sync, so no pipe server: a folder whose server does not exist (state 8) ends its
            // start, and its state goes into its row.
            int id = Cartella("/nessuno", Locale("nopipe"), "U", 999);
            copz = new COpzioni();
            copz.LeggiOpzioni();
            avviate.Add(copz);
            DataRow row = copz.t_cartelle.Rows.Cast<DataRow>().First(r => Convert.ToInt32(r["AK_ID"]) == id);
            var c = copz;
            cartelle[id] = Task.Run(() => new CCartella(row, c));
            Assert.True(cartelle[id].Wait(20000), "the folder waits for a pipe server");
            Assert.Equal(new[] { "8|1|Non esiste il server 999" }, Sql(copz, "SELECT AKC_STATO || '|' || AKC_ERRORE || '|' || AKC_MSG FROM AKC_CARTELLE WHERE AK_ID=@p0", id));
        }

        [Fact]
        public void Errors_WrongPasswordAndServerDown_ReportedAndRetried_FileRefusedCountedInFE_Errori()
        {
            // A wrong password; a server that is down (started later); a server that refuses every write.
            string rem1 = Remota("pwd", out string cloud1), loc1 = Locale("pwd");
            Prepara(loc1, "p.txt", "password");
            int id1 = Cartella(cloud1, loc1, "U", Server(TestEnv.DavUrl.TrimEnd('/'), "sbagliata"));
            string rem2 = Remota("giu", out string cloud2), loc2 = Locale("giu");
            Prepara(loc2, "g.txt", "giu e su");
            int porta = PortaLibera();
            int id2 = Cartella(cloud2, loc2, "U", Server("http://127.0.0.1:" + porta, TestEnv.DavPass));
            string rem3 = Remota("ro", out string cloud3), loc3 = Locale("ro");
            Prepara(loc3, "rifiutato.txt", "non passa");
            int id3 = Cartella(cloud3, loc3, "U", Server(AvviaRclone(PortaLibera(), "--read-only"), TestEnv.DavPass));

            // The file the server refuses: tried, counted, then listed among the errors, in FE_Errori too.
            var c3 = Avvia(500, id3);
            Assert.True(Attendi(() => c3.ElencoFilesNonTrasferiti().Rows.Count > 0), stati.Testo(id3));
            var err = c3.ElencoFilesNonTrasferiti();
            Assert.Equal(new[] { loc3 + "|rifiutato.txt" }, err.Rows.Cast<DataRow>().Select(r => r["Cartella"] + "|" + r["File"]));
            Assert.StartsWith("PUT ", err.Rows[0]["Errore"].ToString());
            Assert.Contains("rifiutato.txt: 4", err.Rows[0]["Errore"].ToString());
            Assert.Equal(new[] { "3" }, Sql(c3, "SELECT AKF_NUMTENTATIVI FROM AKF_FILES WHERE AKF_C_ID=@p0", id3));
            Assert.False(File.Exists(Path.Combine(rem3, "rifiutato.txt")));
            DataTable vista = null;
            TestEnv.Sta(() =>
            {
                using (var f = new FE_Errori { copz = c3 })
                {
                    f.Show();
                    TestEnv.WaitFor(() => false, 300);
                    vista = Campo<DevExpress.XtraGrid.GridControl>(f, "gc_errori").DataSource as DataTable;
                }
            });
            Assert.Contains(vista.Rows.Cast<DataRow>(), r => r["File"].ToString() == "rifiutato.txt");
            c3.g_reset = true;

            // Both report the error and wait (Idle); started 3 s apart, so that their
            // retries a minute later do not meet.
            Avvia(3000, id2, id1);
            Assert.True(Attendi(() => stati.Di(id1, 0).Any(c => c[1].EndsWith(" Idle") && c[2] == "401" && c[3].Contains("401")), 20000), stati.Testo(id1));
            Assert.True(Attendi(() => stati.Di(id2, 0).Any(c => c[1].EndsWith(" Idle") && c[2] == "1" && c[3].Contains("127.0.0.1:" + porta)), 20000), stati.Testo(id2));

            // The server comes up: after its wait the folder tries again and syncs; the wrong
            // password is tried again and refused again.
            AvviaRclone(porta);
            int n1 = stati.Di(id1, 0).Count(c => c[1].EndsWith(" Idle"));
            AttendiFile(rem2, 80000, "g.txt", "giu e su");
            Assert.True(Attendi(() => stati.Di(id1, 0).Count(c => c[1].EndsWith(" Idle")) > n1, 10000), stati.Testo(id1));
            Assert.False(File.Exists(Path.Combine(rem1, "p.txt")));
            NessunErrore();
        }

        [Fact]
        public void ApiListing_CloudSideReadFromJson_NoApiFallsBackToWebDav()
        {
            // Files on the server; the listing names only some of them, with dates of its own.
            string rem = Remota("api", out string cloud), loc = Locale("api");
            Prepara(rem, "a.txt", "api a", "sub/b.txt", "api b", "fuori.txt", "not in the listing");
            DateTime da = T0.AddMinutes(5), db = T0.AddMinutes(6);
            long ua = new DateTimeOffset(da).ToUnixTimeSeconds(), ub = new DateTimeOffset(db).ToUnixTimeSeconds();
            string json = "[{\"path\":\"files" + cloud + "/sub\",\"type\":2,\"mtime\":" + ub + ",\"size\":0}," +
                          "{\"path\":\"files" + cloud + "/a.txt\",\"type\":1,\"mtime\":" + ua + ",\"size\":5}," +
                          "{\"path\":\"files" + cloud + "/sub/b.txt\",\"type\":1,\"mtime\":" + ub + ",\"size\":5}]";
            var richieste = new List<string>();
            int porta = PortaLibera();
            var http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + porta + "/");
            http.Start();
            altro.Add(http);
            Task.Run(() =>
            {
                HttpListenerContext ctx;
                while ((ctx = http.GetContext()) != null)
                {
                    lock (richieste) richieste.Add(ctx.Request.RawUrl + " " + ctx.Request.Headers["Authorization"]);
                    byte[] b = Encoding.UTF8.GetBytes(json);
                    ctx.Response.OutputStream.Write(b, 0, b.Length);
                    ctx.Response.Close();
                }
            });
            int id = Cartella(cloud, loc, "D", ServerDav("http://127.0.0.1:" + porta + "/api/list"));
            // A listing that does not answer: error 24, and the cloud side is read through WebDAV.
            string rem2 = Remota("noapi", out string cloud2), loc2 = Locale("noapi");
            Prepara(rem2, "w.txt", "via webdav");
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
                Assert.Contains(richieste, r => r == "/api/list?path=" + Uri.EscapeDataString(cloud) + " " + auth);
            Assert.Contains(stati.Di(id2, 0), c => c[2] == "24" && c[3] == "no API");
            Assert.DoesNotContain(stati.Di(id, 0), c => c[2] == "24");
            NessunErrore();
        }

        /// <summary>
        /// Stands for F_Sync's pipe server: the lines "id;state;error;message" that
        /// AggiornaStatoCartella writes, read from a pipe of this test (a name of its own).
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
                    srv.WaitForConnection();
                    var r = new StreamReader(srv);
                    string l;
                    while ((l = r.ReadLine()) != null)
                        lock (righe) righe.Add(l);
                });
                cl.Connect(5000);
                typeof(COpzioni).GetField("np_client", Priv).SetValue(c, cl);
            }

            public int Conta { get { lock (righe) return righe.Count; } }

            /// <summary>The lines of a folder from index da on: id, state, error, message.</summary>
            public List<string[]> Di(int id, int da)
            {
                lock (righe)
                    return righe.Skip(da).Select(l => l.Split(new[] { ';' }, 4)).Where(p => p.Length == 4 && p[0] == id.ToString()).ToList();
            }

            public string Testo(int id) => string.Join(" | ", Di(id, 0).Select(c => string.Join(";", c)).Reverse().Take(15));

            public void Dispose() => pipe.ForEach(p => p.Dispose());
        }
    }
}
