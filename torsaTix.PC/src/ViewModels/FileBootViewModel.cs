/*
 * Abstract base for device view models that read a binary file from disk and report update
 * progress. The constructor hides the factory controls and copies the firmware version and the
 * boot flag from the page parameter. OpenFile reads the bytes at BinFilePath through the MvvmCross
 * file store, and ProgressAction forwards progress numbers to UpdateFirmwareViewModel. Derived
 * classes provide UpdateFirmwareCommand through its protected setter.
 */
using MvvmCross;
using MvvmCross.Plugin.File;
using System.Threading.Tasks;
using System.Windows;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.PC.Helpers;
using WPF.Bootstrap.Controls;

namespace torsaTix.PC.ViewModels
{
    public abstract class FileBootViewModel : SystemXFViewModel
    {
        /// <summary>
        /// Copied from param.IsBoot in the constructor. It stays false when param is null.
        /// </summary>
        protected bool IsBootMode;

        #region 属性

        private string _binFilePath;

        private string _info;

        private string _binInfo;

        /// <summary>
        /// The enum default would be Visible, but the constructor sets Collapsed straight away.
        /// </summary>
        private Visibility _factoryVisibility;

        private bool _isFactory;

        public string BinFilePath
        {
            get { return _binFilePath; }
            set
            {
                if (string.Equals(_binFilePath, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _binFilePath = value;
                RaisePropertyChanged(() => BinFilePath);
            }
        }

        public string Info
        {
            get { return _info; }
            set
            {
                if (string.Equals(_info, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _info = value;
                RaisePropertyChanged(() => Info);
            }
        }

        public string BinInfo
        {
            get { return _binInfo; }
            set
            {
                if (string.Equals(_binInfo, value, System.StringComparison.Ordinal))
                {
                    return;
                }

                _binInfo = value;
                RaisePropertyChanged(() => BinInfo);
            }
        }

        public Visibility FactoryVisibility
        {
            get { return _factoryVisibility; }
            set
            {
                if (_factoryVisibility == value)
                {
                    return;
                }

                _factoryVisibility = value;
                RaisePropertyChanged(() => FactoryVisibility);
            }
        }

        public bool IsFactory
        {
            get { return _isFactory; }
            set
            {
                if (_isFactory == value)
                {
                    return;
                }

                _isFactory = value;
                RaisePropertyChanged(() => IsFactory);
            }
        }

        /// <summary>
        /// Only derived classes can assign the command. The setter raises change notification, so a
        /// command that is assigned after binding still reaches the view.
        /// </summary>
        public System.Windows.Input.ICommand UpdateFirmwareCommand
        {
            get { return _updateFirmwareCommand; }
            protected set
            {
                if (Equals(_updateFirmwareCommand, value))
                {
                    return;
                }

                _updateFirmwareCommand = value;
                RaisePropertyChanged(() => UpdateFirmwareCommand);
            }
        }

        #endregion


        /// <summary>
        /// Returns the whole file as bytes. If the read fails, it shows an error box over the main
        /// window and returns null, so callers must check for null before they use the result.
        /// </summary>
        protected async Task<byte[]> OpenFile()
        {
            IMvxFileStoreAsync fileStore = Mvx.Resolve<IMvxFileStoreAsync>();
            // BinFilePath is passed as it is, so this reads whatever path the view last bound into
            // it.
            TryResult<byte[]> tryReadBinaryFileAsync = await fileStore.TryReadBinaryFileAsync(BinFilePath);
            if (!tryReadBinaryFileAsync.OperationSucceeded)
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, TranslateHelper.GetString("File_Bin_error"), "torsaTix", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            return tryReadBinaryFileAsync.Result;
        }


        /// <summary>
        /// Has the shape of an Action&lt;int&gt;, so it can be handed over as a progress callback.
        /// The value is copied without any range check.
        /// </summary>
        protected void ProgressAction(int progress)
        {
            UpdateFirmwareViewModel.Progress = progress;
        }

        protected FileBootViewModel(ModbusRtuDevice device, DevicePageParameter param, SystemParam system, DevicePageViewModel parentViewModel) : base(device, param, system, parentViewModel)
        {
            // Set first so the factory controls start hidden. Nothing in this class makes them
            // visible again.
            FactoryVisibility = Visibility.Collapsed;

            // With a null param, Info keeps its default of null and IsBootMode stays false.
            if (param != null)
            {
                this.Info = param.FwVersion;
                this.IsBootMode = param.IsBoot;
            }
        }

        private System.Windows.Input.ICommand _updateFirmwareCommand;
    }
}
