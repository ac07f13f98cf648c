/*
 * Keeps local folders and WebDAV server folders in step, and lists server folders into a tree
 * control. Init runs one pass: SyncWebDav goes through the folder rows of copz.t_cartelle and
 * calls Sincronizza. Sincronizza compares the local tree, the server's PROPFIND listing and the
 * records in copz.t_files, and queues work in copz.t_trasf through copz.AggiungiTrasferimento.
 * Trasferimento then carries out the queued creations, transfers, deletions and renames and marks
 * each row's AKT_FATTO. The client and g_root are built once and reused across passes until
 * copz.g_reset is set, and AggiungiEvento writes events to copz.t_log.
 */
using DevExpress.XtraTreeList.Nodes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using WebDav;
using GardeLin;
using System.Windows.Forms;

namespace EldaTo
{
    /// <summary>
    /// An instance keeps one WebDAV client and the root path between passes. copz must be assigned
    /// before Init or the folder readers run, as they read the server, the credentials and every
    /// table from it.
    /// </summary>
    public class CWDSyncLib
    {
        bool fl_server = false;
        /// <summary>
        /// Created lazily from copz.g_server, g_user and g_psw by SyncWebDav, LeggiCartelle or
        /// LeggiCartelle2, and then used by Sincronizza, CheckRename and Trasferimento. SyncWebDav
        /// disposes and rebuilds it after a reset.
        /// </summary>
        WebDavClient client = null;
        ServerWDF cls = null;
        public DataTable t_eventi = new DataTable();
        /// <summary>
        /// Unescaped URI of the root resource listed by SyncWebDav. Sincronizza cuts it off child
        /// collection URIs to get the remdir for the next recursion.
        /// </summary>
        string g_root = "";
        /// <summary>
        /// Local root of the folder row in progress, also copied to copz.g_lastdir.
        /// </summary>
        string g_folder_primario = "";
        public COpzioni copz = null;
        /// <summary>
        /// Pass counter kept by Init.
        /// </summary>
        int volta = 0;
        /// <summary>
        /// Keeps the free-version file-count warning to one event per instance.
        /// </summary>
        bool warning_files = false;
        /// <summary>
        /// Counts the events added by this instance; the log row does not receive the count.
        /// </summary>
        int g_id = 0;
        /// <summary>
        /// Prefix of the listed folder's URI for LeggiCartelle and LeggiCartelle2. Sincronizza uses
        /// a local variable of the same name instead.
        /// </summary>
        string pref = "";
        public CWDSyncLib()
        {
            string culture = System.Globalization.CultureInfo.CurrentUICulture.ToString();
            // When the UI culture name is not exactly "it", the thread is set to the culture of
            // that same name. Either way the thread ends with a UI culture that
            // GardeLin.Properties.Resources uses to pick its message strings.
            if (culture != "it")
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo(culture);
            }
            else
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.GetCultureInfo("it");
        }
        public void ImpostaConfigurazione(string url, string user, string psw)
        {

        }
        
        /// <summary>
        /// Runs one sync pass. With no server set, the options dialog is shown, and if the server
        /// is still empty the application is told to exit. The server flag only decides whether the
        /// network disk is mapped. Both branches then run SyncWebDav(false), copz.UpdateFiles and
        /// the queued transfers, in that order.
        /// </summary>
        public void Init(bool server)
        {
            if (copz.g_server == "")
            {
                GardeLin.F_Opzioni fo = new F_Opzioni();
                fo.copz = copz;
                fo.ShowDialog();
            }
            // Application.Exit asks the message loops to close but returns here, so the return is
            // what keeps the pass from running without a server.
            if (copz.g_server == "")
            {
                System.Windows.Forms.Application.Exit();
                return;
            }

            // The disk is mapped only when a disk letter is set and the caller passes true.
            if (copz.g_disk != "" & server == true)
            {
                ConnettiDisco();
            }
            if (server)
            {
                try
                {
                    // Exceptions out of SyncWebDav are dropped, such as the AggregateException
                    // that .Result throws when a PROPFIND cannot connect. The file list refresh
                    // and the queued transfers still run.
                    SyncWebDav(false);
                }
                catch
                {
                }
                copz.UpdateFiles();
                Trasferimento();
            }
            else
            {
                try
                {
                    SyncWebDav(false);
                }
                catch { }
                copz.UpdateFiles();
                Trasferimento();
            }
            // volta runs from 1 to 10 across passes. The eleventh increment reaches 11 and brings
            // it back to 0.
            volta++;
            if (volta > 10)
                volta = 0;
            // The status is set to 0 after every pass that got past the server check, whatever
            // SyncWebDav or Trasferimento left in it.
            copz.g_stato = 0;
        }
        /// <summary>
        /// Maps copz.g_disk to the share at copz.g_server with the stored credentials by
        /// constructing ConnectToSharedFolder. The event is added only when the constructor
        /// returns, and a failure is dropped without an event.
        /// </summary>
        void ConnettiDisco()
        {
            string server = copz.g_server;
            NetworkCredential credential = new NetworkCredential(copz.g_user, copz.g_psw);
            try
            {
                ConnectToSharedFolder fs = new ConnectToSharedFolder(server, credential, copz.g_disk);
                AggiungiEvento(GardeLin.Properties.Resources.msg_sincronizza, GardeLin.Properties.Resources.WDS_msg01, "Disk " + copz.g_disk);
            }
            catch(Exception ex)
            {
            }
        }
        /// <summary>
        /// Builds the client on the first pass, after g_reset, or while the server root has not
        /// been listed yet, and then runs each non-paused folder in upload and/or download
        /// direction. With solodownload set, every folder is treated as download-only.
        /// </summary>
        void SyncWebDav(bool solodownload)
        {
            // A reset is consumed here. Disposing and clearing the client makes the block below
            // rebuild it from the current options and list the root again.
            if (copz.g_reset)
            {
                copz.g_reset = false;
                if (client != null)
                {
                    client.Dispose();
                    client = null;
                }
            }

            // g_root stays empty until the root listing below succeeds, so a pass after a failed
            // or thrown listing builds the client again and lists the root again.
            if (client == null || g_root == "")
            {
                try
                {
                    // Disposes a client left over from a pass whose root listing failed, before
                    // the new one replaces it.
                    client?.Dispose();
                    WebDavClientParams clientParams = new WebDavClientParams
                    {
                        BaseAddress = new Uri(copz.g_server),
                        Credentials = new NetworkCredential(copz.g_user, copz.g_psw)
                    };

                    client = new WebDavClient(clientParams);
                }
                catch (System.Exception ex)
                {
                    // A malformed server address throws from the Uri constructor and ends the pass
                    // here with a connection event.
                    this.AggiungiEvento(GardeLin.Properties.Resources.msg_connessione, GardeLin.Properties.Resources.msg_errore, GardeLin.Properties.Resources.WDS_msg02 + copz.g_server + " Err: " + ex.Message);
                    return;
                }
                // The root listing blocks on .Result. A network failure throws out of SyncWebDav
                // and leaves g_root empty, so the next pass tries again.
                var response = client.Propfind(copz.g_server + "/").Result;
                if (response.IsSuccessful == true)
                {
                    foreach (var resource in response.Resources)
                    {
                        if (resource.Uri != null)
                        {
                            // The first resource carrying a URI is taken as the root.
                            // UnescapeDataString turns escapes such as %20 back into characters,
                            // so later prefix comparisons work on the same unescaped form.
                            g_root = Uri.UnescapeDataString(resource.Uri.ToString());
                            break;
                        }
                    }
                }
                else
                {
                    // A refused root listing, for example 401 or 404, ends the pass without
                    // touching any folder.
                    this.AggiungiEvento(GardeLin.Properties.Resources.msg_connessione, GardeLin.Properties.Resources.msg_errore, GardeLin.Properties.Resources.WDS_msg02 + copz.g_server + " Err: " + response.StatusCode.ToString());
                    return;
                }

            }
            if (copz.t_files.Rows.Count > copz.MAXFILES && copz.g_freeversion == true && warning_files == false)
            {
                this.AggiungiEvento(GardeLin.Properties.Resources.msg_sincronizza, GardeLin.Properties.Resources.msg_avviso, GardeLin.Properties.Resources.WDS_msg03);
                warning_files = true;
            }
            // Cleared at the start of each pass; Sincronizza runs its download comparison only
            // while it is false.
            copz.g_aggloc = false;
            for (int i = 0; i < copz.t_cartelle.Rows.Count; i++)
            {
                // A deleted row stays in the table until the changes are accepted, and reading its
                // fields throws, so it is passed over.
                if (copz.t_cartelle.Rows[i].RowState == DataRowState.Deleted)
                    continue;
                // AKC_PAUSA is compared as lower-case text, so a folder runs only when its cell
                // prints as "False" or "false". An empty or null cell counts as paused.
                if (copz.t_cartelle.Rows[i]["AKC_PAUSA"].ToString().ToLower() == "false")
                {
                    try
                    {
                        // An empty AKC_TIPOSYNC means both directions, and solodownload forces
                        // "D". For example, "UD" with solodownload true runs only the download
                        // block and builds no watcher.
                        string ts = copz.t_cartelle.Rows[i]["AKC_TIPOSYNC"].ToString();
                        if (ts == "")
                            ts = "UD";
                        if (solodownload)
                            ts = "D";

                        // g_pref is cleared so that Sincronizza sets it from the first listing of
                        // this folder row's root.
                        copz.g_pref = "";
                        g_folder_primario = copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString();
                        copz.g_lastdir = g_folder_primario;

                        // A status of 1 is left alone. Any other value becomes 2 while the folder
                        // runs, and 0 once both directions finish without an exception.
                        if (copz.g_stato != 1)
                            copz.g_stato = 2;
                        if (ts == "UD" || ts == "U")
                        {
                            DateTime dt = System.DateTime.Now;
                            // Each direction is a separate Sincronizza walk of the tree: "U" here
                            // and "D" below. A walk over ten minutes is logged with rounded
                            // minutes, so 12.6 minutes shows as 13.
                            Sincronizza(System.Convert.ToInt32(copz.t_cartelle.Rows[i]["AK_ID"]), "U",
                                copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString(), copz.t_cartelle.Rows[i]["AKC_CCLOUD"].ToString());
                            TimeSpan ts1 = DateTime.Now - dt;
                            if (ts1.TotalMinutes > 10)
                            {
                                AggiungiEvento("SINCRONIZZA", "Controllo e sincronizzazione upload effettuato in " + Math.Round(ts1.TotalMinutes, 0).ToString() + " min.", copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString());
                            }
                        }
                        if (ts == "UD" || ts == "D")
                        {
                            if (solodownload == false)
                            {
                                // The watcher is built for the local folder and the server URL
                                // with the shared client, and is given copz and the folder id.
                                // This class keeps no reference to it.
                                var watcher = new CControllaCartella(copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString(),
                                copz.g_server + copz.t_cartelle.Rows[i]["AKC_CCLOUD"].ToString(), client);
                                watcher.wds = null;
                                watcher.copz= copz;
                                watcher.idcart = Convert.ToInt32(copz.t_cartelle.Rows[i]["AK_ID"]);
                            }

                            DateTime dt = System.DateTime.Now;
                            Sincronizza(System.Convert.ToInt32(copz.t_cartelle.Rows[i]["AK_ID"]), "D",
                                copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString(), copz.t_cartelle.Rows[i]["AKC_CCLOUD"].ToString());
                            TimeSpan ts1 = DateTime.Now - dt;
                            if (ts1.TotalMinutes > 10)
                            {
                                AggiungiEvento("SINCRONIZZA", "Controllo e sincronizzazione download effettuato in " + Math.Round(ts1.TotalMinutes, 0).ToString() + " min.", copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString());
                            }
                        }
                        // SetIcon2 gets state 1 for the folder once both directions are done.
                        copz.SetIcon2(copz.t_cartelle.Rows[i]["AKC_CLOC"].ToString(), 1);
                        if (copz.g_stato != 1)
                            copz.g_stato = 0;

                    }
                    catch (Exception ex)
                    {
                        // A failure in one folder skips to the next, and g_stato then keeps the 2
                        // set above.
                        continue;
                    }

                }
            }            
        }

