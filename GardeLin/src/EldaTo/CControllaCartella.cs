/*
 * Watches a local folder tree and turns some of its file events into log lines, flags on the
 * shared copz object, and queued transfers. Handlers read the public fields copz, idcart and wds.
 * A deletion sets g_watcher to 0 and g_aggloc to true. A rename can queue a move transfer while
 * g_watcher is 0, and it then sets g_watcher to 1.
 */
using System;
using System.Security.Policy;
using System.IO;

namespace EldaTo
{
    using WebDav;
    using DevExpress.XtraTreeList;
    using static EldaTo.CWDSyncLib;

    public class CControllaCartella
    {
        private FileSystemWatcher watcher;
        private WebDavClient client;
        public CWDSyncLib wds; 
        public int idcart;
        public GardeLin.COpzioni copz;
        private string remdir = "";
        public CControllaCartella(string nomecart, string remdirx , WebDavClient xclient)
        {
            client=xclient;
            remdir = remdirx;
            watcher = new FileSystemWatcher(nomecart);
            // These filters cover names, size, timestamps, attributes and security, so one file
            // operation can raise several events.
            watcher.NotifyFilter = NotifyFilters.FileName
                                 | NotifyFilters.DirectoryName
                                 | NotifyFilters.Attributes
                                 | NotifyFilters.Size
                                 | NotifyFilters.LastWrite
                                 | NotifyFilters.LastAccess
                                 | NotifyFilters.CreationTime
                                 | NotifyFilters.Security;
    
            watcher.Changed += OnChanged;
            watcher.Created += OnCreated;
            watcher.Deleted += OnDeleted;
            watcher.Renamed += OnRenamed;
            watcher.Error += OnError;
            watcher.Filter = "*.*";
            watcher.IncludeSubdirectories = true;
            // Events can start arriving here, before the caller has assigned copz, idcart or wds.
            watcher.EnableRaisingEvents = true;
        }
        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }
        }

        private void OnCreated(object sender, FileSystemEventArgs e)
        {
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            // This is a case-sensitive substring test on the whole path, so a folder whose name
            // contains desktop.ini is skipped too.
            if (e.FullPath.IndexOf("desktop.ini") >= 0)
            {
                return;
            }
            // A deletion of the path held in g_last_deleted_file leaves the flags and the log
            // untouched.
            if (e.FullPath == this.copz.g_last_deleted_file)
            {
                return;
            }
            copz.g_watcher = 0;
            copz.g_aggloc = true;
            copz.WriteLog(0, "Watcher", "Deleted: " + e.FullPath);
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            if (e.FullPath.IndexOf("desktop.ini") >= 0)
            {
                return;
            }
            if (System.IO.File.Exists(e.FullPath) && copz.g_watcher == 0 && !System.IO.Path.GetFileNameWithoutExtension(e.FullPath).StartsWith("Nuovo "))
            {
                System.IO.FileInfo fin = new System.IO.FileInfo(e.FullPath);
                // A file created 30 seconds ago gives 0.5 minutes and is not queued; one created 2
                // minutes ago is queued.
                if ((System.DateTime.Now - fin.CreationTime).TotalMinutes > 1)
                {
                    copz.g_watcher = 1;
                    // The old and new paths are joined with the {[@SOLMEREN]} marker into a single
                    // argument.
                    copz.AggiungiTrasferimento(idcart, "M", "F", e.OldFullPath + "{[@SOLMEREN]}" + e.FullPath, 1);
                }   
            }
            // g_watcher stays at 1 after every rename, so later renames queue nothing until a
            // deletion resets it to 0.
            copz.g_watcher = 1;
            copz.WriteLog(0, "Watcher", "Renamed: {" + e.OldFullPath + "} " + e.FullPath);
        }
        private void OnError(object sender, ErrorEventArgs e)
        {
            PrintException(e.GetException());
        }

        /// <summary>
        /// A null exception does nothing; otherwise the message goes to wds, and the message and
        /// stack trace go to the console.
        /// </summary>
        private void PrintException(Exception ex)
        {
            if (ex != null)
            {
                wds.AggiungiEvento("ERRORE","ERRORE Controllo Cartella",ex.Message );
                Console.WriteLine($"Message: {ex.Message}");
                Console.WriteLine("Stacktrace:");
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine();
            }
        }
    }


}
