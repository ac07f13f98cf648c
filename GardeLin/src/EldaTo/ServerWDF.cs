/*
 * Keeps the connection type passed to its constructor; user, password, server and the WebDAV
 * client keep their defaults.
 */
using System.Windows.Forms;
using WebDav;

namespace EldaTo
{
    public class ServerWDF
    {
        private WebDavClient client;
        private string g_tipo = "WD";
        private string g_utente = "";
        private string g_psw = "";
        private string g_server = "";

        public ServerWDF(string tipo) 
        {
            g_tipo = tipo;
        }
    }


}
