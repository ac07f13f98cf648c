using System;
using System.Windows.Forms;

namespace GardeLin
{
    /// <summary>
    /// Lists the files whose transfer failed (copz.ElencoFilesNonTrasferiti), as F_Sync's b_errori opens it.
    /// </summary>
    public class FE_Errori : Form
    {
        public COpzioni copz;
        private DevExpress.XtraGrid.GridControl gc_errori;
        private DevExpress.XtraGrid.Views.Grid.GridView gv_errori;

        public FE_Errori()
        {
            InitializeComponent();
        }

        private void FE_Errori_Load(object sender, EventArgs e)
        {
            // copz must be set before the form is shown, because Load reads it.
            gc_errori.DataSource = copz.ElencoFilesNonTrasferiti();
            // Columns are sized after the rows are bound, so the widths fit the data.
            gv_errori.BestFitColumns(true);
        }

        private void InitializeComponent()
        {
            this.gc_errori = new DevExpress.XtraGrid.GridControl();
            this.gv_errori = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.gc_errori)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_errori)).BeginInit();
            this.SuspendLayout();
            // 
            // gc_errori
            // 
            this.gc_errori.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gc_errori.MainView = this.gv_errori;
            this.gc_errori.Name = "gc_errori";
            this.gc_errori.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gv_errori});
            // 
            // gv_errori
            // 
            this.gv_errori.GridControl = this.gc_errori;
            this.gv_errori.Name = "gv_errori";
            this.gv_errori.OptionsBehavior.Editable = false;
            this.gv_errori.OptionsView.EnableAppearanceOddRow = true;
            this.gv_errori.OptionsView.ShowGroupPanel = false;
            // 
            // FE_Errori
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.Controls.Add(this.gc_errori);
            this.Name = "FE_Errori";
            this.Text = "Files not transferred";
            this.Load += new System.EventHandler(this.FE_Errori_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gc_errori)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gv_errori)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
