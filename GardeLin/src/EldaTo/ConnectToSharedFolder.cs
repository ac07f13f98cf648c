using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace EldaTo
{
    /// <summary>
    /// Maps a network path (a WebDAV URL or a share) to a drive letter through the Windows API
    /// (WNetAddConnection2 in mpr.dll), with the given credentials. The constructor connects and
    /// throws when the mapping fails (under Mono mpr.dll does not exist, so it always throws);
    /// the callers catch it. Dispose removes the mapping.
    /// </summary>
    public class ConnectToSharedFolder : IDisposable
    {
        private readonly string _networkName;

        /// <summary>
        /// credentials must not be null, because its members are read before the API call.
        /// </summary>
        public ConnectToSharedFolder(string networkName, NetworkCredential credentials, string driveLetter)
        {
            _networkName = networkName;
            string local = null;
            if (!string.IsNullOrEmpty(driveLetter))
                local = driveLetter.TrimEnd(':', '\\') + ":";

            var netResource = new NetResource
            {
                Scope = ResourceScope.GlobalNetwork,
                ResourceType = ResourceType.Disk,
                DisplayType = ResourceDisplaytype.Share,
                LocalName = local,
                RemoteName = networkName
            };

            string userName = string.IsNullOrEmpty(credentials.Domain)
                ? credentials.UserName
                : string.Format(@"{0}\{1}", credentials.Domain, credentials.UserName);

            // Flags 0 keeps the mapping out of the user profile, so it is not restored at the next
            // logon.
            int result = WNetAddConnection2(netResource, credentials.Password, userName, 0);
            if (result != 0)
                throw new Win32Exception(result, "Error connecting to remote share");
            // After a successful mapping, Dispose cancels by drive letter. Without a letter it
            // cancels by remote name.
            if (local != null)
                _networkName = local;
        }

        /// <summary>
        /// An instance that is not disposed still removes its mapping when the finalizer runs.
        /// </summary>
        ~ConnectToSharedFolder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // force = true drops the connection even when files are open on it. Every error is
                // swallowed because this also runs from the finalizer, where an unhandled
                // exception would end the process.
                WNetCancelConnection2(_networkName, 0, true);
            }
            catch
            {
            }
        }

        [DllImport("mpr.dll")]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll")]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        /// <summary>
        /// This is a class, not a struct, so the marshaller passes it by pointer as the API
        /// expects. Field order and types follow the Win32 NETRESOURCE structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class NetResource
        {
            public ResourceScope Scope;
            public ResourceType ResourceType;
            public ResourceDisplaytype DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        /// <summary>
        /// Connected is 1, so the members after it are 2 to 5. The values must match the Win32
        /// RESOURCE_* constants.
        /// </summary>
        public enum ResourceScope : int
        {
            Connected = 1,
            GlobalNetwork,
            Remembered,
            Recent,
            Context
        };

        public enum ResourceType : int
        {
            Any = 0,
            Disk = 1,
            Print = 2,
            Reserved = 8,
        }

        public enum ResourceDisplaytype : int
        {
            Generic = 0x0,
            Domain = 0x01,
            Server = 0x02,
            Share = 0x03,
            File = 0x04,
            Group = 0x05,
            Network = 0x06,
            Root = 0x07,
            Shareadmin = 0x08,
            Directory = 0x09,
            Tree = 0x0a,
            Ndscontainer = 0x0b
        }
    }
}
