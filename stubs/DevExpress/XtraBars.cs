// Stand-in for DevExpress (a commercial WinForms suite that no registry serves): bar items, the
// popup menu and the ribbon, built on a WinForms ToolStrip and ContextMenuStrip. A bar item shows
// as a button (or a label, for a static item) with its Caption and image wherever it is linked,
// follows its Visibility and Enabled there, and raises ItemClick when clicked.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never }
    public enum BarItemPaintStyle { Standard, CaptionGlyph }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    public abstract class BarItem : Component
    {
        string caption = "";
        BarItemVisibility visibility;
        bool enabled = true;
        // The WinForms items that show this bar item (in ribbons and popup menus).
        readonly Dictionary<ToolStripItem, bool> views = new Dictionary<ToolStripItem, bool>();

        protected BarItem()
        {
            ImageOptions = new ImageOptions();
            ImageOptions.Changed += (s, e) => Refresh();
        }

        public string Caption { get { return caption; } set { caption = value ?? ""; Refresh(); } }
        public BarItemVisibility Visibility { get { return visibility; } set { visibility = value; Refresh(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; Refresh(); } }
        public int Id { get; set; }
        public string Name { get; set; }
        public string SearchTags { get; set; }
        public ImageOptions ImageOptions { get; private set; }

        public event ItemClickEventHandler ItemClick;

        /// <summary>Clicks the item as a user would.</summary>
        public void PerformClick()
        {
            if (enabled)
                ItemClick?.Invoke(this, new ItemClickEventArgs(this));
        }

        /// <summary>A WinForms item showing this one, large (ribbon) or small (menu).</summary>
        internal ToolStripItem CreateView(bool large, bool menu)
        {
            ToolStripItem v;
            if (this is BarStaticItem)
                v = new ToolStripLabel();
            else if (menu)
                v = new ToolStripMenuItem();
            else
                v = new ToolStripButton();
            v.Tag = this;
            v.Name = Name;
            v.Click += (s, e) => PerformClick();
            if (!menu)
            {
                v.TextImageRelation = large ? TextImageRelation.ImageAboveText : TextImageRelation.ImageBeforeText;
                v.ImageScaling = ToolStripItemImageScaling.None;
            }
            views.Add(v, large);
            Apply(v);
            return v;
        }

        internal void RemoveView(ToolStripItem v) { views.Remove(v); }

        void Refresh()
        {
            foreach (ToolStripItem v in views.Keys)
                Apply(v);
        }

        void Apply(ToolStripItem v)
        {
            v.Text = caption;
            v.Image = views[v] ? (ImageOptions.LargeImage ?? ImageOptions.Image) : ImageOptions.Image;
            v.Visible = visibility != BarItemVisibility.Never;
            v.Enabled = enabled;
        }
    }

    public class BarButtonItem : BarItem
    {
    }

    public class BarStaticItem : BarItem
    {
        public BarItemPaintStyle PaintStyle { get; set; }
    }

    /// <summary>The items linked to a ribbon group or a popup menu, in order.</summary>
    public class BarItemLinkCollection : Collection<BarItem>
    {
        readonly Action changed;
        internal BarItemLinkCollection(Action changed) { this.changed = changed; }
        protected override void InsertItem(int index, BarItem item) { base.InsertItem(index, item); changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); changed(); }
        protected override void ClearItems() { base.ClearItems(); changed(); }
    }

    public class BarItems : Collection<BarItem>
    {
        public void AddRange(BarItem[] items) { foreach (BarItem i in items) Add(i); }
    }

    /// <summary>A context menu of its linked items, shown by ShowPopup.</summary>
    public class PopupMenu : Component, ISupportInitialize
    {
        readonly ContextMenuStrip menu = new ContextMenuStrip();

        public PopupMenu(IContainer container)
        {
            ItemLinks = new BarItemLinkCollection(Rebuild);
            container.Add(this);
        }

        public BarItemLinkCollection ItemLinks { get; private set; }
        public string Name { get; set; }
        public RibbonControl Ribbon { get; set; }

        public void ShowPopup(Point p) { menu.Show(p); }

        void Rebuild() { RibbonControl.Fill(menu, new[] { ItemLinks }, false, true); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) menu.Dispose();
            base.Dispose(disposing);
        }
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}

namespace DevExpress.XtraBars.Ribbon
{
    public enum RibbonControlStyle { Office2007, Office2013 }
    public enum ShowPageHeadersMode { Show }
    public enum RibbonQuickAccessToolbarLocation { Hidden }

    /// <summary>A Form that shows its Ribbon docked at the top.</summary>
    public class RibbonForm : Form
    {
        RibbonControl ribbon;

        public RibbonForm()
        {
            IconOptions = new ImageOptions();
            IconOptions.Changed += (s, e) =>
            {
                if (IconOptions.Image != null)
                    Icon = Icon.FromHandle(new Bitmap(IconOptions.Image).GetHicon());
            };
        }

