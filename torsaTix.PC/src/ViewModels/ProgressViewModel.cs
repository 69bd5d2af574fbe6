/*
 * Backs a progress dialog with bindable progress, title, status, cancel visibility, error code and
 * result properties, each raising a change notification only when the new value differs. A caller
 * assigns ProgressAction and awaits RunProgress, which runs the action on a thread-pool task and
 * passes this model in, so the action can report progress and results through these properties.
 * CancelCommand signals the model's single cancellation source, and RunProgress logs the resulting
 * cancellation instead of rethrowing it.
 */
using Acr.UserDialogs;
using MvvmCross.ViewModels;
using ReactiveUI;
using System;
using System.Threading;
using System.Threading.Tasks;
using torsaTix.Model;

namespace torsaTix.PC.ViewModels
{
    public class ProgressViewModel : MvxViewModel, IProgressDialog
    {
        /// <summary>
        /// One source serves the model's whole lifetime; once canceled it stays canceled, so any
        /// later RunProgress call on the same model is canceled before its action starts.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        private int _percentComplete;
        private string _title = Properties.Resources.LevelDatalogTab_Str_33_0_0;
        private string _status;
        private string _isCancel = "Hidden";
        private int errorCode;
        private object resultObject;
        private ReactiveCommand _cancelCommand;
        private Func<ProgressViewModel, Task> _progressAction;

        public ProgressViewModel()
        {
            IsShowing = true;
            // The command calls CancelAction, so binding it to a button cancels the shared token
            // source.
            CancelCommand = ReactiveCommand.Create(CancelAction);
        }

        public void CancelAction()
        {
            _cts.Cancel();
        }

        public bool IsShowing { get; }

        public void Show()
        {
        }

        public void Hide()
        {
        }

        public void Dispose()
        {
        }

        public int PercentComplete
        {
            get { return _percentComplete; }
            set
            {
                // Returning early on an equal value means bindings get no change notification when
                // nothing changed; the other setters follow the same rule.
                if (_percentComplete == value) { return; }

                _percentComplete = value;
                RaisePropertyChanged(() => PercentComplete);
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) { return; }

                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal)) { return; }

                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string IsCancel
        {
            get { return _isCancel; }
            set
            {
                if (string.Equals(_isCancel, value, StringComparison.Ordinal)) { return; }

                _isCancel = value;
                RaisePropertyChanged(() => IsCancel);
            }
        }

        public int ErrorCode
        {
            get { return errorCode; }
            set
            {
                if (errorCode == value) { return; }

                errorCode = value;
                RaisePropertyChanged(() => ErrorCode);
            }
        }

        public object ResultObject
        {
            get { return resultObject; }
            set
            {
                if (object.Equals(resultObject, value)) { return; }

                resultObject = value;
                RaisePropertyChanged(() => ResultObject);
            }
        }

        public ReactiveCommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (object.Equals(_cancelCommand, value)) { return; }
                _cancelCommand = value;
                RaisePropertyChanged(() => CancelCommand);
            }
        }

        public Func<ProgressViewModel, Task> ProgressAction
        {
            get { return _progressAction; }
            set
            {
                // Delegate equality compares target and method, so assigning the same delegate
                // again raises no notification.
                if (Equals(ProgressAction, value)) { return; }
                _progressAction = value;
                RaisePropertyChanged(() => ProgressAction);
            }
        }

        public async Task RunProgress()
        {
            try
            {
                // The token only reaches Task.Run, so cancelling before the task starts skips the
                // action, while an action that is already running is not interrupted by it.
                // ProgressAction must be set first, because a null action throws out of this
                // await.
                await Task.Run(async () =>
                {
                    await ProgressAction.Invoke(this);
                }, _cts.Token);
            }
            catch (TaskCanceledException)
            {
                // Only cancellation is swallowed here; any other exception from the action
                // propagates to the caller of RunProgress.
                LogUtil.Info(Properties.Resources.ProgressViewModel_TaskCancel);
            }
        }

        public bool? DialogResult { get; }
    }
}
