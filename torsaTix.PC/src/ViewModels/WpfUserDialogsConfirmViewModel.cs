/*
 * Backs a modal confirmation that implements MvvmDialogs' IModalDialogViewModel. The constructor
 * stores the message, the title and the two button captions, then builds OkCommand, which only
 * sets DialogResult to true. DialogResult starts as null, and nothing in this class sets it to
 * false.
 */
using MvvmCross.ViewModels;
using MvvmDialogs;
using ReactiveUI;
using System;
using System.ComponentModel;

namespace torsaTix.PC.ViewModels
{
    public class WpfUserDialogsConfirmViewModel : MvxViewModel, IModalDialogViewModel, INotifyPropertyChanged
    {
        #region 字段

        private string _message;
        private string _title;
        private string _okText;
        private string _cancelText;
        /// <summary>
        /// Null until OK runs, and it only becomes true here. Its setter raises change
        /// notification, which the bound view needs in order to see the result.
        /// </summary>
        private bool? _dialogResult;
        private ReactiveCommand _okCommand;

        #endregion

        public WpfUserDialogsConfirmViewModel(string message, string title, string okText, string cancelText)
        {
            this.Message = message;
            this.Title = title;
            this.OkText = okText;
            this.CancelText = cancelText;

            // Built once in the constructor. Because the setter is protected, only a derived class
            // can replace the command.
            OkCommand = ReactiveCommand.Create(() =>
            {
                DialogResult = true;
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

        public bool? DialogResult
        {
            get { return _dialogResult; }
            protected set
            {
                // Nullable.Equals treats two nulls as equal, so setting null while the value is
                // already null raises no notification. Reading the getter here gives the same
                // result as reading the field.
                if (Nullable.Equals(DialogResult, value))
                {
                    return;
                }

                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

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

        #endregion
    }
}
