using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace SysLibProbe
{
    /// <summary>
    /// Opens the monitor's window (SystemLibMonitor.exe from the root bin/), picks the connection
    /// type whose Tag is TYPE, presses Browse as a user would, waits until the button comes back,
    /// prints the tree and the log, saves a screenshot when asked, and closes the window.
    /// </summary>
    static class Monitor
    {
        public static int Run(string type, string screenshot)
        {
            string bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Monitor).Assembly.Location), "../../../bin"));
            Assembly exe = Assembly.LoadFrom(Path.Combine(bin, "SystemLibMonitor.exe"));
            Form form = (Form)Activator.CreateInstance(exe.GetType("SystemLibMonitor.Form1"));
            form.Show();
            Pump(500);
            RadioButton radio = All(form).OfType<RadioButton>().First(r => (string)r.Tag == type);
            radio.Checked = true;
            Button browse = All(form).OfType<Button>().First(b => b.Name == "okButton");
            browse.PerformClick();
            Stopwatch watch = Stopwatch.StartNew();
            Pump(300);
            while (!browse.Enabled && watch.ElapsedMilliseconds < 60000) Pump(100);
            Pump(300);
            TreeView tree = All(form).OfType<TreeView>().First();
            tree.ExpandAll();
            Pump(300);
            foreach (TreeNode node in tree.Nodes) Print(node, 0);
            Console.WriteLine(All(form).OfType<TextBox>().First(t => t.Name == "logTextBox").Text);
            if (screenshot != null)
            {
                using (Bitmap image = new Bitmap(form.Width, form.Height))
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.CopyFromScreen(form.Location, Point.Empty, form.Size);
                    image.Save(screenshot, ImageFormat.Png);
                }
            }
            form.Close();
            Pump(200);
            return browse.Enabled ? 0 : 1;
        }

        static void Pump(int ms)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        static void Print(TreeNode node, int depth)
        {
            Console.WriteLine("tree {0}{1}", new string(' ', depth * 2), node.Text);
            foreach (TreeNode child in node.Nodes) Print(child, depth + 1);
        }

        static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c)) yield return d;
            }
        }
    }
}
