/*
 * Dialog window that creates its own ConnectWifiViewModel, calls its GetAplist once the window has
 * loaded, and hands help links to App.GotoHelp before setting a false dialog result.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using torsaTix.PC.Helpers;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views
{
    /// <summary>
    /// Interaction logic for ConnectWifiWindow.xaml
    /// </summary>
    public partial class ConnectWifiWindow
    {
        public ConnectWifiWindow()
        {
            InitializeComponent();
            DataContext = new ConnectWifiViewModel();
        }

        /// <summary>
        /// Null if DataContext is later replaced by anything that is not a ConnectWifiViewModel.
        /// </summary>
        public ConnectWifiViewModel ViewModel => DataContext as ConnectWifiViewModel;

        private void ConnectWifiWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.GetAplist();
        }
        
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's original URI string is passed on unchanged rather than being opened by
            // the hyperlink itself.
            App.GotoHelp(e.Uri.OriginalString);
            // In WPF, setting DialogResult on a window opened with ShowDialog closes it, so the
            // dialog ends once help is opened.
            DialogResult = false;
        }
    }
}
