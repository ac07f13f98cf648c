using Microsoft.VisualBasic.FileIO;

namespace System.IO
{
    /// <summary>
    /// Deletes a local file or folder by moving it to the recycle bin (CCartella, CWDSyncLib),
    /// so that a deletion that came from the server can be undone on this PC.
    /// </summary>
    public static class ExtensionDeleteToRecycleBin
    {
        public static void FileRecycle(string file)
        {
            FileSystem.DeleteFile(file, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }

        public static void DirectoryRecycle(string folder)
        {
            FileSystem.DeleteDirectory(folder, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
        }
    }
}
