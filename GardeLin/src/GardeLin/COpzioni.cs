/*
 * Keeps the program's settings, synced folders, server accounts, file index, pending transfers and
 * event log in a local SQLite file, and exposes them as DataTables filled through one adapter and
 * command builder per table. The constructor only fixes paths and rotates database backups.
 * LeggiOpzioni must run next: it opens the connection, upgrades the schema by the stored version
 * number and fills the tables, and most other methods use sq and the adapters it sets up. Callers
 * change rows in memory and write them back with SalvaOpzioni, SalvaCartelle, UpdateFiles,
 * AggiornaTrasf or ScriviLog, with file paths kept relative to each folder's local root. Beside
 * the database it appends to a size-rotated text log, reports folder status over a named pipe and
 * sets folder icons through desktop.ini.
 */
using EldaTo;
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.InteropServices;

namespace GardeLin
{
    public class COpzioni
    {
        /// <summary>
        /// Opened by LeggiOpzioni, which builds a new connection on each call. CreaDB(0) closes it
        /// to delete the file and opens it again, and all adapters and commands here run on it.
        /// </summary>
        public SQLiteConnection sq;
        /// <summary>
        /// Schema version from parameter 1000. LeggiOpzioni raises it one step at a time to 7 and
        /// saves each step through SalvaOpzioni.
        /// </summary>
        public int g_verdb;
        /// <summary>
        /// Set to 1 by AggiungiTrasferimento after a transfer is queued; nothing in this class
        /// reads it.
        /// </summary>
        public int g_stato;
        /// <summary>
        /// While nonzero, AggiungiTrasferimento postpones download requests and counts them up.
        /// After the count passes 100, or on any other kind of request, it drops back to 0.
        /// </summary>
        public int g_watcher;
        public bool g_startup;
        public bool g_warndel;
        public bool g_servizio;
        /// <summary>
        /// File name inside g_appdata; CreaDB(0) deletes and recreates this file and BackupDB
        /// copies it.
        /// </summary>
        private string g_database = "GardeLin.db3";
        private string g_cs = "";
        public bool g_trace = true;
        public bool g_reset;
        public bool g_aggloc;
        /// <summary>
        /// These four are read from parameters 10, 15, 20 and 30. Upgrade step 4 copies server,
        /// user and password into the first AKS_SERVER row, and step 5 deletes parameters below
        /// 100, so after the upgrade they stay at their empty defaults on later starts.
        /// </summary>
        public string g_server = "";
        public string g_kamzan = "";
        public string g_user = "";
        public string g_psw = "";
        /// <summary>
        /// Parameter 100, written back by SalvaOpzioni.
        /// </summary>
        public string g_disk = "";
        /// <summary>
        /// Prefix cut from the start of cloud paths by AggiungiFile, and by AggiungiTrasferimento
        /// when the folder's cloud root is "/". It is not set in this class.
        /// </summary>
        public string g_pref = "";
        /// <summary>
        /// One row per synced folder, keyed by AK_ID. AKC_CLOC holds the local root that file paths
        /// are made relative to, and LeggiRigaCartella returns a row's position here.
        /// </summary>
        public DataTable t_cartelle = new DataTable();
        public DataTable t_par = new DataTable();
        /// <summary>
        /// Filled with AKL_ID=0, so it holds only the columns and serves as a buffer: new event
        /// rows are added, written by ScriviLog and cleared again.
        /// </summary>
        public DataTable t_log = new DataTable();
        /// <summary>
        /// Rows moved here by LeggiLogDaVisualizzare accumulate, as nothing in this class clears
        /// the table.
        /// </summary>
        public DataTable t_logdv = new DataTable();
        public DataTable t_cartelledv = new DataTable();
        /// <summary>
        /// Only transfers with AKT_FATTO='N' are loaded; finished ones are deleted at startup.
        /// </summary>
        public DataTable t_trasf = new DataTable();
        /// <summary>
        /// The whole file index for all folders, with AKF_FILE relative to the folder root and
        /// written with backslashes.
        /// </summary>
        public DataTable t_files = new DataTable();
        /// <summary>
        /// One NOME column, added in the constructor. When AggiungiTrasferimento is called with
        /// idpunto 9, a path equal to a NOME value is not queued.
        /// </summary>
        public DataTable t_ficl = new DataTable();
        public DataTable t_serv = new DataTable();
        /// <summary>
        /// Relative path of the last row that EliminaFile removed on its first lookup, with single
        /// quotes already doubled.
        /// </summary>
        public string g_last_deleted_file = "";
        /// <summary>
        /// AggiungiFile and AggiungiTrasferimento do nothing once t_files holds more rows than this
        /// and g_freeversion is set. Rows.Count also counts rows marked deleted but not yet
        /// written.
        /// </summary>
        public int MAXFILES = 1000;
        public bool g_freeversion = true;
        /// <summary>
        /// Ends with a backslash, so file names are appended to it directly.
        /// </summary>
        public string g_appdata = "";
        /// <summary>
        /// Each adapter keeps the SELECT it was built with, and its command builder derives the
        /// INSERT, UPDATE and DELETE commands from it. Each Update call therefore writes back only
        /// the table its SELECT read.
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
        private SQLiteDataAdapter a_serv;
        private SQLiteCommandBuilder cb_serv;
        /// <summary>
        /// Created on the first AggiornaStatoCartella call and kept open between calls. After any
        /// send error it is disposed and set to null, so the next call connects again.
        /// </summary>
        private System.IO.Pipes.NamedPipeClientStream np_client;
        /// <summary>
        /// dwReadWrite takes the FCS_ flags set in SetIcon2; the struct is passed by reference.
        /// </summary>
        [DllImport("Shell32.dll", EntryPoint = "SHGetSetFolderCustomSettings", CharSet = CharSet.Auto)]
        private static extern uint SHGetSetFolderCustomSettings(ref LPSHFOLDERCUSTOMSETTINGS pfcs, string pszPath, uint dwReadWrite);
        public string g_lastdir = "";

