/*
 * Keeps the program's settings, watched folders, file list, transfer queue and log in a local
 * SQLite database under the user's local application data folder, and exposes them to callers as
 * DataTables. The constructor builds the connection string. LeggiOpzioni must run before anything
 * else: it opens the shared connection sq, loads every table, rebuilds missing tables with CreaDB,
 * and creates the adapters and command builders that the save methods (SalvaOpzioni,
 * SalvaCartelle, UpdateFiles, AggiornaTrasf, ScriviLog) depend on. The file and transfer helpers
 * use LeggiRigaCartella to find a folder row, turn full local or remote paths into paths relative
 * to that folder, and then record them in t_files or queue them in t_trasf. Side helpers write a
 * rotating text log and set a custom folder icon through desktop.ini and Shell32.
 */
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Data.SQLite;

namespace GardeLin
{
    public class COpzioniOld
    {
        /// <summary>
        /// Managed copy of the Shell32 folder custom-settings structure, passed by reference to
        /// SHGetSetFolderCustomSettings. Field order must stay as it is because the layout is
        /// Sequential and strings are marshalled according to CharSet.Auto. SetIcon2 fills only
        /// dwSize, dwMask, pszIconFile, pszInfoTip, cchInfoTip and iIconIndex.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct LPSHFOLDERCUSTOMSETTINGS
        {
            /// <summary>
            /// SetIcon2 sets this to Marshal.SizeOf of this struct, so adding or reordering fields
            /// changes the size the shell receives.
            /// </summary>
            public UInt32 dwSize;

            public UInt32 dwMask;

            // LPSHELLVIEWID
            public IntPtr pvid;

            public string pszWebViewTemplate;
            public UInt32 cchWebViewTemplate;
            public string pszWebViewTemplateVersion;
            public string pszInfoTip;

            public UInt32 cchInfoTip;

            // CLSID
            public IntPtr pclsid;

            public UInt32 dwFlags;
            public string pszIconFile;
            public UInt32 cchIconFile;

            public int iIconIndex;
            public string pszLogo;
            public UInt32 cchLogo;
        };

        /// <summary>
        /// File name only; it is joined to g_appdata both for the connection string and for the
        /// delete and recreate steps in CreaDB(0).
        /// </summary>
        private string g_database = "GardeLin.db3";
        /// <summary>
        /// Built once in the constructor and used by each new connection that LeggiOpzioni opens.
        /// </summary>
        private string g_cs = "";
        /// <summary>
        /// Loaded from the AK_PARAMETRI row with AK_ID 10 and written back under the same id by
        /// SalvaOpzioni. LeggiOpzioni returns false when this value is shorter than 2 characters.
        /// </summary>
        public string g_server = "";
        /// <summary>
        /// Stored as parameter id 15.
        /// </summary>
        public string g_kamzan = "";
        /// <summary>
        /// Stored as parameter id 20.
        /// </summary>
        public string g_user = "";
        /// <summary>
        /// Stored as parameter id 30, through the same AggiornaPar path as the other parameters.
        /// </summary>
        public string g_psw = "";
        /// <summary>
        /// Stored as parameter id 100.
        /// </summary>
        public string g_disk = "";
        /// <summary>
        /// Not loaded from the database here. AggiungiFile and AggiungiTrasferimento remove this
        /// many leading characters from remote paths.
        /// </summary>
        public string g_pref = "";
        public SQLiteConnection sq;
        /// <summary>
        /// Schema version, stored as parameter id 1000. LeggiOpzioni raises it one step at a time,
        /// 0 to 1 to 2 to 3, and saves it after each step.
        /// </summary>
        public int g_verdb = 0;
        /// <summary>
        /// Set to 1 by AggiungiTrasferimento after it queues a transfer.
        /// </summary>
        public int g_stato;
        /// <summary>
        /// When this is non-zero, delete requests ("D") passed to AggiungiTrasferimento are held
        /// back and the counter is increased. It returns to 0 once it passes 100, or on the next
        /// request that is not held back.
        /// </summary>
        public int g_watcher;

        /// <summary>
        /// Stored as parameter id 101 in the text form produced by bool.ToString and read back with
        /// Convert.ToBoolean.
        /// </summary>
        public bool g_startup = false;
        public bool g_reset = false;
        public bool g_aggloc = false;
        /// <summary>
        /// Folder rows from AKC_CARTELLE. AK_ID identifies a row, AKC_CLOC is the prefix removed
        /// from local paths, and AKC_CCLOUD is the prefix searched for in remote delete paths.
        /// </summary>
        public DataTable t_cartelle = new DataTable();
        public DataTable t_par = new DataTable();
        public DataTable t_log = new DataTable();
        /// <summary>
        /// LeggiLogDaVisualizzare adds rows to this table and nothing here clears it, so rows build
        /// up across calls.
        /// </summary>
        public DataTable t_logdv = new DataTable();
        /// <summary>
        /// Holds only rows whose AKT_FATTO is 'N', because both the startup load and every reload
        /// use that filter.
        /// </summary>
        public DataTable t_trasf = new DataTable();
        public DataTable t_files = new DataTable();
        /// <summary>
        /// Has the single column NOME, added in the constructor. AggiungiTrasferimento drops a
        /// request from point 9 when a row's first column equals the relative path.
        /// </summary>
        public DataTable t_ficl = new DataTable();

