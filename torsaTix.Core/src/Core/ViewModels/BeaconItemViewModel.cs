/*
 * Shows a BLE beacon in the device list. The byte[] constructor parses an advertisement packet
 * into reading, temperature and battery text. Both constructors share a probe-reading list through
 * the BLE device service, keyed by product and serial. A heartbeat counter, refilled by UpdateData
 * and drained by an Rx timer, moves Status between IDLE and 端不可用. ReadDbAsync can then replace
 * Name and ProductName with values stored in SQLite.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Model;

namespace torsaTix.Core.ViewModels
{
    public class BeaconItemViewModel : ItemViewModel
    {
        /// <summary>
        /// Heartbeat ticks left. It starts at 0, so without UpdateData the first timer tick drops
        /// it to -1 and the beacon shows 端不可用.
        /// </summary>
        private int _heartBeat;
        private object timer;//计时

        public BeaconItemViewModel(ProductId id, BeaconData data) : base(id, null)
        {
            Name = "CR-200";
            SerialNumber = "SN: " + data.SN;

            IBleDeviceService deviceService = MvvmCross.Mvx.Resolve<IBleDeviceService>();
            try
            {
                //从列表取出返回值
                ProbeReadings = deviceService.ProbeReadings[id.ToText() + SerialNumber];

                LogUtil.Info(Resources.Resources.BeaconItemViewModel_Debug_ReadingAlreadyExist);
            }
            catch (KeyNotFoundException)
            {
                LogUtil.Info(Resources.Resources.BeaconItemViewModel_Debug_ReadingNotExist);
                // On the first sighting of a key, a new empty list is created and stored so later
                // instances reuse it.
                ProbeReadings = new ObservableCollection<ReadingPoint>();
                //显示在列表中
                deviceService.ProbeReadings[id.ToText() + SerialNumber] = ProbeReadings;
            }

            // The first tick comes at 12 s, then one every 2 s. After UpdateData sets 3, the ticks
            // give 2, 1, 0 (IDLE) and then -1 (端不可用), so about 8 s without data marks the beacon
            // offline.
            timer = Observable.Timer(TimeSpan.FromSeconds(12), TimeSpan.FromSeconds(2))
                    .Subscribe(t =>
                    {
                        if (_heartBeat >= 0)
                        {
                            _heartBeat--;
                        }

                        if (_heartBeat < 0)
                        {
                            //离线
                            Status = Mldp.MldpStatus.端不可用;
                            return;
                        }
                        else
                        {
                            LogUtil.Info($"{_heartBeat}");
                            Status = Mldp.MldpStatus.IDLE;
                        }
                    });
        }

        protected override DevicePageParameter GetDevicePageParameter()
        {
            return new DevicePageParameter
            {
                ProductId = ProductId,
                SerialNum = SerialNumber,
                DeviceGuid = DeviceGuid,
                ProductName = Name,
                IsBeacon = true
            };
        }

        /// <summary>
        /// Packet layout: big-endian UInt16 product id at offset 4, big-endian UInt32 serial at 6,
        /// host-order float reading at 10, Celsius byte at 14 and battery byte at 15, so at least
        /// 16 bytes are needed. The reading-list key is built from BeaconData's SN before
        /// SerialNumber is replaced below.
        /// </summary>
        public BeaconItemViewModel(byte[] data) : this((ProductId)NetworkEndian.ToUInt16(data, 4), new BeaconData(data))
        {
            SerialNumber = $"SN: {NetworkEndian.ToUInt32(data, 6)}";
            Reading = $"{BitConverter.ToSingle(data, 10).ToString(ProductId.GetFormatString())} {ProductId.GetUnit()}";

            //摄氏度 转 华氏度
            float tempreture_Celsius = data[14];
            // Converts whole-degree Celsius to Fahrenheit; for example 25 gives 25*9/5+32 = 77,
            // shown as "77.0 F".
            float num = tempreture_Celsius * 9.0f / 5 + 32;

            //显示
            ProductName = num.ToString("F1") + " F";

            //电池电量
            byte batteryLevel = data[15];
            Info = string.Format(Resources.Resources.BeaconItemViewModel_BatteryLevel, batteryLevel);

            Status = Mldp.MldpStatus.设备已连接;
        }

        /// <summary>
        /// The packet is not parsed here; each call only refills the heartbeat.
        /// </summary>
        public virtual void UpdateData(byte[] update)
        {
            _heartBeat = 3;//持续3秒发送Beacon数据
        }


        #region For EnvironmentPageView

        protected ObservableCollection<ReadingPoint> ProbeReadings;

        protected override Type GetViewModelType()
        {
            Type ret = null;
            if (ProductId.IsLevelSensor())
            {
                ret = typeof(LevelPageViewModel);
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// 扫描蓝牙获取beacon的列表时,从数据库中读取设备名字等信息，再显示
        /// </summary>
        /// <param name="id"></param>
        /// <param name="serialNum"></param>
        public async Task ReadDbAsync(ProductId id, string serialNum)
        {
            var sqlite = MvvmCross.Mvx.IoCProvider.Resolve<IBleDeviceService>().SqliteData;

            var pid = (uint)id;
            // Matches on the numeric id and the exact serialNum string. With no row, or empty
            // columns, Name and ProductName keep their values.
            var info = await sqlite.LoadFirstAsync<Sqlite.DeviceInfoEntity>(p => p.ProductId == pid && p.SN == serialNum);
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.DeviceName))
                {
                    Name = info.DeviceName;
                }
                if (!string.IsNullOrEmpty(info.ProductName))
                {
                    ProductName = info.ProductName;
                }
            }
        }
    }
}