        /// <summary>
        /// Fixes the data folder and connection string and rotates backups without opening the
        /// database; the tables stay empty until LeggiOpzioni runs.
        /// </summary>
        public COpzioni()
        {
            // A subfolder of the user's local application data, created if missing so that later
            // file calls there succeed.
            g_appdata = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\DORSATO\";
            if (!Directory.Exists(g_appdata))
            {
                Directory.CreateDirectory(g_appdata);
            }

            g_cs = "Data Source=" + g_appdata + g_database;
            // Backslashes in the path are doubled in the connection string, so a root of C:\X\
            // becomes C:\\X\\ here.
            g_cs = g_cs.Replace(@"\", @"\\");
            try
            {
                // The backup is taken before any connection opens the file; an error only skips
                // the backup.
                BackupDB("GardeLin.db3");
            }
            catch
            {
            }

            this.t_ficl.Columns.Add("NOME");
        }

        /// <summary>
        /// Loads everything in a fixed order. It opens or rebuilds the database, loads the
        /// parameters into the g_ fields and loads the folders. It then runs the schema upgrades
        /// and loads the log buffer, pending transfers, file index and servers. Each command
        /// builder is made after its table is first filled, and the method returns true whenever it
        /// does not throw.
        /// </summary>
        public bool LeggiOpzioni()
        {
            string s;
            sq = new SQLiteConnection(g_cs);
            try
            {
                sq.Open();
            }
            catch (Exception ex)
            {
                // If the database cannot be opened, every table is rebuilt from scratch, so all
                // stored settings, folders and file index rows are lost. CreaDB(0) reopens the
                // connection itself.
                CreaDB(0);
                // Opening a connection that is already open throws, so it is opened here only if
                // CreaDB(0) did not do it.
                if (sq.State != ConnectionState.Open)
                    sq.Open();
            }

            try
            {
                // The index covers the folder id and path pair used by the file lookups. IF NOT
                // EXISTS makes it a no-op after the first run, and any error is ignored.
                new SQLiteCommand("CREATE INDEX IF NOT EXISTS I_IDC_FILE ON AKF_FILES (AKF_C_ID,AKF_FILE)", sq).ExecuteNonQuery();
            }
            catch
            {
            }

            a_par = new SQLiteDataAdapter("SELECT * FROM AK_PARAMETRI", sq);
            // Emptied first so that a second call does not add each parameter twice.
            if (t_par.Rows.Count > 0)
            {
                t_par.Rows.Clear();
            }

            try
            {
                a_par.Fill(t_par);
            }
            catch (Exception ex)
            {
                // An unreadable parameter table rebuilds the whole database. The refilled table is
                // empty, so g_verdb stays 0 and the full upgrade chain below runs.
                CreaDB(0);
                a_par.Fill(t_par);
            }

            // Makes AK_ID the key of the in-memory table, so rows can be found by id.
            t_par.PrimaryKey = new DataColumn[] { t_par.Columns["AK_ID"] };
            // Log rows stamped before midnight seven days ago are deleted. The cutoff is written
            // as yyyy-MM-dd text and compared with the stored AKL_TSTAMP, and a failure is
            // ignored.
            SQLiteCommand c = new SQLiteCommand("DELETE FROM AKL_LOG WHERE AKL_TSTAMP<'" + DateTime.Now.Date.AddDays(-7d).ToString("yyyy-MM-dd") + "'", sq);
            try
            {
                c.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
            }

            cb_par = new SQLiteCommandBuilder(a_par);
            int ndx = 0;
            s = "";
            // Each parameter row is matched by AK_ID. Unknown ids are ignored, and a value that
            // fails to convert leaves its field as it was.
            for (int k = 0; k < t_par.Rows.Count; k++)
            {
                ndx = Convert.ToInt32(t_par.Rows[k]["AK_ID"]);
                s = t_par.Rows[k]["AK_VALORE"].ToString();
                try
                {
                    switch (ndx)
                    {
                        case 10:
                            {
                                g_server = s;
                                break;
                            }

                        case 15:
                            {
                                g_kamzan = s;
                                break;
                            }

                        case 20:
                            {
                                g_user = s;
                                break;
                            }

                        case 30:
                            {
                                g_psw = s;
                                break;
                            }

                        case 100:
                            {
                                g_disk = s;
                                break;
                            }

                        case 101:
                            {
                                // Convert.ToBoolean accepts the True and False text that
                                // SalvaOpzioni stores from bool.ToString.
                                g_startup = Convert.ToBoolean(s);
                                break;
                            }

                        case 102:
                            {
                                g_warndel = Convert.ToBoolean(s);
                                break;
                            }

                        case 1000:
                            {
                                g_verdb = Convert.ToInt32(s);
                                break;
                            }
                    }
                }
                catch
                {
                }
            }

            t_cartelle.Rows.Clear();
            a_car = new SQLiteDataAdapter("SELECT * FROM AKC_CARTELLE", sq);
            try
            {
                a_car.Fill(t_cartelle);
            }
            catch (Exception ex)
            {
                // Only this HResult rebuilds the folder table; any other error leaves t_cartelle
                // empty and startup goes on.
                if (ex.HResult == -2147481665)
                {
                    CreaDB(2);
                }
            }

            // The upgrade blocks run in sequence and fall through: each one raises g_verdb,
            // changes the schema, saves parameter 1000 and reloads t_par. A database at version 3,
            // for example, runs the blocks for 3, 4, 5 and 6 and ends at 7. CreaDB(n) drops and
            // recreates a table, so those steps lose that table's rows.
            if (g_verdb == 0)
            {
                g_verdb = 1;
                // Version 0 recreates all six tables, parameters included, and SalvaOpzioni then
                // writes the values held in the fields back. At this point a_serv is still null,
                // so no server rows are written.
                CreaDB(1);
                CreaDB(2);
                CreaDB(3);
                CreaDB(4);
                CreaDB(5);
                CreaDB(6);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);
            }

            if (g_verdb == 1)
            {
                // Recreating the file index here empties it.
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

            if (g_verdb == 3)
            {
                // CreaDB(6) leaves an empty server table, so the row that AggiornaDB(4) inserts
                // next gets AKS_ID 1, the value it assigns to every folder.
                g_verdb = 4;
                CreaDB(5);
                CreaDB(6);
                AggiornaDB(4);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);
            }

            if (g_verdb == 4)
            {
                // Recreates the log. AggiornaDB(5) also recreates the transfer table, adds columns
                // and removes parameters below 100.
                g_verdb = 5;
                CreaDB(3);
                AggiornaDB(5);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);
            }

            if (g_verdb == 5)
            {
                g_verdb = 6;
                AggiornaDB(6);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);
            }

            if (g_verdb == 6)
            {
                // Adds the three extra log columns written by AggiungiEventoExt. CreaDB(3) already
                // creates them, so on a newly built log the ALTERs fail and are ignored.
                g_verdb = 7;
                AggiornaDB(7);
                SalvaOpzioni();
                t_par.Rows.Clear();
                a_par.Fill(t_par);
            }

