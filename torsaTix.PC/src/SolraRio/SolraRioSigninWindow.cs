using torsaTix.PC.ViewModels;
using torsaTix.PC.Views;

namespace torsaTix.SolraRio.Win
{
    /// <summary>
    /// The SolraRio sign-in: the login view over its view model; OK (both fields filled) closes it with true and
    /// keeps the credentials for the download that follows.
    /// </summary>
    public class SolraRioSigninWindow : SolraRioLoginView
    {
        public static string UserName { get; private set; }
        public static string Password { get; private set; }

        readonly SolraRioLoginViewModel _viewModel = new SolraRioLoginViewModel();

        public SolraRioSigninWindow()
        {
            DataContext = _viewModel;
            _viewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(SolraRioLoginViewModel.DialogResult) || _viewModel.DialogResult == null) return;
                UserName = UserNameTextBox.Text;
                Password = _viewModel.Password;
                DialogResult = _viewModel.DialogResult;
            };
        }
    }
}
