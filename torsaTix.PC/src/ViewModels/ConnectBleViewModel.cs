/*
 * Backs a modal selection over an array of scan results. The constructor stores the results and
 * builds OkCommand, which sets DialogResult to true and then closes this view model through the
 * MvvmCross navigation service. SelectedBleIndex holds the chosen position, and DialogResult stays
 * false unless OK has run.
 */
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ReactiveUI;
using torsaTix.Rn4020;

namespace torsaTix.PC.ViewModels
{
    public class ConnectBleViewModel : MvxViewModel
    {
        public ConnectBleViewModel(ScanResult[] scanResults)
        {
            ScanResults = scanResults;
            OkCommand = ReactiveCommand.Create(() =>
            {
                // DialogResult is set before Close, so the value is already true by the time the
                // view model is closed.
                this.DialogResult = true;
                Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
            });
        }

        #region 属性
        private ScanResult[] _scanResults;
        public ScanResult[] ScanResults
        {
            get { return _scanResults; }
            set
            {
                // object.Equals compares arrays by reference, so assigning a new array with the
                // same contents still raises the change.
                if (object.Equals(ScanResults, value))
                {
                    return;
                }

                _scanResults = value;
                RaisePropertyChanged(() => ScanResults);
            }
        }

        private bool _dialogResult;
        public bool DialogResult
        {
            get { return _dialogResult; }
            set
            {
                if (_dialogResult == value)
                {
                    return;
                }

                _dialogResult = value;
                RaisePropertyChanged(() => DialogResult);
            }
        }

        /// <summary>
        /// Starts at 0. Nothing here checks it against the length of ScanResults.
        /// </summary>
        private int _selectedBleIndex;
        public int SelectedBleIndex
        {
            get { return _selectedBleIndex; }
            set
            {
                if (_selectedBleIndex == value)
                {
                    return;
                }

                _selectedBleIndex = value;
                RaisePropertyChanged(() => SelectedBleIndex);
            }
        }

        private ReactiveCommand _okCommand;
        public ReactiveCommand OkCommand
        {
            get { return _okCommand; }
            set
            {
                if (object.Equals(_okCommand, value))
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
