// Stand-in for dwmLib, the wrapper of Windows' Desktop Window Manager (DWM), which these machines
// lack. There is no DWM here: it is never available, composition is off, and each form's glass
// record only keeps the margins set on it.
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace dwmLib
{
    /// <summary>Glass frame widths on each edge; -1 on every side is the whole window.</summary>
    public struct DwmMargins
    {
        public int LeftWidth, RightWidth, TopHeight, BottomHeight;

        public static readonly DwmMargins EntireWindow =
            new DwmMargins { LeftWidth = -1, RightWidth = -1, TopHeight = -1, BottomHeight = -1 };
    }

    /// <summary>The glass frame of one form.</summary>
    public class DwmGlass
    {
        public bool Enabled
        {
            get { return false; }
        }

        public DwmMargins Margins { get; set; }

        public void Restore()
        {
            Margins = new DwmMargins();
        }
    }

    /// <summary>One glass record per form, made on first use.</summary>
    public class DwmGlassCollection
    {
        private readonly ConditionalWeakTable<Form, DwmGlass> _glass = new ConditionalWeakTable<Form, DwmGlass>();

        public DwmGlass this[Form form]
        {
            get { return _glass.GetOrCreateValue(form); }
        }
    }

    public static class Dwm
    {
        public static bool DwmAvailable
        {
            get { return false; }
        }

        public static readonly DwmGlassCollection Glass = new DwmGlassCollection();
    }
}
