/*
 * Shows the quick-start help page in the embedded Browser once the control has loaded. The handler
 * looks for a localized HTML file next to the entry assembly, trying several forms of the current
 * UI culture's name in turn. If none of those files exists, it falls back to an unlocalized page.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Threading;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// QuickStartPageControl.xaml 的互動邏輯
    /// </summary>
    public partial class QuickStartPageControl : UserControl
    {
        public QuickStartPageControl()
        {
            InitializeComponent();

            // The lookup is deferred to Loaded so that it runs after InitializeComponent has
            // created Browser.
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Search order, for a culture such as en-US: QuickStart_en-US.html, then
            // QuickStart_eng, QuickStart_ENU and QuickStart_en. Each name is tried in Help under
            // the executable's directory.
            string cilentVer = Thread.CurrentThread.CurrentUICulture.Name;
            var helpUri = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            var s = helpUri + "\\Help\\QuickStart_" + cilentVer + ".html";

            if (!File.Exists(s))
            {
                cilentVer = Thread.CurrentThread.CurrentUICulture.ThreeLetterISOLanguageName;
                s = helpUri + "\\Help\\QuickStart_" + cilentVer + ".html";
                if (!File.Exists(s))
                {
                    cilentVer = Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName;
                    s = helpUri + "\\Help\\QuickStart_" + cilentVer + ".html";

                    if (!File.Exists(s))
                    {
                        cilentVer = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                        s = helpUri + "\\Help\\QuickStart_" + cilentVer + ".html";

                        if (!File.Exists(s))
                        {
                            // Last fallback. Its existence is not checked before navigating.
                            s = helpUri + "\\Help\\QuickStart.html";
                        }
                    }
                }
            }

            // s is an absolute local path, so new Uri(s) produces a file URI.
            this.Browser.Navigate(new Uri(s));
        }
    }
}
