using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using GardeLin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// F_Sync as Program starts it, on an options database of its own (a fresh
    /// XDG_DATA_HOME, which is LocalApplicationData under Mono) and the WebDAV server of .ci/servers.sh.
    /// </summary>
    public class FSyncTests : IDisposable
    {
        const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;
        readonly string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string data = TestEnv.NewDir("sync-data");
        // Answers for the message boxes to come (then Yes), and the texts of those met.
        readonly Queue<DialogResult> risposte = new Queue<DialogResult>();
        readonly List<string> msgs = new List<string>();

        public FSyncTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
        }

        string AppData => Path.Combine(data, "DORSATO");

        static string Testo(string key)
        {
            return new ResourceManager("GardeLin.Properties.Resources", typeof(F_Sync).Assembly).GetString(key);
        }

        static T Campo<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, Priv).GetValue(o);
        }

        static void Clic(F_Sync f, string item)
        {
            Campo<BarItem>(f, item).PerformClick();
        }

        static bool Visibile(F_Sync f, string item)
        {
            return Campo<BarItem>(f, item).Visibility == BarItemVisibility.Always;
        }

        static List<string> Colonna(GridControl g, string col)
        {
            return ((DataTable)g.DataSource).Rows.Cast<DataRow>().Select(r => r[col].ToString()).ToList();
        }

        /// <summary>
        /// Shows a new F_Sync on an STA thread, as Program's Application.Run does, and runs passo on
        /// it. A timer answers message boxes (from risposte, then Yes) and hands every other window
        /// that opens to dialogo once. The window is closed at the end if still open.
        /// </summary>
        void Sync(Action<F_Sync> passo, Action<Form> dialogo = null)
        {
            TestEnv.Sta(() =>
            {
                var visti = new HashSet<Form>();
                F_Sync fs = null;
                var t = new Timer { Interval = 200 };
                t.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        if (f == fs || !f.Visible || !visti.Add(f))
                            continue;
                        if (f.GetType().Name == "MessageBoxForm")
                        {
                            msgs.Add(f.GetType().GetField("msgbox_text", Priv).GetValue(f).ToString());
                            f.DialogResult = risposte.Count > 0 ? risposte.Dequeue() : DialogResult.Yes;
                        }
                        else if (dialogo != null && !(f is F_Sync))
                            dialogo(f);
                    }
                };
                t.Start();
                fs = new F_Sync();
                fs.Show();
                try
                {
                    passo(fs);
                }
                finally
                {
                    if (!fs.IsDisposed)
                        fs.Close();
                    t.Stop();
                }
            }, 180000);
        }

        /// <summary>Makes a remote folder over WebDAV; returns its path as a folder pair names it.</summary>
        static string Remota()
        {
            string dir = "sync-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (var c = new HttpClient())
            {
                c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(TestEnv.DavUser + ":" + TestEnv.DavPass)));
                var r = c.SendAsync(new HttpRequestMessage(new HttpMethod("MKCOL"), TestEnv.DavUrl + dir)).Result;
                Assert.True(r.IsSuccessStatusCode, "MKCOL " + dir + ": " + r.StatusCode);
            }
            return "/" + dir;
        }

        static int Sql(COpzioni c, string sql, params object[] v)
        {
            var cmd = new SQLiteCommand(sql, c.sq);
            for (int i = 0; i < v.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, v[i]);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The options database as the program makes it, with the test server and one folder pair
        /// per entry of pause (true: paused); then prepara adds rows. Returns the pairs' cloud folders.
        /// </summary>
        List<string> Prepara(bool[] pause, Action<COpzioni> prepara = null)
        {
            var c = new COpzioni();
            c.LeggiOpzioni();
            Sql(c, "INSERT INTO AKS_SERVER (AKS_PROTOCOL,AKS_SERVER,AKS_PORTA,AKS_UTENTE,AKS_PASSWORD,AKS_DATI,AKS_TIMEOUT,AKS_ELIMINATO) VALUES ('WEBDAV',@p0,0,@p1,@p2,'',0,'')",
                TestEnv.DavUrl, TestEnv.DavUser, c.CriptaPassword(TestEnv.DavPass));
            object ids = c.LeggiTabella("SELECT MAX(AKS_ID) FROM AKS_SERVER").Rows[0][0];
            var cloud = new List<string>();
            foreach (bool p in pause)
            {
                cloud.Add(Remota());
                Sql(c, "INSERT INTO AKC_CARTELLE (AKC_CCLOUD,AKC_CLOC,AKC_TIPOSYNC,AKC_S_ID,AKC_STATO,AKC_ERRORE,AKC_MSG,AKC_PAUSA) VALUES (@p0,@p1,'UD',@p2,0,0,'',@p3)",
                    cloud.Last(), TestEnv.NewDir("sync-loc"), ids, p);
            }
            prepara?.Invoke(c);
            c.sq.Close();
            return cloud;
        }

        /// <summary>Hidden behind the tray icon, as F_Sync starts (minimized) and as minimizing leaves it.</summary>
        static void InTray(F_Sync f)
        {
            var aknot = Campo<NotifyIcon>(f, "aknot");
            Assert.True(TestEnv.WaitFor(() => !f.Visible && aknot.Visible, 5000), "not in the tray");
        }

        /// <summary>Back on screen: the tray icon hidden and the events refreshed by timer1 again.</summary>
        static void Tornata(F_Sync f)
        {
            Assert.True(TestEnv.WaitFor(() => f.Visible && f.WindowState == FormWindowState.Normal, 5000), "not back");
            Assert.False(Campo<NotifyIcon>(f, "aknot").Visible);
            Assert.True(Campo<Timer>(f, "timer1").Enabled);
        }

        [Fact]
        public void Avvio_CreaIlDatabase_MostraCartelleEdEventi_IconaNellaTray()
        {
            string db = Path.Combine(AppData, "GardeLin.db3");
            Sync(f =>
            {
                Assert.True(File.Exists(db));
                InTray(f);
                typeof(NotifyIcon).GetMethod("OnMouseDoubleClick", Priv).Invoke(Campo<NotifyIcon>(f, "aknot"), new object[] { new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0) });
                Tornata(f);
            });
            using (var cn = new SQLiteConnection("Data Source=" + db))
            {
                cn.Open();
                Assert.Equal("7", new SQLiteCommand("SELECT AK_VALORE FROM AK_PARAMETRI WHERE AK_ID=1000", cn).ExecuteScalar());
            }

            var cloud = Prepara(new[] { false, true }, o => o.AggiungiEvento(0, 1, "Prova", "evento nuovo", ""));
            Sync(f =>
            {
                Assert.Equal(new[] { cloud[0] }, Colonna(Campo<GridControl>(f, "gc_cartelle"), "Folder"));
                Assert.Contains("evento nuovo", Colonna(Campo<GridControl>(f, "gc_eventi"), "AKL_DESCR"));
                InTray(f);
                // The right button opens the tray menu; its first item (Open) brings the window back.
                typeof(NotifyIcon).GetMethod("OnMouseClick", Priv).Invoke(Campo<NotifyIcon>(f, "aknot"), new object[] { new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0) });
                var menu = Campo<ContextMenuStrip>(Campo<PopupMenu>(f, "popupMenu1"), "menu");
                Assert.True(TestEnv.WaitFor(() => menu.Visible, 5000), "no tray menu");
                menu.Items[0].PerformClick();
                Tornata(f);
                var o = new COpzioni();
                o.LeggiOpzioni();
                o.AggiungiEvento(0, 1, "Prova", "evento dopo", "");
                o.sq.Close();
                Assert.True(TestEnv.WaitFor(() => Colonna(Campo<GridControl>(f, "gc_eventi"), "AKL_DESCR").Contains("evento dopo"), 10000), "new event not shown");
            });
        }

        [Fact]
        public void Esci_ChiedePrima_PoiFermaOgniCartella()
        {
            Prepara(new[] { false, false });
            Sync(f =>
            {
                Clic(f, "b_apri");
                var cicli = Campo<Task[]>(f, "x_cc");
                Assert.Equal(2, cicli.Length);
                risposte.Enqueue(DialogResult.No);
                Clic(f, "b_exit");
                Assert.Equal(new[] { Testo("Sync.Msg02") }, msgs);
                Assert.False(f.IsDisposed);
                Assert.DoesNotContain(cicli, t => t.IsCompleted);
                Clic(f, "b_exit");
                Assert.Equal(2, msgs.Count);
                Assert.True(f.IsDisposed);
                Assert.True(TestEnv.WaitFor(() => cicli.All(t => t.IsCompleted), 90000), "a folder's loop is still running");
                // The status pipe is free again.
                new System.IO.Pipes.NamedPipeServerStream("ABKNP").Dispose();
            });
        }

        [Fact]
        public void PulisciLog_SvuotaTabelleEFile()
        {
            Prepara(new bool[0], c =>
            {
                c.AggiungiEvento(0, 1, "Prova", "da pulire", "");
                Sql(c, "INSERT INTO AKT_TRASF (AKT_C_ID,AKT_FILE,AKT_FATTO) VALUES (1,'a.txt','N')");
            });
            File.WriteAllText(Path.Combine(AppData, "abctrasf.log"), "x");
            Assert.True(File.Exists(Path.Combine(AppData, "gardelin.log")));
            Sync(f =>
            {
                Assert.NotEmpty(Colonna(Campo<GridControl>(f, "gc_eventi"), "AKL_DESCR"));
                Clic(f, "b_clear");
                Assert.Empty(Colonna(Campo<GridControl>(f, "gc_eventi"), "AKL_DESCR"));
            });
            var o = new COpzioni();
            o.LeggiOpzioni();
            Assert.Equal(0L, o.LeggiTabella("SELECT COUNT(*) FROM AKL_LOG").Rows[0][0]);
            Assert.Equal(0L, o.LeggiTabella("SELECT COUNT(*) FROM AKT_TRASF").Rows[0][0]);
            o.sq.Close();
            Assert.False(File.Exists(Path.Combine(AppData, "gardelin.log")));
            Assert.False(File.Exists(Path.Combine(AppData, "abctrasf.log")));
        }

        [Fact]
        public void Errori_FileNonTrasferito_BottoneEFE_Errori()
        {
            Prepara(new[] { true }, c => Sql(c, "INSERT INTO AKF_FILES (AKF_C_ID,AKF_FILE,AKF_ERRORE,AKF_ERRMSG) VALUES ((SELECT MAX(AK_ID) FROM AKC_CARTELLE),'rotto.txt',500,'Internal Server Error')"));
            Sync(f =>
            {
                Assert.True(Visibile(f, "b_errori"));
                Clic(f, "b_errori");
                var fe = Application.OpenForms.OfType<FE_Errori>().Single();
                Assert.True(TestEnv.WaitFor(() => fe.Visible, 5000));
                Assert.Equal(new[] { "rotto.txt" }, Colonna(Campo<GridControl>(fe, "gc_errori"), "File"));
                fe.Close();
            });
        }

        [Fact]
        public void Log_CtrlF12_MostraBottoneEF_VisLogs()
        {
            Prepara(new bool[0], c => c.AggiungiEvento(0, 0, "Prova", "solo nel log", ""));
            List<string> righe = null;
            Sync(f =>
            {
                // Events of severity 0 stay out of the events grid; the log shows them.
                Assert.DoesNotContain("solo nel log", Colonna(Campo<GridControl>(f, "gc_eventi"), "AKL_DESCR"));
                Assert.False(Visibile(f, "b_vislog"));
                typeof(Control).GetMethod("OnKeyUp", Priv).Invoke(f, new object[] { new KeyEventArgs(Keys.F12 | Keys.Control) });
                Assert.True(Visibile(f, "b_vislog"));
                Clic(f, "b_vislog");
            }, d =>
            {
                righe = Colonna(Campo<GridControl>(d, "gc_log"), "AKL_DESCR");
                d.Close();
            });
            Assert.Contains("solo nel log", righe);
        }

        [Fact]
        public void Stato_IlClienteDelPipeChiude_IlSeguenteAggiornaLaGriglia()
        {
            Prepara(new[] { true });
            Sync(f =>
            {
                Clic(f, "b_apri");
                // Out of pause while the window runs: timer1 shows the pair (the grid is empty), and no loop of this window sends its state.
                var o = new COpzioni();
                o.LeggiOpzioni();
                Sql(o, "UPDATE AKC_CARTELLE SET AKC_PAUSA=0");
                o.sq.Close();
                var gc = Campo<GridControl>(f, "gc_cartelle");
                Assert.True(TestEnv.WaitFor(() => Colonna(gc, "AK_ID").Count == 1, 10000), "folder not shown");
                string id = Colonna(gc, "AK_ID")[0];
                foreach (string stato in new[] { "Primo", "Secondo" })
                {
                    // Each client sends one state and closes its end.
                    using (var cl = new System.IO.Pipes.NamedPipeClientStream(".", "ABKNP", System.IO.Pipes.PipeDirection.Out))
                    {
                        cl.Connect(5000);
                        var sw = new StreamWriter(cl);
                        sw.WriteLine(id + ";" + stato + ";0;");
                        sw.Flush();
                    }
                    Assert.True(TestEnv.WaitFor(() => Colonna(gc, "Status")[0] == stato, 10000), stato + " not shown");
                }
            });
        }

        [Theory]
        [InlineData("MiteVex.exe")]
        [InlineData("abkupdate.exe")]
        public void Aggiorna_ServerPiuNuovo_AvviaMiteVexEChiude(string updater)
        {
            string srv = Path.Combine(TestEnv.UpdDir, "app", "dorsato", "dorsato.txt");
            string dir = TestEnv.NewDir("sync-upd"), cwd = Environment.CurrentDirectory;
            // Beside the program: its dorsato.txt of yesterday and an updater (MiteVex.exe, or abkupdate.exe, which is preferred) that notes how it is started.
            File.WriteAllText(Path.Combine(dir, "dorsato.txt"), "1");
            File.SetLastWriteTime(Path.Combine(dir, "dorsato.txt"), DateTime.Now.AddDays(-1));
            File.WriteAllText(Path.Combine(dir, updater), "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\n");
            Process.Start("chmod", "+x " + Path.Combine(dir, updater)).WaitForExit();
            Directory.CreateDirectory(Path.GetDirectoryName(srv));
            File.WriteAllText(srv, "2");
            try
            {
                Environment.CurrentDirectory = dir;
                // Yes closes the window inside its Load: shown without an error, it starts no folder.
                Sync(f =>
                {
                    Assert.Equal(new[] { Testo("Sync.Msg03") }, msgs);
                    Assert.True(f.IsDisposed);
                    Assert.Null(Campo<Task[]>(f, "x_cc"));
                    // Mono lists a window closed in its Load among the open forms (it adds it after Load): out, for the tests after this one.
                    typeof(Application).GetMethod("RemoveForm", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { f });
                });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                File.Delete(srv);
            }
            Assert.Single(msgs);
            string args = Path.Combine(dir, "args.txt");
            Assert.True(TestEnv.WaitFor(() => File.Exists(args) && File.ReadAllText(args) != "", 10000));
            Assert.Equal("0 /P:" + Application.ExecutablePath, File.ReadAllText(args).Trim());
        }
    }
}
