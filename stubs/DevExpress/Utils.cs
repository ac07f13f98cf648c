// Stand-in for DevExpress (a commercial WinForms suite that no registry serves): the shared
// appearance, format and image option types that the controls of this stand-in use.
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Center, Far }
    public enum VertAlignment { Default, Center }
    public enum FormatType { None, DateTime }

    /// <summary>A display format: a .NET format string applied when FormatType is not None.</summary>
    public class FormatInfo
    {
        FormatType formatType;
        string formatString = "";
        internal event EventHandler Changed;

        public FormatType FormatType { get { return formatType; } set { formatType = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public string FormatString { get { return formatString; } set { formatString = value ?? ""; Changed?.Invoke(this, EventArgs.Empty); } }
        internal string Effective { get { return formatType == FormatType.None ? "" : formatString; } }
    }

    public class TextOptions
    {
        HorzAlignment h;
        VertAlignment v;
        internal event EventHandler Changed;
        public HorzAlignment HAlignment { get { return h; } set { h = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public VertAlignment VAlignment { get { return v; } set { v = value; Changed?.Invoke(this, EventArgs.Empty); } }

        /// <summary>0, 1 or 2 for text at the left, centre or right.</summary>
        internal int Column { get { return h == HorzAlignment.Center ? 1 : h == HorzAlignment.Far ? 2 : 0; } }

        /// <summary>The WinForms alignment for these options.</summary>
        internal ContentAlignment Alignment
        {
            get
            {
                int row = v == VertAlignment.Center ? 1 : 0;
                return (ContentAlignment)(1 << (row * 4 + Column));
            }
        }
    }

    /// <summary>Design-time switches; the stand-in applies the values that are set anyway.</summary>
    public class AppearanceOptions
    {
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
        public bool UseBorderColor { get; set; }
    }

    /// <summary>Font, colours and text alignment that a control applies to itself when they change.</summary>
    public class AppearanceObject
    {
        Font font;
        Color foreColor;
        internal event EventHandler Changed;

        public AppearanceObject()
        {
            TextOptions = new TextOptions();
            TextOptions.Changed += (s, e) => Changed?.Invoke(this, EventArgs.Empty);
            Options = new AppearanceOptions();
        }
        public Font Font { get { return font; } set { font = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Color BorderColor { get; set; }
        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
    }

    /// <summary>The images of a button, bar item or form; the owner shows Image or LargeImage.</summary>
    public class ImageOptions
    {
        Image image, largeImage;
        internal event EventHandler Changed;

        public Image Image { get { return image; } set { image = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Image LargeImage { get { return largeImage; } set { largeImage = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public int ImageIndex { get; set; }
        public int LargeImageIndex { get; set; }
        public Svg.SvgImage SvgImage { get; set; }
    }
}

namespace DevExpress.Utils.Drawing
{
    public enum ProgressAnimationMode { Cycle }
}

namespace DevExpress.Utils.Svg
{
    /// <summary>A vector image; the stand-in draws none and shows ImageOptions.Image instead.</summary>
    public class SvgImage
    {
    }
}
