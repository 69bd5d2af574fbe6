/*
 * Backs a WPF text-prompt dialog built from an Acr.UserDialogs PromptConfig. The constructor
 * copies the config's texts into change-notifying properties and decides whether OK starts
 * enabled. PlaceHolderChangedCommand passes the current PlaceHolder text to the config's
 * OnTextChanged callback and uses the returned IsValid to enable or disable OK. OkCommand sets
 * DialogResult to true, which is the value the IModalDialogViewModel contract exposes as the
 * dialog's outcome.
 */
using System;
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using MvvmDialogs;
using ReactiveUI;

namespace torsaTix.PC.ViewModels
{
    public class WpfUserDialogsPromptViewModel : MvxViewModel, IModalDialogViewModel
    {
        private string _Message;
        private string _Title;
        private string _OkText;
        private string _CancelText;
        private string _PlaceHolder;
        private bool _EnableInput;
        private bool? _DialogResult;
        private bool _OkButtonEnable;
        private ReactiveCommand _OkCommand;
        private ReactiveCommand _PlaceHolderChangedCommand;
        public WpfUserDialogsPromptViewModel(PromptConfig config)
        {
            this.Message = config.Message;
            this.Title = config.Title;
            this.OkText = config.OkText;
            this.CancelText = config.CancelText;
            this.PlaceHolder = config.Placeholder;
            this.EnableInput = true;

            // OK starts enabled only for a Name prompt that has a non-null placeholder and whose
            // OK text is exactly "Next". In every other case it stays false until
            // PlaceHolderChangedCommand runs.
            if (config.InputType == Acr.UserDialogs.InputType.Name && this.PlaceHolder != null)
            {
                if (this.OkText == "Next")
                {
                    this.OkButtonEnable = true;
                }
            }

            this.OkCommand = ReactiveCommand.Create(() =>
            {
                this.DialogResult = true;
            });

            // PlaceHolder serves as the bound input text here, so each change is sent to
            // OnTextChanged. With no callback, OkButtonEnable takes whatever IsValid the new args
            // object holds.
            this.PlaceHolderChangedCommand = ReactiveCommand.Create(() =>
            {
                var textArgs = new PromptTextChangedArgs();
                textArgs.Value = this.PlaceHolder;
                if (config.OnTextChanged != null)
                    config.OnTextChanged(textArgs);
                this.OkButtonEnable = textArgs.IsValid;
            });
        }

        public string Message
        {
            get { return _Message; }
            // Ordinal comparison means a change in case alone, such as "ok" to "OK", still counts
            // as a change and raises PropertyChanged.
            set { if (!String.Equals(_Message, value, StringComparison.Ordinal)) { _Message = value; RaisePropertyChanged(nameof(Message)); } }
        }
        public string Title
        {
            get { return _Title; }
            set { if (!String.Equals(_Title, value, StringComparison.Ordinal)) { _Title = value; RaisePropertyChanged(nameof(Title)); } }
        }
        public string OkText
        {
            get { return _OkText; }
            set { if (!String.Equals(_OkText, value, StringComparison.Ordinal)) { _OkText = value; RaisePropertyChanged(nameof(OkText)); } }
        }
        public string CancelText
        {
            get { return _CancelText; }
            set { if (!String.Equals(_CancelText, value, StringComparison.Ordinal)) { _CancelText = value; RaisePropertyChanged(nameof(CancelText)); } }
        }
        public string PlaceHolder
        {
            get { return _PlaceHolder; }
            set { if (!String.Equals(_PlaceHolder, value, StringComparison.Ordinal)) { _PlaceHolder = value; RaisePropertyChanged(nameof(PlaceHolder)); } }
        }
        public bool EnableInput
        {
            get { return _EnableInput; }
            set { if (_EnableInput == value) return; _EnableInput = value; RaisePropertyChanged(nameof(EnableInput)); }
        }

        /// <summary>
        /// Nullable, so null means the dialog has no result yet. The protected setter leaves
        /// OkCommand as the only public path to true, and Equals on two nulls raises no
        /// notification.
        /// </summary>
        public bool? DialogResult
        {
            get { return this._DialogResult; }
            protected set { if (Equals(this.DialogResult, value)) return; this._DialogResult = value; this.RaisePropertyChanged(nameof(DialogResult)); }
        }
        public bool OkButtonEnable
        {
            get { return this._OkButtonEnable; }
            set { if (_OkButtonEnable == value) return; _OkButtonEnable = value; RaisePropertyChanged(nameof(OkButtonEnable)); }
        }
        public ReactiveCommand OkCommand
        {
            get { return this._OkCommand; }
            protected set
            {
                if (Equals(this._OkCommand, value)) return;

                this._OkCommand = value;
                this.RaisePropertyChanged(nameof(OkCommand));
            }
        }
        public ReactiveCommand PlaceHolderChangedCommand
        {
            get { return this._PlaceHolderChangedCommand; }
            protected set
            {
                if (Equals(this._PlaceHolderChangedCommand, value)) return;

                this._PlaceHolderChangedCommand = value;
                this.RaisePropertyChanged(nameof(PlaceHolderChangedCommand));
            }
        }

    }
}
