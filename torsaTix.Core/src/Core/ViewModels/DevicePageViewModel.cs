/*
 * Abstract tabbed page for one device. Prepare stores the page parameter and finds the
 * ModbusRtuDevice in the BLE service by guid. It then asks the subclass to build tabs, first from
 * a master at the page's Modbus address and, failing that, from the device itself. A message-bus
 * subscription closes the page when its device's connection is lost. ViewDestroy passes the view
 * lifecycle on to every tab.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using ReactiveUI;
using ReactiveUI.Legacy;
using torsaTix.Core.Services;
using torsaTix.Modbus;
using torsaTix.Mldp;
using torsaTix.Model;
using torsaTix.Shared.Message;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public abstract class DevicePageViewModel : TabBarViewModel
    {
        private Guid _guid;
        private string _productName;
        /// <summary>
        /// Kept so it can be disposed when the view finishes; otherwise the bus would keep calling
        /// this page.
        /// </summary>
        private IDisposable _connectionLostSubscription;

        /// <summary>
        /// Null until Prepare runs, and also when the guid is not in the service's BleModbuses.
        /// </summary>
        protected ModbusRtuDevice ModbusRtuDevice;//内部标签对应的，本页从蓝牙设备扫描页传额来的？

        /// <summary>
        /// 结合表 IStore data 中的 SystemParam system
        /// 在SystemParam.PickFrom,写了system.FromBytes(data); //将byte[]转成system
        /// </summary>
        private SystemParam _systemParam;
        public SystemParam SystemParam
        {
            get => _systemParam;
            protected set
            {
                if (Equals(_systemParam, value))
                {
                    return;
                }

                _systemParam = value;
                this.RaisePropertyChanged(nameof(SystemParam));
            }
        }

        /// <summary>
        /// 外部标签的Title
        /// </summary>
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                this.RaisePropertyChanged(nameof(Title));
            }
        }

        private ReactiveList<TabViewModel> _devicePageItems = new ReactiveList<TabViewModel>();
        public ReactiveList<TabViewModel> DevicePageItems
        {
            get => _devicePageItems;
            set
            {
                // Compares with the current list, so assigning the same list raises nothing.
                if (Equals(DevicePageItems, value)) return;
                _devicePageItems = value;
                this.RaisePropertyChanged(nameof(DevicePageItems));
            }
        }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value) return;
                _selectedIndex = value;
                this.RaisePropertyChanged(nameof(SelectedIndex));
            }
        }

        /// <summary>
        /// 如果继承了主页，也用作设备的PCB版本
        /// </summary>
        private SP910.SystemXFViewModel _system;
        public SP910.SystemXFViewModel System
        {
            get => _system;
            protected set
            {
                if (Equals(_system, value))
                {
                    return;
                }

                _system = value;
                this.RaisePropertyChanged(nameof(System));
            }
        }

        public DevicePageViewModel(IMvxNavigationService service) : base(service)
        {
            // Before Prepare, ModbusRtuDevice is null, so lost-connection messages are ignored.
            // Afterwards only messages for this page's device guid close it.
            _connectionLostSubscription = MessageBus.Current.Listen<ConnectionLostMessage>()
                .Subscribe(async lostMessage =>
                {
                    if (ModbusRtuDevice != null && ModbusRtuDevice.Guid == lostMessage.DeviceGuid)
                    {
                        await ClosePageAsync(lostMessage.DeviceGuid);
                    }
                });
        }

        /// <summary>
        /// The base version ignores the guid and just closes this page. Overrides can use it.
        /// </summary>
        protected virtual async Task ClosePageAsync(Guid id)
        {
            await _navigationService.Close(this);
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // Only a finishing view drops the subscription; a view that is only being recreated
            // keeps listening.
            if (viewFinishing)
            {
                _connectionLostSubscription?.Dispose();
                _connectionLostSubscription = null;
            }
            // The tabs are shown inside this page, so they end with it.
            foreach (var tab in DevicePageItems)
            {
                tab.ViewDestroy(viewFinishing);
            }
            // Tabs are destroyed before the base page.
            base.ViewDestroy(viewFinishing);
        }

        /// <summary>
        /// 显式的 Prepare 过程，调用下行的 ExplicitPrepareAsync
        /// </summary>
        /// <param name="rtuDevice"></param>
        /// <param name="id"></param>
        public void ExplicitePrepare(ModbusRtuDevice rtuDevice, ProductId id)
        {
            // Only ProductId is set, so without a device the guid stays Guid.Empty and the lookup
            // in Prepare finds nothing.
            var param = new DevicePageParameter { ProductId = id };
            ExplicitPrepareAsync(rtuDevice, param);
        }

        /// <summary>
        /// 显式的 Prepare 过程
        /// </summary>
        /// <param name="rtuDevice"></param>
        /// <param name="pageParam"></param>
        public void ExplicitPrepareAsync(ModbusRtuDevice rtuDevice, DevicePageParameter pageParam)
        {
            if (rtuDevice != null)
            {
                // Copying the guid from the device lets Prepare find the same link in BleModbuses.
                // The device name also replaces any name already in the parameter.
                pageParam.DeviceGuid = rtuDevice.Guid;
                pageParam.ProductName = rtuDevice.Name;
            }
            Prepare(pageParam);
        }

        public override void Prepare(DevicePageParameter parameter)
        {
            // The base Prepare runs even for a null parameter; then the page keeps its previous
            // state.
            base.Prepare(parameter);


            if (parameter == null) return;
            _guid = parameter.DeviceGuid;
            _productName = parameter.ProductName;
            ProductId = parameter.ProductId;

            var bleMasters = MvvmCross.Mvx.Resolve<IBleDeviceService>().BleModbuses;
            try
            {
                // A guid that is not registered throws KeyNotFoundException, and the page then
                // runs without a link.
                ModbusRtuDevice = bleMasters[_guid];
            }
            catch (global::System.Collections.Generic.KeyNotFoundException)
            {
                ModbusRtuDevice = null;
            }

            // With no device, a null master is passed. If the master overload returns false, the
            // device overload is tried and its result is ignored. Both base overloads return
            // false, so a subclass overrides whichever fits its device.
            if (!CreateSubViewModels(ModbusRtuDevice?.GetModbusRtuMaster(parameter.ModbusAddress), parameter))
            {
                CreateSubViewModels(ModbusRtuDevice, parameter);
            }
        }

        /// <summary>
        /// 多页面 标签对应的页面、集合，如SP-930在有2个子页面，温度，注意事项
        /// 可查看SP930ViewModel
        /// </summary>
        /// <returns></returns>
        public virtual async Task StartPage()
        {
            // In the base class this is a no-op that yields once.
            await Task.Yield();
        }


        #region 界面操作

        /// <summary> 产品名称 </summary>
        /// <value>The name of the device.</value>
        public string ProductName
        {
            get
            {
                // A name passed in the page parameter wins; otherwise the product's full name is
                // used.
                if (!string.IsNullOrEmpty(_productName))
                {
                    return _productName;
                }
                return ProductId.GetFullName();
            }
        }

        private ProductId _productId;
        /// <summary>
        /// Gets the product Id.
        /// </summary>
        /// <value>The product Id.</value>
        public ProductId ProductId
        {
            get => _productId;
            // ProductName depends on the id, so its change is raised as well. Only Prepare sets
            // the id.
            private set
            {
                if (_productId == value) return;
                _productId = value;
                this.RaisePropertyChanged(nameof(ProductName));
                this.RaisePropertyChanged(nameof(ProductId));
            }
        }

        /// <summary>
        /// Each read builds a new command. It resolves the navigation service from IoC and does not
        /// await Close.
        /// </summary>
        public MvxCommand BackCommand => new MvxCommand(() =>
        {
            Mvx.IoCProvider.Resolve<IMvxNavigationService>().Close(this);
        });

        #endregion

        protected virtual bool CreateSubViewModels(ModbusRtuMaster rtuMaster, DevicePageParameter param)
        {
            return false;
        }

        /// <summary>
        /// 配置页面TAB页: 
        /// </summary>
        /// <param name="rtuDevice"></param>
        protected virtual bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            return false;
        }

        public virtual void SetSystemParam(SystemParam systemParam)
        {
            // Equal values raise no change notification.
            SystemParam = systemParam;
        }
    }
}
