/*
 * WPF implementation of the Acr IUserDialogs contract that mixes real windows with fixed answers.
 * Members that show something go through the MvvmDialogs IDialogService resolved from Splat, with
 * MainViewModel as the owner. They build a dialog-specific view model from the caller's config and
 * block in ShowDialog or ShowMessageBox. After the window closes they build the result from its
 * nullable bool and from the fields the window edited on the view model. Many other members show
 * nothing: they return the shared no-op disposable, a fixed result after one Task.Yield, or the
 * shared progress view model.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Acr.UserDialogs;
using MvvmDialogs;
using Splat;
using torsaTix.Core;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.WpfUserDialog
{
    public class WpfUserDialogs : IUserDialogs, IUserDialogs_Redefine
    {
        /// <summary>
        /// Owner view model for every dialog and message box shown through the service; it must be
        /// set before any of them is opened.
        /// </summary>
        public MainViewModel MainViewModel { get; internal set; }
        /// <summary>
        /// Resolved from the Splat locator on every access, so an IDialogService must be registered
        /// before the first dialog call.
        /// </summary>
        protected IDialogService DialogServide => Locator.Current.GetService<IDialogService>();

        // 不實髄
        readonly WpfUserDialogsDisposable _disposable = new WpfUserDialogsDisposable();
        /// <summary>
        /// Every synchronous Alert, Confirm, Prompt and Toast overload returns this one shared
        /// instance.
        /// </summary>
        public IDisposable Alert(string message, string title = null, string okText = null) => _disposable;
        public IDisposable Alert(AlertConfig config) => _disposable;

        public async Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            // Routing is by case-insensitive substring, so a null message throws here. Example:
            // "Upload FAILED" lowercases to contain "fail" and shows the warning box; "Done" shows
            // the information box.
            if (message.ToLower().Contains("fail"))
            {
                ShowError(message);
            }
            else
            {
                ShowSuccess(message);
            }

            // The message box above blocks synchronously, so this yield runs only after the user
            // has closed it.
            await Task.Yield();
        }
        public async Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
        }

        /// <summary>
        /// Shows nothing and immediately runs the cancel action, so config.Cancel must be non-null.
        /// </summary>
        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            config.Cancel.Action();
            return _disposable;
        }
        public async Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            await Task.Yield();
            return string.Empty;
        }

        public IDisposable Confirm(ConfirmConfig config) => _disposable;

        /// <summary>
        /// Only the Yes button maps to true; closing the box any other way gives false.
        /// </summary>
        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            var result = DialogServide.ShowMessageBox(
                viewModel: MainViewModel,
                messageBoxText: message,
                caption: title,
                button: MessageBoxButton.YesNo,
                icon: MessageBoxImage.None,
                defaultResult: MessageBoxResult.None
            );

            await Task.Yield();

            return result == MessageBoxResult.Yes;
        }
        /// <summary>
        /// Uses the custom ConfirmWindow so the caller's button texts can be shown; a null dialog
        /// result becomes false.
        /// </summary>
        public async Task<bool> MyConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var confirmDialog = new WpfUserDialogsConfirmViewModel(message, title, okText, cancelText);

            var result = DialogServide.ShowDialog<ConfirmWindow>(
                ownerViewModel: MainViewModel,
                viewModel: confirmDialog
            );

            await Task.Yield();

            return result.GetValueOrDefault();
        }
        /// <summary>
        /// Returns true without showing anything.
        /// </summary>
        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            return true;
        }

        public IDisposable DatePrompt(DatePromptConfig config) => _disposable;
        public async Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            // Reports an accepted prompt with the current local time, without showing anything.
            return new DatePromptResult(true, DateTime.Now);
        }
        public async Task<DatePromptResult> DatePromptAsync(string title = null, DateTime? selectedDate = null, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            return new DatePromptResult(true, DateTime.Now);
        }

        public IDisposable TimePrompt(TimePromptConfig config) => _disposable;
        public async Task<TimePromptResult> TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            return new TimePromptResult(true, TimeSpan.Zero);
        }
        public async Task<TimePromptResult> TimePromptAsync(string title = null, TimeSpan? selectedTime = null, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            return new TimePromptResult(true, TimeSpan.Zero);
        }

        public IDisposable Prompt(PromptConfig config) => _disposable;
        /// <summary>
        /// Reports an accepted prompt with empty text, without showing anything.
        /// </summary>
        public async Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            return new PromptResult(true, string.Empty);
        }
        /// <summary>
        /// The entered text is read from the view model's PlaceHolder after the modal window has
        /// closed; a null dialog result gives false.
        /// </summary>
        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var viewModel = new WpfUserDialogsPromptViewModel(config);

            var result = DialogServide.ShowDialog<PromptWindow>(
                ownerViewModel: MainViewModel,
                viewModel: viewModel
            );

            await Task.Yield();

            return new PromptResult(result.GetValueOrDefault(), viewModel.PlaceHolder);
        }

        public IDisposable Login(LoginConfig config) => _disposable;
        public async Task<LoginResult> LoginAsync(string title = null, string message = null, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            return new LoginResult(true, string.Empty, string.Empty);
        }
        /// <summary>
        /// Reuses the login view model with SelectionWindow. Because the yield comes first, the
        /// window opens in the continuation rather than during the call itself.
        /// </summary>
        public async Task<LoginResult> SelectionConfirmAsync(LoginConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            var viewModel = new WpfUserDialogsLoginViewModel(config);
            var result = DialogServide.ShowDialog<SelectionWindow>(
                ownerViewModel: MainViewModel,
                viewModel: viewModel
            );

            return new LoginResult(result.GetValueOrDefault(), viewModel.LoginPlaceholder, viewModel.PasswordPlaceholder);
        }
        /// <summary>
        /// Same flow as SelectionConfirmAsync but with LoginWindow; both text fields are read back
        /// after the dialog closes.
        /// </summary>
        public async Task<LoginResult> LoginAsync(LoginConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();
            var viewModel = new WpfUserDialogsLoginViewModel(config);
            var result = DialogServide.ShowDialog<LoginWindow>(
                ownerViewModel: MainViewModel,
                viewModel: viewModel
            );

            return new LoginResult(result.GetValueOrDefault(), viewModel.LoginPlaceholder, viewModel.PasswordPlaceholder);
        }

        public IDisposable MutipleInput(MutipleInputConfig config) => _disposable;
        public async Task<MutipleInputResult> MutipleInputAsync(MutipleInputConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();

            var viewModel = new WpfUserDialogsMutipleInputViewModel(config);

            var result = DialogServide.ShowDialog<MutipleParameterWindow>(
                ownerViewModel: MainViewModel,
                viewModel: viewModel
            );

            // Coefficients are passed from the third-order term down to the constant, matching the
            // MutipleInputResult argument order.
            return new MutipleInputResult(
                result.GetValueOrDefault(),
                viewModel.ThirdOrderPlaceholder,
                viewModel.SecondOrderPlaceholder,
                viewModel.OneOrderPlaceholder,
                viewModel.ConstantPlaceholder
                );
        }
        public IDisposable CoefficientFormulationInput(CoefficientFormulationResult config) => _disposable;
        public async Task<CoefficientFormulationResult> CoefficientFormulationAsync(CoefficientFormulationConfig config, CancellationToken? cancelToken = null)
        {
            await Task.Yield();

            var viewModel = new WpfUserDialogsCoefficientFormulationViewModel(config);

            var result = DialogServide.ShowDialog<CoefficientFormulationwindow>(
                ownerViewModel: MainViewModel,
                viewModel: viewModel
            );


            // The whole dictionary the window edited is handed back together with the dialog's
            // bool result.
            return new CoefficientFormulationResult(result.GetValueOrDefault(), viewModel.Resultdictionnary);
        }


        // ProgressWindow
        protected readonly WpfProgressWindowViewModel ProgressWindow = new WpfProgressWindowViewModel();
        /// <summary>
        /// Every Progress and Loading overload hands back this same instance, whatever arguments
        /// are passed.
        /// </summary>
        public IProgressDialog Progress(ProgressDialogConfig config) => ProgressWindow;
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) => ProgressWindow;
        public IProgressDialog Progress(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null) => ProgressWindow;
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
        }
        public void HideLoading()
        {
        }

        public void ShowImage(IBitmap image, string message, int timeoutMillis = 2000)
        {
        }
        /// <summary>
        /// Information box with a fixed caption, shown synchronously through the dialog service.
        /// </summary>
        public void ShowSuccess(string message, int timeoutMillis = 2000)
        {
            DialogServide.ShowMessageBox(
                viewModel: MainViewModel,
                messageBoxText: message,
                caption: "torsaTix",
                button: MessageBoxButton.OK,
                icon: MessageBoxImage.Information,
                defaultResult: MessageBoxResult.None);
        }
        /// <summary>
        /// Same as ShowSuccess but with a warning icon.
        /// </summary>
        public void ShowError(string message, int timeoutMillis = 2000)
        {
            DialogServide.ShowMessageBox(
                viewModel: MainViewModel,
                messageBoxText: message,
                caption: "torsaTix",
                button: MessageBoxButton.OK,
                icon: MessageBoxImage.Warning,
                defaultResult: MessageBoxResult.None);
        }

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null) => _disposable;
        public IDisposable Toast(ToastConfig cfg) => _disposable;

        /// <summary>
        /// Static helper that calls MessageBox directly rather than the dialog service. It falls
        /// back to the title when no message is given; for example, success with title "Save" and
        /// no okMessage shows "Save succeeded".
        /// </summary>
        public static void ShowResult(bool success, string title, string okMessage = null, string failMessage = null)
        {
            if (success)
                MessageBox.Show(string.IsNullOrEmpty(okMessage) ? $"{title} succeeded" : okMessage, title, MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show(string.IsNullOrEmpty(failMessage) ? $"{title} failed"    : failMessage, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