        /// <summary>
        /// Each adapter is paired with a command builder. The builder generates the insert, update
        /// and delete commands for that adapter's Update from its SELECT, so the builders must
        /// exist before any save.
        /// </summary>
        private SQLiteDataAdapter a_car;
        private SQLiteCommandBuilder cb_car;
        private SQLiteDataAdapter a_log;
        private SQLiteCommandBuilder cb_log;
        private SQLiteDataAdapter a_tr;
        private SQLiteCommandBuilder cb_tr;
        private SQLiteDataAdapter a_fil;
        private SQLiteCommandBuilder cb_fil;
        private SQLiteDataAdapter a_par;
        private SQLiteCommandBuilder cb_par;
        /// <summary>
        /// Set only when EliminaFile finds the row on its first lookup.
        /// </summary>
        public string g_last_deleted_file = "";


        /// <summary>
        /// While g_freeversion is true, AggiungiFile and AggiungiTrasferimento stop working once
        /// t_files has more than this many rows, that is from 1001 on. Rows marked deleted but not
        /// yet saved still count toward that total.
        /// </summary>
        public int MAXFILES = 1000;
        public bool g_freeversion = true;
        public string g_appdata = "";
        public COpzioniOld()
        {
            // The folder is created here so that CreaDB(0) can later create the database file
            // inside it.
            g_appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\DORSATO\\";
            if (!Directory.Exists(g_appdata))
            {
                Directory.CreateDirectory(g_appdata);
            }
            g_cs = "Data Source=" + g_appdata + g_database;
            // Each backslash in the connection string is doubled before any SQLiteConnection uses
            // it.
            g_cs = g_cs.Replace("\\", "\\\\");

            // Callers add rows to t_ficl, so the column has to exist before they do.
            t_ficl.Columns.Add("NOME");

        }
        public string g_lastdir = "";
        /// <summary>
        /// Opens the database, loads all working tables and brings the schema up to version 3. It
        /// returns true only when g_server has at least 2 characters. The a_* adapters and cb_*
        /// builders used by every other method are created here.
        /// </summary>
        public bool LeggiOpzioni()
        {
            // Each call creates a new connection and does not close the previous one.
            sq = new SQLiteConnection(g_cs);
            try
            {
                sq.Open();
            }
            catch (Exception e)
            {
                // If the connection cannot open, the database is rebuilt from scratch with
                // CreaDB(0), which opens it again. A second failure is not caught.
                CreaDB(0);
                if (sq.State != ConnectionState.Open)
                    sq.Open();
            }

            // If the parameters table cannot be read, CreaDB(0) deletes the whole database file
            // and recreates all five tables before the Fill is tried again. A second failure is
            // not caught.
            a_par = new SQLiteDataAdapter("SELECT * FROM AK_PARAMETRI", sq);
            // Clearing first means a repeated call does not duplicate rows.
            if (t_par.Rows.Count > 0)
            {
                t_par.Rows.Clear();
            }
            try
            {
                a_par.Fill(t_par);
            }
            catch (Exception e)
            {
                CreaDB(0);
                a_par.Fill(t_par);
            }
            cb_par = new SQLiteCommandBuilder(a_par);


            int id = 0;
            string valore = "";

            // Each parameter row is matched to a field by AK_ID, and unknown ids are ignored. A
            // value that fails to convert, for example "abc" for id 101, is caught, and the field
            // keeps its previous value.
            for (int r = 0; r < t_par.Rows.Count; r++)
            {
                id = Convert.ToInt32(t_par.Rows[r]["AK_ID"]);
                valore = t_par.Rows[r]["AK_VALORE"].ToString();
                try
                {
                    switch (id)
                    {
                        case 10: g_server = valore; break;
                        case 15: g_kamzan = valore; break;
                        case 20: g_user = valore; break;
                        case 30: g_psw = valore; break;
                        case 100: g_disk = valore; break;
                        case 101: g_startup = Convert.ToBoolean(valore); break;

                        // If this row is missing, g_verdb stays 0, which runs the full rebuild
                        // below.
                        case 1000: g_verdb = Convert.ToInt32(valore); break;

                    }
                }
                catch { }
            }

            //Leggi cartelle
            t_cartelle.Rows.Clear();
            a_car = new SQLiteDataAdapter("SELECT * FROM AKC_CARTELLE", sq);
            try
            {
                a_car.Fill(t_cartelle);
            }
            catch (Exception e)
            {
                // Only this one error code leads to recreating the folders table. Any other error
                // leaves t_cartelle empty.
                if (e.HResult == -2147481665)
                {
                    CreaDB(2);
                }

            }


            //Se versione nulla va importato
            if (g_verdb == 0)
            {

                // Each step raises g_verdb first so that SalvaOpzioni stores the new number, then
                // reloads t_par. For example, a stored version of 0 runs all three blocks and ends
                // at 3, while a stored 2 runs only the last one. Recreating AK_PARAMETRI empties
                // it, but the parameter fields already hold the loaded values, and SalvaOpzioni
                // writes them back.
                g_verdb = 1;
                CreaDB(1); //creo tutto vuoto
                CreaDB(2); //creo tutto vuoto
                CreaDB(3); //creo tutto vuoto
                CreaDB(4); //creo tutto vuoto
                CreaDB(5); //creo tutto vuoto
                SalvaOpzioni(); // scrivo almeno la versione
                t_par.Rows.Clear();
                a_par.Fill(t_par);
            }
            // Steps 1→2 and 2→3 both recreate AKF_FILES, so any stored file list is emptied.
            if (g_verdb == 1)
            {
                g_verdb = 2;
                CreaDB(5);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);

            }

            if (g_verdb == 2)
            {
                g_verdb = 3;
                CreaDB(5);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);

            }


