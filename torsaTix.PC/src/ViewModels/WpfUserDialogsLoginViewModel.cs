/*
 * Backs a modal login-style dialog whose text is copied from a LoginConfig. Each
 * placeholder-changed command checks that its field is a number. The two commands share the
 * loginValid and passwordValid flags captured in the constructor, so OkButtonEnable is true only
 * when both last checks passed. Both flags start true. OkCommand sets DialogResult to true, the
 * outcome exposed through IModalDialogViewModel.
 */
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using MvvmDialogs;
using ReactiveUI;

namespace torsaTix.PC.ViewModels
{
    public class WpfUserDialogsLoginViewModel : MvxViewModel, IModalDialogViewModel
    {
        private string message;
        private string lengthText;
        private string title;
        private string loginValue;
        private string okText;
        private string cancelText;
        private string passPlaceholder;
        private string loginPlaceholder;
        private bool enableInput;
        /// <summary>
        /// Null until OK is pressed; nothing in this class sets it to false.
        /// </summary>
        private bool? _dialogResult;
        private bool okButtonEnable;
        private ReactiveCommand _okCommand;
        private ReactiveCommand _loginPlaceholderChangedCommand;
        private ReactiveCommand _passwordPlaceholderChangedCommand;

        public WpfUserDialogsLoginViewModel(LoginConfig config)
        {
            Message = config.Message;
            Title = config.Title;
            OkText = config.OkText;
            CancelText = config.CancelText;
            LoginValue = config.LoginValue;
            PasswordPlaceholder = config.PasswordPlaceholder;
            LoginPlaceholder = config.LoginPlaceholder;
            // OK and input start enabled because both validity flags start true before any field
            // is checked.
            OkButtonEnable = true;
            EnableInput = true;

            // Accepts only digits and dots. float.TryParse is still needed because "1.2.3" passes
            // the pattern but fails the parse; an empty string fails the pattern.
            var isNumberCheckRegex = new Regex("^[0-9.]+$");
            // Captured by both lambdas below, so each command combines its own result with the
            // other's last result.
            bool loginValid = true, passwordValid = true;

            OkCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = true;
            });

            LoginPlaceholderChangedCommand = ReactiveCommand.Create(() =>
            {
                PromptTextChangedArgs args = new PromptTextChangedArgs();
                args.Value = LoginPlaceholder;
                // Checks LoginPlaceholder, not LoginValue: "12.5" sets the flag true and "12a"
                // sets it false. TryParse uses the current culture.
                loginValid = isNumberCheckRegex.IsMatch(args.Value) && float.TryParse(args.Value, out float e);
                // Recomputed from both flags, so a valid login cannot re-enable OK while the
                // password is still invalid.
                OkButtonEnable = loginValid && passwordValid;
            });

            PasswordPlaceholderChangedCommand = ReactiveCommand.Create(() =>
            {
                PromptTextChangedArgs args = new PromptTextChangedArgs();
                args.Value = PasswordPlaceholder;
                // Same check as the login command, applied to PasswordPlaceholder.
                passwordValid = isNumberCheckRegex.IsMatch(args.Value) && float.TryParse(args.Value, out float e);
                OkButtonEnable = loginValid && passwordValid;

            });
        }
        public string Message
        {
            get => message;
            set
            {
                // string.Equals compares ordinally, so a change in letter case alone still raises
                // a notification.
                if (string.Equals(message, value)) return;
                message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string length
        {
            get => lengthText;
            set
            {
                if (string.Equals(lengthText, value)) return;
                lengthText = value;
                RaisePropertyChanged(() => length);
            }
        }

        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value)) return;
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string LoginValue
        {
            get => loginValue;
            set
            {
                if (string.Equals(loginValue, value)) return;
                loginValue = value;
                RaisePropertyChanged(() => LoginValue);
            }
        }

        public string OkText
        {
            get => okText;
            set
            {
                if (string.Equals(okText, value)) return;
                okText = value;
                RaisePropertyChanged(() => OkText);
            }
        }

        public string CancelText
        {
            get => cancelText;
            set
            {
                if (string.Equals(cancelText, value)) return;
                cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public string PasswordPlaceholder
        {
            get => passPlaceholder;
            set
            {
                if (string.Equals(passPlaceholder, value)) return;
                passPlaceholder = value;
                RaisePropertyChanged(() => PasswordPlaceholder);
            }
        }

        public string LoginPlaceholder
        {
            get => loginPlaceholder;
            set
            {
                if (string.Equals(loginPlaceholder, value)) return;
                loginPlaceholder = value;
                RaisePropertyChanged(() => LoginPlaceholder);
            }
        }

        public bool EnableInput
        {
            get => enableInput;
            set
            {
                if (enableInput == value) return;
                enableInput = value;
                RaisePropertyChanged(() => EnableInput);
            }
        }
        public bool? DialogResult
        {
            get => _dialogResult;
            // Only this class or a subclass can set it; within this class only OkCommand does.
            protected set
            {
                if (Equals(DialogResult, value))
                    return;
                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        public bool OkButtonEnable
        {
            get => okButtonEnable;
            set
            {
                if (okButtonEnable == value) return;
                okButtonEnable = value;
                RaisePropertyChanged(() => OkButtonEnable);
            }
        }

        /// <summary>
        /// The commands are assigned once in the constructor. The protected setter raises a change
        /// notification if a subclass replaces one.
        /// </summary>
        public ReactiveCommand OkCommand
        {
            get => _okCommand;
            protected set
            {
                if (Equals(_okCommand, value))
                    return;
                _okCommand = value;
                RaisePropertyChanged(() => OkCommand);
            }
        }

        public ReactiveCommand LoginPlaceholderChangedCommand
        {
            get => _loginPlaceholderChangedCommand;
            protected set
            {
                if (Equals(_loginPlaceholderChangedCommand, value))
                    return;
                _loginPlaceholderChangedCommand = value;
                RaisePropertyChanged(() => LoginPlaceholderChangedCommand);
            }
        }
        public ReactiveCommand PasswordPlaceholderChangedCommand
        {
            get => _passwordPlaceholderChangedCommand;
            protected set
            {
                if (Equals(_passwordPlaceholderChangedCommand, value))
                    return;
                _passwordPlaceholderChangedCommand = value;
                RaisePropertyChanged(() => PasswordPlaceholderChangedCommand);
            }
        }

        /// <summary>
        /// Static and shared by all instances. The constructor takes OkText and CancelText from the
        /// config, not from these.
        /// </summary>
        public static string DefaultOkText { get; set; }

        public static string DefaultCancelText { get; set; }

    }
}
