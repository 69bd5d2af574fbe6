/*
 * Backs a desktop page that shows and edits a device's strapping table of up to 16 height and
 * volume rows. The constructor takes the Modbus master, product details and display unit from a
 * level settings view model. It also builds the Enabled/Disabled label map and creates SetCommand,
 * gated by setReady. StartPage must run first: it reads the table from the device into settings,
 * fills the Height1..Height16 and Volume1..Volume16 strings through the reflection indexer, then
 * opens the gate. SetAsync parses those strings back, converts some units, and writes the same
 * settings object to the device.
 */
namespace torsaTix.PC.ViewModels
{
    using MvvmCross.ViewModels;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Concurrency;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using System.Windows;
    using torsaTix.Model;
    using torsaTix.Modbus;
    using torsaTix.PC.Helpers;

    public class LevelStrappingTablePCViewModel : MvxViewModel
    {
        /// <summary>
        /// Null when the settings view model's master is not a LevelModbusBleMaster; StartPage and
        /// SetAsync then skip all device I/O.
        /// </summary>
        protected LevelModbusBleMaster _levelRtuMaster;

        #region strings

        private string productType;
        /// <summary>
        /// Views must bind to this exact spelling, since RaisePropertyChanged uses the same
        /// property expression.
        /// </summary>
        public string PruductType
        {
            get { return productType; }
            set
            {
                // Ordinal comparison, as in every string setter here: a value that differs only in
                // case still counts as a change and raises the notification.
                if (string.Equals(productType, value, StringComparison.Ordinal)) return;
                productType = value;
                RaisePropertyChanged(() => PruductType);
            }
        }

        private string serialNumber;
        public string SerialNumber
        {
            get { return serialNumber; }
            set
            {
                if (string.Equals(serialNumber, value, StringComparison.Ordinal)) return;
                serialNumber = value;
                RaisePropertyChanged(() => SerialNumber);
            }
        }

        private string heightHeader;
        public string HeightHeader
        {
            get { return heightHeader; }
            set
            {
                if (string.Equals(heightHeader, value, StringComparison.Ordinal)) return;
                heightHeader = value;
                RaisePropertyChanged(() => HeightHeader);
            }
        }

        private string volumeHeader;
        public string VolumeHeader
        {
            get { return volumeHeader; }
            set
            {
                if (string.Equals(volumeHeader, value, StringComparison.Ordinal)) return;
                volumeHeader = value;
                RaisePropertyChanged(() => VolumeHeader);
            }
        }

        private bool strappingTableEnabled;
        public bool StrappingTableEnabled
        {
            get { return strappingTableEnabled; }
            set
            {
                if (strappingTableEnabled == value) return;
                strappingTableEnabled = value;
                RaisePropertyChanged(() => StrappingTableEnabled);
            }
        }

        private string displayStrappingTableEnabled;
        public string DisplayStrappingTableEnabled
        {
            get { return displayStrappingTableEnabled; }
            set
            {
                if (string.Equals(displayStrappingTableEnabled, value, StringComparison.Ordinal)) return;
                displayStrappingTableEnabled = value;
                RaisePropertyChanged(() => DisplayStrappingTableEnabled);
            }
        }

        /// <summary>
        /// Labels offered for the enable choice, taken from the keys of _displayStrappingTable in
        /// insertion order.
        /// </summary>
        private List<string> displayStrappingTable;
        public List<string> DisplayStrappingTable
        {
            get { return displayStrappingTable; }
            set
            {
                // Object.Equals compares list references, so assigning a new list with the same
                // items still raises the notification.
                if (Object.Equals(DisplayStrappingTable, value)) return;
                displayStrappingTable = value;
                RaisePropertyChanged(() => DisplayStrappingTable);
            }
        }

        /// <summary>
        /// Maps each translated label to the flag it stands for; StartPage uses it to show the
        /// current flag, and OnItemTapped uses it to read a flag back.
        /// </summary>
        private Dictionary<string, bool> _displayStrappingTable;

        /// <summary>
        /// Chosen once in the constructor; it decides the conversion and decimal count used both
        /// when showing rows and when saving them.
        /// </summary>
        private MetricUnit _metricUnit;
        /// <summary>
        /// The setter is protected; the constructor assigns it once, with setReady as its
        /// can-execute signal.
        /// </summary>
        public ReactiveCommand SetCommand
        {
            get { return _setCommand; }
            protected set
            {
                if (Object.Equals(_setCommand, value)) return;
                _setCommand = value;
                RaisePropertyChanged(() => SetCommand);
            }
        }

        private ReactiveCommand _setCommand;

