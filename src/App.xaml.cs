using AbCommons.Models;
using JetDrive.Model;
using JetDrive.View.Windows;
using System.Reflection;
using System.Windows;

namespace JetDrive
{
    public partial class App : Application
    {
        public static MainWindow mainWindow;

        public static AppInformation GetAppInformation()
        {
            return new AppInformation { Name = "JetDrive", Version = Assembly.GetExecutingAssembly().GetName().Version.ToString() };
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            mainWindow = new MainWindow();
            MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// Saves what was only set in memory: the window position, the schedule and the shutdown
        /// choice.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Settings.Instance.Save();
            base.OnExit(e);
        }
    }
}
