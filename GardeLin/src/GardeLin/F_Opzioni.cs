using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using EldaTo;

namespace GardeLin
{
    /// <summary>
    /// Options: the servers (t_serv), the folder pairs (t_cartelle), the drive letter and the
    /// startup flag of copz, which the caller sets before ShowDialog. Saving goes through
    /// copz.SalvaOpzioni.
    /// </summary>
    public class F_Opzioni : RibbonForm
    {
        /// <summary>
        /// Must be set before ShowDialog. Load reads it.
        /// </summary>
        public COpzioni copz;
        // The browse keeps one instance, because LeggiCartelle lists the sub-folders against the
        // prefix read with the root.
        CWDSyncLib wds;
        // The id of the server the tree was read from.
        object g_idserv;

        public F_Opzioni()
        {
            InitializeComponent();
        }

        private void F_Opzioni_Load(object sender, EventArgs e)
        {
            t_disk.Text = copz.g_disk;
            ce_startup.Checked = copz.g_startup;
            // Both grids edit copz's tables directly, so their changes are in copz even before
            // Salva.
            gc_serv.DataSource = copz.t_serv;
            gc_cart.DataSource = copz.t_cartelle;
            gv_serv.Columns["AKS_ID"].Visible = false;
            gv_serv.Columns["AKS_ELIMINATO"].Visible = false;
            gv_serv.Columns["AKS_PROTOCOL"].Caption = "Protocollo";
            gv_serv.Columns["AKS_SERVER"].Caption = "Server";
            gv_serv.Columns["AKS_PORTA"].Caption = "Porta";
            gv_serv.Columns["AKS_UTENTE"].Caption = "Utente";
            gv_serv.Columns["AKS_PASSWORD"].Caption = "Password";
            gv_serv.Columns["AKS_PASSWORD"].ColumnEdit = ri_psw;
            gv_serv.Columns["AKS_TIMEOUT"].Caption = "Timeout";
            gv_serv.Columns["AKS_DATI"].Caption = "Dati";
            gv_cart.Columns["AK_ID"].Visible = false;
            gv_cart.Columns["AKC_STATO"].Visible = false;
            gv_cart.Columns["AKC_ERRORE"].Visible = false;
            gv_cart.Columns["AKC_MSG"].Visible = false;
            gv_cart.Columns["AKC_CLOC"].Caption = "Cartella locale";
            gv_cart.Columns["AKC_CCLOUD"].Caption = "Cartella cloud";
            gv_cart.Columns["AKC_TIPOSYNC"].Caption = "Tipo (U/D/UD)";
            gv_cart.Columns["AKC_S_ID"].Caption = "Id server";
            gv_cart.Columns["AKC_PAUSA"].Caption = "Pausa";
        }

        /// <summary>
        /// Writes the options. Rows added here get their ids from the database, so both tables
        /// are read again afterwards.
        /// </summary>
        bool Salva()
        {
            // Pushes the value still in the cell editor into its DataRow, so the checks and the
            // save below see what is being typed.
            gv_serv.CloseEditor();
            gv_serv.UpdateCurrentRow();
            gv_cart.CloseEditor();
            gv_cart.UpdateCurrentRow();
            foreach (DataRow r in copz.t_cartelle.Rows)
            {
                // Reading a field of a Deleted row throws, and deleted pairs need no check anyway.
                if (r.RowState == DataRowState.Deleted)
                    continue;
                // A DBNull field gives "" from ToString, so a missing folder fails this check as
                // well.
                if (r["AKC_CLOC"].ToString() == "")
                {
                    XtraMessageBox.Show(GardeLin.Properties.Resources.FFold_msg01);
                    return false;
                }
                if (r["AKC_CCLOUD"].ToString() == "")
                {
                    XtraMessageBox.Show(GardeLin.Properties.Resources.FFold_msg02);
                    return false;
                }
            }
            copz.g_disk = t_disk.Text;
            copz.g_startup = ce_startup.Checked;
            copz.SalvaOpzioni();
            // The tables are read again below, so the focused positions are restored afterwards by
            // handle (by position, not by row).
            int hs = gv_serv.FocusedRowHandle;
            int hc = gv_cart.FocusedRowHandle;
            copz.LeggiServers();
            copz.LeggiCartelle();
            gv_serv.FocusedRowHandle = hs;
            gv_cart.FocusedRowHandle = hc;
            return true;
        }

