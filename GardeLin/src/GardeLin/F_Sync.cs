/*
 * Main window of a sync client. On load it refuses to run a second copy, offers an update, reads
 * options through the shared COpzioni instance, binds the log and folder grids, and refreshes the
 * license state against a remote installation table. It then starts one task per non-paused
 * folder, and each task constructs a CCartella. A named-pipe server on a background task receives
 * status lines, applies them to the folder grid on the UI thread, and periodically rechecks for
 * untransferred files. A 2-second timer re-reads the log while the window is not minimized.
 * Closing sets copz.g_reset and cancels the shared token, which the pipe loop and the worker loop
 * both watch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using EldaTo;

using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;

namespace GardeLin
{
    public class F_Sync : RibbonForm
    {
        public static System.Resources.ResourceManager rm;
        /// <summary>
        /// Receives copz in F_Sync_Load; the worker loop in bw1_DoWork calls its Init, so copz must
        /// be set before that loop runs.
        /// </summary>
        private CWDSyncLib wds = new CWDSyncLib();
        /// <summary>
        /// Options and database state shared by load, the timer, the pipe handler, the dialogs, and
        /// every CCartella built in AvviaSincronizzazioni.
        /// </summary>
        private COpzioni copz = new COpzioni();
        /// <summary>
        /// Cancelled only in F_Sync_FormClosing; its token disposes the pipe stream and ends the
        /// bw1_DoWork loop.
        /// </summary>
        private CancellationTokenSource source = new CancellationTokenSource();
        /// <summary>
        /// Built by CercaHDUSB as processor id, baseboard serial and C: volume serial joined by
        /// '*', and used as the key for the installation record and for activation.
        /// </summary>
        public string g_processorID = "";
        /// <summary>
        /// While true, closing asks for confirmation; paths that close on their own (second copy,
        /// update, restart) clear it first.
        /// </summary>
        bool avvisauscita = true;
        /// <summary>
        /// Set to 0 by Ctrl+F12 in F_Sync_KeyUp.
        /// </summary>
        int g_livellolog = 1;
        public string networkPath = "https://demo.cloud-host.example/remote.php/dav/files/demo-user/";
        /// <summary>
        /// Read from the MapDriveUser and MapDrivePassword app settings; used only by
        /// b_mapdrive_ItemClick.
        /// </summary>
        System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(System.Configuration.ConfigurationManager.AppSettings["MapDriveUser"], System.Configuration.ConfigurationManager.AppSettings["MapDrivePassword"]);
        public string myNetworkPath = String.Empty;
        /// <summary>
        /// Sized to all folder rows, but only the first slots, one per started folder, are filled;
        /// the rest stay null.
        /// </summary>
        CCartella[] g_cc;
        /// <summary>
        /// Kept in step with g_cc: slot n holds the task that constructs g_cc[n].
        /// </summary>
        Task[] x_cc;
        /// <summary>
        /// AK_ID of the folder row focused at the last timer tick.
        /// </summary>
        int g_oldcart;
        /// <summary>
        /// Time of the last error check run from the pipe handler; MinValue makes the first
        /// received status line trigger a check.
        /// </summary>
        System.DateTime g_checkerrori = DateTime.MinValue;

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private DevExpress.XtraBars.BarButtonItem b_exit;
        private DevExpress.XtraBars.BarButtonItem b_test;
        private DevExpress.XtraGrid.GridControl gc_eventi;
        private DevExpress.XtraGrid.Views.Grid.GridView gv_eventi;
        private System.Windows.Forms.Timer timer1;
        private DevExpress.XtraBars.BarButtonItem b_mapdrive;
        private DevExpress.XtraBars.BarButtonItem b_opzioni;
        private DevExpress.XtraBars.PopupMenu popupMenu1;
        private System.Windows.Forms.NotifyIcon aknot;
        private DevExpress.XtraBars.BarButtonItem b_apri;
        private System.ComponentModel.BackgroundWorker bw1;
        private DevExpress.XtraBars.BarStaticItem bs_stato;
        private DevExpress.XtraBars.BarButtonItem b_vislog;
        private DevExpress.XtraBars.BarButtonItem b_pause;
        private DS_SOLMEREN dS_SOLMEREN;
        private System.Windows.Forms.BindingSource aKINSTALLAZIONIBindingSource;
        private GardeLin.DS_SOLMERENTableAdapters.AK_INSTALLAZIONITableAdapter aK_INSTALLAZIONITableAdapter;
        private DevExpress.XtraBars.BarStaticItem bs_completa;
        private DevExpress.XtraBars.BarButtonItem b_clear;
        private DevExpress.XtraBars.BarButtonItem b_aggiorna;
        private DevExpress.XtraBars.BarButtonItem b_ticket;
        private DevExpress.XtraBars.BarButtonItem b_attiva;
        private DevExpress.XtraBars.BarStaticItem bs_last;
        private DevExpress.XtraGrid.GridControl gc_cartelle;
        private DevExpress.XtraGrid.Views.Grid.GridView gv_cartelle;
        private DevExpress.XtraBars.BarButtonItem b_errori;

        /// <summary>
        /// The pipe server starts here, before Load, so it listens while the update check and
        /// option reading run; any failure is shown in a message box and construction still
        /// completes.
        /// </summary>
        public F_Sync()
        {
            try
            {
                InitializeComponent();
                StartNPServer();

            }
            catch (Exception e)
            {
                MessageBox.Show("Error in starting program: " + e.Message);
            }
        }

        private void F_Sync_Load(object sender, EventArgs e)
        {
            // check if another copy of the application is already running
            if (System.Diagnostics.Process.GetProcessesByName("DORSATOWebDAV").Length > 1)
            {
                // More than one process with that name means another copy besides this one is
                // running; exit then skips the confirmation.
                XtraMessageBox.Show(GardeLin.Properties.Resources.Sync_Msg01);
                avvisauscita = false;
                this.Close();
                return;
            }
            // check update
            b_aggiorna.Visibility = BarItemVisibility.Never;
            // The update button stays hidden unless CheckUpdate finds a newer remote file.
            CheckUpdate(sender, e);
            if (IsDisposed)
            {
                // closed for the update: no folder starts. Left minimized, Mono's Show would ask the closed window for its handle
                this.WindowState = FormWindowState.Normal;
                return;
            }
            // read options
            bool f = copz.LeggiOpzioni();
            // Unreadable options end the application before any grid is bound or folder started.
            if (!f)
            {
                this.Close();
                Application.Exit();
                return;
            }

            // The worker's library needs the options before its Init runs.
            wds.copz = copz;
            this.Text = "DORSATO WebDAV Client - Ver. " + Application.ProductVersion;
            // Leggo log
            copz.LeggiLogDaVisualizzare(1, 0, 1);
            gc_eventi.DataSource = copz.t_logdv;
            copz.LeggiCartelleDaVisualizzare(1);
            gc_cartelle.DataSource = copz.t_cartelledv;
            // Column 0 and IdState stay in the data source because the pipe handler reads AK_ID
            // and writes IdState.
            gv_cartelle.Columns[0].Visible = false;
            gv_cartelle.Columns["IdState"].Visible = false;
            gv_cartelle.BestFitColumns(true);
            // With no log columns the method returns here, which also skips the license check, the
            // folder start and the error check below.
            if (gv_eventi.Columns.Count == 0)
            {
                return;
            }
            // Columns are addressed by position in the log table: 0 id, 1 timestamp, 2 type, 3 and
            // 9 descriptions, 4 note, 10 size, 11 speed; the VisibleIndex calls place 9, 10 and 11
            // between the first description and the note.
            gv_eventi.Columns[0].Visible = false;
            gv_eventi.Columns[1].DisplayFormat.FormatType = FormatType.DateTime;
            gv_eventi.Columns[1].DisplayFormat.FormatString = "G";
            gv_eventi.Columns[1].MaxWidth = 150;
            gv_eventi.Columns[1].Caption = "TimeStamp";
            gv_eventi.Columns[2].Caption = "Tipo";
            gv_eventi.Columns[2].MaxWidth = 100;
            gv_eventi.Columns[3].Caption = "Descrizione 1";
            gv_eventi.Columns[4].Caption = "Note";

            gv_eventi.Columns["AKL_GRAVITA"].Visible = false;
            gv_eventi.Columns["AKL_TIPOVIS"].Visible = false;
            gv_eventi.Columns["AKL_VIS"].Visible = false;
            gv_eventi.Columns["AKL_C_ID"].Visible = false;
            gv_eventi.Columns[9].Caption = "Descrizione 2";
            gv_eventi.Columns[9].VisibleIndex = 3;
            gv_eventi.Columns[10].Caption = "Dim";
            gv_eventi.Columns[10].VisibleIndex = 4;
            gv_eventi.Columns[10].AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            gv_eventi.Columns[11].Caption = "Vel";
            gv_eventi.Columns[11].VisibleIndex = 5;
            gv_eventi.Columns[11].AppearanceCell.TextOptions.HAlignment = HorzAlignment.Far;
            gv_eventi.Columns[4].VisibleIndex = 6;
            b_ticket.Visibility = BarItemVisibility.Never; ;

            // Argument 0 lets the check skip the remote lookup when the last verification is under
            // a day old.
            CheckSOLMEREN(0);
            if (!copz.g_freeversion)
            {
                this.Text = this.Text + " - Pro";
                try
                {
                    // Expiry comes from DATASCAD of the first installation row; a missing row or a
                    // non-date value falls back to the plain caption.
                    b_attiva.Caption = "Pro expires on " + Convert.ToDateTime(dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["DATASCAD"]).ToString("dd/MM/yy");
                } catch (Exception ex)
                {
                    b_attiva.Caption = "Pro license";
                }
                b_ticket.Visibility = BarItemVisibility.Always; ;
            }
            // Folders start only after the license state is settled, so each CCartella sees the
            // final g_freeversion.
            AvviaSincronizzazioni();
            ControllaErrori();
        }
        /// <summary>
        /// Once the errors button is shown this returns at once, since nothing here hides it again;
        /// otherwise one or more untransferred files make it visible, and the table is disposed
        /// either way.
        /// </summary>
        private void ControllaErrori ()
        {
            if (b_errori.Visibility == BarItemVisibility.Always)
                return;
            // conto errori non attraverso NP
            DataTable dt;
            dt= copz.ElencoFilesNonTrasferiti();
            if (dt != null && dt.Rows.Count > 0)
                b_errori.Visibility = BarItemVisibility.Always;
            if (dt != null)
                dt.Dispose();
        }
        /// <summary>
        /// Parameter 1100 stores the free-version flag and 1101 the last verification date. The
        /// first run seeds the date one month back, so the lookup proceeds and the 8-day rule first
        /// marks the copy as free. Only a non-empty LICENZA then turns Pro on. A forza of 1
        /// bypasses the one-day skip.
        /// </summary>
        private void CheckSOLMEREN ( int forza)
        {

            try
            {
                DataRow dr;
                dr = copz.t_par.Rows.Find(1100);
                if (dr == null)
                {
                    copz.AggiornaPar(1100, copz.g_freeversion.ToString(), "Freever");
                    copz.AggiornaPar(1101, DateTime.Now.AddMonths(-1).ToString("yyyy-MM-dd"), "Data Ultima verifica");
                    copz.LeggiOpzioni();
                    dr = copz.t_par.Rows.Find(1100);
                }
                copz.g_freeversion = System.Convert.ToBoolean(dr["AK_VALORE"]);
                dr = copz.t_par.Rows.Find(1101);
                // Example: a check dated 3 days ago with forza 0 continues (3 ≥ 1); one dated 10
                // days ago also forces the free flag before the remote lookup.
                var ts = DateTime.Now - System.Convert.ToDateTime(dr["AK_VALORE"]);
                if (ts.TotalDays < 1 && forza == 0)
                    return;
                if (ts.TotalDays > 8)
                    copz.g_freeversion = true;
                // trova la cpu
                // search cpu and hd
                CercaHDUSB(null, null);

                aK_INSTALLAZIONITableAdapter.FillByCPU(dS_SOLMEREN.AK_INSTALLAZIONI, g_processorID);
                // For an unknown machine, a row holding only CPUID is inserted, saved and then
                // re-read, so the row in memory carries what the database filled in.
                if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count == 0)
                {
                    var newRow = this.dS_SOLMEREN.AK_INSTALLAZIONI.NewAK_INSTALLAZIONIRow();
                    newRow.CPUID = g_processorID;
                    this.dS_SOLMEREN.AK_INSTALLAZIONI.AddAK_INSTALLAZIONIRow(newRow);
                    this.aK_INSTALLAZIONITableAdapter.Update(dS_SOLMEREN.AK_INSTALLAZIONI);
                    aK_INSTALLAZIONITableAdapter.FillByCPU(dS_SOLMEREN.AK_INSTALLAZIONI, g_processorID);
                }
                if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count > 0)
                {
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["DATA_UC"] = DateTime.Now;
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["URLWEBDAV"] = copz.g_server;
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["USERNAME"] = copz.g_user;
                    // The first configured server row, when present, overrides g_server and g_user
                    // in the record.
                    if (copz.t_serv.Rows.Count > 0)
                    {
                        dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["URLWEBDAV"] = copz.t_serv.Rows[0]["AKS_SERVER"];
                        dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["USERNAME"] = copz.t_serv.Rows[0]["AKS_UTENTE"];
                    }
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AK_VER"] = Application.ProductVersion.ToString();
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AK_DBVER"] = copz.g_verdb;
                    dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["AI_NOMEPC"] = Environment.MachineName;
                    this.aK_INSTALLAZIONITableAdapter.Update(dS_SOLMEREN.AK_INSTALLAZIONI);
                    // An empty LICENZA does not switch Pro off here; the flag keeps the value
                    // computed above.
                    if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]["LICENZA"].ToString() != "")
                    {
                        copz.g_freeversion = false;
                    }
                }
                // Saving today's date restarts both the one-day and the 8-day windows.
                copz.AggiornaPar(1100, copz.g_freeversion.ToString(), "Freever");
                copz.AggiornaPar(1101, DateTime.Now.ToString("yyyy-MM-dd"), "Data Ultima verifica");
            }
            catch (Exception e)
            {
                // On any failure (WMI, database, missing parameter) the stored flag is reloaded
                // and the 8-day rule applied; a failure here leaves g_freeversion as it was.
                try
                {
                    DataRow dr;
                    dr = copz.t_par.Rows.Find(1100);
                    copz.g_freeversion = System.Convert.ToBoolean(dr["AK_VALORE"]);
                    dr = copz.t_par.Rows.Find(1101);
                    var ts = DateTime.Now - System.Convert.ToDateTime(dr["AK_VALORE"]);
                    if (ts.TotalDays > 8)
                        copz.g_freeversion = true;

                }
                catch
                {

                }
            }
        }
		/// <summary>
		/// Disposes the folder tasks and drops both arrays so AvviaSincronizzazioni can rebuild
		/// them; x_cc must already exist.
		/// </summary>
		private void TerminaSincronizzazioni ()
		{
            for (int i=0; i<x_cc.Length; i++)
            {
                if (x_cc[i] != null)
                    x_cc[i].Dispose();
            }
            x_cc = null;
            g_cc = null;
        }
        private void AvviaSincronizzazioni()
        {
            // Example: pause flags false, true, false give tasks in x_cc[0] and x_cc[1] for rows 0
            // and 2, and x_cc[2] stays null.
            x_cc = new Task[copz.t_cartelle.Rows.Count];
            g_cc = new CCartella[copz.t_cartelle.Rows.Count];
            int x = 0;
            for (int i=0; i<copz.t_cartelle.Rows.Count; i++)
            {
                // A flag that cannot be converted, such as DBNull, keeps the default true, so that
                // folder is not started.
                bool pausa = true;
                try
                {
                     pausa = System.Convert.ToBoolean(copz.t_cartelle.Rows[i]["AKC_PAUSA"]);
                } 
                catch { }
                if (!pausa)
                {
                    //https://stackoverflow.com/questions/4013658/passing-integer-variables-into-lambda-expression-calls
                    int ri = i;
                    int rx = x;
                    x_cc[x] = Task.Run(() =>
                    {
                        g_cc[rx] = new CCartella(copz.t_cartelle.Rows[ri],copz);
                    }
                    );
                    // Staggers folder start-up by half a second each; this runs on the UI thread
                    // during Load.
                    Thread.Sleep(500);
                    x= x+1;
                }
                //https://stackoverflow.com/questions/19330042/how-to-pass-an-variable-to-actioninvoke-instead-of-local-variables

            }
            
        }

        private void b_exit_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.Close();
        }

        private void b_test_ItemClick(object sender, ItemClickEventArgs e)
        {
        }

        /// <summary>
        /// Runs every 2 seconds, only while the timer is enabled in the normal window state. The
        /// focused row handle is saved first and restored last because reloading the data can move
        /// focus.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            var r = gv_cartelle.FocusedRowHandle;
            // Leggo log
            if (copz.t_cartelledv.Rows.Count < 1)
                copz.LeggiCartelleDaVisualizzare(0);
            int ak_id = 0;
            try
            {
               
                ak_id = System.Convert.ToInt32(gv_cartelle.GetRowCellValue(r, "AK_ID"));
                if (ak_id != g_oldcart)
                {
                    g_oldcart = ak_id;
                }

            }
            catch
            {

            }
            copz.LeggiLogDaVisualizzare(0, 0, 1);
            // Paths of 30 characters or more are cut to their first 30, so a 45-character path
            // shows only its first 30.
            if (copz.g_lastdir.Length < 30)
                bs_last.Caption = "Check " + copz.g_lastdir;
            else
                bs_last.Caption = "Check " + copz.g_lastdir.Substring(0,30);
            gv_cartelle.FocusedRowHandle = r;
        }

        private void b_mapdrive_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Connects networkPath as a shared folder using the configured credentials and
            // copz.g_disk.
            ConnectToSharedFolder cf = new ConnectToSharedFolder(networkPath, credentials, copz.g_disk);

            string[] files = Directory.GetDirectories("K:\\");
        }

        private void F_Sync_Resize(object sender, EventArgs e)
        {
            // Minimizing moves the window to the tray and stops the refresh timer; a maximized
            // window changes neither.
            if (FormWindowState.Minimized == this.WindowState)
            {
                timer1.Enabled = false;
                aknot.Visible = true;
                this.Hide();
            }

            else if (FormWindowState.Normal == this.WindowState)
            {
                timer1.Enabled = true;
                aknot.Visible = false;
            }

        }

        private void aknot_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Visible must be set first because the minimize path hid the window.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            aknot.Visible = false; // Mono raises no Resize when the window is restored
            timer1.Enabled = true;
        }

        private void aknot_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The popup is shown only once the form has a window handle.
                if (this.IsHandleCreated)
                {
                    popupMenu1.ShowPopup(Control.MousePosition);
                }
            }

        }

        private void b_opzioni_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Options are applied by restarting the process with /O.
            RiavviaDORSATO(true);
        }

        /// <summary>
        /// Example: processor id AAA, board serial BBB and volume serial CCC give AAA*BBB*CCC. The
        /// first processor replaces the old value, so repeated calls do not keep appending.
        /// </summary>
        private void CercaHDUSB(object sender, EventArgs e)
        {
            // cerca CPU ID
            ManagementObjectSearcher searcher1 = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
            foreach (ManagementObject mo in searcher1.Get())
            {
                g_processorID = mo["ProcessorId"].ToString();
                break;
            }
            // prendi mainboard
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection collection = searcher.Get();
            string id = "";
            foreach (ManagementBaseObject mb in collection)
            {
                // When several boards are returned the last serial wins; a null serial
                // concatenates as empty text.
                id = (string)mb["SerialNumber"];
            }

            g_processorID = g_processorID + '*' + id;

            //C: drive and the lettering on the drive *can* be changed, but it is a incredibly rare occurrence. Change the 'C' to the drive letter you want to get
            string DriveLetter = "C";

            ManagementObject manageDriveC = new ManagementObject("win32_logicaldisk.deviceid=\"" + DriveLetter + ":\"");
            manageDriveC.Get();
            //Get the serial number, it is the VolumeSerialNumber
            string driveSerialNo = manageDriveC["VolumeSerialNumber"].ToString();
            g_processorID = g_processorID + '*' + driveSerialNo;
        }

        private void b_apri_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Hiding the tray icon first keeps only one way back to the window visible.
            aknot.Visible = false;
            this.Show();
            this.WindowState = FormWindowState.Normal;
            timer1.Enabled = true; // Mono raises no Resize when the window is restored
        }

        private void bw1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Init(true) runs once, then Init(false) every 2 seconds until the token is cancelled
            // or g_reset is set, reporting progress 10 each round.
            wds.Init(true);
            while (true)
            {

                if (source.Token.IsCancellationRequested || copz.g_reset)
                    break;
                System.Threading.Thread.Sleep(2000);
                wds.Init(false);
                bw1.ReportProgress(10);

            }

        }

        private void bw1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

        }

        private void ribbonControl1_Click(object sender, EventArgs e)
        {

        }

        private void F_Sync_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Confirmation is asked only when the window is visible and the close was not started
            // by the program; answering No cancels the close and nothing is stopped.
            if (avvisauscita && this.WindowState !=FormWindowState.Minimized)
            {
                if (XtraMessageBox.Show(GardeLin.Properties.Resources.Sync_Msg02, "Alert", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;

                }
            }
            // Both signals are needed: the pipe loop and the worker test g_reset, and the token
            // disposes the pipe.
            copz.g_reset = true;
            source.Cancel();
        }
        /// <summary>
        /// Compares the server's Last-Modified for the remote text file with the write time of the
        /// local file of the same name; a missing local file counts as MinValue, so any reply
        /// counts as newer. It returns false only when the server gives no response, and true
        /// otherwise, whether or not an update was offered or accepted.
        /// </summary>
        public bool CheckUpdate (object sender, EventArgs e)
        {

            bool aggiorna = false;
            var r = (HttpWebRequest)WebRequest.Create("http://www.vendor.example/app/dorsato/dorsato.txt");
            HttpWebResponse rr = null;
            try
            {
                rr = (HttpWebResponse)r.GetResponse();
            }
            catch (Exception) 
            {
               
            }
            if (rr == null)
                return false;
            var lastModified = rr.LastModified;
            rr.Close();
            System.DateTime adata = DateTime.MinValue;
            if (System.IO.File.Exists("dorsato.txt"))
                adata = System.IO.File.GetLastWriteTime("dorsato.txt");
            if (lastModified > adata)
                aggiorna = true;
            if (aggiorna)
            {
                b_aggiorna.Visibility = BarItemVisibility.Always;
                if (XtraMessageBox.Show(GardeLin.Properties.Resources.Sync_Msg03, GardeLin.Properties.Resources.msg_attenzione, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    // Declining leaves the update button visible for later.
                    return true;

                }
                // Accepting starts the updater and closes this form, which F_Sync_Load detects
                // through IsDisposed.
                b_aggiorna_ItemClick(sender, null);
            }
            return true;
        }
        /// <summary>
        /// Downloads to aa.tmp in the working directory, then replaces fl with it; it returns 0 on
        /// success and -1 if the temporary file cannot be created or the transfer fails.
        /// </summary>
        public int Download(string fr, string fl)
        {
            System.IO.FileStream aa;
            byte[] bfl = new byte[100000000];
            int byteread = 0;
            string az = "aa.tmp";
            int kb = 0;
            int kk = 0;
            try
            {
                aa = new System.IO.FileStream(az, System.IO.FileMode.Create);
            }
            catch (Exception) 
            {
                return -1;
            }
            try
            {
                HttpWebRequest r = (HttpWebRequest)WebRequest.Create(fr);
                using (HttpWebResponse response = r.GetResponse() as HttpWebResponse)
                {
                    System.IO.Stream ss2 = response.GetResponseStream();

                    do
                    {
                        byteread = ss2.Read(bfl, 0, bfl.Length);
                        kk = kk + byteread;
                        // Messages are pumped once per further million bytes: reads of 600,000 and
                        // then 600,000 bring kk to 1,200,000 and kb from 0 to 1.
                        if (kk / 1000000 > kb)
                        {
                            kb = kk / 1000000;
                            Application.DoEvents();
                        }
                        // A zero-byte read marks the end of the response stream.
                        if (byteread == 0)
                            break;
                        aa.Write(bfl, 0, byteread);
                    }
                    while (byteread > 0);
                    aa.Close();
                    if (System.IO.File.Exists(fl))
                        System.IO.File.Delete(fl);
                    System.IO.File.Move(az, fl);
                    response.Close();
                }

            }
            catch (Exception e1)
            {
                try
                {
                    aa.Close();
                }
                catch (Exception)
                {
                }
                return -1;
            }
            return 0;
        }

        private void b_vislog_ItemClick(object sender, ItemClickEventArgs e)
        {
            F_VisLogs f = new F_VisLogs();
            f.copz = copz;
            f.ShowDialog();
        }

        private void F_Sync_KeyUp(object sender, KeyEventArgs e)
        {
            // Ctrl+F12 on the form also sets the log level to 0, which the same keys on the log
            // grid do not.
            if(e.KeyCode == Keys.F12 && e.Control)
            {
                g_livellolog = 0;
                b_vislog.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            }

        }

        private void gc_eventi_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F12 && e.Control == true)
            {
                b_vislog.Visibility = DevExpress.XtraBars.BarItemVisibility.Always;
            }

        }

        private void bw1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void b_clear_ItemClick(object sender, ItemClickEventArgs e)
        {
            // g_appdata is concatenated directly with the file names, so it must end with a path
            // separator.
            copz.t_logdv.Rows.Clear();
            copz.CreaDB(3);
            copz.CreaDB(4);
            if (System.IO.File.Exists(copz.g_appdata + "gardelin.log"))
                System.IO.File.Delete(copz.g_appdata + "gardelin.log");

            if (System.IO.File.Exists(copz.g_appdata + "abctrasf.log"))
                System.IO.File.Delete(copz.g_appdata + "abctrasf.log");
        }

        private void b_aggiorna_ItemClick(object sender, ItemClickEventArgs e)
        {
            // esegue aggiornamento
            bool exitprog = true;
            // Prefers abkupdate.exe and falls back to MiteVex.exe; with neither file present
            // nothing happens.
            b_aggiorna.Visibility = BarItemVisibility.Never;
            string ab = "abkupdate.exe";
            
            if (System.IO.File.Exists("MiteVex.exe") || System.IO.File.Exists("abkupdate.exe"))
            {
                if (!System.IO.File.Exists("abkupdate.exe"))
                    ab = "MiteVex.exe";
                var ps = new System.Diagnostics.Process();
                ps.StartInfo.UseShellExecute = true;
                ps.StartInfo.FileName = ab;
                ps.StartInfo.Arguments = "0";
                // With shell execute the runas verb asks Windows for elevation.
                ps.StartInfo.Verb = "runas";
                if (exitprog)
                {
                    string ap = Application.ExecutablePath;
                    // Passes this executable's path to the updater after the "0" argument.
                    ps.StartInfo.Arguments = "0 /P:\"" +  ap + "\"";
                }
                try
                {
                    // If the start fails, for example when elevation is refused, the application
                    // keeps running.
                    ps.Start();
                } catch (Exception)
                {
                    return;
                }
                if (exitprog)
                {
                    // The form closes without confirmation so the updater can replace the files.
                    avvisauscita = false;
                    this.Close();
                    return;
                }
                ps.WaitForExit();

                this.RiavviaDORSATO(false);
            }
        }
        /// <summary>
        /// Starts a new copy of this executable, then closes this one without confirmation.
        /// Example: a Pro copy restarting silently passes "/S N"; a free copy opening options
        /// passes "/O".
        /// </summary>
        public void RiavviaDORSATO (bool opz)
        {
            string a = Application.ExecutablePath;
            string param;
            param = "/O"; // open
            if (!opz)
                param = "/S"; // silent

            if (!copz.g_freeversion)
                param = param + " " + "N";
            if (opz)
                System.Diagnostics.Process.Start(a, param);
            else
                System.Diagnostics.Process.Start(a, param);
            avvisauscita = false;
            this.Close();
        }

        private void b_attiva_ItemClick(object sender, ItemClickEventArgs e)
        {
            // attiva software
            CheckSOLMEREN(1);
            // The forced check has just rebuilt g_processorID, so the activation form gets the
            // current machine key.
            F_AttivaDORSATO f = new F_AttivaDORSATO(g_processorID);
            f.ShowDialog();
        }

        private void b_ticket_ItemClick(object sender, ItemClickEventArgs e)
        {
            // A forced check refreshes the installation row that the ticket form receives.
            CheckSOLMEREN(1);
            if (dS_SOLMEREN.AK_INSTALLAZIONI.Rows.Count == 0)
            {
                XtraMessageBox.Show("Error opening ticket: installation record not read");
                return;
            }
            F_Ticket f = new F_Ticket(copz,(DS_SOLMEREN.AK_INSTALLAZIONIRow)dS_SOLMEREN.AK_INSTALLAZIONI.Rows[0]);
            f.ShowDialog();

        }

        public void CreateMessageWithAttachment(string server)
        {

        }

        private void gv_cartelle_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {

        }
        /// <summary>
        /// Runs on a pool task and serves one client at a time under the pipe name ABKNP. Each line
        /// is marshalled to the UI thread with Invoke, which blocks this thread until the line is
        /// applied, so lines are handled in arrival order.
        /// </summary>
        private void StartNPServer()
        {
            Task.Factory
            .StartNew(() =>
            {
                var namedPipeServerStream = new NamedPipeServerStream("ABKNP");
                source.Token.Register(namedPipeServerStream.Dispose); // exit (source.Cancel) ends the pipe server too
                namedPipeServerStream.WaitForConnection();

                var streamReader = new StreamReader(namedPipeServerStream);
                var streamWriter = new StreamWriter(namedPipeServerStream);
                while (true)
                {
                    string line = streamReader.ReadLine();
                    // g_reset is tested only after ReadLine returns, so on exit the loop ends at
                    // the next line or end of stream.
                    if (copz.g_reset)
                    {
                        break;
                    }
                    if (line == null)
                    {
                        // the client closed its end: wait for the next one
                        namedPipeServerStream.Disconnect();
                        namedPipeServerStream.WaitForConnection();
                    }
                    if (line != null)
                    {
                        {
                            Invoke(new MethodInvoker(() =>
                            {
                                // recive as id;key;data;note;error
                                string[] dColumns = line.Split(';');
                                // A line whose first field is not an integer is dropped.
                                try
                                {
                                    Convert.ToInt32(dColumns[0]);
                                }
                                catch (Exception) 
                                {
                                    return;
                                }
                                // Fields are used as folder AK_ID, state code, error code and
                                // description. Example: "7;6;0;ok" sets folder 7 to Idle, Error 0
                                // and Descr ok. State 4 (Sync) leaves Status and IdState
                                // untouched.
                                for (int i = 0; i < gv_cartelle.RowCount; i++)
                                {
                                    if (Convert.ToInt32(dColumns[0]) == Convert.ToInt32(gv_cartelle.GetRowCellValue(i, "AK_ID")))
                                    {
                                        try
                                        {
                                            string stato = dColumns[1];
                                            switch (dColumns[1])
                                            {
                                                case "1": stato = "Connected"; break;  // statoWebDAV
                                                case "2": stato = "Connected"; break;  // statoWebDAV+
                                                case "3": stato = "Analyzing"; break;
                                                case "4": stato = "Sync"; break;      // eseguo
                                                case "6": stato = "Idle"; break;      //  attesa
                                                case "9": stato = "Stopped"; break; // stop
                                                default: stato = dColumns[1]; break;
                                            }
                                            if (stato != "Sync")
                                            {
                                                gv_cartelle.SetRowCellValue(i, "Status", stato);
                                                gv_cartelle.SetRowCellValue(i, "IdState", dColumns[1]);
                                            }

                                            // A line with only two fields updates Status and then
                                            // fails here, so Error and Descr keep their old
                                            // values.
                                            gv_cartelle.SetRowCellValue(i, "Error", dColumns[2]);
                                            gv_cartelle.SetRowCellValue(i, "Descr", dColumns[3]);
                                            try
                                            {
                                                // Error code 24 appends " WD" to the trimmed
                                                // Protocol text; a null Protocol throws and is
                                                // ignored.
                                                if (dColumns[2] == "24")
                                                {
                                                    string protocollo = gv_cartelle.GetRowCellValue(i, "Protocol").ToString();
                                                    protocollo = protocollo.Trim() + " WD";
                                                    gv_cartelle.SetRowCellValue(i, "Protocol", protocollo);
                                                        

                                                }

                                            }
                                            catch
                                            {

                                            }

                                        }
                                        catch
                                        {
                                            // A failure moves on to the next row; after the first
                                            // matching row the search stops.
                                            continue;
                                        }
                                        break;
                                    }
                                }
                                TimeSpan duration = DateTime.Now - g_checkerrori;
                                // The untransferred-files check runs at most once a minute, and
                                // only when a status line arrives.
                                if (duration.TotalMinutes > 1)
                                {
                                    ControllaErrori();
                                    g_checkerrori = DateTime.Now;
                                }
                            }));
                        }
                    }

                }
            });

        }

        private void b_errori_ItemClick(object sender, ItemClickEventArgs e)
        {
            // visualizza errori
            FE_Errori errori = new FE_Errori ();
            errori.copz = copz;
            // The errors form is modeless and shares copz with this window.
            errori.Show();
        }

        private void F_Sync_Enter(object sender, EventArgs e)
        {
            // Rechecks untransferred files each time the form receives focus.
            ControllaErrori();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                aknot.Dispose(); // Mono's NotifyIcon(IContainer) does not join components: left in the tray, its finalizer fails at exit
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The form starts Minimized, so at start-up it sits in the tray with the
        /// timer stopped. The timer ticks every 2000 ms, the tray popup offers open, options and
        /// exit, and the installation adapter clears the table before each fill.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(F_Sync));
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.b_exit = new DevExpress.XtraBars.BarButtonItem();
            this.b_test = new DevExpress.XtraBars.BarButtonItem();
            this.b_mapdrive = new DevExpress.XtraBars.BarButtonItem();
            this.b_opzioni = new DevExpress.XtraBars.BarButtonItem();
            this.b_apri = new DevExpress.XtraBars.BarButtonItem();
            this.bs_stato = new DevExpress.XtraBars.BarStaticItem();
            this.b_vislog = new DevExpress.XtraBars.BarButtonItem();
            this.b_pause = new DevExpress.XtraBars.BarButtonItem();
            this.bs_completa = new DevExpress.XtraBars.BarStaticItem();
            this.b_clear = new DevExpress.XtraBars.BarButtonItem();
            this.b_aggiorna = new DevExpress.XtraBars.BarButtonItem();
            this.b_ticket = new DevExpress.XtraBars.BarButtonItem();
            this.b_attiva = new DevExpress.XtraBars.BarButtonItem();
            this.bs_last = new DevExpress.XtraBars.BarStaticItem();
            this.b_errori = new DevExpress.XtraBars.BarButtonItem();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.gc_eventi = new DevExpress.XtraGrid.GridControl();
            this.gv_eventi = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.popupMenu1 = new DevExpress.XtraBars.PopupMenu(this.components);
            this.aknot = new System.Windows.Forms.NotifyIcon(this.components);
            this.bw1 = new System.ComponentModel.BackgroundWorker();
            this.aKINSTALLAZIONIBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dS_SOLMEREN = new DS_SOLMEREN();
            this.aK_INSTALLAZIONITableAdapter = new GardeLin.DS_SOLMERENTableAdapters.AK_INSTALLAZIONITableAdapter();
            this.gc_cartelle = new DevExpress.XtraGrid.GridControl();
            this.gv_cartelle = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gc_eventi)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_eventi)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKINSTALLAZIONIBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dS_SOLMEREN)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gc_cartelle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_cartelle)).BeginInit();
            this.SuspendLayout();
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.ApplicationButtonImageOptions.Image = GardeLin.Properties.Resources.icon_dorsato_webdavclient_dark32;
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.ribbonControl1.ExpandCollapseItem,
            this.ribbonControl1.SearchEditItem,
            this.b_exit,
            this.b_test,
            this.b_mapdrive,
            this.b_opzioni,
            this.b_apri,
            this.bs_stato,
            this.b_vislog,
            this.b_pause,
            this.bs_completa,
            this.b_clear,
            this.b_aggiorna,
            this.b_ticket,
            this.b_attiva,
            this.bs_last,
            this.b_errori});
            resources.ApplyResources(this.ribbonControl1, "ribbonControl1");
            this.ribbonControl1.MaxItemId = 16;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.ribbonPage1});
            this.ribbonControl1.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonControlStyle.Office2013;
            this.ribbonControl1.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.Show;
            this.ribbonControl1.ToolbarLocation = DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation.Hidden;
            this.ribbonControl1.Click += new System.EventHandler(this.ribbonControl1_Click);
            // 
            // b_exit
            // 
            resources.ApplyResources(this.b_exit, "b_exit");
            this.b_exit.Id = 1;
            this.b_exit.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_exit.ImageOptions.Image")));
            this.b_exit.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_exit.ImageOptions.LargeImage")));
            this.b_exit.Name = "b_exit";
            this.b_exit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_exit_ItemClick);
            // 
            // b_test
            // 
            this.b_test.Id = 2;
            this.b_test.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_test.ImageOptions.Image")));
            this.b_test.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_test.ImageOptions.LargeImage")));
            this.b_test.Name = "b_test";
            this.b_test.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.b_test.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_test_ItemClick);
            // 
            // b_mapdrive
            // 
            this.b_mapdrive.Id = 3;
            this.b_mapdrive.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_mapdrive.ImageOptions.Image")));
            this.b_mapdrive.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_mapdrive.ImageOptions.LargeImage")));
            this.b_mapdrive.Name = "b_mapdrive";
            this.b_mapdrive.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.b_mapdrive.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_mapdrive_ItemClick);
            // 
            // b_opzioni
            // 
            resources.ApplyResources(this.b_opzioni, "b_opzioni");
            this.b_opzioni.Id = 4;
            this.b_opzioni.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_opzioni.ImageOptions.Image")));
            this.b_opzioni.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_opzioni.ImageOptions.LargeImage")));
            this.b_opzioni.Name = "b_opzioni";
            this.b_opzioni.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_opzioni_ItemClick);
            // 
            // b_apri
            // 
            resources.ApplyResources(this.b_apri, "b_apri");
            this.b_apri.Id = 5;
            this.b_apri.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_apri.ImageOptions.Image")));
            this.b_apri.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_apri.ImageOptions.LargeImage")));
            this.b_apri.Name = "b_apri";
            this.b_apri.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_apri_ItemClick);
            // 
            // bs_stato
            // 
            resources.ApplyResources(this.bs_stato, "bs_stato");
            this.bs_stato.Id = 6;
            this.bs_stato.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("bs_stato.ImageOptions.Image")));
            this.bs_stato.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("bs_stato.ImageOptions.LargeImage")));
            this.bs_stato.Name = "bs_stato";
            this.bs_stato.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.bs_stato.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // b_vislog
            // 
            this.b_vislog.Id = 7;
            this.b_vislog.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_vislog.ImageOptions.Image")));
            this.b_vislog.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_vislog.ImageOptions.LargeImage")));
            this.b_vislog.Name = "b_vislog";
            this.b_vislog.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.b_vislog.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_vislog_ItemClick);
            // 
            // b_pause
            // 
            this.b_pause.Id = 8;
            this.b_pause.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_pause.ImageOptions.Image")));
            this.b_pause.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_pause.ImageOptions.LargeImage")));
            this.b_pause.Name = "b_pause";
            this.b_pause.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // bs_completa
            // 
            resources.ApplyResources(this.bs_completa, "bs_completa");
            this.bs_completa.Id = 9;
            this.bs_completa.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("bs_completa.ImageOptions.Image")));
            this.bs_completa.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("bs_completa.ImageOptions.LargeImage")));
            this.bs_completa.Name = "bs_completa";
            this.bs_completa.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.bs_completa.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // b_clear
            // 
            resources.ApplyResources(this.b_clear, "b_clear");
            this.b_clear.Id = 10;
            this.b_clear.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_clear.ImageOptions.Image")));
            this.b_clear.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_clear.ImageOptions.LargeImage")));
            this.b_clear.Name = "b_clear";
            this.b_clear.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_clear_ItemClick);
            // 
            // b_aggiorna
            // 
            resources.ApplyResources(this.b_aggiorna, "b_aggiorna");
            this.b_aggiorna.Id = 11;
            this.b_aggiorna.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_aggiorna.ImageOptions.Image")));
            this.b_aggiorna.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_aggiorna.ImageOptions.LargeImage")));
            this.b_aggiorna.Name = "b_aggiorna";
            this.b_aggiorna.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_aggiorna_ItemClick);
            // 
            // b_ticket
            // 
            resources.ApplyResources(this.b_ticket, "b_ticket");
            this.b_ticket.Id = 12;
            this.b_ticket.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_ticket.ImageOptions.Image")));
            this.b_ticket.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_ticket.ImageOptions.LargeImage")));
            this.b_ticket.Name = "b_ticket";
            this.b_ticket.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_ticket_ItemClick);
            // 
            // b_attiva
            // 
            resources.ApplyResources(this.b_attiva, "b_attiva");
            this.b_attiva.Id = 13;
            this.b_attiva.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_attiva.ImageOptions.Image")));
            this.b_attiva.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_attiva.ImageOptions.LargeImage")));
            this.b_attiva.Name = "b_attiva";
            this.b_attiva.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_attiva_ItemClick);
            // 
            // bs_last
            // 
            this.bs_last.Id = 14;
            this.bs_last.ImageOptions.Image = GardeLin.Properties.Resources.viewonweb_16x16;
            this.bs_last.ImageOptions.LargeImage = GardeLin.Properties.Resources.viewonweb_32x32;
            this.bs_last.Name = "bs_last";
            this.bs_last.PaintStyle = DevExpress.XtraBars.BarItemPaintStyle.CaptionGlyph;
            this.bs_last.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // b_errori
            // 
            resources.ApplyResources(this.b_errori, "b_errori");
            this.b_errori.Id = 15;
            this.b_errori.ImageOptions.Image = GardeLin.Properties.Resources.listbullets_righttoleft_16x16;
            this.b_errori.ImageOptions.LargeImage = GardeLin.Properties.Resources.listbullets_righttoleft_32x32;
            this.b_errori.Name = "b_errori";
            this.b_errori.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.b_errori.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_errori_ItemClick);
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup1});
            this.ribbonPage1.Name = "ribbonPage1";
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.ItemLinks.Add(this.b_exit);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_test);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_mapdrive);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_opzioni);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_vislog);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_pause);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_clear);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_aggiorna);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_ticket);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_attiva);
            this.ribbonPageGroup1.ItemLinks.Add(this.bs_stato);
            this.ribbonPageGroup1.ItemLinks.Add(this.bs_completa);
            this.ribbonPageGroup1.ItemLinks.Add(this.bs_last);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_errori);
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            // 
            // gc_eventi
            // 
            resources.ApplyResources(this.gc_eventi, "gc_eventi");
            this.gc_eventi.MainView = this.gv_eventi;
            this.gc_eventi.MenuManager = this.ribbonControl1;
            this.gc_eventi.Name = "gc_eventi";
            this.gc_eventi.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gv_eventi});
            this.gc_eventi.KeyUp += new System.Windows.Forms.KeyEventHandler(this.gc_eventi_KeyUp);
            // 
            // gv_eventi
            // 
            this.gv_eventi.GridControl = this.gc_eventi;
            this.gv_eventi.Name = "gv_eventi";
            this.gv_eventi.OptionsBehavior.Editable = false;
            this.gv_eventi.OptionsView.EnableAppearanceOddRow = true;
            this.gv_eventi.OptionsView.ShowGroupPanel = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 2000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // popupMenu1
            // 
            this.popupMenu1.ItemLinks.Add(this.b_apri);
            this.popupMenu1.ItemLinks.Add(this.b_opzioni);
            this.popupMenu1.ItemLinks.Add(this.b_exit);
            this.popupMenu1.Name = "popupMenu1";
            this.popupMenu1.Ribbon = this.ribbonControl1;
            // 
            // aknot
            // 
            resources.ApplyResources(this.aknot, "aknot");
            this.aknot.MouseClick += new System.Windows.Forms.MouseEventHandler(this.aknot_MouseClick);
            this.aknot.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.aknot_MouseDoubleClick);
            // 
            // bw1
            // 
            this.bw1.WorkerReportsProgress = true;
            this.bw1.WorkerSupportsCancellation = true;
            this.bw1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bw1_DoWork);
            this.bw1.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bw1_ProgressChanged);
            this.bw1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bw1_RunWorkerCompleted);
            // 
            // aKINSTALLAZIONIBindingSource
            // 
            this.aKINSTALLAZIONIBindingSource.DataMember = "AK_INSTALLAZIONI";
            this.aKINSTALLAZIONIBindingSource.DataSource = this.dS_SOLMEREN;
            // 
            // dS_SOLMEREN
            // 
            this.dS_SOLMEREN.DataSetName = "DS_SOLMEREN";
            this.dS_SOLMEREN.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // aK_INSTALLAZIONITableAdapter
            // 
            this.aK_INSTALLAZIONITableAdapter.ClearBeforeFill = true;
            // 
            // gc_cartelle
            // 
            resources.ApplyResources(this.gc_cartelle, "gc_cartelle");
            this.gc_cartelle.MainView = this.gv_cartelle;
            this.gc_cartelle.MenuManager = this.ribbonControl1;
            this.gc_cartelle.Name = "gc_cartelle";
            this.gc_cartelle.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gv_cartelle});
            // 
            // gv_cartelle
            // 
            this.gv_cartelle.GridControl = this.gc_cartelle;
            this.gv_cartelle.Name = "gv_cartelle";
            this.gv_cartelle.OptionsBehavior.Editable = false;
            this.gv_cartelle.OptionsView.EnableAppearanceOddRow = true;
            this.gv_cartelle.OptionsView.ShowGroupPanel = false;
            this.gv_cartelle.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this.gv_cartelle_FocusedRowChanged);
            // 
            // F_Sync
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gc_eventi);
            this.Controls.Add(this.gc_cartelle);
            this.Controls.Add(this.ribbonControl1);
            this.IconOptions.Image = GardeLin.Properties.Resources.icon_dorsato_webdavclient_dark32;
            this.Name = "F_Sync";
            this.Ribbon = this.ribbonControl1;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.F_Sync_FormClosing);
            this.Load += new System.EventHandler(this.F_Sync_Load);
            this.Enter += new System.EventHandler(this.F_Sync_Enter);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.F_Sync_KeyUp);
            this.Resize += new System.EventHandler(this.F_Sync_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gc_eventi)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_eventi)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenu1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKINSTALLAZIONIBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dS_SOLMEREN)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gc_cartelle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_cartelle)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
