namespace GardeLin {
    partial class F_Ticket : DevExpress.XtraBars.Ribbon.RibbonForm {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
        private DS_SOLMEREN dS_SOLMEREN;
        private System.Windows.Forms.BindingSource aKT_TICKETSBindingSource;
        private DS_SOLMERENTableAdapters.AKT_TICKETSTableAdapter aKT_TICKETSTableAdapter;
        private DS_SOLMERENTableAdapters.TableAdapterManager tableAdapterManager;
        private System.Windows.Forms.BindingNavigator aKT_TICKETSBindingNavigator;
        private System.Windows.Forms.ToolStripButton bindingNavigatorAddNewItem;
        private System.Windows.Forms.ToolStripLabel bindingNavigatorCountItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorDeleteItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMoveFirstItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMovePreviousItem;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator;
        private System.Windows.Forms.ToolStripTextBox bindingNavigatorPositionItem;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator1;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMoveNextItem;
        private System.Windows.Forms.ToolStripButton bindingNavigatorMoveLastItem;
        private System.Windows.Forms.ToolStripSeparator bindingNavigatorSeparator2;
        private System.Windows.Forms.ToolStripButton aKT_TICKETSBindingNavigatorSaveItem;
        private DevExpress.XtraEditors.TextEdit aKT_OGGETTOTextEdit;
        private DevExpress.XtraEditors.TextEdit aKT_MAILTextEdit;
        private DevExpress.XtraEditors.TextEdit aKT_PHONETextEdit;
        private DevExpress.XtraBars.Ribbon.RibbonControl ribbonControl1;
        private DevExpress.XtraBars.Ribbon.RibbonPage ribbonPage1;
        private DevExpress.XtraBars.Ribbon.RibbonPageGroup ribbonPageGroup1;
        private DevExpress.XtraBars.BarButtonItem b_exit;
        private DevExpress.XtraBars.BarButtonItem b_send;
        private DevExpress.XtraEditors.MemoEdit aKT_MESSAGGIOTextEdit;
        private DevExpress.XtraBars.BarButtonItem b_admin;
        private System.Windows.Forms.ToolStripButton b_file;
        private DevExpress.XtraEditors.TextEdit t_id;
        private DevExpress.XtraEditors.DateEdit d_data;
        private DevExpress.XtraEditors.PanelControl p_admin;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.Label aKT_OGGETTOLabel;
            System.Windows.Forms.Label aKT_MESSAGGIOLabel;
            System.Windows.Forms.Label aKT_MAILLabel;
            System.Windows.Forms.Label aKT_PHONELabel;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(F_Ticket));
            aKT_MAILLabel = new System.Windows.Forms.Label();
            aKT_PHONELabel = new System.Windows.Forms.Label();
            this.dS_SOLMEREN = new GardeLin.DS_SOLMEREN();
            this.aKT_TICKETSBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.aKT_TICKETSTableAdapter = new GardeLin.DS_SOLMERENTableAdapters.AKT_TICKETSTableAdapter();
            this.tableAdapterManager = new GardeLin.DS_SOLMERENTableAdapters.TableAdapterManager();
            this.aKT_TICKETSBindingNavigator = new System.Windows.Forms.BindingNavigator(this.components);
            this.bindingNavigatorAddNewItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorCountItem = new System.Windows.Forms.ToolStripLabel();
            this.bindingNavigatorDeleteItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorMoveFirstItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorMovePreviousItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.bindingNavigatorPositionItem = new System.Windows.Forms.ToolStripTextBox();
            this.bindingNavigatorSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.bindingNavigatorMoveNextItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorMoveLastItem = new System.Windows.Forms.ToolStripButton();
            this.bindingNavigatorSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.aKT_TICKETSBindingNavigatorSaveItem = new System.Windows.Forms.ToolStripButton();
            this.aKT_OGGETTOTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.aKT_MAILTextEdit = new DevExpress.XtraEditors.TextEdit();
            this.aKT_PHONETextEdit = new DevExpress.XtraEditors.TextEdit();
            this.ribbonControl1 = new DevExpress.XtraBars.Ribbon.RibbonControl();
            this.ribbonPage1 = new DevExpress.XtraBars.Ribbon.RibbonPage();
            this.ribbonPageGroup1 = new DevExpress.XtraBars.Ribbon.RibbonPageGroup();
            this.b_exit = new DevExpress.XtraBars.BarButtonItem();
            this.b_send = new DevExpress.XtraBars.BarButtonItem();
            this.aKT_MESSAGGIOTextEdit = new DevExpress.XtraEditors.MemoEdit();
            this.b_admin = new DevExpress.XtraBars.BarButtonItem();
            this.b_file = new System.Windows.Forms.ToolStripButton();
            this.t_id = new DevExpress.XtraEditors.TextEdit();
            this.d_data = new DevExpress.XtraEditors.DateEdit();
            this.p_admin = new DevExpress.XtraEditors.PanelControl();
            aKT_OGGETTOLabel = new System.Windows.Forms.Label();
            aKT_MESSAGGIOLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dS_SOLMEREN)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_TICKETSBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_TICKETSBindingNavigator)).BeginInit();
            this.aKT_TICKETSBindingNavigator.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_OGGETTOTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_MAILTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_PHONETextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_MESSAGGIOTextEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_id.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_data.Properties.CalendarTimeProperties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_data.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_admin)).BeginInit();
            this.p_admin.SuspendLayout();
            this.SuspendLayout();
            // 
            // aKT_OGGETTOLabel
            // 
            aKT_OGGETTOLabel.AutoSize = true;
            aKT_OGGETTOLabel.Location = new System.Drawing.Point(12, 176);
            aKT_OGGETTOLabel.Name = "aKT_OGGETTOLabel";
            aKT_OGGETTOLabel.Size = new System.Drawing.Size(43, 13);
            aKT_OGGETTOLabel.TabIndex = 1;
            aKT_OGGETTOLabel.Text = "Object:";
            // 
            // aKT_MESSAGGIOLabel
            // 
            aKT_MESSAGGIOLabel.AutoSize = true;
            aKT_MESSAGGIOLabel.Location = new System.Drawing.Point(12, 208);
            aKT_MESSAGGIOLabel.Name = "aKT_MESSAGGIOLabel";
            aKT_MESSAGGIOLabel.Size = new System.Drawing.Size(53, 13);
            aKT_MESSAGGIOLabel.TabIndex = 3;
            aKT_MESSAGGIOLabel.Text = "Message:";
            // 
            // aKT_MAILLabel
            // 
            aKT_MAILLabel.AutoSize = true;
            aKT_MAILLabel.Location = new System.Drawing.Point(12, 291);
            aKT_MAILLabel.Name = "aKT_MAILLabel";
            aKT_MAILLabel.Size = new System.Drawing.Size(60, 13);
            aKT_MAILLabel.TabIndex = 5;
            aKT_MAILLabel.Text = "From (mail)";
            // 
            // aKT_PHONELabel
            // 
            aKT_PHONELabel.AutoSize = true;
            aKT_PHONELabel.Location = new System.Drawing.Point(18, 18);
            aKT_PHONELabel.Name = "aKT_PHONELabel";
            aKT_PHONELabel.Size = new System.Drawing.Size(40, 13);
            aKT_PHONELabel.TabIndex = 7;
            aKT_PHONELabel.Text = "Phone ";
            aKT_PHONELabel.Visible = false;
            // 
            // dS_SOLMEREN
            // 
            this.dS_SOLMEREN.DataSetName = "DS_SOLMEREN";
            this.dS_SOLMEREN.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // aKT_TICKETSBindingSource
            // 
            this.aKT_TICKETSBindingSource.DataMember = "AKT_TICKETS";
            this.aKT_TICKETSBindingSource.DataSource = this.dS_SOLMEREN;
            // 
            // aKT_TICKETSTableAdapter
            // 
            this.aKT_TICKETSTableAdapter.ClearBeforeFill = true;
            // 
            // tableAdapterManager
            // 
            this.tableAdapterManager.AK_INSTALLAZIONITableAdapter = null;
            this.tableAdapterManager.AKT_TICKETSTableAdapter = this.aKT_TICKETSTableAdapter;
            this.tableAdapterManager.BackupDataSetBeforeUpdate = false;
            this.tableAdapterManager.UpdateOrder = GardeLin.DS_SOLMERENTableAdapters.TableAdapterManager.UpdateOrderOption.InsertUpdateDelete;
            // 
            // aKT_TICKETSBindingNavigator
            // 
            this.aKT_TICKETSBindingNavigator.AddNewItem = this.bindingNavigatorAddNewItem;
            this.aKT_TICKETSBindingNavigator.BindingSource = this.aKT_TICKETSBindingSource;
            this.aKT_TICKETSBindingNavigator.CountItem = this.bindingNavigatorCountItem;
            this.aKT_TICKETSBindingNavigator.DeleteItem = this.bindingNavigatorDeleteItem;
            this.aKT_TICKETSBindingNavigator.Dock = System.Windows.Forms.DockStyle.None;
            this.aKT_TICKETSBindingNavigator.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bindingNavigatorMoveFirstItem,
            this.bindingNavigatorMovePreviousItem,
            this.bindingNavigatorSeparator,
            this.bindingNavigatorPositionItem,
            this.bindingNavigatorCountItem,
            this.bindingNavigatorSeparator1,
            this.bindingNavigatorMoveNextItem,
            this.bindingNavigatorMoveLastItem,
            this.bindingNavigatorSeparator2,
            this.bindingNavigatorAddNewItem,
            this.bindingNavigatorDeleteItem,
            this.aKT_TICKETSBindingNavigatorSaveItem,
            this.b_file});
            this.aKT_TICKETSBindingNavigator.Location = new System.Drawing.Point(436, 99);
            this.aKT_TICKETSBindingNavigator.MoveFirstItem = this.bindingNavigatorMoveFirstItem;
            this.aKT_TICKETSBindingNavigator.MoveLastItem = this.bindingNavigatorMoveLastItem;
            this.aKT_TICKETSBindingNavigator.MoveNextItem = this.bindingNavigatorMoveNextItem;
            this.aKT_TICKETSBindingNavigator.MovePreviousItem = this.bindingNavigatorMovePreviousItem;
            this.aKT_TICKETSBindingNavigator.Name = "aKT_TICKETSBindingNavigator";
            this.aKT_TICKETSBindingNavigator.PositionItem = this.bindingNavigatorPositionItem;
            this.aKT_TICKETSBindingNavigator.Size = new System.Drawing.Size(300, 25);
            this.aKT_TICKETSBindingNavigator.TabIndex = 0;
            this.aKT_TICKETSBindingNavigator.Text = "bindingNavigator1";
            this.aKT_TICKETSBindingNavigator.Visible = false;
            // 
            // bindingNavigatorAddNewItem
            // 
            this.bindingNavigatorAddNewItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorAddNewItem.Image = ((System.Drawing.Image)(resources.GetObject("bindingNavigatorAddNewItem.Image")));
            this.bindingNavigatorAddNewItem.Name = "bindingNavigatorAddNewItem";
            this.bindingNavigatorAddNewItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorAddNewItem.Size = new System.Drawing.Size(23, 22);
            this.bindingNavigatorAddNewItem.Text = "Aggiungi nuovo";
            // 
            // bindingNavigatorCountItem
            // 
            this.bindingNavigatorCountItem.Name = "bindingNavigatorCountItem";
            this.bindingNavigatorCountItem.Size = new System.Drawing.Size(34, 22);
            this.bindingNavigatorCountItem.Text = "di {0}";
            this.bindingNavigatorCountItem.ToolTipText = "Numero totale di elementi";
            // 
            // bindingNavigatorDeleteItem
            // 
            this.bindingNavigatorDeleteItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorDeleteItem.Image = ((System.Drawing.Image)(resources.GetObject("bindingNavigatorDeleteItem.Image")));
            this.bindingNavigatorDeleteItem.Name = "bindingNavigatorDeleteItem";
            this.bindingNavigatorDeleteItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorDeleteItem.Size = new System.Drawing.Size(23, 22);
            this.bindingNavigatorDeleteItem.Text = "Elimina";
            // 
            // bindingNavigatorMoveFirstItem
            // 
            this.bindingNavigatorMoveFirstItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMoveFirstItem.Image = ((System.Drawing.Image)(resources.GetObject("bindingNavigatorMoveFirstItem.Image")));
            this.bindingNavigatorMoveFirstItem.Name = "bindingNavigatorMoveFirstItem";
            this.bindingNavigatorMoveFirstItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveFirstItem.Size = new System.Drawing.Size(23, 22);
            this.bindingNavigatorMoveFirstItem.Text = "Sposta in prima posizione";
            // 
            // bindingNavigatorMovePreviousItem
            // 
            this.bindingNavigatorMovePreviousItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMovePreviousItem.Image = ((System.Drawing.Image)(resources.GetObject("bindingNavigatorMovePreviousItem.Image")));
            this.bindingNavigatorMovePreviousItem.Name = "bindingNavigatorMovePreviousItem";
            this.bindingNavigatorMovePreviousItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMovePreviousItem.Size = new System.Drawing.Size(23, 22);
            this.bindingNavigatorMovePreviousItem.Text = "Sposta indietro";
            // 
            // bindingNavigatorSeparator
            // 
            this.bindingNavigatorSeparator.Name = "bindingNavigatorSeparator";
            this.bindingNavigatorSeparator.Size = new System.Drawing.Size(6, 25);
            // 
            // bindingNavigatorPositionItem
            // 
            this.bindingNavigatorPositionItem.AccessibleName = "Posizione";
            this.bindingNavigatorPositionItem.AutoSize = false;
            this.bindingNavigatorPositionItem.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.bindingNavigatorPositionItem.Name = "bindingNavigatorPositionItem";
            this.bindingNavigatorPositionItem.Size = new System.Drawing.Size(50, 23);
            this.bindingNavigatorPositionItem.Text = "0";
            this.bindingNavigatorPositionItem.ToolTipText = "Posizione corrente";
            // 
            // bindingNavigatorSeparator1
            // 
            this.bindingNavigatorSeparator1.Name = "bindingNavigatorSeparator1";
            this.bindingNavigatorSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // bindingNavigatorMoveNextItem
            // 
            this.bindingNavigatorMoveNextItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMoveNextItem.Image = ((System.Drawing.Image)(resources.GetObject("bindingNavigatorMoveNextItem.Image")));
            this.bindingNavigatorMoveNextItem.Name = "bindingNavigatorMoveNextItem";
            this.bindingNavigatorMoveNextItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveNextItem.Size = new System.Drawing.Size(23, 22);
            this.bindingNavigatorMoveNextItem.Text = "Sposta avanti";
            // 
            // bindingNavigatorMoveLastItem
            // 
            this.bindingNavigatorMoveLastItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.bindingNavigatorMoveLastItem.Image = ((System.Drawing.Image)(resources.GetObject("bindingNavigatorMoveLastItem.Image")));
            this.bindingNavigatorMoveLastItem.Name = "bindingNavigatorMoveLastItem";
            this.bindingNavigatorMoveLastItem.RightToLeftAutoMirrorImage = true;
            this.bindingNavigatorMoveLastItem.Size = new System.Drawing.Size(23, 22);
            this.bindingNavigatorMoveLastItem.Text = "Sposta in ultima posizione";
            // 
            // bindingNavigatorSeparator2
            // 
            this.bindingNavigatorSeparator2.Name = "bindingNavigatorSeparator2";
            this.bindingNavigatorSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // aKT_TICKETSBindingNavigatorSaveItem
            // 
            this.aKT_TICKETSBindingNavigatorSaveItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.aKT_TICKETSBindingNavigatorSaveItem.Image = ((System.Drawing.Image)(resources.GetObject("aKT_TICKETSBindingNavigatorSaveItem.Image")));
            this.aKT_TICKETSBindingNavigatorSaveItem.Name = "aKT_TICKETSBindingNavigatorSaveItem";
            this.aKT_TICKETSBindingNavigatorSaveItem.Size = new System.Drawing.Size(23, 22);
            this.aKT_TICKETSBindingNavigatorSaveItem.Text = "Salva dati";
            this.aKT_TICKETSBindingNavigatorSaveItem.Click += new System.EventHandler(this.aKT_TICKETSBindingNavigatorSaveItem_Click);
            // 
            // aKT_OGGETTOTextEdit
            // 
            this.aKT_OGGETTOTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.aKT_TICKETSBindingSource, "AKT_OGGETTO", true));
            this.aKT_OGGETTOTextEdit.Location = new System.Drawing.Point(104, 173);
            this.aKT_OGGETTOTextEdit.Name = "aKT_OGGETTOTextEdit";
            this.aKT_OGGETTOTextEdit.Size = new System.Drawing.Size(434, 20);
            this.aKT_OGGETTOTextEdit.TabIndex = 2;
            this.aKT_OGGETTOTextEdit.EditValueChanged += new System.EventHandler(this.aKT_OGGETTOTextEdit_EditValueChanged);
            // 
            // aKT_MAILTextEdit
            // 
            this.aKT_MAILTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.aKT_TICKETSBindingSource, "AKT_MAIL", true));
            this.aKT_MAILTextEdit.Location = new System.Drawing.Point(104, 288);
            this.aKT_MAILTextEdit.Name = "aKT_MAILTextEdit";
            this.aKT_MAILTextEdit.Size = new System.Drawing.Size(434, 20);
            this.aKT_MAILTextEdit.TabIndex = 6;
            // 
            // aKT_PHONETextEdit
            // 
            this.aKT_PHONETextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.aKT_TICKETSBindingSource, "AKT_PHONE", true));
            this.aKT_PHONETextEdit.Location = new System.Drawing.Point(110, 15);
            this.aKT_PHONETextEdit.Name = "aKT_PHONETextEdit";
            this.aKT_PHONETextEdit.Size = new System.Drawing.Size(259, 20);
            this.aKT_PHONETextEdit.TabIndex = 8;
            this.aKT_PHONETextEdit.Visible = false;
            // 
            // ribbonControl1
            // 
            this.ribbonControl1.ApplicationButtonImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("ribbonControl1.ApplicationButtonImageOptions.Image")));
            // 
            // 
            // 
            this.ribbonControl1.ExpandCollapseItem.Id = 0;
            this.ribbonControl1.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.ribbonControl1.ExpandCollapseItem,
            this.ribbonControl1.SearchEditItem,
            this.b_exit,
            this.b_send,
            this.b_admin});
            this.ribbonControl1.Location = new System.Drawing.Point(0, 0);
            this.ribbonControl1.MaxItemId = 5;
            this.ribbonControl1.Name = "ribbonControl1";
            this.ribbonControl1.Pages.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPage[] {
            this.ribbonPage1});
            this.ribbonControl1.RibbonStyle = DevExpress.XtraBars.Ribbon.RibbonControlStyle.Office2007;
            this.ribbonControl1.ShowPageHeadersMode = DevExpress.XtraBars.Ribbon.ShowPageHeadersMode.Show;
            this.ribbonControl1.Size = new System.Drawing.Size(800, 158);
            this.ribbonControl1.ToolbarLocation = DevExpress.XtraBars.Ribbon.RibbonQuickAccessToolbarLocation.Hidden;
            this.ribbonControl1.Click += new System.EventHandler(this.ribbonControl1_Click);
            // 
            // ribbonPage1
            // 
            this.ribbonPage1.Groups.AddRange(new DevExpress.XtraBars.Ribbon.RibbonPageGroup[] {
            this.ribbonPageGroup1});
            this.ribbonPage1.Name = "ribbonPage1";
            this.ribbonPage1.Text = "ribbonPage1";
            // 
            // ribbonPageGroup1
            // 
            this.ribbonPageGroup1.ItemLinks.Add(this.b_exit);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_send);
            this.ribbonPageGroup1.ItemLinks.Add(this.b_admin);
            this.ribbonPageGroup1.Name = "ribbonPageGroup1";
            this.ribbonPageGroup1.Text = "Functions";
            // 
            // b_exit
            // 
            this.b_exit.Caption = "Exit";
            this.b_exit.Id = 2;
            this.b_exit.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_exit.ImageOptions.Image")));
            this.b_exit.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_exit.ImageOptions.LargeImage")));
            this.b_exit.Name = "b_exit";
            this.b_exit.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_exit_ItemClick);
            // 
            // b_send
            // 
            this.b_send.Caption = "Send";
            this.b_send.Id = 3;
            this.b_send.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("b_send.ImageOptions.Image")));
            this.b_send.ImageOptions.LargeImage = ((System.Drawing.Image)(resources.GetObject("b_send.ImageOptions.LargeImage")));
            this.b_send.Name = "b_send";
            this.b_send.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_send_ItemClick);
            // 
            // aKT_MESSAGGIOTextEdit
            // 
            this.aKT_MESSAGGIOTextEdit.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.aKT_TICKETSBindingSource, "AKT_MESSAGGIO", true));
            this.aKT_MESSAGGIOTextEdit.Location = new System.Drawing.Point(104, 205);
            this.aKT_MESSAGGIOTextEdit.Name = "aKT_MESSAGGIOTextEdit";
            this.aKT_MESSAGGIOTextEdit.Size = new System.Drawing.Size(684, 77);
            this.aKT_MESSAGGIOTextEdit.TabIndex = 4;
            // 
            // b_admin
            // 
            this.b_admin.Caption = "Admin";
            this.b_admin.Id = 4;
            this.b_admin.ImageOptions.Image = global::GardeLin.Properties.Resources.solution_16x16;
            this.b_admin.ImageOptions.LargeImage = global::GardeLin.Properties.Resources.solution_32x32;
            this.b_admin.Name = "b_admin";
            this.b_admin.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.b_admin.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.b_admin_ItemClick);
            // 
            // b_file
            // 
            this.b_file.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.b_file.Image = ((System.Drawing.Image)(resources.GetObject("b_file.Image")));
            this.b_file.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.b_file.Name = "b_file";
            this.b_file.Size = new System.Drawing.Size(23, 22);
            this.b_file.Text = "toolStripButton1";
            this.b_file.Click += new System.EventHandler(this.b_file_Click);
            // 
            // t_id
            // 
            this.t_id.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.aKT_TICKETSBindingSource, "AKT_ID", true));
            this.t_id.Location = new System.Drawing.Point(388, 15);
            this.t_id.Name = "t_id";
            this.t_id.Size = new System.Drawing.Size(102, 20);
            this.t_id.TabIndex = 10;
            // 
            // d_data
            // 
            this.d_data.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this.aKT_TICKETSBindingSource, "AKT_DATA", true));
            this.d_data.EditValue = null;
            this.d_data.Location = new System.Drawing.Point(496, 15);
            this.d_data.Name = "d_data";
            this.d_data.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.d_data.Properties.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.d_data.Properties.DisplayFormat.FormatString = "";
            this.d_data.Properties.EditFormat.FormatString = "";
            this.d_data.Properties.MaskSettings.Set("mask", "");
            this.d_data.Size = new System.Drawing.Size(250, 20);
            this.d_data.TabIndex = 12;
            // 
            // p_admin
            // 
            this.p_admin.Controls.Add(this.aKT_PHONETextEdit);
            this.p_admin.Controls.Add(this.t_id);
            this.p_admin.Controls.Add(this.d_data);
            this.p_admin.Controls.Add(aKT_PHONELabel);
            this.p_admin.Location = new System.Drawing.Point(15, 314);
            this.p_admin.Name = "p_admin";
            this.p_admin.Size = new System.Drawing.Size(761, 44);
            this.p_admin.TabIndex = 13;
            this.p_admin.Visible = false;
            // 
            // F_Ticket
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 366);
            this.Controls.Add(this.p_admin);
            this.Controls.Add(aKT_MAILLabel);
            this.Controls.Add(this.aKT_MAILTextEdit);
            this.Controls.Add(aKT_MESSAGGIOLabel);
            this.Controls.Add(aKT_OGGETTOLabel);
            this.Controls.Add(this.aKT_OGGETTOTextEdit);
            this.Controls.Add(this.aKT_TICKETSBindingNavigator);
            this.Controls.Add(this.aKT_MESSAGGIOTextEdit);
            this.Controls.Add(this.ribbonControl1);
            this.Name = "F_Ticket";
            this.Ribbon = this.ribbonControl1;
            this.Text = "Ticket";
            this.Load += new System.EventHandler(this.F_Ticket_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dS_SOLMEREN)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_TICKETSBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_TICKETSBindingNavigator)).EndInit();
            this.aKT_TICKETSBindingNavigator.ResumeLayout(false);
            this.aKT_TICKETSBindingNavigator.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_OGGETTOTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_MAILTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_PHONETextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ribbonControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.aKT_MESSAGGIOTextEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_id.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_data.Properties.CalendarTimeProperties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.d_data.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_admin)).EndInit();
            this.p_admin.ResumeLayout(false);
            this.p_admin.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
    }
}
