using System;
using System.Windows.Forms;

namespace GardeLin
{
    static class Program
    {
        /// <summary>
        /// No argument or /S: the main window (F_Sync), as RiavviaDORSATO(false) restarts it.
        /// /O: the options (F_Opzioni) first, as RiavviaDORSATO(true) restarts it, then F_Sync.
        /// /R: registers the URL protocol, as F_ModificaLoc.RegistraApp starts it.
        /// Anything else: the file URL that F_ModificaLoc opens (the protocol's command line
        /// "exe %1"), optionally followed by the mode (/M, /V, P, p), the file id and the user.
        /// The trailing N that RiavviaDORSATO adds for a licensed copy changes nothing.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string arg = args.Length > 0 ? args[0] : "/S";
            switch (arg.ToUpperInvariant())
            {
                case "/S":
                    break;
                case "/O":
                    var copz = new COpzioni();
                    copz.LeggiOpzioni();
                    var fo = new F_Opzioni();
                    fo.copz = copz;
                    fo.ShowDialog();
                    break;
                case "/R":
                    new F_ModificaLoc().RegistraApp();
                    Environment.Exit(0); // as at the end of Main
                    return;
                default:
                    var fm = new F_ModificaLoc();
                    fm.g_file = arg;
                    if (args.Length > 1) fm.g_tipomod = args[1];
                    if (args.Length > 2) fm.g_fileID = args[2];
                    if (args.Length > 3) fm.g_ext_utente = args[3];
                    Application.Run(fm);
                    return;
            }
            Application.Run(new F_Sync());
            // Mono's own end of the process aborts the threads still running and waits for them: a folder's sync
            // waiting for a WebDAV answer kept it alive for ever, an abort in the timers' thread failed it. Exit ends it now.
            Environment.Exit(0);
        }
    }
}
