// Stand-in for DevExpress (a commercial WinForms suite that no registry serves): the grid, built on
// a WinForms DataGridView. The GridControl shows its DataSource (DataTable, DataView,
// BindingSource, ...) with one column per field; its GridView reads and writes the rows' fields and
// sets the columns' caption, visibility, order and format. A row handle is the row's index.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        BaseView mainView;

        public GridControl()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            BackgroundColor = SystemColors.Window;
            ViewCollection = new List<BaseView>();
            RepositoryItems = new List<RepositoryItem>();
        }

        public BaseView MainView
        {
            get { return mainView; }
            set { mainView = value; if (value != null) value.GridControl = this; }
        }
        public object MenuManager { get; set; }
        public List<BaseView> ViewCollection { get; private set; }
        public List<RepositoryItem> RepositoryItems { get; private set; }

        /// <summary>The text settings of a column's ColumnEdit, if it has some.</summary>
        RepositoryItemTextEdit Edit(int column)
        {
            GridView v = mainView as GridView;
            GridColumn c = v == null || column < 0 ? null : v.Columns.Find(x => x.Column.Index == column);
            return c == null ? null : c.ColumnEdit as RepositoryItemTextEdit;
        }

        /// <summary>A column whose ColumnEdit has a PasswordChar shows that character for each one of the text.</summary>
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            RepositoryItemTextEdit r = Edit(e.ColumnIndex);
            if (r != null && r.PasswordChar != '\0' && e.Value != null)
            {
                e.Value = new string(r.PasswordChar, Convert.ToString(e.Value).Length);
                e.FormattingApplied = true;
            }
        }

        protected override void OnEditingControlShowing(DataGridViewEditingControlShowingEventArgs e)
        {
            base.OnEditingControlShowing(e);
            RepositoryItemTextEdit r = Edit(CurrentCell == null ? -1 : CurrentCell.ColumnIndex);
            TextBox t = e.Control as TextBox;
            if (t != null)
                t.PasswordChar = r == null ? '\0' : r.PasswordChar;
        }

        /// <summary>A new data source gets one column per field, as long as there are none.</summary>
        protected override void OnDataSourceChanged(EventArgs e)
        {
            if (Columns.Count == 0 && DataSource != null)
            {
                foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(DataSource))
                {
                    var c = new DataGridViewTextBoxColumn();
                    c.Name = pd.Name;
                    c.DataPropertyName = pd.Name;
                    c.HeaderText = pd.Name;
                    c.ValueType = pd.PropertyType;
                    Columns.Add(c);
                }
                (mainView as GridView)?.Columns.Load(this);
            }
            base.OnDataSourceChanged(e);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>A column of the grid, standing for one DataGridView column.</summary>
    public class GridColumn
    {
        internal readonly DataGridViewColumn Column;
        readonly GridColumnCollection owner;
        int maxWidth;

        internal GridColumn(DataGridViewColumn column, GridColumnCollection owner)
        {
            Column = column;
            this.owner = owner;
            DisplayFormat = new FormatInfo();
            DisplayFormat.Changed += (s, e) => Column.DefaultCellStyle.Format = DisplayFormat.Effective;
            AppearanceCell = new AppearanceObject();
            AppearanceCell.Changed += (s, e) =>
                Column.DefaultCellStyle.Alignment = (DataGridViewContentAlignment)(1 << (4 + AppearanceCell.TextOptions.Column));
        }

        public string FieldName { get { return Column.DataPropertyName; } }
        public string Caption { get { return Column.HeaderText; } set { Column.HeaderText = value; } }
        public bool Visible { get { return Column.Visible; } set { Column.Visible = value; } }
        public FormatInfo DisplayFormat { get; private set; }
        public AppearanceObject AppearanceCell { get; private set; }
        public RepositoryItem ColumnEdit { get; set; }

        public int MaxWidth
        {
            get { return maxWidth; }
            set { maxWidth = value; FitWidth(); }
        }

        internal void FitWidth()
        {
            if (maxWidth > 0 && Column.Width > maxWidth)
                Column.Width = maxWidth;
        }

        /// <summary>The place among the visible columns, -1 when hidden; setting it moves the column there.</summary>
        public int VisibleIndex
        {
            get { return Visible ? owner.Shown().IndexOf(this) : -1; }
            set
            {
                Visible = value >= 0;
                if (value < 0)
                    return;
                List<GridColumn> order = owner.Shown();
                order.Remove(this);
                order.Insert(Math.Min(value, order.Count), this);
                order.AddRange(owner.Where(c => !c.Visible));
                // The grid's columns are put in this order too: Mono's DataGridView sorts equal
                // display indexes by their place in the collection.
                DataGridViewColumnCollection cols = Column.DataGridView.Columns;
                for (int i = 0; i < order.Count; i++)
                    if (order[i].Column.Index != i)
                    {
                        cols.Remove(order[i].Column);
                        cols.Insert(i, order[i].Column);
                    }
                for (int i = 0; i < order.Count; i++)
                    order[i].Column.DisplayIndex = i;
            }
        }
    }

    public class GridColumnCollection : List<GridColumn>
    {
        /// <summary>The column of a field, or null.</summary>
        public GridColumn this[string fieldName] { get { return Find(c => c.FieldName == fieldName); } }

        internal void Load(DataGridView grid)
        {
            Clear();
            foreach (DataGridViewColumn c in grid.Columns)
                Add(new GridColumn(c, this));
        }

        internal List<GridColumn> Shown()
        {
            return this.Where(c => c.Visible).OrderBy(c => c.Column.DisplayIndex).ToList();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }
        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }

    public abstract class BaseView : Component, ISupportInitialize
    {
        GridControl grid;

        public string Name { get; set; }

        public GridControl GridControl
        {
            get { return grid; }
            set
            {
                if (grid == value)
                    return;
                grid = value;
                if (grid != null)
                    Attach(grid);
            }
        }

        internal abstract void Attach(GridControl grid);

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptionsBehavior
    {
        internal Action Changed;
        bool editable = true;
        public bool Editable { get { return editable; } set { editable = value; Changed?.Invoke(); } }
    }

    public class GridOptionsView
    {
        internal Action Changed;
        bool oddRow;
        public bool EnableAppearanceOddRow { get { return oddRow; } set { oddRow = value; Changed?.Invoke(); } }
        /// <summary>
        /// This is only stored, and no group panel is drawn here. DevExpress shows a group panel
        /// above the grid, and it does so by default.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
    }

    /// <summary>The rows and columns of a GridControl.</summary>
    public class GridView : BaseView
    {
        /// <summary>The handle that no row has.</summary>
        const int InvalidRowHandle = int.MinValue;
        int lastFocused = InvalidRowHandle;

        public GridView()
        {
            Columns = new GridColumnCollection();
            OptionsBehavior = new GridOptionsBehavior { Changed = Apply };
            OptionsView = new GridOptionsView { Changed = Apply };
        }

        public GridColumnCollection Columns { get; private set; }
        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsView OptionsView { get; private set; }

        public event FocusedRowChangedEventHandler FocusedRowChanged;

        internal override void Attach(GridControl grid)
        {
            Columns.Load(grid);
            grid.CurrentCellChanged += (s, e) =>
            {
                int h = FocusedRowHandle;
                if (h == lastFocused)
                    return;
                int prev = lastFocused;
                lastFocused = h;
                FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(prev, h));
            };
            Apply();
        }

        void Apply()
        {
            if (GridControl == null)
                return;
            GridControl.ReadOnly = !OptionsBehavior.Editable;
            // A fixed WhiteSmoke is used here. DevExpress paints odd rows with the view's own
            // OddRow appearance.
            GridControl.AlternatingRowsDefaultCellStyle.BackColor = OptionsView.EnableAppearanceOddRow ? Color.WhiteSmoke : Color.Empty;
        }

        public int RowCount { get { return GridControl == null ? 0 : GridControl.Rows.Count; } }

        public int FocusedRowHandle
        {
            get
            {
                DataGridViewCell c = GridControl?.CurrentCell;
                return c == null ? InvalidRowHandle : c.RowIndex;
            }
            set
            {
                GridColumn first = Columns.Shown().FirstOrDefault();
                if (value >= 0 && value < RowCount && first != null)
                    GridControl.CurrentCell = GridControl.Rows[value].Cells[first.Column.Index];
            }
        }

        /// <summary>The row of the focused row, for a DataTable or DataView source; otherwise null.</summary>
        public DataRow GetFocusedDataRow()
        {
            int h = FocusedRowHandle;
            DataRowView v = h >= 0 && h < RowCount ? GridControl.Rows[h].DataBoundItem as DataRowView : null;
            return v == null ? null : v.Row;
        }

        /// <summary>Ends the editing of the focused cell, keeping its value.</summary>
        public void CloseEditor()
        {
            GridControl.EndEdit();
        }

        /// <summary>Writes the focused row's edited values into its data source.</summary>
        public void UpdateCurrentRow()
        {
            if (GridControl.DataSource != null && GridControl.BindingContext != null)
                GridControl.BindingContext[GridControl.DataSource, GridControl.DataMember].EndCurrentEdit();
        }

        /// <summary>The value of a field of a row, or null when there is no such row or field.</summary>
        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            object item;
            PropertyDescriptor pd = Field(rowHandle, fieldName, out item);
            return pd == null ? null : pd.GetValue(item);
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            object item;
            PropertyDescriptor pd = Field(rowHandle, fieldName, out item);
            if (pd == null)
                return;
            if (item is DataRowView)
                ((DataRowView)item).Row[fieldName] = value;
            else
                pd.SetValue(item, value);
        }

        PropertyDescriptor Field(int rowHandle, string fieldName, out object item)
        {
            item = null;
            if (rowHandle < 0 || rowHandle >= RowCount)
                return null;
            item = GridControl.Rows[rowHandle].DataBoundItem;
            return item == null ? null : TypeDescriptor.GetProperties(item)[fieldName];
        }

        /// <summary>Widens or narrows the columns to their contents, within their MaxWidth.</summary>
        public void BestFitColumns(bool applyAutoHeight)
        {
            GridControl.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            foreach (GridColumn c in Columns)
                c.FitWidth();
        }
    }
}
