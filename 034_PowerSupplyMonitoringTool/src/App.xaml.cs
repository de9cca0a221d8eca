using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Power_Supply_Monitoring_Tool.Model;
using Power_Supply_Monitoring_Tool.View;

namespace Power_Supply_Monitoring_Tool
{
    /// <summary>
    /// The application: the splash, then the start-up window (Operate / New / Edit / IP setting /
    /// Close). The project services are made once here.
    /// </summary>
    public partial class App : Application
    {
        public delegate void ConnectMainDispEventHandler(bool isIPOnly);

        /// <summary>
        /// Raised after the wizard window and its view model are made and before it is shown.
        /// </summary>
        public static event ConnectMainDispEventHandler ConnectMainDispEvent;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new ProjectDataService(CultureInfo.CurrentUICulture.Name);

            SplushWindow splash = new SplushWindow();
            splash.Show();
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (s, a) =>
            {
                timer.Stop();
                new StartUpWindow().Show();
                splash.Close();
            };
            timer.Start();
        }

        /// <summary>
        /// Shows the communication (IP setting) wizard modally; isIPOnly: the IP-setting-only
        /// wizard, which stores nothing in the project.
        /// </summary>
        public static void ShowConnectMainWindow(bool isIPOnly)
        {
            ConnectMainWindow window = new ConnectMainWindow();
            if (ConnectMainDispEvent != null)
            {
                ConnectMainDispEvent(isIPOnly);
            }
            window.ShowDialog();
        }

        /// <summary>
        /// The folder of the executable.
        /// </summary>
        public static string getInstallPath()
        {
            return Path.GetDirectoryName(typeof(App).Assembly.Location);
        }
    }
}
