using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using GardeLin;
using Xunit;

namespace Tests
{
    /// <summary>
    /// F_ModificaLoc: one file of the WebDAV server opened from its URL, as Program.Main
    /// starts it (mono GardeLin.exe URL MODE), or created as Main creates it where a test must type
    /// or read the window.
    /// The desktop's opener is a script named xdg-open first on PATH: it logs the file it gets and,
    /// when OPENER_EDIT is set, changes it.
    /// </summary>
    public class FModificaLocTests
    {
        static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        static readonly string CredFile = Path.Combine(AppData, "DORSATO", "DorsatoCred.txt");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, fake
        /// opener and opened.txt.
        /// </summary>
        readonly string work = TestEnv.NewDir("modloc");

        static FModificaLocTests()
        {
            // RegistraApp writes HKEY_CLASSES_ROOT, which Mono keeps in its machine store (/etc/mono/registry
            // unless MONO_REGISTRY_PATH says otherwise): a folder of this run instead.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", TestEnv.NewDir("registry"));
        }

        public FModificaLocTests()
        {
            Directory.CreateDirectory(Path.Combine(work, "bin"));
            string opener = Path.Combine(work, "bin", "xdg-open");
            // The opener appends the path it gets to opened.txt. With OPENER_EDIT set, it waits a
            // second and then appends that text to the file. For example, "riga1\n" becomes
            // "riga1\nriga2\n".
            File.WriteAllText(opener, "#!/bin/sh\necho \"$1\" >> \"" + Path.Combine(work, "opened.txt") + "\"\n" +
                "if [ -n \"$OPENER_EDIT\" ]; then sleep 1; echo \"$OPENER_EDIT\" >> \"$1\"; fi\n");
            // The script must be executable before any test starts the app. Waiting for chmod
            // ensures this.
            Process.Start("chmod", "+x \"" + opener + "\"").WaitForExit();
        }

        /// <summary>A file put on the WebDAV server (through it, as rclone caches its folders), in this helper's folder; returns its URL.</summary>
        static string OnServer(string name, string text)
        {
            // The status is never checked, so a MKCOL on a folder that already exists costs
            // nothing.
            Dav("MKCOL", "modloc/", null);
            Dav("PUT", "modloc/" + name, text);
            return TestEnv.DavUrl + "modloc/" + name;
        }

        static string ServerText(string name) => Dav("GET", "modloc/" + name, null);

        static string Dav(string method, string path, string body)
        {
            using (var c = new HttpClient())
            {
                var rq = new HttpRequestMessage(new HttpMethod(method), TestEnv.DavUrl + path);
                rq.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(TestEnv.DavUser + ":" + TestEnv.DavPass)));
                if (body != null) rq.Content = new StringContent(body);
                // The body is returned whatever the status, so a failed request gives an error
                // page rather than an exception.
                return c.SendAsync(rq).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Eight hex characters of a fresh GUID, for example "f3a9c01b.txt", so tests never share a
        /// server file or a local copy.
        /// </summary>
        static string NewName(string ext) => "f" + Guid.NewGuid().ToString("N").Substring(0, 8) + ext;

        /// <summary>Credentials stored as the credentials panel stores them.</summary>
        static void StoreCred(string user, string pwd) =>
            TestEnv.Sta(() => { using (var f = new F_ModificaLoc()) f.SalvaCred("", user, pwd); });

        /// <summary>
        /// Empty until the opener has run once. The tests wait on this.
        /// </summary>
        string Opened() => File.Exists(Path.Combine(work, "opened.txt")) ? File.ReadAllText(Path.Combine(work, "opened.txt")) : "";

        /// <summary>mono GardeLin.exe ARGS with the fake opener on PATH; returns the exit code.</summary>
        int RunGardeLin(string args, string registry = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(TestEnv.BinDir, "GardeLin.exe") + "\" " + args)
            {
                WorkingDirectory = work,
                UseShellExecute = false,
            };
            // The fake opener's folder goes first so it wins over any real xdg-open.
            psi.EnvironmentVariables["PATH"] = Path.Combine(work, "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
            // Only /R needs its own registry. Otherwise the child inherits the folder set by the
            // static constructor.
            if (registry != null) psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (var p = Process.Start(psi))
            {
                // A window left open would hang the run, so after 120 s the process is killed and
                // the test fails.
                if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException("GardeLin.exe " + args); }
                return p.ExitCode;
            }
        }

