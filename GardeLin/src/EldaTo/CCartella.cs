/*
 * Keeps one local folder and one remote cloud folder in step. It uses two SQLite tables: the
 * folder's known items from AKF_FILES, held in tc_files, and the pending transfers from AKT_TRASF,
 * held in tc_trasf. Each pass scans the local tree and the remote listing into tc_files through
 * AggiungiFileMP, which writes the local date in AKF_DATAUM and the cloud date in AKF_CL_DATAUM
 * and marks changed rows with AKF_AGGIORNARE 'S'. AnalisiTrasferimenti and the deletion checks
 * then queue rows through AggiungiTrasferimento2, and SyncNow carries them out against
 * CServerCloud. A FileSystemWatcher adds renames and deletions between passes. The static fl_sync
 * flag lets only one SyncNow run at a time across all instances, and UpdateFiles and the adapters
 * write changes back and reload after each step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using GardeLin;


namespace EldaTo
{
    /// <summary>
    /// One instance serves one configured folder. Its constructor does not return until the
    /// folder's loop ends, so each instance is meant to be built on the thread that will run it.
    /// </summary>
    public class CCartella
    {

        /// <summary>
        /// Configuration row of the folder. Inizia and Sincronizza read AK_ID, AKC_CCLOUD,
        /// AKC_CLOC, AKC_TIPOSYNC and AKC_S_ID from it, and SyncNow and LeggiCartellaLocale read it
        /// again for paths and the id.
        /// </summary>
        private DataRow g_dr = null;
        /// <summary>
        /// Options object passed in by the caller. It supplies the connection string copied in
        /// Inizia, the log and status writers, and the g_reset, g_watcher and free-version settings
        /// that several methods test.
        /// </summary>
        private COpzioni copz;
        /// <summary>
        /// True while Sincronizza runs. It is set false when the server row is missing and when the
        /// loop ends.
        /// </summary>
        public bool attivo;
        /// <summary>
        /// Last status text, passed with err_status to copz.AggiornaStatoCartella. Codes set in
        /// this class: 1 server row missing, 2 to 4 local folder access failures, 8 blocked files
        /// found, 10 file table unreadable. A failure while queuing stores the exception's HResult
        /// instead.
        /// </summary>
        public string Errore = "";
        public int err_status;
        /// <summary>
        /// Local root taken from AKC_CLOC in Sincronizza. It is the watcher's path, the stop point
        /// for ImpostaIconaSinc and the prefix cut from rename paths in SyncNow.
        /// </summary>
        private string g_folder_primario = "";
        /// <summary>
        /// Local root from AKC_CLOC. Its length is cut from full local paths to get the relative
        /// names kept in AKF_FILE, so local paths passed to AggiungiFileMP or EliminaFile are
        /// expected to start with it.
        /// </summary>
        private string g_locdir = "";
        /// <summary>
        /// Remote root from AKC_CCLOUD, with every "/" turned into a backslash by Inizia. SyncNow
        /// and EliminatiLoc join it to relative names to build server paths.
        /// </summary>
        private string g_remdir = "";
        /// <summary>
        /// Sync direction from AKC_TIPOSYNC. Downloads and the cloud deletion check are skipped
        /// when it is 'U'. Uploads and the local deletion checks are skipped when it is 'D'. It
        /// stays 'D' until Inizia reads it.
        /// </summary>
        private string g_ud = "D";
        /// <summary>
        /// Server client built in Sincronizza from the row copz.LeggiRigaServer returns. It stays
        /// null if that row is missing, and the loop never starts in that case.
        /// </summary>
        private CServerCloud g_serv;
        /// <summary>
        /// AK_ID of the configuration row. It filters every table and query and is the first half
        /// of the tc_files key.
        /// </summary>
        public int id_cart;
        /// <summary>
        /// Numeric state, also passed to AggiornaStatoCartella. It is 1 when a pass starts, 2 after
        /// it, 5 after a failed pass, 8 when the server row is missing and 9 when the loop ends.
        /// </summary>
        public int stato;
        /// <summary>
        /// Pending transfer rows (AKT_FATTO 'N'). The select in Inizia has no folder filter, so
        /// this table can hold rows of every folder. For that reason SyncNow's view and
        /// AggiungiTrasferimento2's duplicate checks add AKT_C_ID.
        /// </summary>
        DataTable tc_trasf;
        /// <summary>
        /// This folder's rows of AKF_FILES, keyed on (AKF_C_ID, AKF_FILE) in Inizia so that
        /// Rows.Find can locate an item by its relative name.
        /// </summary>
        DataTable tc_files;
        /// <summary>
        /// Adapters whose select statements, given in Inizia, also drive the command builders.
        /// UpdateFiles and SyncNow write through them with Update and then refill the tables.
        /// </summary>
        SQLiteDataAdapter a_fil;
        SQLiteDataAdapter a_tr;
        /// <summary>
        /// The builders generate the insert, update and delete commands that Update runs. For
        /// updates and deletes, the select must return a primary key or unique column.
        /// </summary>
        SQLiteCommandBuilder cb_fil;
        SQLiteCommandBuilder cb_tr;
        // A connection of this folder's own: each folder runs on its own thread.
        SQLiteConnection sq;
        /// <summary>
        /// Shared by every instance. It is true while one SyncNow run is carrying out transfers, so
        /// at most one folder transfers at a time. Change it only through SetFlSync or under
        /// fl_sync_lock.
        /// </summary>
        static public bool fl_sync = false;
        static public object fl_sync_lock = new object();

        /// <summary>
        /// Used to release the flag at the end of SyncNow, after a failed pass in Sincronizza and
        /// after a failed SyncNow in OnDeleted.
        /// </summary>
        public static void SetFlSync(bool tf)
        {
            lock(fl_sync_lock)
            {
                fl_sync = tf;
            }
        }

        /// <summary>
        /// Callers use this as a quick check before calling SyncNow. The answer can already be
        /// stale when SyncNow starts, which is why SyncNow tests and sets the flag again under the
        /// lock.
        /// </summary>
        public static bool GetFlSync()
        {
            lock(fl_sync_lock)
            {
                return fl_sync;
            }
        }

        /// <summary>
        /// Created once by AvviaFSWatcher on the local root, including subfolders. OnError only
        /// stops its events and leaves the object in place, and Sincronizza later turns the events
        /// back on.
        /// </summary>
        FileSystemWatcher watcher;
        /// <summary>
        /// Pause switch for this folder's local scanning. FSW_OnRenamed sets it to 1 when it queues
        /// a rename, and SyncNow clears it. It is distinct from copz.g_watcher, which
        /// AggiungiTrasferimento2 uses to hold back downloads.
        /// </summary>
        private int g_watcher = 0;
        /// <summary>
        /// Pass counter. SincronizzaCartella raises it up to 2. SyncNow resets it to 0 when it
        /// finds queued rows, and OnError resets it too. At 0, EliminatiSuCloud and EliminatiLoc
        /// remove nothing and LeggiCartellaLocale sets icons during the walk.
        /// </summary>
        private int g_volta = 0;
        /// <summary>
        /// Count of items handled in the current scan phase. AggiungiFileMP uses it to report
        /// progress every tenth item.
        /// </summary>
        private int p_num = 0;
        /// <summary>
        /// Makes the free-version limit message appear only once per instance, whether
        /// AggiungiFileMP or AggiungiTrasferimento2 hits the limit first.
        /// </summary>
        private bool g_msglimite = false;
        /// <summary>
        /// Result of the query run in Inizia. A value above zero only puts a message in Errore.
        /// </summary>
        private int g_datrasferire = 0;
        /// <summary>
        /// Time of the last API listing. Starting at MinValue makes the first pass call the API.
        /// After that, SincronizzaCartella calls it again only when more than a minute has passed.
        /// </summary>
        private DateTime g_data_api = DateTime.MinValue;
        /// <summary>
        /// Timing summary of the current pass. It restarts with the "Loc:" entry in
        /// SincronizzaCartella and is appended to by later steps, including AggiornaFiledaJson.
        /// </summary>
        private string tempi = "";
        /// <summary>
        /// Phase label, "Loc" or "Cl.", shown with p_num in the progress text.
        /// </summary>
        private string p_fase = "";
        /// <summary>
        /// The constructor stores the row and options and runs Inizia. Inizia only returns when
        /// Sincronizza's loop has ended.
        /// </summary>
        public CCartella(DataRow drc, COpzioni xcopz)
        {
            g_dr = drc;
            copz = xcopz;
            Inizia();
        }

        /// <summary>
        /// True while the watcher raises events. While it is true, EliminatiLoc2 does nothing.
        /// OnError sets it false, and Sincronizza sets it true again when it re-enables events.
        /// </summary>
        private bool fl_watcher=false;
        /// <summary>
        /// Set by Sincronizza when a pass throws. Inizia then starts the folder over with a new
        /// connection and freshly loaded tables.
        /// </summary>
        private bool fl_restart = false;
        /// <summary>
        /// Prepares the connection and both tables and then enters Sincronizza. The scan and
        /// analysis steps read and write these tables from their first call on, so they must be
        /// loaded first. After a failed pass it calls itself again.
        /// </summary>
        private void Inizia()
        {
            id_cart = Convert.ToInt32(g_dr["AK_ID"]);

            g_remdir = g_dr["AKC_CCLOUD"].ToString();
            // Remote root with backslashes. EliminatiSuCloud and EliminatiLoc only use its length
            // or rebuild it with "/" joins.
            g_remdir = g_remdir.Replace("/", "\\");

            g_locdir = g_dr["AKC_CLOC"].ToString();
            g_ud = g_dr["AKC_TIPOSYNC"].ToString();
            // A private copy of the shared connection string, opened here and kept open for the
            // life of the object. All adapters and commands of this folder use it.
            sq = new SQLiteConnection(copz.sq.ConnectionString);
            sq.Open();
            tc_trasf = new DataTable();
            tc_files = new DataTable();
            tc_files.Rows.Clear();
            // Only this folder's rows are loaded. Several loops still test AKF_C_ID against
            // id_cart anyway.
            a_fil = new SQLiteDataAdapter("SELECT * FROM AKF_FILES WHERE AKF_C_ID=" + id_cart.ToString(), sq);
            try
            {
                a_fil.Fill(tc_files);
            }
            catch (Exception e)
            {
                // A read failure is logged as an event and leaves tc_files empty. For one specific
                // HResult, copz.CreaDB(5) is also called.
                copz.AggiungiEvento(id_cart, 2, "Lettura Files", e.Message, "");
                if (e.HResult == -2147481665)
                {
                    copz.CreaDB(5);
                }
            }
            // Built after the first Fill. The adapter's select text is all it needs to generate
            // the update commands.
            cb_fil = new SQLiteCommandBuilder(a_fil);

            tc_trasf.Rows.Clear();
            a_tr = new SQLiteDataAdapter("SELECT * FROM AKT_TRASF WHERE AKT_FATTO='N' ORDER BY AKT_ID", sq);
            // A failing read leaves tc_trasf empty. Queued rows are then picked up at the next
            // refill in SyncNow or SincronizzaCartella.
            try
            {
                a_tr.Fill(tc_trasf);
            }
            catch (Exception)
            {
            }
            cb_tr = new SQLiteCommandBuilder(a_tr);

            // key implicita sul nome file
            tc_files.PrimaryKey = new DataColumn[]
            {
                tc_files.Columns["AKF_C_ID"],
                tc_files.Columns["AKF_FILE"]
            };

            // verifico quanti file dovrò trasferire al termine dell'analisi
            SQLiteCommand c = new SQLiteCommand("SELECT * FROM AKF_FILES WHERE AKF_ESCLUSO='N' AND AKF_TIPO='F' AND AKF_C_ID=" + id_cart.ToString() + "  AND AKF_AGGIORNARE='N' ", sq);
            g_datrasferire = Convert.ToInt32(c.ExecuteScalar());

            err_status = 0;
            Errore = "";
            // err_status stays 0 here. Only the message in Errore shows the value.
            if (g_datrasferire > 0)
            {
                Errore = "File da tr: " + g_datrasferire.ToString();
            }
            // Sincronizza loops until copz.g_reset is set, so Inizia, and with it the constructor,
            // returns only when this folder's work ends.
            Sincronizza();
            // The flag is cleared before the recursive call so that the new Inizia does not repeat
            // it. The new call opens another connection and reloads both tables before entering
            // Sincronizza again.
            if (fl_restart)
            {
                fl_restart = false;
                Inizia();
            }
        }

        /// <summary>
        /// Identifica e segna per l'aggiornamento i file che erano bloccati
        /// nel tentativo precedente
        /// 
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void AnalisiFileBloccati()
        {
            // Runs before each pass to pick up rows left behind. Folder rows only have
            // AKF_DB_DATAUM brought in line with AKF_DATAUM, and are marked when the two differ.
            // File rows that are excluded, already marked, or at ten or more attempts are left
            // alone. Any other file whose local date differs from its cloud date is marked 'S', so
            // AnalisiTrasferimenti looks at it again.
            DateTime da1, da2;
            int nmod = 0;


            for (int i = 0; i < tc_files.Rows.Count; i++)
            {
                // Deleted rows are skipped because reading their current values would throw.
                if (tc_files.Rows[i].RowState != DataRowState.Deleted)
                {
                    if (tc_files.Rows[i]["AKF_TIPO"].ToString() != "F")
                    {
                        DateTime dtdb = DateTime.MinValue;
                        try
                        {
                            // A null or unreadable date becomes MinValue through the empty catch,
                            // so a missing value compares as different from any real date.
                            dtdb = Convert.ToDateTime(tc_files.Rows[i]["AKF_DB_DATAUM"]);
                        }
                        catch { }

                        da1 = DateTime.MinValue;
                        da2 = DateTime.MinValue;
                        try
                        {
                            da1 = Convert.ToDateTime(tc_files.Rows[i]["AKF_DATAUM"]);

                        }
                        catch { }


                        // Example: a folder row with an empty AKF_DB_DATAUM and AKF_DATAUM 10:00
                        // compares MinValue with 10:00. The DB date is set to 10:00, the row is
                        // marked, and nmod grows by one.
                        if (dtdb != da1)
                        {
                            tc_files.Rows[i]["AKF_DB_DATAUM"] = da1;
                            tc_files.Rows[i]["AKF_AGGIORNARE"] = "S";
                            nmod++;
                        }
                        continue;
                    }
                    if (tc_files.Rows[i]["AKF_ESCLUSO"].ToString() == "S")
                    {
                        continue;
                    }
                    if (tc_files.Rows[i]["AKF_AGGIORNARE"].ToString() == "S")
                    {
                        continue;
                    }
                    // A 10 ms pause every hundred rows keeps this loop from holding the processor
                    // on large tables.
                    if (i % 100 == 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                    int nt = 0;
                    try
                    {
                        nt = Convert.ToInt32(tc_files.Rows[i]["AKF_NUMTENTATIVI"]);
                    }
                    catch { }
                    // Rows with ten or more failed attempts stay unmarked until AKF_NUMTENTATIVI
                    // is reset, for example by a successful transfer in SyncNow.
                    if (nt > 9)
                    {
                        continue;
                    }
                    int num = Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]);
                    da1 = DateTime.MinValue;
                    da2 = DateTime.MinValue;
                    try
                    {
                        da1 = Convert.ToDateTime(tc_files.Rows[i]["AKF_DATAUM"]);

                    }
                    catch { }
                    try
                    {
                        da2 = Convert.ToDateTime(tc_files.Rows[i]["AKF_CL_DATAUM"]);
                    }
                    catch { }
                    // Example: local 10:05 and cloud 10:00 differ, so the file is marked and
                    // counted. With both at 10:00 nothing is marked, and only the DB date is set
                    // to 10:00 if it differed.
                    if (da1 != da2)
                    {
                        tc_files.Rows[i]["AKF_AGGIORNARE"] = "S";
                        nmod++;
                    }
                    else
                    {
                        DateTime dtdb = DateTime.MinValue;
                        try
                        {
                            dtdb = Convert.ToDateTime(tc_files.Rows[i]["AKF_DB_DATAUM"]);
                        }
                        catch { }

                        if (dtdb != da1)
                        {
                            tc_files.Rows[i]["AKF_DB_DATAUM"] = da1;
                        }
                    }
                }
            }

            // The count is reported through err_status 8 and Errore. Sincronizza clears both again
            // right after this call when the sync type is U, UD or D.
            if (nmod > 0)
            {
                err_status = 8;
                Errore = "File da trasferire bloccati: " + nmod.ToString();
            }
        }

        /// <summary>
        /// Main loop of the folder. It builds g_serv from the server row, then repeats a pass every
        /// half second until copz.g_reset is set. Each pass recovers blocked rows, runs
        /// SincronizzaCartella and, for types U and UD, keeps the watcher running. When the server
        /// reports an error, it waits a minute instead. After the loop, the pending transfer table
        /// is written back once more and state 9 is reported.
        /// </summary>
        public void Sincronizza()
        {

            attivo = true;
            // leggo il riferimento per il server da un'altra tabella
            DataRow ds = copz.LeggiRigaServer(Convert.ToInt32(g_dr["AKC_S_ID"]));

            // Without a server row the folder is reported in state 8 and this method returns at
            // once, so the folder never syncs.
            if (ds != null)
            {
                g_serv = new CServerCloud(ds, copz, id_cart);
                // g_pref gets the raw AKC_CCLOUD value with its original slashes. AggiungiFileMP
                // later cuts its length from remote paths to get relative names.
                g_serv.g_pref = g_dr["AKC_CCLOUD"].ToString();
            }
            else
            {
                attivo = false;
                err_status = 1;
                stato = 8;
                Errore = "Non esiste il server " + g_dr["AKC_S_ID"].ToString();
                copz.AggiornaStatoCartella(id_cart, 8, err_status, Errore, "");
                return;
            }

            string tipo_sync = g_dr["AKC_TIPOSYNC"].ToString();
            g_folder_primario = g_dr["AKC_CLOC"].ToString();
            // copz.g_reset is the only way out of this loop. SyncNow also checks it before each
            // transfer row.
            while (!copz.g_reset)
            {
                if (g_serv.err_status == 0)
                {
                    string msg = "Starting";
                    // g_volta appears in the status text: 0 is the first pass after start or after
                    // queued work, 1 the second, and 2 every pass after that.
                    if (g_volta == 0)
                    {
                        msg += " Cleaning cache";
                    }
                    if (g_volta == 1)
                    {
                        msg += " Full Checking";
                    }
                    copz.AggiornaStatoCartella(id_cart, 1, err_status, msg, g_volta.ToString() + " Connesso");

                    AnalisiFileBloccati();
                    // Only these three sync types scan at all. For any other value, a pass does
                    // nothing but update the status.
                    if (tipo_sync == "U" || tipo_sync == "UD" || tipo_sync=="D")
                    {
                        stato = 1;

                        Errore = "";
                        err_status = 0;
                        copz.AggiornaStatoCartella(id_cart, 1, err_status, Errore, g_volta.ToString() + " Connesso");

                        try
                        {
                            // Only exceptions from LeggiCartellaLocale and from parsing the API
                            // listing are caught inside SincronizzaCartella. Exceptions from the
                            // remote walk, the analysis or the transfers arrive here.
                            SincronizzaCartella(g_folder_primario);
                        }
                        catch (Exception e)
                        {
                            stato = 5;
                            Errore = id_cart.ToString() + " Errore generico: " + e.Message;
                            copz.WriteLog(2, "Sincronizza", "Errore generico: " + e.Message);
                            copz.WriteLog(2, "Sincronizza", "Errore stack: " + e.StackTrace);
                            copz.AggiungiEvento(id_cart, 1, "Errore Generico", e.Message, "");
                            copz.AggiornaStatoCartella(id_cart, stato, err_status, Errore, g_volta.ToString() + " Errore generico");
                            // copz.g_reset lives on copz, so setting it ends this loop and every
                            // other loop that reads the same flag. fl_restart then makes Inizia
                            // start this folder again.
                            copz.g_reset = true;
                            fl_restart = true;
                            // Releases the shared transfer flag in case the exception escaped from
                            // SyncNow while it held the flag. Without this, no folder could
                            // transfer again.
                            SetFlSync(false);
                        }


                        if (tipo_sync == "U" || tipo_sync=="UD")
                        {
                            // The watcher starts only once g_volta has reached 2. That means two
                            // passes in a row in which SyncNow found no queued rows, so the first
                            // scans have filled tc_files before events start queuing work.
                            if (watcher == null && g_volta > 1)
                            {
                                AvviaFSWatcher();

                            }
                            // After OnError the watcher still exists, but fl_watcher is false and
                            // g_volta is 0. Two more quiet passes bring g_volta back above 1, and
                            // events are then turned on again here.
                            if (fl_watcher == false && g_volta > 1)
                            {
                                copz.WriteLog(2, "Watcher", "Riavvio watcher");
                                if (watcher.EnableRaisingEvents == false)
                                {
                                    watcher.EnableRaisingEvents = true;
                                }
                                fl_watcher = true;
                            }


                        }
                    }
                }
                else
                {
                    // Server error path. The server's code and message are shown in state 6, the
                    // loop waits one minute, and then it clears the server's code so the next
                    // iteration tries a pass again.
                    err_status = g_serv.err_status;
                    Errore = g_serv.errore;
                    copz.AggiornaStatoCartella(id_cart, 6, err_status, Errore, g_volta.ToString() + " Idle");
                    System.Threading.Thread.Sleep(60000);
                    g_serv.err_status = 0;
                }
                // After each iteration the folder is reported in state 2 with the current
                // err_status, and the loop pauses half a second.
                stato = 2;
                copz.AggiornaStatoCartella(id_cart, 2, err_status, Errore, g_volta.ToString() + " Connesso");
                System.Threading.Thread.Sleep(500);

            }

            try
            {
                // Writes any transfer rows still held only in memory, such as ones the watcher
                // queued after the last pass. A failure is ignored.
                a_tr.Update(tc_trasf);
            }
            catch
            {

            }

            stato = 9;
            copz.AggiornaStatoCartella(id_cart, 9, err_status, Errore, g_volta.ToString()+" Terminato");
            attivo = false;
        }

        /// <summary>
        /// Avvia il filesystem watcher per ogni giro di controllo
        /// </summary>
        private void AvviaFSWatcher()
        {
            // Watches the local root and every subfolder for name, attribute, size, time and
            // security changes. The handlers run on the watcher's threads, not this loop's.
            // FSW_OnRenamed and OnDeleted are synchronized on this object like
            // SincronizzaCartella; OnChanged and OnCreated are not.
            watcher = new FileSystemWatcher(g_folder_primario);

            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes
                                    | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess
                                    | NotifyFilters.CreationTime | NotifyFilters.Security;

            watcher.Renamed += new RenamedEventHandler(FSW_OnRenamed);
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Created += new FileSystemEventHandler(OnCreated);
            watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            watcher.Error += new ErrorEventHandler(OnError);

            // The "*.*" filter reports every name, including names without an extension.
            watcher.Filter = "*.*";

            watcher.IncludeSubdirectories = true;
            watcher.EnableRaisingEvents = true;
            // Setting fl_watcher stops EliminatiLoc2. While events are on, local deletions reach
            // the queue through OnDeleted instead.
            fl_watcher = true;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void FSW_OnRenamed(object sender, RenamedEventArgs e)
        {
            if (e.FullPath.IndexOf("desktop.ini") >= 0)
            {
                return;
            }

            if (File.Exists(e.FullPath))
            {
                /*
                 * elimino se si tratta di un file appena creato, in quanto in genere genera
                 * innumerevoli eventi successivi
                 */
                if (copz.g_watcher == 0)
                {
                    if (Path.GetFileNameWithoutExtension(e.FullPath).StartsWith("Nuovo "))
                    {
                        return;
                    }
                    FileInfo fi = new FileInfo(e.FullPath);
                    if (fi.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        return;
                    }


                    // Renames between .csv, .xlsx or .docx and .tmp or no extension are ignored in
                    // either direction. For example, Report.xlsx renamed to A1B2.tmp queues
                    // nothing, and neither does A1B2.tmp renamed to Report.xlsx.
                    if (Path.GetExtension(e.OldFullPath) == ".csv")
                    {
                        if (Path.GetExtension(e.FullPath) == ".tmp" || Path.GetExtension(e.FullPath) == "")
                        {
                            return;
                        }
                    }
                    if (Path.GetExtension(e.OldFullPath) == ".xlsx")
                    {
                        if (Path.GetExtension(e.FullPath) == ".tmp" || Path.GetExtension(e.FullPath) == "")
                        {
                            return;
                        }
                    }
                    if (Path.GetExtension(e.OldFullPath) == ".docx")
                    {
                        if (Path.GetExtension(e.FullPath) == ".tmp" || Path.GetExtension(e.FullPath) == "")
                        {
                            return;
                        }
                    }

                    if (Path.GetExtension(e.OldFullPath) == "" || Path.GetExtension(e.OldFullPath) == ".tmp")
                    {
                        if (Path.GetExtension(e.FullPath) == ".xlsx")
                        {
                            return;
                        }
                        if (Path.GetExtension(e.FullPath) == ".docx")
                        {
                            return;
                        }
                        if (Path.GetExtension(e.FullPath) == ".csv")
                        {
                            return;
                        }
                    }
                    /*
                     * Se i file era stati creati da meno di un minuto non inserisce il
                     * trasferimento.
                     */
                    TimeSpan ts = DateTime.Now - fi.CreationTime;
                    // Example: a file created 30 seconds ago gives 0.5 minutes and is only logged.
                    // One created two minutes ago is queued.
                    if (ts.TotalMinutes > 1)
                    {
                        // A nonzero g_watcher makes LeggiCartellaLocale return at once, so local
                        // scanning stops until SyncNow has carried out this rename, or finds no
                        // rename pending any more, and clears the field.
                        g_watcher = 1;
                        copz.WriteLog(0, "Watcher", "File Renamed: {" + e.OldFullPath + "} " + e.FullPath+" - ext= ["+Path.GetExtension(e.FullPath)+"]");
                        // No tc_files row is looked up, so idfile is 0. AggiungiTrasferimento2
                        // makes the new path relative and keeps the old one full for SyncNow to
                        // cut.
                        AggiungiTrasferimento2(id_cart, "M", "F", 0, e.OldFullPath + "{[@SOLMEREN]}" + e.FullPath, 1, "REN",tc_trasf);
                    }
                    else
                    {
                        copz.WriteLog(0, "Watcher", "File Renamed: {" + e.OldFullPath + "} " + e.FullPath+ " meno di un minuto dalla creazione.");
                    }
                }
            }
            // The same steps apply to folders, without the extension patterns. A folder rename is
            // queued with tipo D.
            if (Directory.Exists(e.FullPath))
            {
                if (copz.g_watcher == 0)
                {
                    if (Path.GetFileNameWithoutExtension(e.FullPath).StartsWith("Nuovo "))
                    {
                        return;
                    }
                    // FileInfo is used on a folder path only to read its attributes and creation
                    // time, which it reports for folders as well.
                    FileInfo fi = new FileInfo(e.FullPath);
                    if (fi.Attributes.HasFlag(FileAttributes.Hidden))
                    {
                        return;
                    }

                    /*
                     * Se le cartelle erano state create da meno di un minuto non inserisce il
                     * trasferimento.
                     */
                    TimeSpan ts = DateTime.Now - fi.CreationTime;
                    if (ts.TotalMinutes > 1)
                    {
                        g_watcher = 1;
                        AggiungiTrasferimento2(id_cart, "M", "D", 0, e.OldFullPath + "{[@SOLMEREN]}" + e.FullPath, 1, "REN",tc_trasf);
                        copz.WriteLog(0, "Watcher", "Cart Renamed: {" + e.OldFullPath + "} " + e.FullPath);
                    }
                }
            }
        }

        /// <summary>
        /// Handles content changes of files. Folders, desktop.ini and hidden files are dropped, and
        /// the event is logged with its relative name.
        /// </summary>
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }
            if (Path.GetFileName(e.FullPath).ToLower() == "desktop.ini")
            {
                return;
            }
            if (Directory.Exists(e.FullPath))
            {
                return; // scarto le cartelle
            }
            string tipo = "F";
            if (Directory.Exists(e.FullPath))
            {
                tipo = "D";
            }
            /*
            * g_locdir è il prefisso (cartella locale) da scartare
            */
            string fn2 = e.FullPath;
            try
            {
                // Example: with g_locdir C:\Sync (7 characters), the path C:\Sync\a\b.txt becomes
                // a\b.txt after skipping 8 characters, the root plus its separator. A shorter path
                // throws here, and the catch keeps the full path.
                fn2 = fn2.Substring(g_locdir.Length + 1);
            }
            catch { }

         


            string fn = e.FullPath;
            DateTime dal = DateTime.Now;
            if (tipo == "D")
            {
                DirectoryInfo di = new DirectoryInfo(fn);
                dal = di.LastWriteTime;
            }
            else
            {
                FileInfo fi = new FileInfo(fn);
                dal = fi.LastWriteTime;
                if (fi.Attributes.HasFlag(FileAttributes.Hidden))
                {
                    return;
                }
            }
            copz.WriteLog(0, "Watcher", "Changed: "+tipo+" "+ e.FullPath+" - "+fn2);

            // A second event for the same relative name within 5 seconds of the recorded one is
            // dropped.
            if (fn2 == g_w_lastchanged)
            {
                TimeSpan da1 = DateTime.Now - g_w_timechanged;
                if (da1.TotalSeconds < 5)
                {
                    return;
                }
            }
            int idx = -1;
            try
            {
                idx = TrovaFile(fn2);
            }
            catch { }
            idx = -1;
            if (idx >= 0)
            {
                g_w_timechanged = DateTime.Now;
                g_w_lastchanged = fn2;
                fn2 = copz.nomePC2Cloud(fn2);
                tc_files.Rows[idx]["AKF_DATAUM"] = dal;
                tc_files.Rows[idx]["AKF_AGGIORNARE"] = "N";

                Int32 num = Convert.ToInt32(tc_files.Rows[idx]["AKF_ID"]);

                AggiungiTrasferimento2(id_cart, "U", tipo, num, fn2, 1, "W-CHA", tc_trasf);
            }

        }

        /// <summary>
        /// Evento watcher per creazione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            // Created events are only logged. New items reach tc_files through the next scan,
            // which skips anything created less than 20 seconds earlier.
            if (Path.GetFileName(e.FullPath).ToLower() == "desktop.ini")
            {
                return;
            }
            string tipo = "F";
            if (Directory.Exists(e.FullPath))
            {
                tipo = "D";
            }
            /*
            * g_locdir è il prefisso (cartella locale) da scartare
            */
            string fn = e.FullPath;
            try
            {
                fn = fn.Substring(g_locdir.Length + 1);
            }
            catch { }

            copz.WriteLog(0, "Watcher", "Created: " + tipo + " " + e.FullPath + " - " + fn);
        }

        /// <summary>
        /// Evento watcher per eliminazione
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            // Turns a local deletion into a queued remote removal ('r') of the matching tc_files
            // row. If no folder is transferring, it runs SyncNow at once. Items with no row in
            // tc_files are only logged.
            if (Path.GetFileName(e.FullPath).ToLower() == "desktop.ini")
            {
                return;
            }
            // The deleted path no longer exists, so this check gives F. The row's own AKF_TIPO
            // corrects it further down.
            string tipo = "F";
            if (Directory.Exists(e.FullPath))
            {
                tipo = "D";
            }
            /*
            * g_locdir è il prefisso (cartella locale) da scartare
            */
            string fn = e.FullPath;
            try
            {
                fn = fn.Substring(g_locdir.Length + 1);
            }
            catch { }
            copz.WriteLog(0, "Watcher", "Deleted: " + tipo + " " + e.FullPath + " - " + fn);



            // TrovaFile looks the relative name up by the key (id_cart, name), spelled exactly as
            // AggiungiFileMP stored it, and returns the row's position in tc_files.Rows or -1.
            int idx = TrovaFile(fn);
            if (idx >= 0) //found
            {
                // The relative name goes through copz.nomePC2Cloud and gets g_remdir in front,
                // giving the remote path that the 'r' transfer deletes.
                fn = copz.nomePC2Cloud(fn);
                fn = g_remdir + "/" + fn;
                if (tc_files.Rows[idx]["AKF_TIPO"].ToString() == "D")
                {
                    tipo = "D";
                }

                // With AKF_AGGIORNARE 'N', AnalisiTrasferimenti skips this row, so the cloud date
                // still stored does not lead to a download of the file just removed.
                tc_files.Rows[idx]["AKF_DATAUM"] = DBNull.Value;
                tc_files.Rows[idx]["AKF_AGGIORNARE"] = "N";

                Int32 num = Convert.ToInt32(tc_files.Rows[idx]["AKF_ID"]);
                
                AggiungiTrasferimento2(id_cart, "r", tipo, num, fn, 1, "W-DEL",tc_trasf);

                if (GetFlSync() == false)
                {
                    try
                    {
                        SyncNow();
                    }
                    catch
                    {
                        // As after a failed pass: the shared flag is released, so transfers run again.
                        SetFlSync(false);
                        throw;
                    }
                }

            }

        }

        /// <summary>
        /// Gestione errore Watcher
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnError(object sender, ErrorEventArgs e)
        {
            // Stops watcher events and forces full comparisons. With g_volta at 0, the next pass
            // removes nothing through EliminatiSuCloud or EliminatiLoc. With fl_watcher false,
            // EliminatiLoc2 looks for local deletions again until Sincronizza turns the events
            // back on.
            copz.WriteLog(2, "Watcher", "Disabilito watcher");
            g_volta = 0; // forzo il confronto della cartella
            fl_watcher = false;
            watcher.EnableRaisingEvents = false;
            PrintException(e.GetException());
        }
        /// <summary>
        /// print error
        /// </summary>
        /// <param name="ex"></param>
        private void PrintException(Exception ex)
        {
            if (ex != null)
            {
                copz.WriteLog(0, "Watcher Error", "Message: " + ex.Message);
            }
        }
        /// <summary>
        /// conversione tempo UNIX in locale
        /// </summary>
        /// <param name="unixTimeStamp"></param>
        /// <returns></returns>
        static public DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // The seconds are added to the Unix epoch in UTC and the result is converted to local
            // time. For example, 3600 gives one hour after the epoch, shown in the machine's time
            // zone.
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            // Add the number of seconds in UNIX timestamp to be converted.
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
            return dtDateTime;
        }

        /// <summary>
        /// Aggiorna la tabella leggendo come fonte il json di api
        /// </summary>
        /// <param name="json"></param>
        private void AggiornaFiledaJson(string json)
        {
            // Parses the API listing by scanning the text. Each '{' whose first key is "path"
            // gives one row of a temporary table with path, type, date and size. The rows are then
            // fed to AggiungiFileMP as cloud items, the same way LeggiCartellaRemota feeds WebDAV
            // entries.
            DataTable tf = new DataTable();
            tf.Columns.Add("API_FILE");
            tf.Columns.Add("API_TIPO");
            tf.Columns.Add("API_DATA",typeof(DateTime));
            tf.Columns.Add("API_SIZE");
            int ix = 0;
            int ix2 = 0;
            DateTime d1 = DateTime.Now;
            string fs = json;
            string path;
            // The counter only caps how many records are read. The loop ends when no '{' is left
            // in the remaining text.
            for(int k=0; k < 1000000; k++)
            {
                path = "";
                /*
                 * Scorro il json
                 */
                ix = fs.IndexOf('{');
                if (ix < 0)
                {
                    break;
                }
                if (k % 100 == 0)
                {
                    copz.AggiornaStatoCartella(id_cart, 3, err_status, "Api " + k.ToString(), g_volta.ToString() + " Analisi");
                }
                // ix + 9 skips the '{', the 7 characters of "path": and the opening quote of the
                // value. ix2 is then the value's length up to its closing quote.
                if (fs.Substring(ix + 1).StartsWith("\"path\":"))
                {
                    // analizzo ogni records trovato 
                    ix2 = fs.Substring(ix + 9).IndexOf('\"');
                    path = fs.Substring(ix + 9, ix2);
                    if (g_remdir != "")
                    {
                        // With a remote root set, a value starting with "files" loses its first 6
                        // characters: that word and the separator after it.
                        if (path.StartsWith("files"))
                        {
                            try
                            {
                                path = path.Substring(6);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    fs = fs.Substring(ix + 1);
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                                continue;
                            }
                        }
                    }
                    // ix moves to the character after the value's closing quote. The fields up to
                    // the next '}' are split on commas and must be exactly three. They are read by
                    // position, not by key: a first value of 2 means folder and anything else
                    // file, then a Unix time, then a size.
                    ix += ix2 + 10;
                    ix2 = fs.Substring(ix + 1).IndexOf('}');
                    string[] st = fs.Substring(ix + 1, ix2).Split(',');
                    // Example: with a remote root set, {"path":"files/a/b.txt","k":1,"k":60,"k":7}
                    // gives API_FILE a/b.txt, type F, the local time one minute after the epoch,
                    // and size 7. A record whose path equals g_remdir is dropped.
                    if (st.Length == 3 && path.Trim() != g_remdir)
                    {
                        DataRow drf = tf.NewRow();
                        drf["API_FILE"] = path;
                        for (int k1 = 0; k1 < st.Length; k1++)
                        {
                            int ix1 = st[k1].IndexOf(':');
                            switch (k1)
                            {
                                case 0:
                                    if (st[k1].Substring(ix1 + 1) == "2")
                                    {
                                        drf["API_TIPO"] = "D";
                                    }
                                    else
                                    {
                                        drf["API_TIPO"] = "F";
                                    }

                                    break;
                                case 1:
                                    drf["API_DATA"] = UnixTimeStampToDateTime(Convert.ToDouble(st[k1].Substring(ix1 + 1)));
                                    break;
                                case 2:
                                    drf["API_SIZE"] = st[k1].Substring(ix1 + 1);
                                    break;
                            }
                        }
                        tf.Rows.Add(drf);
                    }
                    // Cuts the text at the record's closing brace, so the next search for '{'
                    // starts at the following record.
                    fs = fs.Substring(ix + ix2 + 1);
                }
            }
            TimeSpan t1 = DateTime.Now - d1;
            tempi += "J2Dt: " + t1.ToString(tsformat)+";";

            bool fl_apilog = false;
            StreamWriter sw2 = null;

            if (fl_apilog)
            {
                sw2 = new StreamWriter(copz.g_appdata + "\\api.txt");
            }
            d1 = DateTime.Now;
            // Each parsed row becomes a cloud-side item, with g_serv.g_pref as the prefix to cut.
            // A size that is not a number throws, and SincronizzaCartella answers that by
            // switching the API off; rows added before the throw stay.
            for (int i = 0; i < tf.Rows.Count; i++)
            {
                if (tf.Rows[i]["API_TIPO"].ToString() == "D")
                {
                    AggiungiFileMP(id_cart, "C", "D", tf.Rows[i]["API_FILE"].ToString(), Convert.ToDateTime(tf.Rows[i]["API_DATA"]), Convert.ToInt64(tf.Rows[i]["API_SIZE"]), g_serv.g_pref);
                }
                else
                {
                    AggiungiFileMP(id_cart, "C", "F", tf.Rows[i]["API_FILE"].ToString(), Convert.ToDateTime(tf.Rows[i]["API_DATA"]), Convert.ToInt64(tf.Rows[i]["API_SIZE"]), g_serv.g_pref);
                }
                if (fl_apilog)
                {
                    sw2.WriteLine(i.ToString().PadLeft(5, '0') + ";" + tf.Rows[i]["API_TIPO"].ToString().PadLeft(2) + ";" + Convert.ToDateTime(tf.Rows[i]["API_DATA"]).ToString("dd/MM/yy HH:mm:ss") + ";" + tf.Rows[i]["API_SIZE"].ToString().PadLeft(12) + ";" + tf.Rows[i]["API_FILE"].ToString());
                }
            }
            t1 = DateTime.Now - d1;
            tempi += "T2files: " + t1.ToString(tsformat) + ";";
            tf.Dispose();
            if (fl_apilog)
            {
                sw2.Close();
            }
        }
        /// <summary>
        /// Format for the timings in tempi. For example, 75 seconds is written as 01:15.
        /// </summary>
        private string tsformat = "mm\\:ss";
        /// <summary>
        /// Relative name and time of the last change recorded for OnChanged's 5-second check.
        /// </summary>
        private string g_w_lastchanged = "";
        private DateTime g_w_timechanged = DateTime.MinValue;
        /// <summary>
        /// Sincronizzazione logica
        /// </summary>
        /// <param name="cartella"></param>
        // The pass and the watcher's handlers, which run on the watcher's thread, change the same
        // tables: they are synchronized on this folder, so they run one at a time.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SincronizzaCartella(string cartella)
        {

            // One full pass: scan locally, save, check local deletions, read the remote side
            // through the API or WebDAV, save, analyse, then run the queue. The order matters
            // because AnalisiTrasferimenti compares the local and cloud dates that the two scans
            // have just written into the same rows.
            p_num = 0;
            p_fase = "Loc";
            DateTime dd = DateTime.Now;
            DateTime d1 = DateTime.Now;
            try
            {
                // Exceptions from the local scan are swallowed here. LeggiCartellaLocale reports
                // its own access problems through err_status and AggiungiEvento.
                LeggiCartellaLocale(cartella);

                copz.AggiornaStatoCartella(id_cart, 1, 0, p_fase + ": " + tc_files.Rows.Count.ToString() + " / " + tc_files.Rows.Count.ToString(), g_volta.ToString() + " Connesso");

            }
            catch (Exception)
            {
            }
            TimeSpan t1 = DateTime.Now - d1;
            // tempi restarts here with plain assignment, so it holds only the current pass's
            // timings.
            tempi = "Loc: " + t1.ToString(tsformat) + ";";
            d1 = DateTime.Now;
            // Saving and reloading right after the scan turns newly added rows into unchanged
            // ones. The deletion checks that follow skip rows still in the Added state.
            UpdateFiles();
            t1 = DateTime.Now - d1;
            tempi += "Upd1: " + t1.ToString(tsformat) + ";";
            // Local deletions are looked for only when the folder also uploads. With g_ud 'D',
            // these checks never queue a cloud removal.
            if (g_ud != "D")
            {
                // Folders first, then files. EliminatiLoc2 returns at once while the watcher is
                // running.
                EliminatiLoc2(cartella, null, true);
                EliminatiLoc2(cartella, null, false);
            }

            p_num = 0;
            p_fase = "Cl.";
            if (g_serv.fl_api)
            {

                t1 = DateTime.Now - g_data_api;
                // Example: a pass 40 seconds after the last API read skips the remote read
                // entirely, so its analysis works with the cloud dates already in tc_files.
                if (t1.TotalMinutes > 1)
                {
                    g_data_api = DateTime.Now;
                    d1 = DateTime.Now;
                    // A null result, or an exception while parsing it, switches g_serv.fl_api off.
                    // This pass then falls back to LeggiCartellaRemota, and so does every later
                    // pass while the flag stays off.
                    string json = g_serv.LeggiCartellaRemotaAPI(g_dr["AKC_CCLOUD"].ToString());
                    t1 = DateTime.Now - d1;
                    tempi += "api: " + t1.ToString(tsformat) + ";";
                    if (json != null)
                    {
                        try
                        {
                            d1 = DateTime.Now;
                            AggiornaFiledaJson(json);
                            t1 = DateTime.Now - d1;
                        }
                        catch (Exception)
                        {
                            // se ci sono problemi passo a metodo webdav
                            g_serv.fl_api = false;
                        }
                    }
                    else
                    {
                        // se ci sono problemi passo a metodo webdav
                        g_serv.fl_api = false;
                    }
                }
                // The missing API is reported with code 24 and the text "no API".
                if (g_serv.fl_api == false)
                {
                    copz.AggiornaStatoCartella(id_cart, stato, 24, "no API", g_volta.ToString() + " Api non attive");
                }
            }

            // When the API is off, whether from the start or just now, the remote tree is walked
            // over WebDAV in this same pass.
            if (g_serv.fl_api == false)
            {
                d1 = DateTime.Now;
                LeggiCartellaRemota(g_dr["AKC_CCLOUD"].ToString());
                t1 = DateTime.Now - d1;
                tempi += "LCR Wd: " + t1.ToString(tsformat) + ";";
                copz.AggiornaStatoCartella(id_cart, 1, 0, p_fase + ": " + tc_files.Rows.Count.ToString() + " / " + tc_files.Rows.Count.ToString(), g_volta.ToString() + " Connesso");
            }

            p_num = 0;

            // Saving again before the analysis reloads the rows with both sides' dates and settles
            // the rows the remote scan added.
            UpdateFiles();
            d1 = DateTime.Now;
            AnalisiTrasferimenti();
            t1 = DateTime.Now - d1;
            tempi += "ant: " + t1.ToString(tsformat) + ";";
            /*
             * Tempo di elaborazione
             */
            t1 = DateTime.Now - dd;
            d1 = DateTime.Now;
            // g_volta stops at 2; only SyncNow and OnError set it back to 0.
            if (g_volta < 2)
            {
                g_volta++;
            }
            // If another folder holds the transfer flag, the queue waits in tc_trasf. The next
            // pass tries again, and the end of Sincronizza writes it to the database.
            if (GetFlSync() == false)
            {
                SyncNow();
            }
            t1 = DateTime.Now - d1;
            tempi += "Sync: " + t1.ToString(tsformat) + ";";
            // The transfers changed dates and flags in tc_files, so they are saved before the next
            // pass.
            UpdateFiles();
            copz.SetIcon2(cartella, 1);
            try
            {
                // Completed transfer rows ('S') of this folder are removed from the database, and
                // the pending rows are reloaded. Rows marked 'E' stay in the database but are not
                // loaded again, since the select only takes AKT_FATTO 'N'.
                SQLiteCommand c = new SQLiteCommand("DELETE FROM AKT_TRASF WHERE AKT_FATTO='S' AND AKT_C_ID=" + id_cart.ToString(), sq);
                c.ExecuteNonQuery();

                tc_trasf.Rows.Clear();

                try
                {
                    a_tr.Fill(tc_trasf);
                }
                catch (Exception)
                {
                }
            }
            catch { }
        }
        /// <summary>
        /// Compares each marked row's local and cloud dates and queues the transfer that makes them
        /// agree, honouring g_ud: 'U' folders never download and 'D' folders never upload. Rows
        /// known to neither side are removed together with their pending transfers. Progress is
        /// reported every hundred rows, and the table is saved at the end.
        /// </summary>
        private void AnalisiTrasferimenti()
        {
            DataView dv = tc_files.DefaultView;

            dv.RowFilter = "AKF_C_ID=" + id_cart.ToString();
            if (dv == null)
            {
                err_status = 10;
                stato = 10;
                Errore = "Impossibile leggere tabella Files";
                return;
            }
            if(dv.Count > 0)
            {
                if (stato == 1)
                {
                    stato = 2;
                    copz.AggiornaStatoCartella(id_cart, stato, err_status, Errore, g_volta.ToString() + " Connesso");
                }

            }
            int icnt = 0;
            int nusc = 0;
            foreach (DataRowView dr in dv)
            {
                // A row with neither a local nor a cloud date stands for an item gone from both
                // sides. It is logged as DELROW, pending transfers with the same AKF_ID are
                // dropped, and the row is deleted.
                if (dr["AKF_DATAUM"].ToString() == "" && dr["AKF_CL_DATAUM"].ToString() == "")
                {
                    /*
                     * error not found
                     */
                    copz.AggiungiEvento(id_cart, 0, "DELROW", dr["AKF_FILE"].ToString() + " su DB, ma non su PC nè Cloud", "");

                    /*
                     * elimino eventuali trasferimenti
                     */
                    for (int t = 0; t < tc_trasf.Rows.Count; t++)
                    {
                        if (tc_trasf.Rows[t]["AKT_F_ID"].ToString() == dr["AKF_ID"].ToString())
                        {
                            tc_trasf.Rows[t].Delete();
                        }
                    }
                    dr.Delete();

                    continue;
                }

                icnt++;
                if (icnt % 100 == 0)
                {
                    copz.AggiornaStatoCartella(id_cart, 3, err_status, "An." + icnt.ToString() + " / " + dv.Count.ToString(), g_volta.ToString() + " Analisi");
                }
                if (dr["AKF_TIPO"].ToString() == "F")
                {
                    /*
                     * File
                     */
                    if (dr["AKF_AGGIORNARE"].ToString() == "N")
                    {
                        continue;
                    }
                    // After every thousand marked files, SyncNow runs in the middle of the
                    // analysis if no other folder is transferring, which keeps the queue short on
                    // large trees.
                    nusc++;
                    if (nusc > 1000)
                    {
                        nusc = 0;
                        if (GetFlSync() == false)
                        {
                            SyncNow();
                        }

                    }

                    // The mark is cleared before queuing. A failure while queuing sets it to 'E'
                    // further down.
                    dr["AKF_AGGIORNARE"] = "N";
                    DateTime d1 = DateTime.MinValue;
                    DateTime d2 = DateTime.MinValue;
                    DateTime dt = DateTime.MinValue;
                    try
                    {
                        d1 = Convert.ToDateTime(dr["AKF_DATAUM"]);
                    }
                    catch { }
                    try
                    {
                        d2 = Convert.ToDateTime(dr["AKF_CL_DATAUM"]);
                    }
                    catch { }
                    try
                    {
                        if (dr["AKF_DB_DATAUM"].ToString() != "") dt = Convert.ToDateTime(dr["AKF_DB_DATAUM"]);
                    }
                    catch { }
                    // When both dates exist and are equal, the DB date catches up. The deletion
                    // checks later treat a row that has a DB date but is missing on one side as
                    // deleted there.
                    if (d1 != DateTime.MinValue && d2 != DateTime.MinValue)
                    {
                        if (d1 == d2 && dt < d1)
                        {
                            dr["AKF_DB_DATAUM"] = d1;
                        }
                    }
                    // dx is local minus cloud. Below -1 second the cloud copy is newer and is
                    // downloaded; above 1 second the local copy is newer and is uploaded; in
                    // between nothing is queued. A missing side reads as MinValue, so a file only
                    // on the cloud gives a very large negative dx and is downloaded, and one only
                    // on the PC is uploaded. Example: local 10:00:05 and cloud 10:00:00 give 5
                    // seconds, an upload.
                    TimeSpan dx = d1 - d2;
                    if (dx.TotalSeconds < -1)
                    {
                        if (g_ud != "U")
                        {
                            try
                            {
                                copz.AggiungiEvento(id_cart, 0, "FNSS01", dr["AKF_FILE"].ToString(), "d_loc=" + d1.ToString("dd/MM/yy HH:mm:ss") + "d_cl=" + d2.ToString("dd/MM/yy HH:mm:ss"));
                                AggiungiTrasferimento2(id_cart, "D", "F", Convert.ToInt32(dr["AKF_ID"]), dr["AKF_FILE"].ToString(), 7, "FNNS",tc_trasf);
                            }
                            catch (Exception e)
                            {
                                dr["AKF_AGGIORNARE"] = "E";
                                err_status = e.HResult;
                                Errore = e.Message;
                                // A failure to queue marks this row 'E', keeps the exception's
                                // code and message, and leaves the whole loop. Later rows wait for
                                // the next pass.
                                break;
                            }
                            dr["AKF_AGGIORNARE"] = "N";
                        }
                    }
                    if (dx.TotalSeconds > 1)
                    {
                        if (g_ud != "D")
                        {
                            try
                            {
                                AggiungiTrasferimento2(id_cart, "U", "F", Convert.ToInt32(dr["AKF_ID"]), dr["AKF_FILE"].ToString(), 7, "FSNN",tc_trasf);
                            }
                            catch (Exception e)
                            {
                                dr["AKF_AGGIORNARE"] = "E";
                                err_status = e.HResult;
                                Errore = e.Message;
                                break;
                            }
                            dr["AKF_AGGIORNARE"] = "N";
                        }
                    }
                }
                if (dr["AKF_TIPO"].ToString() == "D" && dr["AKF_AGGIORNARE"].ToString() != "N")
                {
                    dr["AKF_AGGIORNARE"] = "N";

                    // A folder known only on the cloud is created locally ('D'), unless the folder
                    // only uploads.
                    if (dr["AKF_DATAUM"].ToString() == "" && dr["AKF_CL_DATAUM"].ToString() != "" && g_ud != "U")
                    {
                        try
                        {
                            copz.AggiungiEvento(id_cart, 0, "CNSS01", dr["AKF_FILE"].ToString(), "");
                            AggiungiTrasferimento2(id_cart, "D", "D", Convert.ToInt32(dr["AKF_ID"]), dr["AKF_FILE"].ToString(), 7, "CNNS01",tc_trasf);
                        }
                        catch (Exception e)
                        {
                            dr["AKF_AGGIORNARE"] = "E";
                            err_status = e.HResult;
                            Errore = e.Message;
                            break;
                        }
                        dr["AKF_AGGIORNARE"] = "N";
                    }
                    // A folder known only locally is created on the cloud ('U'), unless the folder
                    // only downloads. The row whose name is a single backslash is never sent.
                    if (dr["AKF_DATAUM"].ToString() != "" && dr["AKF_CL_DATAUM"].ToString() == "" && g_ud != "D"  && dr["AKF_FILE"].ToString()!="\\")
                    {
                        try
                        {
                            copz.AggiungiEvento(id_cart, 0, "CSNN01", dr["AKF_FILE"].ToString(), "");
                            AggiungiTrasferimento2(id_cart, "U", "D", Convert.ToInt32(dr["AKF_ID"]), dr["AKF_FILE"].ToString(), 7, "CSNN01",tc_trasf);
                        }
                        catch (Exception e)
                        {
                            dr["AKF_AGGIORNARE"] = "E";
                            err_status = e.HResult;
                            Errore = e.Message;
                            break;
                        }
                        dr["AKF_AGGIORNARE"] = "N";
                    }
                    // Folder rows get the same DB date catch-up as files once both dates are
                    // present and equal.
                    DateTime d1 = DateTime.MinValue;
                    DateTime d2 = DateTime.MinValue;
                    DateTime dt = DateTime.MinValue;
                    try
                    {
                        d1 = Convert.ToDateTime(dr["AKF_DATAUM"]);
                    }
                    catch { }
                    try
                    {
                        d2 = Convert.ToDateTime(dr["AKF_CL_DATAUM"]);
                    }
                    catch { }
                    try
                    {
                        if (dr["AKF_DB_DATAUM"].ToString() != "") dt = Convert.ToDateTime(dr["AKF_DB_DATAUM"]);
                    }
                    catch { }
                    if (d1 != DateTime.MinValue && d2 != DateTime.MinValue)
                    {
                        if (d1 == d2 && dt < d1)
                        {
                            dr["AKF_DB_DATAUM"] = d1;
                        }
                    }
                }
            }
            copz.AggiornaStatoCartella(id_cart, 3, err_status, "An." + dv.Count.ToString() + " / " + dv.Count.ToString(), g_volta.ToString() + " Analisi");
            UpdateFiles();
        }

        /// <summary>
        /// Lista locale
        /// </summary>
        /// <param name="cartella"></param>
        private void LeggiCartellaLocale(string cartella)
        {
            // Walks one local level and then recurses into its subfolders, adding each item
            // through AggiungiFileMP with its last write time. After the subfolders and after the
            // files of a level, EliminatiLoc compares that level's list with the stored rows.
            if (g_watcher != 0)
            {
                return;
            }
            /*
            * ottengo tutte le directory al livello corrente
            */

            string[] dirs;
            try
            {
                // A level that cannot be listed sets err_status 2, logs an event and is skipped
                // with everything below it.
                dirs = Directory.GetDirectories(cartella);
            }
            catch (Exception e)
            {
                err_status = 2;
                Errore = "Error accessing local folder: " + cartella;
                AggiungiEvento("A", Errore, e.Message);
                return;
            }
            System.Threading.Thread.Sleep(10);
            for (int d = 0; d < dirs.Length; d++)
            {
                /*
                 * Nella directory corrente elabora le subdir
                 */
                FileInfo dirInfo = null;
                string dirname = dirs[d];
                DirectoryInfo dirinfo2=null;

                try
                {
                    dirInfo = new FileInfo(dirs[d]);
                    dirname = dirInfo.Name;
                    dirinfo2 =  new DirectoryInfo(dirs[d]);
                    TimeSpan da1 = DateTime.Now-dirinfo2.CreationTime;
                    // Folders created less than 20 seconds ago are skipped this pass, as are files
                    // further down. They are picked up once they are older.
                    if (da1.TotalSeconds < 20)
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    err_status = 3;
                    Errore = "Error accessing local folder: " + cartella + " - "+dirs[d];
                    AggiungiEvento("A", Errore, e.Message);
                    return;
                }
                DataRow drc = null;
                try
                {
                    // The full path and the folder's last write time go to AggiungiFileMP, which
                    // cuts g_locdir to make the stored name. It can return null over the
                    // free-version limit; then the checks below are skipped and the folder is
                    // still walked.
                    drc = AggiungiFileMP(Convert.ToInt32(g_dr["AK_ID"]), "L", "D",  dirs[d], dirinfo2.LastWriteTime, 0, "");
                }
                catch (Exception)
                {
                    return;
                }
                if (drc != null)
                {
                    // An excluded folder is not walked, so nothing below it enters tc_files from
                    // the local side.
                    if (drc["AKF_ESCLUSO"].ToString() == "S")
                    {
                        continue;
                    }
                    // A folder seen again on disk is no longer flagged as deleted.
                    if (drc["AKF_ELIMINATO"].ToString() == "S")
                    {
                        drc["AKF_ELIMINATO"] = "N";
                    }
                    int nt = 0;
                    try
                    {
                        if (drc["AKF_NUMTENTATIVI"].ToString() != "")
                        {
                            nt = Convert.ToInt32(drc["AKF_NUMTENTATIVI"]);
                        }
                    }
                    catch { }
                    // A folder row with ten or more recorded attempts ends this level's walk here.
                    // The remaining subfolders, the files and the deletion checks of this level
                    // are not run on this pass.
                    if (nt >= 10)
                    {
                        return;
                    }
                }

                try
                {
                    // cartella plus the folder's own name rebuilds the path GetDirectories
                    // returned.
                    LeggiCartellaLocale(cartella + "\\" + dirname);
                }
                catch (Exception e)
                {
                    err_status = 4;
                    Errore = "Error accessing local folder: " + cartella + " - " + dirs[d];
                    // A failure below is counted on the subfolder's row (AKF_NUMTENTATIVI,
                    // AKF_ERRMSG, AKF_ERRORE), and this level ends too.
                    copz.AggiungiEvento(id_cart, 1, "LOCALFOLDER", "File: [" + cartella + "\\" + dirname + "]", Errore + " : " + e.Message);

                    int nt = 0;
                    try
                    {
                        nt = Convert.ToInt32(drc["AKF_NUMTENTATIVI"]);
                    }
                    catch { }
                    nt++;
                    drc["AKF_NUMTENTATIVI"] = nt;
                    drc["AKF_ERRMSG"] = Errore;
                    drc["AKF_ERRORE"] = err_status;

                    return;
                }

            }
            // Runs only when the folder also uploads, using this level's folder list, after all
            // subfolders have been walked.
            if (g_ud != "D")
            {
                EliminatiLoc(cartella, dirs, true);
            }
            /*
             * ottengo tutti i files al livello corrente
             */
            System.Threading.Thread.Sleep(10);
            string[] files;
            try
            {
                files = Directory.GetFiles(cartella);
            }
            catch (Exception)
            {
                return;
            }
            for (int d = 0; d < files.Length; d++)
            {
                FileInfo fi = new FileInfo(files[d]);
                /*
                 * esclusione di files/cartelle nascosti
                 */
                if (fi.Attributes.HasFlag(FileAttributes.Hidden))
                {
                    continue;
                }
                if (files[d].IndexOf("desktop.ini") >= 0)
                {
                    continue;
                }

                // Files younger than 20 seconds wait for a later pass.
                TimeSpan da1 = DateTime.Now - fi.CreationTime;
                if (da1.TotalSeconds < 20)
                {
                    continue;
                }
                // Files are added with their last write time and length. AggiungiFileMP marks the
                // row only if that time is newer than the stored local date.
                AggiungiFileMP(id_cart, "L", "F", files[d], fi.LastWriteTime, fi.Length, "");
            }
            if (g_ud != "D")
            {
                EliminatiLoc(cartella, files, false);
            }

            /*
             * Solo nel primo giro mette l'icona ok sulle cartelle 
             * in fase di analisi. Nei successivi le mette all'inizio
             * o alla fine del giro.
             * Solo nel primo giro quando effettua l'analisi le cartelle
             * sono state già incontrate. Negli altri giri a fine giro.
            */
            if (g_volta == 0)
            {
                copz.SetIcon2(cartella, 1);
            }
        }

        /// <summary>
        /// Lista remota
        /// </summary>
        /// <param name="cartella"></param>
        private void LeggiCartellaRemota(string cartella)
        {
            // Walks the remote tree through the server's listing, twice per level: first the
            // subfolders, each added and then walked, then the files. Full remote paths (cartella,
            // '/', name) go to AggiungiFileMP with g_serv.g_pref as the prefix to cut. When the
            // folder also downloads, EliminatiSuCloud checks each list for items gone from the
            // cloud.
            List<CServerCloud.DorsatoFiles> dorsato = null;
            if (g_serv == null)
            {
                return;
            }
            // A null folder listing ends this level before its files are read.
            dorsato = g_serv.ListDirectory(cartella, true);
            if (dorsato != null)
            {
                for (int k = 0; k < dorsato.Count; k++)
                {
                    DataRow dr = AggiungiFileMP(id_cart, "C", "D", cartella + "/" + dorsato[k].nome, dorsato[k].lastmodified, dorsato[k].Lenght, g_serv.g_pref);
                    if (dr != null)
                    {
                        if (dr["AKF_ESCLUSO"].ToString() == "S")
                        {
                            continue;
                        }
                        if (dr["AKF_ELIMINATO"].ToString() == "S")
                        {
                            dr["AKF_ELIMINATO"] = "N";
                        }

                    }
                    string fn = cartella + "/" + dorsato[k].nome;
                    // At the remote root the child path is built without a doubled slash. A child
                    // whose path equals the current one is not walked, which stops the recursion
                    // on an entry naming the folder itself.
                    if (cartella == "/")
                    {
                        fn = "/" + dorsato[k].nome;
                    }
                    if (fn != cartella)
                    {
                        LeggiCartellaRemota(fn);
                    }
                }
                if (g_ud != "U")
                {
                    EliminatiSuCloud(cartella, dorsato, true, true);
                }
            }
            else
            {
                return;
            }
            System.Threading.Thread.Sleep(10);
            dorsato = g_serv.ListDirectory(cartella, false);
            if (dorsato != null)
            {
                for (int k = 0; k < dorsato.Count; k++)
                {
                    if (dorsato[k].isfolder == false)
                    {
                        // %23 in a file name is turned back into #, the form the local side uses.
                        // SyncNow encodes # as %23 again for server calls.
                        if (dorsato[k].nome.IndexOf("%23") > 0)
                        {
                            dorsato[k].nome = dorsato[k].nome.Replace("%23", "#");
                        }
                        AggiungiFileMP(id_cart, "C", "F", cartella + "/" + dorsato[k].nome, dorsato[k].lastmodified, dorsato[k].Lenght, g_serv.g_pref);
                    }
                }
                if (g_ud != "U")
                {
                    EliminatiSuCloud(cartella, dorsato, false, true);
                }
            }
        }

        /// <summary>
        /// Finds rows at one remote level that have a DB date, and so once existed on both sides,
        /// but are missing from the cloud listing, and queues their local removal ('R'). With
        /// primavolta true it only checks whether such a row exists, using the caller's listing. If
        /// one does, it calls itself with primavolta false, which lists the level again from the
        /// server before acting, so a single listing never removes anything locally.
        /// </summary>
        private void EliminatiSuCloud(string cartella, List<CServerCloud.DorsatoFiles> dorsato, bool onlyfolders, bool primavolta)
        {
            /* 
             * al primo giro non elimino
             */
            if (g_volta == 0) return;
            /*
             * ottiene la cartella remota (se non è la primavolta)
             */
            if (!primavolta)
            {
                dorsato = g_serv.ListDirectory(cartella, onlyfolders);
                if (dorsato == null)
                {
                    return;
                }
            }
            string g_rem = g_remdir.Replace("/", "\\");
            string g_loc = g_locdir;
            // rem_cart is the level's path below the remote root, without leading or trailing
            // slash. Example: root Rem and cartella Rem/a/ give a; at the root itself it is empty.
            string rem_cart = cartella.Substring(g_rem.Length);
            if (rem_cart.EndsWith("/"))
            {
                rem_cart = rem_cart.Substring(0, rem_cart.Length - 1);
            }
            if (rem_cart.StartsWith("/"))
            {
                rem_cart = rem_cart.Substring(1);
            }
            /*
             * ciclo sulle cartelle al primo giro
             */
            bool fl_trovati = false;
            for (int i = 0; i < tc_files.Rows.Count; i++)
            {
                if (Convert.ToInt32(tc_files.Rows[i]["AKF_C_ID"]) != id_cart)
                {
                    continue;
                }
                // Rows added since the last save are not checked, since they have no confirmed
                // history on both sides.
                if (tc_files.Rows[i].RowState == DataRowState.Added)
                {
                    continue;
                }
                // cartelle
                if (onlyfolders && tc_files.Rows[i]["AKF_TIPO"].ToString() != "D")
                {
                    continue;
                }
                // files
                if (onlyfolders == false && tc_files.Rows[i]["AKF_TIPO"].ToString() != "F")
                {
                    continue;
                }

                if (tc_files.Rows[i]["AKF_ELIMINATO"].ToString() == "S")
                {
                    continue;
                }
                if (tc_files.Rows[i]["AKF_ESCLUSO"].ToString() == "S")
                {
                    continue;
                }
                // Rows carrying any recorded error are left alone.
                if (tc_files.Rows[i]["AKF_ERRORE"].ToString() != "")
                {
                    continue;
                }


                // Stored names use backslashes and are switched to slashes to compare with remote
                // paths. dirp is the parent part: a/b.txt gives a, and b.txt gives empty. Only
                // rows whose parent equals rem_cart, this level, go on.
                string dir3 = tc_files.Rows[i]["AKF_FILE"].ToString().Replace("\\", "/");
                int ip = dir3.LastIndexOf('/');
                string dirp = "";
                if (ip > 0)
                {
                    dirp = dir3.Substring(0, ip);
                }
                /*
                 * Mi limito al livello corrente
                 */

                if (rem_cart != dirp)
                {
                    continue;
                }

                if (dir3 == rem_cart) continue;
                if (rem_cart == "")
                {
                    if (dir3.IndexOf('/') > 0) continue;
                }
                // se non inizia con la dir cloud non lo tengo
                if (dir3.StartsWith(rem_cart) == false) continue;

                DateTime dtdb = DateTime.MinValue;
                try
                {
                    dtdb = Convert.ToDateTime(tc_files.Rows[i]["AKF_DB_DATAUM"]);
                }
                catch { }
                dir3 = dir3.Replace("\\", "/");
                bool fl_trovato = false;
                // Example: at level a, the listing entry b.txt is compared as a/b.txt; at the
                // root, just as b.txt.
                for (int j = 0; j < dorsato.Count; j++)
                {
                    string full_cl_name = dorsato[j].nome;
                    if (rem_cart != "")
                    {
                        full_cl_name = rem_cart + "/" + dorsato[j].nome;
                    }
                    if (dir3 == full_cl_name)
                    {
                        fl_trovato = true; break;
                    }

                }
                // Checking mode: the first missing row with a DB date ends the loop. Rows without
                // a DB date were never on both sides and are not treated as deleted.
                if (primavolta)
                {
                    if (fl_trovato || dtdb == DateTime.MinValue)
                    {
                        continue;
                    }
                    fl_trovati = true;
                    break;
                }
                // Acting mode: the cloud date is cleared and the mark reset. Removal of the local
                // item, built as g_locdir plus the slash-form name, is queued with code CSSN05 for
                // folders or CSSN06 for files.
                if (!fl_trovato && dtdb != DateTime.MinValue)
                {
                    tc_files.Rows[i]["AKF_CL_DATAUM"] = DBNull.Value;
                    tc_files.Rows[i]["AKF_AGGIORNARE"] = "N";
                    if (onlyfolders)
                    {
                        copz.WriteTrasf(id_cart, "dCEEN010", g_loc + "\\" + dir3, "Esiste su pc e nel db, ma non su WD", "Elimina da PC");
                        AggiungiTrasferimento2(id_cart, "R", "D", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), g_loc + "\\" + dir3, 10, "CSSN05",tc_trasf);
                    }
                    else
                    {
                        copz.WriteTrasf(id_cart, "dFEEN010", g_loc + "\\" + dir3, "Esiste su pc e nel db, ma non su WD", "Elimina da PC");
                        AggiungiTrasferimento2(id_cart, "R", "F", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), g_loc + "\\" + dir3, 11, "CSSN06",tc_trasf);
                    }

                }
            }
            // The second call lists this level again before acting. The non-short-circuit & gives
            // the same result here as &&.
            if (primavolta & fl_trovati)
            {
                EliminatiSuCloud(cartella, dorsato, onlyfolders, false);
            }

        }

        /// <summary>
        /// item eliminati metodo veloce
        /// </summary>
        /// <param name="cartella"></param>
        /// <param name="fl"></param>
        /// <param name="onlyfolders"></param>
        private void EliminatiLoc2(string cartella, string[] fl, bool onlyfolders)
        {
            // Quick check for local deletions, run over the whole table once per pass while the
            // watcher is off. Rows of the requested type with no DB date whose local path no
            // longer exists get a remote removal ('r') queued with the full local path. Rows with
            // a DB date are left to EliminatiLoc during the local scan.
            if (fl_watcher)
            {
                return;
            }
            
            /*
             * ciclo sulle cartelle al primo giro
             */

            string filet;
            for (int i = 0; i < tc_files.Rows.Count; i++)
            {
                if (Convert.ToInt32(tc_files.Rows[i]["AKF_C_ID"]) != id_cart)
                {
                    continue;
                }
                if (tc_files.Rows[i].RowState == DataRowState.Added)
                {
                    continue;
                }
                // cartelle
                if (onlyfolders && tc_files.Rows[i]["AKF_TIPO"].ToString() != "D")
                {
                    continue;
                }
                // files
                if (onlyfolders == false && tc_files.Rows[i]["AKF_TIPO"].ToString() != "F")
                {
                    continue;
                }

                if (tc_files.Rows[i]["AKF_ELIMINATO"].ToString() == "S")
                {
                    continue;
                }
                if (tc_files.Rows[i]["AKF_ESCLUSO"].ToString() == "S")
                {
                    continue;
                }

                DateTime dtdb = DateTime.MinValue;
                try
                {
                    dtdb = Convert.ToDateTime(tc_files.Rows[i]["AKF_DB_DATAUM"]);
                }
                catch { }
                // su db esiste
                if (dtdb != DateTime.MinValue)
                {
                    continue;
                }
                // The stored relative name is joined to g_locdir. Example: root C:\Sync and
                // a\b.txt give C:\Sync\a\b.txt.
                filet = g_locdir + "\\" + tc_files.Rows[i]["AKF_FILE"].ToString();
                if (onlyfolders)
                {
                    if (System.IO.Directory.Exists(filet) == false)
                    {
                        AggiungiTrasferimento2(id_cart, "r", "D", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), filet, 12, "CSSN01",tc_trasf);
                    }

                }
                else
                {
                    if (System.IO.File.Exists(filet) == false)
                    {
                        int nt = 0;
                        try
                        {
                            nt = Convert.ToInt32(tc_files.Rows[i]["AKF_NUMTENTATIVI"]);
                        }
                        catch { }
                        // Files with more than ten recorded attempts are not queued again.
                        if (nt <= 10)
                        {
                            copz.WriteLog(0, "EliminatiLoc2", String.Format("File {0} - [{1}]", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), filet));
                            AggiungiTrasferimento2(id_cart, "r", "F", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), filet, 13, "CSSN02",tc_trasf);
                        }
                    }

                }
            }
        }


        /// <summary>
        /// item eliminati metodo lento
        /// </summary>
        /// <param name="cartella"></param>
        /// <param name="fl"></param>
        /// <param name="onlyfolders"></param>
        private void EliminatiLoc(string cartella, string[] fl, bool onlyfolders)
        {
            // Slow check for local deletions, called by LeggiCartellaLocale for each level with
            // that level's folder or file list. A row with a DB date that is missing from its
            // level's list, or whose parent folder no longer exists, is treated as deleted
            // locally: its local date is cleared and a remote removal ('r') of its cloud path is
            // queued. Nothing is removed on a pass with g_volta 0.
            if (g_volta == 0) return;
            string g_rem = g_remdir.Replace("/", "\\");
            string g_loc = g_locdir;
            // loc_cart is the level's path below g_locdir, without leading or trailing backslash;
            // at the root it is empty.
            string loc_cart = cartella.Substring(g_loc.Length);
            if (loc_cart.EndsWith("\\"))
            {
                loc_cart = loc_cart.Substring(0, loc_cart.Length - 1);
            }
            if (loc_cart.StartsWith("\\"))
            {
                loc_cart = loc_cart.Substring(1);
            }
            /*
             * ciclo sulle cartelle al primo giro
             */
            for (int i = 0; i < tc_files.Rows.Count; i++)
            {
                if (Convert.ToInt32(tc_files.Rows[i]["AKF_C_ID"]) != id_cart)
                {
                    continue;
                }
                if (tc_files.Rows[i].RowState == DataRowState.Added)
                {
                    continue;
                }
                // cartelle
                if (onlyfolders && tc_files.Rows[i]["AKF_TIPO"].ToString() != "D")
                {
                    continue;
                }
                // files
                if (onlyfolders == false && tc_files.Rows[i]["AKF_TIPO"].ToString() != "F")
                {
                    continue;
                }

                if (tc_files.Rows[i]["AKF_ELIMINATO"].ToString() == "S")
                {
                    continue;
                }
                if (tc_files.Rows[i]["AKF_ESCLUSO"].ToString() == "S")
                {
                    continue;
                }

                DateTime dtdb = DateTime.MinValue;
                try
                {
                    if (tc_files.Rows[i]["AKF_DB_DATAUM"].ToString() != "")
                    {
                        dtdb = Convert.ToDateTime(tc_files.Rows[i]["AKF_DB_DATAUM"]);
                    }
                }
                catch (Exception)
                {
                }
                // Rows never confirmed on both sides have no DB date and are left to
                // EliminatiLoc2.
                if (dtdb == DateTime.MinValue)
                {
                    continue;
                }
                string dir3 = tc_files.Rows[i]["AKF_FILE"].ToString();
                if (dir3.StartsWith(loc_cart) == false)
                {
                    continue;
                }
                int ip = dir3.LastIndexOf('\\');
                if (ip < 0) ip = dir3.LastIndexOf('/');
                string dirp = "";
                if (ip > 0)
                {
                    dirp = dir3.Substring(0, ip);
                }
                if (dir3 == loc_cart)
                {
                    continue;
                }
                if (loc_cart == "")
                {
                    if (dir3.IndexOf("/") > 0)
                    {
                        continue;
                    }
                }

                bool fl_trovato = false;
                // If the parent folder still exists, the row is judged only at its own level,
                // against that level's list, and skipped at every other level. If the parent is
                // gone, fl_trovato stays false, and the row is queued by any level whose path is a
                // prefix of its name. AggiungiTrasferimento2's id check then refuses the repeats.
                if (Directory.Exists(g_locdir + "\\" + dirp))
                {
                    // se non inizia con la dir locale non lo tengo
                    if (loc_cart == dirp && dir3.StartsWith(loc_cart))
                    {
                        // Example: at level a, with fl holding C:\Sync\a\x.txt, the name becomes
                        // a\x.txt. The row a\x.txt is found and kept, while a row a\y.txt is not
                        // found and is queued.
                        for (int j = 0; j < fl.Length; j++)
                        {
                            string fullnamex = Path.GetFileName(fl[j]);
                            if (loc_cart != "")
                            {
                                fullnamex = loc_cart + "\\" + fullnamex;
                            }
                            if (dir3 == fullnamex)
                            {
                                fl_trovato = true; break;
                            }

                        }
                    }
                    else
                    {
                        continue; // non c'è riscontro esco e passo al seguente
                    }
                }
                if (fl_trovato == false)
                {
                    tc_files.Rows[i]["AKF_DATAUM"] = DBNull.Value;
                    tc_files.Rows[i]["AKF_AGGIORNARE"] = "N";
                    // The cloud path is g_rem, the remote root with backslashes, then '/' and the
                    // name with slashes. Example: root Rem and a\b.txt give Rem/a/b.txt.
                    string cloud_path = g_rem + "/" + dir3.Replace("\\", "/");
                    if (onlyfolders)
                    {
                        copz.WriteTrasf(id_cart, "CNSS02", cloud_path, "Esiste su cloud e nel db, ma non su PC", "Elimina da Cloud");
                        AggiungiTrasferimento2(id_cart, "r", "D", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), cloud_path, 12, "CSSN03",tc_trasf);
                    }
                    else
                    {
                        int nt = 0;
                        try
                        {
                            nt = Convert.ToInt32(tc_files.Rows[i]["AKF_NUMTENTATIVI"]);
                        }
                        catch { }
                        if (nt <= 10)
                        {
                            copz.WriteLog(0, "EliminatiLoc2-2", String.Format("File {0} - [{1}]", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), cloud_path));
                            AggiungiTrasferimento2(id_cart, "r", "F", Convert.ToInt32(tc_files.Rows[i]["AKF_ID"]), cloud_path, 13, "CSSN04",tc_trasf);
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Aggiunge evento da visualizzare nel log nella finestra di gestione
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="descrizione"></param>
        /// <param name="errore"></param>
        public void AggiungiEvento(string tipo, string descrizione, string errore)
        {
            // Adds one row to copz.t_log for the management window and has copz write it out.
            // Entries of type SINCRONIZZA are not also written to the text log.
            if (tipo != "SINCRONIZZA")
            {
                copz.WriteLog(0, "Agg.Evento", tipo + " - " + descrizione + " - " + errore);
            }

            DataRow dr = copz.t_log.NewRow();
            dr["AKL_TSTAMP"] = DateTime.Now;
            dr["AKL_TIPO"] = tipo;
            dr["AKL_DESCR"] = descrizione;
            dr["AKL_ESITO"] = errore;
            dr["AKL_TIPOVIS"] = "N";
            dr["AKL_VIS"] = "N";

            copz.t_log.Rows.Add(dr);
            copz.ScriviLog();
        }


        /// <summary>
        /// Imposta icone stato sincronizzazione (attesa, ok) su tutte le subdir al livello indicato
        /// e risale la catena delle cartelle fino alla cartella sincronizzata
        /// </summary>
        /// <param name="locdir"></param>
        /// <param name="tipo"></param>
        /// <param name="last"></param>
        private void ImpostaIconaSinc(string locdir, int tipo, bool last)
        {
            // Sets the icon on locdir and then on each parent up to g_folder_primario, stopping
            // after the root. Example: with root C:\Sync, the path C:\Sync\a\b sets C:\Sync\a\b,
            // C:\Sync\a and C:\Sync. A path outside the root climbs until GetDirectoryName returns
            // null at the drive root, which ends the walk; any exception is swallowed.
            try
            {
                if (locdir == null)
                {
                    return;
                }
                copz.SetIcon2(locdir, tipo);
                if (last)
                {
                    return;
                }
                string parent = Path.GetDirectoryName(locdir);
                if (parent != g_folder_primario)
                {
                    ImpostaIconaSinc(parent, tipo, false);
                }
                else
                {
                    ImpostaIconaSinc(parent, tipo, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// esegui trasferimenti 
        /// assegna gli attributi di wait/overlapped per scartare i file durante la sincronizzazione
        /// </summary>
        /// <param name="locdir"></param>
        /// <returns></returns>
        private bool Trasferimento(string locdir)
        {
            if(tc_trasf.Rows.Count>0)
            {
                ImpostaIconaSinc(locdir, 0, false);
                bool rs = SyncNow();
                ImpostaIconaSinc(locdir, 1, false);
                return rs;
            }
            else
            {
                if (File.Exists(locdir + "\\.desktop.ini") == false)
                {
                    copz.SetIcon2(locdir, 1);
                }
            }

            return true;
        }
        /// <summary>
        /// Cambia attributi su file in download o upload
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="imposta"></param>
        private void ImpostaWait(string filePath, bool imposta)
        {
            // Marks the file Offline while it uploads and sets it to Normal afterwards.
            // SetAttributes replaces the whole attribute set. Errors, such as a missing file, are
            // ignored.
            try
            {
                if (imposta)
                {
                    System.IO.File.SetAttributes(filePath, FileAttributes.Offline);
                }
                else
                {
                    System.IO.File.SetAttributes(filePath, FileAttributes.Normal);
                }
            }
            catch { }
        }
        /// <summary>
        /// esegui trasferimenti 
        /// </summary>
        /// <returns></returns>
        private bool SyncNow()
        {
            // Runs the queued transfers for this folder. It is called from the scan loop, from
            // OnDeleted and every 1000 files during analysis, and callers first check
            // GetFlSync() so that a run already in progress in any folder is not entered
            // again.
            DataView dv = tc_trasf.DefaultView;
            string gfil="";
            int ndone = 0;
            int cnt = 0;
            // The flag is static, so while it is true no CCartella instance starts another SyncNow.
            // It is tested and set under its lock in one step, so two threads that both found it
            // false do not both run. It is cleared at the end of this method, or when the pass
            // (Sincronizza) or OnDeleted's run fails.
            lock (fl_sync_lock)
            {
                if (fl_sync)
                {
                    return false;
                }
                fl_sync = true;
            }
            // Only this folder's pending rows are taken, since tc_trasf can hold other folders'
            // rows as well.
            dv.RowFilter = "AKT_C_ID="+id_cart.ToString()+" AND AKT_FATTO='N'";
            if (dv.Count > 0)
            {
                cnt = dv.Count;
                // Rows queued in memory are written first and the table is refilled, so the view
                // works on database rows. g_volta 0 makes the next pass behave like the first.
                a_tr.Update(tc_trasf);

                tc_trasf.Rows.Clear();
                a_tr.Fill(tc_trasf);
                dv.RowFilter = "AKT_C_ID=" + id_cart.ToString() + " AND AKT_FATTO='N'";
                g_volta = 0;
                copz.AggiornaStatoCartella(id_cart, 4, err_status, "", g_volta.ToString()+" Sync "+dv.Count.ToString());
            }
            DateTime dtrit;
            /*
             * Ciclo passando per ultime le cartelle 
             * mi serve in caso gli eventi del FSWatcher fossero incompleti
             */
            for (int pass = 0; pass < 2; pass++)
            {
                // Pass 0 handles folder rows and pass 1 file rows, so folders exist locally and on
                // the cloud before files are moved into them.
                for (int i = 0; i < dv.Count; i++)
                {
                    DataRowView dr = dv[i];

                    // copz.g_reset stops this pass at the next row. Pass 1 stops the same way, and
                    // the final save below still runs.
                    if (copz.g_reset)
                    {
                        break;
                    }
                    /*
                     * tipo
                     * U=load
                     * D=download
                     * R=remove
                     * r= remote remove
                     * G=get (new file)
                     * M=move rename
                     */
                    /*
                     * Ciclo affidabile su le cartelle alla fine
                     */
                    if (dr["AKT_TIPO"].ToString() == "F" && pass == 0)
                    {
                        continue;
                    }
                    if (dr["AKT_TIPO"].ToString() == "D" && pass == 1)
                    {
                        continue;
                    }

                    g_serv.errore = "";
                    copz.AggiornaStatoCartella(id_cart, 4, err_status, "", g_volta.ToString() + " Sync " + dv.Count.ToString());
                    dtrit = DateTime.MinValue;
                    try
                    {
                        dtrit = Convert.ToDateTime(dr["AKT_TS_RITENTA"]);

                    }
                    catch { }
                    // A row given a retry time by AggiungiErrore is skipped until that time has
                    // passed.
                    if (dtrit > DateTime.Now)
                    {
                        continue;
                    }

                    /*
                     * Procede con i suoi tentativi
                     */
                    ndone++;

                    if (dr["AKT_TIPO"].ToString() == "F")
                    {
                        gfil = dr["AKT_FILE"].ToString();
                        gfil = gfil.Replace('/', '\\');
                        // A relative name over 256 characters fails for good: the transfer gets
                        // 'E' and error 99, and the file row gets 99 attempts, which keeps
                        // AnalisiFileBloccati from marking it again.
                        if (gfil.Length > 256)
                        {
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            copz.AggiungiEvento(id_cart, 1, "DOWNLOAD", "File: [" + g_locdir + "\\" + gfil + "]", "Nome di file troppo lungo per windows");
                            dr["AKT_FATTO"] = "E";
                            dr["AKT_ERRORE"] = "99";
                            dr["AKT_ERRMSG"] = "Nome di file troppo lungo per windows";
                            tc_files.Rows[idf]["AKF_AGGIORNARE"] = 'N';
                            tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = 99;
                            tc_files.Rows[idf]["AKF_ERRMSG"] = "Nome di file troppo lungo per windows";
                            continue;
                        }
                        string dir;
                        try
                        {
                            dir = Path.GetDirectoryName(gfil);
                        }
                        catch(Exception e)
                        {
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            copz.AggiungiEvento(id_cart, 1, "DOWNLOAD", "File: [" + g_locdir + "\\" + gfil + "]", "Impossibile trasferire il file: "+e.Message);
                            dr["AKT_FATTO"] = "E";
                            dr["AKT_ERRORE"] = "99";
                            dr["AKT_ERRMSG"] = e.Message;
                            tc_files.Rows[idf]["AKF_AGGIORNARE"] = 'N';
                            tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = 99;
                            tc_files.Rows[idf]["AKF_ERRMSG"] = e.Message;
                            continue;
                        }

                        // locdir is the item's local folder, made absolute when the stored name is
                        // relative. It is only used for icons.
                        string locdir = dir.Replace('/', '\\');
                        if (locdir.StartsWith(g_folder_primario) == false)
                        {
                            locdir = g_folder_primario + "\\" + locdir;
                        }

                        ImpostaIconaSinc(locdir, 1, false);
                        // Download: the file is fetched to g_locdir plus the name, with # sent as
                        // %23, and the row's cloud date is passed along as dcl.
                        if (dr["AKT_UD"].ToString() == "D")
                        {
                            DateTime dcl = DateTime.Now;
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            if (idf >= 0)
                            {
                                try
                                {
                                    dcl = Convert.ToDateTime(tc_files.Rows[idf]["AKF_CL_DATAUM"]);
                                }
                                catch { }
                            }
                            TimeSpan t1;
                            DateTime t0 = DateTime.Now;
                            bool rs = g_serv.DownloadFile(g_remdir + "/" + gfil.Replace('\\', '/').Replace("#", "%23"), g_locdir + "\\" + gfil, dcl);
                            t1 = DateTime.Now - t0;
                            if (rs)
                            {
                                FileInfo fi = new FileInfo(g_locdir + "\\" + gfil);
                                string sp = TempoTrasferimento(fi.Length, t1);

                                /*
                                 * verifica congruenza tra dimensione trasferita e dimensione file in cloud
                                 */
                                long cdim = Convert.ToInt64(tc_files.Rows[idf]["AKF_DIMD"]);

                                // A download counts only when the local length equals AKF_DIMD,
                                // the size last recorded. The local date is then set to the cloud
                                // date, so the next analysis finds them equal, and the attempts
                                // are reset. A length mismatch is handled like a failure.
                                if (fi.Length != cdim)
                                {
                                    // qualcosa non ha ben funzionato
                                    copz.AggiungiEvento(id_cart, 1, "DOWNLOAD", "File: [" + g_locdir + "\\" + gfil + "]", sp + " Dimensione file non ok: " + cdim.ToString()+" Trasf. "+ fi.Length.ToString());
                                    AggiungiErrore(dr.Row);
                                }
                                else
                                {
                                    copz.AggiungiEventoExt(id_cart, 1, "DOWNLOAD", gfil, g_serv.errore, gfil.Replace('\\', '/').Replace("#", "%23"), cdim.ToString(), sp);
                                    dr["AKT_FATTO"] = "S";

                                    tc_files.Rows[idf]["AKF_DATAUM"] = dcl;
                                    tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = 0;   // se va a buon fine azzero il tentativi
                                    tc_files.Rows[idf]["AKF_ERRMSG"] = "";

                                }
                            }
                            else
                            {
                                // Server error 99 fails the transfer for good, with 99 attempts on
                                // the file row. Other failures go through AggiungiErrore and are
                                // retried.
                                if (g_serv.err_status == 99)
                                {
                                    dr["AKT_FATTO"] = "E";
                                    dr["AKT_ERRORE"] = "99";
                                    dr["AKT_ERRMSG"] = g_serv.errore;
                                    tc_files.Rows[idf]["AKF_AGGIORNARE"] = 'N';
                                    tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = 99;
                                    tc_files.Rows[idf]["AKF_ERRMSG"] = g_serv.errore;
                                    continue;
                                }
                                copz.AggiungiEvento(id_cart, 2, "DOWNLOAD", "File: [" + g_locdir + "\\" + gfil + "]", g_serv.errore);
                                copz.WriteLog(2, "Download file " + g_remdir + "/" + gfil.Replace('\\', '/'), g_serv.errore);
                                AggiungiErrore(dr.Row);
                            }
                        }
                        // Upload: the local date and size stored in the row go with the file, and
                        // the file is marked Offline only for the duration of the call.
                        if (dr["AKT_UD"].ToString() == "U")
                        {
                            DateTime dt1 = DateTime.Now;
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            long dim = 0;
                            if (idf >= 0)
                            {
                                try
                                {
                                    dt1 = Convert.ToDateTime(tc_files.Rows[idf]["AKF_DATAUM"]);
                                    dim = Convert.ToInt64(tc_files.Rows[idf]["AKF_DIMD"]);
                                }
                                catch { }
                            }
                            TimeSpan t1;
                            DateTime t0 = DateTime.Now;
                            ImpostaWait(g_locdir + "\\" + gfil, true);
                            bool rs = g_serv.UploadFile(g_remdir + "/" + gfil.Replace('\\', '/').Replace("#", "%23"), g_locdir + "\\" + gfil, dt1);
                            t1 = DateTime.Now - t0;
                            ImpostaWait(g_locdir + "\\" + gfil, false);

                            // On success without server code 99, the cloud date is set to the
                            // local date so both sides match, and attempts are reset. With 99 the
                            // row stays pending and is tried again on a later run.
                            if (rs)
                            {
                                /*
                                 * se cambia qualcosa durante l'upload si attiva il watcher che richiede
                                 * un nuovo giro di controllo. 
                                 * In questo caso il trasferimento non è andato a buon fine
                                */
                                if (g_serv.err_status != 99)
                                {
                                    string sp = TempoTrasferimento(dim, t1);
                                    copz.AggiungiEventoExt(id_cart, 1, "UPLOAD", gfil, g_serv.errore, gfil.Replace('\\', '/').Replace("#", "%23"), dim.ToString(), sp);
                                    dr["AKT_FATTO"] = "S";
                                    tc_files.Rows[idf]["AKF_CL_DATAUM"] = dt1;
                                    tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = 0;   // se va a buon fine azzero il tentativi
                                    tc_files.Rows[idf]["AKF_ERRMSG"] = "";
                                }
                            }
                            else
                            {
                                // If the upload failed because the local file is gone, its row is
                                // dropped and the transfer is closed as done. Otherwise the
                                // failure is counted.
                                if (System.IO.File.Exists(g_locdir + "\\" + gfil) == false)
                                {
                                    try
                                    {
                                        tc_files.Rows[idf].Delete();
                                    }
                                    catch { }
                                    dr["AKT_FATTO"] = "S";
                                }
                                else
                                {
                                    copz.AggiungiEvento(id_cart, 2, "UPLOAD", "File: [" + g_locdir + "\\" + gfil + "]", g_serv.errore);
                                    copz.WriteLog(2, "Upload file " + g_remdir + "/" + gfil.Replace('\\', '/'), g_serv.errore);
                                    AggiungiErrore(dr.Row);
                                }

                            }
                        }
                        // Local removal ('R'): the file goes to the recycle bin, with errors
                        // ignored, and its row is removed through EliminaFile. If a row with its
                        // AKF_ID is still present, it is flagged AKF_ELIMINATO 'S'.
                        if (dr["AKT_UD"].ToString() == "R")
                        {
                            try
                            {
                                System.IO.ExtensionDeleteToRecycleBin.FileRecycle(gfil);
                            }
                            catch { }
                            EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), gfil);
                            copz.AggiungiEvento(id_cart, 1, "DEL", "File: [" + gfil + "]", g_serv.errore);
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            if (idf >= 0)
                            {
                                tc_files.Rows[idf]["AKF_ELIMINATO"] = "S";
                                tc_files.Rows[idf]["AKF_DATAUM"] = DBNull.Value;
                            }
                            dr["AKT_FATTO"] = "S";
                        }
                        // Remote removal ('r'): the path goes through copz.nomePC2Cloud before
                        // CancellaFile. On success the row is flagged deleted and the local row is
                        // removed as well; a failure is counted with AggiungiErrore.
                        if (dr["AKT_UD"].ToString() == "r")
                        {
                            string frel = gfil;
                            if (frel.Length > g_remdir.Length)
                            {
                                frel = frel.Substring(g_remdir.Length);
                            }
                            gfil = copz.nomePC2Cloud(gfil);
                            if (g_serv.CancellaFile(gfil))
                            {
                                copz.AggiungiEvento(id_cart, 1, "DEL", "Cloud File deleted: [" + gfil + "]", "");
                                try
                                {
                                    int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                                    if (idf >= 0)
                                    {
                                        tc_files.Rows[idf]["AKF_ELIMINATO"] = "S";
                                        tc_files.Rows[idf]["AKF_CL_DATAUM"] = DBNull.Value;
                                    }
                                    EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), g_locdir + "\\" + frel);
                                }
                                catch { }
                                dr["AKT_FATTO"] = "S";

                            }
                            else
                            {
                                copz.AggiungiEvento(id_cart, 2, "DEL", "Cloud File delete: [" + dir + "]", g_serv.errore);
                                copz.WriteLog(2, "Elimina cartella cloud", g_serv.errore);
                                AggiungiErrore(dr.Row);
                            }
                        }
                        // Rename ('M'): the stored text is split at the separator. The old path is
                        // made relative by cutting g_folder_primario's length, and both paths are
                        // joined to AKC_CCLOUD for the server call. On success the old row is
                        // removed, and a new row for the new name gets its cloud and DB dates
                        // equal to the local one, so the next analysis finds nothing to transfer.
                        // g_watcher is cleared so local scanning resumes.
                        if (dr["AKT_UD"].ToString() == "M")
                        {
                            dir = gfil.Replace("#", "%23");
                            int ix1 = dir.IndexOf("{[@SOLMEREN]}");
                            if (ix1 > 0)
                            {
                                string org = dir.Substring(0, ix1).Replace('\\', '/');
                                // 13 is the length of the {[@SOLMEREN]} separator.
                                string dst = dir.Substring(ix1 + 13).Replace('\\', '/');
                                org = org.Substring(g_folder_primario.Length);
                                if (org.StartsWith("/")) org = org.Substring(1);
                                dr["AKT_FATTO"] = "S";
                                if (g_serv.RinominaFile(g_dr["AKC_CCLOUD"].ToString() + "/" + org, g_dr["AKC_CCLOUD"].ToString() + "/" + dst))
                                {
                                    org = org.Replace("%23", "#").Replace('/', '\\');
                                    dst = dst.Replace("%23", "#").Replace('/', '\\');
                                    EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), g_locdir + "\\" + org);
                                    FileInfo fi = new FileInfo(g_locdir + "\\" + dst);
                                    DataRow drf = AggiungiFileMP(Convert.ToInt32(g_dr["AK_ID"]), "L", "F", g_locdir + "\\" + dst, fi.LastWriteTime, 0, "");
                                    drf["AKF_CL_DATAUM"] = fi.LastWriteTime;
                                    drf["AKF_DB_DATAUM"] = fi.LastWriteTime;
                                    copz.AggiungiEventoExt(id_cart, 1, "RENAME", org, g_serv.errore, dst, "", "");
                                    g_watcher = 0;

                                }
                                else
                                {
                                    copz.AggiungiEvento(id_cart, 2, "RENAME", "Rename File  [" + org + "] - " + dst, g_serv.errore);
                                    copz.WriteLog(2, "Rename file cloud", g_serv.errore);
                                    AggiungiErrore(dr.Row);
                                }
                            }
                        }

                    }
                    /*
                       * Tipo Cartella
                       */
                    if (dr["AKT_TIPO"].ToString() == "D")
                    {
                        // For folder rows, AKT_FILE holds the relative name, or a full path for
                        // local removals.
                        string dir = dr["AKT_FILE"].ToString();
                        string locdir = dir.Replace('/', '\\');
                        if (locdir.StartsWith(g_folder_primario) == false)
                        {
                            locdir = g_folder_primario + "\\" + locdir;
                        }

                        ImpostaIconaSinc(locdir, 1, false);

                        if (dr["AKT_UD"].ToString() == "D")
                        {
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            // A local folder path over 248 characters fails for good, and the row
                            // is also excluded so the folder is not offered again.
                            if ((g_dr["AKC_CLOC"].ToString() + "\\" + dir).Length > 248)
                            {
                                copz.AggiungiEvento(id_cart, 1, "DOWNLOAD", "File: [" + g_locdir + "\\" + dr["AKT_FILE"].ToString() + "]", "Nome di cartella troppo lungo per windows");
                                dr["AKT_FATTO"] = "E";
                                dr["AKT_ERRORE"] = "99";
                                dr["AKT_ERRMSG"] = "Nome di cartella troppo lungo per windows";
                                tc_files.Rows[idf]["AKF_AGGIORNARE"] = 'N';
                                tc_files.Rows[idf]["AKF_ESCLUSO"] = 'S';
                                tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = 99;
                                tc_files.Rows[idf]["AKF_ERRMSG"] = "Nome di cartella troppo lungo per windows";

                                continue;
                            }
                            // CreateDirectory also creates missing parents and does nothing if the
                            // folder exists. The row then takes the cloud date as its local and DB
                            // date, and the folder's write time is set to it.
                            System.IO.Directory.CreateDirectory(g_dr["AKC_CLOC"].ToString() + "\\" + dir);
                            
                            if (idf >= 0)
                            {
                                try
                                {
                                    tc_files.Rows[idf]["AKF_DATAUM"] = tc_files.Rows[idf]["AKF_CL_DATAUM"];
                                    tc_files.Rows[idf]["AKF_DB_DATAUM"] = tc_files.Rows[idf]["AKF_CL_DATAUM"];
                                    Directory.SetLastWriteTime(g_dr["AKC_CLOC"].ToString() + "\\" + dir, Convert.ToDateTime(tc_files.Rows[idf]["AKF_CL_DATAUM"]));
                                }
                                catch { }
                            }
                            copz.AggiungiEvento(id_cart, 1, "MKDIR", "Local Folder created: [" + g_dr["AKC_CLOC"].ToString() + "\\" + dir.Replace('/', '\\') + "]", "");

                            dr["AKT_FATTO"] = "S";
                        }
                        // Local folder removal: the folder goes to the recycle bin, and
                        // EliminaFile removes its row and, since it is a folder, every row below
                        // it.
                        if (dr["AKT_UD"].ToString() == "R")
                        {
                            try
                            {
                                System.IO.ExtensionDeleteToRecycleBin.DirectoryRecycle(dir);
                            }
                            catch { }
                            EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), dir);
                            copz.AggiungiEvento(id_cart, 1, "DELDIR", "Local Folder deleted: [" + dir + "]", "");
                            int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                            if (idf >= 0)
                            {
                                tc_files.Rows[idf]["AKF_ELIMINATO"] = "S";
                                tc_files.Rows[idf]["AKF_DATAUM"] = DBNull.Value;
                                tc_files.Rows[idf]["AKF_CL_DATAUM"] = DBNull.Value;
                            }
                            dr["AKT_FATTO"] = "S";
                        }
                        /*
                            * Tipi 
                            * U=load
                            * D=download
                            * R=remove
                            * r=remote remove
                            * G=get (new file)
                            * M=move rename
                        */
                        if (dr["AKT_UD"].ToString() == "r")
                        {
                            // Remote folder removal: # is encoded for the server, and on success
                            // the row is flagged deleted with every date cleared.
                            dir = dir.Replace("#", "%23");
                            if (g_serv.CancellaCartella(dir))
                            {
                                copz.AggiungiEvento(id_cart, 1, "DELDIR", "Cloud Folder deleted: [" + dir + "]", "");
                                int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                                if (idf >= 0)
                                {
                                    tc_files.Rows[idf]["AKF_ELIMINATO"] = "S";
                                    tc_files.Rows[idf]["AKF_AGGIORNARE"] = "N";
                                    tc_files.Rows[idf]["AKF_CL_DATAUM"] = DBNull.Value;
                                    tc_files.Rows[idf]["AKF_DB_DATAUM"] = DBNull.Value;
                                    tc_files.Rows[idf]["AKF_DATAUM"] = DBNull.Value;
                                }
                                dr["AKT_FATTO"] = "S";
                            }
                            else
                            {
                                copz.AggiungiEvento(id_cart, 2, "DELDIR", "Cloud Folder deleted: [" + g_dr["AKC_CCLOUD"].ToString() + "/" + dir + "]", "");
                                copz.WriteLog(2, "Elimina cartella cloud", g_serv.errore);
                                AggiungiErrore(dr.Row);
                            }
                        }
                        // Remote folder creation gets no retry time. After more than two failures
                        // the transfer fails for good ('E'), and the count and error are copied to
                        // the file row.
                        if (dr["AKT_UD"].ToString() == "U")
                        {
                            dir = dir.Replace("#", "%23");
                            if (g_serv.CreaCartella(g_dr["AKC_CCLOUD"].ToString() + "/" + dir))
                            {
                                copz.AggiungiEvento(id_cart, 1, "CLDIR", "Cloud Folder created: [" + g_dr["AKC_CCLOUD"].ToString() + "/" + dir + "]", "");
                                dr["AKT_FATTO"] = "S";
                            }
                            else
                            {
                                copz.AggiungiEvento(id_cart, 2, "CLDIR", "Cloud Folder not created: [" + g_dr["AKC_CCLOUD"].ToString() + "/" + dir + "]", g_serv.errore);
                                copz.WriteLog(2, "Crea cartella cloud", g_serv.errore);
                                int nt = 0;
                                try
                                {
                                    nt = Convert.ToInt32(dr["AKT_NUMTENTATIVI"]);
                                }
                                catch { }
                                nt++;
                                dr["AKT_NUMTENTATIVI"] = nt;
                                dr["AKT_ERRMSG"] = g_serv.errore;
                                dr["AKT_ERRORE"] = g_serv.err_status;
                                if (nt > 2)
                                {
                                    dr["AKT_FATTO"] = "E";
                                    int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                                    if (idf >= 0)
                                    {
                                        tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = nt;
                                        tc_files.Rows[idf]["AKF_ERRMSG"] = g_serv.errore;
                                        tc_files.Rows[idf]["AKF_ERRORE"] = g_serv.err_status;
                                    }
                                }
                            }
                        }
                        // Folder rename: after the server call, AggiornaFilesDopoRinomina rewrites
                        // every row under the old name to the new one, and the folder's own row is
                        // replaced by one for the new path.
                        if (dr["AKT_UD"].ToString() == "M")
                        {
                            dir = dir.Replace("#", "%23");
                            int ix1 = dir.IndexOf("{[@SOLMEREN]}");
                            if (ix1 > 0)
                            {
                                string org = dir.Substring(0, ix1);
                                string dst = dir.Substring(ix1 + 13);
                                org = org.Substring(g_folder_primario.Length);
                                if (org.StartsWith("/")) org = org.Substring(1);
                                dr["AKT_FATTO"] = "S";
                                g_serv.RinominaCartella(g_dr["AKC_CCLOUD"].ToString() + "/" + org, g_dr["AKC_CCLOUD"].ToString() + "/" + dst);
                                AggiornaFilesDopoRinomina(id_cart, org, dst);
                                EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), g_locdir + "\\" + org);
                                DirectoryInfo t_d1 = new DirectoryInfo(g_locdir + "\\" + dst);
                                AggiungiFileMP(Convert.ToInt32(g_dr["AK_ID"]), "L", "D", g_locdir + "\\" + dst, t_d1.LastWriteTime, 0, "");

                                copz.AggiungiEvento(id_cart, 1, "RENAME", "Rename Folder: [" + org + "] - " + dst, "Ok");
                                g_watcher = 0;
                            }

                        }
                        ImpostaIconaSinc(dir, 0, false);

                    }
                    // After each row the table is saved and refilled, so the view reflects the
                    // database, including rows queued in the meantime.
                    a_tr.Update(tc_trasf);
                    tc_trasf.Rows.Clear();
                    a_tr.Fill(tc_trasf);
                    dv.RowFilter = "AKT_C_ID=" + id_cart.ToString() + " AND AKT_FATTO='N'";
                    copz.AggiornaStatoCartella(id_cart, 4, err_status, "", g_volta.ToString() + " Sync " + dv.Count.ToString());
                    // Example: with cnt 5, the row at position 2 completes and the refill gives 4
                    // pending rows. The next row now sits at position 2, so i steps back to 1 and
                    // the loop's increment brings it to 2 again.
                    if (dv.Count != cnt)
                    {
                        /*
                         * L'esecuzione ha generato nuovi eventi, quindi rimane il 
                         * totale dei trasferimenti e torno indietro per gestire i nuovi eventi
                         */
                        cnt = dv.Count;
                        i--;
                        if (i < -1) i = -1;
                    }
                }
            }
            // Final write and refill, so rows changed by the last transfer, or left after a
            // g_reset stop, reach the database.
            a_tr.Update(tc_trasf);
            tc_trasf.Rows.Clear();
            a_tr.Fill(tc_trasf);
            // A watcher rename that was never queued (refused as a duplicate) or that has failed for
            // good is no longer pending: local scanning, which it suspended, starts again.
            if (tc_trasf.Select("AKT_C_ID=" + id_cart.ToString() + " AND AKT_UD='M'").Length == 0)
            {
                g_watcher = 0;
            }
            // The shared flag is released here, after the final write and reload.
            SetFlSync(false);
			return true;
        }



        /// <summary>
        /// Tempo impiegato per il trasferimento
        /// </summary>
        /// <param name="len"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        private string TempoTrasferimento(long len, TimeSpan ts)
        {
            // Builds a size text and a rate text and returns the rate. The divisions are whole
            // numbers until the rate: len/1024 is whole kilobytes. Example: 2,097,152 bytes in 4
            // seconds give 2048 kb over 4 s, '512 kb/s '. 10,485,760 bytes in 2 seconds give 5120,
            // above 1030, so the text becomes 10 mb over 2 s, '5 mb/s '.
            string r = "";
            if (len > 1024 * 1024 * 1024)
            {
                r = (len / (1024 * 1024 * 1024)).ToString() + " gb";
            }
            else if (len > 1024 * 1024)
            {
                r = (len / (1024 * 1024)).ToString() + " mb";
            }
            else if (len > 1024)
            {
                r = (len / (1024)).ToString() + " kb";
            }
            else
            {
                r = len.ToString() + " byte";
            }
            double bk = (len / 1024) / ts.TotalSeconds;
            string sl;
            sl = Math.Round(bk, 2).ToString() + " kb/s ";
            if (bk > 1030)
                sl = Math.Round(((len / 1024 / 1024) / ts.TotalSeconds), 2).ToString() + " mb/s ";
            r = r + " - " + sl;
            return sl;
        }

        /// <summary>
        /// Aggiorna nome file in tabella AKF_FILES dopo rinomina cartella
        /// </summary>
        /// <param name="idcart"></param>
        /// <param name="oldfolder"></param>
        /// <param name="newfolder"></param>
        public void AggiornaFilesDopoRinomina(int idcart, string oldfolder, string newfolder)
        {
            // Puts the new folder name in place of the old prefix in every live row of the folder,
            // then saves. Example: old a and new b turn a\x.txt into b\x.txt. The match is a plain
            // text prefix.
            for (int i = 0; i < tc_files.Rows.Count; i++)
            {
                if (tc_files.Rows[i].RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (Convert.ToInt32(tc_files.Rows[i]["AKF_C_ID"]) != idcart)
                {
                    continue;
                }
                if (tc_files.Rows[i]["AKF_FILE"].ToString().StartsWith(oldfolder))
                {
                    tc_files.Rows[i]["AKF_FILE"] = newfolder + tc_files.Rows[i]["AKF_FILE"].ToString().Substring(oldfolder.Length);
                }
            }
            UpdateFiles();
        }

        /// <summary>
        /// Aggiunge errori ed incrementa contatore aggiorna TS per range di attesa
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private void AggiungiErrore(DataRow dr)
        {
            // Counts one failed attempt on a transfer row and keeps the server's message and code.
            // From the third failure on, the row gets a retry time ten minutes ahead, which
            // SyncNow honours, and the count is copied to the file row. From the eleventh it fails
            // for good ('E'). Example: 2 attempts become 3, so the next try is ten minutes away.
            int nt = 0;
            try
            {
                nt = Convert.ToInt32(dr["AKT_NUMTENTATIVI"]);
            }
            catch { }
            nt++;
            dr["AKT_NUMTENTATIVI"] = nt;
            dr["AKT_ERRMSG"] = g_serv.errore;
            dr["AKT_ERRORE"] = g_serv.err_status;
            if (nt > 2)
            {
                dr["AKT_TS_RITENTA"] = DateTime.Now.AddMinutes(10);
                int idf = TrovaFile(Convert.ToInt32(dr["AKT_F_ID"]));
                if (idf >= 0)
                {
                    tc_files.Rows[idf]["AKF_NUMTENTATIVI"] = nt;
                    tc_files.Rows[idf]["AKF_ERRMSG"] = g_serv.errore;
                    tc_files.Rows[idf]["AKF_ERRORE"] = g_serv.err_status;
                }
            }
            if (nt > 10)
            {
                dr["AKT_FATTO"] = "E";

            }
        }

        /// <summary>
        /// Elimina riga su AKF_FILES
        /// </summary>
        /// <param name="idcart"></param>
        /// <param name="file"></param>
        public void EliminaFile(int idcart, string file)
        {
            // Removes the tc_files row of a full local path. g_locdir's length and up to two
            // leading backslashes are cut, and single quotes are doubled for the filter. Example:
            // root C:\Sync and C:\Sync\a\b.txt give a\b.txt. For a folder, every row whose name
            // begins with its name goes too, deleted from the last one found to the first.
            string g_loc = g_locdir;
            string fn = file.Substring(g_loc.Length);
            if (fn.StartsWith("\\")) fn = fn.Substring(1);
            if (fn.StartsWith("\\")) fn = fn.Substring(1);
            fn = fn.Replace("'", "''");
            DataRow[] drr = tc_files.Select("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fn + "'");
            if (drr.Length > 0)
            {
                string tipo = drr[0]["AKF_TIPO"].ToString();
                copz.WriteLog(0, "EliminaFile", "AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fn + "'");
                drr[0].Delete();
                if (tipo == "D")
                {
                    try
                    {
                        DataRow[] drr2 = tc_files.Select("AKF_C_ID=" + idcart.ToString() + " AND SUBSTRING(AKF_FILE,1," + fn.Length.ToString() + ")='" + fn + "'");
                        for (int i = drr2.Length - 1; i >= 0; i--)
                        {
                            drr2[i].Delete();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                // Second attempt for names written with slashes: they are turned into backslashes
                // and looked up again. When nothing matches, only a log entry is written.
                fn = fn.Replace("/", "\\");
                if (fn.StartsWith("/")) fn = fn.Substring(1);
                drr = tc_files.Select("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fn + "'");
                if (drr.Length > 0)
                {
                    string tipo = drr[0]["AKF_TIPO"].ToString();
                    copz.WriteLog(0, "EliminaFile", "AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fn + "'");
                    drr[0].Delete();
                    if (tipo == "D")
                    {
                        DataRow[] drr2 = tc_files.Select("AKF_C_ID=" + idcart.ToString() + " AND SUBSTRING(AKF_FILE,1," + fn.Length.ToString() + ")='" + fn + "'");
                        for (int i = drr2.Length - 1; i >= 0; i--)
                        {
                            drr2[i].Delete();
                        }
                    }
                }
                else
                {
                    copz.WriteLog(1, "EliminaFile", "Impossibile trovare file: AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fn + "'");
                }
            }
        }


        /// <summary>
        /// Aggiorna la tabella dei files
        /// </summary>
        public void UpdateFiles()
        {
            // Writes all pending changes of tc_files to AKF_FILES and reloads the folder's rows,
            // so added, changed and deleted states are settled and checks that skip Added rows see
            // the new ones. If Update throws, the catch skips the reload and the changes stay in
            // memory for the next call.
            try
            {
                a_fil.Update(tc_files);
                tc_files.Rows.Clear();
                a_fil.Fill(tc_files);
            }
            catch { }
        }


        /// <summary>
        /// Apre o aggiorna un item sulla tab. dei files
        /// </summary>
        /// <param name="idcart"></param>
        /// <param name="loc_cloud"></param>
        /// <param name="tipo"></param>
        /// <param name="file"></param>
        /// <param name="dataum"></param>
        /// <param name="dim"></param>
        /// <param name="rem_pref"></param>
        /// <returns></returns>
        public DataRow AggiungiFileMP(int idcart, string loc_cloud, string tipo, string file, DateTime dataum, long dim, string rem_pref)
        {

            // Adds or refreshes the tc_files row of one scanned item. loc_cloud 'L' means a full
            // local path and updates AKF_DATAUM; any other value means a remote path and updates
            // AKF_CL_DATAUM. The row is marked 'S' when it is new or when the reported date is
            // newer, which is what AnalisiTrasferimenti acts on. It returns the row, or null when
            // nothing is stored. Over copz.MAXFILES rows in the free version, nothing is added.
            if (tc_files.Rows.Count > copz.MAXFILES && copz.g_freeversion == true)
            {
                if (g_msglimite == false)
                {
                    g_msglimite = true;
                    copz.AggiungiEvento(id_cart, 1, "AggiungiFile", "Impossibile aggiungere altri file: limite versione free superato", "Impossibile trasferire il file");
                }
                return null;
            }
            /*
             * Ottengo i valori delle cartelle ed elimino il prefisso comune per salvare lo spazio
             */
            string g_loc = g_locdir;
            string g_rem = g_remdir;
            string rim = "";
            if (loc_cloud == "L")
            {
                // Local example: root C:\Sync and C:\Sync\a/b.txt give a\b.txt. The root itself
                // gives an empty name and returns null.
                rim = file.Substring(g_loc.Length).Replace("/", "\\");
                if (rim.StartsWith("\\"))
                {
                    rim = rim.Substring(1);
                }
                if (rim == "")
                {
                    return null;
                }
            }
            else
            {
                // Remote names lose rem_pref's length unless the remote root is a single
                // backslash, then up to two leading slashes, and take backslashes. Example: prefix
                // Rem and Rem/a/b.txt give a\b.txt. A name with a '..' segment is refused.
                if (g_rem != "\\")
                {
                    rim = file.Substring(rem_pref.Length);
                }
                else
                {
                    rim = file;
                }
                if (rim.StartsWith("/")) rim = rim.Substring(1);
                if (rim.StartsWith("/")) rim = rim.Substring(1);
                rim = rim.Replace("/", "\\");
                if (ContieneRisalita(rim))
                {
                    copz.WriteLog(1, "AggiungiFile", "Nome file cloud non valido: [" + file + "]");
                    return null;
                }
            }
            if (loc_cloud == "C")
            {
                // A remote item whose name equals the local root path is not stored.
                if (g_locdir == rim || g_locdir == rim + "\\")
                {
                    return null;
                }
            }
            p_num++;
            // Progress is reported every tenth item, and only for tables of at least a hundred
            // rows.
            if (p_num % 10 == 0 && tc_files.Rows.Count >= 100)
            {
                copz.AggiornaStatoCartella(id_cart, 1, 0, p_fase + ": " + p_num.ToString() + " / " + tc_files.Rows.Count.ToString(), g_volta.ToString() + " Connesso");
            }
            string tlocale = rim;

            // rim gets doubled quotes for the Select below, while tlocale keeps the name as it is
            // stored in AKF_FILE.
            rim = rim.Replace("'", "''");

            object[] pryk = { idcart, rim };
            DataRow drf = tc_files.Rows.Find(pryk);
            if (drf == null)
            {
                DataRow dr = tc_files.NewRow();
                dr["AKF_C_ID"] = idcart;
                dr["AKF_FILE"] = tlocale;
                dr["AKF_TIPO"] = tipo;
                if (loc_cloud == "C")
                {
                    dr["AKF_CL_DATAUM"] = dataum;
                }
                else
                {
                    dr["AKF_DATAUM"] = dataum;
                }
                // If the size cannot be stored, a fixed value is stored instead.
                try
                {
                    dr["AKF_DIMD"] = dim;
                }
                catch (Exception)
                {
                    // è avvenuta sfortuna
                    dr["AKF_DIMD"] = 1400000000;
                }
                dr["AKF_ELIMINATO"] = "N";
                dr["AKF_AGGIORNARE"] = "S";
                dr["AKF_ESCLUSO"] = "N";
                try
                {
                    // Adding a second row with the same (AKF_C_ID, AKF_FILE) key throws, and the
                    // catch then looks the row up with Select instead.
                    tc_files.Rows.Add(dr);
                    return dr;
                }
                catch (Exception e)
                {
                    // se c'è errore in add e il file non esiste in find (ma esiste solo in select)
                    // forse un errore di persistenza tentiamo di metterci una pezza
                    DataRow[] dra = tc_files.Select(String.Format("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE = '{0}'", rim));
                    if (dra.Length > 0)
                    {
                        drf = dra[0];
                    }
                    else
                    {
                        copz.AggiungiEvento(id_cart, 1, "AggiungiFile", "Errore in find e in select, ma il file è in tabella", rim);
                    }
                }

            }
            if (drf != null)
            {
                if (loc_cloud == "L")
                {
                    DateTime dt = DateTime.MinValue;
                    try
                    {
                        dt = Convert.ToDateTime(drf["AKF_DATAUM"]);

                    }
                    catch { }
                    // Dates only move forward. Example: stored 10:00 and reported 10:05 update and
                    // mark the row; reported 09:55 changes nothing.
                    if (dataum > dt)
                    {
                        drf["AKF_AGGIORNARE"] = "S";
                        drf["AKF_DATAUM"] = dataum;
                    }
                }
                else
                {
                    DateTime dt = DateTime.MinValue;
                    try
                    {
                        dt = Convert.ToDateTime(drf["AKF_CL_DATAUM"]);
                    }
                    catch { }
                    if (dataum > dt)
                    {
                        drf["AKF_AGGIORNARE"] = "S";
                        drf["AKF_CL_DATAUM"] = dataum;
                    }
                }
                // A size of 0, which folder scans and renames pass, leaves the stored size alone.
                if (dim != 0)
                {
                    try
                    {
                        drf["AKF_DIMD"] = dim;
                    }
                    catch (Exception)
                    {
                        // è avvenuta sfortuna
                        drf["AKF_DIMD"] = 1400000000;
                    }

                }
            }
            return drf;
        }

        /// <summary>
        /// Verifica se il percorso relativo contiene segmenti che risalgono alla cartella superiore
        /// </summary>
        /// <param name="rel"></param>
        /// <returns></returns>
        private static bool ContieneRisalita(string rel)
        {
            // Splits on backslashes and flags any segment that contains two dots in a row and
            // nothing but dots and spaces. Example: a\..\b and a\ ..\b are refused; a..b and a\.\b
            // are not.
            foreach (string seg in rel.Split('\\'))
            {
                if (seg.IndexOf("..") >= 0 && seg.Trim(' ', '.').Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accoda un trasferimento sulla tabella dei trasferimenti
        /// </summary>
        /// <param name="idcart"></param>
        /// <param name="ud"></param>
        /// <param name="tipo"></param>
        /// <param name="idfile"></param>
        /// <param name="file"></param>
        /// <param name="idpunto"></param>
        /// <param name="codice"></param>
        public void AggiungiTrasferimento2(int idcart, string ud, string tipo, int idfile, string file, int idpunto, string codice,DataTable tc_trasf)
        {
            // limite versione free
            if (copz.g_freeversion && tc_files.Rows.Count > copz.MAXFILES)
            {
                // Queues one transfer row in tc_trasf after normalising its path and refusing
                // duplicates. Over the free-version file limit nothing is queued, and the message
                // is logged only once.
                if (g_msglimite == false)
                {
                    g_msglimite = true;
                    copz.AggiungiEvento(id_cart, 1, "AggiungiFile", "Impossibile aggiungere trasferimento: limite versione free superato", "Impossibile trasferire il file: ");
                }
                return;
            }
            // da non mettere in sincronizzazione
            if (ud == "U")
            {
                if (System.IO.Path.GetFileNameWithoutExtension(file).ToLower() == "desktop.ini")
                {
                    return;
                }
            }
            if (ud == "D")
            {
                // Downloads of any path containing desktop.ini are never queued.
                if (file.ToLower().IndexOf("desktop.ini") >= 0)
                return;
            }
            string g_loc = g_locdir;
            string g_rem = g_remdir;
            // While copz.g_watcher is nonzero, a download returns here without a row and adds one
            // to the counter; past 100 the counter goes back to 0. Any other kind of transfer sets
            // it to 0 right away.
            if(copz.g_watcher != 0 && ud=="D")
            {
                    // se c'è un watcher in funzione nel caso di sync da download
                    // rimanda l'inserimento
                    copz.WriteLog(0, "AggiungiTrasferimento", "Watcher=" + copz.g_watcher.ToString() + " Trasferimento rimandato! <" + idpunto.ToString() + " - " + ud + ";" + tipo + ";" + file + ">");
                    copz.g_watcher++;
                    if (copz.g_watcher > 100)
                    {
                        copz.g_watcher = 0;
                    }
                    return;
            }
            if (copz.g_watcher != 0)
            {
                copz.g_watcher = 0;
            }

            string gfil = "";
            string gfil2 = "";


            // Uploads, removals, renames and folder downloads keep the path as given. The name
            // ends up with slashes and, except for 'R', without a leading separator. Example:
            // \a\b.txt becomes a/b.txt.
            if (ud == "U" || ud == "r" || ud == "R" || ud == "M"
                || (ud == "D" && tipo == "D"))
            {
                gfil = file;
                // For a rename, the new path is made relative to g_loc with slashes:
                // C:\Sync\a\c.txt becomes a/c.txt. The old one stays full with slashes,
                // C:/Sync/a/b.txt, which SyncNow cuts by the root's length. Both are joined again
                // before the row is added.
                if (ud == "M")
                {
                    int ix1 = file.IndexOf("{[@SOLMEREN]}");
                    if (ix1 > 0)
                    {
                        gfil = file.Substring(0, ix1);
                        gfil2 = file.Substring(ix1 + 13);
                        file = gfil;
                        gfil2 = gfil2.Substring(g_loc.Length);
                        if (gfil2.StartsWith("\\")) gfil2 = gfil2.Substring(1);
                        gfil2 = gfil2.Replace("\\", "/");
                        if (gfil2.StartsWith("/")) gfil2 = gfil2.Substring(1);
                    }
                }
                // The local root gets icon 0 as soon as this kind of work is queued.
                copz.SetIcon2(g_loc, 0);

                gfil = file;
                if (gfil.StartsWith("\\"))
                    gfil = gfil.Substring(1);
                gfil = gfil.Replace("\\", "/");
                // "R" names a local path, which keeps its root.
                if (gfil.StartsWith("/") && ud != "R")
                    gfil = gfil.Substring(1);
            }
            else if (ud == "D")
            {
                // For file downloads the name is kept unless the remote root is "/". In that case,
                // copz.g_pref's length plus the root's position is cut. A leading slash is
                // dropped.
                int rl = file.IndexOf(g_rem);
                if (g_rem != "/")
                {
                    gfil = file;
                }
                else
                {
                    if (rl < 0) rl = 0;
                    gfil = file.Substring(copz.g_pref.Length + rl);
                }
                if (gfil.StartsWith("/"))
                    gfil = gfil.Substring(1);
            }
            string gfil_tr = gfil;
            gfil = gfil.Replace("'", "''");

            try
            {
                // A pending row with the same AKF_ID is a duplicate: a folder row replaces it, and
                // a file row is refused. Watcher renames pass idfile 0, so while one file rename
                // is pending in this folder, another is refused here.
                DataRow[] tre = tc_trasf.Select("AKT_C_ID=" + idcart.ToString()
                    + " AND AKT_F_ID='" + idfile.ToString() + "' AND AKT_FATTO<>'S'");
                if (tre.Length != 0)
                {
                    /*
                     * permetto sovrascrittura di una cartella già in tabella di upload
                     * a causa di eliminazione o rimpicciolimento
                     */
                    if (tipo == "D")
                    {
                        DataRow idrdel = tre[0];
                        if (idrdel != null)
                        {
                            idrdel.Delete();
                        }
                    }
                    else
                    {
                        copz.WriteLog(0, "AggiungiTrasferimento2", "X id File [" + gfil + "] già nella tab. TRASF");
                        return;
                    }
                }
                else
                {
                    // A different id with the same name already pending is refused as well.
                    tre = tc_trasf.Select("AKT_C_ID=" + idcart.ToString()
                        + " AND AKT_FILE='" + gfil + "' AND AKT_FATTO<>'S'");
                    if (tre.Length != 0)
                    {
                        copz.WriteLog(0, "AggiungiTrasferimento2", "X Nome File [" + gfil + "] già nella tab. TRASF");
                        return;
                    }

                }
            }
            catch { }

            if (gfil2 != "") gfil_tr = gfil + "{[@SOLMEREN]}" + gfil2;


            if (copz.t_ficl.Rows.Count > 0)
            {
                // For idpunto 9 only, a name listed in the first column of copz.t_ficl is not
                // queued.
                if (idpunto == 9)
                {
                    for (int i = 0; i < copz.t_ficl.Rows.Count; i++)
                    {
                        if (copz.t_ficl.Rows[i].RowState == DataRowState.Deleted)
                        {
                            continue;
                        }
                        if (copz.t_ficl.Rows[i][0].ToString() == gfil)
                        {
                            return;
                        }
                    }
                }

            }

            DataRow dr = tc_trasf.NewRow();
            dr["AKT_C_ID"] = idcart;
            dr["AKT_UD"] = ud;
            dr["AKT_TIPO"] = tipo;
            dr["AKT_F_ID"] = idfile;
            dr["AKT_FILE"] = gfil_tr;
            dr["AKT_FATTO"] = "N";
            dr["AKT_CODICE"] = codice;
            try
            {
                copz.WriteLog(0, "AggiungiTrasferimento2", String.Format("File {0} - [{1}] ud={2} tipo={3} codice={4}", idfile, gfil_tr, ud, tipo, codice));
                // A failed Add is only logged; copz.g_stato is set to 1 either way.
                tc_trasf.Rows.Add(dr);

            }
            catch (Exception e)
            {
                copz.WriteLog(1, "AggiungiTrasferimento", "AddRow errore: " + e.Message);
            }

            copz.g_stato = 1;
        }


        /// <summary>
        /// trova file in tabella mediante id cart e nome file
        /// </summary>
        /// <param name="fn"></param>
        /// <returns></returns>
        public int TrovaFile(string fn)
        {
            // Looks the relative name up by key and, if it is found, returns the row's position in
            // tc_files.Rows through the id search, since callers index Rows directly. -1 means not
            // found.
            object[] pkv = { id_cart, fn };
            DataRow drf = tc_files.Rows.Find(pkv);

            if (drf != null)
            {
                int id_file = Convert.ToInt32(drf["AKF_ID"]);
                return TrovaFile(id_file);
            }
            else
            {
                return -1;
            }
        }


        /// <summary>
        /// trova file dall'id file
        /// </summary>
        /// <param name="idf"></param>
        /// <returns></returns>
        public int TrovaFile(int idf)
        {
            // Linear search comparing idf with the first column of each live row. Deleted and
            // detached rows are skipped, so a row removed with Delete is no longer found. The cost
            // grows with the table, and SyncNow calls it for each transfer row.
            for (int i = 0; i < tc_files.Rows.Count; i++)
            {
                if (tc_files.Rows[i].RowState != DataRowState.Deleted)
                {
                    if (tc_files.Rows[i].RowState != DataRowState.Detached)
                    {
                        if (idf == Convert.ToInt32(tc_files.Rows[i][0]))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }
    }
}
