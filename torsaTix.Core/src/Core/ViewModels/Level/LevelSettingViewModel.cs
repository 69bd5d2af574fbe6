/*
 * Runs the settings tab of a Modbus level-sensor device. When the tab starts it reads tank
 * geometry, density, sampling and display modes, screen-off time and comm parameters, then shows
 * them in the unit the user picks. Later it writes them back on Set or through the address and
 * parity/baud dialogs. Heights are held internally in inches, volume in gallons and density in
 * kg/m³. Display() turns these into the bound text properties, and the Store* handlers, which
 * ReactiveUI subscriptions call whenever that text changes, parse the text back into the internal
 * fields. The product id chooses the device path: submersible sensors use one parameter block,
 * radar sensors use raw registers committed by writing 1 to 43000, and other sensors use separate
 * sampling, display, screen-off and bucket calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ReactiveUI;
using torsaTix.Modbus;
using torsaTix.Core.Helpers;
using torsaTix.Model;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Shared.Message;
using torsaTix.Sqlite;
using torsaTix.Core.Resources;
using MvvmCross.Navigation;

namespace torsaTix.Core.ViewModels.Level
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class LevelSettingViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// Tank volume held in gallons; StartTab fills it from the device, StoreVolume from typed
        /// text, and SetAsync divides it by the max height to get the sectional area it writes.
        /// </summary>
        private float _volumeGallons;
        /// <summary>
        /// Installation height held in inches. Only the non-submersible path of StartTab reads it,
        /// so on submersible sensors it keeps its earlier value and is never sent to the device.
        /// </summary>
        private float _installationHeightInches;
        /// <summary>
        /// Maximum fill height held in inches; it is the divisor for every sectional-area value
        /// that SetAsync writes, and SetAsync refuses to write while it is 0.01 or less.
        /// </summary>
        private float _maxHeightInches;
        /// <summary>
        /// Density in kg/m³ as read from and written to the submersible parameter block; Display
        /// and StoreDencity scale it per display unit.
        /// </summary>
        private float _dencityKilogramM3;
        /// <summary>
        /// Dialog service resolved once from the MvvmCross container in the constructor; the async
        /// tasks below resolve their own instance when they run.
        /// </summary>
        private readonly IUserDialogs _dialogs;

        /// <summary>
        /// Backing field for HasStrappingTableCapibility, decided once in the constructor from
        /// product type and firmware version.
        /// </summary>
        private bool _hasStrappingTableCapibility;

        /// <summary>是否制动过密码 /// </summary>  
        private bool _hasPassword = false;

        /// <summary>
        /// Numeric Modbus slave address that GetCommParameters, ChangeModbusTask and SetModbusAddr
        /// all write to. SetModbusAddr parses it with ushort.TryParse, which leaves 0 here when
        /// ModbusAddr is not a number.
        /// </summary>
        public ushort uModbusAddr;

        /// <summary>
        /// Casts the base master with 'as' on every access, so it is null whenever the master is
        /// some other ModbusRtuMaster type; several methods return early on that null.
        /// </summary>
        private LevelModbusBleMaster _levelRtuMaster => ModbusRtuMaster as LevelModbusBleMaster;

        /// <summary>
        /// Text that ChangeModbusTask shows when an address change does not bring the progress
        /// dialog to 100 percent.
        /// </summary>
        private string _resetMessage = Resources.Resources.ProbeSettingViewModel_ResetMessage;
        public string ResetMessage
        {
            get => _resetMessage;
            protected set
            {
                // Every setter in this class first compares with the current value and returns
                // without notifying when it is equal, so bound views and the ReactiveUI
                // subscriptions in the constructor fire only on real changes. Strings are compared
                // ordinally.
                if (string.Equals(_resetMessage, value, StringComparison.Ordinal)) return;
                _resetMessage = value;
                RaisePropertyChanged(() => ResetMessage);
            }
        }

        /// <summary>
        /// Text that ChangeModbusTask shows when CommSettingsTask reports 100 percent, meaning the
        /// new address took effect.
        /// </summary>
        private string _effectMessage = Resources.Resources.ProbeSettingViewModel_EffeectMessage;
        public string EffectMessage
        {
            get => _effectMessage;
            protected set
            {
                if (string.Equals(_effectMessage, value, StringComparison.Ordinal)) return;
                _effectMessage = value;
                RaisePropertyChanged(() => EffectMessage);
            }
        }

        public bool HasStrappingTableCapibility
        {
            // True only for submersible sensors at firmware v1.1r126 or later and ultrasonic
            // sensors at v1.0r133 or later; every other product gets false.
            get { return _hasStrappingTableCapibility; }
            protected set
            {
                if (_hasStrappingTableCapibility == value) return;
                _hasStrappingTableCapibility = value;
                RaisePropertyChanged(() => HasStrappingTableCapibility);
            }
        }


        /// <summary>是否制动过密码 /// </summary>  
        public bool HasPassword
        {
            // Not set directly by views: the constructor subscribes to PasswordVM.HasPassword and
            // copies each value here.
            get { return _hasPassword; }
            protected set
            {
                if (_hasPassword == value) return;
                _hasPassword = value;
                RaisePropertyChanged(() => HasPassword);
            }
        }

        private PasswordVM _passwordVm;

        /// <summary>
        /// Password helper created in the constructor for the same master and product. Its
        /// HasPassword value feeds the CanExecute of SetCommand and StrappingTableCommand.
        /// </summary>
        public PasswordVM PasswordVM
        {
            get { return _passwordVm; }
            set
            {
                if (Equals(_passwordVm, value))
                    return;
                _passwordVm = value;
                RaisePropertyChanged(() => PasswordVM);
            }
        }


        private LevelStrappingTableViewModel _levelStrappingTableViewModel;

        public LevelStrappingTableViewModel LevelStrappingTableVM
        {
            get { return _levelStrappingTableViewModel; }
            set
            {
                if (Equals(_levelStrappingTableViewModel, value))
                    return;
                _levelStrappingTableViewModel = value;
                RaisePropertyChanged(() => LevelStrappingTableVM);
            }
        }


        private bool _isDataChanged;
        /// <summary>
        /// Set to true by the constructor's DeviceName/ProductName subscription. Because
        /// WhenAnyValue emits the current value on subscribe, it is already true right after
        /// construction. Only GetDeviceProperties and UpdateDeviceProperties clear it.
        /// </summary>
        public bool IsDataChanged
        {
            get => _isDataChanged;
            private set
            {
                if (_isDataChanged == value)
                    return;
                _isDataChanged = value;
                this.RaisePropertyChanged(() => IsDataChanged);
            }
        }

        //取样模式列表
        private List<string> _samplingModeItems;
        //显示选项列表
        private List<string> _displayItems;
        //显示模式

        private List<string> _displayUnits;
        //取样模式列表
        public List<string> SamplingModeItems
        {
            // Filled in the constructor from the _samplingMode keys, so the picker offers exactly
            // the labels that SetAsync can map back to register values.
            get => _samplingModeItems;
            set
            {
                if (Equals(_samplingModeItems, value))
                    return;
                _samplingModeItems = value;
                RaisePropertyChanged(() => SamplingModeItems);
            }
        }
        //显示选项列表

        public List<string> DisplayItems
        {
            // Filled from the _display keys in the constructor; SelectedDisplay must equal one of
            // these strings for SetAsync to write a display mode.
            get => _displayItems;
            set
            {
                if (Equals(_displayItems, value))
                    return;
                _displayItems = value;
                RaisePropertyChanged(() => DisplayItems);
            }
        }
        //显示模式

        public List<string> DisplayUnits
        {
            // Filled from the _displayUnit keys; the chosen entry becomes DisplayUnit, which
            // decides every unit conversion in this class.
            get => _displayUnits;
            set
            {
                if (Equals(_displayUnits, value))
                    return;
                _displayUnits = value;
                RaisePropertyChanged(() => DisplayUnits);
            }
        }

        /// <summary>
        /// Maps localized sampling labels to the raw values that StartTab compares with register
        /// 43012 and SetAsync passes to SetSamplingInterval. Keys come from resources, so two
        /// resources that translate to the same text would make this initializer throw a
        /// duplicate-key ArgumentException while the view model is being built.
        /// </summary>
        private readonly Dictionary<string, ushort> _samplingMode = new Dictionary<string, ushort>
        {
            {Resources.Resources.LevelSettingViewModel_SampleMode1 ,0},
            {Resources.Resources.LevelSettingViewModel_SampleMode2 ,10},
            {Resources.Resources.LevelSettingViewModel_SampleMode3 ,30},
            {Resources.Resources.LevelSettingViewModel_SampleMode4 ,180},
            {Resources.Resources.LevelSettingViewModel_SampleMode5 ,1800},
            {Resources.Resources.LevelSettingViewModel_SampleMode6 ,3600},
            {Resources.Resources.LevelSettingViewModel_SampleMode7 ,7200},
            {Resources.Resources.LevelSettingViewModel_SampleMode8 ,14400},
            {Resources.Resources.LevelSettingViewModel_SampleMode9 ,21600},
            {Resources.Resources.LevelSettingViewModel_SampleMode10 ,0xFFFF}
        };
        /// <summary>
        /// Maps localized unit labels to MetricUnit. The value decides which branch Display,
        /// StoreVolume, StoreInstallationHeight, StoreMaxHeight and StoreDencity take, and it is
        /// the flag written to the device. DisplayUnit is looked up here by exact string.
        /// </summary>
        public readonly Dictionary<string, MetricUnit> _displayUnit = new Dictionary<string, MetricUnit>
        {
            {Resources.Resources.LevelSettingViewModel_DispalyUnit1, MetricUnit.inHg},
            {Resources.Resources.LevelSettingViewModel_DispalyUnit2, MetricUnit.MH2O},
            {Resources.Resources.LevelSettingViewModel_DispalyUnit3, MetricUnit.MM}
        };

        /// <summary>
        /// Maps display-mode labels to the values 0 and 1 that StartTab matches against register
        /// 43014 and SetAsync sends through SetDisplayMode.
        /// </summary>
        private Dictionary<string, ushort> _display = new Dictionary<string, ushort>
        {
            {Resources.Resources.G_Distance ,0},
            {Resources.Resources.G_Level ,1}
        };

        private string _selectedMode;
        /// <summary>
        /// Label chosen from _samplingMode. StartTab sets it only when register 43012 holds a
        /// listed value, so an unknown device value leaves it unchanged, often null.
        /// </summary>
        public string SelectedMode
        {
            get
            {
                return _selectedMode;
            }
            set
            {
                if (string.Equals(_selectedMode, value, StringComparison.Ordinal)) return;
                _selectedMode = value;
                RaisePropertyChanged(() => SelectedMode);
            }
        }
        private string _selectedDisplay;
        /// <summary>
        /// Label chosen from _display, set by StartTab only when register 43014 holds 0 or 1.
        /// </summary>
        public string SelectedDisplay
        {
            get
            {
                return _selectedDisplay;
            }
            set
            {
                if (string.Equals(_selectedDisplay, value, StringComparison.Ordinal)) return;
                _selectedDisplay = value;
                RaisePropertyChanged(() => SelectedDisplay);
            }
        }

        private string _installationHeightString;
        /// <summary>
        /// Text shown in the current display unit. Each change runs StoreInstallationHeight through
        /// a constructor subscription, including the changes Display makes, so the inch value takes
        /// on the rounding of the shown text.
        /// </summary>
        public string InstallationHeightString
        {
            get => _installationHeightString;
            set
            {
                if (string.Equals(_installationHeightString, value, StringComparison.Ordinal)) return;
                _installationHeightString = value;
                RaisePropertyChanged(() => InstallationHeightString);
            }
        }

        private string _maxHeightString;
        /// <summary>
        /// Max-height text in the current unit; each change is parsed back into _maxHeightInches by
        /// StoreMaxHeight.
        /// </summary>
        public string MaxHeightString
        {
            get => _maxHeightString;
            set
            {
                if (string.Equals(_maxHeightString, value, StringComparison.Ordinal)) return;
                _maxHeightString = value;
                RaisePropertyChanged(() => MaxHeightString);
            }
        }

        private string _tankVolomeString;
        /// <summary>
        /// Volume text in the current unit; each change is parsed back into _volumeGallons by
        /// StoreVolume. Text that fails to parse leaves the stored volume unchanged.
        /// </summary>
        public string TankVolomeString
        {
            get => _tankVolomeString;
            set
            {
                if (string.Equals(_tankVolomeString, value, StringComparison.Ordinal)) return;
                _tankVolomeString = value;
                RaisePropertyChanged(() => TankVolomeString);
            }
        }

        private string _densityString;
        /// <summary>
        /// Density text in the current unit; each change passes the new text straight into
        /// StoreDencity.
        /// </summary>
        public string DensityString
        {
            get => _densityString;
            set
            {
                if (string.Equals(_densityString, value, StringComparison.Ordinal)) return;
                _densityString = value;
                RaisePropertyChanged(() => DensityString);
            }
        }

        private ushort _screenOff;
        /// <summary>
        /// 屏幕关闭时间
        /// </summary>
        public ushort ScreenOff
        {
            // Value from GetScreenOffTimeAsync in StartTab. SetAsync writes it back for every
            // product that is neither submersible nor radar, whether or not ScreenOffVisible is
            // true.
            get => _screenOff;
            set
            {
                if (_screenOff == value) return;
                _screenOff = value;
                RaisePropertyChanged(() => ScreenOff);
            }
        }

        private string _lengthUnit;
        public string LengthUnit
        {
            // Starts as a resource default and is replaced by MetricUnit.ToLengthUnit() each time
            // a valid DisplayUnit is chosen.
            get => _lengthUnit;
            set
            {
                if (string.Equals(_lengthUnit, value, StringComparison.Ordinal)) return;
                _lengthUnit = value;
                RaisePropertyChanged(() => LengthUnit);
            }
        }

        private string _volumeUnit;
        public string VolumeUnit
        {
            get => _volumeUnit;
            set
            {
                if (string.Equals(_volumeUnit, value, StringComparison.Ordinal)) return;
                _volumeUnit = value;
                RaisePropertyChanged(() => VolumeUnit);
            }
        }

        private string _selectedDisplayUnit;
        public string DisplayUnit
        {
            // Setting this label drives the constructor's unit subscription. When the label is a
            // _displayUnit key, that subscription updates the unit captions and
            // PageParameter.MetricUnit, redraws all values and publishes a UnitMessage.
            get => _selectedDisplayUnit;
            set
            {
                if (string.Equals(_selectedDisplayUnit, value, StringComparison.Ordinal)) return;
                _selectedDisplayUnit = value;
                RaisePropertyChanged(() => DisplayUnit);
            }
        }

        private string _densityUnit;
        public string DensityUnit
        {
            get => _densityUnit;
            set
            {
                if (string.Equals(_densityUnit, value, StringComparison.Ordinal)) return;
                _densityUnit = value;
                RaisePropertyChanged(() => DensityUnit);
            }
        }

        private string _logPeriod;
        public string LogPeriod
        {
            // Log period as text. StartTab fills it from the submersible parameter block, and
            // SetAsync sends it back only when it parses as a ushort.
            get => _logPeriod;
            set
            {
                if (string.Equals(_logPeriod, value, StringComparison.Ordinal)) return;
                _logPeriod = value;
                RaisePropertyChanged(() => LogPeriod);
            }
        }
        private uint _password;
        public uint Password
        {
            // Copied from SystemParam.Passweord in the constructor when a SystemParam is supplied;
            // otherwise it stays 0.
            get => _password;
            set
            {
                if (_password == value) return;
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        private string _modbusAddr;
        public string ModbusAddr
        {
            // Address as text. SetModbusAddr parses this string, not uModbusAddr, so
            // ChangeModbusTask sets it before it starts the change.
            get => _modbusAddr;
            set
            {
                if (string.Equals(_modbusAddr, value, StringComparison.Ordinal)) return;
                _modbusAddr = value;
                RaisePropertyChanged(() => ModbusAddr);
            }
        }

        private string _modbusCommDataBits;
        public string ModbusCommDataBits
        {
            get => _modbusCommDataBits;
            set
            {
                if (string.Equals(_modbusCommDataBits, value, StringComparison.Ordinal)) return;
                _modbusCommDataBits = value;
                RaisePropertyChanged(() => ModbusCommDataBits);
            }
        }

        private string _modbusCommStopBits;
        public string ModbusCommStopBits
        {
            get => _modbusCommStopBits;
            set
            {
                if (string.Equals(_modbusCommStopBits, value, StringComparison.Ordinal)) return;
                _modbusCommStopBits = value;
                RaisePropertyChanged(() => ModbusCommStopBits);
            }
        }

        private string _modbusCommParity;
        public string ModbusCommParity
        {
            get => _modbusCommParity;
            set
            {
                if (string.Equals(_modbusCommParity, value, StringComparison.Ordinal)) return;
                _modbusCommParity = value;
                RaisePropertyChanged(() => ModbusCommParity);
            }
        }

        private string _modbusCommBaudrate;
        public string ModbusCommBaudrate
        {
            get => _modbusCommBaudrate;
            set
            {
                if (string.Equals(_modbusCommBaudrate, value, StringComparison.Ordinal)) return;
                _modbusCommBaudrate = value;
                RaisePropertyChanged(() => ModbusCommBaudrate);
            }
        }

        private bool _setParityBaudVisible;
        public bool SetParity_Baud_Visible
        {
            // True only for LevelSensor205, the same product for which CommSettingsTask writes
            // parity and baud rate.
            get => _setParityBaudVisible;
            set
            {
                if (_setParityBaudVisible == value) return;
                _setParityBaudVisible = value;
                RaisePropertyChanged(() => SetParity_Baud_Visible);
            }
        }

        private bool _screenOffVisible;
        public bool ScreenOffVisible
        {
            // True only for 202 ultrasonic sensors, while SetAsync writes the screen-off time for
            // a wider set of products.
            get => _screenOffVisible;
            set
            {
                if (_screenOffVisible == value) return;
                _screenOffVisible = value;
                RaisePropertyChanged(() => ScreenOffVisible);
            }
        }

        /// <summary>
        /// GetCommParameters selects the entry whose text matches the device's SParity exactly;
        /// with no match the earlier selection stays.
        /// </summary>
        private ObservableCollection<string> _parityList = new ObservableCollection<string>
        {
            Resources.Resources.ParityList_1,
            Resources.Resources.ParityList_2,
            Resources.Resources.ParityList_3
        };
        /// <summary>
        /// Replacing this collection raises a change notification, but GetCommParameters always
        /// searches whichever list is current.
        /// </summary>
        public ObservableCollection<string> ParityList
        {
            get => _parityList;
            set
            {
                if (Equals(_parityList, value))
                    return;
                _parityList = value;
                RaisePropertyChanged(() => ParityList);
            }
        }

        private string _selectedParityString;
        public string SelectedParityString
        {
            get => _selectedParityString;
            set
            {
                if (string.Equals(_selectedParityString, value, StringComparison.Ordinal)) return;
                _selectedParityString = value;
                RaisePropertyChanged(() => SelectedParityString);
            }
        }

        /// <summary>
        /// Baud choices from resources. GetCommParameters compares the device baud rate, turned
        /// into a string, against these entries exactly, so a rate not listed leaves
        /// SelectedBaudString unchanged.
        /// </summary>
        private ObservableCollection<string> _baudList = new ObservableCollection<string>
        {
            Resources.Resources.Baud_1,
            Resources.Resources.Baud_6,
            Resources.Resources.Baud_7
        };
        public ObservableCollection<string> BaudList
        {
            get => _baudList;
            set
            {
                if (Equals(_baudList, value))
                    return;
                _baudList = value;
                RaisePropertyChanged(() => BaudList);
            }
        }

        private string _selectedBaudString;
        /// <summary>
        /// Passed unchanged as text to Set_Parity_Baud, together with SelectedParityString.
        /// </summary>
        public string SelectedBaudString
        {
            get => _selectedBaudString;
            set
            {
                if (string.Equals(_selectedBaudString, value, StringComparison.Ordinal)) return;
                _selectedBaudString = value;
                RaisePropertyChanged(() => SelectedBaudString);
            }
        }

        private ReactiveCommand _strappingTableCommand;
        public ReactiveCommand StrappingTableCommand
        {
            // Built in the constructor and executable only while PasswordVM.HasPassword is false.
            get => _strappingTableCommand;
            protected set
            {
                if (Equals(_strappingTableCommand, value))
                    return;
                _strappingTableCommand = value;
                RaisePropertyChanged(() => StrappingTableCommand);
            }
        }

        private ReactiveCommand _changeModbusCommand;
        public ReactiveCommand ChangeModbusCommand
        {
            // Built with no CanExecute, so address changes stay available whatever the password
            // state.
            get => _changeModbusCommand;
            set
            {
                if (Equals(_changeModbusCommand, value))
                    return;
                _changeModbusCommand = value;
                RaisePropertyChanged(() => ChangeModbusCommand);
            }
        }

        private ReactiveCommand _setCommand;
        public ReactiveCommand SetCommand
        {
            // Runs SetAsync and, like StrappingTableCommand, is executable only while
            // PasswordVM.HasPassword is false.
            get => _setCommand;
            protected set
            {
                if (Equals(_setCommand, value))
                    return;
                _setCommand = value;
                RaisePropertyChanged(() => SetCommand);
            }
        }

        private ReactiveCommand _setModbusAddrCommand;
        public ReactiveCommand SetModbusAddrCommand
        {
            get => _setModbusAddrCommand;
            set
            {
                if (Equals(_setModbusAddrCommand, value))
                    return;
                _setModbusAddrCommand = value;
                RaisePropertyChanged(() => SetModbusAddrCommand);
            }
        }

        private ReactiveCommand _commSettingsCommand;
        public ReactiveCommand CommSettingsCommand
        {
            get => _commSettingsCommand;
            set
            {
                if (Equals(_commSettingsCommand, value))
                    return;
                _commSettingsCommand = value;
                RaisePropertyChanged(() => CommSettingsCommand);
            }
        }

        private ReactiveCommand _setParityBaudCommand;
        public ReactiveCommand Set_Parity_Baud_Command
        {
            // Built from Set_Parity_Baud_Task, so running it yields the bool result of the write.
            get => _setParityBaudCommand;
            set
            {
                if (Equals(_setParityBaudCommand, value))
                    return;
                _setParityBaudCommand = value;
                RaisePropertyChanged(() => Set_Parity_Baud_Command);
            }
        }

        private ReactiveCommand _pvClearCommand;
        public ReactiveCommand PVClearCommand
        {
            get => _pvClearCommand;
            protected set
            {
                if (Equals(_pvClearCommand, value))
                    return;
                _pvClearCommand = value;
                RaisePropertyChanged(() => PVClearCommand);
            }
        }

        private MvxAsyncCommand _setPasswordCommand;
        public MvxAsyncCommand SetPasswordCommand
        {
            // An MvvmCross command rather than a ReactiveCommand; it only opens the password page.
            get => _setPasswordCommand;
            set
            {
                if (Equals(_setPasswordCommand, value))
                    return;
                _setPasswordCommand = value;
                RaisePropertyChanged(() => SetPasswordCommand);
            }
        }

        private bool _is202;
        public bool Is202
        {
            // True for 202 ultrasonic sensors and for every radar sensor; HasDisplay depends on
            // it.
            get => _is202;
            set
            {
                if (_is202 == value) return;
                _is202 = value;
                RaisePropertyChanged(() => Is202);
            }
        }

        private bool _isUltraSonicLevelSensor;
        public bool IsUltraSonicLevelSensor
        {
            get => _isUltraSonicLevelSensor;
            set
            {
                if (_isUltraSonicLevelSensor == value) return;
                _isUltraSonicLevelSensor = value;
                RaisePropertyChanged(() => IsUltraSonicLevelSensor);
            }
        }

        private bool _hasDisplay;
        public bool HasDisplay
        {
            // True only when Is202 holds and the product is not an ultrasonic model without a
            // display.
            get => _hasDisplay;
            set
            {
                if (_hasDisplay == value) return;
                _hasDisplay = value;
                RaisePropertyChanged(() => HasDisplay);
            }
        }

        private bool _isLsp;
        public bool IsLsp
        {
            // Marks submersible sensors. StartTab and SetAsync use the same product test to pick
            // the parameter-block path.
            get => _isLsp;
            set
            {
                if (_isLsp == value) return;
                _isLsp = value;
                RaisePropertyChanged(() => IsLsp);
            }
        }

        private bool _hasLog;
        public bool HasLog
        {
            // Starts equal to IsLsp, and the constructor then clears it for LspDL200 and LspDL300.
            get => _hasLog;
            set
            {
                if (_hasLog == value) return;
                _hasLog = value;
                RaisePropertyChanged(() => HasLog);
            }
        }

        private bool _isRadarSensor;
        public bool isRadarSensor
        {
            // Set once from the product id. SetModbusAddr, StartTab, SetAsync and
            // GetCommParameters check ProductId again instead of reading this.
            get => _isRadarSensor;
            set
            {
                if (_isRadarSensor == value) return;
                _isRadarSensor = value;
                RaisePropertyChanged(() => isRadarSensor);
            }
        }

        /// <summary>
        /// Parses both strings with VersionNum and returns whether the first is the same as or
        /// newer than the second, as in CheckVersion(FwVersion, "v1.1r126").
        /// </summary>
        protected bool CheckVersion(string ver1, string ver2)
        {
            var current = new VersionNum(ver1);
            var required = new VersionNum(ver2);
            return current.GreaterOrEqual(required);
        }


        /// <summary>
        /// Reads param.MetricUnit, so this constructor needs a non-null page parameter. Lists are
        /// filled before DisplayUnit is set so its label can be resolved, and the Store*
        /// subscriptions are attached only after the unit subscription has run once.
        /// </summary>
        public LevelSettingViewModel(ModbusRtuMaster master, DevicePageParameter param,
            SystemParam system) : base(master, param)
        {
            Header = Resources.Resources.SP400SettingViewModel_Header;

            // Parity and baud controls are shown only for LevelSensor205.
            SetParity_Baud_Visible = this.ProductId == ProductId.LevelSensor205;

            SamplingModeItems = _samplingMode.Keys.ToList();
            DisplayItems = _display.Keys.ToList();
            DisplayUnits = _displayUnit.Keys.ToList();

            // Strapping-table support depends on the sensor family and its firmware threshold; any
            // other family is simply false.
            if (ProductId.IsSubmersibleLevelSensor())
            {
                HasStrappingTableCapibility = CheckVersion(FwVersion, "v1.1r126");
            }
            else if (ProductId.IsUltraSonicLevelSensor())
            {
                HasStrappingTableCapibility = CheckVersion(FwVersion, "v1.0r133");
            }
            else
            {
                HasStrappingTableCapibility = false;
            }

            isRadarSensor = ProductId.IsRadarLevelSensor();


            PasswordVM = new PasswordVM(master, ProductId);

            _dialogs = Mvx.Resolve<IUserDialogs>();

            // WhenAnyValue emits the current pair as soon as it subscribes, so this marks the data
            // as changed straight away; later edits of either name mark it again.
            this.WhenAnyValue(x => x.DeviceName, x => x.ProductName).Subscribe(t => { IsDataChanged = true; });

            // The CanExecute stream follows the x.PasswordVM.HasPassword chain, so it also tracks
            // a replaced PasswordVM. The command is enabled while no password is set.
            SetCommand = ReactiveCommand.CreateFromTask(SetAsync, this.WhenAnyValue(x => x.PasswordVM.HasPassword).Select(has => !has));

            StrappingTableCommand = ReactiveCommand.CreateFromTask(StrappingTableAsync, this.WhenAnyValue(x => x.PasswordVM.HasPassword).Select(has => !has));

            ChangeModbusCommand = ReactiveCommand.CreateFromTask(ChangeModbusTask);

            Set_Parity_Baud_Command = ReactiveCommand.CreateFromTask<bool>(Set_Parity_Baud_Task);

            LengthUnit = Resources.Resources.LevelSettingViewModel_LengthUnit;
            VolumeUnit = Resources.Resources.LevelSettingViewModel_VolumeUnit;
            // FirstOrDefault on KeyValuePair returns a default pair with a null key when no label
            // maps to param.MetricUnit; DisplayUnit then stays null and the unit subscription
            // below exits early.
            var defaultUnit = _displayUnit.FirstOrDefault(kv => kv.Value == param.MetricUnit);
            DisplayUnit = defaultUnit.Key;

            // Radar sensors count as ultrasonic for the view and as 202 for Is202, so they share
            // those parts of the screen.
            IsUltraSonicLevelSensor =
                ProductId.IsUltraSonicLevelSensor() ||
                ProductId.IsRadarLevelSensor();
            Is202 =
                ProductId.IsUltraSonicLevelSensor202() ||
                ProductId.IsRadarLevelSensor();
            HasDisplay =
                Is202 &&
                !ProductId.IsUltraSonicLevelSensorWithOutDisplay();
            ScreenOffVisible = ProductId.IsUltraSonicLevelSensor202();

            IsLsp = ProductId.IsSubmersibleLevelSensor();
            HasLog = IsLsp;
            // These two submersible models hide the log period even though IsLsp is true.
            if (ProductId == ProductId.LspDL200 || ProductId == ProductId.LspDL300)
            {
                HasLog = false;

            }

            this.WhenAnyValue(x => x.PasswordVM.HasPassword)
                .Subscribe(has => HasPassword = has);

            // Emits the current DisplayUnit on subscribe, so it runs once here. Empty or unknown
            // labels are ignored; a valid one sets the unit captions and updates
            // PageParameter.MetricUnit.
            this.WhenAnyValue(x => x.DisplayUnit)
                .Subscribe(unit =>
                {
                    if (string.IsNullOrEmpty(unit))
                    {
                        return;
                    }


                    if (!_displayUnit.ContainsKey(unit))
                    {
                        return;
                    }


                    var metricUnit = _displayUnit[unit];
                    LengthUnit = metricUnit.ToLengthUnit();
                    VolumeUnit = metricUnit.ToVolumeUnit();
                    DensityUnit = metricUnit.ToDensityUnit();

                    // PageParameter is the same object passed on by StrappingTableAsync and
                    // SetPasswordTask, so those pages see the unit chosen here.
                    PageParameter.MetricUnit = metricUnit; // DevicePageParameter页面传输的参数

                    // Redraws every value in the new unit. Those text changes then go through the
                    // Store* handlers, which parse them back.
                    Display();

                    // Publishes the new unit with this device's id and serial number through the
                    // MvvmCross messenger, so other views subscribed to UnitMessage can follow.
                    Mvx.Resolve<IMvxMessenger>().Publish(new UnitMessage(this)
                    {
                        Id = ProductId,
                        SN = SerialNum,
                        MetricUnit = metricUnit
                    });
                });

            // Each subscription also fires once on attach with the current text, and after that on
            // every edit or Display redraw. A parse failure inside the Store method is swallowed.
            this.WhenAny(x => x.TankVolomeString, t => t.Value)
                .Subscribe(_ => { StoreVolume(); });

            this.WhenAny(x => x.InstallationHeightString, t => t.Value)
                .Subscribe(_ => { StoreInstallationHeight(); });

            this.WhenAny(x => x.MaxHeightString, t => t.Value)
                .Subscribe(_ => { StoreMaxHeight(); });

            // Density passes the emitted value on, while the other three handlers read their
            // property again.
            this.WhenAny(x => x.DensityString, t => t.Value)
                .Subscribe(d => { StoreDencity(d); });

            if (system != null)
            {
                Password = system.Passweord;
            }

            // Opens the password page; the constructor's other commands are ReactiveCommands.
            SetPasswordCommand = new MvxAsyncCommand(SetPasswordTask);
        }



        /// <summary>
        /// Only the base constructor runs, with a null page parameter. No lists, commands,
        /// PasswordVM or subscriptions are created, and the name argument is not stored.
        /// </summary>
        public LevelSettingViewModel(string name, ModbusRtuDevice device)
            : base(device.ModbusRtuMaster, null)
        {
        }

        public Dictionary<string, object> GetDeviceProperties()
        {
            // Clears the change flag before building the entity, so the flag reads false once the
            // caller has a snapshot.
            IsDataChanged = false;

            // ProductId is cast to uint, and Location is always the fixed text "test".
            var info = new LevelDeviceInfoEntity
            {
                ProductId = (uint)ProductId,
                SN = SerialNum,
                DeviceName = DeviceName,
                ProductName = ProductName,
                Location = "test"
            };
            return info.ToDictionary();
        }

        public void UpdateDeviceProperties(IDictionary<string, object> deviceProperties)
        {
            // Missing keys keep the current values, and a non-string value becomes null through
            // 'as'.
            if (deviceProperties.TryGetValue(nameof(DeviceName), out object name))
            {
                DeviceName = name as string;
            }
            if (deviceProperties.TryGetValue(nameof(ProductName), out object productName))
            {
                ProductName = productName as string;
            }
            // Cleared after both names are assigned, because the name subscription sets the flag
            // again on each assignment.
            IsDataChanged = false;
        }

        /// <summary>
        /// The base tab starts first. Then, when a master exists, this reads device values into the
        /// internal fields, redraws them and loads comm parameters. A TaskCanceledException ends
        /// the load quietly; other exceptions leave this method.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();

            if (ModbusRtuMaster != null)
            {
                try
                {
                    var param = await _levelRtuMaster.GetSystemParametersAsync();
                    if (param != null)
                    {
                        // The device name arrives as a char array padded with NUL. Cutting at the
                        // first '\0' turns "Tank1\0\0\0" into "Tank1".
                        DeviceName = new string(param.DeviceName);
                        var index = DeviceName.IndexOf('\0');
                        if (index != -1)
                        {
                            DeviceName = DeviceName.Substring(0, index);
                        }
                    }

                    // Submersible sensors return everything in one parameter block, including the
                    // unit flag, which selects the matching DisplayUnit label.
                    if (ProductId.IsSubmersibleLevelSensor())
                    {
                        var lspParam = await _levelRtuMaster.GetlspParam();

                        // BucketMaxHeight times 1000 goes to Mm2Inch, and volume is sectional area
                        // times height, for example 0.4 × 1.5 = 0.6 before M3Gallon. SetAsync
                        // writes area and height back in the same way.
                        _maxHeightInches = Metrics.Mm2Inch(lspParam.BucketMaxHeight * 1000);
                        _volumeGallons = Metrics.M3Gallon(lspParam.SectionalArea * lspParam.BucketMaxHeight);
                        _dencityKilogramM3 = lspParam.Density;
                        LogPeriod = lspParam.LogPeriod.ToString();
                        // If the device flag matches no label, DisplayUnit keeps its earlier
                        // value.
                        foreach (KeyValuePair<string, MetricUnit> kv in _displayUnit)
                        {
                            if (kv.Value == lspParam.UnitFlag)
                            {
                                DisplayUnit = kv.Key;
                                break;
                            }
                        }
                    }
                    else
                    {
                        var mode = await ModbusRtuMaster.ReadSingleRegister(43012); //采样模式
                        // The first label whose value equals the register is chosen; when none
                        // matches, SelectedMode keeps its earlier value.
                        foreach (var kv in _samplingMode)
                        {
                            if (kv.Value == mode)
                            {
                                SelectedMode = kv.Key;
                                break;
                            }
                        }

                        var display = await ModbusRtuMaster.ReadSingleRegister(43014); //显示模式
                        foreach (var kv in _display)
                        {
                            if (kv.Value == display)
                            {
                                SelectedDisplay = kv.Key;
                                break;
                            }
                        }

                        // The tuple's meaning depends on the product: radar gives heights in
                        // metres, and the other sensors give millimetres plus the factor that
                        // turns a height into volume.
                        var bucket = await _levelRtuMaster?.GetBucket();
                        if (ProductId.IsRadarLevelSensor())
                        {
                            // Radar: Item2 is taken as installation height and Item1 as max
                            // height, both multiplied by 1000 before Mm2Inch.
                            _installationHeightInches = Metrics.Mm2Inch(bucket.Item2 * 1000);
                            _maxHeightInches = Metrics.Mm2Inch(bucket.Item1 * 1000);
                            var volumeResult = await _levelRtuMaster.ReadMultipleFloats(43020, 1);
                            // The height factor Item2 - (Item2 - Item1) equals Item1; with Item2 =
                            // 5 and Item1 = 3 it is 5 - 2 = 3. So volume is register 43020 times
                            // the max height.
                            _volumeGallons = Metrics.M3Gallon(volumeResult[0] * (bucket.Item2 - (bucket.Item2 - bucket.Item1)));
                        }
                        else
                        {
                            // Item1 is the gap between installation height and max height, the
                            // same value SetAsync sends as its first SetBucket argument. With
                            // Item2 = 2000 and Item1 = 500, max height is 1500 mm.
                            _installationHeightInches = Metrics.Mm2Inch(bucket.Item2);
                            _maxHeightInches = Metrics.Mm2Inch(bucket.Item2 - bucket.Item1);
                            // Item3 times the max height in millimetres, divided by 1000, gives
                            // cubic metres. For example 0.4 × 1500 / 1000 = 0.6 before M3Gallon.
                            _volumeGallons = Metrics.M3Gallon(bucket.Item3 * (bucket.Item2 - bucket.Item1) / 1000f);
                        }
                        ushort time = await _levelRtuMaster.GetScreenOffTimeAsync();
                        ScreenOff = time;
                    }







                    // Redraws with whatever unit is current. The comm parameters load after the
                    // device values, so a failure there does not stop the tab from showing them.
                    Display();
                    await GetCommParameters();
                }
                catch (TaskCanceledException)
                {
                }
            }
        }

        public async Task<bool> SetModbusAddr()
        {
            // Pauses periodic value reads so they do not interleave with the address-change
            // frames.
            ToggleDeviceValueReading(false);

            if (_levelRtuMaster == null)
                return false;
            //更改modbus从站地址
            ushort.TryParse(ModbusAddr, out uModbusAddr);
            var result = await _levelRtuMaster.SetModbusAddr(uModbusAddr);

            // Radar sensors also need the address in their comm register plus a commit, and
            // success is judged by reading 41001 afterwards, not by the first call's result.
            if (ProductId.IsRadarLevelSensor())
            {
                //简易方式：修改后需要延迟
                try
                {
                    //42000   从机地址保存地址   这个需要重启
                    //43000   写1生效
                    byte address;
                    byte.TryParse(ModbusAddr, out address);
                    // byte.TryParse also yields 0 on failure. The 500 ms wait comes before the
                    // commit write to 43000.
                    await _levelRtuMaster.WritSingleRegister(ModbusRtuSfcMaster.CommReg, address);
                    await Task.Delay(500);
                    await _levelRtuMaster.WritSingleRegister(43000, 1);

                    // Switches the master's slave address, so the check read below goes to the
                    // device at its new address.
                    _levelRtuMaster.SetSlaveAddress(address);
                }
                catch (Exception) { }

                var result2 = await _levelRtuMaster.ReadMultipleRegisters(41001, 1);

                ToggleDeviceValueReading(true);

                // Success only when register 41001 reads exactly 1.
                if (result2[0] == 1)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                ToggleDeviceValueReading(true);

                return result;
            }
        }

        public async Task<bool> Set_Parity_Baud_Task()
        {
            // The loading indicator is disposed before any alert, so the alert never appears under
            // it. With a null master the method returns false without showing an alert.
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            var res = false;
            using (userDialogs.Loading(Resources.Resources.LevelSettingViewModel_Dialog_SettingComm))
            {
                if (_levelRtuMaster == null)
                    return false;

                // The selected parity and baud texts are sent as they are. The bool result chooses
                // the success or failure alert and is also returned.
                res = await _levelRtuMaster.Set_Parity_Baud(SelectedParityString, SelectedBaudString);
            }
            if (res)
            {
                await userDialogs.AlertAsync(Resources.Resources.LevelSettingViewModel_Dialog_ChangeComm_Success, Resources.Resources.LevelSettingViewModel_Dialog_ChangeComms);
            }
            else
            {
                await userDialogs.AlertAsync(Resources.Resources.LevelSettingViewModel_Dialog_ChangeComm_Failed, Resources.Resources.LevelSettingViewModel_Dialog_ChangeComms);
            }

            return res;
        }

        /// <summary>
        /// Reports progress through the dialog: 20 before the parity and baud write, 60 before the
        /// address change, and 100 only when SetModbusAddr returns true. ChangeModbusTask reads
        /// that final percentage as the success signal. A null master returns before any percentage
        /// is set.
        /// </summary>
        public async Task CommSettingsTask(IProgressDialog vm)
        {
            if (_levelRtuMaster == null)
                return;

            vm.PercentComplete = 20;
            if (ProductId == ProductId.LevelSensor205)
            {
                // Only LevelSensor205 writes parity and baud here, and its result does not change
                // the progress.
                await _levelRtuMaster.Set_Parity_Baud(SelectedParityString, SelectedBaudString);
            }

            vm.PercentComplete = 60;
            if (await SetModbusAddr())
            {
                vm.PercentComplete = 100;
            }
        }
        /// <summary>
        /// Prompts for a new slave address, applies it through CommSettingsTask inside a progress
        /// dialog, and then shows ResetMessage or EffectMessage according to the percentage
        /// reached. Cancelling does nothing.
        /// </summary>
        public async Task ChangeModbusTask()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            var result = await userDialogs.PromptAsync(new PromptConfig
            {
                IsCancellable = true,
                InputType = InputType.Number,
                Title = Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle,
                Message = Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusMessage,
                OnTextChanged = arg =>
                {
                    if (arg.Value != null)
                    {
                        byte tryVal = 0;
                        var res = byte.TryParse(arg.Value, out tryVal);
                        // Accepts only whole numbers from 1 to 247, the Modbus slave range: "0"
                        // and "248" are rejected, and "300" fails byte.TryParse.
                        arg.IsValid = res && tryVal > 0 && tryVal <= 247;
                    }
                    else
                    {
                        arg.IsValid = false;
                    }
                }
            });

            if (result.Ok)
            {
                if (_levelRtuMaster == null)
                    return;
                byte addr = 0;
                if (byte.TryParse(result.Text, out addr))
                {
                    uModbusAddr = addr;
                    // ModbusAddr must hold the new text before CommSettingsTask runs, because
                    // SetModbusAddr parses this property.
                    ModbusAddr = uModbusAddr.ToString();
                    bool effect = false;
                    using (var dlg = userDialogs.Progress(Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle))
                    {
                        await CommSettingsTask(dlg);

                        // Exactly 100 means the address took effect. Stopping at 20 or 60 leaves
                        // effect false, and then ResetMessage is shown.
                        if (dlg.PercentComplete <= 99)
                        {
                            effect = false;
                        }
                        else if (dlg.PercentComplete == 100)
                        {
                            effect = true;
                        }
                    }
                    if (!effect)
                    {
                        await userDialogs.AlertAsync(ResetMessage,
                            Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle);
                    }
                    else
                    {
                        await userDialogs.AlertAsync(EffectMessage,
                            Resources.Resources.ProbeSettingViewModel_Dialog_ChangeModbusTitle);
                    }
                }
                // Resumes value reads after any confirmed prompt, including one whose text did not
                // parse.
                ToggleDeviceValueReading(true);
            }
        }

        /// <summary>
        /// Loads the slave address, data bits, stop bits, parity and baud rate from the device and
        /// selects the matching list entries. Radar sensors are flagged to the read call, and a
        /// null result leaves every field as it was.
        /// </summary>
        public async Task GetCommParameters()
        {
            if (_levelRtuMaster == null)
                return;

            var param = await _levelRtuMaster.ReadCommParameters(ProductId.IsRadarLevelSensor());
            if (param != null)
            {
                uModbusAddr = param.ModbusAddr;
                ModbusAddr = uModbusAddr.ToString();
                ModbusCommDataBits = param.DataBits.ToString();
                ModbusCommStopBits = param.StopBits.ToString();
                ModbusCommParity = param.SParity;
                // Parity and baud selections change only when the device value is found in the
                // list; otherwise the earlier selection stays.
                for (int i = 0; i < ParityList.Count; i++)
                {
                    if (ParityList[i] == ModbusCommParity)
                    {
                        SelectedParityString = ParityList[i];
                        break;
                    }
                }
                ModbusCommBaudrate = param.Baudrate.ToString();
                for (int i = 0; i < BaudList.Count; i++)
                {
                    if (BaudList[i] == ModbusCommBaudrate)
                    {
                        SelectedBaudString = BaudList[i];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Formats the four internal values for the current DisplayUnit, using the unit's decimal
        /// counts in an "F{n}" fixed-point format. An empty or unknown unit shows nothing. Each
        /// assignment is then parsed back by its Store handler.
        /// </summary>
        private void Display()
        {
            if (string.IsNullOrEmpty(DisplayUnit))
            {
                return;
            }
            if (!_displayUnit.ContainsKey(DisplayUnit))
            {
                return;
            }

            var @from = _displayUnit[DisplayUnit];

            // MM branch: volume is GallonM3 × 1000, heights are Inch2Mm ÷ 10 and density is kg/m³
            // ÷ 1000. For example, Inch2Mm giving 2000 shows 200, or "200.0" when LengthDecimal()
            // is 1.
            if (@from == MetricUnit.MM)
            {
                TankVolomeString =
                    (Metrics.GallonM3(_volumeGallons) * 1000.0f).ToString(string.Format("F{0}",
                        @from.VolumeDecimal()));
                InstallationHeightString = (Metrics.Inch2Mm(_installationHeightInches) / 10.0f).ToString(
                    string.Format("F{0}", @from.LengthDecimal()));
                MaxHeightString = (Metrics.Inch2Mm(_maxHeightInches) / 10.0f).ToString(
                    string.Format("F{0}", @from.LengthDecimal()));
                DensityString =
                    (_dencityKilogramM3 / 1000.0f).ToString(string.Format("F{0}", @from.DensityDecimal()));
            }
            else if (@from == MetricUnit.MH2O)
            {
                TankVolomeString =
                    (Metrics.GallonM3(_volumeGallons) * 1000.0f).ToString(string.Format("F{0}",
                        @from.VolumeDecimal()));
                InstallationHeightString = (Metrics.Inch2Mm(_installationHeightInches) / 1000.0f).ToString(
                    string.Format("F{0}", @from.LengthDecimal()));
                MaxHeightString = (Metrics.Inch2Mm(_maxHeightInches) / 1000.0f).ToString(
                    string.Format("F{0}", @from.LengthDecimal()));
                DensityString =
                    _dencityKilogramM3.ToString(string.Format("F{0}", @from.DensityDecimal()));
            }
            else
            {
                TankVolomeString =
                    _volumeGallons.ToString(string.Format("F{0}", @from.VolumeDecimal()));
                InstallationHeightString =
                    _installationHeightInches.ToString(string.Format("F{0}", @from.LengthDecimal()));
                MaxHeightString =
                    _maxHeightInches.ToString(string.Format("F{0}", @from.LengthDecimal()));
                DensityString = (_dencityKilogramM3 / 1000.0f / 0.11982643f).ToString(
                    string.Format("F{0}", @from.DensityDecimal()));
            }
        }


        /// <summary>
        /// Reverses Display's volume formula. MM and MH2O text is divided by 1000 before M3Gallon,
        /// so "600" becomes M3Gallon(0.6); inHg text is taken as gallons. float.Parse follows the
        /// current culture, and a parse failure keeps the previous value.
        /// </summary>
        private void StoreVolume()
        {

            if (string.IsNullOrEmpty(DisplayUnit))
            {
                return;
            }
            if (_displayUnit.ContainsKey(DisplayUnit))
            {
                var from = _displayUnit[DisplayUnit];
                try
                {
                    float volume = float.Parse(TankVolomeString);
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreVolmeTank, volume));
                    if (from == MetricUnit.MM)
                    {
                        _volumeGallons = Metrics.M3Gallon(volume / 1000.0f);
                    }
                    else if (from == MetricUnit.MH2O)
                    {
                        _volumeGallons = Metrics.M3Gallon(volume / 1000.0f);
                    }
                    else
                    {
                        _volumeGallons = volume;
                    }
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreVolmeGallons, _volumeGallons));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Reverses Display for installation height: MM text is multiplied by 10 and MH2O by 1000
        /// before Mm2Inch, and inHg text is used as inches. Empty or bad text is swallowed and
        /// keeps the old value.
        /// </summary>
        private void StoreInstallationHeight()
        {
            if (string.IsNullOrEmpty(DisplayUnit))
            {
                return;
            }
            if (_displayUnit.ContainsKey(DisplayUnit))
            {
                var from = _displayUnit[DisplayUnit];
                try
                {
                    float value = float.Parse(InstallationHeightString);
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreInstallHeight, value));
                    if (from == MetricUnit.MM)
                    {
                        // Matches Display's ÷10, so "200" becomes Mm2Inch(2000).
                        _installationHeightInches = Metrics.Mm2Inch(value * 10.0f);
                    }
                    else if (from == MetricUnit.MH2O)
                    {
                        _installationHeightInches = Metrics.Mm2Inch(value * 1000.0f);
                    }
                    else
                    {
                        _installationHeightInches = value;
                    }
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreInstallHeightInch, _installationHeightInches));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Same conversion as StoreInstallationHeight, applied to MaxHeightString and
        /// _maxHeightInches.
        /// </summary>
        private void StoreMaxHeight()
        {
            if (string.IsNullOrEmpty(DisplayUnit))
            {
                return;
            }
            if (_displayUnit.ContainsKey(DisplayUnit))
            {
                var from = _displayUnit[DisplayUnit];
                try
                {
                    float value = float.Parse(MaxHeightString);
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreMaxHeight, value));
                    if (from == MetricUnit.MM)
                    {
                        _maxHeightInches = Metrics.Mm2Inch(value * 10.0f);
                    }
                    else if (from == MetricUnit.MH2O)
                    {
                        _maxHeightInches = Metrics.Mm2Inch(value * 1000.0f);
                    }
                    else
                    {
                        _maxHeightInches = value;
                    }
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreMaxHeightInch, _maxHeightInches));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Reverses Display's density scaling, so the branches test MM and inHg, and MH2O falls
        /// through unscaled. Example: inHg "8.35" gives 8.35 × 0.11982643 × 1000 ≈ 1000.6 kg/m³,
        /// and MM "1" gives 1000.
        /// </summary>
        private void StoreDencity(string dencityString)
        {
            if (string.IsNullOrEmpty(dencityString) || string.IsNullOrEmpty(DisplayUnit))
            {
                return;
            }
            if (_displayUnit.ContainsKey(DisplayUnit))
            {
                var from = _displayUnit[DisplayUnit];
                try
                {
                    float value = float.Parse(dencityString);
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreDencity, value));
                    if (from == MetricUnit.MM)
                    {
                        _dencityKilogramM3 = value * 1000.0f;
                    }
                    else if (from == MetricUnit.inHg)
                    {
                        _dencityKilogramM3 = value * 0.11982643f * 1000.0f;
                    }
                    else
                    {
                        _dencityKilogramM3 = value;
                    }
                    LogUtil.Info(string.Format(Resources.Resources.LevelSettingViewModel_Debug_StoreMaxHeightInch, _maxHeightInches));
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Opens the strapping-table page with the shared PageParameter, which carries the unit
        /// last chosen here.
        /// </summary>
        public async Task StrappingTableAsync()
        {

            await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
                .Navigate<LevelStrappingTableViewModel, DevicePageParameter>(PageParameter);

        }

        public async Task PVClearAsync()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
        }

        /// <summary>
        /// Checks the internal values, then writes them to the device inside a loading dialog by
        /// one of three product paths. A FormatException is shown as an alert; any other exception
        /// leaves the command.
        /// </summary>
        public async Task SetAsync()
        {
            var dialogs = Mvx.Resolve<IUserDialogs>();
            try
            {
                // Computed before the checks. It becomes the bucket gap sent to SetBucket, for
                // example 78 - 59 = 19 inches.
                var diff = _installationHeightInches - _maxHeightInches;
                // Volume and max height must each be above 0.01; otherwise an alert is shown and
                // nothing is written.
                if (_volumeGallons <= 0.01f)
                {
                    await dialogs.AlertAsync(Resources.Resources.LevelSettingViewModel_Dialog_SetAlert1, Resources.Resources.LevelSettingViewModel_Dialog_Alert_Header);
                    return;
                }

                if (_maxHeightInches <= 0.01f)
                {
                    await dialogs.AlertAsync(Resources.Resources.LevelSettingViewModel_Dialog_SetAlert2, Resources.Resources.LevelSettingViewModel_Dialog_Alert_Header);
                    return;
                }

                if (!ProductId.IsSubmersibleLevelSensor())
                {
                    // For non-submersible sensors the installation height must exceed the max
                    // height by at least 0.8 inch, or the set stops. With max 40, installing at
                    // 40.5 is refused and 42 passes.
                    if (_installationHeightInches <= _maxHeightInches)
                    {
                        await dialogs.AlertAsync(Resources.Resources.LevelSettingViewModel_Dialog_SetAlert3, Resources.Resources.LevelSettingViewModel_Dialog_Alert_Header);
                        return;
                    }

                    if (_installationHeightInches < _maxHeightInches + 0.8f)
                    {
                        // The alert text depends on whether the first unit label is the one
                        // selected.
                        await dialogs.AlertAsync(DisplayUnit == Resources.Resources.LevelSettingViewModel_DispalyUnit1
                            ? Resources.Resources.LevelSettingViewModel_Dialog_SetAlert4
                            : Resources.Resources.LevelSettingViewModel_Dialog_SetAlert5, Resources.Resources.LevelSettingViewModel_Dialog_Alert_Header);
                        return;
                    }

                    // A gap under 4 inches only warns, and the set continues: max 40 with install
                    // 42 shows this alert and then writes.
                    if (_installationHeightInches < _maxHeightInches + 4.0f)
                    {
                        await dialogs.AlertAsync(DisplayUnit == Resources.Resources.LevelSettingViewModel_DispalyUnit1
                            ? Resources.Resources.LevelSettingViewModel_Dialog_SetAlert6
                            : Resources.Resources.LevelSettingViewModel_Dialog_SetAlert7, Resources.Resources.LevelSettingViewModel_Dialog_Alert_Header);
                    }
                }

                using (var dialog = dialogs.Loading(Resources.Resources.LevelSettingViewModel_Dialog_SettingDev))
                {
                    // The device name is written first for every product, and its result is not
                    // checked.
                    var nameResult = await ((SpXXXModbusRtuMaster)_levelRtuMaster)?.SetDeviceName(DeviceName);

                    if (ProductId.IsSubmersibleLevelSensor())
                    {
                        // Sectional area is volume in cubic metres divided by max height in
                        // metres. If GallonM3 gives 0.6 and Inch2Mm gives 1500, the area is 0.6 /
                        // 1.5 = 0.4, and StartTab's area × height reverses it.
                        var param = new Lsp100Param
                        {
                            SectionalArea = Metrics.GallonM3(_volumeGallons) / (Metrics.Inch2Mm(_maxHeightInches) / 1000.0f),
                            BucketMaxHeight = Metrics.Inch2Mm(_maxHeightInches) / 1000.0f,
                            Density = _dencityKilogramM3
                        };

                        // The unit flag is sent only for a valid label, and PageParameter is
                        // updated to the same unit.
                        if (!string.IsNullOrEmpty(DisplayUnit) && _displayUnit.ContainsKey(DisplayUnit))
                        {
                            var metricUnit = _displayUnit[DisplayUnit];
                            param.UnitFlag = metricUnit;
                            PageParameter.MetricUnit = metricUnit;
                        }

                        // If the text does not parse as a ushort, LogPeriod keeps whatever the new
                        // Lsp100Param already held.
                        if (ushort.TryParse(LogPeriod, out ushort period))
                        {
                            param.LogPeriod = period;
                        }
                        await _levelRtuMaster.SetlspParam(param);
                    }
                    else
                    {
                        if (ProductId.IsRadarLevelSensor())
                        {
                            // Radar registers take floats in metres: 43002 max height and 43004
                            // installation height. 43020 takes the same volume per metre of max
                            // height that submersible sensors get as SectionalArea.
                            await _levelRtuMaster?.WriteMultipleRegisters(43002, Metrics.Inch2Mm(_maxHeightInches) / 1000.0f);

                            await _levelRtuMaster?.WriteMultipleRegisters(43004, Metrics.Inch2Mm(_installationHeightInches) / 1000.0f);

                            await _levelRtuMaster?.WriteMultipleRegisters(43020, Metrics.GallonM3(_volumeGallons) / (Metrics.Inch2Mm(_maxHeightInches) / 1000.0f));

                            if (!string.IsNullOrEmpty(DisplayUnit) && _displayUnit.ContainsKey(DisplayUnit))
                            {
                                var metricUnit = _displayUnit[DisplayUnit];
                                var unitResult =
                                    await _levelRtuMaster.SetUnitFlag((ushort)metricUnit);
                            }

                            try
                            {
                                // Writing 1 to 43000 commits the radar values, as in
                                // SetModbusAddr; failures of this write are ignored.
                                await ((ModbusRtuMaster)_levelRtuMaster).WriteMultipleRegisters(43000, 1);
                            }
                            catch (Exception) { }
                        }
                        else
                        {
                            // If SelectedMode or SelectedDisplay does not match a key, for example
                            // when the read in StartTab found no matching value, that write is
                            // skipped and the device keeps its current value.
                            if (SelectedMode != null && _samplingMode.TryGetValue(SelectedMode, out var sampingMOde))
                                await _levelRtuMaster?.SetSamplingInterval(sampingMOde);

                            if (SelectedDisplay != null && _display.TryGetValue(SelectedDisplay, out var displayMode))
                                await _levelRtuMaster?.SetDisplayMode(displayMode);

                            // Written for every product on this path; the screen-off value is sent
                            // whatever ScreenOffVisible says.
                            var screenOffTimeResult =
                                await ((ModbusRtuSfcMaster)_levelRtuMaster).SetScreenOffTimeAsync(ScreenOff);

                            if (_volumeGallons > 0.01f && diff > 0.01f && _installationHeightInches > _maxHeightInches)
                            {
                                // Sends the gap and the installation height through Inch2Mm, plus
                                // the area. With 500 for the gap and 2000 for installation height,
                                // StartTab later reads back 2000 - 500 = 1500 as max height.
                                await _levelRtuMaster?.SetBucket(Metrics.Inch2Mm(diff), Metrics.Inch2Mm(_installationHeightInches),
                                    Metrics.GallonM3(_volumeGallons) / (Metrics.Inch2Mm(_maxHeightInches) / 1000.0f));
                            }

                            //单位
                            if (!string.IsNullOrEmpty(DisplayUnit) && _displayUnit.ContainsKey(DisplayUnit))
                            {
                                var metricUnit = _displayUnit[DisplayUnit];
                                var unitResult =
                                    await _levelRtuMaster.SetUnitFlag((ushort)metricUnit);
                            }
                        }
                    }
                }
            }
            catch (FormatException ex)
            {
                // Only format errors are caught here and shown in an alert.
                await dialogs.AlertAsync(ex.Message);


            }

        }



        /// <summary>
        /// Opens the password page with the shared PageParameter.
        /// </summary>
        public async Task SetPasswordTask()
        {
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>()
                .Navigate<PasswordViewModel, DevicePageParameter>(PageParameter);
        }
    }



}