        /// <summary>
        /// A wrong field name makes GetField return null, and the call then throws.
        /// </summary>
        static T Get<T>(F_ModificaLoc f, string field) =>
            (T)typeof(F_ModificaLoc).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

        [Fact]
        public void View_DownloadsReadOnly_Opens_ClosesAfter_ServerUnchanged()
        {
            StoreCred(TestEnv.DavUser, TestEnv.DavPass);
            string name = NewName(".txt");
            string url = OnServer(name, "originale");
            Assert.Equal(0, RunGardeLin("\"" + url + "\" /V"));
            // The local copy goes to LocalApplicationData under the server file's name.
            string local = Path.Combine(AppData, name);
            Assert.Equal(local, Opened().Trim());
            // In /V mode the copy is read-only, and the server text below stays as it was.
            Assert.True(File.GetAttributes(local).HasFlag(FileAttributes.ReadOnly));
            Assert.Equal("originale", File.ReadAllText(local));
            Assert.Equal("originale", ServerText(name));
        }

        [Fact]
        public void Modify_ChangeMadeInTheOpenedFile_ReachesTheServer_LockErrorShown()
        {
            StoreCred(TestEnv.DavUser, TestEnv.DavPass);
            string name = NewName(".txt");
            string url = OnServer(name, "riga1\n");
            string ml = null, path = Environment.GetEnvironmentVariable("PATH");
            // The form runs in this process, so the opener is found through this process's PATH
            // and environment.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(work, "bin") + ":" + path);
            Environment.SetEnvironmentVariable("OPENER_EDIT", "riga2");
            try
            {
                TestEnv.Sta(() =>
                {
                    var fm = new F_ModificaLoc { g_file = url, g_tipomod = "/M" };
                    // l_ml is read on FormClosed, while the controls still exist.
                    fm.FormClosed += (s, e) => ml = Get<Control>(fm, "l_ml").Text;
                    fm.Show();
                    Assert.True(TestEnv.WaitFor(() => fm.IsDisposed, 100000));
                });
            }
            finally
            {
                // Both are restored in finally so the fake opener and the edit don't leak into
                // other tests.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("OPENER_EDIT", null);
            }
            Assert.Equal(Path.Combine(AppData, name), Opened().Trim());
            // A message starting with the unlock error is required, and the change must still be
            // on the server.
            Assert.StartsWith(" /unlock /M Error= ", ml);
            Assert.Equal("riga1\nriga2\n", ServerText(name));
        }

