namespace GardeLin
{
    partial class F_ModificaLoc
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(F_ModificaLoc));
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.t_zalvilix = new DevExpress.XtraEditors.TextEdit();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.t_user = new DevExpress.XtraEditors.TextEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.t_psw = new DevExpress.XtraEditors.TextEdit();
            this.sb_test = new DevExpress.XtraEditors.SimpleButton();
            this.sb_api = new DevExpress.XtraEditors.SimpleButton();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.l_msg = new DevExpress.XtraEditors.LabelControl();
            this.gc_par = new DevExpress.XtraEditors.GroupControl();
            this.sb_cancel = new DevExpress.XtraEditors.SimpleButton();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.sb_update = new DevExpress.XtraEditors.SimpleButton();
            this.l_ml = new DevExpress.XtraEditors.LabelControl();
            this.marpb = new DevExpress.XtraEditors.MarqueeProgressBarControl();
            this.p_icona = new DevExpress.XtraEditors.PictureEdit();
            ((System.ComponentModel.ISupportInitialize)(this.t_zalvilix.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_user.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_psw.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gc_par)).BeginInit();
            this.gc_par.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.marpb.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_icona.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl4
            // 
            this.labelControl4.Location = new System.Drawing.Point(18, 51);
            this.labelControl4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(89, 19);
            this.labelControl4.TabIndex = 9;
            this.labelControl4.Text = "URL Zalvilix";
            this.labelControl4.Visible = false;
            // 
            // t_zalvilix
            // 
            this.t_zalvilix.Location = new System.Drawing.Point(164, 48);
            this.t_zalvilix.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.t_zalvilix.Name = "t_zalvilix";
            this.t_zalvilix.Size = new System.Drawing.Size(578, 26);
            this.t_zalvilix.TabIndex = 8;
            this.t_zalvilix.Visible = false;
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(18, 91);
            this.labelControl2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(71, 19);
            this.labelControl2.TabIndex = 11;
            this.labelControl2.Text = "Username";
            // 
            // t_user
            // 
            this.t_user.Location = new System.Drawing.Point(164, 88);
            this.t_user.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.t_user.Name = "t_user";
            this.t_user.Size = new System.Drawing.Size(243, 26);
            this.t_user.TabIndex = 10;
            // 
            // labelControl3
            // 
            this.labelControl3.Location = new System.Drawing.Point(18, 131);
            this.labelControl3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(67, 19);
            this.labelControl3.TabIndex = 13;
            this.labelControl3.Text = "Password";
            // 
            // t_psw
            // 
            this.t_psw.Location = new System.Drawing.Point(164, 128);
            this.t_psw.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.t_psw.Name = "t_psw";
            this.t_psw.Properties.PasswordChar = '*';
            this.t_psw.Size = new System.Drawing.Size(243, 26);
            this.t_psw.TabIndex = 12;
            // 
            // sb_test
            // 
            this.sb_test.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("sb_test.ImageOptions.Image")));
            this.sb_test.Location = new System.Drawing.Point(610, 92);
            this.sb_test.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.sb_test.Name = "sb_test";
            this.sb_test.Size = new System.Drawing.Size(130, 66);
            this.sb_test.TabIndex = 14;
            this.sb_test.Text = "Salva";
            this.sb_test.Click += new System.EventHandler(this.sb_test_Click);
            // 
            // sb_api
            // 
            this.sb_api.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.sb_api.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("sb_api.ImageOptions.Image")));
            this.sb_api.Location = new System.Drawing.Point(316, 157);
            this.sb_api.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.sb_api.Name = "sb_api";
            this.sb_api.Size = new System.Drawing.Size(346, 66);
            this.sb_api.TabIndex = 15;
            this.sb_api.Text = "Accesso effettuato con";
            this.sb_api.Click += new System.EventHandler(this.sb_api_Click);
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // l_msg
            // 
            this.l_msg.Appearance.Font = new System.Drawing.Font("Tahoma", 12F);
            this.l_msg.Appearance.ForeColor = System.Drawing.Color.Black;
            this.l_msg.Appearance.Options.UseFont = true;
            this.l_msg.Appearance.Options.UseForeColor = true;
            this.l_msg.Appearance.Options.UseTextOptions = true;
            this.l_msg.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.l_msg.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.l_msg.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.l_msg.Location = new System.Drawing.Point(2, 106);
            this.l_msg.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.l_msg.Name = "l_msg";
            this.l_msg.Size = new System.Drawing.Size(962, 38);
            this.l_msg.TabIndex = 16;
            this.l_msg.Text = "...";
            // 
            // gc_par
            // 
            this.gc_par.Appearance.BorderColor = System.Drawing.Color.CornflowerBlue;
            this.gc_par.Appearance.Options.UseBorderColor = true;
            this.gc_par.Controls.Add(this.sb_cancel);
            this.gc_par.Controls.Add(this.t_zalvilix);
            this.gc_par.Controls.Add(this.labelControl4);
            this.gc_par.Controls.Add(this.t_psw);
            this.gc_par.Controls.Add(this.t_user);
            this.gc_par.Controls.Add(this.labelControl3);
            this.gc_par.Controls.Add(this.sb_test);
            this.gc_par.Controls.Add(this.labelControl2);
            this.gc_par.Location = new System.Drawing.Point(6, 20);
            this.gc_par.Name = "gc_par";
            this.gc_par.Size = new System.Drawing.Size(970, 222);
            this.gc_par.TabIndex = 18;
            this.gc_par.Text = "Inserire account Zalvilix";
            this.gc_par.Visible = false;
            // 
            // sb_cancel
            // 
            this.sb_cancel.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("sb_cancel.ImageOptions.Image")));
            this.sb_cancel.Location = new System.Drawing.Point(472, 91);
            this.sb_cancel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.sb_cancel.Name = "sb_cancel";
            this.sb_cancel.Size = new System.Drawing.Size(130, 66);
            this.sb_cancel.TabIndex = 15;
            this.sb_cancel.Text = "Annulla";
            this.sb_cancel.Click += new System.EventHandler(this.sb_cancel_Click);
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this.gc_par);
            this.panelControl1.Controls.Add(this.sb_update);
            this.panelControl1.Controls.Add(this.sb_api);
            this.panelControl1.Controls.Add(this.l_ml);
            this.panelControl1.Controls.Add(this.marpb);
            this.panelControl1.Controls.Add(this.p_icona);
            this.panelControl1.Controls.Add(this.l_msg);
            this.panelControl1.Location = new System.Drawing.Point(8, 17);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(968, 291);
            this.panelControl1.TabIndex = 19;
            // 
            // sb_update
            // 
            this.sb_update.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("sb_update.ImageOptions.Image")));
            this.sb_update.Location = new System.Drawing.Point(832, 7);
            this.sb_update.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.sb_update.Name = "sb_update";
            this.sb_update.Size = new System.Drawing.Size(130, 66);
            this.sb_update.TabIndex = 16;
            this.sb_update.Text = "Aggiorna";
            this.sb_update.Visible = false;
            this.sb_update.Click += new System.EventHandler(this.sb_update_Click);
            // 
            // l_ml
            // 
            this.l_ml.Appearance.Font = new System.Drawing.Font("Tahoma", 12F);
            this.l_ml.Appearance.ForeColor = System.Drawing.Color.Black;
            this.l_ml.Appearance.Options.UseFont = true;
            this.l_ml.Appearance.Options.UseForeColor = true;
            this.l_ml.Appearance.Options.UseTextOptions = true;
            this.l_ml.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.l_ml.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.l_ml.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.l_ml.Location = new System.Drawing.Point(6, 232);
            this.l_ml.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.l_ml.Name = "l_ml";
            this.l_ml.Size = new System.Drawing.Size(962, 38);
            this.l_ml.TabIndex = 19;
            this.l_ml.Text = "...";
            this.l_ml.Visible = false;
            // 
            // marpb
            // 
            this.marpb.EditValue = "";
            this.marpb.Location = new System.Drawing.Point(358, 100);
            this.marpb.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.marpb.Name = "marpb";
            this.marpb.Properties.ProgressAnimationMode = DevExpress.Utils.Drawing.ProgressAnimationMode.Cycle;
            this.marpb.Properties.ShowTitle = true;
            this.marpb.Size = new System.Drawing.Size(262, 48);
            this.marpb.TabIndex = 18;
            // 
            // p_icona
            // 
            this.p_icona.EditValue = global::GardeLin.Properties.Resources.icon_dorsato_zalvilix;
            this.p_icona.Location = new System.Drawing.Point(440, 20);
            this.p_icona.Name = "p_icona";
            this.p_icona.Properties.ShowCameraMenuItem = DevExpress.XtraEditors.Controls.CameraMenuItemVisibility.Auto;
            this.p_icona.Properties.SizeMode = DevExpress.XtraEditors.Controls.PictureSizeMode.Stretch;
            this.p_icona.Size = new System.Drawing.Size(76, 72);
            this.p_icona.TabIndex = 17;
            // 
            // F_ModificaLoc
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(992, 320);
            this.Controls.Add(this.panelControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "F_ModificaLoc";
            this.Text = "DORSATO Zalvilix";
            this.Load += new System.EventHandler(this.F_ModificaLoc_Load);
            ((System.ComponentModel.ISupportInitialize)(this.t_zalvilix.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_user.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.t_psw.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gc_par)).EndInit();
            this.gc_par.ResumeLayout(false);
            this.gc_par.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.marpb.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.p_icona.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.TextEdit t_zalvilix;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.TextEdit t_user;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.TextEdit t_psw;
        private DevExpress.XtraEditors.SimpleButton sb_test;
        private DevExpress.XtraEditors.SimpleButton sb_api;
        private System.Windows.Forms.Timer timer1;
        private DevExpress.XtraEditors.LabelControl l_msg;
        private DevExpress.XtraEditors.GroupControl gc_par;
        private DevExpress.XtraEditors.SimpleButton sb_cancel;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PictureEdit p_icona;
        private DevExpress.XtraEditors.MarqueeProgressBarControl marpb;
        private DevExpress.XtraEditors.LabelControl l_ml;
        private DevExpress.XtraEditors.SimpleButton sb_update;
    }
}
