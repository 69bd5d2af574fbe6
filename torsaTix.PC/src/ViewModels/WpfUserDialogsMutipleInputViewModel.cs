/*
 * Backs a modal input with four numeric text values (third order, second order, one order and
 * constant) plus captions, all taken from a MutipleInputConfig. The constructor copies every
 * caption and starting value, turns on input and the OK button, and builds one change command per
 * value as well as OkCommand. OkButtonEnable is recomputed only when one of the change commands
 * runs. Assigning the value properties does not recheck anything, so a change command has to run
 * after each edit for the flag to match the current text. OkCommand only sets DialogResult to
 * true.
 */
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using MvvmDialogs;
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using torsaTix.Core;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// No access modifier is given, so the class is internal to its assembly.
    /// </summary>
    class WpfUserDialogsMutipleInputViewModel : MvxViewModel, IModalDialogViewModel, INotifyPropertyChanged
    {

        #region 字段

        private string _message;
        private string _title;
        private string _okText;
        private string _cancelText;

        /// <summary>
        /// The four *PlaceholderText fields are captions copied from the config. They are never
        /// validated, unlike the four value fields below.
        /// </summary>
        private string _thirdOrderPlaceholderText;
        private string _secondOrderPlaceholderText;
        private string _oneOrderPlaceholderText;
        private string _constantPlaceholderText;

        /// <summary>
        /// These hold the text being edited. The change commands check these fields, not the
        /// captions.
        /// </summary>
        private string _thirdOrderPlaceholder;
        private string _secondOrderPlaceholder;
        private string _oneOrderPlaceholder;
        private string _constantPlaceholder;

        /// <summary>
        /// Set to true in the constructor, and nothing in this class clears it.
        /// </summary>
        private bool _enableInput;
        private bool? _dialogResult;
        /// <summary>
        /// Starts true even when the starting values from the config would fail the check, because
        /// validation runs only inside the change commands.
        /// </summary>
        private bool _okButtonEnable;
        private ReactiveCommand _okCommand;
        private ReactiveCommand _thirdOrderPlaceholderChangedCommand;
        private ReactiveCommand _secondOrderPlaceChangedCommand;
        private ReactiveCommand _oneOrderPlaceholderChangedCommand;
        private ReactiveCommand _constantPlaceChangedCommand;

        #endregion

        /// <summary>
        /// config must not be null, because its first member access would throw.
        /// </summary>
        public WpfUserDialogsMutipleInputViewModel(MutipleInputConfig config)
        {
            // Matches one or more digits and dots only. Signs, spaces and exponents are rejected,
            // so "-1" and "1e3" fail here even though float.TryParse would accept them.
            Regex regex = new Regex(@"^[0-9.]+$");

            this.Message = config.Message;
            this.Title = config.Title;
            this.OkText = config.OkText;
            this.CancelText = config.CancelText;

            this.ThirdOrderPlaceholderText = config.ThirdOrderPlaceholderText;
            this.SecondOrderPlaceholderText = config.SecondOrderPlaceholderText;
            this.OneOrderPlaceholderText = config.OneOrderPlaceholderText;
            this.ConstantPlaceholderText = config.ConstantPlaceholderText;

            // The starting values are assigned without validation, and assigning them does not run
            // any change command.
            this.ThirdOrderPlaceholder = config.ThirdOrderPlaceholder;
            this.SecondOrderPlaceholder = config.SecondOrderPlaceholder;
            this.OneOrderPlaceholder = config.OneOrderPlaceholder;
            this.ConstantPlaceholder = config.ConstantPlaceholder;

            this.EnableInput = true;
            this.OkButtonEnable = true;

            // Created without a canExecute condition, so running the command does not look at
            // OkButtonEnable.
            OkCommand = ReactiveCommand.Create(() =>
            {
                     DialogResult = true;
            });

            // Each field's command sets OkButtonEnable from all four fields, so an invalid entry
            // in any field keeps OK disabled whichever field was edited last.
            bool IsInputValid(string value) => value != null && regex.IsMatch(value) && float.TryParse(value, out float parsed);
            // The && chain stops at the first field that fails. For example, Third "2", Second
            // "1.2.3", One "0.5" and Constant "1" gives false, because "1.2.3" passes the regex
            // but fails float.TryParse.
            bool AllInputsValid() => IsInputValid(ThirdOrderPlaceholder) && IsInputValid(SecondOrderPlaceholder)
                && IsInputValid(OneOrderPlaceholder) && IsInputValid(ConstantPlaceholder);

            // Reads the bound property rather than a command parameter. If the property has not
            // yet received the new text when this runs, the check sees the previous value.
            ThirdOrderPlaceholderChangedCommand = ReactiveCommand.Create(() =>
            {
                // The args object only holds the current text and is not passed on anywhere.
                PromptTextChangedArgs args = new PromptTextChangedArgs();
                args.Value = this.ThirdOrderPlaceholder;

                // OK is enabled only when every field passes both checks. A null value or an
                // empty string fails the check, so an empty field disables OK.
                OkButtonEnable = AllInputsValid();
            });

            // Performs the same four-field recheck as the third-order command. The copied value
            // has no effect on the result.
            SecondOrderPlaceChangedCommand = ReactiveCommand.Create(() =>
            {
                PromptTextChangedArgs args = new PromptTextChangedArgs();
                args.Value = this.SecondOrderPlaceholder;

                OkButtonEnable = AllInputsValid();
            });

            // Same four-field recheck, started by an edit to the one-order value.
            OneOrderPlaceholderChangedCommand = ReactiveCommand.Create(() =>
            {
                PromptTextChangedArgs args = new PromptTextChangedArgs();
                args.Value = this.OneOrderPlaceholder;

                OkButtonEnable = AllInputsValid();
            });

            // Same four-field recheck, started by an edit to the constant value.
            ConstantPlaceChangedCommand = ReactiveCommand.Create(() =>
            {
                PromptTextChangedArgs args = new PromptTextChangedArgs();
                args.Value = this.ConstantPlaceholder;

                OkButtonEnable = AllInputsValid();
            });
        }

        #region 属性

        public string Message
        {
            get { return _message; }
            set
            {
                if (string.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string OkText
        {
            get { return _okText; }
            set
            {
                if (string.Equals(_okText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _okText = value;
                RaisePropertyChanged(() => OkText);
            }
        }

        public string CancelText
        {
            get { return _cancelText; }
            set
            {
                if (string.Equals(_cancelText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _cancelText = value;
                RaisePropertyChanged(() => CancelText);
            }
        }

        public string ThirdOrderPlaceholderText
        {
            get { return _thirdOrderPlaceholderText; }
            set
            {
                if (string.Equals(_thirdOrderPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _thirdOrderPlaceholderText = value;
                RaisePropertyChanged(() => ThirdOrderPlaceholderText);
            }
        }

        public string SecondOrderPlaceholderText
        {
            get { return _secondOrderPlaceholderText; }
            set
            {
                if (string.Equals(_secondOrderPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secondOrderPlaceholderText = value;
                RaisePropertyChanged(() => SecondOrderPlaceholderText);
            }
        }

        public string OneOrderPlaceholderText
        {
            get { return _oneOrderPlaceholderText; }
            set
            {
                if (string.Equals(_oneOrderPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oneOrderPlaceholderText = value;
                RaisePropertyChanged(() => OneOrderPlaceholderText);
            }
        }

        public string ConstantPlaceholderText
        {
            get { return _constantPlaceholderText; }
            set
            {
                if (string.Equals(_constantPlaceholderText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _constantPlaceholderText = value;
                RaisePropertyChanged(() => ConstantPlaceholderText);
            }
        }

        public string ThirdOrderPlaceholder
        {
            get { return _thirdOrderPlaceholder; }
            set
            {
                if (string.Equals(_thirdOrderPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _thirdOrderPlaceholder = value;
                RaisePropertyChanged(() => ThirdOrderPlaceholder);
            }
        }

        public string SecondOrderPlaceholder
        {
            get { return _secondOrderPlaceholder; }
            set
            {
                if (string.Equals(_secondOrderPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _secondOrderPlaceholder = value;
                RaisePropertyChanged(() => SecondOrderPlaceholder);
            }
        }


        public string OneOrderPlaceholder
        {
            get { return _oneOrderPlaceholder; }
            set
            {
                if (string.Equals(_oneOrderPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _oneOrderPlaceholder = value;
                RaisePropertyChanged(() => OneOrderPlaceholder);
            }
        }

        public string ConstantPlaceholder
        {
            get { return _constantPlaceholder; }
            set
            {
                if (string.Equals(_constantPlaceholder, value, StringComparison.Ordinal))
                {
                    return;
                }

                _constantPlaceholder = value;
                RaisePropertyChanged(() => ConstantPlaceholder);
            }
        }


        public bool EnableInput
        {
            get { return _enableInput; }
            set
            {
                if (_enableInput == value)
                {
                    return;
                }

                _enableInput = value;
                RaisePropertyChanged(() => EnableInput);
            }
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            protected set
            {
                // Nullable.Equals treats two nulls as equal, so repeated null assignments raise no
                // notification. The value only turns true here, through OkCommand.
                if (Nullable.Equals(DialogResult, value))
                {
                    return;
                }

                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        /// <summary>
        /// The setter is public, so code outside the change commands can also override the
        /// validation result.
        /// </summary>
        public bool OkButtonEnable
        {
            get { return _okButtonEnable; }
            set
            {
                if (_okButtonEnable == value)
                {
                    return;
                }

                _okButtonEnable = value;
                RaisePropertyChanged(() => OkButtonEnable);
            }
        }

        /// <summary>
        /// Assigned once in the constructor. The protected setter keeps replacement within derived
        /// classes.
        /// </summary>
        public ReactiveCommand OkCommand
        {
            get { return _okCommand; }
            protected set
            {
                if (Equals(_okCommand, value))
                {
                    return;
                }

                _okCommand = value;
                RaisePropertyChanged(() => OkCommand);
            }
        }

        public ReactiveCommand ThirdOrderPlaceholderChangedCommand
        {
            get { return _thirdOrderPlaceholderChangedCommand; }
            protected set
            {
                if (Equals(_thirdOrderPlaceholderChangedCommand, value))
                {
                    return;
                }

                _thirdOrderPlaceholderChangedCommand = value;
                RaisePropertyChanged(() => ThirdOrderPlaceholderChangedCommand);
            }
        }

        public ReactiveCommand SecondOrderPlaceChangedCommand
        {
            get { return _secondOrderPlaceChangedCommand; }
            protected set
            {
                if (Equals(_secondOrderPlaceChangedCommand, value))
                {
                    return;
                }

                _secondOrderPlaceChangedCommand = value;
                RaisePropertyChanged(() => SecondOrderPlaceChangedCommand);
            }
        }

        public ReactiveCommand OneOrderPlaceholderChangedCommand
        {
            get { return _oneOrderPlaceholderChangedCommand; }
            protected set
            {
                if (Equals(_oneOrderPlaceholderChangedCommand, value))
                {
                    return;
                }

                _oneOrderPlaceholderChangedCommand = value;
                RaisePropertyChanged(() => OneOrderPlaceholderChangedCommand);
            }
        }


        public ReactiveCommand ConstantPlaceChangedCommand
        {
            get { return _constantPlaceChangedCommand; }
            protected set
            {
                if (Equals(_constantPlaceChangedCommand, value))
                {
                    return;
                }

                _constantPlaceChangedCommand = value;
                RaisePropertyChanged(() => ConstantPlaceChangedCommand);
            }
        }
        #endregion

        #region 静态成员

        /// <summary>
        /// Static, so a value set here is shared by every instance of this class.
        /// </summary>
        public static string DefaultCancelText { get; set; }

        public static string DefaultOkText { get; set; }

        #endregion

        #region Property  


        /// <summary>
        /// object.Equals compares dictionaries by reference, so assigning a different dictionary
        /// with identical entries still raises the change.
        /// </summary>
        public System.Collections.Generic.Dictionary<int, string> dictionnary
        {
            get { return _dictionnary; }
            set
            {
                if (object.Equals(_dictionnary, value))
                {
                    return;
                }

                _dictionnary = value;
                RaisePropertyChanged(() => dictionnary);
            }
        }
        #endregion
        private System.Collections.Generic.Dictionary<int, string> _dictionnary;

    }
}
