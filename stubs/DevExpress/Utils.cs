// Stand-in for DevExpress.Utils (ImageCollection, ImageCollectionStreamer, AppearanceObject and the
// alignment enums), DevExpress.LookAndFeel and DevExpress.Data.ColumnSortOrder, on plain GDI+.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }

    /// <summary>The images of an ImageCollection as stored in a form's resources: the bytes of one
    /// image file (PNG, BMP, ...) holding the images side by side, each as wide as the strip is high.
    /// A .resx entry of this type with mimetype application/x-microsoft.net.object.bytearray.base64
    /// (or binary-serialized) yields one.</summary>
    [Serializable]
    [TypeConverter(typeof(ImageCollectionStreamerConverter))]
    public sealed class ImageCollectionStreamer : ISerializable
    {
        private readonly byte[] _data;

        public ImageCollectionStreamer(byte[] data) { _data = data ?? new byte[0]; }

        private ImageCollectionStreamer(SerializationInfo info, StreamingContext context)
        {
            _data = (byte[])info.GetValue("Data", typeof(byte[]));
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Data", _data);
        }

        internal List<Image> GetImages()
        {
            var result = new List<Image>();
            if (_data.Length == 0) return result;
            using (var ms = new MemoryStream(_data))
            using (var strip = new Bitmap(ms))
            {
                int side = Math.Max(1, strip.Height);
                for (int x = 0; x + side <= strip.Width; x += side)
                {
                    var img = new Bitmap(side, side, PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(img))
                        g.DrawImage(strip, new Rectangle(0, 0, side, side), new Rectangle(x, 0, side, side), GraphicsUnit.Pixel);
                    result.Add(img);
                }
            }
            return result;
        }
    }

    /// <summary>Makes an ImageCollectionStreamer from image bytes or their base64 text.</summary>
    public sealed class ImageCollectionStreamerConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(byte[]) || sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is byte[]) return new ImageCollectionStreamer((byte[])value);
            if (value is string) return new ImageCollectionStreamer(Convert.FromBase64String(((string)value).Trim()));
            return base.ConvertFrom(context, culture, value);
        }
    }

    /// <summary>A list of images, filled by code (AddImage) or from resources (ImageStream).</summary>
    public class ImageCollection : Component, ISupportInitialize
    {
        private object _stream;
        private Color _transparentColor = Color.Transparent;
        private ImageList _imageList;

        public ImageCollection() { Images = new List<Image>(); }
        public ImageCollection(IContainer container) : this() { container.Add(this); }

        public List<Image> Images { get; private set; }

        /// <summary>Accepts an ImageCollectionStreamer or an ImageListStreamer and loads its images.</summary>
        public object ImageStream
        {
            get { return _stream; }
            set
            {
                _stream = value;
                Images.Clear();
                var streamer = value as ImageCollectionStreamer;
                if (streamer != null) Images.AddRange(streamer.GetImages());
                var listStreamer = value as ImageListStreamer;
                if (listStreamer != null)
                    using (var list = new ImageList())
                    {
                        list.ImageStream = listStreamer;
                        foreach (Image img in list.Images) Images.Add(img);
                    }
                ApplyTransparentColor();
            }
        }

        /// <summary>Pixels of this colour are made transparent.</summary>
        public Color TransparentColor
        {
            get { return _transparentColor; }
            set { _transparentColor = value; ApplyTransparentColor(); }
        }

        public void AddImage(Image image)
        {
            Images.Add(image);
            ApplyTransparentColor();
        }

        private void ApplyTransparentColor()
        {
            _imageList = null;
            if (_transparentColor.IsEmpty || _transparentColor.A == 0) return;
            foreach (Image img in Images)
            {
                var bmp = img as Bitmap;
                if (bmp != null) bmp.MakeTransparent(_transparentColor);
            }
        }

        /// <summary>The images as an ImageList, for the controls that draw them.</summary>
        internal ImageList ToImageList()
        {
            if (_imageList != null && _imageList.Images.Count == Images.Count) return _imageList;
            _imageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            if (Images.Count > 0) _imageList.ImageSize = Images[0].Size;
            foreach (Image img in Images) _imageList.Images.Add(img);
            return _imageList;
        }

        /// <summary>Turns an ImageList or ImageCollection into an ImageList (null for anything else).</summary>
        internal static ImageList AsImageList(object images)
        {
            var collection = images as ImageCollection;
            return collection != null ? collection.ToImageList() : images as ImageList;
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    /// <summary>Colours, font and text layout of one element of a control.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AppearanceObject
    {
        public AppearanceObject()
        {
            Options = new AppearanceOptions();
            TextOptions = new TextOptions();
        }

        public Color BackColor { get; set; }
        public Color BackColor2 { get; set; }
        public Color BorderColor { get; set; }
        public Color ForeColor { get; set; }
        public Font Font { get; set; }
        public AppearanceOptions Options { get; private set; }
        public TextOptions TextOptions { get; private set; }
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Office2003 }

    /// <summary>The paint style of a control; the stand-in draws one style only.</summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class UserLookAndFeel
    {
        public LookAndFeelStyle Style { get; set; }
        public bool UseDefaultLookAndFeel { get; set; }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}