        /// <summary>
        /// Adds a row to copz.t_log with the current time, the three texts and "N" in both
        /// visibility columns, then calls copz.ScriviLog. Types other than "SINCRONIZZA" also go to
        /// copz.WriteLog at level 0 as "tipo - descrizione - errore".
        /// </summary>
        public void AggiungiEvento(string tipo, string descrizione, string errore)
        {
            if(tipo != "SINCRONIZZA")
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
            g_id++;
            copz.t_log.Rows.Add(dr);
            copz.ScriviLog();
        }
        private void ImpostaLastModified(string nf)
        {
            System.Net.HttpWebRequest request;
            System.Net.HttpWebResponse response;
            request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(nf);
            response = (System.Net.HttpWebResponse)request.GetResponse();
            request.Date = DateTime.Now.AddYears(-1);
            response = (System.Net.HttpWebResponse)request.GetResponse();
        }

        /// <summary>
        /// Detects a rename of a sub-folder of a synced root. The folder's desktop.ini holds, under
        /// "InfoTip=", the path the folder had. If that path differs from locdir, the folder was
        /// renamed. Example: root C:\Sync, InfoTip C:\Sync\Old, locdir C:\Sync\New, cloud "/docs"
        /// gives l1 "Old", newname "New", and a server move from "/docs/Old" to "/docs/New". A
        /// server move that throws still returns true, as the records are renamed by then. Any other
        /// exception, including a missing desktop.ini or a path shorter than the root, makes this
        /// return false.
        /// </summary>
        bool CheckRename(string locdir, string remdir, int idcart)
        {
            //rename della cartella
            string fn1 = locdir + "\\desktop.ini";
            try
            {
                // Splitting on '\n' and '\r' separately leaves empty entries between CR and LF.
                // None of them starts with "InfoTip=", so they are passed over.
                string[] lines = System.IO.File.ReadAllText(fn1).Split(new[] { '\n', '\r' });
                string l0 = "";
                for (int ik = 0; ik < lines.Length; ik++)
                {
                    if (lines[ik].StartsWith("InfoTip="))
                    {
                        // Substring(8) drops the eight characters of "InfoTip=". With no such
                        // line, l0 stays empty and differs from locdir, so the Substring calls
                        // below throw and the method returns false after the log line.
                        l0 = lines[ik].Substring(8);
                        break;
                    }
                }
                // Equal paths mean the folder still has the name it was marked with, and nothing
                // is done.
                if (l0 != locdir)
                {
                    copz.WriteLog(0, "CheckRename", "Cartella " + l0 + " rinominata in " + locdir);
                    int ii = copz.LeggiRigaCartella(idcart);
                    string cartelof = copz.t_cartelle.Rows[ii]["AKC_CLOC"].ToString();
                    string cartelow = copz.t_cartelle.Rows[ii]["AKC_CCLOUD"].ToString();
                    // A cloud root of "/" becomes empty, so the server paths below don't start
                    // with "//".
                    if (cartelow == "/")
                        cartelow = "";
                    // Both names are cut after the root and its separator, so nested folders keep
                    // their sub-path: root C:\Sync and l0 C:\Sync\A\Old give "A\Old".
                    string l1 = l0.Substring(cartelof.Length + 1);//sposto la cartella vecchia
                    string newname = locdir.Substring(cartelof.Length + 1);
                    // The stored records move from the old relative name to the new one before the
                    // server is asked. The '\' separators become '/' only afterwards, for the
                    // server paths.
                    copz.AggiornaFilesDopoRinomina(idcart, l1, newname);
                    l1 = l1.Replace("\\", "/");
                    newname = newname.Replace("\\", "/");
                    string l2;
                    string l3;
                    if (cartelow != "")
                    {
                        l2 = cartelow + "/" + l1;
                        l3 = cartelow + "/" + newname;
                    }
                    else
                    {
                        l2 = l1;
                        l3 = newname;
                    }
                    WebDavResponse webrisp = null;
                    try
                    {
                        // The paths are given without the copz.g_server prefix used by
                        // Trasferimento.
                        webrisp = client.Move(l2, l3).Result;
                    }
                    catch(Exception ex)
                    {
                        copz.WriteLog(1, "CheckRename", "Errore in rename: " + l2+" -> "+l3);
                        // The records already carry the new name, so the rename counts as found;
                        // desktop.ini keeps the old path, and the next pass finds it again.
                        return true;
                    }
                    // The event carries the move's status code; a refused move still counts as a
                    // rename found.
                    this.AggiungiEvento("RENDIR", "Rinominata cartella: [" + l2 + " > " + l3 + "]", webrisp.StatusCode.ToString());
                    //elimino le cartelle della vecchia path
                    if (System.IO.Directory.Exists(l0))
                        System.IO.Directory.Delete(l0);
                    // desktop.ini is removed under the renamed folder, so its stale InfoTip can't
                    // report the rename again, before SetIcon2 marks the folder anew.
                    string[] di1 = System.IO.Directory.GetDirectories(locdir);
                    for (int i = 0; i < di1.Length; i++)
                    {
                        EliminaDesktopIni(di1[i]);
                    }
                    EliminaDesktopIni(locdir);
                    copz.SetIcon2(locdir, 1);
                    return true;
                }
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Removes desktop.ini from locdir and every folder below it, recursing into each
        /// sub-folder. The attributes are reset to Normal first, as File.Delete throws on a
        /// read-only file. A folder that can't be listed throws to the caller.
        /// </summary>
        public void EliminaDesktopIni(string locdir)
        {
            string fn1 = locdir + "\\desktop.ini";
            if (System.IO.File.Exists(fn1))
            {
                System.IO.File.SetAttributes(fn1, FileAttributes.Normal);
                System.IO.File.Delete(fn1);
            }
            string[] di1 = System.IO.Directory.GetDirectories(locdir);
            for (int i = 0; i < di1.Length; i++)
            {
                EliminaDesktopIni(di1[i]);
            }
        }

        /// <summary>
        /// Compares one local folder with one server folder, queues the differences in copz.t_trasf
        /// and recurses into sub-folders. dir "U" runs the upload checks, "D" the download checks
        /// and "UD" both. locdir is a full local path, and remdir a server path appended to
        /// copz.g_server. A set copz.g_reset stops it at entry, and Trasferimento(locdir) runs the
        /// queued work between the two parts.
        /// </summary>
        void Sincronizza(int id_cart, string dir, string locdir, string remdir)
        {
            if (copz.g_reset == true)
                return;

            // The listing's first resource with a URI is the folder itself and supplies the prefix
            // pref; the others are its children.
            var response = client.Propfind(copz.g_server + remdir).Result;
            // 401 ends the call with an access event and nothing queued.
            if (response.StatusCode == 401)
            {
                this.AggiungiEvento("Access", GardeLin.Properties.Resources.WDS_msg04, "");
                return;
            }
            if (response.IsSuccessful == false)
            {
                // The server has no such folder. It is left alone if the local folder is under 15
                // seconds old or CheckRename finds a rename. Otherwise its record decides. A new
                // record means the folder is new locally and queues a server MKCOL with code 1. An
                // older record means it was removed on the server, so it is marked deleted and
                // queued for local recycling with code 2.
                if (response.StatusCode == 404)    //la risorsa remota non è stata trovata
                {
                    DirectoryInfo landdir = null;
                    try
                    {
                        landdir = new DirectoryInfo(locdir);
                    }
                    catch (Exception ex)
                    {
                        this.AggiungiEvento("A", "Error accessing folder: " + locdir, ex.Message);
                        return;
                    }
                    TimeSpan t2 = System.DateTime.Now - landdir.CreationTime;
                    if (t2.TotalSeconds < 15)
                        return;
                    if (!CheckRename(locdir, remdir, id_cart))
                    {
                        DataRow r01 = copz.AggiungiFile(id_cart, "L", "D", locdir, landdir.LastWriteTime, 0);
                        if (r01 != null)
                        {
                            if (r01.RowState == DataRowState.Added)
                            {
                                copz.WriteTrasf(id_cart, "uCENN001", locdir, remdir, "DataRowFile added: la cartella non esiste su WD nè su DB. La aggiungo a WD");
                                copz.AggiungiTrasferimento(id_cart, "U", "C", locdir, 1);
                            }
                            else
                            {
                                r01["AKF_ELIMINATO"] = "S";
                                copz.WriteTrasf(id_cart, "uCEEN002", locdir, remdir, "DataRowFile modified: la cartella è stata cancellata da WD");
                                copz.AggiungiTrasferimento(id_cart, "R", "C", locdir, 2);
                            }
                        }
                    }
                }
                else
                {
                    // Any other refused status ends the call with an event naming remdir.
                    this.AggiungiEvento("A", "Error accessing webdav: " + remdir, "Status Code: " + response.StatusCode.ToString());
                    return;
                }
            }
            FileInfo di;
            // After a 404 the response is still unsuccessful. This call then ends, and the work
            // queued above stays in copz.t_trasf.
            if (response.IsSuccessful)
            {
                string[] localdirs;
                try
                {
                    // A local folder that can't be listed ends the call before anything is queued
                    // for it.
                    localdirs = System.IO.Directory.GetDirectories(locdir);
                }
                catch (Exception ex)
                {
                    this.AggiungiEvento("A", "Error accessing folder: " + locdir, ex.Message);
                    return;
                }
                ImpostaIconaSinc(locdir, 1);
                if (dir == "U" || dir == "UD")
                {
                    // In upload mode each local sub-folder is recorded and synced before this
                    // folder's files, with its name appended to both paths. In download mode the
                    // recursion follows the server's collections further below instead.
                    for (int iw = 0; iw < localdirs.Length; iw++)
                    {
                        di = new FileInfo(localdirs[iw]);
                        string nomecart = di.Name;
                        DirectoryInfo di2 = new DirectoryInfo(localdirs[iw]);
                        DataRow r01 = copz.AggiungiFile(id_cart, "L", "D", localdirs[iw], di2.LastWriteTime, 0);
                        Sincronizza(id_cart, dir, locdir + "\\" + nomecart, remdir + "/" + nomecart);
                    }
                }
                var localfiles = System.IO.Directory.GetFiles(locdir);

                // This pref hides the field of the same name and starts empty on each call. The
                // first listed resource sets it, and each child's unescaped URI is then matched as
                // pref plus the local name.
                string pref = "";               
                bool notexist = true;
                string buff;
                if (dir == "U" || dir == "UD")
                {
                    for (int i = 0; i < localfiles.Length; i++)
                    {
                        di = new FileInfo(localfiles[i]);
                        // Hidden files are not synced.
                        if (di.Attributes.HasFlag(FileAttributes.Hidden))
                            continue;
                        // A file created under 15 seconds ago is only logged with uFENN000 and
                        // left for a later pass.
                        TimeSpan t2 = System.DateTime.Now - di.CreationTime;
                        if (t2.TotalSeconds < 15)
                        {
                            copz.WriteTrasf(id_cart, "uFENN000", locdir, remdir, "Nuovo file: " + t2.TotalSeconds.ToString());
                            continue;
                        }
                        // The code below reads a RowState of Added on the returned record as a
                        // file without an earlier record.
                        DataRow r01 = copz.AggiungiFile(id_cart, "L", "F", localfiles[i], di.LastWriteTime, di.Length);
                        buff = di.Name;
                        notexist = true;
                        bool remotefound = false;
                        foreach (var res in response.Resources)
                        {
                            if (res.Uri != null)
                            {
                                if (pref == "")
                                {
                                    pref = System.Uri.UnescapeDataString(res.Uri.ToString());
                                }
                                else
                                {
                                    string buffrem = Uri.UnescapeDataString(res.Uri.ToString());
                                    // A server entry named pref plus the file name counts as in
                                    // step when its date is at most one second older than the
                                    // local write time (t1 > -1 s). Server 10:00:00 against local
                                    // 10:00:00.5 gives -0.5 s, in step. Against local 10:00:02 it
                                    // gives -2 s, so the file goes to upload. Convert.ToDateTime
                                    // turns a null date into DateTime.MinValue, which never counts
                                    // as in step.
                                    if (buffrem == pref + buff)
                                    {
                                        remotefound = true;
                                        TimeSpan t1 = System.Convert.ToDateTime(res.LastModifiedDate) - di.LastWriteTime;
                                        if (t1.TotalSeconds > -1)
                                        {
                                            notexist = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // With no server entry and an existing record, the record decides. A
                        // record marked deleted whose AKF_DATAUM is not before the local write
                        // time queues "r" with code 3. An unmarked record whose date equals the
                        // local write time exactly queues "R" with code 4.
                        if (remotefound == false && r01 != null
                            && r01.RowState != DataRowState.Added)
                        {
                            TimeSpan t1 = System.Convert.ToDateTime(r01["AKF_DATAUM"]) - di.LastWriteTime;
                            if (r01["AKF_ELIMINATO"].ToString() == "S")
                            {
                                if (t1.TotalSeconds >= 0)
                                {
                                    copz.WriteTrasf(id_cart, "uFEExN003", localfiles[i], "", "DataRowFile modified: file cancellato su PC?");
                                    copz.AggiungiTrasferimento(id_cart, "r", "F", localfiles[i], 3);
                                    notexist = false;
                                    // Here and in the branch below, break leaves the loop over
                                    // local files, not just the server scan. The files after it in
                                    // this folder are checked on a later pass.
                                    break;
                                }
                            }
                            else
                            {
                                if (t1.TotalSeconds == 0)
                                {
                                    copz.WriteTrasf(id_cart, "uFEEN004", localfiles[i], "", "DataRowFile modified: file cancellato su WD");
                                    copz.AggiungiTrasferimento(id_cart, "R", "F", localfiles[i], 4);
                                    notexist = false;
                                    break;
                                }
                            }
                        }
                        // Whatever is not settled above is queued for upload with code 5. The log
                        // code only tells a new file, with no server entry, from a changed one.
                        if (notexist)
                        {
                            if (remotefound == false)
                                copz.WriteTrasf(id_cart, "uFENN005", localfiles[i], "", "File nuovo su PC - da copiare su WD");
                            else
                                copz.WriteTrasf(id_cart, "uFEXE005B", localfiles[i], "", "File modificato su PC - da copiare su WD");
                            copz.AggiungiTrasferimento(id_cart, "U", "F", localfiles[i], 5);
                        }
                    }
                    // Every record of this folder id is then checked against the disk, on each
                    // recursive call. A path under AKC_CLOC that is neither a folder nor a file
                    // was removed locally. While copz.g_watcher is 0, such a record is marked
                    // deleted and queued "r" with code 6, as type "F" even for a folder.
                    int ii = copz.LeggiRigaCartella(id_cart);
                    string cartelow = copz.t_cartelle.Rows[ii]["AKC_CCLOUD"].ToString();
                    string cartelof = copz.t_cartelle.Rows[ii]["AKC_CLOC"].ToString();
                    for (int i1 = 0; i1 < copz.t_files.Rows.Count; i1++)
                    {
                        if (Convert.ToInt32(copz.t_files.Rows[i1]["AKF_C_ID"]) == id_cart)
                        {
                            string buff1 = copz.t_files.Rows[i1]["AKF_FILE"].ToString();
                            if (!Directory.Exists(cartelof + "/" + buff1) && !File.Exists(cartelof + "/" + buff1))
                            {
                                if (copz.t_files.Rows[i1]["AKF_TIPO"].ToString() == "D")
                                {
                                    // For a folder record, AggiungiFile is called to read
                                    // AKF_ESCLUSO from the returned row. An absent row counts as
                                    // not excluded, and an excluded folder is left alone.
                                    DataRow r00 = copz.AggiungiFile(id_cart, "L", "D", cartelof + "\\" + buff1, DateTime.MinValue, 0);
                                    if (r00 == null || r00["AKF_ESCLUSO"].ToString() != "S")
                                    {
                                        if (copz.g_watcher == 0)
                                        {
                                            copz.t_files.Rows[i1]["AKF_ELIMINATO"] = "S";
                                            copz.WriteTrasf(id_cart, "uCNEx006A", cartelof + "/" + buff1, "", "Cartella in db che non esiste su PC - elimino su WD");
                                            copz.AggiungiTrasferimento(id_cart, "r", "F", cartelof + "/" + buff1, 6);
                                        }
                                    }
                                }
                                else
                                    if (copz.g_watcher == 0)
                                {
                                    copz.t_files.Rows[i1]["AKF_ELIMINATO"] = "S";
                                    copz.WriteTrasf(id_cart, "uFNEx006B", cartelof + "/" + buff1, "", "File in db che non esiste su PC - Elimino su WD");
                                    copz.AggiungiTrasferimento(id_cart, "r", "F", cartelof + "/" + buff1, 6);
                                }
                            }
                        }
                    }
                }

                // The queue runs now, before the download checks, so these see this folder's
                // uploads and deletions done. A failed run ends this call and skips them.
                if (Trasferimento(locdir) == false)
                {
                    return;
                }
                if (dir == "D" || dir == "UD")
                {

                    // While copz.g_aggloc is true, the download side of this call does nothing.
                    if (copz.g_aggloc == false)
                    {
                        string remotelist = "";
                        foreach (var res in response.Resources)
                        {
                            if (res.Uri != null)
                            {
                                // In a "D" call pref is still empty here, so the folder's own URI
                                // sets it. In the first call for a folder row it also sets
                                // copz.g_pref, which the record check below relies on.
                                if (pref == "")
                                {
                                    pref = System.Uri.UnescapeDataString(res.Uri.ToString());
                                    if (copz.g_pref == "")
                                        copz.g_pref = pref;
                                }
                                else
                                {

                                    buff = Uri.UnescapeDataString(res.Uri.ToString());
                                    if (res.IsCollection == true)
                                    {
                                        // bb is the child's name relative to this folder, with any
                                        // trailing '/' cut: pref "/dav/docs/" and child
                                        // "/dav/docs/a/" give "a". "Media manager" is skipped, and
                                        // DentroCartella rejects names that resolve outside
                                        // locdir.
                                        string bb = buff.Substring(pref.Length);
                                        if (bb != "")
                                        {
                                            if (bb.EndsWith("/"))
                                            {
                                                bb = bb.Substring(0, bb.Length - 1);
                                            }
                                            if (bb != "Media manager" && DentroCartella(locdir, locdir + "\\" + bb))
                                            {
                                                // A server folder missing locally is queued for
                                                // local creation with code 7 when its record is new.
                                                // With dir "D" it is also queued when a record
                                                // exists, while with "UD" an existing record leaves
                                                // it alone. An excluded or absent record creates
                                                // nothing.
                                                if (!System.IO.Directory.Exists(locdir + "\\" + bb))
                                                {
                                                    DirectoryInfo landdir = new DirectoryInfo(locdir + bb);
                                                    DataRow r01 = copz.AggiungiFile(id_cart, "L", "D", locdir + "\\" + bb, landdir.LastWriteTime, 0);


                                                    if (r01 != null && r01["AKF_ESCLUSO"].ToString() != "S")
                                                    {
                                                        if (r01.RowState == DataRowState.Added)
                                                        {
                                                            copz.WriteTrasf(id_cart, "dCNNE007", locdir + "/" + bb, "", "Nuova cartella su WD: la creo su PC");
                                                            copz.AggiungiTrasferimento(id_cart, "D", "C", locdir + "\\" + bb, 7);
                                                        }
                                                        else
                                                        {
                                                            if (dir == "D")
                                                            {
                                                                copz.WriteTrasf(id_cart, "dCNEE007b", locdir + "/" + bb, "", "Nuova cartella su WD: esiste nel db. la creo su PC");
                                                                copz.AggiungiTrasferimento(id_cart, "D", "C", locdir + "\\" + bb, 7);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    ImpostaIconaSinc(locdir, 1);
                                                    // A folder present on both sides is synced
                                                    // recursively, with the child's URI minus g_root
                                                    // passed as its remdir.
                                                    Sincronizza(id_cart, dir, locdir + "\\" + bb, buff.Substring(g_root.Length));
                                                    ImpostaIconaSinc(locdir, 0);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Each server file is recorded as a cloud entry with its
                                        // date and size, then matched with the local files by full
                                        // unescaped path. The local copy counts as current when
                                        // the server date is not later than its write time (t1 <=
                                        // 0). Server 10:00:05 against local 10:00:00 gives 5 s and
                                        // a download.
                                        DataRow r01 = copz.AggiungiFile(id_cart, "C", "F", buff, System.Convert.ToDateTime(res.LastModifiedDate), (long)res.ContentLength);
                                        bool localfound = false;
                                        for (int i = 0; i < localfiles.Length; i++)
                                        {
                                            di = new FileInfo(localfiles[i]);
                                            string buff1 = di.Name;
                                            notexist = true;

                                            if (buff == pref + buff1)
                                            {
                                                localfound = true;
                                                TimeSpan t1 = System.Convert.ToDateTime(res.LastModifiedDate) - di.LastWriteTime;
                                                if (t1.TotalSeconds <= 0)
                                                {
                                                    notexist = false;
                                                    break;
                                                }
                                            }
                                        }
                                        // Some server files have no local copy but a record that
                                        // was not added or changed in this pass. If that record is
                                        // marked deleted and its AKF_DATAUM is not before the
                                        // server date, the file is queued with "R" and code 8.
                                        if (localfound == false && r01 != null)
                                        {
                                            if (r01.RowState != DataRowState.Added && r01.RowState != DataRowState.Modified)
                                            {
                                                if (r01["AKF_ELIMINATO"].ToString() == "S")
                                                {
                                                    TimeSpan t2 = Convert.ToDateTime(r01["AKF_DATAUM"]) - Convert.ToDateTime(res.LastModifiedDate);
                                                    if (t2.TotalSeconds >= 0)
                                                    {
                                                        copz.WriteTrasf(id_cart, "dFNExE008", buff, "Su wd esiste, su db anche, ma AKF_ELIMINATO=S e data su DB> data su WD", "Elimina su WD");
                                                        copz.AggiungiTrasferimento(id_cart, "R", "F", buff, 8);
                                                        notexist = false;
                                                        // This break ends the walk over the whole listing,
                                                        // so the remaining server entries of this folder
                                                        // wait for a later pass.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        // Any other server file without a current local copy is
                                        // queued for download with code 9.
                                        if (notexist)
                                        {
                                            copz.WriteTrasf(id_cart, "dFNxE009", buff, "Su wd esiste, su pc no watcher=" + copz.g_last_deleted_file, "Download");
                                            copz.AggiungiTrasferimento(id_cart, "D", "F", buff, 9);
                                        }
                                    }
                                }
                            }
                        }
                        // Some records of this folder id have a parent path equal to this folder's
                        // path but no longer appear on the server. They are marked deleted and
                        // queued for local recycling. A record becomes a folder with code 10 when
                        // a local folder of that name exists, otherwise a file with code 11.
                        string buff2 = "";
                        int ii = copz.LeggiRigaCartella(id_cart);
                        string cartelow = copz.t_cartelle.Rows[ii]["AKC_CCLOUD"].ToString();
                        // cartelow gets '\' separators but is used only for its length when remdir
                        // is cut below.
                        cartelow = cartelow.Replace("/", "\\");
                        string cartelof = copz.t_cartelle.Rows[ii]["AKC_CLOC"].ToString();

                        for (int i1 = 0; i1 < copz.t_files.Rows.Count; i1++)
                        {
                            if (Convert.ToInt32(copz.t_files.Rows[i1]["AKF_C_ID"]) == id_cart)
                            {
                                // buff1 is remdir relative to the cloud root, without leading or
                                // trailing '/', with '\' between folders as in the records. The
                                // root itself becomes "/". Example: AKC_CCLOUD "/docs" and remdir
                                // "/docs/a/b/" give "a\b", and the record "a\b\x.txt" then has
                                // parent "a\b" and is checked.
                                string buff1 = remdir.Substring(cartelow.Length);
                                if (buff1.EndsWith("/"))
                                {
                                    buff1 = buff1.Substring(0, buff1.Length - 1);
                                }
                                if (buff1.StartsWith("/"))
                                {
                                    buff1 = buff1.Substring(1);
                                }
                                buff1 = buff1.Replace("/", "\\");
                                if (buff1 == "")
                                    buff1 = "/";
                                buff2 = copz.t_files.Rows[i1]["AKF_FILE"].ToString();
                                int ipos = buff2.LastIndexOf('\\');
                                string buff3 = buff2;
                                if (ipos > 0)
                                    buff3 = buff2.Substring(0, ipos);
                                // Only records directly inside this folder go on; deeper ones are
                                // handled by the recursive call for their own folder.
                                if (buff1 != buff3)
                                    continue;
                                if (buff2 != buff1)
                                {
                                    if (buff1 == "" && buff2.IndexOf("/") > 0)
                                        continue;
                                    if (buff2.StartsWith(buff1) == false)
                                        continue;
                                    {
                                        buff2 = buff2.Replace("\\", "/");
                                        notexist = true;
                                        // The record path, now with '/', is compared with each
                                        // child's URI minus copz.g_pref and any trailing '/'. Both
                                        // sides are then relative to the folder row's root: g_pref
                                        // "/dav/docs/" and child "/dav/docs/a/x.txt" give
                                        // "a/x.txt".
                                        foreach (var res in response.Resources)
                                        {
                                            if (res.Uri != null)
                                            {
                                                if (pref == "")
                                                {
                                                    pref = System.Uri.UnescapeDataString(res.Uri.ToString());
                                                    if (copz.g_pref == "")
                                                        copz.g_pref = pref;
                                                }
                                                else
                                                {
                                                    buff = Uri.UnescapeDataString(res.Uri.ToString());
                                                    remotelist = buff.Substring(copz.g_pref.Length);
                                                    if (remotelist.EndsWith("/"))
                                                    {
                                                        remotelist = remotelist.Substring(0, remotelist.Length - 1);
                                                    }
                                                    if (remotelist == buff2)
                                                    {
                                                        notexist = false;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (notexist)
                                        {
                                            copz.t_files.Rows[i1]["AKF_ELIMINATO"] = "S";
                                            if (System.IO.Directory.Exists(cartelof + "\\" + buff2))
                                            {
                                                copz.WriteTrasf(id_cart, "dCEEN010", cartelof + "\\" + buff2, "Esiste su pc e nel db, ma non su WD", "Elimina da PC");
                                                copz.AggiungiTrasferimento(id_cart, "R", "C", cartelof + "\\" + buff2, 10);
                                            }
                                            else
                                            {
                                                copz.WriteTrasf(id_cart, "dFEEN010", cartelof + "\\" + buff2, "Esiste su pc e nel db, ma non su WD", "Elimina da PC");
                                                copz.AggiungiTrasferimento(id_cart, "R", "F", cartelof + "\\" + buff2, 11);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the folder and state to copz.SetIcon2 and drops any exception, so an icon error
        /// does not stop the sync. A null path does nothing.
        /// </summary>
        private void ImpostaIconaSinc(string locdir, int tipo)
        {
            try
            {
                if (locdir == null)
                    return;
                copz.SetIcon2(locdir, tipo);
            }
            catch { }
        }

        /// <summary>
        /// Runs the queue only when copz.t_trasf has rows, passing state 0 to ImpostaIconaSinc
        /// during the run and 1 after, and returns the run's result. With an empty queue it returns
        /// true, and it sets state 1 unless a file named ".desktop.ini" is present.
        /// </summary>
        private bool Trasferimento(string locdir)
        {
            if (copz.t_trasf.Rows.Count > 0)
            {
                ImpostaIconaSinc(locdir, 0);
                bool ris = Trasferimento();
                ImpostaIconaSinc(locdir, 1);
                return ris;
            }
            else
            {
                if (System.IO.File.Exists(locdir + "\\.desktop.ini") == false)
                    copz.SetIcon2(locdir, 1);
            }
            return true;
        }
        /// <summary>
        /// Works through the rows of copz.t_trasf in order. AKT_TIPO "C" is a folder and any other
        /// value a file. AKT_UD picks the action: "U" creates or uploads on the server, "D" creates
        /// or downloads locally, "R" recycles locally, "r" deletes a file on the server, and "M"
        /// renames it there. After a full run copz.AggiornaTrasf is called and true returned.
        /// </summary>
        private bool Trasferimento()
        {
            //eseguo le aggiunte e le eliminazioni dei file e cartelle, quindi aggiorno il database
            DataRow dr = null;
            string onlyfil = "";
            for (int i = 0; i < copz.t_trasf.Rows.Count; i++)
            {
                try
                {
                    dr = copz.t_trasf.Rows[i];
                    // Each row is marked "E" before any work. The file actions set "S", the folder
                    // actions leave "E", and a row whose action throws keeps "E".
                    dr["AKT_FATTO"] = "E";
                    int rr1 = copz.LeggiRigaCartella(Convert.ToInt32(dr["AKT_C_ID"]));
                    onlyfil = dr["AKT_FILE"].ToString();
                    // A row with an empty name has nothing to act on and is marked done.
                    if (onlyfil.Length == 0)
                    {
                        dr["AKT_FATTO"] = "S";
                        continue;
                    }

                    // AKT_FILE is relative to the folder row: it is joined to AKC_CCLOUD with '/'
                    // for the server and to AKC_CLOC with '\' locally.
                    string rmdir = copz.t_cartelle.Rows[rr1]["AKC_CCLOUD"].ToString();
                    string locdir = copz.t_cartelle.Rows[rr1]["AKC_CLOC"].ToString();
                    if (dr["AKT_TIPO"].ToString() == "C")//cartella
                    {

                        if (dr["AKT_UD"].ToString() == "U")
                        {
                            // MKCOL's status is only logged, so a refused creation does not end
                            // the run.
                            var response = client.Mkcol(copz.g_server + rmdir + "/" + onlyfil).Result;
                            this.AggiungiEvento("MKDIR", "Folder created: [" + rmdir + "/" + onlyfil + "]", response.StatusCode.ToString());
                        }
                        if (dr["AKT_UD"].ToString() == "D")
                        {
                            // Each local path built from a row name goes through DentroCartella
                            // first. A name such as "..\x" that resolves outside locdir throws and
                            // ends the run as an error.
                            if (!DentroCartella(locdir, locdir + "\\" + onlyfil))
                                throw new UnauthorizedAccessException("Path outside folder: " + onlyfil);
                            System.IO.Directory.CreateDirectory(locdir + "\\" + onlyfil);
                            this.AggiungiEvento("MKDIR", "Folder created: [" + locdir + "/" + onlyfil + "]", "");
                        }
                        if (dr["AKT_UD"].ToString() == "R")
                        {
                            if (!DentroCartella(locdir, locdir + "\\" + onlyfil))
                                throw new UnauthorizedAccessException("Path outside folder: " + onlyfil);
                            // The folder goes to the recycle bin, and copz.EliminaFile then drops
                            // its record.
                            ExtensionDeleteToRecycleBin.DirectoryRecycle(locdir + "\\" + onlyfil);
                            copz.EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), locdir + "\\" + onlyfil);
                            this.AggiungiEvento("DELDIR", "Folder Deleted: [" + locdir + "/" + onlyfil + "]", "");
                        }

                    }
                    else//file                    
                    {
                        if (dr["AKT_UD"].ToString() == "U")//upload
                        {
                            FileInfo fileinfo = new FileInfo(locdir + "\\" + onlyfil);
                            // The local write time is sent as Unix seconds in the X-OC-MTime
                            // header of the PUT.
                            var unixDateTime = new DateTimeOffset(fileinfo.LastWriteTime);
                            var unixSeconds = unixDateTime.ToUnixTimeSeconds();
                            var parameters = new PutFileParameters
                            {
                                Headers = new List<KeyValuePair<string, string>>
                        {
                            new KeyValuePair<string, string>("X-OC-MTime", unixSeconds.ToString())
                        }
                            };
                            DateTime dt = DateTime.Now;
                            using (FileStream upstream = System.IO.File.OpenRead(locdir + "\\" + onlyfil))
                            {
                                var response = client.PutFile(copz.g_server + rmdir + "/" + onlyfil, upstream, parameters).Result;
                                // A refused upload goes to the error handling below, so the row is
                                // not marked done.
                                if (response.IsSuccessful == false)
                                    throw new Exception("Upload refused: " + response.StatusCode.ToString() + " " + response.Description);
                            }
                            TimeSpan ts = DateTime.Now - dt;
                            string sts = TempoTrasferimento(fileinfo.Length, ts);
                            this.AggiungiEvento("UPLOAD", "Upload File: [" + onlyfil + "]", sts);
                            dr["AKT_FATTO"] = "S";
                        }
                        if (dr["AKT_UD"].ToString() == "D")//download
                        {
                            if (!DentroCartella(locdir, locdir + "\\" + onlyfil))
                                throw new UnauthorizedAccessException("Path outside folder: " + onlyfil);
                            var res = client.GetRawFile(copz.g_server + rmdir + "/" + onlyfil).Result;
                            // A refused download goes to the error handling below, as a refused
                            // upload does, and its error body does not overwrite the local file.
                            if (res.IsSuccessful == false)
                            {
                                res.Dispose();
                                throw new Exception("Download refused: " + res.StatusCode.ToString() + " " + res.Description);
                            }
                            byte[] buffer = new byte[58192];
                            int read = 0;
                            // Both streams are closed even when the read fails, so the local file
                            // is not left locked.
                            using (res)
                            using (FileStream fs = new FileStream(locdir + "\\" + onlyfil, FileMode.Create))
                            {
                                // The body is copied in chunks of the buffer's size until Read
                                // returns 0, and FileMode.Create replaces an existing local file.
                                while ((read = res.Stream.Read(buffer, 0, buffer.Length)) > 0)
                                {
                                    fs.Write(buffer, 0, read);
                                }
                            }
                            this.AggiungiEvento("DOWNLOAD", "Download File: [" + onlyfil + "]", "Ok");
                            dr["AKT_FATTO"] = "S";
                            // The local write time is then set to the server's date, taken from
                            // the first resource of a PROPFIND of the file. The next pass's t1 <=
                            // 0 test then sees the copy as current. A failure to set it only adds
                            // a warning event.
                            var response = client.Propfind(copz.g_server + rmdir + "/" + onlyfil).Result;
                            foreach (var res1 in response.Resources)
                            {
                                try
                                {
                                    System.IO.File.SetLastWriteTime(locdir + "\\" + onlyfil,
                                    System.Convert.ToDateTime(res1.LastModifiedDate));
                                    break;
                                }
                                catch (Exception e0)
                                {
                                    this.AggiungiEvento("SETWRITETIME", "File.SetLastWriteTime File: [" + onlyfil + "] + res.LastModifiedDate=" + res1.LastModifiedDate.ToString(),
                                            GardeLin.Properties.Resources.msg_avviso);
                                    break;
                                }
                            }
                        }
                        if (dr["AKT_UD"].ToString() == "r")//elimina su nube
                        {
                            // The event reports "Ok" without reading Delete's status. The record
                            // is then dropped under the local form of the path, with '/' turned
                            // into '\'.
                            var response = client.Delete(copz.g_server + rmdir + "/" + onlyfil).Result;
                            this.AggiungiEvento("DELETE", "Delete [" + onlyfil + "] on WebDAV Server: ", "Ok");
                            dr["AKT_FATTO"] = "S";
                            onlyfil = onlyfil.Replace("/", "\\");
                            copz.EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), locdir + "\\" + onlyfil);
                        }
                        if (dr["AKT_UD"].ToString() == "R")//elimina file localmente e sposta nel cestino
                        {
                            if (!DentroCartella(locdir, locdir + "\\" + onlyfil))
                                throw new UnauthorizedAccessException("Path outside folder: " + onlyfil);
                            // FileRecycle sends the file to the recycle bin, and copz.EliminaFile
                            // then drops its record.
                            ExtensionDeleteToRecycleBin.FileRecycle(locdir + "\\" + onlyfil);
                            this.AggiungiEvento("DELETE", "Delete File Loc: [" + onlyfil + "]", "Ok");
                            dr["AKT_FATTO"] = "S";
                            copz.EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), locdir + "\\" + onlyfil);
                        }
                        if (dr["AKT_UD"].ToString() == "M")//rinomina file su nube
                        {
                            // Old and new names are joined by the 13-character marker "{[@SOLMEREN]}".
                            // An index of 0 (empty old name) or -1 leaves the row unprocessed.
                            int ipos = onlyfil.IndexOf("{[@SOLMEREN]}");
                            if (ipos > 0)
                            {
                                // Example: "a.txt{[@SOLMEREN]}b.txt" gives ipos 5, buff1 "a.txt"
                                // and buff2 "b.txt". The row is marked done before the move, whose
                                // status is not read. The old record is dropped, and one for the
                                // new name is added from the local file.
                                string buff1 = onlyfil.Substring(0, ipos);
                                string buff2 = onlyfil.Substring(ipos + 13);
                                dr["AKT_FATTO"] = "S";
                                var response = client.Move(copz.g_server + rmdir + "/" + buff1, copz.g_server + rmdir + "/" + buff2).Result;
                                copz.EliminaFile(Convert.ToInt32(dr["AKT_C_ID"]), locdir + "\\" + buff1);
                                FileInfo fileinfo = new FileInfo(locdir + "\\" + buff2);
                                copz.AggiungiFile(Convert.ToInt32(dr["AKT_C_ID"]), "L", "F", locdir + "\\" + buff2,
                                fileinfo.LastWriteTime, fileinfo.Length);
                                this.AggiungiEvento("RENAME", "Rename File: [" + onlyfil + "]", "Ok");
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // An exception with this HResult is passed over: the row keeps "E" and the
                    // loop goes on. Any other adds an ERRORE event and returns false, so
                    // copz.AggiornaTrasf is not called for this run.
                    if (ex.HResult != -2147024864)
                    {
                        this.AggiungiEvento("ERRORE", "Folder nr: " + dr["AKT_C_ID"]?.ToString() + " Type=" + dr["AKT_TIPO"] + " UD=" + dr["AKT_UD"] + " File: " + onlyfil + " HResult=" + ex.HResult, ex.Message);
                        return false;
                    }
                }
            }
            // copz.AggiornaTrasf receives the table once every row has been tried, and a status of
            // 1 is then brought back to 0.
            copz.AggiornaTrasf();
            if (copz.g_stato == 1)
            {
                copz.g_stato = 0;
            }
            return true;
        }
        /// <summary>
        /// True when percorso, made absolute, lies inside basedir. Path.GetFullPath resolves "."
        /// and ".." segments, and the root always ends in '\', so a sibling sharing the prefix
        /// doesn't match. With basedir C:\Sync, C:\Sync\..\Other\x becomes C:\Other\x, and
        /// C:\SyncOld\x fails the prefix C:\Sync\; both give false. Case is ignored.
        /// </summary>
        private static bool DentroCartella(string basedir, string percorso)
        {
            string root = Path.GetFullPath(basedir + "\\");
            if (!root.EndsWith("\\"))
                root += "\\";
            string full = Path.GetFullPath(percorso);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Sends every file in cart to the recycle bin and handles each sub-folder the same way. It
        /// then clears the folder's attributes and recycles the folder itself.
        /// </summary>
        private void EliminaCartella(string cart)
        {
            var files = Directory.GetFiles(cart);
            foreach (var fileName in files)
            {
                ExtensionDeleteToRecycleBin.FileRecycle(fileName);
            }
            var dirs = Directory.GetDirectories(cart);
            foreach (var dir in dirs)
            {
                EliminaCartella(dir);
            }
            File.SetAttributes(cart, FileAttributes.Normal);
            ExtensionDeleteToRecycleBin.DirectoryRecycle(cart);
        }

        /// <summary>
        /// Builds the "size - rate" text for the upload event. The size uses whole units by integer
        /// division with strict tests, so 1536 bytes show as "1 kb" and exactly 1024 bytes as "1024
        /// byte".
        /// </summary>
        private string TempoTrasferimento(long len, TimeSpan ts)
        {
            string tot = "";
            if (len > 1073741824)
            {
                tot = (len / 1073741824).ToString() + " gb";
            }
            else
                if (len > 1048576)
            {
                tot = (len / 1048576).ToString() + " mb";
            }
            else
                if (len > 1024)
            {
                tot = (len / 1024).ToString() + " kb";
            }
            else
            {
                tot = (len).ToString() + " byte";
            }
            // The rate is computed from whole kilobytes: 5 000 000 bytes in 2 s give 4882 / 2 =
            // 2441 kb/s. That is over 1030, so it is redone from whole megabytes as 4 / 2 = 2
            // mb/s. A zero duration gives an infinite rate, or NaN for files under 1 kb.
            double per = len / 1024 / ts.TotalSeconds;
            string tim = Math.Round(per, 2).ToString() + " kb/s ";
            if (per > 1030)
            {
                per = len / 1048576 / ts.TotalSeconds;
                tim = Math.Round(per, 2).ToString() + " mb/s ";
            }

            tot = tot + " - " + tim;
            return tot;
        }
        /// <summary>
        /// Copies each unpaused folder to the mapped disk. It maps copz.g_disk first, logging a
        /// failure as an event and going on. It then calls SincronizzaDisco with the row's
        /// TipoSinc, CartellaLocale and CartellaWebDav columns and drops per-folder errors. The
        /// start and end of the run are logged.
        /// </summary>
        void SyncDisk()
        {
            string server = copz.g_server;
            NetworkCredential credential = new NetworkCredential(copz.g_user, copz.g_psw);
            this.AggiungiEvento("SINCRONIZZA", "INIZIO sincronizzazione", "Disco " + copz.g_disk);
            try
            {
                ConnectToSharedFolder fs = new ConnectToSharedFolder(server, credential, copz.g_disk);
            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                string hresult = "0x" + ex.HResult.ToString();
                this.AggiungiEvento("SINCRONIZZA", "Map Network Drive " + copz.g_disk + ":", "Error: " + hresult + " - " + msg);
            }

            for (int i = 0; i < copz.t_cartelle.Rows.Count; i++)
            {
                if (copz.t_cartelle.Rows[i]["AKC_PAUSA"].ToString().ToLower() == "false")
                {
                    try
                    {
                        SincronizzaDisco(copz.t_cartelle.Rows[i]["TipoSinc"].ToString(), copz.t_cartelle.Rows[i]["CartellaLocale"].ToString(), copz.t_cartelle.Rows[i]["CartellaWebDav"].ToString());
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            this.AggiungiEvento("SINCRONIZZA", "FINE sincronizzazione", "");
        }

        /// <summary>
        /// Copies the files directly in locdir, not its sub-folders, to the folder remdir on the
        /// disk letter copz.g_disk, creating that folder first if needed. Disk "Z" and remdir
        /// "docs" give Z:\docs.
        /// </summary>
        void SincronizzaDisco(string dir, string locdir, string remdir)
        {
            var rdir = copz.g_disk + ":\\" + remdir;
            if (!System.IO.Directory.Exists(rdir))
            {
                System.IO.Directory.CreateDirectory(rdir);
            }
            var localfiles = System.IO.Directory.GetFiles(locdir);
            var localdir2 = System.IO.Directory.GetFiles(copz.g_disk + ":\\" + remdir);
            string pref = "";
            string buff = "";
            bool notexist = true;
            bool found = false;
            for (int i = 0; i < localfiles.Length; i++)
            {
                FileInfo direct = new FileInfo(localfiles[i]);
                pref = direct.Name;
                notexist = true;
                found = false;
                for (int i2 = 0; i2 < localdir2.Length; i2++)
                {
                    FileInfo direct2 = new FileInfo(localdir2[i2]);
                    buff = direct2.Name;
                    if (pref == buff)
                    {
                        found = true;
                        // A disk file of the same name counts as current only when its creation
                        // time equals the local write time and the lengths match; otherwise it is
                        // replaced.
                        if (direct2.CreationTime == direct.LastWriteTime && direct2.Length == direct.Length)
                        {
                            notexist = false;
                            break;
                        }
                    }
                }
                if (notexist)
                {
                    string newname = copz.g_disk + ":\\" + remdir + "\\" + pref;
                    // An existing copy is deleted before File.Copy, and the copy then gets the
                    // local file's access and write times. A failed copy is logged and the loop
                    // goes on.
                    if (found)
                        System.IO.File.Delete(newname);
                    try
                    {
                        System.IO.File.Copy(localfiles[i],
                        newname, true);
                        System.IO.File.SetLastAccessTime(newname, direct.LastAccessTime);
                        System.IO.File.SetLastWriteTime(newname, direct.LastWriteTime);

                        this.AggiungiEvento("UPLOAD", "Upload File: [" + newname + "]", "");
                    }
                    catch (Exception ex)
                    {
                        this.AggiungiEvento("UPLOAD", "Upload File: [" + newname + "]", "Errore: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the given server and credentials with a PROPFIND of the root and reports the
        /// result in a message box. The test builds a client of its own from them, and disposes
        /// it once answered; the instance's client is left as it is.
        /// </summary>
        public bool TestConnection(string server, string user, string psw)
        {
            // Not the instance's client, which may hold another server or other credentials.
            WebDavClient client;
            try
            {
                WebDavClientParams clientParams = new WebDavClientParams
                {
                    BaseAddress = new Uri(server),
                    Credentials = new NetworkCredential(user, psw)
                };

                client = new WebDavClient(clientParams);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error " + ex.Message);
                return false;
            }
            PropfindResponse response = null;
            try
            {
                response = client.Propfind(server + "/").Result;
            }
            catch (Exception ex)
            {
                // A server that can't be reached is a failed test too, not an unhandled error.
                System.Windows.Forms.MessageBox.Show("Error " + ex.GetBaseException().Message);
                return false;
            }
            finally
            {
                // The answer is read whole, so the test's client is no longer needed, whatever the result.
                client.Dispose();
            }
            // 401 is reported as wrong credentials before the general success test.
            if (response.StatusCode == 401)
            {
                System.Windows.Forms.MessageBox.Show("Not authorized! Wrong user or password");
                return false;
            }
            if (response.IsSuccessful == false)
            {
                System.Windows.Forms.MessageBox.Show("Generic error! Error " + response.StatusCode.ToString() + " " + response.Description);
                return false;
            }
            System.Windows.Forms.MessageBox.Show("Connected succesfully!");
            return true;
        }
        /// <summary>
        /// Lists the sub-folders of folder on the server and appends each as a child node of tln,
        /// building the shared client first if none exists. "Media manager" returns true without a
        /// listing. A failed listing shows a message box and returns false; 401 shows the access
        /// message, and other refusals are also written to copz.WriteLog.
        /// </summary>
        public bool LeggiCartelle(DevExpress.XtraTreeList.TreeList tl, TreeListNode tln, string folder)
        {
            //gestisco il caso che la cartella sia Media manager
            if (folder == "Media manager")
                return true;

            if (client == null)
            {
                try
                {
                    WebDavClientParams clientParams = new WebDavClientParams
                    {
                        BaseAddress = new Uri(copz.g_server),
                        Credentials = new NetworkCredential(copz.g_user, copz.g_psw)
                    };

                    client = new WebDavClient(clientParams);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                    return false;
                }
            }
            PropfindResponse response = null;
            try
            {
                response = client.Propfind(copz.g_server + folder).Result;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                return false;
            }
            if (response.StatusCode == 401)
            {
                System.Windows.Forms.MessageBox.Show(GardeLin.Properties.Resources.WDS_msg04);
                return false;
            }
            if (response.IsSuccessful == false)
            {
                copz.WriteLog(1, "LeggiCartelle", "Errore in accesso sottocartella: <" + copz.g_server + folder + "> : " + response.StatusCode.ToString() + " " + response.Description);
                System.Windows.Forms.MessageBox.Show("Impossibile accedere! Errore " + response.StatusCode.ToString() + " " + response.Description);
                return false;
            }
            // Only a listing of "/" clears pref. The root's prefix then carries over to later
            // sub-folder listings on this instance, and child paths stay relative to the root.
            if (folder == "/")
                pref = "";
            foreach (var res in response.Resources)
            {
                if (res.Uri != null)
                {
                    if (pref == "")
                    {
                        pref = System.Uri.UnescapeDataString(res.Uri.ToString());
                    }
                    else
                    {
                        string buff2 = System.Uri.UnescapeDataString(res.Uri.ToString());
                        if (res.IsCollection == true)
                        {
                            // Child paths are cut after pref and lose a trailing '/', and the
                            // listed folder itself equals folder and is skipped. For folder "docs"
                            // with pref "/dav/", the child "/dav/docs/b/" gives "docs/b". Cutting
                            // folder's length plus one for the '/' leaves the node text "b"; for
                            // "/" nothing is cut.
                            string buff = buff2.Substring(pref.Length);
                            if (buff.EndsWith("/"))
                            {
                                buff = buff.Substring(0, buff.Length - 1);
                            }
                            if (buff != folder)
                            {
                                int v1 = folder.Length;
                                if (v1 > 1)
                                {
                                    v1 += 1;
                                }
                                else
                                {
                                    v1 = 0;
                                }
                                string buff1 = buff.Substring(v1);
                                tl.AppendNode(new object[] { buff1 }, tln);
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Does what LeggiCartelle does, with the same node texts and messages, except for the
        /// unguarded listing below.
        /// </summary>
        public bool LeggiCartelle2(DevExpress.XtraTreeList.TreeList tl, TreeListNode tln, string folder)
        {
            //gestisco il caso che la cartella sia Media manager
            if (folder == "Media manager")
                return true;
            if (client == null)
            {
                try
                {
                    WebDavClientParams clientParams = new WebDavClientParams
                    {
                        BaseAddress = new Uri(copz.g_server),
                        Credentials = new NetworkCredential(copz.g_user, copz.g_psw)
                    };

                    client = new WebDavClient(clientParams);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show("Error: " + ex.Message);
                    return false;
                }
            }

            // Unlike in LeggiCartelle, the listing is not in a try, so a connection failure throws
            // to the caller as an AggregateException.
            var response = client.Propfind(copz.g_server + folder).Result;
            if (response.StatusCode == 401)
            {
                System.Windows.Forms.MessageBox.Show(GardeLin.Properties.Resources.WDS_msg04);
                return false;
            }
            if (response.IsSuccessful == false)
            {
                copz.WriteLog(1, "LeggiCartelle", "Errore in accesso sottocartella: <" + copz.g_server + folder + "> : " + response.StatusCode.ToString() + " " + response.Description);
                System.Windows.Forms.MessageBox.Show("Impossibile accedere! Errore " + response.StatusCode.ToString() + " " + response.Description);
                return false;
            }
            if (folder == "/")
                pref = "";
            foreach (var res in response.Resources)
            {
                if (res.Uri != null)
                {
                    if (pref == "")
                    {
                        pref = System.Uri.UnescapeDataString(res.Uri.ToString());
                    }
                    else
                    {
                        string buff2 = System.Uri.UnescapeDataString(res.Uri.ToString());
                        if (res.IsCollection == true)
                        {
                            string buff = buff2.Substring(pref.Length);
                            if (buff.EndsWith("/"))
                            {
                                buff = buff.Substring(0, buff.Length - 1);
                            }
                            if (buff != folder)
                            {
                                int v1 = folder.Length;
                                if (v1 > 1)
                                {
                                    v1 += 1;
                                }
                                else
                                {
                                    v1 = 0;
                                }
                                string buff1 = buff.Substring(v1);
                                tl.AppendNode(new object[] { buff1 }, tln);
                            }
                        }
                    }
                }
            }
            return true;
        }


    }
}
