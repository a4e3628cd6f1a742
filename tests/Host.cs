using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using dwmGlassBar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// A glassBar on a shown form, as a program hosts it, with the mouse driven through the cursor
    /// position and the bar's own mouse events.
    /// </summary>
    sealed class Host : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly glassBar Bar = new glassBar();

        public Host(params string[] texts)
        {
            Form.ClientSize = new Size(480, 240);
            foreach (string text in texts)
            {
                glassBarItem item = new glassBarItem();
                item.Text = text;
                Bar.Items.Add(item);
            }
            Form.Controls.Add(Bar);
            Form.Show();
            Pump(0);
        }

        public glassBarItem this[int index]
        {
            get { return Bar.Items[index]; }
        }

        /// <summary>Handles the window messages for at least ms milliseconds.</summary>
        public void Pump(int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (DateTime.Now < end);
            Application.DoEvents();
        }

        /// <summary>Puts the cursor on the item's centre (none: outside the bar) and raises the event.</summary>
        public void Mouse(string name, glassBarItem item)
        {
            Point p = item == null ? new Point(-50, -50) : Centre(item);
            Cursor.Position = Bar.PointToScreen(p);
            object args = name == "MouseLeave" ? EventArgs.Empty : new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
            typeof(Control).GetMethod("On" + name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Bar, new object[] { args });
        }

        public void Click(glassBarItem item)
        {
            Mouse("MouseMove", item);
            Mouse("MouseDown", item);
            Mouse("MouseUp", item);
        }

        /// <summary>What the bar shows at the item's centre.</summary>
        public Color Pixel(glassBarItem item)
        {
            Point p = Centre(item);
            return Snapshot().GetPixel(p.X, p.Y);
        }

        public Bitmap Snapshot()
        {
            Bitmap bmp = new Bitmap(Bar.Width, Bar.Height);
            Bar.DrawToBitmap(bmp, new Rectangle(Point.Empty, Bar.Size));
            return bmp;
        }

        public string ToolTip
        {
            get
            {
                ToolTip tip = (ToolTip)typeof(glassBar).GetField("_tooltip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Bar);
                return tip.GetToolTip(Bar);
            }
        }

        static Point Centre(glassBarItem item)
        {
            Rectangle r = item.ClientRectangle;
            return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }
}
