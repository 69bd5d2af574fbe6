/*
 * Hosts the desktop main window's view-model, which swaps the right-hand content page whenever a
 * device item is selected. A MessageBus subscription set up in the constructor sends each
 * DeviceItemMessage to OnDeviceItemMessage. That handler builds one DevicePageParameter from the
 * item, picks a page view-model by product id, prepares it with the item's Modbus RTU device, and
 * assigns it to ContentPage. Pages for probe-style families are cached by item key in ContentPages
 * until a message with no item clears them. Every other family gets a freshly built page on each
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using MvvmCross.Navigation;

using ReactiveUI;

using Acr.UserDialogs;
using System.Diagnostics.Contracts;

using torsaTix.Core;
using torsaTix.PC.Messages;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Core.ViewModels.Level;
using torsaTix.PC.ViewModels.Probe;
using torsaTix.Model;
using torsaTix.PC.WpfUserDialog;
using torsaTix.PC.ViewModels.Ma485db;

namespace torsaTix.PC.ViewModels
{
    /// <summary>
    /// Plain data row holding a number, a height and a volume, with no behavior of its own.
    /// </summary>
    public class VolumeListItem
    {
        public int No { get; set; }
        public float Height { get; set; }
        public float Volume { get; set; }
    }
    /// <summary>
    /// Extends the core main view-model with desktop-only child view-models, the device-driven
    /// content page and the tab selection, all exposed as change-notifying properties.
    /// </summary>
    public class MainViewModel : torsaTix.Core.ViewModels.MainViewModel
    {
        private readonly MainWindow _mainWindow;

        public MainViewModel() : base()
        {
            // Each child view-model receives this instance, so it can reach the shared main state.
            DeviceScanViewModel = new DeviceScanViewModel(this);
            ConnectionStatusBarViewModel = new ConnectionStatusBarViewModel(this);
            ConnectViaSystemBleViewModel = new ConnectViaSystemBleViewModel(this);

            // The quick-start page is kept in a field so it can be restored when the selection is
            // cleared.
            _quickStartViewModel = new QuickStartViewModel();
            ContentPage = _quickStartViewModel;

            AboutuPelvorixCommand = ReactiveCommand.Create(() => { });
            QuickStartCommand = ReactiveCommand.Create(() =>
            {
                // Opens the quick-start help page by its file name through the application's help
                // helper.
                App.GotoHelp("torsaTix-QuickStart.html");
            });

            // Every DeviceItemMessage published on the current bus is handled here, so device
            // selection anywhere in the app drives the content page.
            MessageBus.Current.Listen<DeviceItemMessage>().Subscribe(msg =>
            {
                OnDeviceItemMessage(msg);
            });


            (MvvmCross.Mvx.Resolve<IUserDialogs>() as WpfUserDialogs).MainViewModel = this;
            (MvvmCross.Mvx.Resolve<IUserDialogs_Redefine>() as WpfUserDialogs).MainViewModel = this;
        }
        QuickStartViewModel _quickStartViewModel;

        /// <summary>
        /// Cache of prepared pages keyed by the device item's Key. Only the corrosion, probe,
        /// MA_485DB and power-pack branches read or write it.
        /// </summary>
        protected Dictionary<string, MvxViewModel> ContentPages = new Dictionary<string, MvxViewModel>();


        /// <summary>
        /// Maps a selected device item to its page view-model. A null item means nothing is
        /// selected: the quick-start page returns and the cache is emptied. That path returns
        /// early, so SelectedTabIndex is not reset.
        /// </summary>
        private void OnDeviceItemMessage(DeviceItemMessage msg)
        {
            if (msg.ItemVm == null)
            {
                ContentPage = _quickStartViewModel;
                ContentPages.Clear();
                return;
            }

            // The typed item supplies ModbusAddress and ModbusRtuDevice. When the item is not a
            // DeviceItemViewModel, the message is ignored entirely and neither ContentPage nor
            // SelectedTabIndex changes.
            var vm = msg.ItemVm as Core.ViewModels.DeviceItemViewModel;
            if (vm == null) return;

            // Built once from the item. Some branches below overwrite FwVersion or MetricUnit from
            // a more specific item type before preparing their page.
            var parameter = new Core.DevicePageParameter
            {
                ProductId = msg.ItemVm.ProductId,
                HardVersion = msg.ItemVm.HardVersion,
                FwVersion = msg.ItemVm.FwVersion,
                IsBoot = msg.IsInBoot,
                SerialNum = msg.ItemVm.SerialNumber,
                ModbusAddress = vm.ModbusAddress,
                Is588Platform = msg.ItemVm.Is588Platform,
                OriginalProductId = msg.ItemVm.OriginalProductId
            };

            // 更新右侧页面
            if (msg.ItemVm.ProductId.IsEM400() || msg.ItemVm.ProductId.IsEM401())
            {
                // An EM400/EM401 id that also satisfies IsSp355 gets no page, so ContentPage keeps
                // its previous value.
                if (msg.ItemVm.ProductId.IsSp355() == false)
                {
                    // The item is cast with "as", so a page built from an item of another type
                    // receives null for its item argument.
                    var page = new SP4xxPageViewModel(msg.ItemVm as Core.ViewModels.SP910.Sp4XxItemViewModel, parameter);
                    // Every branch prepares the page with the device connection and the parameter
                    // before the page becomes visible as ContentPage.
                    page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                    ContentPage = page;
                }
            }
            else if (msg.ItemVm.ProductId.IsSp395())
            {
                var page = new SP4xxPageViewModel(msg.ItemVm as Core.ViewModels.SP910.Sp4XxItemViewModel, parameter);
                page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                ContentPage = page;
            }
            else if (msg.ItemVm.ProductId.IsSp350() ||
                msg.ItemVm.ProductId.IsSp400() ||
                msg.ItemVm.ProductId.IsSp360() ||
                msg.ItemVm.ProductId.IsSp395() ||
                msg.ItemVm.ProductId.IsSp380() ||
                msg.ItemVm.ProductId.IsSp380P() ||
                msg.ItemVm.ProductId.IsSP710PP())
            {
                var page = new SP4xxPageViewModel(msg.ItemVm as Core.ViewModels.SP910.Sp4XxItemViewModel, parameter);
                page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                ContentPage = page;
            }
            else if (msg.ItemVm.ProductId.IsSp91X() && msg.ItemVm is Core.ViewModels.Sp7X9XItemViewModel sp91xItem)
            {
                var page = new SP910ViewModel();
                parameter.FwVersion = sp91xItem.FwVersion;
                page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                ContentPage = page;
            }
            else if ((msg.ItemVm.ProductId.IsSP710X() ||
                msg.ItemVm.ProductId.IsSp700X() ||
                msg.ItemVm.ProductId.IsHM1700() ||
                msg.ItemVm.ProductId.IsSp600() ||
                msg.ItemVm.ProductId.IsSp505() ||
                msg.ItemVm.ProductId.IsSp210() ||
                msg.ItemVm.ProductId.IsSp200())
                && msg.ItemVm is Core.ViewModels.Sp7X9XItemViewModel sp7xxItem)
            {
                // The SP7xx, HM1700, SP6xx, SP5xx and SP2xx families share one page type, and only
                // when the item is a Sp7X9XItemViewModel.
                var page = new SP700ViewModel();
                parameter.FwVersion = sp7xxItem.FwVersion;
                page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                ContentPage = page;
            }
            else if (msg.ItemVm.ProductId.IsLevelSensor() || msg.ItemVm.ProductId == ProductId.BTA100 
                || msg.ItemVm.ProductId.IsBTAX00() || msg.ItemVm.ProductId.IsBTA400())
            {
                Core.ViewModels.DevicePageViewModel page = null;
                // Level sensors need the typed LevelItemViewModel to read the firmware version and
                // the unit setting; otherwise the BTA checks below are tried.
                if (msg.ItemVm.ProductId.IsLevelSensor() && msg.ItemVm is Core.ViewModels.LevelItemViewModel levelItem)
                {
                    parameter.FwVersion = levelItem.FwVersion;
                    // The metric/imperial choice comes from the level item's unit view-model, so
                    // the page opens in the unit the list item shows.
                    parameter.MetricUnit = levelItem.UnitViewModel.MetricUnit;
                    page = new LevelPageViewModel();
                }
                else if (msg.ItemVm.ProductId == ProductId.BTA100)
                {
                    // BTA100, BTAX00, BTA400 and BTA400C all open the same Bta100PageViewModel.
                    page = new Bta100PageViewModel();
                }
                else if (msg.ItemVm.ProductId == ProductId.BTAX00)
                {
                    page = new Bta100PageViewModel();
                }
                else if(msg.ItemVm.ProductId == ProductId.BTA400 || msg.ItemVm.ProductId == ProductId.BTA400C)
                {
                    page = new Bta100PageViewModel();
                }
                
                page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                ContentPage = page;
            }
            else if (msg.ItemVm.ProductId.IsCorrosion())
            {
                // The first selection of a key creates and prepares a page. Later selections of
                // the same key reuse that instance, so its state survives switching between
                // devices until the cache is cleared.
                if (ContentPages.ContainsKey(msg.ItemVm.Key))
                {
                    ContentPage = ContentPages[msg.ItemVm.Key];
                }
                else
                {
                    // Only a newly created page is prepared; a cached page is shown as it was
                    // left.
                    var page = new ViewModels.Probe.PcCorrosionPageViewModel();
                    page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                    ContentPages[msg.ItemVm.Key] = page;
                    ContentPage = page;
                }
            }
            else if (msg.ItemVm.ProductId.IsProbe())
            {
                if (ContentPages.ContainsKey(msg.ItemVm.Key))
                {
                    ContentPage = ContentPages[msg.ItemVm.Key];
                }
                else
                {
                    // Built with a null constructor argument and then prepared from the parameter
                    // like the other pages.
                    var page = new ViewModels.Probe.ProbePageViewModel(null);
                    page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                    ContentPages[msg.ItemVm.Key] = page;
                    ContentPage = page;


                }

            }
            else if (msg.ItemVm.ProductId == ProductId.MA_485DB)
            {
                if (ContentPages.ContainsKey(msg.ItemVm.Key))
                {
                    ContentPage = ContentPages[msg.ItemVm.Key];
                }
                else
                {
                    // Same cache-by-key rule as the probe branch, applied to MA_485DB devices.
                    var page = new ViewModels.Ma485db.Ma485dbPageViewModel(null);
                    page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                    ContentPages[msg.ItemVm.Key] = page;
                    ContentPage = page;


                }

            }
            else if (msg.ItemVm.ProductId == ProductId.PPP4
                || msg.ItemVm.ProductId == ProductId.MA_BLE_2 || msg.ItemVm.ProductId == ProductId.MA_WB)
            {
                // PPP4, MA_BLE_2 and MA_WB all share one power-pack page type, cached per item
                // key.
                if (ContentPages.ContainsKey(msg.ItemVm.Key))
                {
                    ContentPage = ContentPages[msg.ItemVm.Key];
                }
                else
                {
                    var page = new ViewModels.PowerPackProPageViewModel(null);
                    page.ExplicitPrepareAsync(vm.ModbusRtuDevice, parameter);
                    ContentPages[msg.ItemVm.Key] = page;
                    ContentPage = page;

                }
            }

            // Reached for any non-null item that passes the cast, including product ids no branch
            // matches. Example: selecting an unmatched device keeps the old page but still moves
            // to tab 0.
            SelectedTabIndex = 0;
        }

        #region properties

        public DeviceScanViewModel DeviceScanViewModel
        {
            get { return _deviceScanViewModel; }
            set
            {
                // The equality guard stops change notifications when the same instance is assigned
                // again; the other property setters use the same pattern.
                if (Equals(_deviceScanViewModel, value)) return;
                _deviceScanViewModel = value;
                RaisePropertyChanged(() => DeviceScanViewModel);
            }
        }
        DeviceScanViewModel _deviceScanViewModel;

        public ConnectionStatusBarViewModel ConnectionStatusBarViewModel
        {
            get { return _connectionStatusBarViewModel; }
            set
            {
                if (Equals(_connectionStatusBarViewModel, value)) return;
                _connectionStatusBarViewModel = value;
                RaisePropertyChanged(() => ConnectionStatusBarViewModel);
            }
        }
        ConnectionStatusBarViewModel _connectionStatusBarViewModel;

        public ConnectViaSystemBleViewModel ConnectViaSystemBleViewModel
        {
            get { return _connectViaSystemBleViewModel; }
            set
            {
                if (Equals(_connectViaSystemBleViewModel, value)) return;
                _connectViaSystemBleViewModel = value;
                RaisePropertyChanged(() => ConnectViaSystemBleViewModel);
            }
        }
        ConnectViaSystemBleViewModel _connectViaSystemBleViewModel;


        /// <summary>
        /// SP-360 工厂模式
        /// </summary>
        public SP360FactoryViewModel SP360FactoryViewModel
        {
            get { return _sp360FactoryViewModel; }
            set
            {
                if (object.Equals(_sp360FactoryViewModel, value)) return;
                _sp360FactoryViewModel = value;
                this.RaisePropertyChanged(() => SP360FactoryViewModel);
            }
        }
        SP360FactoryViewModel _sp360FactoryViewModel;

        /// <summary>
        /// SP-380 工厂模式
        /// </summary>
        public MvxViewModel SP380FactoryViewModel
        {
            get { return _sp380FactoryViewModel; }
            set
            {
                if (object.Equals(_sp380FactoryViewModel, value)) return;
                _sp380FactoryViewModel = value;
                this.RaisePropertyChanged(() => SP380FactoryViewModel);
            }
        }
        MvxViewModel _sp380FactoryViewModel;

        public PressLevelSensorFactoryViewModel PressLevelSensorFactoryViewModel
        {
            get { return _pressLevelSensorFactoryViewModel; }
            set
            {
                if (object.Equals(_pressLevelSensorFactoryViewModel, value)) return;
                _pressLevelSensorFactoryViewModel = value;
                this.RaisePropertyChanged(() => PressLevelSensorFactoryViewModel);
            }
        }
        PressLevelSensorFactoryViewModel _pressLevelSensorFactoryViewModel;

        /// <summary>
        /// SP-395 校正模式
        /// </summary>
        public MvxViewModel SP395ViewModel
        {
            get { return _sp395ViewModel; }
            set
            {
                if (object.Equals(_sp395ViewModel, value)) return;
                _sp395ViewModel = value;
                this.RaisePropertyChanged(() => SP395ViewModel);
            }
        }
        MvxViewModel _sp395ViewModel;

        /// <summary>
        /// SP-395 高级校正模式
        /// </summary>
        public MvxViewModel SP395FactoryViewModel
        {
            get { return _sp395FactoryViewModel; }
            set
            {
                if (object.Equals(_sp395FactoryViewModel, value)) return;
                _sp395FactoryViewModel = value;
                this.RaisePropertyChanged(() => SP395FactoryViewModel);
            }
        }
        MvxViewModel _sp395FactoryViewModel;

        /// <summary>
        /// SP-400 高级校正模式
        /// </summary>
        public MvxViewModel SP400FactoryViewModel
        {
            get { return _sp400FactoryViewModel; }
            set
            {
                if (object.Equals(_sp400FactoryViewModel, value)) return;
                _sp400FactoryViewModel = value;
                this.RaisePropertyChanged(() => SP400FactoryViewModel);
            }
        }
        MvxViewModel _sp400FactoryViewModel;

        /// <summary>
        /// Typed as MvxViewModel, like the SP380, SP395 and SP400 slots, so any view-model type can
        /// be placed in it.
        /// </summary>
        public MvxViewModel EM400FactoryViewModel
        {
            get { return _em400FactoryViewModel; }
            set
            {
                if (object.Equals(_em400FactoryViewModel, value)) return;
                _em400FactoryViewModel = value;
                this.RaisePropertyChanged(() => EM400FactoryViewModel);
            }
        }
        MvxViewModel _em400FactoryViewModel;


        /// <summary>
        /// 关于μPyxis
        /// </summary>
        public ReactiveCommand AboutuPelvorixCommand { get; }
        /// <summary>
        /// Opens the quick-start help page through the constructor's action.
        /// </summary>
        public ReactiveCommand QuickStartCommand { get; }

        /// <summary>
        /// The page view-model shown on the right. It starts as the quick-start page and is
        /// replaced by OnDeviceItemMessage; assigning the same instance raises no notification.
        /// </summary>
        public MvxViewModel ContentPage
        {
            get { return _contentPage; }
            set
            {
                if (object.Equals(_contentPage, value)) return;
                _contentPage = value;
                this.RaisePropertyChanged(() => ContentPage);
            }
        }
        MvxViewModel _contentPage;



        /// <summary>
        /// Index of the selected tab. Only equality against the current value guards it, with no
        /// range check here.
        /// </summary>
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                this.RaisePropertyChanged(() => SelectedTabIndex);
            }
        }

        int _selectedTabIndex;

        #endregion
    }

    /// <summary>
    /// Empty placeholder page shown at startup and whenever the device selection becomes null.
    /// </summary>
    public class QuickStartViewModel : MvxViewModel
    {
    }
}
