/*
 * Represents one probe in a device list. Unless it is in boot mode, a device-backed item creates a
 * ProbeReader on its Modbus master. It also attaches a reading history that is kept in the device
 * service, keyed by device GUID plus serial, so a re-created item reuses the same collection.
 * StartReadingTask runs the reader's loop with UpdateAction as its callback. UpdateAction appends
 * to the history, formats the displayed reading by product id and publishes the reading on the
 * ReactiveUI message bus. Stopping only pauses the reader. The class also syncs names with a
 * SQLite device table, sets the time on corrosion masters and writes product-specific registers
 * when resetting Bluetooth.
 */
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Mldp;
using MvvmCross;
using System;
using torsaTix.Core.Services;
using System.Threading.Tasks;
using torsaTix.Sqlite;
using MvvmCross.Commands;

namespace torsaTix.Core.ViewModels
{
    public class ProbeItemViewModel : DeviceItemViewModel, IProductReading, IInfoDb
    {

        /// <summary>
        /// Null when there is no device or in boot mode, and every reading method checks this
        /// before using it.
        /// </summary>
        protected readonly ProbeReader ProbeReader;
        /// <summary>
        /// Non-null while a reading loop is running. Each continuation sets it back to null so
        /// StartReadingTask can launch a new loop.
        /// </summary>
        Task _readingTask;

        /// <summary>
        /// Shared history of plotted points. UpdateAction keeps it at 10000 entries or fewer.
        /// </summary>
        protected System.Collections.ObjectModel.ObservableCollection<ReadingPoint> _probeReadings;

        #region override
        Action rpc;
        protected virtual Action Rpc
        {
            get { return rpc; }
            set
            {
                // Skips the change notification when the same delegate is assigned again.
                if (rpc == value) return;
                rpc = value;
                this.RaisePropertyChanged(nameof(Rpc));
            }
        }

        #endregion
        public ProbeItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice,bool isBoot=false) : base(system, modbusRtuDevice,isBoot)
        {
            if (modbusRtuDevice!=null&&!isBoot)
            {
                ProbeReader = new ProbeReader(modbusRtuDevice.GetModbusRtuMaster(ModbusAddress) as IModbusRtuReading, 4000);
                var bleDeviceService = Mvx.Resolve<IBleDeviceService>();

                // The dictionary indexer throws KeyNotFoundException on the first visit for this
                // key. The catch then creates an empty collection and registers it under the same
                // key.
                try
                {
                    if(ModbusRtuDevice != null)
                        _probeReadings = bleDeviceService.ProbeReadings[ModbusRtuDevice.Guid.ToString() + system.Serial];
                    LogUtil.Info("probeReading already exists");
                }
                catch (System.Collections.Generic.KeyNotFoundException)
                {
                    LogUtil.Info("probeReading does not exist");
                    _probeReadings = new System.Collections.ObjectModel.ObservableCollection<ReadingPoint>();
                    bleDeviceService.ProbeReadings[ModbusRtuDevice.Guid.ToString() + system.Serial] = _probeReadings;
                }
            }
            if (isBoot)
            {
                Status = MldpStatus.BOOT_UPDATE;
            }
            // Later assignments win: an OEM device name overrides the original product id used for
            // sensor-instead devices, which in turn overrides the product id.
            Name = system.ProductId.ToText();
            if (system.IsSensorInstead)
            {
                Name  = system.OriginalProductId.ToText();
            }
            if (system.IsOEMDevice())
            {
                Name = system.DeviceName;
            }
        }

        protected override Type GetViewModelType()
        {
            Type result = null;
            // Only corrosion products map to their own page. All other products fall back to the
            // base choice.
            if (ProductId.IsCorrosion())
            {
                result = typeof(torsaTix.Shared.ViewModels.CorrosionPageViewModel);
            }
            if(result != null)
            {
                return result;
            }
            return base.GetViewModelType();
        }