        /// <summary>
        /// The focused server, or null after a message when there is none or it has no address.
        /// With conid a new server is saved first (after asking), so that it has its id.
        /// </summary>
        DataRow ServerInModifica(bool conid)
        {
            gv_serv.CloseEditor();
            gv_serv.UpdateCurrentRow();
            DataRow r = gv_serv.GetFocusedDataRow();
            if (r == null || r["AKS_SERVER"].ToString() == "")
            {
                XtraMessageBox.Show(GardeLin.Properties.Resources.FOpz_msg04);
                return null;
            }
            if (conid && r["AKS_ID"] == DBNull.Value)
            {
                // Salva runs only after a Yes. A pair that fails its checks also ends here with
                // null.
                if (XtraMessageBox.Show(GardeLin.Properties.Resources.FOpz_msg03, "Alert", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes || !Salva())
                    return null;
                // Salva reads the servers again, so the focused row is fetched anew and the id
                // comes from the rows just read.
                r = gv_serv.GetFocusedDataRow();
            }
            return r;
        }

        private void b_salva_ItemClick(object sender, ItemClickEventArgs e)
        {
            Salva();
        }

        private void b_exit_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.Close();
        }

        private void sb_nuovoserv_Click(object sender, EventArgs e)
        {
            DataRow r = copz.t_serv.NewRow();
            r["AKS_PROTOCOL"] = "WEBDAV";
            r["AKS_PORTA"] = 0;
            r["AKS_TIMEOUT"] = 0;
            r["AKS_DATI"] = "";
            r["AKS_ELIMINATO"] = "";
            copz.t_serv.Rows.Add(r);
            // The new row is taken to be the last one shown.
            gv_serv.FocusedRowHandle = gv_serv.RowCount - 1;
        }

        private void sb_eliminaserv_Click(object sender, EventArgs e)
        {
            DataRow r = gv_serv.GetFocusedDataRow();
            // A row added since the last read is removed outright. A read row is only marked
            // Deleted until the save.
            if (r != null)
                r.Delete();
        }

        private void sb_test_Click(object sender, EventArgs e)
        {
            // A test needs no id, so a new, unsaved server can be tested.
            DataRow r = ServerInModifica(false);
            if (r == null)
                return;
            // A new instance each time; TestConnection builds its own client from the given settings.
            new CWDSyncLib().TestConnection(r["AKS_SERVER"].ToString(), r["AKS_UTENTE"].ToString(), r["AKS_PASSWORD"].ToString());
        }

        private void sb_nuovacart_Click(object sender, EventArgs e)
        {
            // The pair needs the server id in AKC_S_ID, so a new server is saved first.
            DataRow s = ServerInModifica(true);
            if (s == null)
                return;
            DataRow r = copz.t_cartelle.NewRow();
            r["AKC_CCLOUD"] = "";
            r["AKC_CLOC"] = "";
            r["AKC_TIPOSYNC"] = "UD";
            r["AKC_S_ID"] = s["AKS_ID"];
            r["AKC_PAUSA"] = false;
            copz.t_cartelle.Rows.Add(r);
            gv_cart.FocusedRowHandle = gv_cart.RowCount - 1;
        }

