using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using EldaTo;
using GardeLin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The licence (refused by a licence server that does not answer, the
    /// program stays free) and the stored passwords (encrypted in the options database, plain in
    /// memory), and COpzioni's file index and transfer queue in that database. Each test has an
    /// options database of its own (a fresh XDG_DATA_HOME, under which COpzioni makes
    /// DORSATO/GardeLin.db3).
    /// </summary>
    public class GardeLinCoreTests : IDisposable
    {
        readonly string xdgPrima = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string xdg;
        // The texts of the message boxes met, in order.
        readonly List<string> msgs = new List<string>();

        /// <summary>
        /// Texts are read from the resources, so the checks follow the program's language.
        /// </summary>
        static readonly ResourceManager Res = new ResourceManager("GardeLin.Properties.Resources", typeof(F_Sync).Assembly);

        public GardeLinCoreTests()
        {
            // A new folder for each test, so no test sees another's database.
            xdg = TestEnv.NewDir("core-data");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdg);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", xdgPrima);
        }

        string DbFile => Path.Combine(xdg, "DORSATO", "GardeLin.db3");

        static T Campo<T>(object o, string name)
        {
            // Public is included as well, so public fields such as copz's can be read.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);
        }

        /// <summary>Reads one column of the options database from the file, apart from the program.</summary>
        List<string> DalFile(string sql)
        {
            // Its own connection reads only what has reached the file. NULL comes back as null.
            var r = new List<string>();
            using (var c = new SQLiteConnection("Data Source=" + DbFile))
            {
                c.Open();
                using (var rd = new SQLiteCommand(sql, c).ExecuteReader())
                    while (rd.Read())
                        r.Add(rd.IsDBNull(0) ? null : rd.GetValue(0).ToString());
            }
            return r;
        }

        /// <summary>
        /// The row is only added to t_serv. Nothing reaches the file before SalvaOpzioni, and the
        /// password is plain.
        /// </summary>
        static DataRow NuovoServer(COpzioni copz, string server, string user, string psw)
        {
            DataRow r = copz.t_serv.NewRow();
            r["AKS_PROTOCOL"] = "WEBDAV";
            r["AKS_SERVER"] = server;
            r["AKS_PORTA"] = 8081;
            r["AKS_UTENTE"] = user;
            r["AKS_PASSWORD"] = psw;
            r["AKS_DATI"] = "";
            r["AKS_TIMEOUT"] = 30;
            r["AKS_ELIMINATO"] = "N";
            copz.t_serv.Rows.Add(r);
            return r;
        }

        // ---- stored passwords ---------------------------------------------------------------

        [Fact]
        public void ServerSavedThroughSalvaOpzioni_PasswordEncryptedInDb_PlainWhenRead()
        {
            // The non-ASCII characters test that encoding survives the round trip.
            const string psw = "s3cret Pässword!";
            var copz = new COpzioni();
            Assert.True(copz.LeggiOpzioni());
            Assert.True(File.Exists(DbFile), "options database not created at " + DbFile);
            Assert.Equal(7, copz.g_verdb);

            // A new database already holds server 1, carried over from the old settings (empty).
            int prima = copz.t_serv.Rows.Count;
            DataRow mio = NuovoServer(copz, TestEnv.DavUrl, TestEnv.DavUser, psw);
            copz.SalvaOpzioni();

            // In memory the password stays plain after the save.
            Assert.Equal(psw, mio["AKS_PASSWORD"]);

            // In the database file it is not plain, and it decrypts to the password.
            var stored = DalFile("SELECT AKS_PASSWORD FROM AKS_SERVER WHERE AKS_UTENTE='" + TestEnv.DavUser + "'");
            Assert.Single(stored);
            Assert.False(string.IsNullOrEmpty(stored[0]));
            Assert.NotEqual(psw, stored[0]);
            Assert.DoesNotContain("s3cret", stored[0]);
            Assert.Equal(psw, copz.DeCriptaPassword(stored[0]));

            // Read back by a new start of the program: plain again.
            var riletta = new COpzioni();
            riletta.LeggiOpzioni();
            Assert.Equal(prima + 1, riletta.t_serv.Rows.Count);
            // Rows are expected in the order they were saved.
            DataRow letto = riletta.t_serv.Rows[prima];
            Assert.Equal(psw, letto["AKS_PASSWORD"]);
            Assert.Equal(TestEnv.DavUser, letto["AKS_UTENTE"]);
            Assert.Equal(TestEnv.DavUrl, letto["AKS_SERVER"]);

            // Saving again (as every options save does) does not encrypt twice.
            NuovoServer(riletta, "http://127.0.0.1:8082/", "altro", "second-pw");
            riletta.SalvaOpzioni();
            // Server 1 has an empty user, so this leaves only the two saved here.
            var dopo = DalFile("SELECT AKS_PASSWORD FROM AKS_SERVER WHERE AKS_UTENTE<>'' ORDER BY AKS_ID");
            Assert.Equal(2, dopo.Count);
            Assert.Equal(psw, riletta.DeCriptaPassword(dopo[0]));
            Assert.Equal("second-pw", riletta.DeCriptaPassword(dopo[1]));
            // The stored value is ciphertext; the decryptions above prove it was encrypted only
            // once.
            Assert.NotEqual("second-pw", dopo[1]);

            var terza = new COpzioni();
            terza.LeggiOpzioni();
            Assert.Equal(new[] { psw, "second-pw" }, terza.t_serv.Rows.Cast<DataRow>().Skip(prima).Select(r => r["AKS_PASSWORD"].ToString()).ToArray());
        }

        [Fact]
        public void C_Crypta_DecryptUndoesEncrypt_OnlyWithTheKey()
        {
            var c = new C_Crypta();
            string a = c.Encrypt("password", "key-1");
            string b = c.Encrypt("password", "key-1");
            Assert.NotEqual("password", a);
            Assert.NotEqual(a, b); // a new IV each time
            Assert.Equal("password", c.Decrypt(a, "key-1"));
            Assert.Equal("password", c.Decrypt(b, "key-1"));
            // With the wrong key Decrypt returns a different string instead of throwing.
            Assert.NotEqual("password", c.Decrypt(a, "key-2"));
            // An empty password survives the round trip as an empty string.
            Assert.Equal("", c.Decrypt(c.Encrypt("", "key-1"), "key-1"));
            // The key that COpzioni uses is the program's own resource.
            var copz = new COpzioni();
            Assert.Equal("àèì €", copz.DeCriptaPassword(copz.CriptaPassword("àèì €")));
        }

        [Fact]
        public void SavingServersFails_ErrorReachesCaller_PasswordsStayPlain()
        {
            var copz = new COpzioni();
            copz.LeggiOpzioni();
            DataRow mio = NuovoServer(copz, TestEnv.DavUrl, TestEnv.DavUser, "pw-1");
            // Saved first, so this row is in the file before the failing save.
            copz.SalvaOpzioni();
            // Server 1 is deleted meanwhile by another start of the program, and here too.
            using (var altra = new SQLiteConnection("Data Source=" + DbFile))
            {
                altra.Open();
                // Removed outside copz, so copz's DELETE later matches no row.
                new SQLiteCommand("DELETE FROM AKS_SERVER WHERE AKS_ID=1", altra).ExecuteNonQuery();
            }
            copz.t_serv.Rows[0].Delete();
            // The DataAdapter throws DBConcurrencyException when a DELETE touches no rows.
            // SalvaOpzioni must not swallow it.
            Assert.Throws<DBConcurrencyException>(() => copz.SalvaOpzioni());
            // The in-memory password must be plain even though the save stopped partway.
            Assert.Equal("pw-1", mio["AKS_PASSWORD"]);
        }

        // ---- the options database: index and queue ----------------------------------------

        /// <summary>Adds a folder pair (local folder loc) as the options window saves it; returns its id.</summary>
        static int NuovaCartella(COpzioni copz, string loc)
        {
            DataRow r = copz.t_cartelle.NewRow();
            r["AKC_CCLOUD"] = "/cloud";
            r["AKC_CLOC"] = loc;
            r["AKC_TIPOSYNC"] = "UD";
            // Server 1 exists in every new database.
            r["AKC_S_ID"] = 1;
            r["AKC_PAUSA"] = false;
            copz.t_cartelle.Rows.Add(r);
            copz.SalvaOpzioni();
            // Read again so the row carries the AK_ID the database gave it. The largest id is the
            // pair just added.
            copz.LeggiOpzioni();
            return copz.t_cartelle.Rows.Cast<DataRow>().Max(x => Convert.ToInt32(x["AK_ID"]));
        }

        [Fact]
        public void Index_FileSeenFirstOnTheServer_SeenAgainNewer_MarkedForUpdate()
        {
            var copz = new COpzioni();
            copz.LeggiOpzioni();
            int id = NuovaCartella(copz, TestEnv.NewDir("core-loc"));
            // The same folder the pair's AKC_CCLOUD holds.
            copz.g_pref = "/cloud";
            DateTime d = new DateTime(2024, 5, 6, 7, 8, 9);
            DataRow r = copz.AggiungiFile(id, "C", "F", "/cloud/a.txt", d, 5);
            // Reset so that only the next call can turn it to "S".
            r["AKF_AGGIORNARE"] = "N";
            // The same path seen again updates the row it already has instead of adding one.
            Assert.Same(r, copz.AggiungiFile(id, "C", "F", "/cloud/a.txt", d.AddMinutes(1), 6));
            Assert.Equal("S", r["AKF_AGGIORNARE"]);
            Assert.Equal(6L, Convert.ToInt64(r["AKF_DIMD"]));
        }

        [Fact]
        public void Index_FolderRemovedByAPathWithSlashes_ItsFilesGoToo()
        {
            var copz = new COpzioni();
            copz.LeggiOpzioni();
            string loc = TestEnv.NewDir("core-loc");
            int id = NuovaCartella(copz, loc);
            DateTime d = DateTime.Now.AddHours(-1);
            copz.AggiungiFile(id, "L", "C", loc + "\\sub\\dir", d, 0);
            copz.AggiungiFile(id, "L", "F", loc + "\\sub\\dir\\f.txt", d, 3);
            copz.AggiungiFile(id, "L", "F", loc + "\\altro.txt", d, 3);
            // The path mixes '\' and '/', and must still match the entries stored with '\'.
            copz.EliminaFile(id, loc + "\\sub/dir");
            // Deleted rows stay in the table until changes are accepted, so they are left out
            // here.
            Assert.Equal(new[] { "altro.txt" }, copz.t_files.Rows.Cast<DataRow>().Where(x => x.RowState != DataRowState.Deleted).Select(x => x["AKF_FILE"].ToString()));
        }

        [Fact]
        public void Queue_MoveRequest_BothPathsStoredRelative()
        {
            var copz = new COpzioni();
            copz.LeggiOpzioni();
            string loc = TestEnv.NewDir("core-loc");
            int id = NuovaCartella(copz, loc);
            // Old and new path share one value, split by the marker. Each half loses the loc
            // prefix.
            copz.AggiungiTrasferimento(id, "M", "F", loc + "\\vecchio.txt{[@SOLMEREN]}" + loc + "\\nuovo.txt", 1);
            // Read from the file, so the request must be written at once, not only queued in
            // memory.
            Assert.Equal(new[] { "vecchio.txt{[@SOLMEREN]}nuovo.txt" }, DalFile("SELECT AKT_FILE FROM AKT_TRASF WHERE AKT_UD='M'"));
        }

        // ---- licence -----------------------------------------------------------------------

        [Fact]
        public void LicenceServer_RefusesEveryCall()
        {
            var ds = new DS_SOLMEREN();
            var ta = new GardeLin.DS_SOLMERENTableAdapters.AK_INSTALLAZIONITableAdapter();
            // Every call needs the licence server, which does not answer, so each one throws.
            Assert.ThrowsAny<Exception>(() => ta.FillByCPU(ds.AK_INSTALLAZIONI, "cpu"));
            Assert.ThrowsAny<Exception>(() => ta.FillByCpuLic(ds.AK_INSTALLAZIONI, Guid.NewGuid()));
            Assert.ThrowsAny<Exception>(() => ta.DeleteLicenzaAttivata(Guid.NewGuid()));
            var row = ds.AK_INSTALLAZIONI.NewAK_INSTALLAZIONIRow();
            row.CPUID = "cpu";
            row.LICENZA = Guid.NewGuid().ToString();
            ds.AK_INSTALLAZIONI.AddAK_INSTALLAZIONIRow(row);
            Assert.ThrowsAny<Exception>(() => ta.Update(ds.AK_INSTALLAZIONI));
            var tt = new GardeLin.DS_SOLMERENTableAdapters.AKT_TICKETSTableAdapter();
            Assert.ThrowsAny<Exception>(() => tt.Fill(ds.AKT_TICKETS));
            Assert.ThrowsAny<Exception>(() => tt.FillByAdmin(ds.AKT_TICKETS));
            var tam = new GardeLin.DS_SOLMERENTableAdapters.TableAdapterManager { AK_INSTALLAZIONITableAdapter = ta };
            Assert.ThrowsAny<Exception>(() => tam.UpdateAll(ds));

            // F_ModificaLoc's check (F_AttivaDORSATO.CheckSOLMEREN) finds no licence: still free.
            var fatt = new F_AttivaDORSATO("");
            // With no licence found, the check reports the program as free.
            Assert.True(fatt.CheckSOLMEREN(1, DateTime.MinValue, true, "http://127.0.0.1/", "u", 7));
            fatt.Dispose();
        }

        [Fact]
        public void b_attiva_OpensF_AttivaDORSATO_ActivationRefused_ProgramStaysFree()
        {
            string msg01 = Res.GetString("FAtt.msg01");
            string msg02 = Res.GetString("FAtt.msg02");
            string update = Res.GetString("Sync.Msg03");
            string chiave = Guid.NewGuid().ToString();
            F_Sync sync = null;
            F_AttivaDORSATO vista = null;
            bool vistaAttiva = false, campiVuoti = false, ancoraAperta = false;
            // One step per tick. Each step waits until what the step before caused has been seen.
            int passo = 0;
            var errori = new List<string>();

            TestEnv.Sta(() =>
            {
                var t = new Timer { Interval = 200 };
                t.Tick += (s, e) =>
                {
                    try
                    {
                        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                        {
                            if (f.GetType().Name == "MessageBoxForm")
                            {
                                string txt = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f).ToString();
                                msgs.Add(txt);
                                // No to the update question keeps the program running. Yes would
                                // close it.
                                f.DialogResult = txt == update ? DialogResult.No : DialogResult.Yes;
                            }
                        }
                        if (sync == null)
                            sync = Application.OpenForms.OfType<F_Sync>().FirstOrDefault();
                        // F_Sync has loaded once it has started its folders' sync loops.
                        if (sync == null || Campo<object>(sync, "x_cc") == null)
                            return;
                        var att = Application.OpenForms.OfType<F_AttivaDORSATO>().FirstOrDefault();
                        switch (passo)
                        {
                            case 0:
                                // The free program: no Pro in the title, ticket button hidden.
                                if (!Campo<COpzioni>(sync, "copz").g_freeversion)
                                    errori.Add("licensed at start");
                                passo = 1;
                                // Posted, so this tick returns before the click runs and later
                                // ticks can handle what the click opens.
                                sync.BeginInvoke(new Action(() => Campo<BarItem>(sync, "b_attiva").PerformClick()));
                                break;
                            case 1:
                                if (att == null || !att.Visible)
                                    return;
                                vistaAttiva = true;
                                vista = att;
                                campiVuoti = Campo<TextEdit>(att, "t_licenza").Text == "" && Campo<BarItem>(att, "b_ok").Enabled;
                                passo = 2;
                                // No key: refused.
                                att.BeginInvoke(new Action(() => Campo<BarItem>(att, "b_ok").PerformClick()));
                                break;
                            case 2:
                                if (!msgs.Contains(msg01))
                                    return;
                                passo = 3;
                                // A well-formed key: the licence server does not answer, refused.
                                Campo<TextEdit>(att, "t_licenza").Text = chiave;
                                Campo<TextEdit>(att, "t_mail").Text = "user@example.org";
                                att.BeginInvoke(new Action(() => Campo<BarItem>(att, "b_ok").PerformClick()));
                                break;
                            case 3:
                                if (!msgs.Contains(msg02))
                                    return;
                                // Recorded before b_exit closes the window.
                                ancoraAperta = att != null && att.Visible;
                                passo = 4;
                                if (att != null)
                                    att.BeginInvoke(new Action(() => Campo<BarItem>(att, "b_exit").PerformClick()));
                                break;
                            case 4:
                                // A closed form leaves OpenForms, so null means F_AttivaDORSATO is
                                // gone.
                                if (att != null)
                                    return;
                                passo = 5;
                                // A dialog left undisposed is finalized later, which Mono's forms do not survive.
                                vista?.Dispose();
                                sync.Close();
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        errori.Add(ex.ToString());
                        // Jumps to the closing step, so Application.Run ends instead of waiting
                        // out the 180 s limit.
                        passo = 4;
                    }
                };
                t.Start();
                // As Program's Main starts it with no argument (Main itself then ends the process, so not called here).
                Application.Run(new F_Sync());
                t.Stop();
            }, 180000);

            Assert.Empty(errori);
            Assert.True(vistaAttiva, "F_AttivaDORSATO did not open; messages: " + string.Join(" | ", msgs));
            Assert.True(campiVuoti, "no licence read from the server, so the fields are empty and activation is offered");
            Assert.Contains(msg01, msgs);
            Assert.Contains(msg02, msgs);
            Assert.DoesNotContain(Res.GetString("FAtt_msg04"), msgs); // "activation completed" never shown
            Assert.True(ancoraAperta, "a refused activation leaves the window open");

            // The program stays free.
            var copz = Campo<COpzioni>(sync, "copz");
            Assert.True(copz.g_freeversion);
            Assert.Equal(1000, copz.MAXFILES);
            Assert.DoesNotContain("Pro", sync.Text);
            Assert.Equal(BarItemVisibility.Never, Campo<BarItem>(sync, "b_ticket").Visibility);
            Assert.DoesNotMatch("^Pro ", Campo<BarItem>(sync, "b_attiva").Caption);
            // Read from the file too, apart from the program.
            Assert.Equal(new[] { "True" }, DalFile("SELECT AK_VALORE FROM AK_PARAMETRI WHERE AK_ID=1100"));
            var riletta = new COpzioni();
            riletta.LeggiOpzioni();
            Assert.True(riletta.g_freeversion);
        }
    }
}