        public void StartReadingTask()
        {
            // A new loop starts only if the reader exists, no loop is running and a master is
            // currently available. Otherwise an existing reader is simply unpaused.
            if (ProbeReader != null && _readingTask == null && ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress) != null)
            {
                _readingTask = Task.Run(() => { return ProbeReader.StartReadingAsync(UpdateAction); });
                // Normal completion clears the task without restarting, so the next
                // StartReadingTask call begins a fresh loop.
                _readingTask.ContinueWith(info =>
                {
                    _readingTask = null;
                    LogUtil.Info(string.Format(Resources.Resources.ProbeItemViewModel_Debug_StartReadingTask2, DateTime.Now));
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
                _readingTask.ContinueWith(info =>
                {
                    _readingTask = null;
                    LogUtil.Info(string.Format(Resources.Resources.ProbeItemViewModel_Debug_StartReadingTask2, DateTime.Now));
                    Task.Delay(4000);
                    StartReadingTask();
                }, TaskContinuationOptions.OnlyOnCanceled);
                // Runs on fault, then waits four seconds before restarting the loop.
                _readingTask.ContinueWith(new Action<Task>(async info =>
                {
                    // if previous task raised an exception, try again
                    _readingTask = null;
                    LogUtil.Info(string.Format(Resources.Resources.ProbeItemViewModel_Debug_StartReadingTask1, DateTime.Now, info.Exception));
                    await Task.Delay(4000);
                    StartReadingTask();
                }), TaskContinuationOptions.OnlyOnFaulted);
            }
            else if (ProbeReader != null)
            {
                ProbeReader.Paused = false;
            }
        }

        /// <summary>
        /// Only pauses the reader. _readingTask stays set, so a later StartReadingTask takes the
        /// unpause branch instead of starting another loop.
        /// </summary>
        public void StopReadingAsync()
        {
            if (ProbeReader != null)
                ProbeReader.Paused = true;
        }

        public override void OnStop()
        {
            if (ProbeReader != null)
                ProbeReader.Paused = true;
            base.OnStop();
        }
        #region IProductReading

        public virtual void UpdateAction(Model.ProbeReading reading,DateTime time)
        {
            // NaN readings are dropped entirely: no history point, no display update and no
            // message.
            if (!float.IsNaN(reading.Reading))
            {
                // A default timestamp means the caller supplied none, so arrival time is used.
                if (time == default)
                {
                    time = DateTime.Now;
                }

                // The oldest point is removed before adding, so the count never exceeds 10000.
                if (_probeReadings.Count >= 10000)
                {
                    _probeReadings.RemoveAt(0);
                }

                // For product id 0xCF72 the history stores the "Cond" value instead of
                // reading.Reading.
                if ((int)ProductId == 0xCF72)
                {
                    _probeReadings.Add(new ReadingPoint { Time = time, Reading = reading.Data["Cond"]});
                }
                else
                {
                    _probeReadings.Add(new ReadingPoint { Time = time, Reading = reading.Reading });
                }

                // Only the first matching product branch sets the displayed reading. Products that
                // match no branch use the reading's own formatting.
                if(ProductId.IsST590())
                {
                    Reading = reading.Data["590Reading"].ToString("F1");
                    ExtensionSt500Reading = reading.Data["500Reading"].ToString("F1");
                    HasExtensionSt500 = (reading.Data["IsSt500Connected"] > 0);
                }
                else if ((int) ProductId == 0xCF72)
                {
                    Reading = reading.Data["Cond"].ToString(ProductId.GetFormatString());
                    ST723TempReading = reading.Data["Temp"].ToString("F1");
                }
                else if (ProductId.IsSt77x())
                {
                    Reading = reading.Data["DOReading"].ToString(ProductId.GetFormatString());
                }
                else if (ProductId.IsSt540())
                {
                    Reading = reading.Data["NDSA"].ToString(ProductId.GetFormatString());
                }
                else if ((int)ProductId == 100000010)
                {
                    Reading = reading.Data["PTSA"].ToString(ProductId.GetFormatString());
                }
                else if (ProductId.IsSt588x())
                {
                    HasST588PTSAReading = true;
                    Reading = reading.Data["TAG"].ToString(ProductId.GetFormatString());
                    ST588PTSAReading = reading.Data["PTSA"].ToString("F1");
                    ReadingName = Resources.Resources.G_PTSA;
                    // Inside the IsSt588x branch, product id 0xC6DB replaces the PTSA label.
                    if ((int)ProductId == 0xC6DB)
                    {
                        ReadingName = Resources.Resources.G_Fluorescein;
                    }
                }
                else if(ProductId.IsLT736() || (int)ProductId == 0xd003 || (int)ProductId == 0xd002)
                {
                    // The number of decimals shrinks as the value grows: 0.5 gives "0.500", 5.25
                    // gives "5.25", 42.37 gives "42.4", 123.6 gives "124". Negative values fall
                    // into the first case.
                    if (reading.Reading < 1)
                    {
                        Reading = reading.Reading.ToString("F3");
                    }
                    else if (reading.Reading < 10)
                    {
                        Reading = reading.Reading.ToString("F2");
                    }
                    else if (reading.Reading < 100)
                    {
                        Reading = reading.Reading.ToString("F1");
                    }
                    else
                    {
                        Reading = reading.Reading.ToString("F0");
                    }
                }
                else
                {
                    Reading = reading.GetFormatReading();
                }
                // The serial is stamped before publishing so subscribers can tell which device
                // each reading came from.
                reading.SerialNumber = SerialNumber;
                MessageBus.Current.SendMessage(reading);
            }
        }
        #endregion

        /// <summary>
        /// Looks up a row by serial and product id. An existing row supplies the names; otherwise a
        /// row holding only the two keys is saved.
        /// </summary>
        public async Task SyncInfoDbAsync()
        {
            var intId = (UInt32)ProductId;

            var sqlite = Mvx.Resolve<IBleDeviceService>().SqliteData;
            var parameter = await sqlite.LoadFirstAsync<DeviceInfoEntity>(p => p.SN == SerialNumber && p.ProductId == intId);
            if (parameter != null)
            {
                UpdateName(parameter.DeviceName, parameter.ProductName);
                return;
            }

            var info = new DeviceInfoEntity
            {
                SN = SerialNumber,
                ProductId = (UInt32)ProductId
            };
            await sqlite.SaveIfNotExistAsync<DeviceInfoEntity>(info);
        }

        public override void UpdateName(string device, string product)
        {
            base.UpdateName(device, product);
            // A stored product name always wins. Without one, IsSt588x products get a default
            // name, and product id 0xC6DA gets a different one.
            if (!string.IsNullOrEmpty(product))
            {
                ProductName = product;
            }
            else if (ProductId.IsSt588x())
            {
                ProductName = Resources.Resources.G_Fluorescent_Polymer;
                if ((int)ProductId == 0xC6DA)
                {
                    ProductName = Resources.Resources.G_Turbidity;
                }
            }
        }

        #region  SyncDateTime
        public override async Task SyncDateTime()
        {
            // Only corrosion masters can have their time set. Any other master is left untouched.
            if (ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress) is CorrosionModbusRtuMaster master)
            {
                await master.SetSystemDateTime();
            }
        }
        #endregion

        #region BLE name autofix .
        public override async Task ResetBluetooth()
        {
            var master = ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress);
            // Just two product ids get a single register write. Write failures are swallowed, and
            // all other products or masters are a no-op.
            if (master is ProbeModbusMaster sensorMaster)
            {
                if ((int)ProductId == 0xC73E)
                {
                    try {
                        await sensorMaster.WritSingleRegister(43005, 10);
                    } catch (Exception)
                    {
                    }
                }
                if ((int)ProductId == 0xC615)
                {
                    try
                    {
                        await sensorMaster.WritSingleRegister(44003, 9);
                    } catch (Exception)
                    {
                    }
                }
            }
        }
        #endregion
    }
}
