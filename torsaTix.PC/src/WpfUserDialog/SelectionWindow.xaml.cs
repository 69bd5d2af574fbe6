using System.Windows;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// Serial settings picked from two lists (WpfUserDialogsLoginViewModel): parity in the login field, baud rate
    /// in the password field, as ConnectUsbRS485 reads them.
    /// </summary>
    public partial class SelectionWindow : Window
    {
        public SelectionWindow()
        {
            InitializeComponent();
        }
    }
}
