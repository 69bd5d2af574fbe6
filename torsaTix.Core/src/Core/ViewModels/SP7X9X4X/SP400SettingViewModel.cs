/*
 * A settings page view model for SP400-family meters that works out from the hardware version and
 * product ID which settings apply, reads them from the device over Modbus when the tab opens, and
 * writes back temperature unit, screen/power off times and fluorescein name and factor.
 * checkPlatform runs in the constructor and again at the start of StartTab. It sets the platform
 * flags, which decide both the visibility properties the view binds to and which register reads
 * StartTab performs. Each write command wraps a Core method in a loading dialog and then shows a
 * result dialog, with the Core method moving the dialog's progress to 50 and then 100 around the
 * device call.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Modbus.Utility;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Shared;

namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class SP400SettingViewModel : PtsaXFViewModel
    {
        /// <summary>
        /// These `as` casts give null whenever the shared master is a different model type, so
        /// callers either null-check them or depend on the product ID to know which one is live.
        /// </summary>
        protected SP400ModbusRtuMaster Sp400Master => SpModbusRtuSfcMaster as SP400ModbusRtuMaster;
        protected SP350ModbusRtuMaster Sp350Master => SpModbusRtuSfcMaster as SP350ModbusRtuMaster;
        protected SP380ModbusRtuMaster Sp380Master => SpModbusRtuSfcMaster as SP380ModbusRtuMaster;

        public ReactiveCommand SetSysOffTimeCommand
        {
            get => _SetSysOffTimeCommand;
            set
            {
                if (Equals(_SetSysOffTimeCommand, value)) return;
                _SetSysOffTimeCommand = value;
                RaisePropertyChanged();
            }
        }

        public SP400SettingViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param) : base(rtuDevice, param)
        {
            Header = Resources.Resources.SP400SettingViewModel_Header;
            SetTemperatureUnitCommand = ReactiveCommand.CreateFromTask(SetTemperatureUnitTask);
            SetSysOffTimeCommand = ReactiveCommand.CreateFromTask(SetSysOffTime);
            // The TDS factor is shown for every product except Sp400PVB and the SP380, SP350 and
            // SP395 families. checkPlatform can hide it again later for SP350 on the old platform
            // and for the DS models.
            if (ProductId == Model.ProductId.Sp400PVB ||
                ProductId.IsSp380() || ProductId.IsSp350() || ProductId.IsSp395())
            {
                TdsFactorVisible = false;
            }
            else
            {
                TdsFactorVisible = true;
            }

            // These start as old-platform defaults, and checkPlatform then overwrites them from
            // HardVersion as the constructor's last step.
            isNewSP710Platform = false;
            isOldSP400Platform = true;
            isNewSP380 = false;
            isOldSP400 = true;
            SetFluoresceinCommand = ReactiveCommand.CreateFromTask(SetFluoresceinTask);
            // WhenAnyValue also emits the current value when it subscribes, so _tempUnitChanged is
            // already true once construction finishes, not only after the user picks a unit.
            this.WhenAnyValue(x => x.SelectedTempString)
                .Subscribe(temp =>
            {
                _tempUnitChanged = true;
            });
            checkPlatform();
        }
        public bool TdsFactorVisible
        {
            get => _TdsFactorVisible;
            set
            {
                if (_TdsFactorVisible == value) return;
                _TdsFactorVisible = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 是否为新平台
        /// </summary>
        public bool isNewSP710Platform
        {
            get => _isNewSP710Platform;
            set
            {
                if (_isNewSP710Platform == value) return;
                _isNewSP710Platform = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 是否为旧平台
        /// </summary>
        public bool isOldSP400Platform
        {
            get => _isOldSP400Platform;
            set
            {
                if (_isOldSP400Platform == value) return;
                _isOldSP400Platform = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 是否显示PTSA 设置相关运动
        /// </summary>
        public bool isPtsaSettingVisible
        {
            get => _isPtsaSettingVisible;
            set
            {
                if (_isPtsaSettingVisible == value) return;
                _isPtsaSettingVisible = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 是否显示温度相关内容
        /// </summary>
        public bool isTempertureVisible
        {
            get => _isTempertureVisible;
            set
            {
                if (_isTempertureVisible == value) return;
                _isTempertureVisible = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 是否是新平台380
        /// </summary>
        public bool isNewSP380
        {
            get => _isNewSP380;
            set
            {
                if (_isNewSP380 == value) return;
                _isNewSP380 = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// 是否是旧平台400
        /// </summary>
        public bool isOldSP400
        {
            get { return _isOldSP400; }
            set
            {
                if (_isOldSP400 == value) return;
                _isOldSP400 = value;
                RaisePropertyChanged();
            }
        }

        public ReactiveCommand SetTemperatureUnitCommand
        {
            get { return _SetTemperatureUnitCommand; }
            set
            {
                if (Equals(_SetTemperatureUnitCommand, value)) return;
                _SetTemperatureUnitCommand = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is read from the device in StartTab only on the new platform and only when nonzero;
        /// SetSysOffTime writes it back.
        /// </summary>
        public ushort PowerOffTime
        {
            get { return _PowerOffTime; }
            set
            {
                if (_PowerOffTime == value) return;
                _PowerOffTime = value;
                RaisePropertyChanged();
            }
        }

        public ushort ScreenOffTime
        {
            get { return _ScreenOffTime; }
            set
            {
                if (_ScreenOffTime == value) return;
                _ScreenOffTime = value;
                RaisePropertyChanged();
            }
        }

        public bool EnableUserPtsaSettingVisible
        {
            get
            {
                return _EnableUserPtsaSettingVisible;
            }
            set
            {
                if (_EnableUserPtsaSettingVisible == value) return;
                _EnableUserPtsaSettingVisible = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Writes only happen when the master is an SP700ModbusRtuMaster. With any other master
        /// nothing is sent, yet the result dialog is still shown.
        /// </summary>
        public async Task SetSysOffTime()
        {
            // 230新增支持SC,OFF时间的设置;
            var master = SpModbusRtuSfcMaster as SP700ModbusRtuMaster;

            var dlg = MvvmCross.Mvx.Resolve<IUserDialogs>();
            bool success = false;
            using (var progress = dlg.Loading(Resources.Resources.SP400SettingViewModel_Dialog_SetOffTimeLoadingText))
            {
                if (master != null)
                {
                    // The screen-off time is written first and the power-off time second, each
                    // awaited, so the second write starts only after the first completes.
                    await master.SetScreenOffTimeAsync(ScreenOffTime);
                    await master.SetPowerOffTimeAsync(PowerOffTime);
                }
                success = (progress.PercentComplete <= 100);
            }
            await UserDialog.ShowResult(success, Resources.Resources.SP400SettingViewModel_Dialog_SetOffTimeResultText);

        }

        /// <summary>
        /// The list position is tied to the device's temperature unit code: position i corresponds
        /// to code i + 1, both when reading in StartTab and when writing in
        /// SetTemperatureUnitTaskCore.
        /// </summary>
        public ObservableCollection<string> TempUnitList
        {
            get { return _TempUnitList; }
            set
            {
                if (Equals(_TempUnitList, value)) return;
                _TempUnitList = value;
                RaisePropertyChanged();
            }
        }

        public string SelectedTempString
        {
            get { return _SelectedTempString; }
            set
            {
                if (String.Equals(_SelectedTempString, value, StringComparison.Ordinal)) return;
                _SelectedTempString = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Classifies the device as the old SP400 platform or the new SP710 platform from
        /// HardVersion, then sets the visibility flags, and finally applies product-specific
        /// overrides in order, so later checks win.
        /// </summary>
        public void checkPlatform()
        {
            // A missing or empty version counts as the old platform. Only the platform flags and
            // isOldSP400 are updated here, so the visibility flags keep whatever values they had
            // before.
            if (HardVersion == null || HardVersion == "")
            {
                isOldSP400Platform = true;
                isNewSP710Platform = !isOldSP400Platform;
                isOldSP400 = ProductId.IsSp400();
                return;
            }
            // Example: "Bluetoothv1.6" loses "Bluetooth", then its "v", leaving "1.6", which
            // parses as 1.6 > 1.5 and so counts as the new platform. "v1.5" gives 1.5, which is
            // not above 1.5 and so stays old.
            var curVersion = HardVersion;
            if (curVersion.StartsWith("Bluetooth"))
            {
                curVersion = curVersion.Replace("Bluetooth", "");
            }
            curVersion = curVersion.Replace("v", "");
            double curValue = 0;
            // If TryParse fails, curValue becomes 0, which classifies the device as the old
            // platform.
            double.TryParse(curVersion, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out curValue);
            var newPlatform = curValue > 1.5;
            isOldSP400Platform = !newPlatform;
            isNewSP710Platform = !isOldSP400Platform;
            isPtsaSettingVisible = isNewSP710Platform;
            isTempertureVisible = isOldSP400Platform;
            // On the new platform isOldSP400 is always cleared, while isNewSP380 is set only here.
            // On the old platform isNewSP380 is left as it was.
            if (isNewSP710Platform == true)
            {
                isNewSP380 = ProductId.IsSp380();
                isOldSP400 = false;
            }
            else
            {
                isOldSP400 = ProductId.IsSp400();
            }
            // SP350 on the old platform is the exception that shows the PTSA settings, enables the
            // user PTSA section, and hides the temperature and TDS items.
            if (isOldSP400Platform && ProductId.IsSp350())
            {
                isPtsaSettingVisible = true;
                EnableUserPtsaSettingVisible = true;
                isTempertureVisible = false;
                TdsFactorVisible = false;
            }
            //add Sp4XX_DS Sp4XXA_DS Sp285_DS隐藏电导因数
            if (ProductId == ProductId.Sp4XXDS || ProductId == ProductId.Sp285DS || ProductId == ProductId.Sp4XXADS)
            {
                TdsFactorVisible = false;
                isPtsaSettingVisible = false;
            }
            // This runs after the DS check above, so for Sp285PH the PTSA settings stay hidden
            // even if an earlier branch turned them on.
            if (ProductId == ProductId.Sp285PH)
            {
                isPtsaSettingVisible = false;
            }
        }

        /// <summary>
        /// Re-runs checkPlatform so the flags reflect the current HardVersion, then reads the
        /// device values inside a loading dialog. Each early return still leaves the using block,
        /// so the dialog is closed.
        /// </summary>
        public override async Task StartTab()
        {
            checkPlatform();
            var dlg = MvvmCross.Mvx.Resolve<IUserDialogs>();
            using (dlg.Loading(Resources.Resources.SP400SettingViewModel_Dialog_StartTabLoadingText))
            {
                var master = SpModbusRtuSfcMaster as SP700ModbusRtuMaster;
                if (master != null)
                {
                    if (isOldSP400Platform == true)
                    {
                        if (ProductId.IsSp400())
                        {
                            // The device reports a 1-based unit code. For example, code 2 selects
                            // TempUnitList[1]. Any code outside 1..Count throws here.
                            var unit = await Sp400Master.GetTemperatureUnit();
                            SelectedTempString = TempUnitList[unit - 1];
                        }

                        if (ProductId.IsSp350())
                        {
                            //连接 SP350获取产品因子以及名称 代替GetPTSA342
                            // 先获取专用通道密钥,然后再读其他寄存器；
                            var data = await master.ReadMultipleRegisters(0xA842, 1);
                            // The compare only sets EnableUserPtsaSetting. The factor and name
                            // reads in the block below run whatever the register holds.
                            EnableUserPtsaSetting = (data[0] == 0xA55A);
                            {
                                var data1 = await master.ReadMultipleFloats(0xA848, 1);
                                ProductFactor = data1[0];
                                // Five registers give the ASCII bytes that are copied into the
                                // ten-character buffer and then turned into ProductName.
                                var data2 = await master.ReadMultipleRegisters(0xA843, 5);
                                byte[] byt = ModbusUtility.GetAsciiBytes(data2, 0, 5);
                                Char[] chs = new char[10];
                                for (int i = 0; i < byt.Length; i++)
                                {
                                    chs[i] = (char)byt[i];
                                }
                                ProductName = ModbusUtility.ConvertCharToString(chs);
                            }
                            // The SP350 path ends here, so the off-time and fluorescein reads
                            // below never run for it.
                            return;
                        }
                    }
                    else
                    {
                        if (ProductId == ProductId.Sp400PVB)
                        {
                            // Sp400PVB reads its PTSA name and factor through the SP380 master's
                            // call rather than GetPtsaProduct. A null result ends StartTab before
                            // the off times are read.
                            var data = await Sp380Master.SP380PGetPtsaPara();
                            if (data == null)
                            {
                                return;
                            }
                            ProductName = data.sName;
                            ProductFactor = data.Factor;
                        }
                        else
                        {
                            var data = await master.GetPtsaProduct();
                            if (data == null)
                            {
                                return;
                            }
                            ProductName = data.ProductName;
                            ProductFactor = data.ProductFactor;
                        }
                        // A power-off time of 0 is treated as not available: PowerOffTime keeps
                        // its value and the screen-off time is not requested at all.
                        var data1 = await master.GetPowerOffTimeAsync();
                        if (data1 != 0)
                        {
                            PowerOffTime = data1;
                            data1 = await master.GetScreenOffTimeAsync();
                            if (data1 != 0)
                            {
                                //230版本新增读取并显示se的SC,OFF时间
                                ScreenOffTime = data1;
                            }
                        }

                        //230 版本新增获取系统参数时获取是否为380P 并读取Fluo名称和因子

                        if (isNewSP380)
                        {
                            //230 新增 如果是380P 且不是旧平台需要需要获取Fluo名称和因子
                            //获取Fluo因子

                            var ret = await master.Get710FluoresceinParameters();
                            FluoresceinProductName = ModbusUtility.ConvertCharToString(ret.Name);
                            FluoresceinProductFactor = ret.Ratio;
                        }
                    }
                }
                else
                {
                    // Without an SP700-compatible master nothing is read, and the first
                    // temperature unit is simply selected.
                    SelectedTempString = TempUnitList[0];
                }
            }
        }

        /// <summary>
        /// Only the old platform changes the temperature unit. On the new platform the command
        /// finishes without any dialog or device write.
        /// </summary>
        private async Task SetTemperatureUnitTask()
        {
            //温度切换要考虑新旧平台，230版本修改为旧平台执行切换温度功能
            if (isOldSP400Platform == true)
            {
                var dlg = MvvmCross.Mvx.IoCProvider.Resolve<IUserDialogs>();
                var success = false;
                using (var progress = dlg.Loading(Resources.Resources.SP400SettingViewModel_Dialog_SetTempUnitLoadingText))
                {
                    try
                    {
                        await SetTemperatureUnitTaskCore(progress);
                        success = (progress.PercentComplete <= 100);
                    }
                    catch (Exception)
                    {
                        // The master has logged the failed write; success stays false.
                    }
                }

                await UserDialog.ShowResult(success, Resources.Resources.SP400SettingViewModel_Dialog_SetTempUnitResultText);
            }
        }
        public async Task SetTemperatureUnitTaskCore(IProgressDialog progress)
        {
            if (Sp400Master != null)
            {
                // If SelectedTempString matches no entry, index stays 0 and unit code 1 is
                // written. Picking the second entry writes code 2.
                var index = 0;
                for (int i = 0; i < TempUnitList.Count; i++)
                {
                    if (TempUnitList[i] == SelectedTempString)
                    {
                        index = i;
                        break;
                    }
                }

                if (progress != null)
                {
                    progress.PercentComplete = 50;
                } 
                // Does nothing when the master is not an SP400ModbusRtuMaster, and the progress
                // then stays where the caller left it.
                await Sp400Master.SetTemperatureUnit((ushort)(index + 1));

                if (progress != null)
                {
                    progress.PercentComplete = 100;
                }
            }
        }

        #region Fluo

        public float FluoresceinProductFactor
        {
            get { return _FluoresceinProductFactor; }
            set
            {
                if (_FluoresceinProductFactor == value) return;
                _FluoresceinProductFactor = value;
                RaisePropertyChanged();
            }
        }
        public string FluoresceinProductName
        {
            get { return _FluoresceinProductName; }
            set
            {
                if (String.Equals(_FluoresceinProductName, value, StringComparison.Ordinal)) return;
                _FluoresceinProductName = value;
                RaisePropertyChanged();
            }
        }

        public async Task SetFluoresceinTaskCore(IProgressDialog progress)
        {
            if (progress != null)
            {
                progress.PercentComplete = 50;
            }
            // The name is converted to a 16-character buffer before it is sent together with the
            // factor. The master is cast to SP380ModbusRtuMaster directly here, without a null
            // check.
            await (SpModbusRtuSfcMaster as SP380ModbusRtuMaster).Set710FluoresceinNameAndRatio(ModbusUtility.ConvertStringToChar(FluoresceinProductName, 16), FluoresceinProductFactor);
            if (progress != null)
            {
                progress.PercentComplete = 100;
            }
        }

        public ReactiveCommand SetFluoresceinCommand
        {
            get
            {
                return _SetFluoresceinCommand;
            }
            set
            {
                if (Equals(_SetFluoresceinCommand, value)) return;
                _SetFluoresceinCommand = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Unlike SetTemperatureUnitTask, this has no platform check and catches no exception, so a
        /// failing write escapes the command before the result dialog appears.
        /// </summary>
        private async Task SetFluoresceinTask()
        {
            var dlg = MvvmCross.Mvx.Resolve<IUserDialogs>();
            var success = false;
            using (var progress = dlg.Loading(Resources.Resources.SP400SettingViewModel_Dialog_SetFluoresceinLoadingText))
            {
                await SetFluoresceinTaskCore(progress);
                success = (progress.PercentComplete <= 100);
            }
            await UserDialog.ShowResult(success, Resources.Resources.SP400SettingViewModel_Dialog_SetFluoresceinResultText);
        }
        /// <summary>
        /// Set by the SelectedTempString subscription in the constructor and never cleared in this
        /// class.
        /// </summary>
        protected bool _tempUnitChanged;

        private ReactiveCommand _SetSysOffTimeCommand;
        private bool _TdsFactorVisible;
        private bool _isNewSP710Platform;
        private bool _isOldSP400Platform;
        private bool _isPtsaSettingVisible;
        private bool _isTempertureVisible;

        private bool _isNewSP380;
        private bool _isOldSP400;
        private ReactiveCommand _SetTemperatureUnitCommand;
        private ushort _PowerOffTime;
        private ushort _ScreenOffTime;
        private bool _EnableUserPtsaSettingVisible;
        /// <summary>
        /// Built once from two localized resource strings. The order of these entries decides the
        /// device unit codes 1 and 2.
        /// </summary>
        private ObservableCollection<string> _TempUnitList = new ObservableCollection<string>
        {
            Resources.Resources.SP400SettingViewModel_TempUnit1,
            Resources.Resources.SP400SettingViewModel_TempUnit2
        };
        private string _SelectedTempString;
        private float _FluoresceinProductFactor;
        private string _FluoresceinProductName;

        private ReactiveCommand _SetFluoresceinCommand;
        #endregion
    }
}
