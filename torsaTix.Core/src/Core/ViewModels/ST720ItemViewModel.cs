/*
 * Backs one list entry for an ST720-family probe. The constructor finds or creates an ORP reading
 * collection shared through IBleDeviceService.ProbeReadings, keyed by device guid, serial and
 * "orp". It then picks the display name and ORP flags from the product id. UpdateAction formats
 * temperature and ORP text, and for ID_ST720_D appends ORP points to the shared collection before
 * handing the reading to the base class.
 */
using System;
using MvvmCross;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;

namespace torsaTix.Core.ViewModels
{
    [Preserve(AllMembers = true)]
    public class ST720ItemViewModel : ProbeItemViewModel
    {
        /// <summary>
        /// Held in the service's dictionary, so points added here are visible to any other code
        /// using the same key.
        /// </summary>
        private ObservableCollection<ReadingPoint> _orpReadings;

        public ST720ItemViewModel(SystemParam system, ModbusRtuDevice modbusRtuDevice) : base(system, modbusRtuDevice, false)
        {
            IBleDeviceService bleDeviceService = Mvx.Resolve<IBleDeviceService>();
            try
            {
                if (ModbusRtuDevice != null)
                    _orpReadings = bleDeviceService.ProbeReadings[ModbusRtuDevice.Guid + system.Serial + "orp"];
                LogUtil.Info(Resources.Resources.BeaconItemViewModel_Debug_ReadingAlreadyExist);
            }
            catch (KeyNotFoundException)
            {
                LogUtil.Info(Resources.Resources.BeaconItemViewModel_Debug_ReadingNotExist);
                _orpReadings = new ObservableCollection<ReadingPoint>();
                // Registers the new collection so later view models for the same device and serial
                // reuse it.
                bleDeviceService.ProbeReadings[ModbusRtuDevice.Guid + system.Serial + "orp"] = _orpReadings;
            }


            // Product ids not listed here keep whatever ProductName the base class set.
            if (system.ProductId == ProductId.ID_ST720_C)
            {
                ProductName = "Conductivity";
            }
            else if (system.ProductId == ProductId.ID_ST720_D)
            {
                // The D variant is labeled pH but carries a second ORP value, shown in
                // ID_ST720_P's unit.
                OrpUnit = ProductId.ID_ST720_P.GetUnit();
                ProductName = "pH";
                HasOrp = true;
            }
            else if (system.ProductId == ProductId.ID_ST720_P)
            {
                ProductName = "ORP";
            }
            else if (system.ProductId == ProductId.ID_ST720 || system.ProductId == ProductId.ID_STD762)
            {
                ProductName = "pH";
            }

            HasTemp = true;
        }

        private string _orpReading;
        public string OrpReading
        {
            get { return _orpReading; }
            set
            {
                // Ordinal comparison, so only an exact text change raises PropertyChanged.
                if (string.Equals(_orpReading, value, StringComparison.Ordinal)) return;

                _orpReading = value;
                RaisePropertyChanged(() => OrpReading);
            }
        }

        private string _orpUnit;
        public string OrpUnit
        {
            get { return _orpUnit; }
            set
            {
                if (string.Equals(_orpUnit, value, StringComparison.Ordinal)) return;

                _orpUnit = value;
                RaisePropertyChanged(() => OrpUnit);
            }
        }

        private string _temperature;
        public string Temperature
        {
            get { return _temperature; }
            set
            {
                if (string.Equals(_temperature, value, StringComparison.Ordinal)) return;

                _temperature = value;
                RaisePropertyChanged(() => Temperature);
            }
        }

        public override void UpdateAction(ProbeReading reading, DateTime time)
        {
            // STD723_C readings take temperature from the "Temp" data entry at one decimal, for
            // example 23.46 becomes "23.5", and skip all ORP handling.
            if (ProductId == ProductId.ID_STD723_C)
            {
                var temp = reading.Data["Temp"];
                Temperature = temp.ToString("F1");
                base.UpdateAction(reading, time);
                return;
            }
            var readingPh = reading as ST7xxReading;
            // Only ID_ST720_D stores ORP points, and NaN ORP values are not stored.
            if (readingPh != null && ProductId == ProductId.ID_ST720_D)
            {
                if (!float.IsNaN(readingPh.ReadingOrp))
                {
                    // A default time stands for "not given" and is replaced with the current local
                    // time.
                    if (time == default(DateTime)) time = DateTime.Now;
                    _orpReadings.Add(new ReadingPoint
                    {
                        Time = time,
                        Reading = readingPh.ReadingOrp
                    });
                }
            }

            // A direct cast, so a non-null reading of another type throws InvalidCastException; a
            // null reading leaves both texts null.
            var r = (ST7xxReading)reading;
            Temperature = r?.TemperatureValue;
            // ORP is always formatted with ID_ST720_D's format string, whatever the current
            // product.
            OrpReading = r?.ReadingOrp.ToString(ProductId.ID_ST720_D.GetFormatString());
            base.UpdateAction(reading, time);
        }

    }
}