        /// <summary>
        /// Formats a row's stored height for the current unit. The two metric cases pass it through
        /// Metrics.Inch2Mm and divide by 10 or 1000, while InchGallon prints it as stored. The
        /// decimal count comes from LengthDecimal, so a count of 2 gives format F2 and 12.3456
        /// rounds to 12.35. Any other unit falls through to plain ToString, with no conversion or
        /// rounding.
        /// </summary>
        public string GetHeightForMetricUnit(StrappingTableItem item)
        {
            if (_metricUnit == MetricUnit.CentimeterLiter)
            {
                return (Metrics.Inch2Mm(item.Height) / 10).ToString(string.Format("F{0}", _metricUnit.LengthDecimal()));
                
            }else if(_metricUnit == MetricUnit.MeterLiter)
            {
                return (Metrics.Inch2Mm(item.Height) / 1000).ToString(string.Format("F{0}", _metricUnit.LengthDecimal()));
            }else if(_metricUnit == MetricUnit.InchGallon)
            {
                return item.Height.ToString(string.Format("F{0}", _metricUnit.LengthDecimal()));
            }
            return item.Height.ToString();

        }

        /// <summary>
        /// Same pattern for volume: both litre units pass the stored value through Metrics.GallonM3
        /// and multiply by 1000, differing at most in the decimal count VolumeDecimal gives each.
        /// InchGallon prints the stored value, and other units use plain ToString.
        /// </summary>
        public string GetVolumeForMetricUnit(StrappingTableItem item)
        {
            if (_metricUnit == MetricUnit.CentimeterLiter)
            {
                return (Metrics.GallonM3(item.Volume) * 1000).ToString(string.Format("F{0}", _metricUnit.VolumeDecimal()));

            }
            else if (_metricUnit == MetricUnit.MeterLiter)
            {
                return (Metrics.GallonM3(item.Volume) * 1000).ToString(string.Format("F{0}", _metricUnit.VolumeDecimal()));
            }
            else if (_metricUnit == MetricUnit.InchGallon)
            {
                return item.Volume.ToString(string.Format("F{0}", _metricUnit.VolumeDecimal()));
            }
            return item.Volume.ToString();
        }

