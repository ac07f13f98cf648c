using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The servers that .ci/servers.sh starts, and small helpers shared by the tests.</summary>
    public static class TestEnv
    {
        public static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;

        // WebDAV server (rclone serve webdav): URL, folder on disk behind it, credentials.
        public static string DavUrl => Env("DAV_URL", "http://127.0.0.1:8081/");
        public static string DavDir => Env("DAV_DIR", "/tmp/ci-srv/dav");
        public static string DavUser => Env("DAV_USER", "gardelin");
        public static string DavPass => Env("DAV_PASS", "gardelin");

        // Update server of MiteVex: http://updates.example/ serves UpdDir, ftp://updates.example/files/ serves FtpDir.
        public static string UpdDir => Env("UPD_DIR", "/tmp/ci-srv/ftp/files");
        public static string FtpDir => Env("FTP_DIR", "/tmp/ci-srv/ftphome/files");

        public static string BinDir => Path.GetDirectoryName(typeof(TestEnv).Assembly.Location);

        /// <summary>A new empty folder under the system's temp folder.</summary>
        public static string NewDir(string name)
        {
            string d = Path.Combine(Path.GetTempPath(), "t-" + name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Runs a program of the build under Mono in a folder and waits for it to end.</summary>
        public static Process RunExe(string exe, string args, string workDir, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
            };
            var p = Process.Start(psi);
            if (!p.WaitForExit(timeoutMs)) { try { p.Kill(); } catch { } throw new TimeoutException(exe + " " + args); }
            return p;
        }

        /// <summary>Runs an action on a new STA thread (as WinForms wants) and rethrows what it throws.</summary>
        public static void Sta(Action a, int timeoutMs = 120000)
        {
            Exception err = null;
            var t = new Thread(() => { try { a(); } catch (Exception e) { err = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.IsBackground = true;
            t.Start();
            if (!t.Join(timeoutMs)) throw new TimeoutException("STA action");
            if (err != null) throw new Exception("STA action failed", err);
        }

        /// <summary>Waits until cond is true, pumping WinForms messages; false on timeout.</summary>
        public static bool WaitFor(Func<bool> cond, int timeoutMs = 30000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                if (cond()) return true;
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            return cond();
        }
    }
}
