using System;
using System.Drawing;
using System.Windows.Forms;
using dwmGlassBar;

namespace example
{
    /// <summary>
    /// Hosts a glassBar docked at the bottom of a form and prints each click to standard output.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Form form = new Form();
            form.Text = "dwmGlassBar example";
            form.ClientSize = new Size(480, 240);

            glassBar bar = new glassBar();
            bar.MainButtonText = "Start";
            bar.MainButtonClicked += delegate { Console.WriteLine("Clicked: main button"); };

            Bitmap icon = new Bitmap(32, 32);
            using (Graphics g = Graphics.FromImage(icon))
                g.FillEllipse(Brushes.SteelBlue, 6, 6, 20, 20);

            foreach (string text in new string[] { "Open", "Save", "-", "Print", "Mail" })
            {
                glassBarItem item = new glassBarItem();
                item.Text = text;
                item.Click += delegate { Console.WriteLine("Clicked: " + item.Text); };
                bar.Items.Add(item);
            }
            bar.Items[1].Icon = icon;
            bar.Items[3].Enabled = false;

            form.Controls.Add(bar);
            Application.Run(form);
        }
    }
}