            // The folder builder is created only after the upgrade steps.
            cb_car = new SQLiteCommandBuilder(a_car);
            //Leggi Log
            t_log.Rows.Clear();
            // Because AUTOINCREMENT ids start at 1, this usually loads the columns and no rows.
            // t_log then collects only the new rows that callers add for ScriviLog to insert.
            a_log = new SQLiteDataAdapter("SELECT * FROM AKL_LOG WHERE AKL_ID=0", sq);
            try
            {
                a_log.Fill(t_log);
            }
            catch (Exception e)
            {
                if (e.HResult == -2147481665)
                {
                    CreaDB(3);
                }

            }

            cb_log = new SQLiteCommandBuilder(a_log);

            //Leggi Trasferimenti
            SQLiteCommand cmd1 = new SQLiteCommand("DELETE FROM AKT_TRASF", sq);
            // Every stored transfer is deleted at startup, so the queue begins empty. Errors here,
            // such as a missing table, are ignored and handled by the Fill below.
            try
            {
                cmd1.ExecuteNonQuery();
            }
            catch { }
            t_trasf.Rows.Clear();
            a_tr = new SQLiteDataAdapter("SELECT * FROM AKT_TRASF WHERE AKT_FATTO='N'", sq);
            try
            {
                a_tr.Fill(t_trasf);
            }
            catch (Exception e)
            {
                if (e.HResult == -2147481665)
                {
                    CreaDB(4);
                }

            }
            cb_tr = new SQLiteCommandBuilder(a_tr);

            //Leggi Files
            SQLiteCommand cmd2 = new SQLiteCommand("DELETE FROM AKF_FILES WHERE AKF_C_ID IS NULL", sq);
            // Files without a folder id are removed before the file list is loaded.
            try
            {
                cmd2.ExecuteNonQuery();
            }
            catch { }

            t_files.Rows.Clear();
            a_fil = new SQLiteDataAdapter("SELECT * FROM AKF_FILES", sq);
            try
            {
                a_fil.Fill(t_files);
            }
            catch (Exception e)
            {
                if (e.HResult == -2147481665)
                {
                    CreaDB(5);
                }

            }
            cb_fil = new SQLiteCommandBuilder(a_fil);

            if (g_server.Length < 2)  // se non c'è il server non connetto
                return false;

