/*
 * Lets the user view and edit a level sensor's strapping table of up to sixteen height/volume rows
 * held on the device. Prepare stores the product details and unit system and builds the column
 * headers. StartPage reads the table settings from the device and writes each row into the
 * matching numbered Height and Volume strings through a name-based indexer, converting values for
 * display. SetAsync parses those strings back, converts them, renumbers the rows and writes the
 * settings. SetAsync edits the settings object that StartPage loaded, so StartPage must have run
 * first.
 */
using System;
using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Acr.UserDialogs;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels.Level
{
    [global::MvvmCross.Preserve(AllMembers = true)]
    public class LevelStrappingTableViewModel : DevicePageViewModel
    {
        #region fields
        /// <summary>
        /// Product name copied from the navigation parameter in Prepare. Like every setter here, it
        /// raises a change notification only when the new value differs by ordinal comparison.
        /// </summary>
        public string PruductType{
            get{
                return _pruductType;
            }
            set{
                if (string.Equals(_pruductType,value,StringComparison.Ordinal))
                {
                    return;
                }
                _pruductType=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.PruductType);
            }
        }
        private string _pruductType;
        /// <summary>
        /// Serial number copied from the navigation parameter in Prepare. The setter ignores a
        /// value that is ordinally equal to the current one.
        /// </summary>
        public string SerialNumber{
            get{
                return _serialNumber;
            }
            set{
                if (string.Equals(_serialNumber,value,StringComparison.Ordinal))
                {
                    return;
                }
                _serialNumber=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.SerialNumber);
            }
        }
        private ProductId Id;
        private string _serialNumber;
        /// <summary>
        /// Column header text for heights, built in Prepare from a resource format and the length
        /// unit name.
        /// </summary>
        public string HeightHeader{
            get{
                return _heightHeader;
            }
            set{
                if (string.Equals(_heightHeader,value,StringComparison.Ordinal))
                {
                    return;
                }
                _heightHeader=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.HeightHeader);
            }
        }
        private string _heightHeader;
        /// <summary>
        /// Column header text for volumes, built the same way from the volume unit name.
        /// </summary>
        public string VolumeHeader{
            get{
                return _volumeHeader;
            }
            set{
                if (string.Equals(_volumeHeader,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volumeHeader=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.VolumeHeader);
            }
        }
        private string _volumeHeader;
        /// <summary>
        /// Bound to the table's on/off switch. StartPage copies the device's flag into it and
        /// SetAsync writes it back; when it is false, no rows are sent.
        /// </summary>
        public bool StrappingTableEnabled{
            get{
                return _strappingTableEnabled;
            }
            set{
                if (_strappingTableEnabled==value)
                {
                    return;
                }
                _strappingTableEnabled=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.StrappingTableEnabled);
            }
        }
        private bool _strappingTableEnabled;
        /// <summary>
        /// Injected dialog service that StartPage uses for its loading indicator.
        /// </summary>
        private IUserDialogs _dialogs;
        /// <summary>
        /// The as-cast yields null when the RTU master is not a LevelModbusBleMaster. In that case
        /// StartPage and SetAsync read or write nothing.
        /// </summary>
        protected LevelModbusBleMaster _levelRtuMaster => ModbusRtuDevice.ModbusRtuMaster as LevelModbusBleMaster;
        /// <summary>
        /// Unit system set in Prepare. It chooses the conversion used in both directions between
        /// the device values and the displayed strings.
        /// </summary>
        private MetricUnit metricUnit;
        /// <summary>
        /// Table settings last read by StartPage. SetAsync changes and resends this same object,
        /// keeping any fields it does not touch.
        /// </summary>
        private StrappingTableSettings settings;
        /// <summary>
        /// Command bound to the save action. The protected setter lets subclasses replace it, and a
        /// change notification is still raised only for a different instance.
        /// </summary>
        public ReactiveCommand SetCommand{
            get{
                return _setCommand;
            }
            protected set{
                if (Equals(_setCommand,value))
                {
                    return;
                }
                _setCommand=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.SetCommand);
            }
        }
        private ReactiveCommand _setCommand;
        #endregion
        #region ctor.

        /// <summary>
        /// The switch starts off until StartPage reads the device's flag.
        /// </summary>
        public LevelStrappingTableViewModel(IMvxNavigationService service,IUserDialogs dialogs) : base(service)
        {
            _dialogs=dialogs;
            // SetCommand runs SetAsync as a task. ReactiveCommand cannot execute again while a run
            // is still in progress.
            SetCommand=ReactiveCommand.CreateFromTask(SetAsync);
            StrappingTableEnabled = false;
        }
        #endregion
        /// <summary>
        /// Must be called before StartPage and SetAsync, because it sets the unit system that both
        /// of them use for conversion.
        /// </summary>
        public override void Prepare(DevicePageParameter parameter)
        {
            // The base class handles the parameter first. The lines below copy its product name,
            // serial number, unit system and product id.
            base.Prepare(parameter);
            PruductType=parameter.ProductName;
            SerialNumber=parameter.SerialNum;
            metricUnit = parameter.MetricUnit;
            Id = parameter.ProductId;
            // The headers insert the names returned by ToLengthUnit and ToVolumeUnit into the
            // resource format strings, so the columns name the unit system stored just above.
            this.HeightHeader = string.Format(Resources.Resources.LevelStrppingTableViewModel_HeightHeader, parameter.MetricUnit.ToLengthUnit());
            this.VolumeHeader = string.Format(Resources.Resources.LevelStrppingTableViewModel_VolumeHeader, parameter.MetricUnit.ToVolumeUnit());
        }
        /// <summary>
        /// Converts a device height to display text. InchFtGalM3 passes it through Metrics.Inch2Mm
        /// and divides by 10; MillimeterLitterM3 divides the Inch2Mm result by 1000; InchFtGallon
        /// keeps it unchanged. Each of these is formatted with LengthDecimal decimals.
        /// </summary>
        public string GetHeightForMetricUnit(StrappingTableItem item)
        {
            if (this.metricUnit == MetricUnit.InchFtGalM3)
            {
                // The format string is "F" plus the decimal count. For example, LengthDecimal 2
                // gives "F2", so 12.3456 becomes "12.35" in the current culture, which
                // float.TryParse in SetAsync also uses.
                return (Metrics.Inch2Mm(item.Height) / 10f).ToString(string.Format("F{0}", metricUnit.LengthDecimal()));
            } else
            {
                if (this.metricUnit == MetricUnit.MillimeterLitterM3)
                {
                    return (Metrics.Inch2Mm(item.Height) / 1000f).ToString(string.Format("F{0}", metricUnit.LengthDecimal()));
                } else
                {
                    // InchFtGallon shows the device value directly; with LengthDecimal 1, 100.5
                    // becomes "100.5".
                    if (this.metricUnit == MetricUnit.InchFtGallon)
                    {
                        return (item.Height).ToString(string.Format("F{0}", metricUnit.LengthDecimal()));
                    }
                }
            }

            // Any other unit system skips conversion and fixed decimals, so a height of 12.5 comes
            // out as the default float text "12.5".
            return item.Height.ToString();
        }
        /// <summary>
        /// Converts a device volume to display text. InchFtGalM3 and MillimeterLitterM3 both
        /// multiply the Metrics.GallonM3 result by 1000, InchFtGallon keeps the value, and each is
        /// formatted with VolumeDecimal decimals. Other units fall through to a plain ToString.
        /// </summary>
        public string GetVolumeForMetricUnit(StrappingTableItem item)
        {

            if (this.metricUnit == MetricUnit.InchFtGalM3)
            {
                // Both M3 unit systems compute this same volume; the next branch repeats the
                // expression for MillimeterLitterM3.
                return (Metrics.GallonM3(item.Volume) * 1000).ToString(string.Format("F{0}", metricUnit.VolumeDecimal()));

            }
            else
            {
                if (this.metricUnit == MetricUnit.MillimeterLitterM3)
                {
                    return (Metrics.GallonM3(item.Volume) * 1000).ToString(string.Format("F{0}", metricUnit.VolumeDecimal()));

                }
                else
                {
                    if (this.metricUnit == MetricUnit.InchFtGallon)
                    {
                        // InchFtGallon shows the stored volume unchanged, only rounded to
                        // VolumeDecimal places.
                        return (item.Volume).ToString(string.Format("F{0}", metricUnit.VolumeDecimal()));

                    }
                }
            }

            return item.Volume.ToString();
        }
        /// <summary>
        /// Reads or writes a public property of this class by name. This lets StartPage and
        /// SetAsync reach Height1 to Height16 and Volume1 to Volume16 in a loop. A name with no
        /// matching property makes GetProperty return null, and the access then throws
        /// NullReferenceException.
        /// </summary>
        public object this[string propertyname] {
            // The lookup uses this class's type, so a property declared only in a subclass is not
            // found.
            get { return typeof(LevelStrappingTableViewModel).GetProperty(propertyname).GetValue(this, null); }
            // SetValue needs a value assignable to the property's type; the numbered fields take
            // strings.
            set { typeof(LevelStrappingTableViewModel).GetProperty(propertyname).SetValue(this, value, null); }
        }

        /// <summary>
        /// The loading dialog stays up for the whole read and closes when the using block ends,
        /// including when an exception is thrown.
        /// </summary>
        public override async Task StartPage()
        {
            using (this._dialogs.Loading(Resources.Resources.SP400SettingViewModel_Dialog_StartTabLoadingText))
            {
                // Nothing is read unless the master is a LevelModbusBleMaster, though the dialog
                // still opens and closes.
                if (this._levelRtuMaster !=null)
                {
                    // The result is kept in settings so that SetAsync can resend it with the
                    // user's edits.
                    settings = await this._levelRtuMaster.GetStrappinTableSettings();
                    this.StrappingTableEnabled = settings.Enabled;
                    // When the table is disabled, the numbered fields keep their current text,
                    // which is null on a first load.
                    if (settings!=null && settings.Enabled)
                    {
                        // Each row lands in the pair named after its ID, not after its position in
                        // the list. Fields for IDs the device does not return keep their previous
                        // text.
                        foreach (var i in settings.Items)
                        {
                            // IDs above 16 have no matching properties, so those rows are skipped.
                            if(i.ID <=16)
                            {
                                // The property names are built from the ID. For example, ID 7
                                // gives "Height7" and "Volume7", which the indexer sets to the
                                // converted strings.
                                this["Height" + i.ID.ToString()] = GetHeightForMetricUnit(i);
                                this["Volume" + i.ID.ToString()] = GetVolumeForMetricUnit(i);
                                RaisePropertyChanged("Height" + i.ID.ToString());
                                RaisePropertyChanged("Volume" + i.ID.ToString());
                            }
                        }
                    }
                }
            }

        }
        public torsaTix.Model.StrappingTableItem firstItem{
            get{
                return _firstItem;
            }
            set{
                if (object.Equals(_firstItem,value))
                {
                    return;
                }
                _firstItem=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.firstItem);
            }
        }
        private torsaTix.Model.StrappingTableItem _firstItem;

        /// <summary>
        /// Height1 to Height16 and Volume1 to Volume16 are reached only by name through the
        /// indexer, so renaming one breaks loading and saving of that row. They hold the formatted
        /// text the user edits.
        /// </summary>
        public string Height1{
            get{
                return _height1;
            }
            set{
                if (string.Equals(_height1,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height1=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height1);
            }
        }
        private string _height1;
        public string Height2{
            get{
                return _height2;
            }
            set{
                if (string.Equals(_height2,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height2=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height2);
            }
        }
        private string _height2;
        public string Height3{
            get{
                return _height3;
            }
            set{
                if (string.Equals(_height3,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height3=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height3);
            }
        }
        private string _height3;
        public string Height4{
            get{
                return _height4;
            }
            set{
                if (string.Equals(_height4,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height4=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height4);
            }
        }
        private string _height4;
        public string Height5{
            get{
                return _height5;
            }
            set{
                if (string.Equals(_height5,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height5=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height5);
            }
        }
        private string _height5;
        public string Height6{
            get{
                return _height6;
            }
            set{
                if (string.Equals(_height6,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height6=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height6);
            }
        }
        private string _height6;
        public string Height7{
            get{
                return _height7;
            }
            set{
                if (string.Equals(_height7,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height7=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height7);
            }
        }
        private string _height7;
        public string Height8{
            get{
                return _height8;
            }
            set{
                if (string.Equals(_height8,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height8=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height8);
            }
        }
        private string _height8;
        public string Height9{
            get{
                return _height9;
            }
            set{
                if (string.Equals(_height9,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height9=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height9);
            }
        }
        private string _height9;
        public string Height10{
            get{
                return _height10;
            }
            set{
                if (string.Equals(_height10,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height10=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height10);
            }
        }
        private string _height10;
        public string Height11{
            get{
                return _height11;
            }
            set{
                if (string.Equals(_height11,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height11=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height11);
            }
        }
        private string _height11;
        public string Height12{
            get{
                return _height12;
            }
            set{
                if (string.Equals(_height12,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height12=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height12);
            }
        }
        private string _height12;
        public string Height13{
            get{
                return _height13;
            }
            set{
                if (string.Equals(_height13,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height13=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height13);
            }
        }
        private string _height13;
        public string Height14{
            get{
                return _height14;
            }
            set{
                if (string.Equals(_height14,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height14=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height14);
            }
        }
        private string _height14;
        public string Height15{
            get{
                return _height15;
            }
            set{
                if (string.Equals(_height15,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height15=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height15);
            }
        }
        private string _height15;
        public string Height16{
            get{
                return _height16;
            }
            set{
                if (string.Equals(_height16,value,StringComparison.Ordinal))
                {
                    return;
                }
                _height16=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Height16);
            }
        }
        private string _height16;
        /// <summary>
        /// Each volume field pairs with the height of the same number. SetAsync keeps a row only
        /// when both of its strings parse as floats.
        /// </summary>
        public string Volume1{
            get{
                return _volume1;
            }
            set{
                if (string.Equals(_volume1,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume1=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume1);
            }
        }
        private string _volume1;
        public string Volume2{
            get{
                return _volume2;
            }
            set{
                if (string.Equals(_volume2,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume2=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume2);
            }
        }
        private string _volume2;
        public string Volume3{
            get{
                return _volume3;
            }
            set{
                if (string.Equals(_volume3,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume3=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume3);
            }
        }
        private string _volume3;
        public string Volume4{
            get{
                return _volume4;
            }
            set{
                if (string.Equals(_volume4,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume4=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume4);
            }
        }
        private string _volume4;
        public string Volume5{
            get{
                return _volume5;
            }
            set{
                if (string.Equals(_volume5,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume5=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume5);
            }
        }
        private string _volume5;
        public string Volume6{
            get{
                return _volume6;
            }
            set{
                if (string.Equals(_volume6,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume6=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume6);
            }
        }
        private string _volume6;
        public string Volume7{
            get{
                return _volume7;
            }
            set{
                if (string.Equals(_volume7,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume7=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume7);
            }
        }
        private string _volume7;
        public string Volume8{
            get{
                return _volume8;
            }
            set{
                if (string.Equals(_volume8,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume8=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume8);
            }
        }
        private string _volume8;
        public string Volume9{
            get{
                return _volume9;
            }
            set{
                if (string.Equals(_volume9,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume9=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume9);
            }
        }
        private string _volume9;
        public string Volume10{
            get{
                return _volume10;
            }
            set{
                if (string.Equals(_volume10,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume10=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume10);
            }
        }
        private string _volume10;
        public string Volume11{
            get{
                return _volume11;
            }
            set{
                if (string.Equals(_volume11,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume11=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume11);
            }
        }
        private string _volume11;
        public string Volume12{
            get{
                return _volume12;
            }
            set{
                if (string.Equals(_volume12,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume12=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume12);
            }
        }
        private string _volume12;
        public string Volume13{
            get{
                return _volume13;
            }
            set{
                if (string.Equals(_volume13,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume13=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume13);
            }
        }
        private string _volume13;
        public string Volume14{
            get{
                return _volume14;
            }
            set{
                if (string.Equals(_volume14,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume14=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume14);
            }
        }
        private string _volume14;
        public string Volume15{
            get{
                return _volume15;
            }
            set{
                if (string.Equals(_volume15,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume15=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume15);
            }
        }
        private string _volume15;
        public string Volume16{
            get{
                return _volume16;
            }
            set{
                if (string.Equals(_volume16,value,StringComparison.Ordinal))
                {
                    return;
                }
                _volume16=value;
                RaisePropertyChanged(PropertyChangedEventArgsCache.Volume16);
            }
        }
        private string _volume16;
        /// <summary>
        /// Writes the edited table to the device. With the switch on, it rebuilds the row list from
        /// the sixteen field pairs; with it off, it sends ItemNum 0. It then shows an updated alert
        /// once the loading dialog has closed.
        /// </summary>
        public async Task SetAsync()
        {
            // Without a LevelModbusBleMaster the command returns at once, showing no dialog or
            // alert.
            if (_levelRtuMaster != null)
            {
                var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                try
                {
                    using (dialogs.Loading(Resources.Resources.LevelSettingViewModel_Dialog_SettingDev))
                    {
                        // settings is the object loaded by StartPage; only Enabled, Items and
                        // ItemNum are changed before it is sent back.
                        settings.Enabled = StrappingTableEnabled;
                        if (StrappingTableEnabled)
                        {
                            var strappingItems = new System.Collections.Generic.List<StrappingTableItem>();
                            // Fields are read in order from 1 to 16, and a pair where either
                            // string fails to parse is left out.
                            for (int i = 1; i <= 16; i++)
                            {
                                // A field that is still null makes ToString throw. The empty catch
                                // drops that row and continues with the next one.
                                try
                                {
                                    float v1;
                                    float v2;
                                    // Both strings are parsed in the current culture, matching the
                                    // formatting used to display them. Text such as "abc" or an
                                    // empty field fails TryParse and skips the row.
                                    if (float.TryParse(this["Height" + i.ToString()].ToString(), out v1) && float.TryParse(this["Volume" + i.ToString()].ToString(), out v2))
                                    {
                                        // Converts the typed values before sending. InchFtGalM3
                                        // divides the height by 100 and keeps the volume.
                                        // InchFtGallon passes the height through Metrics.Inch2Mm
                                        // and divides by 1000, and multiplies the Metrics.GallonM3
                                        // volume by 1000. MillimeterLitterM3 and any other unit
                                        // leave both values as typed.
                                        if(this.metricUnit == MetricUnit.InchFtGalM3)
                                        {
                                            v1 = v1 / 100f;
                                        }else if (this.metricUnit == MetricUnit.InchFtGallon)
                                        {
                                            v1 = Metrics.Inch2Mm(v1) / 1000f;
                                            v2 = Metrics.GallonM3(v2)* 1000f;
                                        }
                                        // IDs come from the list count, so rows are renumbered
                                        // without gaps. If pairs 1, 2 and 4 parse and 3 does not,
                                        // they are sent as IDs 1, 2 and 3.
                                        strappingItems.Add(new StrappingTableItem()
                                        {
                                            ID = strappingItems.Count + 1,
                                            Height = v1,
                                            Volume = v2
                                        });

                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // The rebuilt list replaces the items that StartPage read, so rows
                            // that failed to parse are dropped from the settings that are sent.
                            settings.Items = strappingItems;
                            // ItemNum matches the list length, which is at most 16, so the ushort
                            // cast cannot overflow.
                            settings.ItemNum = (ushort)strappingItems.Count;
                        }
                        else
                        {
                            // With the table off, Items keeps the rows read by StartPage and only
                            // the count is set to zero.
                            settings.ItemNum = 0;
                        }
                        // Sent while the loading dialog is still shown. The confirmation alert
                        // follows only if this write completes without an exception.
                        await _levelRtuMaster.SetStrappinTableSettings(settings);

                    }
                    await dialogs.AlertAsync(Resources.Resources.Straping_Updated);
                }
                catch (FormatException f)
                {
                    // Only a FormatException is reported here, as an alert showing its message.
                    // Other exceptions leave SetAsync and surface through SetCommand.
                    await dialogs.AlertAsync(f.Message);
                }
            }

        }
    }
}