        /// <summary>
        /// Reads or writes a public property of this class by name, so StartPage and SetAsync can
        /// address HeightN and VolumeN in a loop. The name must match a declared property exactly.
        /// The value is passed without conversion, so a string property needs a string. Writes go
        /// through the property setter and its change notification.
        /// </summary>
        public object this[string propertyname]
        {
            get {

                Type myType = typeof(LevelStrappingTablePCViewModel);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyname);
                return myPropInfo.GetValue(this, null);
            }
            set { 
                Type myType = typeof(LevelStrappingTablePCViewModel);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyname);
                myPropInfo.SetValue(this, value, null);
            }
        }
        #endregion
        /// <summary>
        /// Loads the table from the device and must finish before Set is usable. It copies the
        /// Enabled flag and shows its label. When the table is enabled, it writes each row whose ID
        /// is at most 16 into the matching HeightN and VolumeN through the indexer; higher IDs are
        /// not shown. Cells for IDs the device did not return keep their earlier text.
        /// </summary>
        public async Task StartPage()
        {
            if (_levelRtuMaster != null)
            {

                // Kept in the field so SetAsync later edits and writes back this same object,
                // keeping any fields it does not touch.
                settings = await _levelRtuMaster.GetStrappinTableSettings();
                StrappingTableEnabled = settings.Enabled;
                // Finds the label whose flag equals the device's; the constructor adds both true
                // and false as keys, so a match is found.
                var d = _displayStrappingTable.FirstOrDefault(kv => kv.Value == StrappingTableEnabled);
                DisplayStrappingTableEnabled = d.Key;

                if (settings != null)
                {
                    if (settings.Enabled)
                    {
                        foreach (var item in settings.Items)
                        {
                            if (item.ID <= 16)
                            {
                                this["Height" + item.ID.ToString()] = GetHeightForMetricUnit(item);
                                this["Volume" + item.ID.ToString()] = GetVolumeForMetricUnit(item);
                                // Raised again by name even though the setter already notifies on
                                // change, so the view also refreshes when the text is unchanged.
                                RaisePropertyChanged("Height" + item.ID.ToString());
                                RaisePropertyChanged("Volume" + item.ID.ToString());
                            }
                        }

                    }
                }


            }
            // Enables SetCommand; this also runs when there is no master, in which case SetAsync
            // does nothing.
            setReady.OnNext(true);
        }




        /// <summary>
        /// Sixteen row cells bound to the table view. StartPage and SetAsync reach them only by the
        /// names "Height" + n and "Volume" + n through the indexer, so renaming or removing one
        /// breaks that lookup at run time.
        /// </summary>
        private string height1;
        public string Height1
        {
            get { return height1; }
            set
            {
                if (string.Equals(height1, value, StringComparison.Ordinal)) return;
                height1 = value;
                RaisePropertyChanged(() => Height1);
            }
        }

        private string height2;
        public string Height2
        {
            get { return height2; }
            set
            {
                if (string.Equals(height2, value, StringComparison.Ordinal)) return;
                height2 = value;
                RaisePropertyChanged(() => Height2);
            }
        }

        private string height3;
        public string Height3
        {
            get { return height3; }
            set
            {
                if (string.Equals(height3, value, StringComparison.Ordinal)) return;
                height3 = value;
                RaisePropertyChanged(() => Height3);
            }
        }

        private string height4;
        public string Height4
        {
            get { return height4; }
            set
            {
                if (string.Equals(height4, value, StringComparison.Ordinal)) return;
                height4 = value;
                RaisePropertyChanged(() => Height4);
            }
        }


        private string height5;
        public string Height5
        {
            get { return height5; }
            set
            {
                if (string.Equals(height5, value, StringComparison.Ordinal)) return;
                height5 = value;
                RaisePropertyChanged(() => Height5);
            }
        }

        private string height6;
        public string Height6
        {
            get { return height6; }
            set
            {
                if (string.Equals(height6, value, StringComparison.Ordinal)) return;
                height6 = value;
                RaisePropertyChanged(() => Height6);
            }
        }

        private string height7;
        public string Height7
        {
            get { return height7; }
            set
            {
                if (string.Equals(height7, value, StringComparison.Ordinal)) return;
                height7 = value;
                RaisePropertyChanged(() => Height7);
            }
        }

        private string height8;
        public string Height8
        {
            get { return height8; }
            set
            {
                if (string.Equals(height8, value, StringComparison.Ordinal)) return;
                height8 = value;
                RaisePropertyChanged(() => Height8);
            }
        }

        private string height9;
        public string Height9
        {
            get { return height9; }
            set
            {
                if (string.Equals(height9, value, StringComparison.Ordinal)) return;
                height9 = value;
                RaisePropertyChanged(() => Height9);
            }
        }

        private string height10;
        public string Height10
        {
            get { return height10; }
            set
            {
                if (string.Equals(height10, value, StringComparison.Ordinal)) return;
                height10 = value;
                RaisePropertyChanged(() => Height10);
            }
        }

        private string height11;
        public string Height11
        {
            get { return height11; }
            set
            {
                if (string.Equals(height11, value, StringComparison.Ordinal)) return;
                height11 = value;
                RaisePropertyChanged(() => Height11);
            }
        }

        private string height12;
        public string Height12
        {
            get { return height12; }
            set
            {
                if (string.Equals(height12, value, StringComparison.Ordinal)) return;
                height12 = value;
                RaisePropertyChanged(() => Height12);
            }
        }

        private string height13;
        public string Height13
        {
            get { return height13; }
            set
            {
                if (string.Equals(height13, value, StringComparison.Ordinal)) return;
                height13 = value;
                RaisePropertyChanged(() => Height13);
            }
        }

        private string height14;
        public string Height14
        {
            get { return height14; }
            set
            {
                if (string.Equals(height14, value, StringComparison.Ordinal)) return;
                height14 = value;
                RaisePropertyChanged(() => Height14);
            }
        }

        private string height15;
        public string Height15
        {
            get { return height15; }
            set
            {
                if (string.Equals(height15, value, StringComparison.Ordinal)) return;
                height15 = value;
                RaisePropertyChanged(() => Height15);
            }
        }

        private string height16;
        public string Height16
        {
            get { return height16; }
            set
            {
                if (string.Equals(height16, value, StringComparison.Ordinal)) return;
                height16 = value;
                RaisePropertyChanged(() => Height16);
            }
        }


        /// <summary>
        /// Volume cells follow the same naming rule, and VolumeN pairs with HeightN as one row.
        /// </summary>
        private string volume1;
        public string Volume1
        {
            get { return volume1; }
            set
            {
                if (string.Equals(volume1, value, StringComparison.Ordinal)) return;
                volume1 = value;
                RaisePropertyChanged(() => Volume1);
            }
        }

        private string volume2;
        public string Volume2
        {
            get { return volume2; }
            set
            {
                if (string.Equals(volume2, value, StringComparison.Ordinal)) return;
                volume2 = value;
                RaisePropertyChanged(() => Volume2);
            }
        }

        private string volume3;
        public string Volume3
        {
            get { return volume3; }
            set
            {
                if (string.Equals(volume3, value, StringComparison.Ordinal)) return;
                volume3 = value;
                RaisePropertyChanged(() => Volume3);
            }
        }

        private string volume4;
        public string Volume4
        {
            get { return volume4; }
            set
            {
                if (string.Equals(volume4, value, StringComparison.Ordinal)) return;
                volume4 = value;
                RaisePropertyChanged(() => Volume4);
            }
        }


        private string volume5;
        public string Volume5
        {
            get { return volume5; }
            set
            {
                if (string.Equals(volume5, value, StringComparison.Ordinal)) return;
                volume5 = value;
                RaisePropertyChanged(() => Volume5);
            }
        }

        private string volume6;
        public string Volume6
        {
            get { return volume6; }
            set
            {
                if (string.Equals(volume6, value, StringComparison.Ordinal)) return;
                volume6 = value;
                RaisePropertyChanged(() => Volume6);
            }
        }

        private string volume7;
        public string Volume7
        {
            get { return volume7; }
            set
            {
                if (string.Equals(volume7, value, StringComparison.Ordinal)) return;
                volume7 = value;
                RaisePropertyChanged(() => Volume7);
            }
        }

        private string volume8;
        public string Volume8
        {
            get { return volume8; }
            set
            {
                if (string.Equals(volume8, value, StringComparison.Ordinal)) return;
                volume8 = value;
                RaisePropertyChanged(() => Volume8);
            }
        }


        private string volume9;
        public string Volume9
        {
            get { return volume9; }
            set
            {
                if (string.Equals(volume9, value, StringComparison.Ordinal)) return;
                volume9 = value;
                RaisePropertyChanged(() => Volume9);
            }
        }

        private string volume10;
        public string Volume10
        {
            get { return volume10; }
            set
            {
                if (string.Equals(volume10, value, StringComparison.Ordinal)) return;
                volume10 = value;
                RaisePropertyChanged(() => Volume10);
            }
        }

        private string volume11;
        public string Volume11
        {
            get { return volume11; }
            set
            {
                if (string.Equals(volume11, value, StringComparison.Ordinal)) return;
                volume11 = value;
                RaisePropertyChanged(() => Volume11);
            }
        }

        private string volume12;
        public string Volume12
        {
            get { return volume12; }
            set
            {
                if (string.Equals(volume12, value, StringComparison.Ordinal)) return;
                volume12 = value;
                RaisePropertyChanged(() => Volume12);
            }
        }

        private string volume13;
        public string Volume13
        {
            get { return volume13; }
            set
            {
                if (string.Equals(volume13, value, StringComparison.Ordinal)) return;
                volume13 = value;
                RaisePropertyChanged(() => Volume13);
            }
        }

        private string volume14;
        public string Volume14
        {
            get { return volume14; }
            set
            {
                if (string.Equals(volume14, value, StringComparison.Ordinal)) return;
                volume14 = value;
                RaisePropertyChanged(() => Volume14);
            }
        }

        private string volume15;
        public string Volume15
        {
            get { return volume15; }
            set
            {
                if (string.Equals(volume15, value, StringComparison.Ordinal)) return;
                volume15 = value;
                RaisePropertyChanged(() => Volume15);
            }
        }

        private string volume16;
        public string Volume16
        {
            get { return volume16; }
            set
            {
                if (string.Equals(volume16, value, StringComparison.Ordinal)) return;
                volume16 = value;
                RaisePropertyChanged(() => Volume16);
            }
        }

        /// <summary>
        /// Set by StartPage and reused by SetAsync; null until the device read completes.
        /// </summary>
        StrappingTableSettings settings;
        /// <summary>
        /// Starts false so the command is disabled; as a BehaviorSubject it hands its latest value
        /// to the command on subscription.
        /// </summary>
        private BehaviorSubject<bool> setReady;

        /// <summary>
        /// Opened from the level setting tab: the table of its device, in the unit chosen there. Set is enabled once
        /// StartPage has read the table.
        /// </summary>
        public LevelStrappingTablePCViewModel(torsaTix.Core.ViewModels.Level.LevelSettingViewModel setting)
        {
            // The as-cast yields null for any other master type, which turns device access off
            // instead of throwing.
            _levelRtuMaster = setting.ModbusRtuMaster as LevelModbusBleMaster;
            PruductType = setting.ProductName;
            SerialNumber = setting.SerialNum;
            // If DisplayUnit is null or not a key, _metricUnit holds the enum default, and the
            // headers and conversions use that unit.
            if (setting.DisplayUnit != null) setting._displayUnit.TryGetValue(setting.DisplayUnit, out _metricUnit);
            // Each header puts the unit name of the chosen MetricUnit into a translated format
            // string.
            HeightHeader = string.Format(torsaTix.Core.Resources.Resources.LevelStrppingTableViewModel_HeightHeader, _metricUnit.ToLengthUnit());
            VolumeHeader = string.Format(torsaTix.Core.Resources.Resources.LevelStrppingTableViewModel_VolumeHeader, _metricUnit.ToVolumeUnit());
            // The two translated labels must differ, because the collection initializer adds both
            // and a duplicate key throws.
            _displayStrappingTable = new Dictionary<string, bool>
            {
                {TranslateHelper.GetString("G_Enabled"), true},
                {TranslateHelper.GetString("G_Disabled"), false}
            };
            DisplayStrappingTable = _displayStrappingTable.Keys.ToList();
            setReady = new BehaviorSubject<bool>(false);
            // The task can run only while setReady's latest value is true, that is after StartPage
            // has signalled.
            SetCommand = ReactiveCommand.CreateFromTask(SetAsync, setReady);
        }


        /// <summary>
        /// Writes the edited table back. It copies the Enabled flag into the settings read by
        /// StartPage and, if enabled, rebuilds the row list from the 16 cell pairs. It then sends
        /// the settings and shows either a success message or the exception message. It relies on
        /// settings being set, which the setReady gate provides.
        /// </summary>
        public async Task SetAsync()
        {
            if (_levelRtuMaster != null)
            {
                try
                {
                    settings.Enabled = StrappingTableEnabled;
                    if (StrappingTableEnabled)
                    {
                        List<StrappingTableItem> items = new List<StrappingTableItem>();

                        // Scans all sixteen cell pairs; a row is kept only when both its height
                        // and volume text parse as floats in the current culture.
                        for (int i = 1; i <= 16; i++)
                        {
                            try
                            {
                                float height;
                                float volume;
                                // A cell that was never filled holds null, so ToString throws; the
                                // per-row catch then drops that row instead of failing the whole
                                // save.
                                if (float.TryParse(this["Height" + i.ToString()].ToString(), out height)
                                    && float.TryParse(this["Volume" + i.ToString()].ToString(), out volume))
                                {
                                    // Converts entered values before saving. CentimeterLiter
                                    // divides height by 100, so 150 becomes 1.5. InchGallon passes
                                    // height through Inch2Mm and divides by 1000, and passes
                                    // volume through GallonM3 and multiplies by 1000. MeterLiter
                                    // and other units are saved as entered.
                                    if(_metricUnit == MetricUnit.CentimeterLiter)
                                    {
                                        height = height / 100;
                                       
                                    }else if(_metricUnit == MetricUnit.InchGallon)
                                    {
                                        height = Metrics.Inch2Mm(height) / 1000;
                                        volume = Metrics.GallonM3(volume) * 1000;
                                    }
                                    // IDs are renumbered from 1 over kept rows only, so if rows 1,
                                    // 2 and 4 parse they are saved as IDs 1, 2 and 3.
                                    items.Add(new StrappingTableItem
                                    {
                                        ID = items.Count + 1,
                                        Height = height,
                                        Volume = volume
                                    });
                                }
                            }
                            catch
                            {

                            }
                        }

                        // ItemNum is set from the same list, so the count sent to the device
                        // matches Items.
                        settings.Items = items;
                        settings.ItemNum = (ushort)items.Count;

                    }
                    else
                    {
                        // When the table is disabled, only the count is cleared; Items still holds
                        // the rows read by StartPage.
                        settings.ItemNum = 0;
                    }

                    // An exception from the device write or from any step above it, outside the
                    // per-row catch, lands in the outer catch and is shown, so the command itself
                    // completes without error.
                    await _levelRtuMaster.SetStrappinTableSettings(settings);
                    MessageBox.Show(TranslateHelper.GetString("Straping_Updated"), TranslateHelper.GetString("G_Message"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, TranslateHelper.GetString("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Maps a chosen label back to its flag; a null, empty or unknown label leaves
        /// StrappingTableEnabled unchanged.
        /// </summary>
        private void OnItemTapped(string strappingtableenabled)
        {

            if (string.IsNullOrEmpty(strappingtableenabled))
                return;
            if (!_displayStrappingTable.ContainsKey(strappingtableenabled))
                return;
            StrappingTableEnabled = _displayStrappingTable[strappingtableenabled];
        }
    }
}
