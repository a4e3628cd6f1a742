/*
 * Models one button or separator on the glass bar: its bounds, icon, optional hover overlay, its
 * draw state and a cross-fade between the previous and the current state. Setting Owner, which the
 * bar's collection does, sizes the item from the renderer's state strip and sends its repaint
 * requests to the bar. The bar then places the item through Location and calls Draw while it
 * paints. A change to CurrentState starts a 35 ms timer. Its ticks move _alpha toward one end and
 * invalidate the item, and Draw blends the last and current backgrounds by that value until the
 * timer stops.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace dwmGlassBar
{
    [ToolboxBitmap(typeof(glassBarItem), "dwmGlassBar.Images.GTItem.png"),
    ToolboxItem(false),
    TypeConverter(typeof(TypeConverter))]
    public class glassBarItem : Component
    {
        private glassBar _parent;
        private Image _icon, _overlay;
        private Rectangle _clientrect;
        /// <summary>
        /// _lastState is the state being faded out. Only Draw reads it, and only while the timer
        /// runs.
        /// </summary>
        private DrawState _currentState, _lastState;

        /// <summary>
        /// _alpha stays within 0..1 between ticks and is not reset on a state change, so a fade
        /// starts from whatever value the previous fade left.
        /// </summary>
        private float _alpha;
        private GlassBarItemType _type;
        private System.Timers.Timer _animTimer;
        
        //tell if we are in the way back of 'normal to hot' 'push to normal'
        private bool _animReverse;
        private bool _endAnim;

        public event EventHandler Click;

        /// <summary>
        /// Raises Click only when handlers are attached. The bar calls this on a left-button
        /// release over the same item that was pressed.
        /// </summary>
        public void FireClickEvent()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }

        public glassBarItem()
            : this(GlassBarItemType.Normal)
        { }

        private string _text = string.Empty;
        private string _oldtext = string.Empty;
        private bool _visible = true;
        private bool _enabled = true;
        
        /// <summary>
        /// Both constructors set up the same 35 ms timer. It starts disabled, only CurrentState
        /// switches it on, and only OnAnimTicked switches it off.
        /// </summary>
        public glassBarItem(GlassBarItemType t)
        {
            _animTimer = new System.Timers.Timer();
            _animTimer.Interval = 35;
            _animTimer.Elapsed += new System.Timers.ElapsedEventHandler(_animTimer_Elapsed);
            _type = t;
        }

        void _animTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            OnAnimTicked(this, null);
        }

        public glassBarItem(GlassBarItemType t, Image overlay)
        {
            _animTimer = new System.Timers.Timer();
            _animTimer.Interval = 35;
            _animTimer.Elapsed += new System.Timers.ElapsedEventHandler(_animTimer_Elapsed);
            _overlay = overlay;
            _type = t;
        }

        /// <summary>
        /// Each tick moves _alpha 0.25 forward or 0.20 back. Going forward from 0 it reads 0.25,
        /// 0.5, 0.75, 1.0 and then 1.25, which passes 1, so it is pinned to 1 and the fade ends on
        /// the fifth tick. Going back from 1 it passes below 0 after five or six ticks and is
        /// pinned at 0.
        /// </summary>
        private void OnAnimTicked(object sender, EventArgs e)
        {
            _endAnim = false;
            _alpha += (_animReverse == true) ? -.20f : .25f;
            if ((_alpha > 1f) || (_alpha < 0f))
            {
                _endAnim = true;
                _alpha = (_animReverse == true) ? 0f : 1f;
            }
            // The item is invalidated before the timer is turned off, and the repaint comes later.
            // The last frame is therefore drawn with the timer stopped and shows only the current
            // state at full opacity.
            AlertChanged(true);
            _animTimer.Enabled = !_endAnim;
        }

        /// <summary>
        /// The bar sets this on every paint before calling Draw. Only the position changes here;
        /// the size comes from Owner, Icon and Text.
        /// </summary>
        [Browsable(false)]
        internal Point Location
        {
            get { return _clientrect.Location; }
            set { _clientrect.Location = value; }
        }

        [Browsable(false)]
        internal Size Size
        {
            get { return _clientrect.Size; }
        }

        [Category("Appearance"),
        DefaultValue(null)]
        public Image Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                // The box only grows to fit the icon. A wider icon widens any item, but a taller
                // icon makes only Main items taller. For example, a 48×48 icon on a 40×40 Main
                // slice gives 48×48, while on a Normal item only the width becomes 48.
                if (_icon != null)
                {
                    if ((_type == GlassBarItemType.Main) && (_icon.Height > _clientrect.Height))
                        _clientrect.Height = _icon.Height;
                    if (_icon.Width > _clientrect.Width) _clientrect.Width = _icon.Width;
                }
            }
        }

        [Category("Appearance"),
        DefaultValue("")]
        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value;
                    // A separator is the text "-" and is 3 px wide. Other text gives back the width
                    // of the renderer's slice, and reassigning Icon reruns its setter, so the width
                    // follows the icon where that is wider.
                    if (IsSeparator)
                        _clientrect.Width = 3;
                    else
                    {
                        if (_parent != null)
                            _clientrect.Width = _parent.Renderer.GetItemBackgroundSize(_type).Width;
                        Icon = Icon;
                    }
                }
            }
        }

        [Browsable(false)]
        public Rectangle ClientRectangle
        {
            get { return _clientrect; }
        }

        [Browsable(false)]
        internal DrawState CurrentState
        {
            get { return _currentState; }
            set
            {
                if (_currentState != value)
                {
                    // The fade direction depends on the state being left. Leaving Normal goes back
                    // only for Pushed, leaving Hot goes back only for Normal, leaving Pushed
                    // always goes back, and leaving Disabled or Checked goes forward.
                    switch (_currentState)
                    {
                        case DrawState.Normal:
                            _animReverse = (value == DrawState.Pushed);
                            break;
                        case DrawState.Hot:
                            _animReverse = (value == DrawState.Normal);
                            break;
                        case DrawState.Pushed:
                            _animReverse = true;
                            break;
                        default:
                            _animReverse = false;
                            break;
                    }
                    _lastState = _currentState;
                    _currentState = value;
                    // Without animations on the bar the new state shows at once.
                    _animTimer.Enabled = (_parent == null) || _parent.UseAnimations;
                    AlertChanged();
                }
            }
        }

        [Browsable(false)]
        public GlassBarItemType Type
        {
            get { return _type; }
        }

        [Category("Appearance"),
        DefaultValue(false)]
        public bool IsSeparator
        {
            get { return _text == "-"; }
            set
            {
                // true keeps the text so that false can give it back.
                if (value != IsSeparator)
                {
                    if (value == true)
                        _oldtext = Text;
                    Text = value ? "-" : _oldtext;
                    AlertChanged(false);
                }
            }
        }

        /// <summary>
        /// The bar uses this only to decide on a tooltip. Separators get none, though they still
        /// turn Hot under the cursor.
        /// </summary>
        [Browsable(false)]
        public bool CanFocus
        {
            get { return !IsSeparator; }
        }

        [Category("Appearance"),
        DefaultValue(true)]
        public bool Visible
        {
            get { return _visible; }
            set
            {
                // Repaints the whole bar, because hiding or showing an item shifts where the
                // others are placed.
                _visible = value;
                AlertChanged(false);
            }
        }

        [Category("Appearance"),
        DefaultValue(true)]
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // Goes through CurrentState, so enabling or disabling fades like any other state
                // change. Re-enabling always lands on Normal, even with the cursor over the item.
                _enabled = value;
                this.CurrentState = value ? DrawState.Normal : DrawState.Disabled;
            }
        }

        [Category("Toolbar"),
        DefaultValue(null)]
        public glassBar Owner
        {
            get { return _parent; }
            set
            {
                _parent = value;
                // The fade's ticks then run on the bar's thread, which paints and reads _alpha.
                _animTimer.SynchronizingObject = _parent;
                // The base size is one state slice of the renderer's strip for this item type,
                // widened if the icon is wider. A separator stays 3 px wide.
                _clientrect.Size = _parent.Renderer.GetItemBackgroundSize(_type);
                if ((_icon != null) && (_icon.Width > _clientrect.Width)) _clientrect.Width = _icon.Width;
                if (IsSeparator) _clientrect.Width = 3;
            }
        }

        /// <summary>
        /// Clamps _alpha into 0..1 and returns the weight for the state being left: _alpha itself
        /// when fading back, and 1 − _alpha when fading forward. Forward at 0.25 gives 0.75 to the
        /// old state and, in Draw, 0.25 to the new one. Back at 0.8 gives 0.8 to the old state and
        /// 0.2 to the new one.
        /// </summary>
        private float GetOldAlpha()
        {
            if (_alpha > 1f)
                _alpha = 1.0f;
            if (_alpha < 0f)
                _alpha = 0f;

            if (_animReverse == true)
                return _alpha;
            else
                return 1.0f - _alpha;
        }

        /// <summary>
        /// Needs Owner to be set, since it reads the renderer from the bar. A separator draws only
        /// its line.
        /// </summary>
        public void Draw(Graphics graphics)
        {
            GlassBarRenderer r = _parent.Renderer;

            if (IsSeparator)
            {
                r.DrawItemSeparator(graphics, _clientrect);
                return;
            }

            float alpha = 1f;
            // While a fade runs, the old state is painted first at its fading weight and the new
            // state on top of it. Otherwise only the new state is painted, at full opacity.
            if (_animTimer.Enabled)
            {
                float OldAlpha = GetOldAlpha();
                alpha = System.Math.Abs(1f - OldAlpha);
                r.DrawItemBackground(graphics, this.Type, this._lastState, OldAlpha, this._clientrect);
            }

            r.DrawItemBackground(graphics, this.Type, this._currentState, alpha, this._clientrect);

            if (_icon != null)
            {
                // Centres the image on the box. A 32 px icon in a 40 px box starts 4 px in, and an
                // icon taller than a Normal item's box starts above it.
                Point iconPoint = new Point(ClientRectangle.X - (_icon.Size.Width - ClientRectangle.Width) / 2,
                    ClientRectangle.Y - (_icon.Size.Height - ClientRectangle.Height) / 2);
                r.DrawImage(graphics, this._icon, this._currentState, new Rectangle(iconPoint, _icon.Size));
            }

            if (_overlay != null)
            {
                // The overlay uses the same alpha as the new background, so it fades in together
                // with Hot or Pushed.
                if ((this._currentState == DrawState.Hot) || (_currentState == DrawState.Pushed))
                {
                    Point overlayPoint = new Point(ClientRectangle.X - (_overlay.Size.Width - ClientRectangle.Width) / 2,
                        ClientRectangle.Y - (_overlay.Size.Height - ClientRectangle.Height) / 2);
                    r.DrawImage(graphics, this._overlay, this._currentState, alpha, new Rectangle(overlayPoint, _overlay.Size));
                }
            }
        }

        protected void AlertChanged()
        {
            AlertChanged(true);
        }

        /// <summary>
        /// Passing true repaints only this item's rectangle, which is enough for a state or fade
        /// change. Passing false repaints the whole bar, for changes that move other items. Before
        /// Owner is set, nothing is repainted.
        /// </summary>
        protected void AlertChanged(bool onlyThis)
        {
            if (_parent != null)
                if (onlyThis)
                    _parent.Invalidate(this._clientrect);
                else
                    _parent.Invalidate();
        }
    }
}
