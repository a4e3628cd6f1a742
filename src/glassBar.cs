/*
 * Hosts a centred, pill-shaped toolbar on a form and extends the form's DWM glass frame under the
 * edge the bar is docked to. Every paint recomputes the layout: the renderer's fixed part sizes
 * and the items' widths give the bar's width, the main item sits in the centre part, and the
 * collection is split into a left and a right group around it. Mouse moves, presses and releases
 * set the items' draw states, which the items animate themselves. Releasing over the pressed item
 * raises its Click, and the main item's Click is passed on as MainButtonClicked. UpdateDwmUI runs
 * on load and on every dock change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using dwmLib;

namespace dwmGlassBar
{
    [DefaultEvent("MainButtonClicked"), ToolboxItem(true)]
    public class glassBar : UserControl
    {
        /// <summary>
        /// _frmOwnMargins holds the form's glass margins as they were when this bar first met the
        /// form. _frmMargins holds the margins the bar last applied.
        /// </summary>
        private Form _frmParent;
        bool _compositionEnabled;
        DwmMargins _frmMargins, _frmOwnMargins;
        private GlassBarRenderer _renderer;
        private glassBarItemCollection _items;
        private glassBarItem _mainItem;
        /// <summary>
        /// _lastClicked is the item pressed with the left button, held until release. _lastHovered
        /// is the item under the cursor while the mouse is not captured.
        /// </summary>
        private glassBarItem _lastClicked, _lastHovered;
        private ToolTip _tooltip;
        private System.ComponentModel.IContainer components = null;

        [Category("Action")]
        public event EventHandler MainButtonClicked; 
        
        private bool _useAnimations = true;
        private Padding _margin = new Padding(10, 0, 10, 0);

        /// <summary>
        /// Read in the constructor, so it must be set before a bar is created for that bar to
        /// become opaque.
        /// </summary>
        public static bool GlassAvailable = false;

        public glassBar()
        {
            InitializeComponent();
            // The tooltip sits in components, so Dispose releases it with the bar.
            components = new System.ComponentModel.Container();
            _tooltip = new ToolTip(components);
            _tooltip.ShowAlways = true;
            _items = new glassBarItemCollection(this);
            _renderer = new GlassBarRenderer(this);
            Dock = DockStyle.Bottom;

            ControlStyles style = ControlStyles.ResizeRedraw |
                ControlStyles.SupportsTransparentBackColor |
                ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer;
            // With Opaque set, no background is painted before OnPaint.
            if (Dwm.DwmAvailable && GlassAvailable)
                style |= ControlStyles.Opaque;
            SetStyle(style, true);
            // Runs after the renderer is created, because setting the main item's Owner sizes it
            // from the renderer's strip.
            UpdateMainItem(true);
        }

        /// <summary>
        /// Applies the glass margins once the control is loaded into its form, except at design
        /// time.
        /// </summary>
        private void glassBar_Load(object sender, EventArgs e)
        {
            if (!DesignMode)
                UpdateDwmUI();
        }


        [Category("Toolbar"),
        DefaultValue(typeof(DockStyle), "Bottom")]
        public override DockStyle Dock
        {
            get { return base.Dock; }
            set { base.Dock = value; }
        }

        /// <summary>
        /// Each item reads this when its state changes. Turning it off does not stop a fade that is
        /// already running.
        /// </summary>
        [Category("Toolbar"),
        DefaultValue(true)]
        public bool UseAnimations
        {
            get { return _useAnimations; }
            set { _useAnimations = value; }
        }

        [Category("Toolbar"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public glassBarItemCollection Items
        {
            get { return _items; }
        }

        [Category("Toolbar"),
        DefaultValue(typeof(Padding), "10, 0, 10, 0")]
        public Padding Margin
        {
            get { return _margin; }
            set
            {
                if (_margin != value)
                {
                    _margin = value;
                    Invalidate();
                }
            }
        }

        [Category("Toolbar"),
        DefaultValue(null)]
        public Image MainButtonIcon
        {
            get { return _mainItem.Icon; }
            set { _mainItem.Icon = value; }
        }

        /// <summary>
        /// Forwarded to the main item. Setting the text also resets the item's width from the Main
        /// strip, widened to the icon if the icon is wider.
        /// </summary>
        [Category("Toolbar"),
        DefaultValue(null)]
        public string MainButtonText
        {
            get { return _mainItem.Text; }
            set { _mainItem.Text = value; }
        }

        public glassBarItem MainItem
        {
            get { return _mainItem; }
        }

        /// <summary>
        /// Creates the main item only once; later calls do nothing. Its overlay is the hover image,
        /// shown while the item is Hot or Pushed.
        /// </summary>
        private void UpdateMainItem(bool value)
        {
            if (value && _mainItem == null)
            {
                _mainItem = new glassBarItem(GlassBarItemType.Main, GlassBarRenderer.GetImage("MainItemHover.png"));
                _mainItem.Owner = this;
                _mainItem.Click += new EventHandler(_mainItem_Click);
            }
        }

        private void _mainItem_Click(object sender, EventArgs e)
        {
            if (MainButtonClicked != null)
                MainButtonClicked(this, EventArgs.Empty);
        }

        public void UpdateDwmUI()
        {
            // Starts from the margins the form had before the bar first widened them, so a dock
            // change leaves no glass on the old edge, and widens only the edge the bar is docked
            // to, using the bar's size. Fill covers the whole window.
            Form oldParent = _frmParent;
            _frmParent = GetParentForm(this);
            if (_frmParent != null)
            {
                this._compositionEnabled = Dwm.Glass[_frmParent].Enabled;
                if (_frmParent != oldParent)
                    this._frmOwnMargins = Dwm.Glass[_frmParent].Margins;
                this._frmMargins = this._frmOwnMargins;
                switch (base.Dock)
                {
                    case DockStyle.Top:
                        this._frmMargins.TopHeight = base.ClientSize.Height;
                        break;
                    case DockStyle.Bottom:
                        this._frmMargins.BottomHeight = base.ClientSize.Height;
                        break;
                    case DockStyle.Left:
                        this._frmMargins.LeftWidth = base.ClientSize.Width;
                        break;
                    case DockStyle.Right:
                        this._frmMargins.RightWidth = base.ClientSize.Width;
                        break;

                    case DockStyle.Fill:
                        this._frmMargins = DwmMargins.EntireWindow;
                        break;
                    // None calls Restore on the form's glass and returns without applying margins
                    // or changing BackColor.
                    case DockStyle.None:
                        Dwm.Glass[_frmParent].Restore();
                        return;
                }

                Dwm.Glass[_frmParent].Margins = this._frmMargins;
                // Black is the colour that DWM shows as glass inside the extended frame. Without
                // composition, the bar uses the ordinary control colour.
                if (this._compositionEnabled)
                {
                    this.BackColor = Color.Black;
                }
                else
                {
                    this.BackColor = SystemColors.Control;
                }
            }
        }

        private int GetItemsWidth(int cItems)
        {
            return GetItemsWidth(0, cItems);
        }

        /// <summary>
        /// Adds each visible item's width plus one separator, for indexes from idx up to but not
        /// including cItems, capped at Count. Note that cItems is an end index, not a count. For
        /// example, widths 30, 30 and 20 with 1 px separators give 62 for (0, 2) and 83 for all
        /// three.
        /// </summary>
        private int GetItemsWidth(int idx, int cItems)
        {
            int width = 0;
            for (int i = idx; i < cItems && i < Items.Count; i++)
            {
                if (Items[i].Visible)
                    width += Renderer.SeparatorWidth + Items[i].ClientRectangle.Width;
            }
            return width;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (DesignMode)
                e.Graphics.Clear(Color.LightBlue);

            Graphics grfx = e.Graphics;

            grfx.CompositingQuality =  CompositingQuality.AssumeLinear;
            grfx.SmoothingMode =  SmoothingMode.Default;

            Size barLeftSize = _renderer.MeasureBarPart(BarPart.Left);
            Size barRightSize = _renderer.MeasureBarPart(BarPart.Right);
            Size barCenterSize = _renderer.MeasureBarPart(BarPart.Center);
            Size barThumbSize = _renderer.MeasureBarPart(BarPart.Thumb);

            // Both caps, the centre and two separators: 16 + 16 + 2 + 40 = 74 px with the default
            // sizes.
            int barWidth = barLeftSize.Width + barRightSize.Width + Renderer.SeparatorWidth * 2 + barCenterSize.Width;
            int itemsWidth = GetItemsWidth(Items.Count) / 2; //to calculate max left/right place
            int half = 0;
            // Walks the prefixes until one reaches half the total, then steps one index past it.
            // For example, four visible 30 px items with 1 px separators total 124, so half is 62.
            // The loop stops at 2 and half becomes 3, which makes maxLeft 93 and the item space 93
            // × 2 + 20 = 206.
            for (; (half < Items.Count) && (GetItemsWidth(half) < itemsWidth); half++) ;
            half++;

            int maxLeft = GetItemsWidth(half);
            int maxRightX = maxLeft * 2 + 20;

            // From here on, half is Count minus that index (4 − 3 = 1 in the example) and marks
            // the first item of the right group. With a single item it goes negative, and every
            // item is drawn on the right.
            half = Items.Count - half;
            int leftFix = 0, rightFix = 0;
            // The fixes spread leftover width over each group's gaps: left (93 − 31) / 1 = 62 and
            // right (93 − 93) / 3 = 0 in the example. Since half is at most Count − 1 here, the
            // right group is never empty and neither division is by zero.
            if (half > 0)
            {
                leftFix = (maxLeft - GetItemsWidth(half)) / half;
                rightFix = (maxLeft - GetItemsWidth(half, Items.Count)) / (Items.Count - half);
            }

            // The bar spans its parts plus the item space, 74 + 206 = 280 px in the example,
            // centred horizontally. With a client height of 87, the caps start at y 29, the centre
            // part at y 20 and the items at y 33.
            Size barSize = new Size(barWidth + maxRightX, ClientSize.Height);

            int x = (ClientSize.Width - barSize.Width) / 2;
            int y = (barSize.Height - barLeftSize.Height) / 2 + 2;

            int centerY = (barSize.Height - barCenterSize.Height) / 2 + 2;
            int itemTop = y + 4;

            // centerX is measured from x: (280 − 40) / 2 = 120 in the example.
            int centerX = (barSize.Width - barCenterSize.Width) / 2;
            // center
            _renderer.DrawBarPart(e.Graphics,
                new Rectangle(x + centerX, centerY, barCenterSize.Width, barCenterSize.Height), BarPart.Center);
            
            // Centres the main item in the centre part. Its position is set again on every paint.
            Point p = new Point((barCenterSize.Width - MainItem.ClientRectangle.Width) / 2,
                (barCenterSize.Height - MainItem.ClientRectangle.Height) / 2);

            MainItem.Location = new Point(x + centerX + p.X, centerY + p.Y);
            MainItem.Draw(grfx);

            // left thumb bar
            Rectangle thumbRect = new Rectangle(x + barLeftSize.Width, y, centerX - barLeftSize.Width, barThumbSize.Height);
            // Each rail runs from the end of its cap to the centre part, 120 − 16 = 104 px wide in
            // the example. The right rail also takes the left cap's width.
            _renderer.DrawBarPart(grfx, thumbRect, BarPart.Thumb);

            // right thumb bar
            thumbRect = new Rectangle(x + centerX + barCenterSize.Width, y, centerX - barLeftSize.Width, barThumbSize.Height);
            _renderer.DrawBarPart(grfx, thumbRect, BarPart.Thumb);

            // left
            _renderer.DrawBarPart(grfx, new Rectangle(x, y, barLeftSize.Width, barLeftSize.Height), BarPart.Left);
            // right
            _renderer.DrawBarPart(grfx, new Rectangle(x + barSize.Width - barRightSize.Width - 1, y,
                barRightSize.Width, barRightSize.Height), BarPart.Right);

            //draw items
            int offset = 0;
            // Items are drawn after every bar part, so they lie on top of it.
            for (int i = 0; i < Items.Count; i++)
            {
                // offset is set to 10 here rather than increased by it, and this happens before
                // the visibility check. So the right group starts 10 px past the centre part and
                // its two separators, even when that first item is hidden.
                if (half == i)
                    offset = 10;
                // Hidden items take no place and are not drawn.
                if (!Items[i].Visible)
                    continue;

                if (i < half)
                {
                    // Left items start right after the left cap. Each step adds the item's width,
                    // one separator and leftFix.
                    Items[i].Location = new Point(x + barLeftSize.Width + offset, itemTop);
                    offset += _renderer.SeparatorWidth + Items[i].ClientRectangle.Width + leftFix;
                }
                else
                {
                    Items[i].Location = new Point(x + centerX + barCenterSize.Width + (2 * Renderer.SeparatorWidth) + offset, itemTop);
                    offset += _renderer.SeparatorWidth + Items[i].ClientRectangle.Width + rightFix;
                }

                Items[i].Draw(grfx);
            }
        }

        /// <summary>
        /// Starts from c's parent, not from c itself, and returns the nearest Form ancestor, or
        /// null if there is none.
        /// </summary>
        public static Form GetParentForm(Control c)
        {
            Form form = null;
            while ((c = c.Parent) != null)
            {
                form = c as Form;
                if (form != null)
                    return form;
            }
            return null;
        }

        public GlassBarRenderer Renderer
        {
            get { return _renderer; }
        }

        /// <summary>
        /// Only clears the hovered item; an item that is still pushed keeps its state.
        /// </summary>
        private void glassBar_MouseLeave(object sender, EventArgs e)
        {
            if (_lastHovered != null)
            {
                _lastHovered.CurrentState = DrawState.Normal;
                _lastHovered = null;
                _tooltip.SetToolTip(this, string.Empty);
            }
        }

        private void glassBar_MouseMove(object sender, MouseEventArgs e)
        {
            glassBarItem item = GetItem();

            // While the control holds mouse capture, which WinForms takes on a button press, hover
            // states are left alone so the pushed item is not reset.
            if (!Capture)
            {
                if (item != _lastHovered)
                {
                    if (_lastHovered != null)
                    {
                        _tooltip.SetToolTip(this, string.Empty);
                        _lastHovered.CurrentState = DrawState.Normal;
                    }

                    if (item != null)
                    {
                        // Separators get no tooltip text but still turn Hot.
                        if (item.CanFocus)
                            _tooltip.SetToolTip(this, item.Text);
                        item.CurrentState = DrawState.Hot;
                    }
                }
                _lastHovered = item;
            }
        }

        private void glassBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                glassBarItem item = GetItem();
                // Pressing the item already recorded as pressed changes nothing. Pressing empty
                // space records null.
                if ((item != null) && (item != _lastClicked))
                {
                    if (_lastClicked != null)
                        _lastClicked.CurrentState = DrawState.Normal;
                    item.CurrentState = DrawState.Pushed;
                }
                _lastClicked = item;
            }

        }

        private void glassBar_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                glassBarItem item = GetItem();
                // The click fires only when the button is released over the same enabled item it
                // went down on. That item goes back to Hot, since the cursor is over it. Any other
                // release puts the pressed item back to Normal.
                if (_lastClicked != null && _lastClicked.Enabled)
                {
                    if (item == _lastClicked)
                    {
                        _lastClicked.CurrentState = DrawState.Hot;
                        item.FireClickEvent();
                    }
                    else _lastClicked.CurrentState = DrawState.Normal;
                }

                _lastClicked = null;
            }
        }

        private glassBarItem GetItem()
        {
            // Reads the live cursor position, not the event's. The main item is tested first so it
            // wins any overlap, and disabled or hidden items are never returned.
            Point p = this.PointToClient(Cursor.Position);
            // Contains with an empty rectangle counts a point on the right or bottom edge as
            // inside, unlike Contains with a Point.
            Rectangle temp = new Rectangle(p, Size.Empty);
            if (_mainItem.ClientRectangle.Contains(temp) && _mainItem.Enabled) return _mainItem;
            foreach (glassBarItem item in Items)
            {
                if ((item.ClientRectangle.Contains(temp))
                    && item.Enabled && item.Visible)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Outside the designer, recomputes the glass margins for the new edge.
        /// </summary>
        private void glassBar_DockChanged(object sender, EventArgs e)
        {
            if (!DesignMode)
                UpdateDwmUI();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the default 377×87 size and wires up the load, dock and mouse handlers that drive
        /// the glass margins and item states.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "glassBar";
            this.Size = new System.Drawing.Size(377, 87);
            this.Load += new System.EventHandler(this.glassBar_Load);
            this.DockChanged += new System.EventHandler(this.glassBar_DockChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.glassBar_MouseDown);
            this.MouseLeave += new System.EventHandler(this.glassBar_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glassBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.glassBar_MouseUp);
            this.ResumeLayout(false);
        }
    }
}
