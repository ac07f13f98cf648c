// Stand-in for DevExpress (a commercial WinForms suite that no registry serves): the editors,
// each built on the WinForms control it stands for (TextEdit on a TextBox, LabelControl on a
// Label, SimpleButton on a Button, ...). An editor's EditValue is its value, Text its display.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode { Default, None }

    public static class XtraMessageBox
    {
        /// <summary>
        /// Shows a plain WinForms MessageBox here, unlike DevExpress, whose XtraMessageBox draws a
        /// skinned dialog of its own.
        /// </summary>
        public static DialogResult Show(string text) { return MessageBox.Show(text); }
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    /// <summary>A TextBox whose EditValue follows its text (bindable as "EditValue").</summary>
    public class TextEdit : TextBox
    {
        object editValue;
        bool showing;
        readonly RepositoryItemTextEdit properties;

        public TextEdit()
        {
            properties = CreateProperties();
            properties.Owner = this;
        }

        internal virtual RepositoryItemTextEdit CreateProperties() { return new RepositoryItemTextEdit(); }

        public RepositoryItemTextEdit Properties { get { return properties; } }
        public object MenuManager { get; set; }

        public event EventHandler EditValueChanged;

        [Bindable(true)]
        public object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value))
                    return;
                editValue = value;
                showing = true;
                Text = value == null || value is DBNull ? "" : Display(value);
                showing = false;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal virtual string Display(object value) { return Convert.ToString(value); }
        internal virtual object Parse(string text) { return text; }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (showing)
                return;
            object v = Parse(Text);
            if (Equals(editValue, v))
                return;
            editValue = v;
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class MemoEdit : TextEdit
    {
        public MemoEdit()
        {
            Multiline = true;
            AcceptsReturn = true;
            ScrollBars = ScrollBars.Vertical;
        }
    }

    /// <summary>A date field: EditValue and DateTime hold the date, the text shows it.</summary>
    public class DateEdit : TextEdit
    {
        internal override RepositoryItemTextEdit CreateProperties() { return new RepositoryItemDateEdit(); }

        public new RepositoryItemDateEdit Properties { get { return (RepositoryItemDateEdit)base.Properties; } }

        public DateTime DateTime
        {
            get { return EditValue is DateTime ? (DateTime)EditValue : DateTime.MinValue; }
            set { EditValue = value; }
        }

        internal override string Display(object value)
        {
            string f = Properties.DisplayFormat.FormatString;
            return value is DateTime ? ((DateTime)value).ToString(f == "" ? "d" : f) : Convert.ToString(value);
        }

        internal override object Parse(string text)
        {
            DateTime d;
            if (text.Trim() == "")
                return null;
            return DateTime.TryParse(text, out d) ? d : EditValue;
        }
    }

    /// <summary>A Label that sizes itself to its text unless AutoSizeMode is None.</summary>
    public class LabelControl : Label
    {
        LabelAutoSizeMode autoSizeMode;

        public LabelControl()
        {
            AutoSize = true;
            Appearance = new AppearanceObject();
            Appearance.Changed += (s, e) =>
            {
                if (Appearance.Font != null) Font = Appearance.Font;
                if (!Appearance.ForeColor.IsEmpty) ForeColor = Appearance.ForeColor;
                TextAlign = Appearance.TextOptions.Alignment;
            };
        }

        public AppearanceObject Appearance { get; private set; }

        public LabelAutoSizeMode AutoSizeMode
        {
            get { return autoSizeMode; }
            set { autoSizeMode = value; AutoSize = value != LabelAutoSizeMode.None; }
        }
    }

    public class CheckEdit : CheckBox
    {
        public CheckEdit()
        {
            Properties = new RepositoryItemCheckEdit();
            Properties.Owner = this;
        }

        public RepositoryItemCheckEdit Properties { get; private set; }
        public object MenuManager { get; set; }
    }

    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            TextImageRelation = TextImageRelation.ImageBeforeText;
            ImageOptions = new ImageOptions();
            ImageOptions.Changed += (s, e) => Image = ImageOptions.Image;
        }

        public ImageOptions ImageOptions { get; private set; }
    }

    public class GroupControl : GroupBox, ISupportInitialize
    {
        public GroupControl() { Appearance = new AppearanceObject(); }
        public AppearanceObject Appearance { get; private set; }

        /// <summary>Docks the children once shown: Mono drops a layout left pending by ResumeLayout(false).</summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            PerformLayout();
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl() { BorderStyle = BorderStyle.FixedSingle; }

        /// <summary>Docks the children once shown: Mono drops a layout left pending by ResumeLayout(false).</summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            PerformLayout();
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A PictureBox whose EditValue is its Image.</summary>
    public class PictureEdit : PictureBox
    {
        public PictureEdit()
        {
            Properties = new RepositoryItemPictureEdit();
            Properties.Owner = this;
        }

        public RepositoryItemPictureEdit Properties { get; private set; }

        public object EditValue
        {
            get { return Image; }
            set { Image = value as Image; }
        }
    }

    /// <summary>A marquee ProgressBar with its Text shown above it as a title.</summary>
    public class MarqueeProgressBarControl : Panel
    {
        readonly Label title = new Label();
        readonly ProgressBar bar = new ProgressBar();

        public MarqueeProgressBarControl()
        {
            Properties = new RepositoryItemMarqueeProgressBar();
            Properties.Owner = this;
            title.Dock = DockStyle.Top;
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.Visible = false;
            bar.Dock = DockStyle.Fill;
            bar.Style = ProgressBarStyle.Marquee;
            Controls.Add(bar);
            Controls.Add(title);
        }

        public RepositoryItemMarqueeProgressBar Properties { get; private set; }

        public object EditValue
        {
            get { return Text; }
            set { Text = Convert.ToString(value); }
        }

        public override string Text
        {
            get { return title.Text; }
            set { title.Text = value; }
        }

        internal void ShowTitle(bool show) { title.Visible = show; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo }
    public enum CameraMenuItemVisibility { Auto }
    public enum PictureSizeMode { Clip, Stretch }

    /// <summary>A button of an editor; the stand-in's date field is typed in and shows none.</summary>
    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public ButtonPredefines Kind { get; private set; }
    }

    public class EditorButtonCollection : System.Collections.ObjectModel.Collection<EditorButton>
    {
        public void AddRange(EditorButton[] buttons) { foreach (EditorButton b in buttons) Add(b); }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>The settings of an editor; those that change how it works are applied to it.</summary>
    public class RepositoryItem : ISupportInitialize
    {
        public string Name { get; set; }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        internal TextEdit Owner;
        char passwordChar;
        public RepositoryItemTextEdit()
        {
            DisplayFormat = new FormatInfo();
            EditFormat = new FormatInfo();
            MaskSettings = new MaskSettings();
        }
        /// <summary>Shown for each character, in the editor and in a grid column that uses these settings.</summary>
        public char PasswordChar { get { return passwordChar; } set { passwordChar = value; if (Owner != null) Owner.PasswordChar = value; } }
        /// <summary>
        /// This and AllowFocused read and write the owning editor, so settings that no editor owns
        /// throw NullReferenceException here. A grid column's ColumnEdit is such a case. In
        /// DevExpress a repository item keeps these values itself. PasswordChar below is the
        /// exception, since it checks for an owner.
        /// </summary>
        public bool ReadOnly { get { return Owner.ReadOnly; } set { Owner.ReadOnly = value; } }
        public bool AllowFocused { get { return Owner.TabStop; } set { Owner.TabStop = value; } }
        public FormatInfo DisplayFormat { get; private set; }
        public FormatInfo EditFormat { get; private set; }
        public MaskSettings MaskSettings { get; private set; }
    }

    /// <summary>Input mask settings; the stand-in applies no mask.</summary>
    public class MaskSettings
    {
        public void Set(string name, object value) { }
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit() { Buttons = new EditorButtonCollection(); }
        public EditorButtonCollection Buttons { get; private set; }
    }

    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemDateEdit() { CalendarTimeProperties = new RepositoryItemButtonEdit(); }
        public RepositoryItemButtonEdit CalendarTimeProperties { get; private set; }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        internal CheckEdit Owner;
        /// <summary>The text beside the box.</summary>
        public string Caption { get { return Owner.Text; } set { Owner.Text = value; } }
    }

    public class RepositoryItemPictureEdit : RepositoryItem
    {
        internal PictureEdit Owner;
        PictureSizeMode sizeMode;
        public CameraMenuItemVisibility ShowCameraMenuItem { get; set; }
        public PictureSizeMode SizeMode
        {
            get { return sizeMode; }
            set
            {
                sizeMode = value;
                Owner.SizeMode = value == PictureSizeMode.Stretch ? PictureBoxSizeMode.StretchImage : PictureBoxSizeMode.Normal;
            }
        }
    }

    public class RepositoryItemMarqueeProgressBar : RepositoryItem
    {
        internal MarqueeProgressBarControl Owner;
        bool showTitle;
        public Utils.Drawing.ProgressAnimationMode ProgressAnimationMode { get; set; }
        public bool ShowTitle { get { return showTitle; } set { showTitle = value; Owner.ShowTitle(value); } }
    }
}
