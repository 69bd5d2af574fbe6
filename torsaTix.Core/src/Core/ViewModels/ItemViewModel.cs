/*
 * Base for one device entry in a scan list, holding the text and flags that a list row binds to.
 * The constructor picks the display name, the unit and the select command, and it routes every
 * change of Reading to the overridable OnReading. Selecting the entry calls ShowDeviceViewModel,
 * which acts only for reachable statuses. If a subclass names a page type, it builds that page,
 * hands it _systemParam and a DevicePageParameter, and navigates to it. Otherwise it falls back to
 * ItemAction.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.File;
using MvvmCross.ViewModels;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Mldp;
using torsaTix.Shared.ViewModels.Level;

// ReSharper disable ConditionIsAlwaysTrueOrFalse
namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public abstract class ItemViewModel : MvxViewModel
    {
        #region Fields

        /// <summary>
        /// Handed to the device page on selection, and for non-beacon items its SoftVersion and
        /// HardVersion replace the versions in the page parameter. It must be non-null by then for
        /// non-beacon items: otherwise reading its versions throws, the catch only logs, and no
        /// navigation happens.
        /// </summary>
        protected SystemParam _systemParam;

        #endregion

        #region Ctor

        /// <summary>
        /// When sys is a sensor-instead parameter, Name and OriginalProductId come from
        /// sys.OriginalProductId, while ProductId and Unit still come from id. WhenAnyValue emits
        /// the current value on subscription, so OnReading(null) runs here. Because it is virtual,
        /// a subclass override runs before that subclass's own constructor body.
        /// </summary>
        protected ItemViewModel(ProductId id, SystemParam sys = null)
        {
            if (sys != null && sys.IsSensorInstead)
            {
                OriginalProductId = sys.OriginalProductId;
                Name = sys.OriginalProductId.ToText();
            }
            else
            {
                Name = id.ToText();
            }

            ProductName = string.Empty;
            ProductId = id;
            Unit = id.GetUnit();
            SelectedCommand = new MvxAsyncCommand(ShowDeviceViewModel);
            HasTemp = false;
            this.WhenAnyValue(x => x.Reading).Subscribe(r => { OnReading(r); });
        }

        #endregion

        #region Properties

        private torsaTix.Model.ProductId _productId;
        public torsaTix.Model.ProductId ProductId
        {
            get => _productId;
            set
            {
                if (_productId == value)
                    return;
                _productId = value;
                // Key is built from ProductId, so bindings on Key must be told as well.
                RaisePropertyChanged(() => Key);
                RaisePropertyChanged(() => ProductId);
            }
        }

        private torsaTix.Model.ProductId _originalProductId;
        public torsaTix.Model.ProductId OriginalProductId
        {
            get => _originalProductId;
            set
            {
                if (_originalProductId == value)
                    return;
                _originalProductId = value;
                RaisePropertyChanged(() => OriginalProductId);
            }
        }

        private Guid _deviceGuid;
        public virtual Guid DeviceGuid
        {
            get => _deviceGuid;
            set
            {
                if (_deviceGuid == value)
                    return;
                _deviceGuid = value;
                RaisePropertyChanged(() => DeviceGuid);
            }
        }

        /// <summary>
        /// The product argument is ignored. A null or empty device name keeps the current Name.
        /// </summary>
        public virtual void UpdateName(string device, string product)
        {
            if (!string.IsNullOrEmpty(device))
                Name = device;
        }

        public virtual bool IsItemVisible()
        {
            // An entry is hidden while its product is Unknown or it reports NotReachable.
            return ProductId != ProductId.Unknown && Status != MldpStatus.NotReachable;
        }

        public virtual void OnStop()
        {
        }

        #endregion

        #region Command Action

        private IMvxCommand _selectedCommand;

        public IMvxCommand SelectedCommand
        {
            get => _selectedCommand;
            set
            {
                if (Equals(_selectedCommand, value))
                    return;
                _selectedCommand = value;
                RaisePropertyChanged(() => SelectedCommand);
            }
        }

        protected async Task ShowDeviceViewModel()
        {
            // Selection does nothing unless the device is Online, in Bootloader or a Sensor.
            if (Status != MldpStatus.Online && Status != MldpStatus.Bootloader && Status != MldpStatus.Sensor)
            {
                return;
            }

            var vmType = GetViewModelType();

            try
            {
                if (vmType != null)
                {
                    IMvxNavigationService n = Mvx.Resolve<IMvxNavigationService>();
                    // IoCConstruct builds a fresh page with its dependencies injected. The as-cast
                    // gives null when the type is not a DevicePageViewModel, and then
                    // SetSystemParam is skipped.
                    var vm = Mvx.IoCProvider.IoCConstruct(vmType) as DevicePageViewModel;
                    if (vm != null)
                    {
                        vm.SetSystemParam(_systemParam);
                    }
                    // Built before the version overwrite, so an override of GetDevicePageParameter
                    // can add fields without losing them.
                    var p = GetDevicePageParameter();
                    if (!p.IsBeacon)
                    {
                        p.FwVersion = _systemParam.SoftVersion;
                        p.HardVersion = _systemParam.HardVersion;
                    }

                    await n.Navigate(vm, p);
                }
            }
            catch (Exception e)
            {
                LogUtil.Info(e.ToString());
            }

            // ItemAction is the fallback only for entries with no page type. It still runs after a
            // failed navigation only when vmType was null.
            if (vmType == null)
            {
                await ItemAction();
            }
        }

        /// <summary>
        /// Carries the item's own FwVersion and HardVersion. ShowDeviceViewModel replaces both for
        /// non-beacon items, so these values reach the page only for beacons.
        /// </summary>
        protected virtual DevicePageParameter GetDevicePageParameter()
        {
            return new DevicePageParameter()
            {
                ProductId = ProductId,
                SerialNum = SerialNumber,
                DeviceGuid = DeviceGuid,
                ProductName = this.Name,
                HardVersion = HardVersion,
                FwVersion = FwVersion,
                OriginalProductId = OriginalProductId
            };
        }

        protected virtual Type GetViewModelType()
        {
            return null;
        }

        /// <summary>
        /// The default does nothing. Yielding keeps the method truly asynchronous for callers that
        /// await it.
        /// </summary>
        protected async virtual Task ItemAction()
        {
            await Task.Yield();
        }
        #endregion

        #region Observable Properties

        private string _fwVersion;

        /// <summary>
        /// Each setter below returns early on an equal value, ordinal for strings, so
        /// PropertyChanged fires only on a real change.
        /// </summary>
        public string FwVersion
        {
            get => _fwVersion;
            set
            {
                if (string.Equals(_fwVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _fwVersion = value;
                RaisePropertyChanged(() => FwVersion);
            }
        }

        private string _hardVersion;

        public string HardVersion
        {
            get => _hardVersion;
            set
            {
                if (string.Equals(_hardVersion, value, StringComparison.Ordinal))
                {
                    return;
                }
                _hardVersion = value;
                RaisePropertyChanged(() => HardVersion);
            }
        }

        private string _serialNumber;

        public string SerialNumber
        {
            get => _serialNumber;
            set
            {
                if (string.Equals(_serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _serialNumber = value;
                // Key also depends on SerialNumber, so it is raised here too.
                RaisePropertyChanged(() => Key);
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        private string _productNumber;

        public string ProductNumber
        {
            get => _productNumber;
            set
            {
                if (string.Equals(_productNumber, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productNumber = value;
                RaisePropertyChanged(() => ProductNumber);
            }
        }

        private string _name;

        public string Name
        {
            get => _name;
            set
            {
                if (string.Equals(_name, value, StringComparison.Ordinal))
                {
                    return;
                }
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private string _info;

        public string Info
        {
            get => _info;
            set
            {
                if (string.Equals(_info, value, StringComparison.Ordinal))
                {
                    return;
                }
                _info = value;
                RaisePropertyChanged(() => Info);
            }
        }

        private string _mac;

        public string Mac
        {
            get => _mac;
            set
            {
                if (string.Equals(_mac, value, StringComparison.Ordinal))
                {
                    return;
                }
                _mac = value;
                RaisePropertyChanged(() => Mac);
            }
        }

        private MldpStatus _status;

        public MldpStatus Status
        {
            get => _status;
            set
            {
                if (_status == value)
                    return;
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private string _productName;

        public string ProductName
        {
            get => _productName;
            set
            {
                if (string.Equals(_productName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }


        #region Probe

        private string _reading;

        public string Reading
        {
            get => _reading;
            set
            {
                if (string.Equals(_reading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _reading = value;
                RaisePropertyChanged(() => Reading);
            }
        }


        private string _extensionSt500Reading;

        public string ExtensionSt500Reading
        {
            get => _extensionSt500Reading;
            set
            {
                if (string.Equals(_extensionSt500Reading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _extensionSt500Reading = value;
                RaisePropertyChanged(() => ExtensionSt500Reading);
            }
        }

        private string _st588PTSAReading;
        public string ST588PTSAReading
        {
            get => _st588PTSAReading;
            set
            {
                if (string.Equals(_st588PTSAReading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _st588PTSAReading = value;
                RaisePropertyChanged(() => ST588PTSAReading);
            }
        }

        private string _readingName;

        public string ReadingName
        {
            get => _readingName;
            set
            {
                if (string.Equals(_readingName, value, StringComparison.Ordinal))
                {
                    return;
                }
                _readingName = value;
                RaisePropertyChanged(() => ReadingName);
            }
        }

        /// <summary>
        /// Defaults to the ppb resource text until a subclass sets a unit.
        /// </summary>
        private string _readingUnit = Resources.Resources.G_ppb;

        public string ReadingUnit
        {
            get => _readingUnit;
            set
            {
                if (string.Equals(_readingUnit, value, StringComparison.Ordinal))
                {
                    return;
                }
                _readingUnit = value;
                RaisePropertyChanged(() => ReadingUnit);
            }
        }

        private bool _hasST588PTSAReading;
        public bool HasST588PTSAReading
        {
            get => _hasST588PTSAReading;
            set
            {
                if (_hasST588PTSAReading == value)
                {
                    return;
                }
                _hasST588PTSAReading = value;
                RaisePropertyChanged(() => HasST588PTSAReading);
            }
        }

        private bool _is588Platform;
        public bool Is588Platform
        {
            get => _is588Platform;
            set
            {
                if (_is588Platform == value)
                {
                    return;
                }
                _is588Platform = value;
                RaisePropertyChanged(() => Is588Platform);
            }
        }
        private string _st723TempReading;
        public string ST723TempReading
        {
            get => _st723TempReading;
            set
            {
                if (string.Equals(_st723TempReading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _st723TempReading = value;
                RaisePropertyChanged(() => ST723TempReading);
            }
        }

        private string _metricReading;

        public string MetricReading
        {
            get => _metricReading;
            set
            {
                if (string.Equals(_metricReading, value, StringComparison.Ordinal))
                {
                    return;
                }
                _metricReading = value;
                RaisePropertyChanged(() => MetricReading);
            }
        }


        private bool _hasOrp;

        public bool HasOrp
        {
            get => _hasOrp;
            set
            {
                if (_hasOrp == value)
                {
                    return;
                }
                _hasOrp = value;
                RaisePropertyChanged(() => HasOrp);
            }
        }

        private bool _hasTemp;

        public bool HasTemp
        {
            get => _hasTemp;
            set
            {
                if (_hasTemp == value)
                {
                    return;
                }
                _hasTemp = value;
                RaisePropertyChanged(() => HasTemp);
            }
        }

        private bool _hasExtensionSt500;

        public bool HasExtensionSt500
        {
            get => _hasExtensionSt500;
            set
            {
                if (_hasExtensionSt500 == value)
                {
                    return;
                }
                _hasExtensionSt500 = value;
                RaisePropertyChanged(() => HasExtensionSt500);
            }
        }
        #endregion

        #endregion

        #region Method

        /// <summary>
        /// The default shows the raw Reading text unchanged. Subclasses that convert units override
        /// this.
        /// </summary>
        public virtual void OnReading(string reading)
        {
            MetricReading = reading;
        }

        #endregion

        private string _unit;

        public string Unit
        {
            get => _unit;
            set
            {
                if (string.Equals(_unit, value, StringComparison.Ordinal))
                {
                    return;
                }
                _unit = value;
                RaisePropertyChanged(() => Unit);
            }
        }

        /// <summary>
        /// String concatenation treats a null SerialNumber as empty, so before a serial is known
        /// the key is only the product id text.
        /// </summary>
        public string Key => ProductId + SerialNumber;
    }
}
