/*
 * Base list item for a device reached over a Modbus RTU link. The constructor and UpdateParameter
 * derive the display Name, serial, version and Info text from a SystemParam. GetViewModelType maps
 * the product id to the page opened on tap. Disconnect coordinates several items sharing one
 * ModbusRtuDevice so that the link is closed only when no other connected item still needs it,
 * then broadcasts DisconnectDeviceMessage.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Modbus;
using torsaTix.Mldp;
using torsaTix.Model;
using torsaTix.Shared.Message;
using torsaTix.Shared.Messages;
using System.Linq;
using Acr.UserDialogs;

/********************应用程序的连接View - ViewModel ***********************/
namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public abstract class DeviceItemViewModel : ItemViewModel
    {
        /// <summary>
        /// The name rules run only when the device and its Name are non-null. The last matching
        /// rule wins: product id text, then "ST-730SS" for OEMPN 50626, then the OEM DeviceName,
        /// and for a BLE link the BLE device name over all of these.
        /// </summary>
        public DeviceItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode = true) : base(system.ProductId,system)
        {
            ModbusRtuDevice = modbusRtuDevice;// 获取该设备的MODBUS对象
            ModbusAddress = system.ModbusAddress;
            FwVersion = system.SoftVersion;

            if ((modbusRtuDevice != null) && (modbusRtuDevice.Name !=null ))
            {
                Name = system.IsSensorInstead ? system.OriginalProductId.ToString() : system.ProductId.ToString();//显示在首页的设备名称

                if (system.OEMPN == 50626)
                {
                    Name = "ST-730SS";
                }
                Name = system.IsOEMDevice() ? system.DeviceName : Name;

                if (modbusRtuDevice is BleModbusRtuDevice bleDev)
                {
                    Name = bleDev.Name;//蓝牙设备名称
                }

                Info = ModbusRtuDevice.Address;
            }
            // Boot mode defaults to true when the caller does not pass a value.
            IsBootMode = isBootMode;
        }

        /// <summary>
        /// Leaves the link, address and name unset, so DeviceGuid is Guid.Empty.
        /// </summary>
        public DeviceItemViewModel(ProductId id) : base(id,null)
        {
        }

        private bool _isBootMode;
        public bool IsBootMode
        {
            get => _isBootMode;
            set
            {
                if (_isBootMode == value) return;
                _isBootMode = value;
                this.RaisePropertyChanged(nameof(IsBootMode));
            }
        }

        private ModbusRtuDevice _modbusRtuDevice;
        public ModbusRtuDevice ModbusRtuDevice
        {
            get => _modbusRtuDevice;
            // DeviceGuid is derived from this device, so its change is raised as well. The setter
            // is private and is only set in the constructor.
            private set
            {
                if (Equals(_modbusRtuDevice, value)) return;
                _modbusRtuDevice = value;
                this.RaisePropertyChanged(nameof(DeviceGuid));
                this.RaisePropertyChanged(nameof(ModbusRtuDevice));
            }
        }


        private byte _modbusAddress;
        public byte ModbusAddress
        {
            get => _modbusAddress;
            set
            {
                if (_modbusAddress == value) return;
                _modbusAddress = value;
                this.RaisePropertyChanged(nameof(ModbusAddress));
            }
        }

        private DeviceSource _source;
        public DeviceSource Source
        {
            get => _source;
            set
            {
                if (_source == value)
                {
                    return;
                }
                _source = value;
                this.RaisePropertyChanged(nameof(Source));
            }
        }

        /// <summary>
        /// Guid.Empty means there is no link. DevicePageViewModel.Prepare looks the link up in the
        /// service by this guid.
        /// </summary>
        public override Guid DeviceGuid => ModbusRtuDevice == null ? Guid.Empty : ModbusRtuDevice.Guid;



        /// <summary>
        /// 连接设备后，进入设备列表，点击设备进入 DevicePage 时
        /// </summary>
        /// <returns></returns>
        protected override DevicePageParameter GetDevicePageParameter()
        {
            // ProductName falls back from Name to the link's name, then to an empty string.
            return new DevicePageParameter
            {
                ProductId = ProductId,
                SerialNum = SerialNumber,
                DeviceGuid = DeviceGuid,
                FwVersion = FwVersion,
                ProductName = !string.IsNullOrEmpty(Name) ? Name : (ModbusRtuDevice == null ? string.Empty : ModbusRtuDevice.Name),
                ModbusAddress = ModbusAddress,
                OriginalProductId = OriginalProductId
            };
        }


        #region For EnvironmentPageView
        /// <summary>
        /// Checks run in order: probe, then level sensor, then the SP400 family, then the listed
        /// extra ids. Any other product gets null.
        /// </summary>
        protected override Type GetViewModelType()
        {
            Type ret = null;

            if (ProductId.IsProbe())
            {
                ret = typeof(ProbePageViewModel);
            }
            else if (ProductId.IsLevelSensor())
            {
                ret = typeof(LevelPageViewModel);
            }
            else if (ProductId.IsSp350() || ProductId.IsSp380() || ProductId == ProductId.MSLP_SP7203 ||
                     ProductId.IsSp395() || ProductId.IsSp400() || ProductId.IsEM400() || ProductId.IsEM401())
            {
                ret = typeof(SP7X9X4X.SP400ViewModel);
            }
            else
            {
                switch (ProductId)
                {
                    case ProductId.FryCenter://油炸锅
                    case ProductId.M618_22_344:
                        ret = typeof(SP7X9X4X.SP400ViewModel);
                        break;
                }
            }
            return ret;
        }

        #endregion



        private IMvxCommand _disconnectCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public IMvxCommand DisconnectCommand => _disconnectCommand ?? (_disconnectCommand = new MvxAsyncCommand(Disconnect));

        /// <summary>
        /// 系统信息
        /// </summary>
        /// <param name="system"></param>
        /// <returns></returns>
        public virtual Task UpdateParameter(SystemParam system)
        {
            // The displayed PN uses the OEM number when it is non-zero. Otherwise it uses the
            // numeric product id, or the original id for a sensor standing in for another.
            _systemParam = system;

            //立式温度计ST-530用到这个OEMPN也用到这个型号，所以串号和OEMPN都是一样的
            ProductNumber = system.OEMPN == 0 ? "PN:" + Convert.ToString((uint)(system.IsSensorInstead ? system.OriginalProductId : system.ProductId))
                                              : "PN:" + system.OEMPN;//内机型号 \r\n 例：PN：54321 
            SerialNumber = system.Serial;//内机串号 \r\n 例：SN：1234567\

            SerialNumber = system.Serial;//内机串号 \r\n 例：SN：1234567
            FwVersion = system.SoftVersion;//FW成型号


            HardVersion = system.HardVersion;//HW版本号
            //简略机型号，例：SP-430
            Name = system.IsSensorInstead ? system.OriginalProductId.ToText() : (system.ProductId.ToText());
            if (system.OEMPN == 50626)
            {
                Name = "ST-730SS";
            }
            Name = system.IsOEMDevice() ? system.DeviceName : Name;
            //完整机型名，例：SP-430数字式食物测温仪
            Info = Name + " " + (system.IsSensorInstead ? system.OriginalProductId.GetFullName().Replace(system.OriginalProductId.ToText(),"") : 
                                system.ProductId.GetFullName().Replace(system.ProductId.ToText(), ""));

            // All work is synchronous; the task is already complete on return.
            return Task.CompletedTask;
        }



        /// <summary>
        /// 同步时间
        /// </summary>
        /// <returns></returns>
        public virtual async Task SyncDateTime()
        {
            // In the base class this only yields; subclasses supply the real work.
            await Task.Yield();
        }

        /// <summary>
        /// 重置蓝牙
        /// </summary>
        /// <returns></returns>
        public virtual async Task ResetBluetooth()
        {
            // Also a no-op here; Disconnect awaits it before touching the link.
            await Task.Yield();
        }


        /// <summary>
        /// 更改设备类型
        /// </summary>
        public void ChangeProductId(ProductId id)
        {
            // Info is reset to the full name of the new id. A probe master is told the id as well,
            // so both stay in step.
            ProductId = id;
            Info = id.GetFullName();

            if (ModbusRtuDevice != null)
            {
                if (ModbusRtuDevice.ModbusRtuMaster is ProbeModbusMaster master)
                {
                    master.SetProductId(id);
                }
            }
        }

        protected async Task Disconnect()
        {
            // OnStop runs before anything else, even when the user later cancels.
            OnStop();
            if (ModbusRtuDevice != null)
            {
                //重置蓝牙
                await ResetBluetooth();
                var deviceItems = Mvx.IoCProvider.Resolve<IBleDeviceService>().BleDevices;
                //查询同个ModbusRtuDevice，并处于连接状态的设备的数量
                var count = deviceItems.Count(item => item is DeviceItemViewModel dev && ((dev.ModbusRtuDevice == ModbusRtuDevice)) &&
                (dev.Status == MldpStatus.设备已连接 || dev.Status == MldpStatus.主机已连接));
                var disconnectDevice = true;

                if (count > 1)
                {
                    // A ThermometeRouter shares its link with its probes, so the user must confirm
                    // disconnecting them all. Any other item leaves the shared link open.
                    if (ProductId == ProductId.ThermometeRouter)
                    {
                       var sendMailComfirm =await  Mvx.IoCProvider.Resolve<IUserDialogs>()
                        .ConfirmAsync(Resources.Resources.DeviceItemViewModel_Dialog_DisconnectAllText,
                            Resources.Resources.Main_Menu_Disconnect);
                        if (!sendMailComfirm) return;
                        // Each child Disconnect sets that child to 端不可用, so it drops out of the
                        // query and the loop ends when none is left. Example: a router and two
                        // probes give count 3. Each probe detaches with disconnectDevice false,
                        // then the router closes the link with true.
                        while (true)
                        {
                            var item = deviceItems.FirstOrDefault(i => i is DeviceItemViewModel dev && (dev.ModbusRtuDevice == ModbusRtuDevice) &&
                            (dev.Status == MldpStatus.设备已连接 || dev.Status == MldpStatus.主机已连接) && (dev.ProductId != ProductId.ThermometeRouter));
                            if (!(item is DeviceItemViewModel deviceItem))
                            {
                                break;
                            }
                            await deviceItem.Disconnect();
                        }
                    }
                    else
                    {
                        disconnectDevice = false;
                    }
                }
                await ModbusRtuDevice.DisconnectAsyc(ModbusAddress, disconnectDevice);

            }
            // Runs even when there is no link. Listeners get the product id and serial to remove
            // the item.
            Status = MldpStatus.端不可用;
            //显示在Config主页: 当user选择多连接。删除会导致其他相连的线程分配到null device(no BT).
            var message = new DisconnectDeviceMessage(ProductId, SerialNumber);
            MessageBus.Current.SendMessage(message);//发送 
        }


        public bool CanChangeProbeType()
        {
            // True only for the listed product ids. These are the models whose probe type and
            // offset can be set.
            return ProductId == ProductId.DISPLAY_PROBE ||
                ProductId == ProductId.PATIENT_TEMP_RTD ||
                ProductId == ProductId.HIQ_UNIGO_RTD ||
                ProductId == ProductId.PATIENT_TEMP_THERMISTOR ||//SP930
                ProductId == ProductId.HS100_KA_18649 ||//SP930Neo
                ProductId == ProductId.HS100_KA_02_746 ||//SP930Neo
                ProductId == ProductId.M723_18649_JFT ||
                ProductId == ProductId.OEMSET ||
                ProductId == ProductId.M723_SP376 ||
                ProductId == ProductId.M723_SP470_22144 ||
                ProductId == ProductId.M723_SP430_002_225 ||
                ProductId == ProductId.ULTRA_THERM_2 ||
                ProductId == ProductId.M723_SP430_002_546 ||
                ProductId == ProductId.M723_SP421_broilerMaster ||
                 ProductId == ProductId.M623_SP363_02_193;//是否可以设置探头类型和偏移
        }
    }
}