        public ImageOptions IconOptions { get; private set; }

        public RibbonControl Ribbon
        {
            get { return ribbon; }
            set
            {
                ribbon = value;
                if (ribbon != null && ribbon.Parent != this)
                    Controls.Add(ribbon);
            }
        }
    }

    public class RibbonPageGroup : Component
    {
        internal RibbonPage Page;
        public RibbonPageGroup() { ItemLinks = new BarItemLinkCollection(() => Page?.Changed()); }
        public BarItemLinkCollection ItemLinks { get; private set; }
        public string Name { get; set; }
        /// <summary>
        /// This stub never draws Text, while DevExpress shows it as the group caption.
        /// </summary>
        public string Text { get; set; }
    }

    public class RibbonPageGroupCollection : Collection<RibbonPageGroup>
    {
        readonly RibbonPage page;
        internal RibbonPageGroupCollection(RibbonPage page) { this.page = page; }
        public void AddRange(RibbonPageGroup[] groups) { foreach (RibbonPageGroup g in groups) Add(g); }
        /// <summary>
        /// Only insertion rebuilds the ribbon here, for groups as for pages, so a removed or
        /// replaced group or page stays on screen until the next insert; DevExpress updates it at
        /// once.
        /// </summary>
        protected override void InsertItem(int index, RibbonPageGroup item) { base.InsertItem(index, item); item.Page = page; page.Changed(); }
    }

    public class RibbonPage : Component
    {
        internal RibbonControl Ribbon;
        public RibbonPage() { Groups = new RibbonPageGroupCollection(this); }
        public RibbonPageGroupCollection Groups { get; private set; }
        public string Name { get; set; }
        public string Text { get; set; }
        internal void Changed() { Ribbon?.Rebuild(); }
    }

    public class RibbonPageCollection : Collection<RibbonPage>
    {
        readonly RibbonControl ribbon;
        internal RibbonPageCollection(RibbonControl ribbon) { this.ribbon = ribbon; }
        public void AddRange(RibbonPage[] pages) { foreach (RibbonPage p in pages) Add(p); }
        protected override void InsertItem(int index, RibbonPage item) { base.InsertItem(index, item); item.Ribbon = ribbon; ribbon.Rebuild(); }
    }

    /// <summary>
    /// A bar docked at the top of its form: a ToolStrip with one button for each item linked in
    /// the groups of its first page, groups apart by a separator.
    /// </summary>
    public class RibbonControl : Panel, ISupportInitialize
    {
        readonly ToolStrip strip = new ToolStrip();

        public RibbonControl()
        {
            Items = new BarItems();
            Pages = new RibbonPageCollection(this);
            // This stub never links either item to a view, so neither shows, unlike the built-in
            // ribbon items of the same names in DevExpress.
            ExpandCollapseItem = new BarButtonItem();
            SearchEditItem = new BarButtonItem();
            ApplicationButtonImageOptions = new ImageOptions();
            strip.GripStyle = ToolStripGripStyle.Hidden;
            strip.Dock = DockStyle.Fill;
            strip.ImageScalingSize = new Size(32, 32);
            Controls.Add(strip);
            Dock = DockStyle.Top;
            Height = 72;
        }

        public BarItems Items { get; private set; }
        public RibbonPageCollection Pages { get; private set; }
        public BarButtonItem ExpandCollapseItem { get; private set; }
        public BarButtonItem SearchEditItem { get; private set; }
        public ImageOptions ApplicationButtonImageOptions { get; private set; }
        public int MaxItemId { get; set; }
        /// <summary>
        /// These three settings are only stored here, while DevExpress changes how the ribbon is
        /// drawn by them.
        /// </summary>
        public RibbonControlStyle RibbonStyle { get; set; }
        public ShowPageHeadersMode ShowPageHeadersMode { get; set; }
        public RibbonQuickAccessToolbarLocation ToolbarLocation { get; set; }

        internal void Rebuild()
        {
            var links = new List<BarItemLinkCollection>();
            if (Pages.Count > 0)
                foreach (RibbonPageGroup g in Pages[0].Groups)
                    links.Add(g.ItemLinks);
            Fill(strip, links, true, false);
        }

        /// <summary>Replaces the items of a strip with views of the linked bar items.</summary>
        internal static void Fill(ToolStrip strip, IEnumerable<BarItemLinkCollection> groups, bool large, bool menu)
        {
            foreach (ToolStripItem old in strip.Items)
                if (old.Tag is BarItem)
                    ((BarItem)old.Tag).RemoveView(old);
            strip.Items.Clear();
            foreach (BarItemLinkCollection links in groups)
            {
                if (strip.Items.Count > 0)
                    strip.Items.Add(new ToolStripSeparator());
                foreach (BarItem item in links)
                {
                    ToolStripItem v = item.CreateView(large, menu);
                    strip.Items.Add(v);
                }
            }
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
