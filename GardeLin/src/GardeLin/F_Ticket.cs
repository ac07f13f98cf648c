/*
 * Runs a form for opening a support ticket. On load it fills the tickets table and adds a blank
 * row bound to the editors. Send stamps that data with the date, the installation's CPU id and the
 * concatenated log files, saves through the table adapter manager, and closes the form. Entering
 * the configured admin value as the subject reveals the Admin button, which shows the hidden panel
 * and navigator and refills the table with FillByAdmin. The file button then opens a chosen
 * ticket's stored log in the shell.
 */
#region Using directives
using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraBars;
#endregion

namespace GardeLin {
	/// <summary>
	/// Summary description for F_Ticket.
	/// </summary>
	public partial class F_Ticket : DevExpress.XtraBars.Ribbon.RibbonForm {
		private GardeLin.COpzioni copz;
		private GardeLin.DS_SOLMEREN.AK_INSTALLAZIONIRow aki;
		/// <summary>
		/// The options supply the app-data folder the log files are read from; the installation row
		/// supplies the CPU id that Send stores.
		/// </summary>
		public F_Ticket(COpzioni xcopz , DS_SOLMEREN.AK_INSTALLAZIONIRow xaki) {
			copz = xcopz;
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			aki = xaki;
		}

		private void aKT_TICKETSBindingNavigatorSaveItem_Click(object sender , EventArgs e) {
			this.Validate();
			this.aKT_TICKETSBindingSource.EndEdit();
			this.tableAdapterManager.UpdateAll(this.dS_SOLMEREN);
		}

		private void F_Ticket_Load(object sender , EventArgs e) {
			this.aKT_TICKETSTableAdapter.Fill(this.dS_SOLMEREN.AKT_TICKETS);
			this.aKT_TICKETSBindingSource.AddNew();
		}

		private void ribbonControl1_Click(object sender , EventArgs e) {

		}

		private void b_send_ItemClick(object sender , ItemClickEventArgs e) {
			this.Validate();
			this.aKT_TICKETSBindingSource.EndEdit();
			// The date, the CPU id, the log and the OK flag are all written to the first row of
			// the table, not through the binding source's current item.
			this.dS_SOLMEREN.AKT_TICKETS.Rows[0]["AKT_DATA"] = DateTime.Now;
			this.dS_SOLMEREN.AKT_TICKETS.Rows[0]["AKT_CPUID"] = this.aki.CPUID;
            try
            {
                // Files are joined oldest-first, each followed by a header naming the next file.
                // If only gardelin.1 and gardelin.log exist, d is the text of gardelin.1, then the
                // GARDELIN.LOG header, then the log text.
                string d = "";
                if (File.Exists(copz.g_appdata + "gardelin.3"))
                {
                    d = File.ReadAllText(copz.g_appdata + "gardelin.3");
                    d = d + " ----- GARDELIN.2 -------------------\r\n";
                };
                if (File.Exists(copz.g_appdata + "gardelin.2"))
                {
                    d += File.ReadAllText(copz.g_appdata + "gardelin.2");
                    d = d + " ----- GARDELIN.1 -------------------\r\n";
                };
                if (File.Exists(copz.g_appdata + "gardelin.1"))
                {
                    d += File.ReadAllText(copz.g_appdata + "gardelin.1");
                    d = d + " ----- GARDELIN.LOG -------------------\r\n";
                }
                if (File.Exists(copz.g_appdata + "gardelin.log"))
                    d = d + File.ReadAllText(copz.g_appdata + "gardelin.log");
                this.dS_SOLMEREN.AKT_TICKETS.Rows[0]["AKT_LOG"] = d;
            }
            catch { }
			this.dS_SOLMEREN.AKT_TICKETS.Rows[0]["AKT_OK"] = 0;
			
			try {
				this.tableAdapterManager.UpdateAll(this.dS_SOLMEREN);
				MessageBox.Show("Ticket opened correctly.");
			} catch (Exception e2) {
				MessageBox.Show("Error opening ticket: " + e2.Message);
			}
			// The form closes whether or not the save succeeded.
			this.Close();
		}

		private void b_exit_ItemClick(object sender , ItemClickEventArgs e) {
			this.Close();
		}

		private void b_admin_ItemClick(object sender , ItemClickEventArgs e) {
			p_admin.Visible = true;
			this.aKT_TICKETSTableAdapter.FillByAdmin(dS_SOLMEREN.AKT_TICKETS);
			aKT_TICKETSBindingNavigator.Visible = true;
		}

		private void b_file_Click(object sender , EventArgs e) {
			int id;
			// Non-numeric ids are ignored silently, and FindByAKT_ID searches only rows already
			// loaded into the table.
			if (!int.TryParse(t_id.Text , out id))
				return;
			DS_SOLMEREN.AKT_TICKETSRow tr = dS_SOLMEREN.AKT_TICKETS.FindByAKT_ID(id);
			if (tr != null) {
				// The same temp file name is overwritten on each click, and shell execution opens
				// it with whatever program is associated with .log.
				string percorso = Path.Combine(Path.GetTempPath() , "aa.log");
				File.WriteAllText(percorso , tr["AKT_LOG"].ToString());
				Process pro = new Process();
				pro.StartInfo.FileName = percorso;
				pro.StartInfo.RedirectStandardError = false;
				pro.StartInfo.RedirectStandardInput = false;
				pro.StartInfo.RedirectStandardOutput = false;
				pro.StartInfo.UseShellExecute = true;
				pro.Start();
				pro.Dispose();
			}
		}

		private void aKT_OGGETTOTextEdit_EditValueChanged(object sender , EventArgs e) {
			if (aKT_OGGETTOTextEdit.Text == System.Configuration.ConfigurationManager.AppSettings["TicketAdmin"]) {
				// Once shown, the Admin button stays visible even if the subject text changes
				// again.
				b_admin.Visibility = BarItemVisibility.Always;
			}
		}
	}
}
