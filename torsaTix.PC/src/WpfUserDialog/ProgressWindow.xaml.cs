/*
 * Modal progress window that runs a ProgressViewModel task and reports how it ended. The base
 * window only closes itself and asks the view model to cancel when its cancel button is pressed.
 * The ProgressDialog subclass starts RunProgress once the window has loaded. It sets DialogResult
 * to true only if the task completes without throwing. It also greys out the system-menu Close
 * entry so the window cannot be closed from the title bar. The static Show builds the view model,
 * picks an owner window and shows the dialog modally. It then returns the view model, with
 * ErrorCode set to -1 whenever the dialog did not end with a true result.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// ProgressWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ProgressWindow : Window
    {
        protected ProgressViewModel ViewModel => DataContext as ProgressViewModel;

        public ProgressWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closing without setting DialogResult makes a modal ShowDialog return a non-true value,
        /// so Show marks the run with ErrorCode -1.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            ViewModel.CancelAction();
        }
    }

    public class ProgressDialog : ProgressWindow
    {
        public ProgressDialog()
        {
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Because this is an async void handler, exceptions must be caught here. A failed
        /// RunProgress cancels and closes without DialogResult, which the caller sees as ErrorCode
        /// -1.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                await ViewModel.RunProgress();
                DialogResult = true;

                Close();
            }
            catch
            {
                ViewModel.CancelAction();
                Close();
            }
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The native window handle first exists at OnSourceInitialized. Greying SC_CLOSE in
            // the system menu also disables the title-bar close button, so the task or the cancel
            // button are the only ways out.
            EnableMenuItem(GetSystemMenu(new System.Windows.Interop.WindowInteropHelper(this).Handle, false), SC_CLOSE, MF_GRAYED);
        }

        // P/Invoke declarations 
        // 參考 P/Invoke - https://msdn.microsoft.com/en-us/library/aa288468(v=vs.71).aspx
        // 參考 GetSystemMenu - https://msdn.microsoft.com/en-us/library/windows/desktop/ms646402(v=vs.85).aspx
        // 參考 EnableMenuItem - https://msdn.microsoft.com/en-us/library/windows/desktop/ms647638(v=vs.85).aspx
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint SC_CLOSE = 0xF060;
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern System.IntPtr GetSystemMenu(System.IntPtr hWnd, bool bRevert);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool EnableMenuItem(System.IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        private const int WM_SHOWWINDOW = 0x00000018;

        /// <summary>
        /// Owner is the window hosting the given control, or the application's main window when
        /// none is given. ShowDialog blocks until OnLoaded or the cancel button closes the dialog.
        /// </summary>
        public static ProgressViewModel Show(System.Func<ProgressViewModel, System.Threading.Tasks.Task> taskFunc, string title, string status = "", UserControl owner = null, string iscancel = "Hidden")
        {

            var dialog = new ProgressDialog();
            var viewModel = new ProgressViewModel
            {
                Title = title,
                Status = status,
                ProgressAction = taskFunc,
                IsCancel = iscancel
            };

            dialog.DataContext = viewModel;
            if (owner != null)
            {
                dialog.Owner = GetWindow(owner);
            } else
            {
                dialog.Owner = Application.Current.MainWindow;
            }

            // Any result other than true, whether from cancel or an exception, is recorded as
            // ErrorCode -1 on the returned view model.
            if (dialog.ShowDialog() != true)
            {
                viewModel.ErrorCode = -1;
            }
            return viewModel;
        }

        /// <summary>
        /// Forwards the fourth string into the iscancel position, with no owner control.
        /// </summary>
        public static ProgressViewModel Show(System.Func<ProgressViewModel, System.Threading.Tasks.Task> taskFunc, string title, string status, string autoCompleteLine)
            => Show(taskFunc, title, status, null, autoCompleteLine);

        /// <summary>
        /// Adapts an IProgressDialog-based task by passing the ProgressViewModel itself as that
        /// dialog.
        /// </summary>
        public static ProgressViewModel Show(System.Func<Acr.UserDialogs.IProgressDialog, System.Threading.Tasks.Task> taskFunc, string title, string status = "", UserControl owner = null, string iscancel = "Hidden")
            => Show(p => taskFunc(p), title, status, owner, iscancel);

        /// <summary>
        /// Forwards with "Hidden" as the iscancel value in every case.
        /// </summary>
        public static ProgressViewModel Show(System.Func<Acr.UserDialogs.IProgressDialog, System.Threading.Tasks.Task> taskFunc, string title, string status, UserControl owner, WindowStartupLocation location)
            => Show(p => taskFunc(p), title, status, owner, "Hidden");
    }
}