        [Fact]
        public void Modify_ServerRefusesTheUpload_ErrorShown()
        {
            StoreCred(TestEnv.DavUser, TestEnv.DavPass);
            // The test uses a folder of its own, so deleting it touches no other test's files.
            string dir = "modloc-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "/", name = NewName(".txt");
            Dav("MKCOL", dir, null);
            Dav("PUT", dir + name, "riga1\n");
            string msg = null, path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.Combine(work, "bin") + ":" + path);
            Environment.SetEnvironmentVariable("OPENER_EDIT", "riga2");
            try
            {
                TestEnv.Sta(() =>
                {
                    var fm = new F_ModificaLoc { g_file = TestEnv.DavUrl + dir + name, g_tipomod = "/M" };
                    fm.Show();
                    // The folder goes from the server while the file is open: the PUT of the change gets 404.
                    Assert.True(TestEnv.WaitFor(() => Opened() != "", 60000));
                    Dav("DELETE", dir, null);
                    Form mb = null;
                    // The wait also ends if the form closes. NotNull then fails, because no error
                    // box was shown.
                    Assert.True(TestEnv.WaitFor(() => fm.IsDisposed ||
                        (mb = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null, 100000));
                    Assert.NotNull(mb);
                    msg = mb.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mb).ToString();
                    // The box is answered through BeginInvoke so its result is set on the UI
                    // thread.
                    mb.BeginInvoke(new MethodInvoker(() => mb.DialogResult = DialogResult.OK));
                    Assert.True(TestEnv.WaitFor(() => fm.IsDisposed, 30000));
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("OPENER_EDIT", null);
            }
            Assert.StartsWith("Impossibile trasferire file su Zalvilix: ", msg);
        }

        [Fact]
        public void CredentialsOnly_SavesEncrypted_ClosesWindow_NextStartReadsThem()
        {
            // With no credentials file, the first window starts with empty fields.
            if (File.Exists(CredFile)) File.Delete(CredFile);
            string url = OnServer(NewName(".txt"), "x");
            TestEnv.Sta(() =>
            {
                var fm = new F_ModificaLoc { g_file = url, g_tipomod = "P" };
                fm.Show();
                Assert.True(TestEnv.WaitFor(() => Get<Control>(fm, "gc_par").Visible));
                Get<Control>(fm, "t_user").Text = "utente1";
                Get<Control>(fm, "t_psw").Text = "segreta1";
                Get<Button>(fm, "sb_test").PerformClick();
                Assert.True(TestEnv.WaitFor(() => fm.IsDisposed, 5000));
            });
            string[] righe = File.ReadAllLines(CredFile);
            Assert.Equal("utente1", righe[1]);
            Assert.NotEqual("segreta1", righe[2]);
            Assert.Equal("segreta1", new COpzioni().DeCriptaPassword(righe[2]));

            TestEnv.Sta(() =>
            {
                var fm = new F_ModificaLoc { g_file = url, g_tipomod = "P" };
                fm.Show();
                Assert.True(TestEnv.WaitFor(() => Get<Control>(fm, "gc_par").Visible));
                Assert.Equal("utente1", Get<Control>(fm, "t_user").Text);
                Assert.Equal("segreta1", Get<Control>(fm, "t_psw").Text);
                Get<Button>(fm, "sb_cancel").PerformClick();
                // Cancel disposes at once, with no wait.
                Assert.True(fm.IsDisposed);
            });
        }

        /// <summary>
        /// An executable type is refused even with the right password. A .txt with the wrong
        /// password is refused by the server. Either way the window stays open asking for
        /// credentials, and no local copy is made.
        /// </summary>
        [Theory]
        [InlineData(".exe", "gardelin", " Tipo di file non consentito: ")]
        [InlineData(".scr", "gardelin", " Tipo di file non consentito: ")]
        [InlineData(".txt", "sbagliata", " Response not successful: ")]
        public void Refused_ExecutableOrWrongPassword_WithItsMessage_NothingOpened(string ext, string pwd, string msg)
        {
            StoreCred(TestEnv.DavUser, pwd);
            string name = NewName(ext);
            string url = OnServer(name, "contenuto");
            TestEnv.Sta(() =>
            {
                var fm = new F_ModificaLoc { g_file = url, g_tipomod = "/M" };
                fm.Show();
                var l_msg = Get<Control>(fm, "l_msg");
                Assert.True(TestEnv.WaitFor(() => l_msg.Text.StartsWith("Inserisci le credenziali")));
                Assert.StartsWith(msg, Get<Control>(fm, "l_ml").Text);
                Assert.False(fm.IsDisposed);
                fm.Close();
            });
            Assert.False(File.Exists(Path.Combine(AppData, name)));
        }

        [Fact]
        public void Register_WritesTheUrlProtocolKey()
        {
            // A fresh registry folder, so only the keys written by /R are found.
            string reg = TestEnv.NewDir("registry");
            Assert.Equal(0, RunGardeLin("/R", registry: reg));
            // Mono keeps each key as a folder holding a values.xml.
            string key = Path.Combine(reg, "ClassesRoot", "launchabkclient");
            Assert.Contains("URL:abkclient", File.ReadAllText(Path.Combine(key, "values.xml")));
            Assert.Contains("URL Protocol", File.ReadAllText(Path.Combine(key, "values.xml")));
            Assert.Contains("%1", File.ReadAllText(Path.Combine(key, "shell", "open", "command", "values.xml")));
        }
    }
}
