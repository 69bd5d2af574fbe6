/*
 * Row view model for a level or distance probe, where the device reports readings in inches. Two
 * values feed MetricReading: Reading, which holds the raw inch text, and UnitViewModel.MetricUnit,
 * the chosen display unit. A change to either re-converts the value. UpdateAction records each
 * valid reading as a converted history point and broadcasts it. UpdateParameter refreshes the unit
 * and name from the device.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Mldp;
using torsaTix.Shared.ViewModels.Level;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class LevelItemViewModel : ProbeItemViewModel
    {
        private MetricUnitViewModel _unitViewModel;

        public MetricUnitViewModel UnitViewModel
        {
            get => _unitViewModel;
            set
            {
                if (Equals(_unitViewModel, value))
                    return;
                _unitViewModel = value;
                RaisePropertyChanged(() => UnitViewModel);
            }
        }
         

        /// <summary>
        /// IsBootMode is set from the argument after the base constructor runs. ProductName becomes
        /// Level for submersible sensors and Distance otherwise.
        /// </summary>
        public LevelItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice, bool isBootMode) :
            base(system, modbusRtuDevice, false)
        {
            if (ProductId.IsSubmersibleLevelSensor())
            {
                ProductName = Resources.Resources.LevelBeaconItemviewModel_ProductName_Level;
            }
            else
            {
                ProductName = Resources.Resources.LevelBeaconItemviewModel_ProductName_Distance;
            }

            IsBootMode = isBootMode;
            // Starts in inches. OnMetricUnitMessage is called back when the user picks another
            // unit.
            UnitViewModel = new MetricUnitViewModel(ProductId, MetricUnit.Inch, OnMetricUnitMessage);
            // This pipeline, and not OnReading, fills MetricReading. For example, Reading "12"
            // with unit Inch gives u.FromInchesToString(12). Text that fails to parse leaves the
            // previous MetricReading in place.
            this.WhenAnyValue(x => x.Reading, x => x.UnitViewModel.MetricUnit)
                .Subscribe(t =>
                {
                    if (t.Item1 != null)
                    {
                        var u = t.Item2;
                        if (float.TryParse(t.Item1, out var value))
                        {
                            MetricReading = u.FromInchesToString(value);
                        }
                    }
                });
        }

        public void OnMetricUnitMessage(MetricUnitViewModel vm, MetricUnit newUnit)
        {
            Unit = newUnit.ToLengthUnit();
        }

        /// <summary>
        /// NaN readings are dropped entirely, with no history point, no Reading change and no
        /// message. A default timestamp is replaced with the local time now.
        /// </summary>
        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            if (!float.IsNaN(reading.Reading))
            {
                if (time == default(DateTime))
                {
                    time = DateTime.Now;
                }
                // Each history point is converted to the unit active when it arrives. Later unit
                // changes do not convert points already stored here.
                var r = new ValueUnit(reading.Reading, MetricUnit.Inch);
                r.ChangeLengthUnit(UnitViewModel.MetricUnit);
                _probeReadings.Add(new ReadingPoint()
                { 
                    Time = time,
                    ValueUnit = r 
                });
                Reading = reading.Reading.ToString();
                // The serial number is stamped on before broadcasting so that listeners on the
                // ReactiveUI message bus can tell which device sent the reading.
                reading.SerialNumber = SerialNumber;
                ReactiveUI.MessageBus.Current.SendMessage(reading);
            }
        }

        /// <summary>
        /// The base refresh runs first. The unit is read only from a LevelModbusBleMaster, and a
        /// failed read keeps the current unit. Name is then always taken from system.DeviceName.
        /// </summary>
        public override async Task UpdateParameter(SystemParam system)
        {
            await base.UpdateParameter(system);
            var m = ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress);
            if (m is LevelModbusBleMaster master)
            {
                try
                {
                    UnitViewModel.MetricUnit = await master.GetMetricUnit();
                    Unit = UnitViewModel.MetricUnit.ToLengthUnit();
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            Name = system.DeviceName;
        }

        protected override DevicePageParameter GetDevicePageParameter()
        {
            var p = base.GetDevicePageParameter();
            p.MetricUnit = UnitViewModel.MetricUnit;
            return p;
        }

        /// <summary>
        /// Only SpXXX masters get a clock sync. Other masters are skipped, and errors are
        /// swallowed.
        /// </summary>
        public override async Task SyncDateTime()
        {
            try
            {
                var master = ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress);
                if (master is SpXXXModbusRtuMaster m)
                {
                    await m.SetSystemDateTime();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Left empty so that the base behaviour of copying raw inch text into MetricReading never
        /// runs. The conversion pipeline in the constructor owns MetricReading.
        /// </summary>
        public override void OnReading(string reading)
        {
        }

        public override async Task ResetBluetooth()
        {
            try
            {
                var m = ModbusRtuDevice.GetModbusRtuMaster(ModbusAddress);
                // Writes the value 0x0A to the BLE reboot register. Failures are swallowed.
                await m.WritSingleRegister(ModbusRtuSfcMaster.RebootBTLEReg, 0x0A);
            }
            catch (Exception)
            {
                //ignored
            }
        }
    }
}
