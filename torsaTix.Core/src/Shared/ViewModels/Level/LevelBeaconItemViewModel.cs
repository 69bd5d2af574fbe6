/*
 * Shows a level or distance beacon in a list. The constructor picks the product name by product id
 * and converts any existing probe readings to the unit read from the first packet. Each UpdateData
 * call decodes the packet in one of two formats chosen by product id and sends the decoded object
 * on the message bus. It then converts the value to the packet's unit, formats it as Reading and
 * adds it to the reading history. MetricUnit holds the latest unit and is passed on in the device
 * page parameter.
 */
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Model;

namespace torsaTix.Shared.ViewModels.Level
{
    public class LevelBeaconItemViewModel:BeaconItemViewModel
    {
        private MetricUnit _metricUnit;

        public MetricUnit MetricUnit
        {
            get => _metricUnit;
            set
            {
                // Returning early skips the change notification when the unit stays the same.
                if(_metricUnit==value)
                    return;
                _metricUnit = value;
                RaisePropertyChanged(()=>MetricUnit); 
            }
        }

        public LevelBeaconItemViewModel(ProductId id, BeaconData data):base(id,data)
        {
            Name = torsaTix.Core.Resources.Resources.LevelBeaconItemviewModel_Name;

            // Three level product ids get the level name; every other id is named as a distance
            // product.
            if ((ProductId)id==ProductId.LSLevel||(ProductId)id==ProductId.LSP || (ProductId) id == ProductId.LSLevelRechargeable)
                ProductName = torsaTix.Core.Resources.Resources.LevelBeaconItemviewModel_ProductName_Level;
            else
                ProductName = torsaTix.Core.Resources.Resources.LevelBeaconItemviewModel_ProductName_Distance;

            Reading = " ";

            if (ProbeReadings != null)
            {
                // Existing history points are converted to the packet's unit so that they match
                // the values added later.
                var ls = new LsBeaconData(data.Data);
                MetricUnit = ls.Unit;
                for (int i = 0; i < ProbeReadings.Count; i++)
                {
                    var item = ProbeReadings[i];
                    item.ValueUnit.ChangeLengthUnit(ls.Unit);
                }
            }
        }

        protected override DevicePageParameter GetDevicePageParameter()
        {
            var item=base.GetDevicePageParameter();
            // Adds the current unit to the parameter built by the base class.
            item.MetricUnit = MetricUnit;
            return item;
        }

        public override void UpdateData(byte[] update)
        {
            base.UpdateData(update);

            LsBeaconData ls=null;
            float level;
            // These are the same three ids as in the constructor; every other id is decoded as
            // LevelBeaconData, and its Distance is used.
            if ((ProductId)ProductId == ProductId.LSLevel || (ProductId)ProductId == ProductId.LSLevelRechargeable ||
                (ProductId) ProductId == ProductId.LSP)
            {
                var item = new Lsp100BeaconData(update);
                MessageBus.Current.SendMessage(item);
                // Level products report in millimetres; the value goes to inches and then to the
                // unit carried in the packet.
                level = item.Unit.FromInches(Metrics.Mm2Inch(item.Level));
                ls = item;
            }
            else
            {
                var item = new LevelBeaconData(update);
                MessageBus.Current.SendMessage(item);
                level = item.Unit.FromInches(Metrics.Mm2Inch(item.Distance));
                ls = item;
            }
            MetricUnit = ls.Unit;
            Unit = MetricUnit.ToLengthUnit();
            // The number of decimals comes from the unit: if LengthDecimal returns 2, the format
            // is "F2" and 12.3456 becomes "12.35".
            Reading = level.ToString($"F{MetricUnit.LengthDecimal()}");

            // Drops the oldest point before adding once 10000 are held.
            if (ProbeReadings.Count >= 10000)
            {
                ProbeReadings.RemoveAt(0);
            }
            ProbeReadings.Add(new ReadingPoint() { Time = System.DateTime.Now, ValueUnit = new ValueUnit(level, ls.Unit) });
        }
    }
}
