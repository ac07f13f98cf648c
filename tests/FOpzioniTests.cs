using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using GardeLin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The options window, opened as Program opens it for /O, on an options database of
    /// its own (a fresh XDG_DATA_HOME) and the WebDAV server of .ci/servers.sh.
    /// </summary>
    public class FOpzioniTests : IDisposable
    {
        /// <summary>
        /// The value before the test, restored in Dispose.
        /// </summary>
        readonly string xdg = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        // The texts of the message boxes met, each answered Yes.
        readonly List<string> msgs = new List<string>();
        /// <summary>
        /// A remote folder for each test instance, so tests don't see one another's files.
        /// </summary>
        readonly string dir = "opz-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public FOpzioniTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", TestEnv.NewDir("opz-data"));
            Mkcol(dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
        }

        /// <summary>Makes a remote folder over WebDAV (rclone sees folders made on disk only later).</summary>
        static void Mkcol(string path)
        {
            using (var c = new HttpClient())
            {
                c.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.ASCII.GetBytes(TestEnv.DavUser + ":" + TestEnv.DavPass)));
                var r = c.SendAsync(new HttpRequestMessage(new HttpMethod("MKCOL"), TestEnv.DavUrl + path)).Result;
                // Unlike the upload helpers, this one fails the test if the folder isn't made.
                Assert.True(r.IsSuccessStatusCode, "MKCOL " + path + ": " + r.StatusCode);
            }
        }

        static T Campo<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static void Clic(Form f, string name)
        {
            object o = Campo<object>(f, name);
            // Anything other than a BarItem or a SimpleButton throws on the cast.
            if (o is BarItem)
                ((BarItem)o).PerformClick();
            else
                ((SimpleButton)o).PerformClick();
        }

        static void Cella(Form f, string view, string field, object value)
        {
            var gv = Campo<GridView>(f, view);
            // Only the focused row is written, so the row to fill must be the focused one.
            gv.SetRowCellValue(gv.FocusedRowHandle, field, value);
        }

        static void NuovoServer(Form f, string psw)
        {
            Clic(f, "sb_nuovoserv");
            Cella(f, "gv_serv", "AKS_SERVER", TestEnv.DavUrl);
            Cella(f, "gv_serv", "AKS_UTENTE", TestEnv.DavUser);
            Cella(f, "gv_serv", "AKS_PASSWORD", psw);
        }

        static void NuovaCartella(Form f, string loc, string cloud)
        {
            Clic(f, "sb_nuovacart");
            Cella(f, "gv_cart", "AKC_CLOC", loc);
            Cella(f, "gv_cart", "AKC_CCLOUD", cloud);
        }

        /// <summary>
        /// Runs avvio on an STA thread. One timer answers every message box Yes and keeps its text;
        /// another hands each open form to passo, which returns true once done with it (Mono's
        /// timers don't tick again while their own handler waits in a message box).
        /// </summary>
        void Guida(Action avvio, Func<Form, bool> passo, int timeoutMs = 120000)
        {
            Exception errore = null;
            // The steps give up 20 s before the STA wait does, so forms are disposed and the real
            // error is rethrown. With 120000 ms that leaves 100 s.
            DateTime limite = DateTime.Now.AddMilliseconds(timeoutMs - 20000);
            TestEnv.Sta(() =>
            {
                var fatti = new HashSet<Form>();
                var tm = new Timer { Interval = 200 };
                tm.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        // A box already answered is skipped so its text isn't recorded twice.
                        if (f.GetType().Name == "MessageBoxForm" && f.DialogResult == DialogResult.None)
                        {
                            msgs.Add(f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f).ToString());
                            f.DialogResult = DialogResult.Yes;
                        }
                    }
                };
                var t = new Timer { Interval = 300 };
                t.Tick += (s, e) =>
                {
                    try
                    {
                        if (DateTime.Now > limite)
                            throw new TimeoutException("forms still open");
                        // The list is copied because passo may close forms while it is walked.
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                            if (f.GetType().Name != "MessageBoxForm" && !fatti.Contains(f) && passo(f))
                                fatti.Add(f);
                    }
                    catch (Exception ex)
                    {
                        // The failure is thrown again once the forms are closed.
                        errore = errore ?? ex;
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                            fatti.Add(f);
                        // Disposed, not closed: closing may ask to save and be refused.
                        foreach (Form f in fatti)
                            f.Dispose();
                    }
                };
                tm.Start();
                t.Start();
                // avvio blocks in ShowDialog or Run. The timers do all the work until it returns.
                avvio();
                t.Stop();
                tm.Stop();
            }, timeoutMs);
            // Rethrown outside the STA thread, with every message met, to show where the steps
            // stopped.
            if (errore != null)
                throw new Exception("step failed; messages: " + string.Join(" | ", msgs), errore);
        }

        /// <summary>F_Opzioni as Program's /O shows it.</summary>
        void Opzioni(Action<F_Opzioni> passo)
        {
            Guida(() =>
            {
                var copz = new COpzioni();
                copz.LeggiOpzioni();
                var fo = new F_Opzioni();
                fo.copz = copz;
                // passo always returns true here, so each form gets its step exactly once.
                fo.ShowDialog();
            }, f =>
            {
                passo((F_Opzioni)f);
                return true;
            });
        }

        /// <summary>The server row added by the test (a new database already has an empty one).</summary>
        static DataRow Dav(COpzioni c)
        {
            // Single throws unless exactly one row has the test's user.
            return c.t_serv.Select("AKS_UTENTE='" + TestEnv.DavUser + "'").Single();
        }

        static COpzioni Rilette()
        {
            var c = new COpzioni();
            c.LeggiOpzioni();
            return c;
        }

        [Fact]
        public void SlashO_ServerECartella_PoiF_SyncSincronizza()
        {
            string loc = TestEnv.NewDir("opz-loc");
            File.WriteAllText(Path.Combine(loc, "uno.txt"), "uno");
            string remoto = Path.Combine(TestEnv.DavDir, dir, "uno.txt");
            DateTime limite = DateTime.Now.AddSeconds(90);
            // As Program's Main starts it for /O (Main itself then ends the process, so not called here).
            Guida(() =>
            {
                var copz = new COpzioni();
                copz.LeggiOpzioni();
                new F_Opzioni { copz = copz }.ShowDialog();
                // The sync window starts only after the options window has closed.
                Application.Run(new F_Sync());
            }, f =>
            {
                if (f is F_Opzioni)
                {
                    NuovoServer(f, TestEnv.DavPass);
                    Clic(f, "b_salva");
                    NuovaCartella(f, loc, "/" + dir);
                    Clic(f, "b_salva");
                    Clic(f, "b_exit");
                    return true;
                }
                // The window is closed when the file arrives or after 90 s. A missing file is then
                // reported by the assertion below.
                if (f is F_Sync && (File.Exists(remoto) || DateTime.Now > limite))
                {
                    f.Close();
                    return true;
                }
                return false;
            }, 180000);
            Assert.True(File.Exists(remoto), "not synced: " + string.Join(" | ", msgs));
            var c = Rilette();
            Assert.Equal(TestEnv.DavPass, Dav(c)["AKS_PASSWORD"]);
            // Through COpzioni the password reads back plain. In the table it is stored as a
            // different text.
            Assert.NotEqual(TestEnv.DavPass, c.LeggiTabella("SELECT AKS_PASSWORD FROM AKS_SERVER WHERE AKS_ID=" + Dav(c)["AKS_ID"]).Rows[0][0]);
        }

        [Fact]
        public void TestConnessione_PasswordErrataPoiGiusta()
        {
            Opzioni(f =>
            {
                NuovoServer(f, "sbagliata");
                Clic(f, "sb_test");
                Cella(f, "gv_serv", "AKS_PASSWORD", TestEnv.DavPass);
                Clic(f, "sb_test");
                Clic(f, "b_exit");
            });
            // Messages are recorded in order: first the wrong password, then the right one.
            Assert.StartsWith("Not authorized", msgs[0]);
            Assert.StartsWith("Connected", msgs[1]);
        }

        [Fact]
        public void TestConnessione_ServerIrraggiungibile()
        {
            Opzioni(f =>
            {
                NuovoServer(f, TestEnv.DavPass);
                // A port where nothing listens.
                Cella(f, "gv_serv", "AKS_SERVER", "http://127.0.0.1:1/");
                Clic(f, "sb_test");
                Clic(f, "b_exit");
            });
            Assert.StartsWith("Error", msgs[0]);
        }

        [Fact]
        public void Sfoglia_LaCartellaSceltaVaNellaCoppia()
        {
            Mkcol(dir + "/sub");
            Opzioni(f =>
            {
                NuovoServer(f, TestEnv.DavPass);
                // The address as users write it too, without the final '/'.
                Cella(f, "gv_serv", "AKS_SERVER", TestEnv.DavUrl.TrimEnd('/'));
                NuovaCartella(f, TestEnv.NewDir("opz-loc"), "");
                Clic(f, "sb_sfoglia");
                var tl = Campo<TreeList>(f, "tl_cartelle");
                tl.FocusedNode = tl.Nodes.First(n => n.GetValue(0).ToString() == dir);
                // OnDoubleClick is protected, so it is called by reflection to open the folder and
                // list its subfolders.
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tl, new object[] { EventArgs.Empty });
                tl.FocusedNode = tl.FocusedNode.Nodes.First(n => n.GetValue(0).ToString() == "sub");
                Clic(f, "sb_scegli");
                Clic(f, "b_salva");
                Clic(f, "b_exit");
            });
            var c = Rilette();
            // The chosen path is a leading '/' followed by the folders, for example
            // "/opz-1a2b3c4d/sub".
            Assert.Equal("/" + dir + "/sub", c.t_cartelle.Rows[0]["AKC_CCLOUD"]);
            Assert.Equal(Convert.ToInt32(Dav(c)["AKS_ID"]), Convert.ToInt32(c.t_cartelle.Rows[0]["AKC_S_ID"]));
        }

        [Fact]
        public void EliminaCartella_SparisceConISuoiFile()
        {
            Opzioni(f =>
            {
                NuovoServer(f, TestEnv.DavPass);
                Clic(f, "b_salva");
                NuovaCartella(f, TestEnv.NewDir("opz-a"), "/" + dir);
                NuovaCartella(f, TestEnv.NewDir("opz-b"), "/" + dir);
                Clic(f, "b_salva");
                Clic(f, "b_exit");
            });
            var c = Rilette();
            int id0 = Convert.ToInt32(c.t_cartelle.Rows[0]["AK_ID"]);
            // A file row of the first pair, as the sync writes them.
            var cmd = new SQLiteCommand("INSERT INTO AKF_FILES (AKF_C_ID,AKF_FILE,AKF_ESCLUSO) VALUES (@id,'uno.txt','N')", c.sq);
            cmd.Parameters.AddWithValue("@id", id0);
            cmd.ExecuteNonQuery();
            Opzioni(f =>
            {
                Campo<GridView>(f, "gv_cart").FocusedRowHandle = 0;
                Clic(f, "sb_eliminacart");
                // The focus is set again because the deletion may move it.
                Campo<GridView>(f, "gv_cart").FocusedRowHandle = 0;
                // The row left is changed so the test can check that the survivor is saved.
                Cella(f, "gv_cart", "AKC_TIPOSYNC", "U");
                Clic(f, "b_salva");
                Clic(f, "b_exit");
            });
            c = Rilette();
            Assert.Single(c.t_cartelle.Rows);
            Assert.Equal("U", c.t_cartelle.Rows[0]["AKC_TIPOSYNC"]);
            // Deleting the pair also removes its file rows.
            Assert.Equal(0, c.LeggiTabella("SELECT * FROM AKF_FILES WHERE AKF_C_ID=" + id0).Rows.Count);
        }
    }
}