        private void sb_eliminacart_Click(object sender, EventArgs e)
        {
            DataRow r = gv_cart.GetFocusedDataRow();
            if (r == null)
                return;
            if (XtraMessageBox.Show(GardeLin.Properties.Resources.FFold_msg04, "Alert", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                r.Delete();
        }

        /// <summary>
        /// Lists the root folders of the focused server. LeggiCartelle reads the server from
        /// copz.g_server, g_user and g_psw.
        /// </summary>
        private void sb_sfoglia_Click(object sender, EventArgs e)
        {
            DataRow r = ServerInModifica(true);
            if (r == null)
                return;
            // LeggiCartelle appends the sub-folder ("a/b") to the address.
            copz.g_server = r["AKS_SERVER"].ToString().TrimEnd('/') + "/";
            copz.g_user = r["AKS_UTENTE"].ToString();
            copz.g_psw = r["AKS_PASSWORD"].ToString();
            g_idserv = r["AKS_ID"];
            // A fresh instance per browse, kept in wds so double-clicks list sub-folders of this
            // same server.
            wds = new CWDSyncLib();
            wds.copz = copz;
            tl_cartelle.Nodes.Clear();
            wds.LeggiCartelle(tl_cartelle, null, "/");
        }

        /// <summary>
        /// The node's path from the server root, as LeggiCartelle takes it: "a/b".
        /// </summary>
        string PercorsoNodo(TreeListNode n)
        {
            // Column 0 is tlc_nome. For "c" under "b" under root "a" the result is "a/b/c", with
            // no leading slash.
            string p = n.GetValue(0).ToString();
            for (TreeListNode pn = n.ParentNode; pn != null; pn = pn.ParentNode)
                p = pn.GetValue(0).ToString() + "/" + p;
            return p;
        }

        private void tl_cartelle_DoubleClick(object sender, EventArgs e)
        {
            TreeListNode n = tl_cartelle.FocusedNode;
            // A node that already has children is not read again. One with no sub-folders is read
            // again on each double-click. The tree is only filled by sb_sfoglia, so wds is set
            // whenever a node exists.
            if (n == null || n.Nodes.Count > 0)
                return;
            wds.LeggiCartelle(tl_cartelle, n, PercorsoNodo(n));
            n.ExpandAll();
        }

        /// <summary>
        /// Puts the chosen folder, and the server it was read from, into the focused folder pair.
        /// </summary>
        private void sb_scegli_Click(object sender, EventArgs e)
        {
            DataRow r = gv_cart.GetFocusedDataRow();
            TreeListNode n = tl_cartelle.FocusedNode;
            if (r == null || n == null)
            {
                XtraMessageBox.Show(GardeLin.Properties.Resources.FFold_msg02);
                return;
            }
            // Root-relative path, e.g. "/a/b".
            r["AKC_CCLOUD"] = "/" + PercorsoNodo(n);
            // The id of the server that was browsed, not of the focused server row, so the folder
            // and its server always match.
            r["AKC_S_ID"] = g_idserv;
        }

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private DevExpress.XtraBars.BarButtonItem b_salva;
        private DevExpress.XtraBars.BarButtonItem b_exit;
        private DevExpress.XtraEditors.PanelControl p_opz;
        private DevExpress.XtraEditors.LabelControl l_disk;
        private DevExpress.XtraEditors.TextEdit t_disk;
        private DevExpress.XtraEditors.CheckEdit ce_startup;
        private DevExpress.XtraEditors.GroupControl gr_serv;
        private DevExpress.XtraGrid.GridControl gc_serv;
        private DevExpress.XtraGrid.Views.Grid.GridView gv_serv;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit ri_psw;
        private DevExpress.XtraEditors.PanelControl p_serv;
        private DevExpress.XtraEditors.SimpleButton sb_nuovoserv;
        private DevExpress.XtraEditors.SimpleButton sb_eliminaserv;
        private DevExpress.XtraEditors.SimpleButton sb_test;
        private DevExpress.XtraEditors.GroupControl gr_cart;
        private DevExpress.XtraGrid.GridControl gc_cart;
        private DevExpress.XtraGrid.Views.Grid.GridView gv_cart;
        private DevExpress.XtraEditors.PanelControl p_cart;
        private DevExpress.XtraEditors.SimpleButton sb_nuovacart;
        private DevExpress.XtraEditors.SimpleButton sb_eliminacart;
        private DevExpress.XtraEditors.SimpleButton sb_sfoglia;
        private DevExpress.XtraEditors.GroupControl gr_sfoglia;
        private DevExpress.XtraTreeList.TreeList tl_cartelle;
        private DevExpress.XtraTreeList.Columns.TreeListColumn tlc_nome;
        private DevExpress.XtraEditors.PanelControl p_sfoglia;
        private DevExpress.XtraEditors.SimpleButton sb_scegli;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.b_salva = new DevExpress.XtraBars.BarButtonItem();
            this.b_exit = new DevExpress.XtraBars.BarButtonItem();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.p_opz = new DevExpress.XtraEditors.PanelControl();
            this.l_disk = new DevExpress.XtraEditors.LabelControl();
            this.t_disk = new DevExpress.XtraEditors.TextEdit();
            this.ce_startup = new DevExpress.XtraEditors.CheckEdit();
            this.gr_serv = new DevExpress.XtraEditors.GroupControl();
            this.gc_serv = new DevExpress.XtraGrid.GridControl();
            this.gv_serv = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.ri_psw = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.p_serv = new DevExpress.XtraEditors.PanelControl();
            this.sb_nuovoserv = new DevExpress.XtraEditors.SimpleButton();
            this.sb_eliminaserv = new DevExpress.XtraEditors.SimpleButton();
            this.sb_test = new DevExpress.XtraEditors.SimpleButton();
            this.gr_cart = new DevExpress.XtraEditors.GroupControl();
            this.gc_cart = new DevExpress.XtraGrid.GridControl();
            this.gv_cart = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.p_cart = new DevExpress.XtraEditors.PanelControl();
            this.sb_nuovacart = new DevExpress.XtraEditors.SimpleButton();
            this.sb_eliminacart = new DevExpress.XtraEditors.SimpleButton();
            this.sb_sfoglia = new DevExpress.XtraEditors.SimpleButton();
            this.gr_sfoglia = new DevExpress.XtraEditors.GroupControl();
            this.tl_cartelle = new DevExpress.XtraTreeList.TreeList();
            this.tlc_nome = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.p_sfoglia = new DevExpress.XtraEditors.PanelControl();
            this.sb_scegli = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_opz)).BeginInit();
            this.p_opz.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.t_disk.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ce_startup.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gr_serv)).BeginInit();
            this.gr_serv.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gc_serv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_serv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ri_psw)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_serv)).BeginInit();
            this.p_serv.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gr_cart)).BeginInit();
            this.gr_cart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gc_cart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_cart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_cart)).BeginInit();
            this.p_cart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gr_sfoglia)).BeginInit();
            this.gr_sfoglia.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.p_sfoglia)).BeginInit();
            this.p_sfoglia.SuspendLayout();
            this.SuspendLayout();
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                this.ribbonControl1.ExpandCollapseItem,
                this.b_salva,
                this.b_exit});
            this.ribbonControl1.Location = new System.Drawing.Point(0, 0);
            this.ribbonControl1.MaxItemId = 3;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
                this.ribbonPage1});
            this.ribbonControl1.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonControlStyle.Office2007;
            this.ribbonControl1.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.Show;
            this.ribbonControl1.ToolbarLocation = DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation.Hidden;
            // 
            // b_salva
            // 
            this.b_salva.Caption = "Salva";
            this.b_salva.Id = 1;
            this.b_salva.Name = "b_salva";
            this.b_salva.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_salva_ItemClick);
            // 
            // b_exit
            // 
            this.b_exit.Caption = "Esci";
            this.b_exit.Id = 2;
            this.b_exit.Name = "b_exit";
            this.b_exit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_exit_ItemClick);
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
                this.ribbonPageGroup1});
            this.ribbonPage1.Name = "ribbonPage1";
            this.ribbonPage1.Text = "Opzioni";
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.ItemLinks.Add(this.b_salva);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_exit);
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            this.ribbonPageGroup1.Text = "Opzioni";
            // 
            // p_opz
            // 
            this.p_opz.Controls.Add(this.ce_startup);
            this.p_opz.Controls.Add(this.t_disk);
            this.p_opz.Controls.Add(this.l_disk);
            this.p_opz.Dock = System.Windows.Forms.DockStyle.Top;
            this.p_opz.Name = "p_opz";
            this.p_opz.Size = new System.Drawing.Size(900, 40);
            this.p_opz.TabIndex = 1;
            // 
            // l_disk
            // 
            this.l_disk.Location = new System.Drawing.Point(12, 12);
            this.l_disk.Name = "l_disk";
            this.l_disk.Size = new System.Drawing.Size(60, 16);
            this.l_disk.TabIndex = 0;
            this.l_disk.Text = "Disco";
            // 
            // t_disk
            // 
            this.t_disk.Location = new System.Drawing.Point(80, 9);
            this.t_disk.MenuManager = this.ribbonControl1;
            this.t_disk.Name = "t_disk";
            this.t_disk.Size = new System.Drawing.Size(40, 22);
            this.t_disk.TabIndex = 1;
            // 
            // ce_startup
            // 
            this.ce_startup.Location = new System.Drawing.Point(150, 10);
            this.ce_startup.MenuManager = this.ribbonControl1;
            this.ce_startup.Name = "ce_startup";
            this.ce_startup.Properties.Caption = "Avvio automatico";
            this.ce_startup.Size = new System.Drawing.Size(200, 20);
            this.ce_startup.TabIndex = 2;
            // 
            // gr_serv
            // 
            this.gr_serv.Controls.Add(this.gc_serv);
            this.gr_serv.Controls.Add(this.p_serv);
            this.gr_serv.Dock = System.Windows.Forms.DockStyle.Top;
            this.gr_serv.Name = "gr_serv";
            this.gr_serv.Size = new System.Drawing.Size(900, 220);
            this.gr_serv.TabIndex = 2;
            this.gr_serv.Text = "Server";
            // 
            // gc_serv
            // 
            this.gc_serv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gc_serv.MainView = this.gv_serv;
            this.gc_serv.MenuManager = this.ribbonControl1;
            this.gc_serv.Name = "gc_serv";
            this.gc_serv.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
                this.ri_psw});
            this.gc_serv.TabIndex = 0;
            this.gc_serv.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                this.gv_serv});
            // 
            // gv_serv
            // 
            this.gv_serv.GridControl = this.gc_serv;
            this.gv_serv.Name = "gv_serv";
            this.gv_serv.OptionsView.ShowGroupPanel = false;
            // 
            // ri_psw
            // 
            this.ri_psw.Name = "ri_psw";
            this.ri_psw.PasswordChar = '*';
            // 
            // p_serv
            // 
            this.p_serv.Controls.Add(this.sb_test);
            this.p_serv.Controls.Add(this.sb_eliminaserv);
            this.p_serv.Controls.Add(this.sb_nuovoserv);
            this.p_serv.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.p_serv.Name = "p_serv";
            this.p_serv.Size = new System.Drawing.Size(900, 40);
            this.p_serv.TabIndex = 1;
            // 
            // sb_nuovoserv
            // 
            this.sb_nuovoserv.Location = new System.Drawing.Point(8, 6);
            this.sb_nuovoserv.Name = "sb_nuovoserv";
            this.sb_nuovoserv.Size = new System.Drawing.Size(110, 28);
            this.sb_nuovoserv.TabIndex = 0;
            this.sb_nuovoserv.Text = "Nuovo";
            this.sb_nuovoserv.Click += new System.EventHandler(this.sb_nuovoserv_Click);
            // 
            // sb_eliminaserv
            // 
            this.sb_eliminaserv.Location = new System.Drawing.Point(126, 6);
            this.sb_eliminaserv.Name = "sb_eliminaserv";
            this.sb_eliminaserv.Size = new System.Drawing.Size(110, 28);
            this.sb_eliminaserv.TabIndex = 1;
            this.sb_eliminaserv.Text = "Elimina";
            this.sb_eliminaserv.Click += new System.EventHandler(this.sb_eliminaserv_Click);
            // 
            // sb_test
            // 
            this.sb_test.Location = new System.Drawing.Point(244, 6);
            this.sb_test.Name = "sb_test";
            this.sb_test.Size = new System.Drawing.Size(150, 28);
            this.sb_test.TabIndex = 2;
            this.sb_test.Text = "Test connessione";
            this.sb_test.Click += new System.EventHandler(this.sb_test_Click);
            // 
            // gr_cart
            // 
            this.gr_cart.Controls.Add(this.gc_cart);
            this.gr_cart.Controls.Add(this.p_cart);
            this.gr_cart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gr_cart.Name = "gr_cart";
            this.gr_cart.TabIndex = 3;
            this.gr_cart.Text = "Cartelle";
            // 
            // gc_cart
            // 
            this.gc_cart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gc_cart.MainView = this.gv_cart;
            this.gc_cart.MenuManager = this.ribbonControl1;
            this.gc_cart.Name = "gc_cart";
            this.gc_cart.TabIndex = 0;
            this.gc_cart.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
                this.gv_cart});
            // 
            // gv_cart
            // 
            this.gv_cart.GridControl = this.gc_cart;
            this.gv_cart.Name = "gv_cart";
            this.gv_cart.OptionsView.ShowGroupPanel = false;
            // 
            // p_cart
            // 
            this.p_cart.Controls.Add(this.sb_sfoglia);
            this.p_cart.Controls.Add(this.sb_eliminacart);
            this.p_cart.Controls.Add(this.sb_nuovacart);
            this.p_cart.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.p_cart.Name = "p_cart";
            this.p_cart.Size = new System.Drawing.Size(640, 40);
            this.p_cart.TabIndex = 1;
            // 
            // sb_nuovacart
            // 
            this.sb_nuovacart.Location = new System.Drawing.Point(8, 6);
            this.sb_nuovacart.Name = "sb_nuovacart";
            this.sb_nuovacart.Size = new System.Drawing.Size(110, 28);
            this.sb_nuovacart.TabIndex = 0;
            this.sb_nuovacart.Text = "Nuova";
            this.sb_nuovacart.Click += new System.EventHandler(this.sb_nuovacart_Click);
            // 
            // sb_eliminacart
            // 
            this.sb_eliminacart.Location = new System.Drawing.Point(126, 6);
            this.sb_eliminacart.Name = "sb_eliminacart";
            this.sb_eliminacart.Size = new System.Drawing.Size(110, 28);
            this.sb_eliminacart.TabIndex = 1;
            this.sb_eliminacart.Text = "Elimina";
            this.sb_eliminacart.Click += new System.EventHandler(this.sb_eliminacart_Click);
            // 
            // sb_sfoglia
            // 
            this.sb_sfoglia.Location = new System.Drawing.Point(244, 6);
            this.sb_sfoglia.Name = "sb_sfoglia";
            this.sb_sfoglia.Size = new System.Drawing.Size(150, 28);
            this.sb_sfoglia.TabIndex = 2;
            this.sb_sfoglia.Text = "Sfoglia server";
            this.sb_sfoglia.Click += new System.EventHandler(this.sb_sfoglia_Click);
            // 
            // gr_sfoglia
            // 
            this.gr_sfoglia.Controls.Add(this.tl_cartelle);
            this.gr_sfoglia.Controls.Add(this.p_sfoglia);
            this.gr_sfoglia.Dock = System.Windows.Forms.DockStyle.Right;
            this.gr_sfoglia.Name = "gr_sfoglia";
            this.gr_sfoglia.Size = new System.Drawing.Size(260, 300);
            this.gr_sfoglia.TabIndex = 4;
            this.gr_sfoglia.Text = "Cartelle del server";
            // 
            // tl_cartelle
            // 
            this.tl_cartelle.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
                this.tlc_nome});
            this.tl_cartelle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tl_cartelle.Name = "tl_cartelle";
            this.tl_cartelle.OptionsBehavior.Editable = false;
            this.tl_cartelle.TabIndex = 0;
            this.tl_cartelle.DoubleClick += new System.EventHandler(this.tl_cartelle_DoubleClick);
            // 
            // tlc_nome
            // 
            this.tlc_nome.Caption = "Cartella";
            this.tlc_nome.FieldName = "Cartella";
            this.tlc_nome.Name = "tlc_nome";
            this.tlc_nome.Visible = true;
            this.tlc_nome.VisibleIndex = 0;
            // 
            // p_sfoglia
            // 
            this.p_sfoglia.Controls.Add(this.sb_scegli);
            this.p_sfoglia.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.p_sfoglia.Name = "p_sfoglia";
            this.p_sfoglia.Size = new System.Drawing.Size(260, 40);
            this.p_sfoglia.TabIndex = 1;
            // 
            // sb_scegli
            // 
            this.sb_scegli.Location = new System.Drawing.Point(8, 6);
            this.sb_scegli.Name = "sb_scegli";
            this.sb_scegli.Size = new System.Drawing.Size(150, 28);
            this.sb_scegli.TabIndex = 0;
            this.sb_scegli.Text = "Usa cartella";
            this.sb_scegli.Click += new System.EventHandler(this.sb_scegli_Click);
            // 
            // F_Opzioni
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 650);
            this.Controls.Add(this.gr_cart);
            this.Controls.Add(this.gr_sfoglia);
            this.Controls.Add(this.gr_serv);
            this.Controls.Add(this.p_opz);
            this.Controls.Add(this.ribbonControl1);
            this.Name = "F_Opzioni";
            this.Ribbon = this.ribbonControl1;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Opzioni";
            this.Load += new System.EventHandler(this.F_Opzioni_Load);
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_opz)).EndInit();
            this.p_opz.ResumeLayout(false);
            this.p_opz.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.t_disk.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ce_startup.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gr_serv)).EndInit();
            this.gr_serv.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gc_serv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_serv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ri_psw)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_serv)).EndInit();
            this.p_serv.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gr_cart)).EndInit();
            this.gr_cart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gc_cart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_cart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_cart)).EndInit();
            this.p_cart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gr_sfoglia)).EndInit();
            this.gr_sfoglia.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.p_sfoglia)).EndInit();
            this.p_sfoglia.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
