/*
 * Shows and saves device settings for the SP700 family. StartTab first sets which setting groups
 * are visible from the product id, then reads values from the Modbus master into bindable
 * properties under a loading dialog: conductivity, colorimetry unit, temperature unit, colour
 * curves and power/screen-off times. Commands built in the constructor write the values back.
 * SetAllUnitTask range-checks the TDS factor and temperature compensation, then runs
 * SetCondUnitTaskCore when _condUnitChanged is set. SetSysOffTime saves the selected curve and the
 * off times. A progress PercentComplete above 100 marks a failed conductivity write.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using ReactiveUI;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [MvvmCross.Preserve(AllMembers =true)]
    public class SP700SettingViewModel : SP400SettingViewModel
    {
        /// <summary>
        /// The 'as' cast makes this null whenever the base class's master is another type.
        /// StartTab, GetBleachParameters and the save and unit tasks test it for null before
        /// touching the device.
        /// </summary>
        protected SP700ModbusRtuMaster Sp700Master => SpModbusRtuSfcMaster as SP700ModbusRtuMaster;

        /// <summary>
        /// Gates the conductivity write in SetAllUnitTask. It is set true by the constructor's
        /// subscriptions to SelectedConductivityString and TdsFactor.
        /// </summary>
        private bool _condUnitChanged;

        private ReactiveCommand _setSysOffTimeCommand;
        private ReactiveCommand _fnSetEnglish;
        private ReactiveCommand _fnSetChinese;
        private float fTdsFactor;
        private ushort fPowerOffTime;
        private ushort fScreenOffTime;
        private bool fIsShowPtsaSettingGroupBox;
        private bool fIsConductivityEnabled;
        private bool fIsTimeSettingEnabled;
        private bool fEnableUserTdsBit;
        private bool fEnableUserTdsRationVisible;
        private float fCondTempCp;
        private bool fCondTempCompensatingVisible;
        private bool fColorrmetrySettingVisible;
        /// <summary>
        /// Zero-based index into SP210Curves, also passed to SP210SetColorPara as the curve slot.
        /// </summary>
        private int fSelectedCurve;
        private string fCurveName;
        private ushort fCurveEnable;
        private bool fIsSp210New;
        private string selectedConductivityString;
        private string selectedColorimetryUnitString;
        private ReactiveCommand _fnSetCondUnit;
        private ReactiveCommand _fnSetAllUnit;

        //保存设置
        public ReactiveCommand SetSysOffTimeCommand
        {
            get => _setSysOffTimeCommand;
            set
            {
                if (Equals(_setSysOffTimeCommand, value))
                {
                    return;
                }

                _setSysOffTimeCommand = value;
                RaisePropertyChanged();
            }
        }

        public ReactiveCommand SetEnglishCommand
        {
            get => _fnSetEnglish;
            set
            {
                if (Equals(_fnSetEnglish, value))
                {
                    return;
                }

                _fnSetEnglish = value;
                RaisePropertyChanged();
            }
        }


        public ReactiveCommand SetChineseCommand
        {
            get => _fnSetChinese;
            set
            {
                if (Equals(_fnSetChinese, value))
                {
                    return;
                }

                _fnSetChinese = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each read of this property builds a new MvxCommand around SetColorimetryUnitTask.
        /// </summary>
        public ICommand SetColorimetryCommand => new MvxCommand(SetColorimetryUnitTask);

        /// <summary>
        /// Backing list for CurveList. It starts with the single entry 1, and StartTab refills it
        /// with 1..8 for product id 0xEF05. Its Count sets how many curves GetBleachParameters
        /// reads.
        /// </summary>
        private List<int> FTrendLine = new List<int>() { 1 };

        public List<int> CurveList
        {
            get => FTrendLine;
            set
            {
                // Equals compares list references, so filling the same list in place raises no
                // PropertyChanged; StartTab assigns a copy afterwards for that reason.
                if (Equals(CurveList, value))
                {
                    return;
                }

                FTrendLine = value;
                RaisePropertyChanged();
            }
        }

        #region 电导率/TDS

        /// <summary>
        /// Uses exact float comparison. Any different value raises PropertyChanged and, through the
        /// constructor's subscription, marks the conductivity settings as changed.
        /// </summary>
        public float TdsFactor
        {
            get => fTdsFactor;
            set
            {
                if (fTdsFactor == value)
                {
                    return;
                }

                fTdsFactor = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Item order matters here. The device's Form value is the one-based position in this list,
        /// so Form 1, 2 and 3 map to items 0, 1 and 2 when StartTab reads them, and the reverse
        /// when SetCondUnitTaskCore writes them.
        /// </summary>
        public ObservableCollection<string> ConductivityUnitList
        {
            get => Conductivitys;
            set
            {
                if (Equals(ConductivityUnitList, value))
                {
                    return;
                }

                Conductivitys = value;
                RaisePropertyChanged();
            }
        }

        public ObservableCollection<string> ColorimetryUnitList
        {
            get => Colorimetrys;
            set
            {
                if (Equals(ColorimetryUnitList, value))
                {
                    return;
                }

                Colorimetrys = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// The items come from resource strings, and selections are matched by text. Matching
        /// therefore works only against the same resource values that filled this list.
        /// </summary>
        private ObservableCollection<string> Conductivitys = new ObservableCollection<string>
        {
            Resources.Resources.G_Conductivity,
            Resources.Resources.SP700SettingViewModel_Unit_Tds,
            Resources.Resources.SP700SettingViewModel_Unit_Res
        };

        /// <summary>
        /// SetColorimetryUnitTask matches the selection against the ppm resource string directly,
        /// not by its index.
        /// </summary>
        private ObservableCollection<string> Colorimetrys = new ObservableCollection<string>
        {
            Resources.Resources.G_mg_L,
            Resources.Resources.G_ppm
        };

        /// <summary>
        /// The ordinal comparison skips notification when the same text is set again. The
        /// constructor watches this property to mark conductivity settings as changed.
        /// </summary>
        public string SelectedConductivityString
        {
            get => selectedConductivityString;
            set
            {
                if (string.Equals(selectedConductivityString, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedConductivityString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// StartTab sets this from register 0xB7D3 on SP600 products, and SetColorimetryUnitTask
        /// writes it back.
        /// </summary>
        public string SelectedColorimetryUnitString
        {
            get => selectedColorimetryUnitString;
            set
            {
                if (string.Equals(selectedColorimetryUnitString, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedColorimetryUnitString = value;
                RaisePropertyChanged();
            }
        }
        public SP700SettingViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
            : base(rtuDevice, param)
        {
            // CreateFromTask wraps each async method. ReactiveUI reports a command as not
            // executable while its run is in progress, so repeated taps do not start overlapping
            // writes.
            SetCondUnitCommand = ReactiveCommand.CreateFromTask(SetCondUnitTask);
            SetAllUnitCommand = ReactiveCommand.CreateFromTask(SetAllUnitTask);

            SetSysOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysOffTime);
            SetEnglishCommand = ReactiveCommand.CreateFromTask(SetLanguageEnglish);
            SetChineseCommand = ReactiveCommand.CreateFromTask(SetLanguageChinese);

            // WhenAnyValue also emits the current value on subscribe, so this handler runs once
            // during construction as well as on each later change.
            this.WhenAnyValue(x => x.SelectedConductivityString).Subscribe(select =>
            {
                TdsFactorVisible = select == ConductivityUnitList[1] ? true : false;
                TdsFactorVisible = true;
                _condUnitChanged = true;
            });
            // Editing the factor alone is enough to queue the conductivity write in
            // SetAllUnitTask.
            this.WhenAnyValue(x => x.TdsFactor).Subscribe(factor =>
            {
                _condUnitChanged = true;
            });
        }

        /// <summary>
        /// StartTab updates this only when the device read returns non-zero; a zero read leaves the
        /// previous value.
        /// </summary>
        public ushort PowerOffTime
        {
            get => fPowerOffTime;
            set
            {
                if (fPowerOffTime == value)
                {
                    return;
                }

                fPowerOffTime = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is read only after a non-zero power-off time. If the power-off read is zero, the
        /// screen-off time is not read at all.
        /// </summary>
        public ushort ScreenOffTime
        {
            get => fScreenOffTime;
            set
            {
                if (fScreenOffTime == value)
                {
                    return;
                }

                fScreenOffTime = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Cleared in StartTab for SP600, SP210 and SP200 products and left true for the rest.
        /// </summary>
        public bool IsShowPtsaSettingGroupBox
        {
            get => fIsShowPtsaSettingGroupBox;
            set
            {
                if (fIsShowPtsaSettingGroupBox == value)
                {
                    return;
                }

                fIsShowPtsaSettingGroupBox = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// StartTab sets this false only for SP210 and SP200 products.
        /// </summary>
        public bool IsConductivityEnabled
        {
            get => fIsConductivityEnabled;
            set
            {
                if (fIsConductivityEnabled == value)
                {
                    return;
                }

                fIsConductivityEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool IsTimeSettingEnabled
        {
            get => fIsTimeSettingEnabled;
            set
            {
                if (fIsTimeSettingEnabled == value)
                {
                    return;
                }

                fIsTimeSettingEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors bit 0 of the SP600 conductivity EnableBits. SetCondUnitTaskCore sets or clears
        /// just that bit and keeps the other bits read from the device.
        /// </summary>
        public bool EnableUserTdsBit
        {
            get => fEnableUserTdsBit;
            set
            {
                if (fEnableUserTdsBit == value)
                {
                    return;
                }

                fEnableUserTdsBit= value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Set true only in StartTab's SP600 branch, matching where EnableUserTdsBit is read and
        /// written.
        /// </summary>
        public bool EnableUserTdsRationVisible
        {
            get => fEnableUserTdsRationVisible;
            set
            {
                if (fEnableUserTdsRationVisible == value)
                {
                    return;
                }

                fEnableUserTdsRationVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds the device's TempCp multiplied by 100 (a TempCp of 0.02 shows as about 2) and is
        /// divided by 100 on write. SetAllUnitTask accepts only values strictly between -0.1 and
        /// 10.
        /// </summary>
        public float CondTempCompensating
        {
            get => fCondTempCp;
            set
            {
                if (fCondTempCp == value)
                {
                    return;
                }

                fCondTempCp = value;
                RaisePropertyChanged();
            }
        }

        public bool CondTempCompensatingVisible
        {
            get => fCondTempCompensatingVisible;
            set
            {
                if (fCondTempCompensatingVisible == value)
                {
                    return;
                }

                fCondTempCompensatingVisible = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Set true only for SP600 products, the only product SetColorimetryUnitTask writes to.
        /// </summary>
        public bool ColorrmetrySettingVisible
        {
            get => fColorrmetrySettingVisible;
            set
            {
                if (fColorrmetrySettingVisible == value)
                {
                    return;
                }

                fColorrmetrySettingVisible = value;
                RaisePropertyChanged();
            }
        }


        #region 色度
        /// <summary>
        /// Must stay below CurveList.Count, because _LoadCurCurve indexes SP210Curves with it
        /// directly.
        /// </summary>
        public int CurveCurIndex
        {
            get => fSelectedCurve;
            set
            {
                if (fSelectedCurve == value)
                {
                    return;
                }

                fSelectedCurve = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// SetSysOffTime limits this to 8 length units. Characters in U+4E00..U+9FFF count as 2 and
        /// all other characters count as 1.
        /// </summary>
        public string CurveName
        {
            get => fCurveName;
            set
            {
                if (string.Equals(fCurveName, value, StringComparison.Ordinal))
                {
                    return;
                }
                fCurveName = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Carried as a raw ushort between Para and the view without any interpretation here.
        /// </summary>
        public ushort CurveEnable
        {
            get => fCurveEnable;
            set
            {
                if (fCurveEnable == value)
                {
                    return;
                }

                fCurveEnable = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// StartTab sets this true for product id 0xEF05; nothing here sets it back to false.
        /// </summary>
        public bool IsSp210New
        {
            get => fIsSp210New;
            set
            {
                if (fIsSp210New == value)
                {
                    return;
                }

                fIsSp210New = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Saves everything under one loading dialog. For product id 0xEF05 it first validates and
        /// writes the selected curve, then writes the screen-off and power-off times. A curve name
        /// that is too long returns before any write, including the off times.
        /// </summary>
        public async Task SetSysOffTime()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            using (var progress = userDialogs.Loading(Resources.Resources.G_Saving, maskType: MaskType.Clear))
            {
                if (null != Sp700Master)
                {
                    if ((int)ProductId == 0xEF05)
                    {
                        var userDialog = Mvx.Resolve<IUserDialogs>();
                        int fStart = Convert.ToInt32("4e00", 16);//汉字编码范围
                        int fEnd = Convert.ToInt32("9fff", 16);
                        int len = 0;
                        // A null or empty CurveName skips the length check.
                        if (!string.IsNullOrEmpty(CurveName))
                        {
                            for (int i = 0; i < CurveName.Length; i++)
                            {
                                //获取字符串中每个字符的Unicode编码
                                int charNum = Char.ConvertToUtf32(CurveName, i);
                                // Example: a name of three ideographs and two Latin letters counts
                                // 3*2+2 = 8 and passes; one more letter makes 9 and is rejected.
                                if (charNum >= fStart && charNum <= fEnd)
                                {
                                    len = len + 2;
                                }
                                else
                                {
                                    len = len + 1;
                                }
                            }
                            // On rejection the tip is shown and the method returns; the using
                            // block still disposes the loading dialog.
                            if (len > 8)
                            {
                                await userDialog.AlertAsync(Resources.Resources.SP700SettingViewModel_Dialog_SetCurveName_tip);
                                return;
                            }
                        }
                        // Para is the curve last loaded by _LoadCurCurve. Only its name and enable
                        // flag are replaced here, and its other fields are kept from that load.
                        Para.CurveName = CurveName;
                        Para.CurveEnable = CurveEnable;
                        await Sp700Master.SP210SetColorPara(Para, CurveCurIndex);
                    }
                    // The off times are written for every product, after any curve write.
                    await Sp700Master.SetScreenOffTimeAsync(ScreenOffTime);
                    await Sp700Master.SetPowerOffTimeAsync(PowerOffTime);
                }
            }
        }

        /// <summary>
        /// Forwards straight to the master, with no loading dialog or result message.
        /// </summary>
        public async Task SetLanguageEnglish()
        {
            await Sp700Master.SetLanguageEnglish();
        }

        public async Task SetLanguageChinese()
        {
            await Sp700Master.SetLanguageChinese();
        }

        /// <summary>
        /// Runs the base tab start first, then sets visibility flags from the product id, then
        /// loads values from the device. An exception from any read is written to the console, and
        /// the remaining reads in that branch are skipped. Properties set before the failure keep
        /// their new values.
        /// </summary>
        public override async Task StartTab()
        {
            await base.StartTab();
            // These are defaults for products not matched below; the SP600 branch and the
            // SP210/SP200 branch then override them.
            IsShowPtsaSettingGroupBox = true;
            IsConductivityEnabled = true;
            IsTimeSettingEnabled = true;
            if (ProductId.IsSp600())
            {
                IsShowPtsaSettingGroupBox = false;
                EnableUserTdsRationVisible = true;
                CondTempCompensatingVisible = true;
                ColorrmetrySettingVisible = true;
                TdsFactorVisible = true;
            }
            else if (ProductId.IsSp210() || ProductId.IsSp200())
            {
                IsShowPtsaSettingGroupBox = false;
                EnableUserTdsRationVisible = false;
                CondTempCompensatingVisible = false;
                ColorrmetrySettingVisible = false;
                IsConductivityEnabled = false;
                TdsFactorVisible = false;
            }

            if ((int)ProductId == 0xEF05)
            {
                IsSp210New = true;
            }

            if (Sp700Master != null)
            {
                var userDialogs = Mvx.Resolve<IUserDialogs>();
                using (var progress = userDialogs.Loading(Resources.Resources.SP700SettingViewModel_Dialog_StartTabLoadingText, maskType: MaskType.Clear))
                {
                    try
                    {
                        if (ProductId.IsSp600())
                        {
                            // SP600 path: all conductivity parameters come from one read. Form is
                            // one-based, so Form 2 selects ConductivityUnitList[1].
                            var fConductivityParas =
                                await Sp700Master.SP600GetCondParameters();
                            TdsFactor = fConductivityParas.TdsFactor;
                            CondTempCompensating = fConductivityParas.TempCp *
                                100;
                            SelectedConductivityString =
                                ConductivityUnitList[fConductivityParas.Form - 1];
                            // Only bit 0 of EnableBits is shown; the other bits stay on the device
                            // and are preserved on write.
                            if ((fConductivityParas.EnableBits & 0x01) != 0)
                            {
                                EnableUserTdsBit = true;
                            }
                            else
                            {
                                EnableUserTdsBit = false;
                            }

                            ushort fPowerOffTime =
                                await Sp700Master.GetPowerOffTimeAsync();
                            // A zero read counts as no value. The local fPowerOffTime hides the
                            // field of the same name and is reused for the screen-off read.
                            if (fPowerOffTime != 0)
                            {
                                PowerOffTime = fPowerOffTime;
                                fPowerOffTime =
                                    await Sp700Master.GetScreenOffTimeAsync();
                                if (fPowerOffTime != 0)
                                {
                                    ScreenOffTime = fPowerOffTime;
                                }
                            }
                            // Register 0xB7D3 selects the displayed colorimetry unit: 0 picks the
                            // mg/L entry, and any other value picks the ppm entry.
                            var reg = await Sp700Master.ReadMultipleRegisters(0xB7D3, 1);
                            if (reg[0] == 0)
                            {
                                //显示单位 mg/l
                                SelectedColorimetryUnitString =
                                    ColorimetryUnitList[0];
                            }
                            else
                            {
                                //显示单位 ppm
                                SelectedColorimetryUnitString =
                                    ColorimetryUnitList[1];
                            }
                        }
                        else if (ProductId.IsSp200())
                        {
                            ushort fPowerOffTime =
                              await Sp700Master.GetPowerOffTimeAsync();
                            if (fPowerOffTime != 0)
                            {
                                PowerOffTime = fPowerOffTime;
                                fPowerOffTime =
                                    await Sp700Master.GetScreenOffTimeAsync();
                                if (fPowerOffTime != 0)
                                {
                                    ScreenOffTime = fPowerOffTime;
                                }
                            }
                        }
                        else
                        {
                            // Products other than SP210 read the PTSA product, temperature unit
                            // and conductivity unit, each unit code being one-based into its list.
                            if (!ProductId.IsSp210())
                            {
                                SP910PtsaProduct ptsaproduct = await SpModbusRtuSfcMaster.GetPtsaProduct();
                                if (null != ptsaproduct)
                                {
                                    ProductName = ptsaproduct.ProductName;
                                    ProductFactor = ptsaproduct.ProductFactor;
                                }
                                var fTemperatureUnit =
                                    await Sp700Master.GetTemperatureUnit();
                                // Unit code 1 maps to TempUnitList[0]. A code outside the list
                                // raises an exception, which the catch below logs.
                                SelectedTempString = TempUnitList[fTemperatureUnit - 1];
                                var cond = await Sp700Master.GetCondUnit();
                                if (null != cond)
                                {
                                    TdsFactor = cond.TdsFactor;
                                    SelectedConductivityString =
                                        ConductivityUnitList[cond.Form - 1];
                                }
                            }
                            else if ((int)ProductId == 0xEF05)
                            {
                                // This clears and refills the list, then assigns a new instance
                                // so that PropertyChanged fires for CurveList.
                                CurveList.Clear();
                                //增加可用曲线8条
                                for (int i = 0; i < 8; i++)
                                {
                                    // The list holds the curve labels 1..8, while CurveCurIndex
                                    // selects among them starting at 0.
                                    CurveList.Add(i + 1);
                                }
                                CurveList = new List<int>(CurveList);
                                // Reads all eight curves, then loads the one at CurveCurIndex into
                                // Para and into the name and enable properties.
                                await GetBleachParameters();
                            }
                            ushort fPowerOffTime =
                                await Sp700Master.GetPowerOffTimeAsync();
                            if (fPowerOffTime != 0)
                            {
                                PowerOffTime = fPowerOffTime;
                                fPowerOffTime =
                                    await Sp700Master.GetScreenOffTimeAsync();
                                if (fPowerOffTime != 0)
                                {
                                    ScreenOffTime = fPowerOffTime;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            else
            {
                // With no SP700 master, the pickers fall back to their first entries so they are
                // not left without a selection.
                SelectedTempString = TempUnitList[0];
                SelectedConductivityString =
                    ConductivityUnitList[0];
            }
        }

        //当前曲线
        public SP210ColorPara Para = new SP210ColorPara();
        /// <summary>
        /// GetBleachParameters fills this with one entry per CurveList item. It stays null until
        /// then, which _LoadCurCurve treats as nothing to load.
        /// </summary>
        public SP210ColorPara[] SP210Curves;

        /// <summary>
        /// Does nothing before GetBleachParameters has run. Otherwise it takes the cached entry at
        /// CurveCurIndex into Para and shows its name and enable flag. A null entry leaves Para
        /// null and the properties unchanged.
        /// </summary>
        public void _LoadCurCurve()
        {
            if (null == SP210Curves)
                return;

            Para = new SP210ColorPara();
            Para = SP210Curves[CurveCurIndex];
            if (null == Para)
                return;

            CurveName = Para.CurveName;
            CurveEnable = Para.CurveEnable;
        }

        /// <summary>
        /// Reads one colour-curve parameter set per CurveList entry by zero-based index, awaiting
        /// each read before starting the next. It then loads the selected curve.
        /// </summary>
        public async Task GetBleachParameters()
        {
            if (Sp700Master != null)
            {
                SP210Curves = new SP210ColorPara[CurveList.Count];
                for (int i = 0; i < CurveList.Count; i++)
                {
                    SP210Curves[i] = await Sp700Master.SP210GetColorPara(i);
                }
                if (null == SP210Curves)
                {
                    await GetBleachParameters();
                    return;
                }

                _LoadCurCurve();
            }
        }

        /// <summary>
        /// Finds the selected temperature text in TempUnitList and writes its one-based position;
        /// if nothing matches, index 0 is used, so code 1 is written. When a dialog is given,
        /// progress is set to 50 before the write and 100 after it; a null progress is allowed.
        /// </summary>
        public async Task SetTemperatureUnitTaskCore(IProgressDialog progress)
        {
            if (Sp700Master != null)
            {
                int tempIndex = 0;
                for (int i = 0; i < TempUnitList.Count; i++)
                {
                    if (TempUnitList[i] == SelectedTempString)
                    {
                        tempIndex = i;
                        break;
                    }
                }

                if (null != progress)
                {
                    progress.PercentComplete = 50;
                }
                await Sp700Master.SetTemperatureUnit((ushort)(tempIndex + 1));
                if (null != progress)
                {
                    progress.PercentComplete = 100;
                }
            }
        }

        /// <summary>
        /// Only SP600 products get a write. The ppm selection writes 1 to registers 0xB7D3 and
        /// 0xB7FA, and any other selection writes 0. The result alert appears after the dialog
        /// closes whenever a master exists, whatever the product.
        /// </summary>
        public async void SetColorimetryUnitTask()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            if (null != Sp700Master)
            {
                using (var progress =
                    userDialogs.Loading(Resources.Resources.SP700SettingViewModel_Dialog_SetColorUnitLoadingText))
                {
                    if (ProductId.IsSp600())
                    {
                        if (SelectedColorimetryUnitString == Resources.Resources.G_ppm)
                        {
                            // 0xB7D3 is the register StartTab reads back to choose the displayed
                            // unit.
                            await Sp700Master.WriteMultipleRegisters(0xB7D3, 1);
                            await Sp700Master.WriteMultipleRegisters(0xB7FA, 1);
                        }
                        else
                        {
                            await Sp700Master.WriteMultipleRegisters(0xB7D3, 0);
                            await Sp700Master.WriteMultipleRegisters(0xB7FA, 0);
                        }
                    }
                }
                await userDialogs.AlertAsync(Resources.Resources.SP700SettingViewModel_Dialog_SetColorUnitResultText);
            }
        }

        public ReactiveCommand SetCondUnitCommand
        {
            get => _fnSetCondUnit;
            set
            {
                if (Equals(_fnSetCondUnit, value))
                {
                    return;
                }

                _fnSetCondUnit = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Runs the conductivity write under a loading dialog. It reports success when
        /// PercentComplete ends at 100 or below.
        /// </summary>
        private async Task SetCondUnitTask()
        {
            var userDialogs = Mvx.Resolve<IUserDialogs>();
            bool result = false;
            using (var progress = userDialogs.Loading(Resources.Resources.SP700SettingViewModel_Dialog_SetCondUnitLoadingText))
            {
                await SetCondUnitTaskCore(progress);
                result = progress.PercentComplete <= 100;
            }

            await UserDialog.ShowResult(result, Resources.Resources.SP700SettingViewModel_Dialog_SetCondUnitResultText);
        }

        /// <summary>
        /// SP600 products read the full parameter set first and change only Form, TdsFactor, TempCp
        /// and bit 0 of EnableBits, so other fields go back unchanged. That path needs a non-null
        /// progress. Other products send just Form and TdsFactor through SetCondUnit, which
        /// receives the progress dialog.
        /// </summary>
        public async Task SetCondUnitTaskCore(IProgressDialog progress)
        {
            if (Sp700Master != null)
            {
                if (ProductId.IsSp600())
                {
                    var cond = await Sp700Master.SP600GetCondParameters();
                    // If the selection matches no list item, Form keeps the value read from the
                    // device.
                    for (ushort i = 0; i < ConductivityUnitList.Count; i++)
                    {
                        if (ConductivityUnitList[i] ==
                            SelectedConductivityString)
                        {
                            cond.Form = (ushort)(i + 1);
                            break;
                        }
                    }
                    cond.TdsFactor = TdsFactor;
                    // Dividing by 100 undoes the scaling applied in StartTab; for example, 2
                    // becomes 0.02.
                    cond.TempCp = CondTempCompensating / 100;

                    if (EnableUserTdsBit)
                    {
                        //设置bit0位
                        cond.EnableBits = (ushort)(cond.EnableBits | 0x01);
                    }
                    else
                    {
                        // Clears only bit 0; for example, 0x0003 becomes 0x0002.
                        cond.EnableBits = (ushort)(cond.EnableBits & ~0x01);
                    }
                    // Above 100 marks a failed write, as SetCondUnit does.
                    progress.PercentComplete = await Sp700Master.SP600SetCondParameter(cond) ? 100 : 101;

                }
                else
                {
                    // On this path an unmatched selection falls back to index 0, so Form 1 is
                    // sent.
                    int j = 0;
                    for (int i = 0; i < ConductivityUnitList.Count; i++)
                    {
                        if (ConductivityUnitList[i] ==
                            SelectedConductivityString)
                        {
                            j = i;
                            break;
                        }
                    }

                    await Sp700Master.SetCondUnit(new ConductivityUnit()
                    {
                        Form = (ushort)(j + 1),
                        TdsFactor = TdsFactor
                    }, progress);
                }

            }
        }

        public ReactiveCommand SetAllUnitCommand
        {
            get => _fnSetAllUnit;
            set
            {
                if (Equals(_fnSetAllUnit, value))
                {
                    return;
                }

                _fnSetAllUnit = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Validates before any write. TdsFactor must lie strictly between 0.124 and 5.1, and
        /// CondTempCompensating strictly between -0.1 and 10. The first failing check shows its
        /// range error and nothing is sent. Only the conductivity write runs here, and only when
        /// _condUnitChanged is set.
        /// </summary>
        private async Task SetAllUnitTask()
        {
            var userDialog = Mvx.IoCProvider.Resolve<IUserDialogs>();
            // Example: 0.124 and 5.1 are rejected, while 0.125 and 5.0 pass.
            if (TdsFactor <= 0.124 || TdsFactor >= 5.1)
            {
                await UserDialog.ShowResult(false, Resources.Resources.G_UserTdsRatioSetting, null,
                    Resources.Resources.G_Setting_Conductivity_Msg_Range_Err);
            }
            else if (CondTempCompensating <= -0.1 || CondTempCompensating >= 10)
            {
                await UserDialog.ShowResult(false, Resources.Resources.G_CondTempCompSetting, null,
                    Resources.Resources.G_Setting_Conductivity_Msg_Range_Err1);
            }
            else
            {
                bool result = false;
                using (var progress = userDialog.Loading(Resources.Resources.G_ParametterSetting))
                {
                    if (_condUnitChanged && progress.PercentComplete <= 100)
                    {
                        await SetCondUnitTaskCore(progress);
                    }

                    // A PercentComplete above 100 means SetCondUnitTaskCore reported a failed
                    // write.
                    result = progress.PercentComplete <= 100;
                }
                await UserDialog.ShowResult(result, Resources.Resources.G_ParametterSetting);
            }
        }
    }
}
