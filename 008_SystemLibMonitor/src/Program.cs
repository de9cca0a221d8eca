using System;
using System.Windows.Forms;

namespace SystemLibMonitor
{
    static class Program
    {
        /// <summary>
        /// The monitor's start: one window, Form1.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
