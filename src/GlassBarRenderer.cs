/*
 * Draws every piece of the bar and supplies its fixed sizes. Item backgrounds come from embedded
 * PNG strips, one per item type, each made of four equal state slices stacked vertically. They are
 * drawn at a given opacity through a colour matrix, and images are drawn the same way, or in
 * greyscale when disabled. The bar itself is built from a centre image, two half-round end caps
 * and flat rails between them, using protected colours and overridable brush factories. The bar
 * asks MeasureBarPart for its layout, items ask GetItemBackgroundSize for their size, and changing
 * SeparatorWidth repaints the bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace dwmGlassBar
{
    /// <summary>
    /// The numeric values double as slice indexes in a state strip: Normal is row 0, Pushed row 1,
    /// Hot row 2 and Disabled row 3.
    /// </summary>
    public enum DrawState
    {
        Normal,
        Pushed,
        Hot,
        Disabled,
        Checked,
    }

    /// <summary>
    /// The pieces the bar is drawn from, left to right: Left cap, Thumb rail, Center, Thumb rail,
    /// Right cap.
    /// </summary>
    public enum BarPart
    {
        Left,
        Right,
        Center,
        Thumb
    }

    /// <summary>
    /// Picks the renderer's state strip for an item: Normal for the bar's items, Main for the
    /// central main button.
    /// </summary>
    public enum GlassBarItemType
    {
        Normal,
        Main
    }

    public class GlassBarRenderer : Component
    {
        /// <summary>
        /// Dark colours go to the inner arcs and the rail's inner lines, and light colours to the
        /// outer arcs and the rail's edge lines. Each pair runs top to bottom, and the first
        /// argument is alpha.
        /// </summary>
        protected Color _topDarkColor = Color.FromArgb(132, 97, 98, 104);
        protected Color _btmDarkColor = Color.FromArgb(102, 121, 116, 128);
        protected Color _topLiteColor = Color.FromArgb(66, 217, 213, 226);
        protected Color _btmLiteColor = Color.FromArgb(85, 226, 223, 230);
        protected Color _fillColor = Color.FromArgb(65, 219, 231, 239);
        private int _separatorWidth = 1;
        private glassBar _glassBar;
        private Image _mainImg, _mainStates, _normalStates, _backItem;
        private ColorMatrix _mGreyscale;
        
        // Only Normal and Main have a strip, set through MainStates and NormalStates. Any other
        // item type throws KeyNotFoundException in the lookups below.
        private Dictionary<GlassBarItemType, Image> _imageForType = new Dictionary<GlassBarItemType, Image>();

        public GlassBarRenderer(glassBar bar)
        {
            this._glassBar = bar;
            // Each of red, green and blue gets the same weighted sum 0.299 R + 0.587 G + 0.114 B,
            // the usual luma weights, and alpha is scaled to 0.3, so disabled images come out grey
            // and mostly transparent.
            this.GreyscaleColorMatrix = new ColorMatrix(new float[][]{
                new float[]{0.299f, 0.299f, 0.299f, 0, 0},
                new float[]{0.587f, 0.587f, 0.587f, 0, 0},
                new float[]{0.114f, 0.114f, 0.114f, 0, 0},
                new float[]{     0,      0,      0, .3f, 0},
                new float[]{     0,      0,      0, 0, 1}
            });
            LoadImages();
        }

        /// <summary>
        /// Called from the constructor, so both state strips are in the lookup before any item asks
        /// for its size.
        /// </summary>
        private void LoadImages()
        {
            this.MainImage = GetImage("Main.png");
            this.MainStates = GetImage("MainItem.png");
            this.NormalStates = GetImage("Item.png");
            this._backItem = GetImage("ItemBack.png");
        }
        /// <summary>
        /// Looks up an embedded resource by name under the dwmGlassBar.Images prefix in the
        /// control's assembly, and returns null if there is none. The stream is left open, as
        /// Image.FromStream needs for the lifetime of the image.
        /// </summary>
        internal static Image GetImage(string name) 
        {
            System.IO.Stream strm = typeof(glassBar).Assembly.GetManifestResourceStream("dwmGlassBar.Images." + name);
            if (strm != null) return Image.FromStream(strm);
            return null;
        }

        /// <summary>
        /// One state slice is the full strip width and a quarter of its height, so a 40×160 strip
        /// gives 40×40.
        /// </summary>
        public Size GetItemBackgroundSize(GlassBarItemType Type)
        {
            Image img = _imageForType[Type];
            return new Size(img.Width, img.Height / 4);
        }

        public Image MainImage
        {
            get { return _mainImg; }
            set { _mainImg = value; }
        }
        public Image MainStates
        {
            get { return _mainStates; }
            // Setting a strip also replaces the lookup entry used to size and draw items of that
            // type.
            set { _mainStates = _imageForType[GlassBarItemType.Main] = value; }
        }
        public Image NormalStates
        {
            get { return _normalStates; }
            set { _normalStates = _imageForType[GlassBarItemType.Normal] = value; }
        }

        [Browsable(false)]
        public ColorMatrix GreyscaleColorMatrix
        {
            get { return _mGreyscale; }
            set { _mGreyscale = value; }
        }

        /// <summary>
        /// Trims 2 px from the top and 4 px from the bottom of the item box, and draws a bar
        /// SeparatorWidth wide, shifted right by half that width. For example, an item at x 100, y
        /// 10 with height 30 and a width of 1 gives a 1×24 bar at x 100, y 12.
        /// </summary>
        public virtual void DrawItemSeparator(Graphics graphics, Rectangle bounds)
        {
            bounds.Y += 2;
            bounds.Height -= 6;
            bounds.Width = SeparatorWidth;
            bounds.X += bounds.Width / 2;

            Brush brush = CreateBarStrokeBrush(bounds.Size);
            graphics.FillRectangle(brush, bounds);
            brush.Dispose();
        }

        public virtual void DrawItemBackground(Graphics graphics, GlassBarItemType type, DrawState state, float opacity, Rectangle bounds)
        {
            Image img = _imageForType[type];
            if (img == null) return;
            using (ImageAttributes iatt = new ImageAttributes())
            {
                // An identity matrix apart from the alpha factor, so colours stay as they are and
                // only transparency is scaled by opacity.
                ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix();
                cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = cm.Matrix44 = 1f;
                cm.Matrix33 = opacity;
                iatt.SetColorMatrix(cm);
                // The source row is the slice height, a quarter of the strip, times the state index.
                // Hot with 40 px slices reads rows 80 to 119, stretched to bounds.
                int sliceHeight = img.Height / 4;
                graphics.DrawImage(img, bounds, 0, sliceHeight * (int)state, img.Width, sliceHeight, GraphicsUnit.Pixel, iatt);
            }
        }

        /// <summary>
        /// Center draws the main image at full opacity whatever the state. Thumb fills a rail that
        /// starts 1 px below the top and is 3 px shorter. It then draws dark lines one row inside
        /// each edge and light lines on the top row and the last row.
        /// </summary>
        public void DrawBarPart(Graphics graphics, Rectangle bounds, BarPart part)
        {
            switch (part)
            {
                case BarPart.Center:
                    DrawImage(graphics, this.MainImage, DrawState.Normal, bounds);
                    break;
                case BarPart.Left:
                case BarPart.Right:
                    DrawBackgroundBarPart(graphics, bounds, part == BarPart.Right);
                    break;
                case BarPart.Thumb:
                    Rectangle fillRect = bounds;
                    fillRect.Y += 1;
                    fillRect.Height -= 3;
                    using (Brush fillBrush = CreateBarFillBrush(fillRect.Size))
                    {
                        graphics.FillRectangle(fillBrush, fillRect);
                    }
                    DrawLine(graphics, _topDarkColor, bounds.Left, bounds.Top + 1, bounds.Right, bounds.Top + 1);
                    DrawLine(graphics, _btmDarkColor, bounds.Left, bounds.Bottom - 2, bounds.Right, bounds.Bottom - 2);
                    DrawLine(graphics, _topLiteColor, bounds.Left, bounds.Top, bounds.Right, bounds.Top);
                    DrawLine(graphics, _btmLiteColor, bounds.Left, bounds.Bottom - 1, bounds.Right, bounds.Bottom - 1);
                    break;
            }
        }

        [Category("Separator"), DefaultValue(1)]
        public int SeparatorWidth
        {
            get { return _separatorWidth; }
            set
            {
                // Item layout depends on this width, so a change repaints the whole bar.
                if (_separatorWidth != value)
                {
                    _separatorWidth = value;
                    AlertChanged();
                }
            }
        }

        /// <summary>
        /// Draws half of a circle whose diameter is the part's height less 1. GDI+ angles run
        /// clockwise from the right, so 90° with a 180° sweep is the left half and 270° is the
        /// right half. For the right cap, the square is moved left by half its width and then 1 px
        /// right, so its right half falls inside the part. For example, x 300 with height 33 gives
        /// a 32 px square from x 284, with the drawn half spanning 300 to 316.
        /// </summary>
        private void DrawBackgroundBarPart(Graphics graphics, Rectangle bounds, bool isRight)
        {
            float startAngle = 90f;
            bounds.X--;
            bounds.Height--;
            bounds.Width = bounds.Height;
            if (isRight)
            {
                startAngle = 270f;
                bounds.X -= bounds.Width / 2;
                bounds.X++;
            }
            // The fill and the inner arc use a box moved 1 px right and down and made 2 px
            // shorter, which keeps them inside the outer arc. For the right cap, the outer arc's
            // box is also 2 px wider.
            Rectangle rect = bounds;
            rect.X += 1;
            rect.Y += 1;
            rect.Height -= 2;
            if (isRight)
                bounds.Width += 2;

            Brush fillBrush = CreateBarFillBrush(rect.Size);
            graphics.FillPie(fillBrush, rect, startAngle, 180f);
            fillBrush.Dispose();
            
            Brush arcBrush = CreateBarStrokeBrush(rect.Size);
            Pen arcPen = new Pen(arcBrush);
            graphics.DrawArc(arcPen, rect, startAngle, 180f);
            arcPen.Dispose();
            arcBrush.Dispose();

            Brush outerBrush = CreateBarOuterStrokeBrush(bounds.Size);
            Pen outerPen = new Pen(outerBrush);
            graphics.DrawArc(outerPen, bounds, startAngle, 180f);
            outerPen.Dispose();
            outerBrush.Dispose();
        }

        protected static void DrawLine(Graphics graphics, Color color, int left, int top, int right, int bottom)
        {
            using (Pen pen = new Pen(color))
            {
                graphics.DrawLine(pen, left, top, right, bottom);
            }
        }

        /// <summary>
        /// The three brush factories set the bar's look and can be overridden. The two strokes are
        /// vertical gradients over a rectangle at the origin with the given size, not at the
        /// shape's own position, and the fill is a flat colour.
        /// </summary>
        protected virtual Brush CreateBarStrokeBrush(Size size)
        {
            return new LinearGradientBrush(new Rectangle(0, 0, size.Width, size.Height), _topDarkColor, _btmDarkColor, LinearGradientMode.Vertical);
        }

        protected virtual Brush CreateBarOuterStrokeBrush(Size size)
        {
            return new LinearGradientBrush(new Rectangle(0, 0, size.Width, size.Height), _topLiteColor, _btmLiteColor, LinearGradientMode.Vertical);
        }

        protected virtual Brush CreateBarFillBrush(Size size)
        {
            return new SolidBrush(_fillColor);
        }

        /// <summary>
        /// Full-opacity shortcut, used for the centre image and for item icons.
        /// </summary>
        public void DrawImage(Graphics graphics, Image image, DrawState state, Rectangle bounds)
        {
            DrawImage(graphics, image, state, 1, bounds);
        }

        /// <summary>
        /// Draws the whole image scaled into bounds. A null image draws nothing.
        /// </summary>
        public virtual void DrawImage(Graphics graphics, Image image, DrawState state, float opacity, Rectangle bounds)
        {
            if (image == null) return;
            ImageAttributes att = new ImageAttributes();
            // Of the DrawState values, only Disabled has both low bits set, so only it gets the
            // greyscale matrix. That matrix's fixed 0.3 alpha then takes the place of opacity.
            if ((state & DrawState.Disabled) == DrawState.Disabled)
                att.SetColorMatrix(this.GreyscaleColorMatrix);
            else
            {
                ColorMatrix cm = new System.Drawing.Imaging.ColorMatrix();
                cm.Matrix00 = cm.Matrix11 = cm.Matrix22 = cm.Matrix44 = 1f;
                cm.Matrix33 = opacity;
                att.SetColorMatrix(cm);
            }
            graphics.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, att);
            att.Dispose();
        }
        
        protected void AlertChanged()
        {
            if (this._glassBar != null) this._glassBar.Invalidate();
        }

        /// <summary>
        /// Fixed sizes: caps are 16×33 and the centre is 40×51. The bar uses only the rail's height
        /// of 33 and works out the rail width itself. An unknown part gives Size.Empty.
        /// </summary>
        public Size MeasureBarPart(BarPart part)
        {
            switch (part)
            {
                case BarPart.Left:
                case BarPart.Right:
                    return new Size(16, 33);
                case BarPart.Center:
                    return new Size(40, 51);
                case BarPart.Thumb:
                    return new Size(1, 33);
            }
            return Size.Empty;
        }
    }
}