            cb_car = new SQLiteCommandBuilder(a_car);
            t_log.Rows.Clear();
            // AUTOINCREMENT keys start at 1, so this select returns no rows and only gives t_log
            // its columns for new event rows.
            a_log = new SQLiteDataAdapter("SELECT * FROM AKL_LOG WHERE AKL_ID=0", sq);
            try
            {
                a_log.Fill(t_log);
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2147481665)
                {
                    CreaDB(3);
                }
            }

            cb_log = new SQLiteCommandBuilder(a_log);
            try
            {
                // Finished transfers are purged at each start; only unfinished ones are loaded
                // below.
                new SQLiteCommand("DELETE FROM AKT_TRASF WHERE AKT_FATTO='S'", sq).ExecuteNonQuery();
            }
            catch
            {
            }

            t_trasf.Rows.Clear();
            a_tr = new SQLiteDataAdapter("SELECT * FROM AKT_TRASF WHERE AKT_FATTO='N'", sq);
            try
            {
                a_tr.Fill(t_trasf);
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2147481665)
                {
                    CreaDB(4);
                }
            }

            cb_tr = new SQLiteCommandBuilder(a_tr);
            try
            {
                // File rows with no folder id are removed before the index is loaded.
                new SQLiteCommand("DELETE FROM AKF_FILES WHERE AKF_C_ID IS NULL", sq).ExecuteNonQuery();
            }
            catch
            {
            }

            t_files.Rows.Clear();
            a_fil = new SQLiteDataAdapter("SELECT * FROM AKF_FILES", sq);
            try
            {
                a_fil.Fill(t_files);
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2147481665)
                {
                    CreaDB(5);
                }
            }

            cb_fil = new SQLiteCommandBuilder(a_fil);
            // Server rows are loaded last, with their passwords decrypted in memory.
            LeggiServers();
            return true;
        }

        /// <summary>
        /// Encrypts the password of each row still present in t_serv in place, so a second call
        /// encrypts again, and each call must be paired with DeCriptaPasswords. Rows marked deleted
        /// are skipped because their current values can't be read. Writing the cell turns an
        /// unchanged row into a Modified one.
        /// </summary>
        public void CriptaPasswords()
        {
            var crip = new C_Crypta();
            for (int i = 0; i < t_serv.Rows.Count; i++)
            {
                if (t_serv.Rows[i].RowState != DataRowState.Deleted)
                {
                    t_serv.Rows[i]["AKS_PASSWORD"] = crip.Encrypt(t_serv.Rows[i]["AKS_PASSWORD"].ToString(), EldaTo.Properties.Resources.pswcrypt);
                }
            }
        }

        /// <summary>
        /// Reverses CriptaPasswords on every row of t_serv, in place. Deleted rows are skipped, as
        /// CriptaPasswords skips them.
        /// </summary>
        public void DeCriptaPasswords()
        {
            var crip = new C_Crypta();
            for (int i = 0; i < t_serv.Rows.Count; i++)
            {
                if (t_serv.Rows[i].RowState != DataRowState.Deleted)
                {
                    // Writing back also marks the row Modified, so after LeggiServers or
                    // SalvaOpzioni the rows hold plain text that a bare a_serv.Update would store.
                    // An update of t_serv needs the CriptaPasswords and DeCriptaPasswords pair
                    // around it, as SalvaOpzioni does.
                    t_serv.Rows[i]["AKS_PASSWORD"] = crip.Decrypt(t_serv.Rows[i]["AKS_PASSWORD"].ToString(), EldaTo.Properties.Resources.pswcrypt);
                }
            }
        }

        /// <summary>
        /// Encrypts one value with the same resource key as CriptaPasswords, so the result matches
        /// what is stored in AKS_PASSWORD and DeCriptaPassword reverses it.
        /// </summary>
        public string CriptaPassword(string psw)
        {
            var crip = new C_Crypta();
            psw = crip.Encrypt(psw, EldaTo.Properties.Resources.pswcrypt);
            return psw;
        }

        public string DeCriptaPassword(string psw)
        {
            var crip = new C_Crypta();
            psw = crip.Decrypt(psw, EldaTo.Properties.Resources.pswcrypt);
            return psw;
        }

        /// <summary>
        /// Moves unseen log rows into t_logdv in three steps: mark them X, read all X rows, then
        /// mark the X rows S. Rows inserted while the read runs stay N and are picked up on the
        /// next call instead of being marked seen unread. t_logdv is appended to, not cleared.
        /// </summary>
        public void LeggiLogDaVisualizzare(int primo, int idc, int livello)
        {
            int i = 0;
            string sql = "UPDATE AKL_LOG SET AKL_VIS='X' WHERE AKL_VIS='N' AND ( AKL_C_ID IS NULL OR AKL_C_ID=0";
            // With idc 0 the filter takes every unseen row; otherwise it takes unseen rows of that
            // folder plus rows with no folder. For idc 5 and livello 2 the command ends WHERE
            // AKL_VIS='N' AND ( AKL_C_ID IS NULL OR AKL_C_ID=0 OR AKL_C_ID=5) AND AKL_GRAVITA>=2.
            if (idc == 0)
            {
                sql = "UPDATE AKL_LOG SET AKL_VIS='X' WHERE (AKL_VIS='N' ";
            }

            if (idc != 0)
            {
                sql = sql + " OR AKL_C_ID=" + idc.ToString();
            }

            sql += ")";
            if (livello > 0)
            {
                sql = sql + " AND AKL_GRAVITA>=" + livello.ToString();
            }

            SQLiteCommand vd_com = new SQLiteCommand(sql, sq);
            try
            {
                i = vd_com.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // If the marking fails, nothing is read and no row changes state.
                return;
            }

            // When nothing was marked and primo is 0 the read is skipped. With primo nonzero the X
            // rows are read even when none were just marked.
            if (i == 0 && primo == 0)
            {
                return;
            }

            sql = "SELECT * FROM AKL_LOG WHERE AKL_VIS='X' ";
            SQLiteDataAdapter vd_adap = new SQLiteDataAdapter(sql, sq);
            vd_adap.Fill(t_logdv);
            vd_com = new SQLiteCommand("UPDATE AKL_LOG SET AKL_VIS='S' WHERE AKL_VIS='X'", sq);
            vd_com.ExecuteNonQuery();
        }

        /// <summary>
        /// Rebuilds t_cartelledv with one row per unpaused folder that has a matching server row.
        /// IdState and Status are filled with '---' for the caller to replace.
        /// </summary>
        public void LeggiCartelleDaVisualizzare(int primo)
        {
            string sql = "SELECT AK_ID, AKS_SERVER AS Server, AKS_PROTOCOL AS Protocol, AKC_CCLOUD AS Folder, AKC_CLOC AS LocFolder,'---' AS IdState,'---' AS Status, AKC_ERRORE AS Error, AKC_MSG AS Descr FROM AKC_CARTELLE INNER JOIN AKS_SERVER ON AKC_CARTELLE.AKC_S_ID = AKS_SERVER.AKS_ID ";
            t_cartelledv.Rows.Clear();
            SQLiteDataAdapter vd_adap = new SQLiteDataAdapter(sql + " WHERE AKC_PAUSA=0", sq);
            vd_adap.Fill(t_cartelledv);
        }

        /// <summary>
        /// Updates the value, and inserts the row when no row had that id; the note is written only
        /// on insert. A null value is stored as an empty string.
        /// </summary>
        public void AggiornaPar(int id, string valore, string note)
        {
            SQLiteCommand upd = new SQLiteCommand("UPDATE AK_PARAMETRI SET AK_VALORE=@valore WHERE AK_ID=" + id.ToString(), sq);
            upd.Parameters.AddWithValue("@valore", valore ?? "");
            if (upd.ExecuteNonQuery() == 0)
            {
                SQLiteCommand ins = new SQLiteCommand("INSERT INTO AK_PARAMETRI (AK_ID,AK_VALORE,AK_NOTE) VALUES (" + id.ToString() + ",@valore,@note)", sq);
                ins.Parameters.AddWithValue("@valore", valore ?? "");
                ins.Parameters.AddWithValue("@note", note ?? "");
                ins.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// First removes from the database the file rows of each folder marked deleted, reading
        /// AK_ID from the Original version because a deleted row's current values can't be read.
        /// a_car.Update then deletes the folder rows themselves. t_files in memory keeps those
        /// files until it is reloaded.
        /// </summary>
        public void SalvaCartelle()
        {
            for (int i = 0; i < t_cartelle.Rows.Count; i++)
            {
                if (t_cartelle.Rows[i].RowState == DataRowState.Deleted)
                {
                    int c_id = Convert.ToInt32(t_cartelle.Rows[i]["AK_ID", DataRowVersion.Original]);
                    string sql = "DELETE FROM AKF_FILES WHERE AKF_C_ID=" + c_id.ToString();
                    try
                    {
                        new SQLiteCommand(sql, sq).ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            a_car.Update(t_cartelle);
        }

        /// <summary>
        /// Writes the four parameters that come from fields, then saves folders the same way as
        /// SalvaCartelle, and finally the server rows. Booleans are stored as True or False text,
        /// which LeggiOpzioni reads back.
        /// </summary>
        public void SalvaOpzioni()
        {
            AggiornaPar(100, g_disk, "");
            AggiornaPar(101, g_startup.ToString(), "Startup");
            AggiornaPar(102, g_warndel.ToString(), "Delete Warning");
            AggiornaPar(1000, g_verdb.ToString(), "DB Version");
            for (int i = 0; i < t_cartelle.Rows.Count; i++)
            {
                if (t_cartelle.Rows[i].RowState == DataRowState.Deleted)
                {
                    int c_id = Convert.ToInt32(t_cartelle.Rows[i]["AK_ID", DataRowVersion.Original]);
                    string sql = "DELETE FROM AKF_FILES WHERE AKF_C_ID=" + c_id.ToString();
                    try
                    {
                        new SQLiteCommand(sql, sq).ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

            // Errors here reach the caller, so the servers are not saved when the folder update
            // fails.
            a_car.Update(t_cartelle);
            // Passwords are stored encrypted. They are encrypted just for the update and then
            // decrypted again, so callers always see plain text in t_serv, also when the update
            // fails and its error goes to the caller.
            CriptaPasswords();
            try
            {
                if (a_serv != null)
                {
                    a_serv.Update(t_serv);
                }
            }
            finally
            {
                DeCriptaPasswords();
            }
        }

        /// <summary>
        /// Writes the pending event rows, then refills with the AKL_ID=0 select, which leaves the
        /// table empty but with its columns. If the write fails, the Clear is skipped and the rows
        /// stay pending for the next call.
        /// </summary>
        public void ScriviLog()
        {
            try
            {
                a_log.Update(t_log);
                t_log.Rows.Clear();
                a_log.Fill(t_log);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the edits in t_par; errors are dropped and the edits stay pending.
        /// </summary>
        public void UpdatePar()
        {
            try
            {
                a_par.Update(t_par);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes the index, then reloads all of it so that new rows get the AKF_ID the database
        /// assigned. On error the reload is skipped and the changes stay pending.
        /// </summary>
        public void UpdateFiles()
        {
            try
            {
                a_fil.Update(t_files);
                t_files.Rows.Clear();
                a_fil.Fill(t_files);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Marks the index row of a local file as deleted, in memory only; UpdateFiles writes it. A
        /// full path under the folder root becomes relative: root C:\Sync and file
        /// C:\Sync\Docs\a.txt give Docs\a.txt. For a row of type D, rows whose path starts with the
        /// same text are removed too. When the first lookup fails, slashes become backslashes and
        /// type C triggers the same removal.
        /// </summary>
        public void EliminaFile(int idcart, string file)
        {
            // An unknown idcart gives -1 here, and the row access below throws to the caller.
            int i = LeggiRigaCartella(idcart);
            string Loc = t_cartelle.Rows[i]["AKC_CLOC"].ToString();
            string f = "";
            f = file.Substring(Loc.Length);
            if (f.StartsWith(@"\"))
            {
                f = f.Substring(1);
            }

            // Quotes are doubled for the Select filter text, so it's.txt is matched as it''s.txt.
            f = f.Replace("'", "''");
            DataRow[] r = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + f + "'");
            if (r.Length != 0)
            {
                string tipo = r[0]["AKF_TIPO"].ToString();
                g_last_deleted_file = f;
                WriteLog(0, "EliminaFile", "AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + f + "'");
                r[0].Delete();
                if (tipo == "D")
                {
                    try
                    {
                        // SUBSTRING compares the first f.Length characters, so every row whose
                        // path begins with f is selected; errors in this removal are ignored.
                        DataRow[] rr = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND SUBSTRING(AKF_FILE,1," + f.Length.ToString() + ")='" + f + "'");
                        for (int j = rr.Length - 1; j >= 0; j--)
                        {
                            rr[j].Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            else
            {
                f = f.Replace(@"/", @"\");
                if (f.StartsWith(@"/"))
                    f = f.Substring(1);
                r = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + f + "'");
                if (r.Length != 0)
                {
                    string tipo = r[0]["AKF_TIPO"].ToString();
                    WriteLog(0, "EliminaFile", "AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + f + "'");
                    r[0].Delete();
                    if (tipo == "C")
                    {
                        DataRow[] rr = t_files.Select("AKF_C_ID=" + idcart.ToString() + " AND SUBSTRING(AKF_FILE,1," + f.Length.ToString() + ")='" + f + "'");
                        for (int j = rr.Length - 1; j >= 0; j--)
                        {
                            rr[j].Delete();
                        }

                        return;
                    }
                }
                else
                {
                    // A severity 1 line goes to the text log when neither form of the path is
                    // indexed.
                    WriteLog(1, "EliminaFile", "Impossibile trovare file: AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE='" + f + "'");
                }
            }
        }

        /// <summary>
        /// Adds a file to the index in memory, or refreshes the row already there, and returns the
        /// new or found row. loc_cloud L means file is a local path under the folder root; any
        /// other value means a cloud path starting with g_pref, so with g_pref /dav and file
        /// /dav/Docs/a.txt the stored path is Docs\a.txt. Null comes back when the free limit is
        /// hit or the local path is the root itself.
        /// </summary>
        public DataRow AggiungiFile(int idcart, string loc_cloud, string tipo, string file, DateTime dataum, long dim)
        {
            if (t_files.Rows.Count > MAXFILES && g_freeversion)
            {
                return null;
            }

            int i = LeggiRigaCartella(idcart);
            string Loc = t_cartelle.Rows[i]["AKC_CLOC"].ToString();
            string f = "";
            if (loc_cloud == "L")
            {
                f = file.Substring(Loc.Length);
                if (f.StartsWith(@"\"))
                {
                    f = f.Substring(1);
                }

                f = f.Replace("/", @"\");
                // The folder root itself, such as C:\Sync\, reduces to an empty path and is not
                // indexed.
                if (f == "")
                {
                    return null;
                }
            }
            else
            {
                f = file.Substring(g_pref.Length);
                if (f.StartsWith("/"))
                {
                    f = f.Substring(1);
                }

                f = f.Replace("/", @"\");
            }

            // f1 keeps the unescaped path for storing; f is escaped only for the Select filter.
            string f1 = f;
            f = f.Replace("'", "''");
            var r = t_files.Select(string.Format("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE = '{0}'", f));
            if (r.Length == 0)
            {
                DataRow nr = t_files.NewRow();
                nr["AKF_C_ID"] = idcart;
                nr["AKF_FILE"] = f1;
                nr["AKF_TIPO"] = tipo;
                // A new cloud entry gets its time in AKF_CL_DATAUM, and a new local entry gets it
                // in AKF_DATAUM.
                if (loc_cloud == "C")
                {
                    nr["AKF_CL_DATAUM"] = dataum;
                }
                else
                {
                    nr["AKF_DATAUM"] = dataum;
                }

                nr["AKF_DIMD"] = dim;
                nr["AKF_ELIMINATO"] = "N";
                // New rows are flagged for update and start neither excluded nor deleted.
                nr["AKF_AGGIORNARE"] = "S";
                nr["AKF_ESCLUSO"] = "N";
                t_files.Rows.Add(nr);
                return nr;
            }
            else
            {
                // An existing row is flagged for update only when the new timestamp is later than
                // the stored local one, or when there is no local one yet. Size and timestamp are
                // overwritten either way.
                if (r[0]["AKF_DATAUM"] == DBNull.Value || dataum > Convert.ToDateTime(r[0]["AKF_DATAUM"]))
                {
                    r[0]["AKF_AGGIORNARE"] = "S";
                }

                r[0]["AKF_DATAUM"] = dataum;
                r[0]["AKF_DIMD"] = dim;
                return r[0];
            }
        }

        /// <summary>
        /// Adds an exclusion row for a path, or returns the row already indexed for it unchanged,
        /// so an existing row does not get AKF_ESCLUSO set. Cloud paths lose only a leading slash,
        /// not g_pref. The row stays in memory until UpdateFiles writes it, and null comes back for
        /// the folder root itself.
        /// </summary>
        public DataRow EscludiCartella(int idcart, string loc_cloud, string tipo, string file)
        {
            int i = LeggiRigaCartella(idcart);
            string f;
            var loc = t_cartelle.Rows[i]["AKC_CLOC"].ToString();
            f = "";
            if (loc_cloud == "L")
            {
                f = file.Substring(loc.Length);
                if (f.StartsWith(@"\"))
                {
                    f = f.Substring(1);
                }

                f = f.Replace("/", @"\");
                if (f == "")
                {
                    return null;
                }
            }
            else
            {
                f = file;
                if (f.StartsWith("/"))
                {
                    f = f.Substring(1);
                }

                f = f.Replace("/", @"\");
            }

            string f1 = f;
            f = f.Replace("'", "''");
            var r = t_files.Select(string.Format("AKF_C_ID=" + idcart.ToString() + " AND AKF_FILE = '{0}'", f));
            if (r.Length == 0)
            {
                DataRow nr = t_files.NewRow();
                nr["AKF_C_ID"] = idcart;
                nr["AKF_FILE"] = f1;
                nr["AKF_TIPO"] = tipo;
                // New exclusions get today's date and size 0.
                nr["AKF_DATAUM"] = DateTime.Now.Date;
                nr["AKF_DIMD"] = 0;
                nr["AKF_ELIMINATO"] = "N";
                nr["AKF_ESCLUSO"] = "S";
                t_files.Rows.Add(nr);
                return nr;
            }
            else
            {
                return r[0];
            }
        }

        /// <summary>
        /// Replaces the old prefix of each matching path of the folder and then saves: with
        /// oldfolder Docs and newfolder Papers, Docs\a.txt becomes Papers\a.txt. The match is a
        /// plain string prefix, and rows marked deleted are skipped.
        /// </summary>
        public void AggiornaFilesDopoRinomina(int idcart, string oldfolder, string newfolder)
        {
            for (int i = 0; i < t_files.Rows.Count; i++)
            {
                if (t_files.Rows[i].RowState != DataRowState.Deleted && Convert.ToInt32(t_files.Rows[i]["AKF_C_ID"]) == idcart && t_files.Rows[i]["AKF_FILE"].ToString().StartsWith(oldfolder))
                {
                    t_files.Rows[i]["AKF_FILE"] = newfolder + t_files.Rows[i]["AKF_FILE"].ToString().Substring(oldfolder.Length);
                }
            }

            UpdateFiles();
        }

        /// <summary>
        /// Queues a transfer row, saves it at once and reloads the pending list. U, r, R and M
        /// requests, and D with tipo C, take a local path cut at the folder root and written with
        /// forward slashes; other D requests take a cloud path. Nothing is queued when the free
        /// limit is hit, while downloads are postponed, when a pending row has the same folder and
        /// path, or when idpunto is 9 and t_ficl lists the path.
        /// </summary>
        public void AggiungiTrasferimento(int idcart, string ud, string tipo, string file, int idpunto)
        {
            if (g_freeversion && t_files.Rows.Count > MAXFILES)
            {
                return;
            }

            int i = LeggiRigaCartella(idcart);
            string Loc = t_cartelle.Rows[i]["AKC_CLOC"].ToString();
            string Cloud = t_cartelle.Rows[i]["AKC_CCLOUD"].ToString();
            // With g_watcher at 100, a download makes it 101, which resets it to 0, so the next
            // download is queued.
            if (g_watcher != 0 && ud == "D")
            {
                WriteLog(0, "AggiungiTrasferimento", "Watcher=" + g_watcher.ToString() + " Trasferimento rimandato! <" + idpunto.ToString() + " - " + ud + ";" + tipo + ";" + file + ">");
                g_watcher = g_watcher + 1;
                if (g_watcher > 100)
                {
                    g_watcher = 0;
                }

                return;
            }
            else
            {
                if (g_watcher != 0)
                {
                    g_watcher = 0;
                }
            }

            string f = "";
            string f1 = "";
            if (ud == "U" || ud == "r" || ud == "R" || ud == "M" || ud == "D" && tipo == "C")
            {
                f = file.Substring(Loc.Length);
                if (ud == "M")
                {
                    // For M the text holds two full paths joined by the marker. The part after the
                    // marker's 13 characters becomes the second relative path f1, and the first
                    // part is kept as file.
                    int n = file.IndexOf("{[@SOLMEREN]}");
                    if (n > 0)
                    {
                        f = file.Substring(0, n);
                        f1 = file.Substring(n + 13);
                        file = f;
                        f1 = f1.Substring(Loc.Length);
                        if (f1.StartsWith(@"\"))
                            f1 = f1.Substring(1);
                        f1 = f1.Replace(@"\", @"/");
                        if (f1.StartsWith(@"/"))
                        {
                            f1 = f1.Substring(1);
                        }
                    }
                }

                // Local-side requests set the sync icon on the folder root.
                SetIcon2(Loc, 0);
                f = file.Substring(Loc.Length);
                if (f.StartsWith(@"\"))
                    f = f.Substring(1);
                f = f.Replace(@"\", @"/");
                if (f.StartsWith(@"/"))
                {
                    f = f.Substring(1);
                }
            }
            else if (ud == "D")
            {
                // With cloud root /Backup and file /dav/Backup/x.txt, n is 4 and the cut starts at
                // 11, giving /x.txt and then x.txt. For a root of /, the cut is g_pref's length
                // past the first slash.
                int n = file.IndexOf(Cloud);
                if (Cloud != "/")
                {
                    f = file.Substring(Cloud.Length + n);
                }
                else
                {
                    if (n < 0)
                        n = 0;
                    f = file.Substring(g_pref.Length + n);
                }

                if (f.StartsWith("/"))
                {
                    f = f.Substring(1);
                }
            }

            string f2 = f;
            f = f.Replace("'", "''");
            // Duplicates are checked only against pending rows in t_trasf, by the escaped path.
            var r = t_trasf.Select("AKT_C_ID=" + idcart.ToString() + " AND AKT_FILE='" + f + "'");
            if (r.Length != 0)
            {
                return;
            }

            // A rename is stored as both paths joined by the marker in AKT_FILE.
            if (f1 != "")
            {
                f2 = f + "{[@SOLMEREN]}" + f1;
            }

            if (t_ficl.Rows.Count > 0 && idpunto == 9)
            {
                for (int j = 0; j < t_ficl.Rows.Count; j++)
                {
                    if (t_ficl.Rows[j].RowState != DataRowState.Deleted && t_ficl.Rows[j][0].ToString() == f)
                    {
                        return;
                    }
                }
            }

            var nr = t_trasf.NewRow();
            nr["AKT_C_ID"] = idcart;
            nr["AKT_UD"] = ud;
            nr["AKT_TIPO"] = tipo;
            nr["AKT_FILE"] = f2;
            nr["AKT_FATTO"] = "N";
            try
            {
                t_trasf.Rows.Add(nr);
                // The row is saved at once; on error it is logged with severity 1.
                a_tr.Update(t_trasf);
            }
            catch (Exception ex)
            {
                WriteLog(1, "AggiungiTrasferimento", "AddRow errore: " + ex.Message);
            }

            // Reloading gives the new row its database AKT_ID and drops anything unsaved.
            t_trasf.Rows.Clear();
            try
            {
                a_tr.Fill(t_trasf);
            }
            catch
            {
            }

            g_stato = 1;
            WriteLog(0, "AggiungiTrasferimento " + idpunto.ToString(), ud + ";" + tipo + ";" + f2);
        }

        /// <summary>
        /// Appends the pending transfers of one folder to the caller's table and returns that
        /// table's row count, which includes rows it held before the call. An error with the
        /// handled HResult recreates the transfer table, emptying it.
        /// </summary>
        public int LeggiTrasfCartella(int idcart, DataTable tc_trasf)
        {
            SQLiteDataAdapter vd_adap = new SQLiteDataAdapter("SELECT * FROM AKT_TRASF WHERE AKT_FATTO='N' AND AKT_C_ID=" + idcart.ToString(), sq);
            try
            {
                vd_adap.Fill(tc_trasf);
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2147481665)
                {
                    CreaDB(4);
                }
            }

            vd_adap.Dispose();
            return tc_trasf.Rows.Count;
        }

        /// <summary>
        /// Writes and reloads the pending list; errors reach the caller.
        /// </summary>
        public void AggiornaTrasf()
        {
            a_tr.Update(t_trasf);
            t_trasf.Rows.Clear();
            a_tr.Fill(t_trasf);
        }

        /// <summary>
        /// Reloads the folders, dropping unsaved edits in t_cartelle.
        /// </summary>
        public void LeggiCartelle()
        {
            t_cartelle.Rows.Clear();
            a_car.Fill(t_cartelle);
        }

        /// <summary>
        /// Linear search by AK_ID that returns the row's index, or -1. A row marked deleted but not
        /// yet saved makes the AK_ID read throw.
        /// </summary>
        public int LeggiRigaCartella(int idcart)
        {
            int vd_ret = -1;
            for (int i = 0; i < t_cartelle.Rows.Count; i++)
            {
                if (Convert.ToInt32(t_cartelle.Rows[i]["AK_ID"]) == idcart)
                {
                    return i;
                }
            }

            return vd_ret;
        }

        /// <summary>
        /// Rebuilds a_serv and cb_serv on the current connection, reloads t_serv and decrypts the
        /// passwords. If decryption throws, the loop stops there and the remaining rows keep the
        /// value read from the database.
        /// </summary>
        public void LeggiServers()
        {
            t_serv.Rows.Clear();
            try
            {
                if (a_serv != null)
                {
                    a_serv.Dispose();
                }
            }
            catch
            {
            }

            a_serv = new SQLiteDataAdapter("SELECT * FROM AKS_SERVER", sq);
            try
            {
                a_serv.Fill(t_serv);
            }
            catch (Exception ex)
            {
                if (ex.HResult == -2147481665)
                {
                    CreaDB(6);
                }
            }

            try
            {
                DeCriptaPasswords();
            }
            catch
            {
            }

            try
            {
                if (cb_serv != null)
                {
                    cb_serv.Dispose();
                }
            }
            catch
            {
            }

            cb_serv = new SQLiteCommandBuilder(a_serv);
        }

        /// <summary>
        /// Finds a server row by AKS_ID; returns null when there is none.
        /// </summary>
        public DataRow LeggiRigaServer(int ids)
        {
            for (int i = 0; i < t_serv.Rows.Count; i++)
            {
                if (Convert.ToInt32(t_serv.Rows[i]["AKS_ID"]) == ids)
                {
                    return t_serv.Rows[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Schema changes for upgrade steps 4 to 7. Each ALTER ignores its error, so a column that
        /// CreaDB already created just fails to be added again and the step goes on.
        /// </summary>
        private void AggiornaDB(int num)
        {
            SQLiteCommand vd_com;
            if (num == 4)
            {
                vd_com = new SQLiteCommand("ALTER TABLE AKC_CARTELLE ADD COLUMN AKC_S_ID int", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                // Moves the old single-server settings into a server row. The update below points
                // every folder at id 1, which this row gets in the empty table that CreaDB(6) made
                // just before.
                vd_com = new SQLiteCommand("INSERT INTO AKS_SERVER (AKS_PROTOCOL,AKS_SERVER,AKS_PORTA,AKS_UTENTE,AKS_PASSWORD,AKS_DATI,AKS_ELIMINATO) VALUES ('WEBDAV',@server,21,@utente,@password,'','')", sq);
                vd_com.Parameters.AddWithValue("@server", g_server ?? "");
                vd_com.Parameters.AddWithValue("@utente", g_user ?? "");
                vd_com.Parameters.AddWithValue("@password", g_psw ?? "");
                vd_com.ExecuteNonQuery();
                vd_com = new SQLiteCommand("UPDATE AKC_CARTELLE SET AKC_S_ID=1", sq);
                vd_com.ExecuteNonQuery();
            }

            if (num == 5)
            {
                // Step 5 recreates the transfer table first, dropping any queued transfers.
                CreaDB(4);
                vd_com = new SQLiteCommand("ALTER TABLE AKF_FILES ADD COLUMN AKF_DIMD DECIMAL(12,0)", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKS_SERVER ADD COLUMN AKS_TIMEOUT int", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKC_CARTELLE ADD COLUMN AKC_STATO int", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKC_CARTELLE ADD COLUMN AKC_ERRORE int", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKC_CARTELLE ADD COLUMN AKC_MSG varchar(1000)", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                // Removes the legacy parameters below 100, the ones read into g_server, g_kamzan,
                // g_user and g_psw; ids from 100 up stay.
                vd_com = new SQLiteCommand("DELETE FROM AK_PARAMETRI WHERE AK_ID<100", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }
            }

            if (num == 6)
            {
                // Step 6 repeats the AKF_DIMD addition and drops AKF_DIM; either one failing is
                // ignored.
                vd_com = new SQLiteCommand("ALTER TABLE AKF_FILES ADD COLUMN AKF_DIMD DECIMAL(12,0)", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKF_FILES DROP COLUMN AKF_DIM", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }
            }

            if (num == 7)
            {
                vd_com = new SQLiteCommand("ALTER TABLE AKL_LOG ADD COLUMN AKL_NOME2 varchar(1000)", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKL_LOG ADD COLUMN AKL_DIM varchar(100)", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                vd_com = new SQLiteCommand("ALTER TABLE AKL_LOG ADD COLUMN AKL_VEL varchar(100)", sq);
                try
                {
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// num 0 deletes the database file and builds all six tables. 1 to 6 each drop and recreate
        /// one table: 1 parameters, 2 folders, 3 log, 4 transfers, 5 file index, 6 servers.
        /// Dropping loses that table's rows. A DROP error, as for a missing table, is ignored,
        /// while a CREATE error reaches the caller.
        /// </summary>
        public void CreaDB(int num)
        {
            if (num == 0)
            {
                if (File.Exists(g_appdata + g_database))
                {
                    try
                    {
                        // The connection is closed first so the file is not held open when it is
                        // deleted.
                        sq.Close();
                    }
                    catch
                    {
                    }

                    File.Delete(g_appdata + g_database);
                }

                SQLiteConnection.CreateFile(g_appdata + g_database);
                sq.Open();
            }

            SQLiteCommand vd_com;
            if (num == 1 || num == 0)
            {
                try
                {
                    vd_com = new SQLiteCommand("DROP TABLE AK_PARAMETRI", sq);
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                string sql = "create table AK_PARAMETRI (AK_ID int PRIMARY KEY,AK_VALORE varchar(500),AK_NOTE varchar(500))";
                vd_com = new SQLiteCommand(sql, sq);
                vd_com.ExecuteNonQuery();
            }

            if (num == 2 || num == 0)
            {
                try
                {
                    vd_com = new SQLiteCommand("DROP TABLE AKC_CARTELLE", sq);
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                // AKC_PAUSA is the column LeggiCartelleDaVisualizzare filters on.
                string s = "create table AKC_CARTELLE" + " (AK_ID INTEGER PRIMARY KEY AUTOINCREMENT," + "AKC_CCLOUD varchar(1000),AKC_CLOC varchar(1000),AKC_TIPOSYNC char(3),AKC_S_ID int,AKC_STATO int,AKC_ERRORE int,AKC_MSG varchar(1000),AKC_PAUSA bool)";
                vd_com = new SQLiteCommand(s, sq);
                vd_com.ExecuteNonQuery();
            }

            if (num == 3 || num == 0)
            {
                try
                {
                    vd_com = new SQLiteCommand("DROP TABLE AKL_LOG", sq);
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                string sql = "create table AKL_LOG" + " (AKL_ID INTEGER PRIMARY KEY AUTOINCREMENT," + "AKL_TSTAMP datetime,AKL_TIPO varchar(8),AKL_DESCR varchar(1000)," + "AKL_ESITO varchar(1000),AKL_TIPOVIS char(1),AKL_VIS char(1)," + "AKL_GRAVITA int, AKL_C_ID int,AKL_NOME2 varchar(1000),AKL_DIM varchar(100),AKL_VEL varchar(100))";
                vd_com = new SQLiteCommand(sql, sq);
                vd_com.ExecuteNonQuery();
            }

            if (num == 4 || num == 0)
            {
                try
                {
                    vd_com = new SQLiteCommand("DROP TABLE AKT_TRASF", sq);
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                string sql = "create table AKT_TRASF" + " (AKT_ID INTEGER PRIMARY KEY AUTOINCREMENT," + "AKT_C_ID int,AKT_UD varchar(8),AKT_TIPO varchar(8)," + "AKT_FILE varchar(1000),AKT_F_ID int,AKT_FATTO char(1)," + "AKT_TS_RITENTA datetime,AKT_NUMTENTATIVI int,AKT_ERRORE int,AKT_ERRMSG char(512),AKT_CODICE char(65))";
                vd_com = new SQLiteCommand(sql, sq);
                vd_com.ExecuteNonQuery();
            }

            if (num == 5 || num == 0)
            {
                try
                {
                    vd_com = new SQLiteCommand("DROP TABLE AKF_FILES", sq);
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                string sql = "create table AKF_FILES" + " (AKF_ID INTEGER PRIMARY KEY AUTOINCREMENT,AKF_C_ID int,AKF_FILE varchar(1000)" + ",AKF_TIPO varchar(8),AKF_DATAUM datetime,AKF_CL_DATAUM datetime" + ",AKF_DB_DATAUM datetime,AKF_DIM int,AKF_DIMD DECIMAL(12,0),AKF_ESCLUSO char(1),AKF_AGGIORNARE char(1),AKF_NUMTENTATIVI int,AKF_ERRORE int,AKF_ERRMSG char(512),AKF_ELIMINATO char(1))";
                vd_com = new SQLiteCommand(sql, sq);
                vd_com.ExecuteNonQuery();
            }

            if (num == 6 || num == 0)
            {
                try
                {
                    vd_com = new SQLiteCommand("DROP TABLE AKS_SERVER", sq);
                    vd_com.ExecuteNonQuery();
                }
                catch
                {
                }

                string sql = "create table AKS_SERVER" + " (AKS_ID INTEGER PRIMARY KEY AUTOINCREMENT,AKS_PROTOCOL varchar(30)" + ",AKS_SERVER varchar(1000),AKS_PORTA int,AKS_UTENTE varchar(100)" + ",AKS_PASSWORD varchar(200),AKS_DATI varchar(1000),AKS_TIMEOUT int,AKS_ELIMINATO char(1))";
                vd_com = new SQLiteCommand(sql, sq);
                vd_com.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets the folder icon: tipo 0 uses FolderSync.ico, 1 uses FolderOk.ico and 2 uses
        /// FolderErr.ico, all from the current directory. SetFolderAttributes decides whether to
        /// write and prepares the folder, then the shell writes a new desktop.ini. The folder's
        /// last write time is saved first and put back afterwards, since writing desktop.ini
        /// changes it.
        /// </summary>
        public void SetIcon2(string folder, int tipo)
        {
            // This number is compared with the IconResource index already in desktop.ini, and a
            // match skips the write.
            int NumICO = 45;
            if (tipo == 1)
                NumICO = 110;
            DateTime d = Directory.GetLastWriteTime(folder);
            try
            {
                if (SetFolderAttributes(folder, NumICO) == false)
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                return;
            }

            LPSHFOLDERCUSTOMSETTINGS f = default(LPSHFOLDERCUSTOMSETTINGS);
            f.dwSize = (uint)Marshal.SizeOf(f);
            f.dwMask = 20u;
            if (tipo == 0)
            {
                f.pszIconFile = Environment.CurrentDirectory + "\\FolderSync.ico";
            }
            else
            {
                f.pszIconFile = Environment.CurrentDirectory + "\\FolderOk.ico";
                if (tipo == 2)
                {
                    f.pszIconFile = Environment.CurrentDirectory + "\\FolderErr.ico";
                }
            }

            f.pszInfoTip = folder;
            f.cchInfoTip = 0u;
            f.iIconIndex = 0;
            f.dwFlags = 16u;
            uint FCS_READ = 1u;
            uint FCS_FORCEWRITE = 2u;
            // Read together with force-write is the shell's FCS_WRITE: the settings are written
            // into a fresh desktop.ini.
            uint flags = FCS_READ | FCS_FORCEWRITE;
            try
            {
                SHGetSetFolderCustomSettings(ref f, folder, flags);
            }
            catch (Exception ex)
            {
                // Shell32 is Windows' own: elsewhere (Mono) the folder keeps its icon.
            }
            try
            {
                Directory.SetLastWriteTime(folder, d);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false, leaving the folder as it is, when the folder is missing, hidden, or its
        /// desktop.ini already names the index numico. Otherwise it sets the folder's System
        /// attribute, deletes the old desktop.ini so that the shell call writes a fresh one, and
        /// returns true.
        /// </summary>
        private bool SetFolderAttributes(string FolderPath, int numico)
        {
            if (Directory.Exists(FolderPath) == false)
            {
                return false;
            }

            if ((File.GetAttributes(FolderPath) & FileAttributes.Hidden) == FileAttributes.Hidden)
            {
                return false;
            }

            string si = FolderPath + @"\desktop.ini";
            try
            {
                var lns = File.ReadAllText(si).Split(new[] { '\n', '\r' });
                int Num = -1;
                for (int i = 0; i < lns.Length; i++)
                {
                    if (lns[i].StartsWith("IconResource="))
                    {
                        // The index is the number after the last comma:
                        // IconResource=C:\x\FolderSync.ico,3 gives 3. A missing file or an
                        // unparsable number is caught, and the folder is prepared anyway.
                        Num = lns[i].LastIndexOf(',');
                        Num = Convert.ToInt32(lns[i].Substring(Num + 1));
                        break;
                    }
                }

                if (Num == numico)
                {
                    return false;
                }
            }
            catch
            {
            }

            // The shell applies desktop.ini only to folders marked System or read-only.
            if ((File.GetAttributes(FolderPath) & FileAttributes.System) != FileAttributes.System)
            {
                File.SetAttributes(FolderPath, File.GetAttributes(FolderPath) | FileAttributes.System);
            }

            if (File.Exists(si))
            {
                try
                {
                    // Normal clears the read-only, hidden and system attributes so that the delete
                    // can go through; failures are ignored.
                    File.SetAttributes(si, FileAttributes.Normal);
                }
                catch
                {
                }

                try
                {
                    File.Delete(si);
                }
                catch
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Appends one semicolon-separated line of time, severity, origin and text, after rotating
        /// an oversized log. Any error loses the line silently.
        /// </summary>
        public void WriteLog(int gravita, string origine, string testo)
        {
            try
            {
                ControllaDimensione(g_appdata + "gardelin.log");
                var sw = new StreamWriter(g_appdata + "gardelin.log", true);
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + ";" + gravita.ToString() + ";" + origine + ";" + testo);
                sw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes the same line with three more fields; empty ones are still marked by their
        /// separators.
        /// </summary>
        public void WriteLogExt(int gravita, string origine, string testo, string nome2, string dim, string vel)
        {
            try
            {
                ControllaDimensione(g_appdata + "gardelin.log");
                var sw = new StreamWriter(g_appdata + "gardelin.log", true);
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + ";" + gravita.ToString() + ";" + origine + ";" + testo + ";" + nome2 + ";" + dim + ";" + vel);
                sw.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a line with the folder id and code, without the size check, then records the
        /// event. Unless cod is SINCRONIZZA, AggiungiEvento writes a second line to the same file.
        /// </summary>
        public void WriteTrasf(int idcart, string cod, string origine, string testo, string dati)
        {
            try
            {
                var sw = new StreamWriter(g_appdata + "gardelin.log", true);
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yy HH:mm:ss") + ";" + idcart.ToString() + ";" + cod + ";" + origine + ";" + testo + ";" + dati);
                sw.Close();
                AggiungiEvento(idcart, 0, cod, origine + " " + testo, dati);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads a folder's excluded rows from the database, so exclusions still held only in
        /// t_files are missing. An empty table comes back on error.
        /// </summary>
        public DataTable LeggiEsclusi(int cartella)
        {
            var vd_tb = new DataTable();
            SQLiteDataAdapter vd_adap = new SQLiteDataAdapter("SELECT * FROM AKF_FILES WHERE AKF_C_ID=" + cartella.ToString() + " AND AKF_ESCLUSO='S'", sq);
            try
            {
                vd_adap.Fill(vd_tb);
            }
            catch (Exception ex)
            {
            }

            return vd_tb;
        }

        /// <summary>
        /// Deletes every non-excluded index row of every folder. Rows with a null AKF_ESCLUSO are
        /// kept, since &lt;&gt;'S' is not true for null. When nothing is left, the table is
        /// recreated empty.
        /// </summary>
        public void EliminaFiles()
        {
            SQLiteCommand vd_com = new SQLiteCommand("DELETE FROM AKF_FILES WHERE  AKF_ESCLUSO<>'S'", sq);
            try
            {
                vd_com.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
            }

            t_files.Rows.Clear();
            a_fil.Fill(t_files);
            if (t_files.Rows.Count == 0)
            {
                CreaDB(5);
                a_fil.Fill(t_files);
            }
        }

        /// <summary>
        /// Deletes all transfer rows of the folder, finished or not, then reloads the pending list.
        /// </summary>
        public void EliminaTrasferimenti(int c_id)
        {
            SQLiteCommand vd_com = new SQLiteCommand("DELETE FROM AKT_TRASF WHERE  AKT_C_ID=" + c_id.ToString(), sq);
            try
            {
                vd_com.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
            }

            t_trasf.Rows.Clear();
            a_tr.Fill(t_trasf);
        }

        /// <summary>
        /// Over 1,000,000 bytes the logs shift: .3 is deleted, .2 becomes .3, .1 becomes .2 and the
        /// live log becomes .1. So gardelin.log turns into gardelin.1, and the next write starts a
        /// new file. An error reaches WriteLog, which then drops its line.
        /// </summary>
        private void ControllaDimensione(string nf)
        {
            if (!File.Exists(nf))
                return;
            FileInfo f = new FileInfo(nf);
            if (f.Length > 1000000L)
            {
                for (int i = 3; i > 0; i--)
                {
                    string fn = Path.GetFileNameWithoutExtension(nf) + "." + i.ToString();
                    string fo = Path.GetFileNameWithoutExtension(nf) + "." + (i - 1).ToString();
                    if (File.Exists(g_appdata + @"\" + fn))
                    {
                        File.Delete(g_appdata + @"\" + fn);
                    }

                    if (i > 1)
                    {
                        if (File.Exists(g_appdata + @"\" + fo))
                        {
                            File.Move(g_appdata + @"\" + fo, g_appdata + @"\" + fn);
                        }
                    }
                    else
                    {
                        File.Move(nf, g_appdata + fn);
                    }
                }
            }
        }

        /// <summary>
        /// Rotates up to three copies, with GardeLin_1.db3 the newest, when _1 is missing or the
        /// database was written at least 24 hours after _1. A gap of 30 hours rotates and 20 does
        /// not. The rotation deletes _3, moves _2 to _3 and _1 to _2, then writes a fresh copy to
        /// _1.
        /// </summary>
        private void BackupDB(string nf)
        {
            if (!File.Exists(g_appdata + nf))
                return;
            FileInfo f = new FileInfo(g_appdata + nf);
            string fn = Path.GetFileNameWithoutExtension(nf) + "_1.db3";
            bool sogl = false;
            if (!File.Exists(g_appdata + @"\" + fn))
            {
                sogl = true;
            }
            else
            {
                FileInfo f1 = new FileInfo(g_appdata + @"\" + fn);
                TimeSpan diff = f.LastWriteTime - f1.LastWriteTime;
                if (diff.TotalHours >= 24.0)
                {
                    sogl = true;
                }
            }

            if (sogl == true)
            {
                for (int i = 3; i > 0; i--)
                {
                    fn = Path.GetFileNameWithoutExtension(nf) + "_" + i.ToString() + ".db3";
                    string fo = Path.GetFileNameWithoutExtension(nf) + "_" + (i - 1).ToString() + ".db3";
                    if (File.Exists(g_appdata + @"\" + fn))
                    {
                        File.Delete(g_appdata + @"\" + fn);
                    }

                    if (i > 1)
                    {
                        if (File.Exists(g_appdata + @"\" + fo))
                        {
                            File.Move(g_appdata + @"\" + fo, g_appdata + @"\" + fn);
                        }
                    }
                    else
                    {
                        File.Copy(g_appdata + @"\" + nf, g_appdata + fn, true);
                    }
                }
            }
        }

        /// <summary>
        /// Sends idc;status;errore;msg as one line to the pipe server, where a non-empty prefix
        /// replaces the numeric status: idc 3, stato 2, errore 0, msg ok and no prefix give
        /// 3;2;0;ok. On any failure the pipe is dropped, and the status is stored in the folder row
        /// and saved instead.
        /// </summary>
        public void AggiornaStatoCartella(int idc, int stato, int errore, string msg, string prefix)
        {
            try
            {
                if (np_client == null)
                {
                    np_client = new System.IO.Pipes.NamedPipeClientStream("ABKNP");
                    // Connect waits at most 2 s for the pipe server. Without it the status goes into
                    // the folder row below, and the next call tries to connect again.
                    np_client.Connect(2000);
                }

                // The writer is left undisposed, since disposing a StreamWriter closes the pipe
                // stream under it.
                StreamWriter sw = new StreamWriter(np_client);
                string s = stato.ToString();
                if (prefix != "")
                {
                    s = prefix;
                }

                sw.WriteLine(idc.ToString() + ";" + s + ";" + errore.ToString() + ";" + msg);
                sw.Flush();
            }
            catch (Exception ex)
            {
                np_client?.Dispose();
                np_client = null;
                try
                {
                    // An unknown folder makes the row access throw, and the method returns without
                    // saving.
                    int i = LeggiRigaCartella(idc);
                    DataRow r = t_cartelle.Rows[i];
                    r["AKC_STATO"] = stato;
                    r["AKC_ERRORE"] = errore;
                    r["AKC_MSG"] = msg;
                }
                catch (Exception ex2)
                {
                    return;
                }

                try
                {
                    // This save also writes any other pending folder edits; its errors are
                    // ignored.
                    a_car.Update(t_cartelle);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs any query on the connection; an empty table comes back when it fails.
        /// </summary>
        public DataTable LeggiTabella(string sql)
        {
            DataTable t = new DataTable();
            SQLiteDataAdapter adap = new SQLiteDataAdapter(sql, sq);
            try
            {
                adap.Fill(t);
            }
            catch
            {
            }

            return t;
        }

        /// <summary>
        /// Returns the affected row count, or -1 after recording the failure as a severity 2 event
        /// with folder 0.
        /// </summary>
        public int EseguiSQL(string sql)
        {
            SQLiteCommand vd_com = new SQLiteCommand(sql, sq);
            try
            {
                return vd_com.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                this.AggiungiEvento(0, 2, "EseguiSQL", sql, ex.Message);
            }

            return -1;
        }

        /// <summary>
        /// Writes a text log line except for SINCRONIZZA, then adds a log row with AKL_VIS 'N' so
        /// that LeggiLogDaVisualizzare picks it up. The row is saved at once through ScriviLog.
        /// </summary>
        public void AggiungiEvento(int idc, int grav, string tipo, string descrizione, string errore)
        {
            if (tipo != "SINCRONIZZA")
            {
                WriteLog(grav, tipo, descrizione + " - " + errore);
            }

            DataRow nr = t_log.NewRow();
            nr["AKL_TSTAMP"] = DateTime.Now;
            nr["AKL_TIPO"] = tipo;
            nr["AKL_DESCR"] = descrizione;
            nr["AKL_ESITO"] = errore;
            nr["AKL_TIPOVIS"] = "N";
            nr["AKL_VIS"] = "N";
            nr["AKL_GRAVITA"] = grav;
            nr["AKL_C_ID"] = idc;
            nr["AKL_NOME2"] = "";
            nr["AKL_DIM"] = "";
            nr["AKL_VEL"] = "";
            t_log.Rows.Add(nr);
            ScriviLog();
        }

        /// <summary>
        /// Works like AggiungiEvento, and also fills the three extra columns with the file name,
        /// size and speed text.
        /// </summary>
        public void AggiungiEventoExt(int idc, int grav, string tipo, string descrizione, string errore, string nome2, string dim, string vel)
        {
            if (tipo != "SINCRONIZZA")
            {
                WriteLog(grav, tipo, descrizione + " - " + errore);
            }

            DataRow nr = t_log.NewRow();
            nr["AKL_TSTAMP"] = DateTime.Now;
            nr["AKL_TIPO"] = tipo;
            nr["AKL_DESCR"] = descrizione;
            nr["AKL_ESITO"] = errore;
            nr["AKL_TIPOVIS"] = "N";
            nr["AKL_VIS"] = "N";
            nr["AKL_GRAVITA"] = grav;
            nr["AKL_C_ID"] = idc;
            nr["AKL_NOME2"] = nome2;
            nr["AKL_DIM"] = dim;
            nr["AKL_VEL"] = vel;
            t_log.Rows.Add(nr);
            ScriviLog();
        }

        /// <summary>
        /// Lists indexed files with a non-empty error message, together with their folder's local
        /// root; returns an empty table on error.
        /// </summary>
        public DataTable ElencoFilesNonTrasferiti()
        {
            string sql = "SELECT AKC_CARTELLE.AKC_CLOC AS Cartella, AKF_FILES.AKF_FILE AS File, AKF_FILES.AKF_ERRORE AS CodErr, AKF_FILES.AKF_ERRMSG AS Errore FROM AKF_FILES " + "INNER JOIN AKC_CARTELLE ON AKF_FILES.AKF_C_ID = AKC_CARTELLE.AK_ID " + "WHERE AKF_ERRMSG IS NOT NULL AND AKF_ERRMSG<>''";
            DataTable t = new DataTable();
            SQLiteDataAdapter adap = new SQLiteDataAdapter(sql, sq);
            try
            {
                adap.Fill(t);
            }
            catch
            {
            }

            return t;
        }

        /// <summary>
        /// \Docs\#1.txt becomes Docs/%231.txt. Only # is escaped; other characters pass unchanged.
        /// </summary>
        public string nomePC2Cloud(string nome)
        {
            string f = nome.Replace(@"\", "/");
            f = f.Replace("#", "%23");
            if (f.StartsWith(@"/"))
            {
                f = f.Substring(1);
            }

            return f;
        }

        /// <summary>
        /// Mirrors the shell's folder-settings struct, so field order and string marshaling must
        /// match it; SetIcon2 sets dwSize from Marshal.SizeOf.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct LPSHFOLDERCUSTOMSETTINGS
        {
            public uint dwSize;
            public uint dwMask;
            public IntPtr pvid;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszWebViewTemplate;
            public uint cchWebViewTemplate;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszWebViewTemplateVersion;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszInfoTip;
            public uint cchInfoTip;
            public IntPtr pclsid;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszIconFile;
            public uint cchIconFile;
            public int iIconIndex;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pszLogo;
            public uint cchLogo;
        }
    }
}
