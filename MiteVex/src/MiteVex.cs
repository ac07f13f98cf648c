using System;
using System.Net;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;

namespace MiteVex
{
    /// <summary>
    /// This is an updater. On start it refreshes its own exe. It then reads MiteVex.par, or uses
    /// defaults, and applies the directives in the config file fetched from wbase. Last, it may
    /// start a module. Relative paths resolve against the current directory, which /P: moves to the
    /// exe's folder.
    /// </summary>
    public class MiteVex : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label l_msg;
        /// <summary>
        /// wbase and fbase must end in "/", because paths are appended directly, as in wbase +
        /// "app/MiteVex.exe".
        /// </summary>
        string wbase = "http://updates.example/";
        string fbase = "ftp://updates.example/files/";
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// This is set by the first WriteLog call, so the header line is written once per run.
        /// </summary>
        bool fl_log = false;
        /// <summary>
        /// True only during a newcopy= directive. While it is set, both downloaders skip any file
        /// that already exists locally, whatever its date.
        /// </summary>
        bool fl_solonuovi = false;
        /// <summary>
        /// Holds a process name from the third line of MiteVex.par or from arg[4]. It stays empty
        /// until Elabora runs, so the self-update in Load never kills a process.
        /// </summary>
        string programma = "";
        string g_modulo = "";

        public MiteVex()
        {
            InitializeComponent();
        }

        private void MiteVex_Load(object sender, System.EventArgs e)
        {
            try
            {
                WriteLog("MiteVex Start " + Environment.CommandLine);
                Hide();
                // The count includes this process, so more than one means another copy is already
                // running, and this one closes.
                System.Diagnostics.Process[] l_process = System.Diagnostics.Process.GetProcessesByName("MiteVex");
                if (l_process.Length > 1)
                {
                    WriteLog("MiteVex già attivo ");
                    Close();
                    return;
                }
                // When a binw copy exists, that copy is updated instead. Both paths are relative
                // to the starting directory, because /P: has not changed it yet.
                if ( File.Exists("binw\\MiteVex.exe"))
                {
                    // A result of 1 means a newer exe was placed. This instance closes, and the
                    // new exe is not started here.
                    if (CheckUpdate(wbase + "app/MiteVex.exe", "binw\\MiteVex.exe", true) == 1)
                    {
                        WriteLog("Check Update - Installata nuova versione");
                        Close();
                        return;
                    }
                }
                else
                {
                    if (CheckUpdate(wbase + "app/MiteVex.exe", "MiteVex.exe", true) == 1)
                    {
                        WriteLog("Check Update - Installata nuova versione");
                        Close();
                        return;
                    }
                }


              
            }
            catch (Exception err)
            {
            }
            // arg[0] is the exe path, arg[1] the mode, and arg[2] optionally /P: followed by the
            // module path.
            string[] arg;
            arg = Environment.GetCommandLineArgs();
            if (arg.Length > 2)
            {
                if (arg[2].StartsWith("/P:"))
                {
                    // Only the file name is kept and later started from the exe's folder. For
                    // example, "/P:C:\x\prog.exe" keeps "prog.exe".
                    g_modulo = arg[2].Substring(3);
                    string l_dir = Path.GetDirectoryName(arg[0]);
                    g_modulo = Path.GetFileName(g_modulo);
                    WriteLog("Imposto cartella: " + l_dir + " Modulo: " + g_modulo);
                    Environment.CurrentDirectory = l_dir;
                }
            }
            if (arg.Length > 1)
            {
                try
                {
                    // Mode 0 updates at once, hidden, and then starts the module. Mode 1 shows the
                    // window and waits for the timer. Any other value, including a non-number,
                    // stays hidden and also waits for the timer.
                    int fl = Convert.ToInt32(arg[1]);
                    if (fl == 0)
                    {
                        this.Hide();
                        Elabora();
                        AvviaModulo();
                        return;
                    }
                    else if (fl == 1)
                    {
                        Show();
                    }
                }
                catch
                {
                }
            }

            // The timer fires once, 1000 ms later, and runs the update after Load has finished.
            timer1.Enabled = true;


        }

        void AvviaModulo()
        {
            // An empty module name means nothing is started.
            if ( g_modulo != "" )
                   Process.Start(g_modulo);
        }

