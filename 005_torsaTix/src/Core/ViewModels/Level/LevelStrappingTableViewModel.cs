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
        public string PruductType{
            get{
                return frw;
            }
            set{
                if (string.Equals(frw,value,StringComparison.Ordinal))
                {
                    return;
                }
                frw=value;
                RaisePropertyChanged(tx.PruductType);
            }
        }
        private string frw;
        public string SerialNumber{
            get{
                return frx;
            }
            set{
                if (string.Equals(frx,value,StringComparison.Ordinal))
                {
                    return;
                }
                frx=value;
                RaisePropertyChanged(tx.SerialNumber);
            }
        }
        private ProductId Id;
        private string frx;
        public string HeightHeader{
            get{
                return fry;
            }
            set{
                if (string.Equals(fry,value,StringComparison.Ordinal))
                {
                    return;
                }
                fry=value;
                RaisePropertyChanged(tx.HeightHeader);
            }
        }
        private string fry;
        public string VolumeHeader{
            get{
                return frz;
            }
            set{
                if (string.Equals(frz,value,StringComparison.Ordinal))
                {
                    return;
                }
                frz=value;
                RaisePropertyChanged(tx.VolumeHeader);
            }
        }
        private string frz;
        public bool StrappingTableEnabled{
            get{
                return fsa;
            }
            set{
                if (fsa==value)
                {
                    return;
                }
                fsa=value;
                RaisePropertyChanged(tx.StrappingTableEnabled);
            }
        }
        private bool fsa;
        private IUserDialogs _dialogs;
        protected LevelModbusBleMaster _levelRtuMaster => ModbusRtuDevice.ModbusRtuMaster as LevelModbusBleMaster;
        private MetricUnit metricUnit;
        private StrappingTableSettings settings;
        public ReactiveCommand SetCommand{
            get{
                return fsb;
            }
            protected set{
                if (Equals(fsb,value))
                {
                    return;
                }
                fsb=value;
                RaisePropertyChanged(tx.SetCommand);
            }
        }
        private ReactiveCommand fsb;
        #endregion
        #region ctor.

        public LevelStrappingTableViewModel(IMvxNavigationService service,IUserDialogs dialogs) : base(service)
        {
            _dialogs=dialogs;
            SetCommand=ReactiveCommand.CreateFromTask(SetAsync);
            StrappingTableEnabled = false;
        }
        #endregion
        public override void Prepare(DevicePageParameter parameter)
        {
            base.Prepare(parameter);
            PruductType=parameter.ProductName;
            SerialNumber=parameter.SerialNum;
            metricUnit = parameter.MetricUnit;
            Id = parameter.ProductId;
            this.HeightHeader = string.Format(Resources.Resources.LevelStrppingTableViewModel_HeightHeader, parameter.MetricUnit.ToLengthUnit());
            this.VolumeHeader = string.Format(Resources.Resources.LevelStrppingTableViewModel_VolumeHeader, parameter.MetricUnit.ToVolumeUnit());
        }
        public string GetHeightForMetricUnit(StrappingTableItem item)
        {
            if (this.metricUnit == MetricUnit.InchFtGalM3)
            {
                return (Metrics.Inch2Mm(item.Height) / 10f).ToString(string.Format("F{0}", metricUnit.LengthDecimal()));
            } else
            {
                if (this.metricUnit == MetricUnit.MillimeterLitterM3)
                {
                    return (Metrics.Inch2Mm(item.Height) / 1000f).ToString(string.Format("F{0}", metricUnit.LengthDecimal()));
                } else
                {
                    if (this.metricUnit == MetricUnit.InchFtGallon)
                    {
                        return (item.Height).ToString(string.Format("F{0}", metricUnit.LengthDecimal()));
                    }
                }
            }

            return item.Height.ToString();
        }
        public string GetVolumeForMetricUnit(StrappingTableItem item)
        {

            if (this.metricUnit == MetricUnit.InchFtGalM3)
            {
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
                        return (item.Volume).ToString(string.Format("F{0}", metricUnit.VolumeDecimal()));

                    }
                }
            }

            return item.Volume.ToString();
        }
        public object this[string propertyname] {
            get { return typeof(LevelStrappingTableViewModel).GetProperty(propertyname).GetValue(this, null); }
            set { typeof(LevelStrappingTableViewModel).GetProperty(propertyname).SetValue(this, value, null); }
        }

        public override async Task StartPage()
        {
            using (this._dialogs.Loading(Resources.Resources.SP400SettingViewModel_Dialog_StartTabLoadingText))
            {
                if (this._levelRtuMaster !=null)
                {
                    settings = await this._levelRtuMaster.GetStrappinTableSettings();
                    this.StrappingTableEnabled = settings.Enabled;
                    if (settings!=null && settings.Enabled)
                    {
                        foreach (var i in settings.Items)
                        {
                            if(i.ID <=16)
                            {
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
                return fsc;
            }
            set{
                if (object.Equals(fsc,value))
                {
                    return;
                }
                fsc=value;
                RaisePropertyChanged(tx.firstItem);
            }
        }
        private torsaTix.Model.StrappingTableItem fsc;

        public string Height1{
            get{
                return fsd;
            }
            set{
                if (string.Equals(fsd,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsd=value;
                RaisePropertyChanged(tx.Height1);
            }
        }
        private string fsd;
        public string Height2{
            get{
                return fse;
            }
            set{
                if (string.Equals(fse,value,StringComparison.Ordinal))
                {
                    return;
                }
                fse=value;
                RaisePropertyChanged(tx.Height2);
            }
        }
        private string fse;
        public string Height3{
            get{
                return fsf;
            }
            set{
                if (string.Equals(fsf,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsf=value;
                RaisePropertyChanged(tx.Height3);
            }
        }
        private string fsf;
        public string Height4{
            get{
                return fsg;
            }
            set{
                if (string.Equals(fsg,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsg=value;
                RaisePropertyChanged(tx.Height4);
            }
        }
        private string fsg;
        public string Height5{
            get{
                return fsh;
            }
            set{
                if (string.Equals(fsh,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsh=value;
                RaisePropertyChanged(tx.Height5);
            }
        }
        private string fsh;
        public string Height6{
            get{
                return fsi;
            }
            set{
                if (string.Equals(fsi,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsi=value;
                RaisePropertyChanged(tx.Height6);
            }
        }
        private string fsi;
        public string Height7{
            get{
                return fsj;
            }
            set{
                if (string.Equals(fsj,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsj=value;
                RaisePropertyChanged(tx.Height7);
            }
        }
        private string fsj;
        public string Height8{
            get{
                return fsk;
            }
            set{
                if (string.Equals(fsk,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsk=value;
                RaisePropertyChanged(tx.Height8);
            }
        }
        private string fsk;
        public string Height9{
            get{
                return fsl;
            }
            set{
                if (string.Equals(fsl,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsl=value;
                RaisePropertyChanged(tx.Height9);
            }
        }
        private string fsl;
        public string Height10{
            get{
                return fsm;
            }
            set{
                if (string.Equals(fsm,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsm=value;
                RaisePropertyChanged(tx.Height10);
            }
        }
        private string fsm;
        public string Height11{
            get{
                return fsn;
            }
            set{
                if (string.Equals(fsn,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsn=value;
                RaisePropertyChanged(tx.Height11);
            }
        }
        private string fsn;
        public string Height12{
            get{
                return fso;
            }
            set{
                if (string.Equals(fso,value,StringComparison.Ordinal))
                {
                    return;
                }
                fso=value;
                RaisePropertyChanged(tx.Height12);
            }
        }
        private string fso;
        public string Height13{
            get{
                return fsp;
            }
            set{
                if (string.Equals(fsp,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsp=value;
                RaisePropertyChanged(tx.Height13);
            }
        }
        private string fsp;
        public string Height14{
            get{
                return fsq;
            }
            set{
                if (string.Equals(fsq,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsq=value;
                RaisePropertyChanged(tx.Height14);
            }
        }
        private string fsq;
        public string Height15{
            get{
                return fsr;
            }
            set{
                if (string.Equals(fsr,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsr=value;
                RaisePropertyChanged(tx.Height15);
            }
        }
        private string fsr;
        public string Height16{
            get{
                return fss;
            }
            set{
                if (string.Equals(fss,value,StringComparison.Ordinal))
                {
                    return;
                }
                fss=value;
                RaisePropertyChanged(tx.Height16);
            }
        }
        private string fss;
        public string Volume1{
            get{
                return fst;
            }
            set{
                if (string.Equals(fst,value,StringComparison.Ordinal))
                {
                    return;
                }
                fst=value;
                RaisePropertyChanged(tx.Volume1);
            }
        }
        private string fst;
        public string Volume2{
            get{
                return fsu;
            }
            set{
                if (string.Equals(fsu,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsu=value;
                RaisePropertyChanged(tx.Volume2);
            }
        }
        private string fsu;
        public string Volume3{
            get{
                return fsv;
            }
            set{
                if (string.Equals(fsv,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsv=value;
                RaisePropertyChanged(tx.Volume3);
            }
        }
        private string fsv;
        public string Volume4{
            get{
                return fsw;
            }
            set{
                if (string.Equals(fsw,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsw=value;
                RaisePropertyChanged(tx.Volume4);
            }
        }
        private string fsw;
        public string Volume5{
            get{
                return fsx;
            }
            set{
                if (string.Equals(fsx,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsx=value;
                RaisePropertyChanged(tx.Volume5);
            }
        }
        private string fsx;
        public string Volume6{
            get{
                return fsy;
            }
            set{
                if (string.Equals(fsy,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsy=value;
                RaisePropertyChanged(tx.Volume6);
            }
        }
        private string fsy;
        public string Volume7{
            get{
                return fsz;
            }
            set{
                if (string.Equals(fsz,value,StringComparison.Ordinal))
                {
                    return;
                }
                fsz=value;
                RaisePropertyChanged(tx.Volume7);
            }
        }
        private string fsz;
        public string Volume8{
            get{
                return fta;
            }
            set{
                if (string.Equals(fta,value,StringComparison.Ordinal))
                {
                    return;
                }
                fta=value;
                RaisePropertyChanged(tx.Volume8);
            }
        }
        private string fta;
        public string Volume9{
            get{
                return ftb;
            }
            set{
                if (string.Equals(ftb,value,StringComparison.Ordinal))
                {
                    return;
                }
                ftb=value;
                RaisePropertyChanged(tx.Volume9);
            }
        }
        private string ftb;
        public string Volume10{
            get{
                return ftc;
            }
            set{
                if (string.Equals(ftc,value,StringComparison.Ordinal))
                {
                    return;
                }
                ftc=value;
                RaisePropertyChanged(tx.Volume10);
            }
        }
        private string ftc;
        public string Volume11{
            get{
                return ftd;
            }
            set{
                if (string.Equals(ftd,value,StringComparison.Ordinal))
                {
                    return;
                }
                ftd=value;
                RaisePropertyChanged(tx.Volume11);
            }
        }
        private string ftd;
        public string Volume12{
            get{
                return fte;
            }
            set{
                if (string.Equals(fte,value,StringComparison.Ordinal))
                {
                    return;
                }
                fte=value;
                RaisePropertyChanged(tx.Volume12);
            }
        }
        private string fte;
        public string Volume13{
            get{
                return ftf;
            }
            set{
                if (string.Equals(ftf,value,StringComparison.Ordinal))
                {
                    return;
                }
                ftf=value;
                RaisePropertyChanged(tx.Volume13);
            }
        }
        private string ftf;
        public string Volume14{
            get{
                return ftg;
            }
            set{
                if (string.Equals(ftg,value,StringComparison.Ordinal))
                {
                    return;
                }
                ftg=value;
                RaisePropertyChanged(tx.Volume14);
            }
        }
        private string ftg;
        public string Volume15{
            get{
                return fth;
            }
            set{
                if (string.Equals(fth,value,StringComparison.Ordinal))
                {
                    return;
                }
                fth=value;
                RaisePropertyChanged(tx.Volume15);
            }
        }
        private string fth;
        public string Volume16{
            get{
                return fti;
            }
            set{
                if (string.Equals(fti,value,StringComparison.Ordinal))
                {
                    return;
                }
                fti=value;
                RaisePropertyChanged(tx.Volume16);
            }
        }
        private string fti;
        public async Task SetAsync()
        {
            if (_levelRtuMaster != null)
            {
                var dialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
                try
                {
                    using (dialogs.Loading(Resources.Resources.LevelSettingViewModel_Dialog_SettingDev))
                    {
                        settings.Enabled = StrappingTableEnabled;
                        if (StrappingTableEnabled)
                        {
                            var shs = new System.Collections.Generic.List<StrappingTableItem>();
                            for (int i = 1; i <= 16; i++)
                            {
                                try
                                {
                                    float v1;
                                    float v2;
                                    if (float.TryParse(this["Height" + i.ToString()].ToString(), out v1) && float.TryParse(this["Volume" + i.ToString()].ToString(), out v2))
                                    {
                                        if(this.metricUnit == MetricUnit.InchFtGalM3)
                                        {
                                            v1 = v1 / 100f;
                                        }else if (this.metricUnit == MetricUnit.InchFtGallon)
                                        {
                                            v1 = Metrics.Inch2Mm(v1) / 1000f;
                                            v2 = Metrics.GallonM3(v2)* 1000f;
                                        }
                                        shs.Add(new StrappingTableItem()
                                        {
                                            ID = shs.Count + 1,
                                            Height = v1,
                                            Volume = v2
                                        });

                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            settings.Items = shs;
                            settings.ItemNum = (ushort)shs.Count;
                        }
                        else
                        {
                            settings.ItemNum = 0;
                        }
                        await _levelRtuMaster.SetStrappinTableSettings(settings);

                    }
                    await dialogs.AlertAsync(Resources.Resources.Straping_Updated);
                }
                catch (FormatException f)
                {
                    await dialogs.AlertAsync(f.Message);
                }
            }

        }
    }
}
