using System;
using System.Windows.Forms;

namespace GardeLin
{
    /// <summary>
    /// Shows every event of the log table, newest first, as F_Sync's b_vislog (after Ctrl+F12) opens it.
    /// </summary>
    public class F_VisLogs : Form
    {
        public COpzioni copz;
        private DevExpress.XtraGrid.GridControl gc_log;
        private DevExpress.XtraGrid.Views.Grid.GridView gv_log;

        public F_VisLogs()
        {
            InitializeComponent();
        }

        private void F_VisLogs_Load(object sender, EventArgs e)
        {
            // copz must be set before the form is shown, since Load reads from it. Rows are
            // ordered by AKL_ID descending.
            gc_log.DataSource = copz.LeggiTabella("SELECT * FROM AKL_LOG ORDER BY AKL_ID DESC");
            gv_log.BestFitColumns(true);
        }

        private void InitializeComponent()
        {
            this.gc_log = new DevExpress.XtraGrid.GridControl();
            this.gv_log = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gc_log)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_log)).BeginInit();
            this.SuspendLayout();
            // 
            // gc_log
            // 
            this.gc_log.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gc_log.MainView = this.gv_log;
            this.gc_log.Name = "gc_log";
            this.gc_log.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gv_log});
            // 
            // gv_log
            // 
            this.gv_log.GridControl = this.gc_log;
            this.gv_log.Name = "gv_log";
            this.gv_log.OptionsBehavior.Editable = false;
            this.gv_log.OptionsView.EnableAppearanceOddRow = true;
            this.gv_log.OptionsView.ShowGroupPanel = false;
            // 
            // F_VisLogs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.Controls.Add(this.gc_log);
            this.Name = "F_VisLogs";
            this.Text = "Log";
            this.Load += new System.EventHandler(this.F_VisLogs_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gc_log)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_log)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