        /// <summary>
        /// Returns 1 when the remote file was newer and was placed, and 0 when it is not newer or
        /// the server does not answer. Returns -2 when Download3 did not return 1, and -1 on any
        /// other error. "Newer" means the Last-Modified time is later than the local write time.
        /// </summary>
        int CheckUpdate(string w_file, string l_file_destinazione, bool rinomina)
        {


            HttpWebRequest wd = (HttpWebRequest)WebRequest.Create(w_file);
            HttpWebResponse w1 = null;
            DateTime w_date;
            DateTime l_date;
            try
            {
                w1 = (HttpWebResponse)wd.GetResponse();
            }
            catch (Exception)
            {
                return 0;
            }
            w_date = w1.LastModified;
            // For a missing local file, GetLastWriteTime gives a time far in the past, so any
            // remote file counts as newer.
            l_date = File.GetLastWriteTime(l_file_destinazione);
            w1.Close();

            if (w_date > l_date)
            {
                try
                {

                    try
                    {
                        // With rinomina, the current file is kept as name.bak and any older .bak
                        // is replaced; without it, the file is deleted. Failures here are ignored,
                        // because Download3 moves an existing file aside itself.
                        if (rinomina)
                        {
                            String file_appoggio = Path.Combine(Path.GetDirectoryName(l_file_destinazione), Path.GetFileNameWithoutExtension(l_file_destinazione) + ".bak");
                            File.Delete(file_appoggio);
                            File.Move(l_file_destinazione, file_appoggio);
                        }
                        else
                        {
                            File.Delete(l_file_destinazione);
                        }
                    }
                    catch (Exception erre)
                    {
                    }


                    // solonuovo is 0 here because the dates were already compared above.
                    if (Download3(w_file, System.Environment.CurrentDirectory + "\\" + l_file_destinazione, 0) == 1)
                    {
                        // Stamping the remote time makes the next check find the dates equal and
                        // skip the download.
                        System.IO.File.SetLastWriteTime(l_file_destinazione, w_date);
                        return 1;
                    }
                    else
                    {
                        return -2;
                    }
                }
                catch (Exception err)
                {
                    return -1;
                }
            }
            else return 0;
        }



