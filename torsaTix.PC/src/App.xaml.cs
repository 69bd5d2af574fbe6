using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using torsaTix.PC.Properties;

namespace torsaTix.PC
{
    /// <summary>
    /// Applies the saved language, then lets Setup start the core app, which shows MainViewModel in MainWindow.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var locale = Settings.Default.locale;
            if (!string.IsNullOrEmpty(locale))
            {
                var culture = new CultureInfo(locale);
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            }
            base.OnStartup(e);

            var window = new MainWindow();
            MainWindow = window;
            new Setup().Start(Dispatcher, window);
            window.Show();
        }

        /// <summary>
        /// Opens a page of the Help folder beside the program with the system's viewer.
        /// </summary>
        public static void GotoHelp(string page)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", page);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
    }
}
