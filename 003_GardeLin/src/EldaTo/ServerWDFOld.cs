using DevExpress.Data.PLinq.Helpers;
using System.Windows.Forms;
using WebDav;
using DevExpress.Data.Filtering.Exceptions;

namespace EldaTo
{
    /// <summary>
    /// Holds the connection type only; the credentials and server fields keep their empty defaults.
    /// </summary>
    public class ServerWDFOld
    {
        private WebDavClient client;
        private string g_tipo = "WD";
        private string g_utente = "";
        private string g_psw = "";
        private string g_server = "";

        /// <summary>
        /// The given type replaces the default "WD".
        /// </summary>
        public ServerWDFOld(string g_tipo) 
        {
            this.g_tipo = g_tipo;
        }
    }


}
