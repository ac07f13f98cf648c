using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Tests
{
    /// <summary>MiteVex as Program.Main starts it (mono MiteVex.exe ...), against the update server of .ci/servers.sh.</summary>
    public class MiteVexTests
    {
        readonly string work = TestEnv.NewDir("mitevex");

        /// <summary>
        /// Server folders are shared by all tests, so what an earlier test served under app is
        /// cleared first; the exe and the assemblies it loads are copied into a fresh work folder
        /// so each run updates only there.
        /// </summary>
        public MiteVexTests()
        {
            foreach (var d in new[] { TestEnv.UpdDir, TestEnv.FtpDir })
                if (Directory.Exists(Path.Combine(d, "app"))) Directory.Delete(Path.Combine(d, "app"), true);
            foreach (var f in new[] { "MiteVex.exe", "MiteVex.exe.config", "System.Resources.Extensions.dll", "System.Memory.dll",
                                      "System.Buffers.dll", "System.Runtime.CompilerServices.Unsafe.dll", "System.Numerics.Vectors.dll" })
                File.Copy(Path.Combine(TestEnv.BinDir, f), Path.Combine(work, f));
            File.SetLastWriteTime(Path.Combine(work, "MiteVex.exe"), DateTime.Now.AddMinutes(-5));
        }

        /// <summary>A file on the update server: over HTTP (wbase), in the FTP folder (fbase), or both.</summary>
        static void Serve(string rel, string text, bool http = true, bool ftp = true, DateTime? date = null)
        {
            // A root left null by its flag is skipped; with both flags false nothing is written.
            foreach (var root in new[] { http ? TestEnv.UpdDir : null, ftp ? TestEnv.FtpDir : null })
            {
                if (root == null) continue;
                string p = Path.Combine(root, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(p));
                File.WriteAllText(p, text);
                // The default time is an hour before today's midnight, i.e. yesterday at 23:00;
                // the update test checks that the copied file keeps exactly this time.
                File.SetLastWriteTime(p, date ?? DateTime.Today.AddHours(-1));
            }
        }

        string Local(string rel) => Path.Combine(work, rel);
        string Log() => File.ReadAllText(Local("log/mitevex.log"));

        /// <summary>
        /// Written only under UpdDir, so the archive is reachable over HTTP alone; each entry holds
        /// "zip " plus its name, e.g. "zip sub/z2.txt".
        /// </summary>
        static void ServeZip(string rel, params string[] entries)
        {
            string p = Path.Combine(TestEnv.UpdDir, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(p));
            using (var z = ZipFile.Open(p, ZipArchiveMode.Create))
                foreach (var e in entries)
                    using (var w = new StreamWriter(z.CreateEntry(e).Open())) w.Write("zip " + e);
        }

        static void WriteScript(string path)
        {
            // The script marks its run with started-<name>.txt beside itself, whatever the working
            // directory it is started from.
            File.WriteAllText(path, "#!/bin/sh\necho started > \"$(dirname \"$0\")/started-$(basename \"$0\").txt\"\n");
            // WriteAllText gives no execute bit, and the start line has to run the script.
            System.Diagnostics.Process.Start("/bin/chmod", "+x " + path).WaitForExit();
        }

        [Theory]
        [InlineData("")]
        [InlineData("1")]
        public void UpdateRun_CarriesOutEveryLineOfTheConfigFile(string arg)
        {
            // missing.zip is never served, yet the run must still exit 0; f.dll exists only in the
            // FTP folder and c.txt does not match *.dll.
            Serve("app/wap/wap.txt", "dir=bin\ndir=data/more\ncopy=bin;*.dll\nnewcopy=data;*.dat\nREMOVE=.;*.old\n" +
                                     "zip=pack.zip\nzip=missing.zip\nstart=prog.sh\n");
            Serve("app/wap/bin/a.dll", "a");
            Serve("app/wap/bin/b.dll", "b");
            Serve("app/wap/bin/c.txt", "c");
            Serve("app/wap/bin/f.dll", "f over ftp", http: false);
            Serve("app/wap/data/x.dat", "x");
            Serve("app/wap/data/y.dat", "y new");
            ServeZip("app/wap/pack.zip", "z1.txt", "sub/z2.txt");
            Directory.CreateDirectory(Local("sub"));
            Directory.CreateDirectory(Local("data"));
            // An existing file that newcopy must leave as it is.
            File.WriteAllText(Local("data/y.dat"), "y old");
            File.WriteAllText(Local("one.old"), "");
            File.WriteAllText(Local("two.old"), "");
            WriteScript(Local("prog.sh"));

            // MiteVex ends before the started program has to finish, hence the wait below.
            var p = TestEnv.RunExe(Local("MiteVex.exe"), arg, work);

            Assert.Equal(0, p.ExitCode);
            Assert.True(Directory.Exists(Local("data/more")));
            Assert.Equal("a", File.ReadAllText(Local("bin/a.dll")));
            Assert.Equal("b", File.ReadAllText(Local("bin/b.dll")));
            Assert.Equal("f over ftp", File.ReadAllText(Local("bin/f.dll")));
            Assert.False(File.Exists(Local("bin/c.txt")));
            Assert.Equal(File.GetLastWriteTime(Path.Combine(TestEnv.UpdDir, "app/wap/bin/a.dll")), File.GetLastWriteTime(Local("bin/a.dll")));
            Assert.Equal("x", File.ReadAllText(Local("data/x.dat")));
            Assert.Equal("y old", File.ReadAllText(Local("data/y.dat")));
            Assert.False(File.Exists(Local("one.old")) || File.Exists(Local("two.old")));
            Assert.Equal("zip z1.txt", File.ReadAllText(Local("z1.txt")));
            Assert.Equal("zip sub/z2.txt", File.ReadAllText(Local("sub/z2.txt")));
            Assert.False(File.Exists(Local("pack.zip")));
            Assert.True(TestEnv.WaitFor(() => File.Exists(Local("started-prog.sh.txt")), 5000));
            string log = Log();
            // Logged paths use backslash separators, and the tests expect exactly that form.
            Assert.Contains("Http: " + work + "\\bin\\a.dll", log);
            Assert.Contains("Ftp : " + work + "\\bin\\f.dll", log);
            Assert.Contains("Eliminato file", log);
        }

        [Fact]
        public void SilentRun_WithProgram_UpdatesInItsFolderThenStartsIt()
        {
            // The first line is the server folder and the others are config files; the empty line
            // does not stop reading, since batch.txt still creates extra.
            File.WriteAllText(Local("MiteVex.par"), "app/gl/\ngl.txt\n\nbatch.txt\n");
            Serve("app/gl/gl.txt", "dir=lib\ncopy=lib;*.dll\n");
            Serve("app/gl/batch.txt", "dir=extra\n");
            Serve("app/gl/lib/g1.dll", "g1");
            Serve("app/gl/lib/g2.dll", "g2");
            WriteScript(Local("prog.sh"));
            // The caller's folder differs from the exe's: updating and starting happen in the
            // exe's folder with only the file name of /P, while the log goes under the caller's
            // folder.
            string elsewhere = TestEnv.NewDir("caller");

            var p = TestEnv.RunExe(Local("MiteVex.exe"), "0 /P:/some/where/prog.sh", elsewhere);

            Assert.Equal(0, p.ExitCode);
            Assert.Equal("g1", File.ReadAllText(Local("lib/g1.dll")));
            Assert.Equal("g2", File.ReadAllText(Local("lib/g2.dll")));
            Assert.True(Directory.Exists(Local("extra")));
            Assert.True(TestEnv.WaitFor(() => File.Exists(Local("started-prog.sh.txt")), 5000));
            Assert.Contains("Imposto cartella: " + work + " Modulo: prog.sh", File.ReadAllText(Path.Combine(elsewhere, "log/mitevex.log")));
        }

        [Fact]
        public void EmptyParLine_NothingIsUpdated_ButTheProgramStillStarts()
        {
            // With no server folder on the first line, nothing is updated even though wap.txt is
            // served.
            File.WriteAllText(Local("MiteVex.par"), "\ngl.txt\n");
            Serve("app/wap/wap.txt", "dir=bin\n");
            WriteScript(Local("prog.sh"));

            var p = TestEnv.RunExe(Local("MiteVex.exe"), "0 /P:prog.sh", work);

            Assert.Equal(0, p.ExitCode);
            Assert.False(Directory.Exists(Local("bin")));
            Assert.True(TestEnv.WaitFor(() => File.Exists(Local("started-prog.sh.txt")), 5000));
        }

        [Fact]
        public void ConfigDownloadFails_NothingIsUpdated_ButTheProgramStillStarts()
        {
            // gl.txt is not on the server, so downloading the config fails.
            File.WriteAllText(Local("MiteVex.par"), "app/gl/\ngl.txt\n");
            WriteScript(Local("prog.sh"));

            var p = TestEnv.RunExe(Local("MiteVex.exe"), "0 /P:prog.sh", work);

            Assert.Equal(0, p.ExitCode);
            Assert.True(TestEnv.WaitFor(() => File.Exists(Local("started-prog.sh.txt")), 5000));
        }

        [Fact]
        public void SelfUpdate_NewerExeOnServer_IsInstalledAndOldKeptAsBak()
        {
            byte[] old = File.ReadAllBytes(Local("MiteVex.exe"));
            // Served over HTTP only, and dated tomorrow so it is newer than the local exe.
            Serve("app/MiteVex.exe", "new version", ftp: false, date: DateTime.Today.AddDays(1));
            Serve("app/wap/wap.txt", "dir=bin\n");

            var p = TestEnv.RunExe(Local("MiteVex.exe"), "", work);

            Assert.Equal(0, p.ExitCode);
            Assert.Equal("new version", File.ReadAllText(Local("MiteVex.exe")));
            Assert.Equal(old, File.ReadAllBytes(Local("MiteVex.bak")));
            // After installing itself, this run does not go on with wap.txt.
            Assert.False(Directory.Exists(Local("bin")));
            Assert.Contains("Installata nuova versione", Log());
        }
    }
}
