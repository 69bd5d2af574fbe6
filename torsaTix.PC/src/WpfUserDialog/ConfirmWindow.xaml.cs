using System.Windows;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// Yes/no box with caller-chosen button texts (WpfUserDialogsConfirmViewModel); OK sets the dialog result.
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        public ConfirmWindow()
        {
            InitializeComponent();
        }
    }
}