            return true;
        }
        /// <summary>
        /// Marks log rows in three stages, N to X to S, so only rows that were new at the first
        /// UPDATE are loaded, and rows written in between stay N for the next call. A non-zero
        /// primo forces the load even when no row was new, which also picks up rows left at X by an
        /// earlier call that stopped partway.
        /// </summary>
        public void LeggiLogDaVisualizzare(int primo)
        {

            SQLiteCommand cmd = new SQLiteCommand("UPDATE AKL_LOG SET AKL_VIS='X' WHERE AKL_VIS='N'", sq);
            int ok = 0;
            try
            {
                ok = cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                return;
            }

            // For example, with primo 0 and no rows at N, nothing is loaded. With primo 1, rows
            // still at X are loaded anyway.
            if (ok == 0 && primo == 0)
                return;


            SQLiteDataAdapter a = new SQLiteDataAdapter("SELECT * FROM AKL_LOG WHERE AKL_VIS='X'", sq);
            a.Fill(t_logdv);
            cmd = new SQLiteCommand("UPDATE AKL_LOG SET AKL_VIS='S' WHERE AKL_VIS='X'", sq);
            cmd.ExecuteNonQuery();


        }
        /// <summary>
        /// Inserts or updates one parameter. It tries UPDATE first and inserts only when no row was
        /// affected, so note is stored only on insert. The value is bound as a parameter, while id
        /// is an int placed directly in the SQL.
        /// </summary>
        private void AggiornaPar(int id, string valore, string note)
        {

            SQLiteCommand cmd;
            cmd = new SQLiteCommand("UPDATE AK_PARAMETRI SET AK_VALORE=@valore WHERE AK_ID=" + id.ToString(), sq);
            cmd.Parameters.AddWithValue("@valore", valore);
            int ok = cmd.ExecuteNonQuery();

            if (ok == 0)
            {
                cmd = new SQLiteCommand("INSERT INTO AK_PARAMETRI (AK_ID,AK_VALORE,AK_NOTE) VALUES (" + id.ToString() + ",@valore,@note)", sq);
                cmd.Parameters.AddWithValue("@valore", valore);
                cmd.Parameters.AddWithValue("@note", note);
                cmd.ExecuteNonQuery();

            }
        }
        /// <summary>
        /// Saves folder edits from t_cartelle. The files of each folder marked deleted are removed
        /// first, because after Update the deleted rows leave the table and their ids can no longer
        /// be read.
        /// </summary>
        public void SalvaCartelle()
        {
            // prima di rimuovere le cartelle memorizzate esistenti
            // elimino tutte le tabelle correlate
            for (int i = 0; i < t_cartelle.Rows.Count; i++)
            {
                if (t_cartelle.Rows[i].RowState == DataRowState.Deleted)
                {
                    // The Original version is required because reading a deleted row's current
                    // value throws.
                    int idDel = Convert.ToInt32(
                                 t_cartelle.Rows[i]["AK_ID", DataRowVersion.Original]);
                    string q = "DELETE FROM AKF_FILES WHERE AKF_C_ID=" + idDel.ToString();
                    SQLiteCommand cmdq = new SQLiteCommand(q, sq);
                    try
                    {
                        cmdq.ExecuteNonQuery();
                    }
                    catch (Exception e) { }

                }
            }
            // Sends inserts, edits and deletions through the commands built by cb_car and accepts
            // the changes, which removes the deleted rows from t_cartelle.
            a_car.Update(t_cartelle);

        }
        /// <summary>
        /// Writes the seven parameter fields through AggiornaPar, then runs the same folder-saving
        /// steps as SalvaCartelle. During the version upgrade this is called before cb_car exists.
        /// </summary>
        public void SalvaOpzioni()
        {
            AggiornaPar(10, g_server, "");
            AggiornaPar(15, g_kamzan, "");
            AggiornaPar(20, g_user, "");
            AggiornaPar(30, g_psw, "");
            AggiornaPar(100, g_disk, "");
            AggiornaPar(101, g_startup.ToString(), "");
            AggiornaPar(1000, g_verdb.ToString(), "");
            for (int i = 0; i < t_cartelle.Rows.Count; i++)
            {
                if (t_cartelle.Rows[i].RowState == DataRowState.Deleted)
                {
                    int idDel = Convert.ToInt32(
                                 t_cartelle.Rows[i]["AK_ID", DataRowVersion.Original]);
                    string q = "DELETE FROM AKF_FILES WHERE AKF_C_ID=" + idDel.ToString();
                    SQLiteCommand cmdq = new SQLiteCommand(q, sq);
                    try
                    {
                        cmdq.ExecuteNonQuery();
                    }
                    catch (Exception e) { }

                }
            }
            a_car.Update(t_cartelle);

        }
        /// <summary>
        /// Inserts the rows callers added to t_log, then reloads it with the AKL_ID=0 query, which
        /// normally leaves it empty again. Only the reload is wrapped in try, so a failed Update
        /// reaches the caller.
        /// </summary>
        public void ScriviLog()
        {
            a_log.Update(t_log);
            try
            {
                t_log.Rows.Clear();
                a_log.Fill(t_log);
            }
            catch { }
        }
        /// <summary>
        /// Saves t_par and ignores any error.
        /// </summary>
        public void UpdatePar()
        {
            try
            {
                a_par.Update(t_par);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// After saving, the file list is reloaded so that new rows carry the AKF_ID values the
        /// database assigned. If Update fails, the reload is skipped and the pending changes remain
        /// in t_files.
        /// </summary>
        public void UpdateFiles()
        {
            try
            {
                a_fil.Update(t_files);
                t_files.Rows.Clear();
                a_fil.Fill(t_files);
            }
            catch { }

        }
        /// <summary>
        /// Marks a file row, and for a directory also its subtree, as deleted in t_files. Nothing
        /// reaches the database until UpdateFiles runs. idcart must match a folder row, and file
        /// must be at least as long as that folder's AKC_CLOC. For example, AKC_CLOC "C:\Data" and
        /// file "C:\Data\a\b.txt" give fname "a\b.txt".
        /// </summary>
        public void EliminaFile(int idcart, string file)
        {
            // prima scelgo da che posizione nel file devo togliere_ la sottocartella ora ho tutto il path completo da togliere
            int riga = LeggiRigaCartella(idcart);
            string sottocl = t_cartelle.Rows[riga]["AKC_CLOC"].ToString();

            string fname = "";
            fname = file.Substring(sottocl.Length);
            if (fname.StartsWith("\\"))
                fname = fname.Substring(1);
            // Single quotes are doubled so the name can sit inside the quoted literal of the
            // DataTable.Select filter.
            fname = fname.Replace("'", "''");
            DataRow[] dr;
            dr = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fname + "'");
            if (dr.Length > 0)
            {
                string tipo = dr[0]["AKF_TIPO"].ToString();
                g_last_deleted_file = fname;
                WriteLog(0, "EliminaFile", "AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fname + "'");
                // Delete only marks a row that came from the database. A row added since the last
                // load is removed at once.
                dr[0].Delete();
                // For a directory entry, every row whose name begins with the directory name and
                // a backslash is also marked deleted. The loop runs backwards over the result array.
                if (tipo == "D")
                {

                    try
                    {
                        DataRow[] dr1;
                        // In a DataColumn expression SUBSTRING starts at 1, so this compares the
                        // first fname.Length+1 characters with fname plus a backslash. For
                        // example, "docs" matches "docs\x.txt" but not "docs2\y.txt".
                        dr1 = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND SUBSTRING(AKF_FILE,1," + (fname.Length + 1).ToString() + ")='" + fname + "\\'");
                        for (int i = dr1.Length - 1; i >= 0; i--)
                        {
                            dr1[i].Delete();

                        }


                    }
                    catch (Exception e2)
                    {

                    }

                }

            }
            else // cercal il file dalla posizione -barre o compr disco
            {


                // Second attempt: forward slashes become backslashes and any leading backslash is
                // dropped. In this branch a subtree is removed when AKF_TIPO is "C", not "D", and
                // g_last_deleted_file is left unchanged.
                fname = fname.Replace("/", "\\");

                if (fname.StartsWith("\\"))
                    fname = fname.Substring(1);
                dr = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fname + "'");

                if (dr.Length > 0)
                {
                    string tipo = dr[0]["AKF_TIPO"].ToString();
                    WriteLog(0, "EliminaFile", "AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fname + "'");
                    dr[0].Delete();


                    if (tipo == "C") //cancello anche le sottocartelle
                    {

                        DataRow[] csc;
                        csc = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND SUBSTRING(AKF_FILE,1," + (fname.Length + 1).ToString() + ")='" + fname + "\\'");
                        for (int i = csc.Length - 1; i >= 0; i--)
                        {
                            csc[i].Delete();


                        }

                    }
                }
                else
                {
                    // Severity 1 is written when neither lookup finds the row.
                    WriteLog(1, "EliminaFile", "Impossibile trovare file: AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + fname + "'");

                }
            }
        }
        /// <summary>
        /// Adds a row to t_files or refreshes an existing one. It returns the row, or null when the
        /// free-version limit is reached or a local path is the folder root itself. With loc_cloud
        /// "L" the path is made relative to AKC_CLOC. Otherwise the first g_pref.Length characters
        /// and a leading slash are removed. For example, g_pref "/root" and "/root/a/b.txt" give
        /// "a\b.txt".
        /// </summary>
        public DataRow AggiungiFile(int idcart, string loc_cloud, string tipo, string file, DateTime dataum, long dim)
        {

            if (t_files.Rows.Count > MAXFILES && g_freeversion == true)
                return null;

            // prima scelgo da che posizione nel file devo togliere_ la sottocartella ora ho tutto il path completo da togliere
            int riga = LeggiRigaCartella(idcart);
            string sottocl = t_cartelle.Rows[riga]["AKC_CLOC"].ToString();
            string fname = "";

            if (loc_cloud == "L")
            {
                fname = file.Substring(sottocl.Length);
                if (fname.StartsWith("\\"))
                    fname = fname.Substring(1);
                // Stored names always use backslashes, whichever path kind they came from.
                fname = fname.Replace("/", "\\");

                if (fname == "")
                    return null;
            }
            else
            {

                fname = file.Substring(g_pref.Length);
                if (fname.StartsWith("/"))
                    fname = fname.Substring(1);

                fname = fname.Replace("/", "\\");
            }

            // fname1 keeps the unescaped name for storage, while fname is escaped only for the
            // Select filter.
            string fname1 = fname;
            fname = fname.Replace("'", "''");
            DataRow[] dr = t_files.Select(string.Format("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE = '{0}'", fname));
            if (dr.Length <= 0)
            {
                DataRow nw = t_files.NewRow();
                nw["AKF_C_ID"] = idcart;
                nw["AKF_FILE"] = fname1;
                nw["AKF_TIPO"] = tipo;
                nw["AKF_DATAUM"] = dataum;
                nw["AKF_DIM"] = dim;
                nw["AKF_ELIMINATO"] = "N";
                nw["AKF_ESCLUSO"] = "N";
                t_files.Rows.Add(nw);
                return (nw);
            }
            // For an existing row only the date and size change. Type and flags keep their values.
            dr[0]["AKF_DATAUM"] = dataum;
            dr[0]["AKF_DIM"] = dim;
            return (dr[0]);


        }
        /// <summary>
        /// Like AggiungiFile, except that a remote path is used as a whole with no g_pref removed,
        /// and no file limit applies. A new row is marked AKF_ESCLUSO "S" with today's date and
        /// size 0. An existing row is returned unchanged, even if it is not marked as excluded.
        /// </summary>
        public DataRow EscludiCartella(int idcart, string loc_cloud, string tipo, string file)
        {

            // prima scelgo da che posizione nel file devo togliere_ la sottocartella ora ho tutto il path completo da togliere
            int riga = LeggiRigaCartella(idcart);
            string sottocl = t_cartelle.Rows[riga]["AKC_CLOC"].ToString();
            string fname = "";

            if (loc_cloud == "L")
            {
                fname = file.Substring(sottocl.Length);
                if (fname.StartsWith("\\"))
                    fname = fname.Substring(1);
                fname = fname.Replace("/", "\\");

                if (fname == "")
                    return null;
            }
            else
            {

                fname = file;

                if (fname.StartsWith("/"))
                    fname = fname.Substring(1);

                fname = fname.Replace("/", "\\");
            }

            string fname1 = fname;
            fname = fname.Replace("'", "''");
            DataRow[] dr = t_files.Select(string.Format("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE = '{0}'", fname));
            if (dr.Length <= 0)
            {
                DataRow nw = t_files.NewRow();
                nw["AKF_C_ID"] = idcart;
                nw["AKF_FILE"] = fname1;
                nw["AKF_TIPO"] = tipo;
                nw["AKF_DATAUM"] = DateTime.Now.Date;
                nw["AKF_DIM"] = 0;
                nw["AKF_ELIMINATO"] = "N";
                nw["AKF_ESCLUSO"] = "S";
                t_files.Rows.Add(nw);
                return (nw);
            }

            return (dr[0]);
        }

        /// <summary>
        /// Rewrites the path prefix of every live row of one folder after a rename, then saves and
        /// reloads through UpdateFiles. For example, old "a\b" and new "a\c" turn "a\b\f.txt" into
        /// "a\c\f.txt". Deleted rows are skipped because reading their values throws.
        /// </summary>
        public void AggiornaFilesDopoRinomina(int idcart, string oldfolder, string newfolder)
        {
            for (int i = 0; i < t_files.Rows.Count; i++)
            {
                if (t_files.Rows[i].RowState != DataRowState.Deleted)
                {
                    if (Convert.ToInt32(t_files.Rows[i]["AKF_C_ID"]) == idcart)
                    {
                        if (t_files.Rows[i]["AKF_FILE"].ToString().StartsWith(oldfolder))
                        {
                            t_files.Rows[i]["AKF_FILE"] = newfolder + t_files.Rows[i]["AKF_FILE"].ToString().Substring(oldfolder.Length);
                        }
                    }
                }
            }

            UpdateFiles();
        }
        /// <summary>
        /// Queues one transfer in AKT_TRASF and saves it right away. ud selects the path handling,
        /// and idpunto appears only in the log and in the t_ficl check. The free-version limit
        /// counts rows in t_files, not in t_trasf.
        /// </summary>
        public void AggiungiTrasferimento(int idcart, string ud, string tipo, string file, int idpunto)
        {
            if (g_freeversion == true)
                if (t_files.Rows.Count > MAXFILES)
                    return;


            int riga = LeggiRigaCartella(idcart);
            string sottocl = t_cartelle.Rows[riga]["AKC_CLOC"].ToString();
            string sottoc = t_cartelle.Rows[riga]["AKC_CCLOUD"].ToString();
            if (g_watcher != 0 && ud == "D") // rimando le cancellazioni a fine elaborazione perch poi devo capire se sono rinomina
            {
                WriteLog(0, "AggiungiTrasferimento", "Watcher=" + g_watcher.ToString() + " Trasferimento rimandato! <" + idpunto.ToString() + " - " + ud + ";" + tipo + ";" + file + ">");
                // For example, when g_watcher starts at 1, each held-back delete adds 1. The
                // delete that raises it to 101 sets it to 0, so the next delete is queued.
                g_watcher++;
                if (g_watcher > 100)
                    g_watcher = 0;
                return;
            }
            if (g_watcher != 0) { g_watcher = 0; }
            string file1 = "";
            string arch = "";

            // These requests carry a local path that starts with AKC_CLOC. The path is made
            // relative and stored with forward slashes.
            if (ud == "U" || ud == "r" || ud == "R" || ud == "M" || (ud == "D" && tipo == "C"))
            {

                file1 = file.Substring(sottocl.Length);
                if (ud == "M")
                {
                    // se MOVE ho anche l'inizio cartella il contronto sotto sotto per cui anche per il file sorgente devo prima cancellare la parte sotto cartella
                    int sep = file.IndexOf("{[@SOLMEREN]}");
                    // A move ("M") carries source and destination joined by the marker
                    // "{[@SOLMEREN]}", and 13 is the marker's length. For example, with AKC_CLOC
                    // "C:\D", "C:\D\x.txt{[@SOLMEREN]}C:\D\y\x.txt" gives file1 "x.txt" and arch
                    // "y/x.txt". A marker at position 0 is ignored.
                    if (sep > 0)
                    {
                        file1 = file.Substring(0, sep);
                        arch = file.Substring(sep + 13);
                        file = file1;
                        arch = arch.Substring(sottocl.Length);
                        if (arch.StartsWith("\\"))
                            arch = arch.Substring(1);
                        arch = arch.Replace("\\", "/");
                        if (arch.StartsWith("/"))
                            arch = arch.Substring(1);
                    }
                }

                // Gives the folder its sync icon for every local request. This happens before the
                // duplicate check, so it also runs for requests that are then dropped.
                SetIcon2(sottocl, 0);
                file1 = file.Substring(sottocl.Length);
                if (file1.StartsWith("\\"))
                    file1 = file1.Substring(1);
                file1 = file1.Replace("\\", "/");
                if (file1.StartsWith("/"))
                    file1 = file1.Substring(1);



            }
            else if (ud == "D")
            {
                // Remote deletes: the text after AKC_CCLOUD is kept. For example, "/Docs" in
                // "/Docs/a.txt" gives "a.txt" once the leading slash is removed. When AKC_CCLOUD
                // is "/", g_pref.Length characters plus the position of "/" are removed, with the
                // position taken as 0 if absent.
                int a = file.IndexOf(sottoc);
                if (sottoc != "/")
                    file1 = file.Substring(sottoc.Length + a);
                else
                {
                    if (a < 0)
                        a = 0;
                    file1 = file.Substring(g_pref.Length + a);

                }
                if (file1.StartsWith("/"))
                    file1 = file1.Substring(1);
            }
            string file2 = file1;
            file1 = file1.Replace("'", "''");
            // A request is dropped when the same relative path is already pending for this folder.
            // For a move only the source is compared, because arch is appended afterwards.
            DataRow[] dr = t_trasf.Select("AKT_C_ID=" + idcart.ToString() + " AND AKT_FILE='" + file1 + "'");
            if (dr.Length > 0)
                return;
            if (arch != "")
                file2 = file2 + "{[@SOLMEREN]}" + arch;

            if (t_ficl.Rows.Count > 0 && idpunto == 9)
            {

                for (int i = 0; i < t_ficl.Rows.Count; i++)
                {
                    if (t_ficl.Rows[i].RowState != DataRowState.Deleted)
                    {
                        if (t_ficl.Rows[i][0].ToString() == file1)
                            return;
                    }
                }
            }

            DataRow nw = t_trasf.NewRow();
            nw["AKT_C_ID"] = idcart;
            nw["AKT_UD"] = ud;
            nw["AKT_TIPO"] = tipo;
            nw["AKT_FILE"] = file2;
            nw["AKT_FATTO"] = "N";
            // If the save fails, the error is logged. The table is then cleared and reloaded in
            // either case, so a row that failed to save is dropped from memory.
            try
            {
                t_trasf.Rows.Add(nw);
                a_tr.Update(t_trasf);
            }
            catch (Exception e)
            {
                WriteLog(1, "AggiungiTrasferimento", "AddRow errore: " + e.Message);
            }
            t_trasf.Rows.Clear();
            try
            {
                a_tr.Fill(t_trasf);
            }
            catch { }

            g_stato = 1;
            WriteLog(0, "AggiungiTrasferimento " + idpunto.ToString(), ud + ";" + tipo + ";" + file2);
        }
        /// <summary>
        /// Saves t_trasf and reloads it. Rows whose AKT_FATTO was changed from 'N' drop out of the
        /// reloaded table. Errors reach the caller.
        /// </summary>
        public void AggiornaTrasf()
        {

            a_tr.Update(t_trasf);
            t_trasf.Rows.Clear();
            a_tr.Fill(t_trasf);

        }
        /// <summary>
        /// Reloading discards any unsaved changes in t_cartelle.
        /// </summary>
        public void LeggiCartelle()
        {
            t_cartelle.Rows.Clear();
            a_car.Fill(t_cartelle);
        }
        /// <summary>
        /// Returns the position of the folder in t_cartelle, or -1 when it is absent. The callers
        /// use the result directly as a row index.
        /// </summary>
        public int LeggiRigaCartella(int idcart)
        {
            int riga = -1;
            for (int i = 0; i < t_cartelle.Rows.Count; i++)
            {
                if (Convert.ToInt32(t_cartelle.Rows[i]["AK_ID"]) == idcart)
                {
                    return i;
                }
            }
            return riga;
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        static extern UInt32 SHGetSetFolderCustomSettings(ref LPSHFOLDERCUSTOMSETTINGS pfcs, string pszPath, uint dwReadWrite);
        /// <summary>
        /// Drops and recreates tables, which empties them: 1 is AK_PARAMETRI, 2 AKC_CARTELLE, 3
        /// AKL_LOG, 4 AKT_TRASF and 5 AKF_FILES. 0 first closes sq, deletes the database file and
        /// creates a new one, then recreates all five tables. DROP errors are ignored so a missing
        /// table is fine, but CREATE errors propagate. Any other num does nothing.
        /// </summary>
        public void CreaDB(int num)
        {
            if (num == 0)
            {
                if (File.Exists(g_appdata + g_database))
                {
                    try
                    {
                        // The connection is closed before the file is deleted and is reopened
                        // after the new file is created.
                        sq.Close();
                    }
                    catch { }
                    File.Delete(g_appdata + g_database);
                }
                SQLiteConnection.CreateFile(g_appdata + g_database);
                sq.Open();
            }
            if ((num == 1) || (num == 0))
            {
                try
                {
                    SQLiteCommand cmd1 = new SQLiteCommand("DROP TABLE AK_PARAMETRI", sq);
                    cmd1.ExecuteNonQuery();
                }
                catch { }
                SQLiteCommand cmd2 = new SQLiteCommand("create table AK_PARAMETRI (AK_ID int PRIMARY KEY,AK_VALORE varchar(500),AK_NOTE varchar(500))", sq);
                cmd2.ExecuteNonQuery();
            }
            if ((num == 2) || (num == 0))
            {
                try
                {
                    SQLiteCommand cmd1 = new SQLiteCommand("DROP TABLE AKC_CARTELLE", sq);
                    cmd1.ExecuteNonQuery();
                }
                catch { }
                SQLiteCommand cmd2 = new SQLiteCommand("create table AKC_CARTELLE (AK_ID INTEGER PRIMARY KEY AUTOINCREMENT,AKC_CCLOUD varchar(1000),AKC_CLOC varchar(1000),AKC_TIPOSYNC char(3),AKC_PAUSA bool)", sq);
                cmd2.ExecuteNonQuery();
            }
            if ((num == 3) || (num == 0))
            {
                try
                {
                    SQLiteCommand cmd1 = new SQLiteCommand("DROP TABLE AKL_LOG", sq);
                    cmd1.ExecuteNonQuery();
                }
                catch { }
                SQLiteCommand cmd2 = new SQLiteCommand("create table AKL_LOG (AKL_ID INTEGER PRIMARY KEY AUTOINCREMENT,AKL_TSTAMP datetime,AKL_TIPO varchar(8),AKL_DESCR varchar(1000),AKL_ESITO varchar(1000),AKL_TIPOVIS char(1),AKL_VIS char(1))", sq);
                cmd2.ExecuteNonQuery();
            }
            if ((num == 4) || (num == 0))
            {
                try
                {
                    SQLiteCommand cmd1 = new SQLiteCommand("DROP TABLE AKT_TRASF", sq);
                    cmd1.ExecuteNonQuery();
                }
                catch { }
                SQLiteCommand cmd2 = new SQLiteCommand("create table AKT_TRASF (AKT_ID INTEGER PRIMARY KEY AUTOINCREMENT,AKT_C_ID int,AKT_UD varchar(8),AKT_TIPO varchar(8),AKT_FILE varchar(1000),AKT_FATTO char(1))", sq);
                cmd2.ExecuteNonQuery();
            }
            if ((num == 5) || (num == 0))
            {
                try
                {
                    SQLiteCommand cmd1 = new SQLiteCommand("DROP TABLE AKF_FILES", sq);
                    cmd1.ExecuteNonQuery();
                }
                catch { }
                SQLiteCommand cmd2 = new SQLiteCommand("create table AKF_FILES (AKF_ID INTEGER PRIMARY KEY AUTOINCREMENT,AKF_C_ID int,AKF_FILE varchar(1000),AKF_TIPO varchar(8),AKF_DATAUM datetime,AKF_CL_DATAUM datetime,AKF_DIM int,AKF_ESCLUSO char(1),AKF_AGGIORNATO char(1),AKF_ELIMINATO char(1))", sq);
                cmd2.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Sets a folder's icon: tipo 0 uses FolderSync.ico, 2 uses FolderErr.ico, and any other
        /// value uses FolderOk.ico, all taken from Environment.CurrentDirectory. IcoInX, 110 for
        /// tipo 1 and 45 otherwise, is the index that SetFolderAttributes compares with desktop.ini
        /// to skip work already done. The result of the shell call is ignored.
        /// </summary>
        public void SetIcon2(string folder, int tipo)
        {

            int IcoInX = 45;
            if (tipo == 1)
                IcoInX = 110;

            if (SetFolderAttributes(folder, IcoInX) == false)
                return;

            int iconindex = 0;
            LPSHFOLDERCUSTOMSETTINGS fcsNewIcon = new LPSHFOLDERCUSTOMSETTINGS();
            fcsNewIcon.dwSize = (UInt32)Marshal.SizeOf(typeof(LPSHFOLDERCUSTOMSETTINGS));
            fcsNewIcon.dwMask = 0x00000010 | 0x00000004;
            if (tipo == 0)
                fcsNewIcon.pszIconFile = Environment.CurrentDirectory + "\\FolderSync.ico";
            else
            {
                fcsNewIcon.pszIconFile = Environment.CurrentDirectory + "\\FolderOk.ico";
                if (tipo == 2)
                    fcsNewIcon.pszIconFile = Environment.CurrentDirectory + "\\FolderErr.ico";

            }
            fcsNewIcon.pszInfoTip = folder;
            fcsNewIcon.cchInfoTip = 0;
            fcsNewIcon.iIconIndex = iconindex;
            uint FCS_READ = 0x00000001;
            uint FCS_FORCEWRITE = 0x00000002;
            uint flags = FCS_READ | FCS_FORCEWRITE;
            SHGetSetFolderCustomSettings(ref fcsNewIcon, folder, flags);
        }
        /// <summary>
        /// Returns false, leaving the folder untouched, when it is missing, hidden, or its
        /// desktop.ini has a first IconResource line ending in ",numico". Otherwise it adds the
        /// System attribute and deletes desktop.ini before SetIcon2 makes the shell call. For
        /// example, "IconResource=C:\x\FolderSync.ico,45" with numico 45 gives false.
        /// </summary>
        private bool SetFolderAttributes(string FolderPath, int numico)
        {
            if (!Directory.Exists(FolderPath))
                return (false);

            FileAttributes dirAttributes = File.GetAttributes(FolderPath);

            if ((dirAttributes & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                //I wan't to leave hidden folders as is...
                return (false);
            }

            // Configure il file desktop.ini
            string icoFile = FolderPath + "\\" + "desktop.ini";
            try
            {
                // Splitting on both '\r' and '\n' leaves empty entries for CRLF endings, and the
                // loop skips them. A missing file or a non-numeric index is caught, and the work
                // goes ahead.
                string[] lines = File.ReadAllText(icoFile).Split(new[] { '\n', '\r' });
                int iico = -1;
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("IconResource="))
                    {
                        iico = lines[i].LastIndexOf(',');
                        iico = Convert.ToInt32(lines[i].Substring(iico + 1));

                        break;
                    }
                }

                if (iico == numico)
                    return (false);
            }
            catch { }


            if ((dirAttributes & FileAttributes.System) != FileAttributes.System)
            {
                File.SetAttributes(FolderPath, File.GetAttributes(FolderPath) | FileAttributes.System);
            }

            if (File.Exists(icoFile))
            {
                try
                {
                    // The attribute is reset first so that a read-only, hidden or system
                    // desktop.ini can be deleted.
                    File.SetAttributes(icoFile, FileAttributes.Normal);
                }
                catch { }
                try
                {
                    File.Delete(icoFile);
                }
                catch { }



            }

            return (true);

        }
        /// <summary>
        /// Appends "dd/MM/yy HH:mm:ss;severity;origin;text" to Gardelin.log after rotating it if it
        /// is too large. Callers here pass severity 0 or 1. All errors are swallowed, so logging
        /// never throws to the caller.
        /// </summary>
        public void WriteLog(int gravita, string origine, string testo)
        {
            try
            {
                ControllaDimensione(g_appdata + "gardelin.log");
                StreamWriter sw = new StreamWriter(g_appdata + "Gardelin.log", true);
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + ";" + gravita.ToString() + ";" + origine + ";" + testo);
                sw.Close();
            }
            catch { }
        }
        /// <summary>
        /// Writes to the same file with a different field layout and no size check.
        /// </summary>
        public void WriteTrasf(int idcart, string cod, string origine, string testo, string dati)
        {
            try
            {
                StreamWriter sw = new StreamWriter(g_appdata + "Gardelin.log", true);
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + ";" + idcart.ToString() + ";" + cod + ";" + origine + ";" + testo + ";" + dati);
                sw.Close();
            }
            catch { }
        }
        /// <summary>
        /// Loads the excluded files of one folder into a new table that no adapter is tied to, so
        /// edits to it are never saved. On error it returns an empty table.
        /// </summary>
        public DataTable LeggiEsclusi(int cartella)
        {
            DataTable t1 = new DataTable();
            SQLiteDataAdapter a = new SQLiteDataAdapter("SELECT * FROM AKF_FILES WHERE AKF_C_ID=" + cartella.ToString() + " AND AKF_ESCLUSO='S'", sq);
            try
            {
                a.Fill(t1);
            }
            catch (Exception e)
            {
            }
            return t1;
        }

        /// <summary>
        /// Rotation over 100000 bytes keeps three old copies, with the extension replaced by a
        /// number. Trace for "gardelin.log": i=3 deletes .3 and moves .2 to .3, i=2 moves .1 to .2,
        /// and i=1 deletes .1, which is already gone, and moves the log to .1.
        /// </summary>
        private void ControllaDimensione(String nf)
        {
            if (!File.Exists(nf))
                return;

            FileInfo fl = new FileInfo(nf);
            if (fl.Length > 100000)
            {
                string dir = Path.GetDirectoryName(nf);
                for (int i = 3; i > 0; i--)
                {
                    string nfA = Path.Combine(dir, Path.GetFileNameWithoutExtension(nf) + "." + i.ToString());
                    string nfD = Path.Combine(dir, Path.GetFileNameWithoutExtension(nf) + "." + (i - 1).ToString());
                    if (File.Exists(nfA))
                        File.Delete(nfA);
                    if (i > 1)
                    {
                        if (File.Exists(nfD))
                            File.Move(nfD, nfA);
                    }
                    else
                        File.Move(nf, nfA);
                }

            }
        }
    }
}