        /// <summary>
        /// Fetches fr over HTTP into aa.tmp in the current directory, then moves it to fl. Returns
        /// 1 when placed. Returns 0 when skipped, either because fl_solonuovi is set and fl exists,
        /// or because solonuovo is 1 and the remote file is not newer. Returns -3 on a transfer or
        /// move failure, and -1 otherwise. Both downloaders use the same aa.tmp, so only one may
        /// run at a time.
        /// </summary>
        public int Download3(string fr, string fl,int solonuovo)
        {
            byte[] buffer = new byte[100000000];
            int letti = 0;


            string fl_appoggio = "aa.tmp";

            if (fl_solonuovi)
            {
                if (File.Exists(fl))
                    return 0;
            }

            int l_mess = 0;
            int l_dim = 0;
            try
            {
                FileStream fs_appoggio = null;
                try
                {
                    HttpWebRequest w1 = (HttpWebRequest)WebRequest.Create(fr);

                    HttpWebResponse w3 = (HttpWebResponse)w1.GetResponse();
                    DateTime w_date = w3.LastModified;


                    if (solonuovo == 1)
                    {
                        if (File.Exists(fl))
                        {
                            DateTime l_time = File.GetLastWriteTime(fl);
                            if (w_date <= l_time)
                            {
                                w3.Close();
                                return 0;
                            }
                        }
                    }


                    l_msg.Text = "Download " + fl;
                    Application.DoEvents();
                    WriteLog("Http: " + fl);

                    fs_appoggio = new FileStream(fl_appoggio, FileMode.Create);
                    Stream w_stream = w3.GetResponseStream();

                    {
                        do
                        {
                            letti = w_stream.Read(buffer, 0, buffer.Length);
                            l_dim = (l_dim + letti);
                            // The UI is pumped once per further million bytes. For example, after
                            // 2,500,000 bytes l_mess is 2, so the next pump comes at 3,000,000.
                            if (l_dim / 1000000 > l_mess)
                            {
                                l_mess = l_dim / 1000000;
                                Application.DoEvents();

                            }
                            if (letti != 0)
                            {
                                fs_appoggio.Write(buffer, 0, letti);
                            }
                        } while (!(letti <= 0));
                        fs_appoggio.Close();
                        w3.Close();
                        // File.Move does not overwrite, so an existing fl is first renamed to its
                        // base name plus ".AU" and the time from year to minute. Two updates of
                        // one file within the same minute produce the same name.
                        if (File.Exists(fl))
                        {
                            string l_file_spostamento = Path.GetDirectoryName(fl) + "\\" + Path.GetFileNameWithoutExtension(fl) + "." + DateTime.Now.ToString("AUyyyyMMddHHmm");
                            try
                            {
                                File.Move(fl, l_file_spostamento);
                            }
                            catch (Exception err)
                            {
                                // The old file may be held open by the program. The first process
                                // named programma is killed and the move is tried once more.
                                if (programma != "")
                                {
                                    Process[] l_processi = Process.GetProcessesByName(programma);
                                    if (l_processi.Length != 0)
                                    {
                                        l_processi[0].Kill();
                                    }

                                    try
                                    {
                                        File.Move(fl, l_file_spostamento);
                                    }
                                    catch (Exception ert)
                                    {
                                        WriteLog("Errore in Download3. File.Move " + fl + " > " + l_file_spostamento +
                                                        " Err:" + err.Message);
                                        return -3;
                                    }
                                }
                                else
                                {
                                    WriteLog("Errore in Download3. File.Move " + fl + " > " + l_file_spostamento + " Err:" + err.Message);
                                    return -3;
                                }
                            }
                        }
                        
                        try
                        {
                            File.Move(fl_appoggio, fl);
                            // The remote time stamp lets later date checks skip this file.
                            File.SetLastWriteTime(fl, w_date);
                            return 1;
                        }
                        catch (Exception err)
                        {
                            WriteLog("Errore in Download3. File.Move 4 " + fl_appoggio + " > " + fl + " Err:" + err.Message);
                            return -3;
                        }
                    }
                }
                catch (Exception x)
                {

                    // That one HResult is left out of the log; the result is still -3.
                    if (x.HResult.ToString("X") != "80131509")
                        WriteLog("Errore in Download3. err2 " + x.HResult.ToString("X") + x.Message + " File Remoto: " + fr);
                    // Closing releases aa.tmp for the next download, which recreates it.
                    if (fs_appoggio != null) fs_appoggio.Close();

                    return -3;
                }

            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The FTP counterpart of Download3, using cred. MDTM reads the date first, and a second
        /// request downloads only when needed. Returns 0 whether the file was replaced, skipped or
        /// failed; returns -1 only when an exception escapes the inner handler.
        /// </summary>
        public int Download_ftp(string fr, string fl, int solonuovo, ICredentials cred)
        {
            byte[] buffer = new byte[100000000];
            int letti = 0;


            string fl_appoggio = "aa.tmp";

            if (fl_solonuovi)
            {
                if (File.Exists(fl))
                    return 0;
            }
            



            int l_mess = 0;
            int l_dim = 0;
            try
            {
                FileStream fs_appoggio = null;
                try
                {
                    FtpWebRequest w1 = (FtpWebRequest)WebRequest.Create(fr);
                    w1.Method = "MDTM";
                    w1.Credentials = cred;
                    FtpWebResponse w3 = (FtpWebResponse)w1.GetResponse();
                    DateTime w_date = w3.LastModified;
                    w3.Close();

                    FtpWebRequest w1b = (FtpWebRequest)WebRequest.Create(fr);
                    w1b.Credentials = cred;


                    if (solonuovo == 1)
                    {
                        if (File.Exists(fl))
                        {
                            DateTime l_time = File.GetLastWriteTime(fl);
                            if (w_date <= l_time)
                            {
                                return 0;
                            }
                        }
                    }
                    FtpWebResponse resp = (FtpWebResponse)w1b.GetResponse();


                    l_msg.Text = "Download " + fl;
                    Application.DoEvents();
                    WriteLog("Ftp : " + fl);

                    fs_appoggio = new FileStream(fl_appoggio, FileMode.Create);
                    Stream w_stream = resp.GetResponseStream();

                    {
                        do
                        {
                            letti = w_stream.Read(buffer, 0, buffer.Length);
                            l_dim = (l_dim + letti);
                            if (l_dim / 1000000 > l_mess)
                            {
                                l_mess = l_dim / 1000000;
                                Application.DoEvents();

                            }
                            if (letti != 0)
                            {
                                fs_appoggio.Write(buffer, 0, letti);
                            }
                        } while (!(letti <= 0));
                        fs_appoggio.Close();
                        resp.Close();

                        string l_file_spostamento = Path.GetDirectoryName(fl) + "\\" + Path.GetFileNameWithoutExtension(fl) + "." + DateTime.Now.ToString("AUyyyyMMddHHmm");
                        if ( File.Exists(fl))
                        {
                            // Unlike Download3, a leftover name from the same minute is deleted
                            // first.
                            if (File.Exists(l_file_spostamento))
                            {
                                File.Delete(l_file_spostamento);
                            }

                            try
                            {
                                File.Move(fl, l_file_spostamento);
                            }
                            catch ( Exception err)
                            {
                                WriteLog("Errore in Download_ftp. File.Move " + fl + " > " + l_file_spostamento + " Err:"+ err.Message);
                                return -3;
                            }
                        }

                        try
                        {
                            File.Move(fl_appoggio, fl);
                            File.SetLastWriteTime(fl, w_date);
                        }
                        catch (Exception err)
                        {
                            WriteLog("Errore in Download_ftp. File.Move 4 " + fl_appoggio + " > " + fl + " Err:" + err.Message);
                            // Puts the old file back under fl when the new one cannot be placed.
                            // If fl did not exist, this move throws and ends in the handler below.
                            File.Move(l_file_spostamento, fl);
                        }
                    }
                }
                catch (Exception x)
                {
                    WriteLog("Errore in Download_ftp. err2 " + x.Message);
                    if (fs_appoggio != null) fs_appoggio.Close();
                }

            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        private void MiteVex_Shown(object sender, EventArgs e)
        {


        }

        /// <summary>
        /// Lists remote folder cartella with NLST and the filter, then fetches each trimmed,
        /// non-blank name into cartella_locale under the current directory. An error logs and ends
        /// the listing.
        /// </summary>
        void DownloadDir(string cartella, string cartella_locale, string filtro)
        {
            try
            {


                FtpWebRequest w1 = (FtpWebRequest)WebRequest.Create(fbase + "/" + cartella + "/" + filtro);
                w1.Method = "NLST";
                l_msg.Text = "Verifico Cartella " + cartella;
                Application.DoEvents();

                w1.Credentials = new NetworkCredential(Properties.Settings.Default.ftp_user, Properties.Settings.Default.ftp_psw);


                FtpWebResponse response = (FtpWebResponse)w1.GetResponse();



                StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.Default);
                List<string> l_risposta = new List<string>();

                string riga = sr.ReadLine();
                while (riga != null)
                {
                    l_risposta.Add(riga.Trim());
                    riga = sr.ReadLine();
                }
                sr.Close();
                response.Close();

                string nomefile = "";
                for (int i = 0; i < l_risposta.Count; i++)
                {
                    nomefile = l_risposta[i];
                    if (nomefile.Trim() != "")
                    {
                        // Any result other than 1, including 0 for a file already current, goes on
                        // to FTP, whose own date check skips unchanged files.
                        if (Download3(wbase + cartella + "/" + nomefile, Environment.CurrentDirectory + "\\" + cartella_locale + "\\" + nomefile, 1) != 1)
                        {
                            Download_ftp(fbase + cartella + "/" + nomefile, Environment.CurrentDirectory + "\\" + cartella_locale + "\\" + nomefile, 1, w1.Credentials);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                WriteLog("Errore in DownloadDir " + cartella + " Err:" + err.Message);
            }
        }

        private void timer1_Tick(object sender, System.EventArgs e)
        {
            // The timer is disabled first because Elabora pumps messages with DoEvents, and
            // another Tick would start it again.
            timer1.Enabled = false;
            Elabora();
            AvviaModulo();
        }


        /// <summary>
        /// The path is relative, so after /P: the log goes under the exe's folder. The writer is
        /// opened and closed for each message.
        /// </summary>
        void WriteLog(string m)
        {
            if (!Directory.Exists("log"))
                Directory.CreateDirectory("log");

            StreamWriter l_log = new StreamWriter("log\\mitevex.log", true);
            if (!fl_log)
            {
                fl_log = true;
                l_log.WriteLine("");
                l_log.WriteLine("--- MiteVex --- " + DateTime.Now.ToString("dd/MM/yyyy") + " -------------------------------------");
            }

            l_log.WriteLine(DateTime.Now.ToString("yy/MM/dd HH:mm:ss") + " " + m);
            l_log.Close();
        }
        /// <summary>
        /// "." means the current directory, and other names are relative to it. The filter is a
        /// GetFiles pattern covering the top folder only, and a failed delete throws to the caller.
        /// </summary>
        void EliminaDaCartella(string cartella, string filtro)
        {
            string wcar = "";
            if (cartella == ".")
                wcar = Environment.CurrentDirectory;
            else
                wcar = Environment.CurrentDirectory + "\\" + cartella;
            string[] files = Directory.GetFiles(wcar, filtro);
            for (int i = 0; i < files.Length; i++)
            {
                System.IO.File.Delete(files[i]);
                WriteLog(" - Eliminato file: " + files[i]);
            }
        }

        /// <summary>
        /// MiteVex.par holds one entry per line: the remote folder (ending in "/"), the config
        /// file, the program name and the batch file; the last two may be missing. Without the
        /// file, app/wap/ and wap.txt apply. An empty folder or config name closes the form.
        /// </summary>
        void Elabora()
        {
            string cartella = "";
            string fileconfig = "";
            string filebatch = "";

            string[] arg = Environment.GetCommandLineArgs();


            if (arg.Length < 99)
            {
                string p_file = "MiteVex.par";
                if (File.Exists(p_file))
                {
                    StreamReader file_par = new StreamReader(p_file);
                    cartella = file_par.ReadLine();
                    fileconfig = file_par.ReadLine();
                    try
                    {
                        programma = file_par.ReadLine();
                    }
                    catch (Exception errx)
                    {
                    }

                    try
                    {
                        filebatch = file_par.ReadLine();
                    }
                    catch (Exception errx)
                    {
                    }

                    file_par.Close();
                }
                else
                {
                    cartella = "app/wap/";
                    fileconfig = "wap.txt";
                }
                if (string.IsNullOrEmpty(cartella) || string.IsNullOrEmpty(fileconfig))
                {
                    Close();
                    return;
                }
            }
            else
            {
                if (!arg[2].StartsWith("/P:"))
                {
                    cartella = arg[2];
                    fileconfig = arg[3];
                    if (arg.Length > 4)
                    {
                        programma = arg[4];
                        g_modulo = cartella + "\\" + programma;
                    }
                }

            }






            int result = 0;




            try
            {
                // The config file is kept in the current directory under its own name and is
                // replaced only when the remote copy is newer.
                result = CheckUpdate(wbase + cartella + fileconfig, fileconfig, false);
            }
            catch (Exception err)
            {
                WriteLog("wbase: " + wbase + " cartella: " + cartella + " file: " + fileconfig);
                MessageBox.Show("Errore in CheckUpdate 1: " + err.Message);
            }
            string linea = "";
            result = 1;
            if (result == 1)
            {
                l_msg.Text = "ATTENDERE: Aggiornamento in corso!";
                l_msg.BackColor = System.Drawing.Color.LightSeaGreen;
                Application.DoEvents();

                // Pass 0 reads the config file. Pass 1 reads the batch file only when the par file
                // named one; a null or empty name ends the loop.
                for (int k = 0; k < 2; k++)
                {
                    if (k == 1 && filebatch == null)
                    {
                        break;
                    }
                    if (k == 1 && filebatch == "")
                    {
                        break;
                    }
                    if (k == 1 && filebatch != "")
                    {
                        fileconfig = filebatch;
                        try
                        {
                            result = CheckUpdate(wbase + cartella + fileconfig, fileconfig, false);
                        }
                        catch (Exception err1)
                        {
                            MessageBox.Show("Errore " + err1.Message + " in download file: " + fileconfig);
                        }
                    }
                    // A config file that is neither local nor downloaded is skipped.
                    if (!File.Exists(fileconfig))
                        continue;
                    StreamReader sr_config = new StreamReader(fileconfig);

                    // Each line is one directive. Prefixes are case-sensitive, and unrecognised
                    // lines are ignored. Directives written with ";" need both parts.
                    while ((linea = sr_config.ReadLine()) != null)
                    {
                        if (linea.StartsWith("dir="))
                        {
                            if (!Directory.Exists(linea.Substring(4)))
                                Directory.CreateDirectory(linea.Substring(4));
                        }
                        if (linea.StartsWith("start="))
                        {
                            // start=exe starts exe. start=proc;link starts the desktop link only
                            // when at most one process named proc exists.
                            string[] pezzi = linea.Substring(6).Split(';');

                            if (pezzi.Length == 1)
                            {
                                Process.Start(pezzi[0]);
                            }
                            else
                            {
                                System.Diagnostics.Process[] l_processo = System.Diagnostics.Process.GetProcessesByName(pezzi[0]);
                                if (l_processo.Length <= 1)
                                {
                                    string MyDesktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                                    MessageBox.Show("Start: " + MyDesktopPath + "\\" + pezzi[1]);
                                    Process.Start(MyDesktopPath + "\\" + pezzi[1]);
                                }

                            }
                        }
                        if (linea.StartsWith("copy="))
                        {
                            string[] pezzi = linea.Substring(5).Split(';');
                            // copy=sub;filter mirrors remote cartella+sub into local sub,
                            // replacing files whose remote copy is newer.
                            DownloadDir(cartella + pezzi[0], pezzi[0], pezzi[1]);
                        }
                        if (linea.StartsWith("newcopy="))
                        {
                            string[] pezzi = linea.Substring(8).Split(';');
                            // newcopy fetches only files missing locally. "." means the remote
                            // base folder goes into the current directory.
                            fl_solonuovi = true;
                            if (pezzi[0] != ".")
                                DownloadDir(cartella + pezzi[0], pezzi[0], pezzi[1]);
                            else
                                DownloadDir(cartella, pezzi[0], pezzi[1]);
                            fl_solonuovi = false;
                        }
                        if (linea.StartsWith("REMOVE="))
                        {
                            string[] pezzi = linea.Substring(7).Split(';');
                            EliminaDaCartella(pezzi[0], pezzi[1]);
                        }
                        if (linea.StartsWith("zip="))
                        {
                            // The archive is downloaded on every run with no date check, extracted
                            // over the current directory, and then deleted.
                            string filezip = linea.Substring(4);
                            if (Download3(wbase + cartella + filezip, filezip, 0) == 1)
                            {

                                ZipArchive archive = ZipFile.OpenRead(filezip);
                                // The trailing separator stops a sibling folder that shares the
                                // prefix from passing. With current directory C:\w, the prefix is
                                // C:\w\, so C:\w2\f is rejected.
                                string l_cartella = Path.GetFullPath(".").TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

                                foreach (ZipArchiveEntry entry in archive.Entries)
                                {
                                    string l_file = "";
                                    try
                                    {
                                        // A name GetFullPath cannot take leaves l_file empty,
                                        // which fails the prefix test, so the entry is skipped.
                                        l_file = Path.GetFullPath(entry.FullName.Replace('\\', '/'));
                                    }
                                    catch (Exception errp)
                                    {
                                    }
                                    if (!l_file.StartsWith(l_cartella))
                                    {
                                        WriteLog("Errore in zip. Percorso non valido: " + entry.FullName);
                                        continue;
                                    }
                                    try
                                    {
                                        // When overwriting fails, the existing file is moved to
                                        // .bak, replacing any older .bak, and extraction is tried
                                        // again.
                                        entry.ExtractToFile(l_file, true);
                                    }
                                    catch (Exception errz)
                                    {
                                        try
                                        {
                                            File.Delete(l_file + ".bak");
                                            File.Move(l_file, l_file + ".bak");
                                            entry.ExtractToFile(l_file, true);
                                        }
                                        catch (Exception errzz)
                                        {
                                            WriteLog("Errore in zip. " + entry.FullName + " Err:" + errzz.Message);
                                        }
                                    }
                                }
                                archive.Dispose();
                                File.Delete(filezip);
                            }
                        }
                    }
                    sr_config.Close();
                }
            }

            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MiteVex));
            this.l_msg = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // l_msg
            // 
            this.l_msg.Location = new System.Drawing.Point(12, 9);
            this.l_msg.Name = "l_msg";
            this.l_msg.Size = new System.Drawing.Size(517, 34);
            this.l_msg.TabIndex = 0;
            this.l_msg.Text = "Controllo Aggiornamenti";
            this.l_msg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MiteVex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(541, 60);
            this.Controls.Add(this.l_msg);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MiteVex";
            this.Text = "Aggiornamento";
            this.Load += new System.EventHandler(this.MiteVex_Load);
            this.Shown += new System.EventHandler(this.MiteVex_Shown);
            this.ResumeLayout(false);
        }
    }
}
