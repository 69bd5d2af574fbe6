/*
 * Backs a settings tab for a corrosion probe that is reached over Modbus. StartTab reads the
 * sample interval, coefficient, 20 mA scales and smoothing factors from the device, then picks the
 * matching alloy. It uses the locally stored alloy name if there is one, otherwise it looks up the
 * factor. Choosing an alloy refills the factor and the scale fields from parallel lookup tables.
 * SetCommand checks the edited text fields, writes them to the device in a fixed order and stores
 * the alloy name. The command stays disabled while PasswordVM reports a password.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Core.Resources;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.Level;
using torsaTix.Modbus;
using torsaTix.Model;
using torsaTix.Sqlite;

namespace torsaTix.Shared.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class CorrosionSettingViewModel : ModbusDeviceTabViewModel
    {
        /// <summary>
        /// 设置密码ViewModel
        /// </summary>
        private PasswordVM passwordVM;

        /// <summary>
        /// Set once in the constructor; SetCommand's can-execute and MultipleEnableFactor both
        /// follow its HasPassword value.
        /// </summary>
        public PasswordVM PasswordVM
        {
            get { return passwordVM; }
            set
            {
                if (Equals(passwordVM, value)) return;
                passwordVM = value;
                RaisePropertyChanged(() => PasswordVM);
            }
        }

        /// <summary>
        /// Null when the base master is not a CorrosionModbusRtuMaster; StartTab and SetAsync then
        /// return without doing anything.
        /// </summary>
        protected CorrosionModbusRtuMaster CorrosionMaster => ModbusRtuMaster as CorrosionModbusRtuMaster;

        private string[] readingIntervals;
        private ushort[] readingIntervalValues;
        private string selectedReadingInterval;
        private bool enableInterval;

        private string sampleInterval;

        /// <summary>
        /// 合金系数
        /// </summary>
        private string[] alloies;
        /// <summary>
        /// Parallel to alloies by index, as are the two default scale arrays; selectedAlloy indexes
        /// all four.
        /// </summary>
        private float[] factors;

        /// <summary>
        /// 通用腐蚀量程
        /// </summary>
        private float[] defaultGeneralCorroScale;

        /// <summary>
        /// 局部腐蚀量程
        /// </summary>
        private float[] defaultLocalizedCorroScal;
        /// <summary>
        /// Index into Alloies, Factors and both scale tables; starts at 0.
        /// </summary>
        private int selectedAlloy;

        /// <summary>
        /// 当前合金系数
        /// </summary>
        private string selectedAlloyString;

        /// <summary>
        /// 系数
        /// </summary>
        private string factorString;
        /// <summary>
        /// ReadOnlyFactor and EnableFactor are set as a pair by the alloy subscription;
        /// MultipleEnableFactor is EnableFactor forced off while a password exists.
        /// </summary>
        private bool readOnlyFactor;
        private bool enableFactor;
        private bool multipleEnableFactor;

        private string corrosion20mAString;

        private string pitting20mAString;
        /// <summary>
        /// Both visibility flags start true; only ProductId 51006 turns them off.
        /// </summary>
        private bool corrosion20mAVisible = true;
        private bool pitting20mAVisible = true;
        private string smooth1String;
        private string smooth2String;

        /// <summary>
        /// 设置
        /// </summary>
        private ReactiveCommand setCommand;

        /// <summary>
        /// Stays false until StartTab has read every value, so alloy changes made while loading
        /// raise no alert.
        /// </summary>
        private bool IsPageStartupCompleted;
        private MvxAsyncCommand setPasswordCommand;

        /// <summary>
        /// Builds the lookup tables before the subscriptions, because the SelectedAlloy
        /// subscription runs at once and indexes them.
        /// </summary>
        public CorrosionSettingViewModel(ProbeModbusMaster master, DevicePageParameter param) : base(master, param)
        {
            this.Header = Resources.SP400SettingViewModel_Header;
            // For this product id the two 20 mA fields are hidden; their values are still read and
            // written like any other.
            if ((int)ProductId == 51006)
            {
                this.Corrosion20mAVisible = false;
                this.Pitting20mAVisible = false;
            }

            // Holds 24 names, with resource 8 moved to the end; that last index is the entry whose
            // factor the user types by hand.
            Alloies = new[]
            {
                Resources.CorrosionSettingViewModel_Alloies_1,
                Resources.CorrosionSettingViewModel_Alloies_2,
                Resources.CorrosionSettingViewModel_Alloies_3,
                Resources.CorrosionSettingViewModel_Alloies_4,
                Resources.CorrosionSettingViewModel_Alloies_5,
                Resources.CorrosionSettingViewModel_Alloies_6,
                Resources.CorrosionSettingViewModel_Alloies_7,
                Resources.CorrosionSettingViewModel_Alloies_9,
                Resources.CorrosionSettingViewModel_Alloies_10,
                Resources.CorrosionSettingViewModel_Alloies_11,
                Resources.CorrosionSettingViewModel_Alloies_12,
                Resources.CorrosionSettingViewModel_Alloies_13,
                Resources.CorrosionSettingViewModel_Alloies_14,
                Resources.CorrosionSettingViewModel_Alloies_15,
                Resources.CorrosionSettingViewModel_Alloies_16,
                Resources.CorrosionSettingViewModel_Alloies_17,
                Resources.CorrosionSettingViewModel_Alloies_18,
                Resources.CorrosionSettingViewModel_Alloies_19,
                Resources.CorrosionSettingViewModel_Alloies_20,
                Resources.CorrosionSettingViewModel_Alloies_21,
                Resources.CorrosionSettingViewModel_Alloies_22,
                Resources.CorrosionSettingViewModel_Alloies_23,
                Resources.CorrosionSettingViewModel_Alloies_24,
                Resources.CorrosionSettingViewModel_Alloies_8
            };
            // Each of these 24 factors belongs to the alloy at the same index; several repeat
            // (0.94 at 0, 1 and 22), which matters for the reverse lookup in StartTab.
            Factors = new[] { 0.94f, 0.94f, 2, 1.67f, 1, 0.89f, 1.8f, 0.86f, 1.5f, 1.62f, 1.48f, 1.68f, 1, 1, 1, 1, 0.89f, 0.9f, 0.9f, 0.9f, 0.9f, 2.57f, 0.94f, 1 };
            // Default corrosion scale per alloy, in step with Alloies; ProductId 51021 multiplies
            // it by 5 when it is applied.
            DefaultGeneralCorroScale = new float[] { 10, 10, 1, 1, 10, 0.5f, 1, 10, 1, 1, 1, 1, 10, 10, 10, 10, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 10, 10 };
            // Default pitting scale per alloy, in step with Alloies.
            DefaultLocalizedCorroScal = new float[] { 100, 100, 10, 10, 100, 10, 10, 100, 10, 10, 10, 10, 100, 100, 100, 100, 10, 10, 10, 10, 10, 1, 100, 100 };

            ReadOnlyFactor = true;
            EnableFactor = false;
            Corrosion20mAString = "5.000";
            Pitting20mAString = "120.00";

            // Must exist before SetCommand is built, since its can-execute observes
            // PasswordVM.HasPassword.
            PasswordVM = new PasswordVM(master, ProductId);
            // Executable only while HasPassword is false.
            SetCommand = ReactiveCommand.CreateFromTask(SetAsync, this.WhenAnyValue(x => x.PasswordVM.HasPassword).Select(has => !has));
            // Exceptions escaping SetAsync are only logged; SetAsync itself catches its errors and
            // shows them in a dialog.
            SetCommand.ThrownExceptions.Subscribe(e => LogUtil.Info(e.ToString()));

            // WhenAnyValue emits the current value on subscription, so this runs right away with
            // index 0 and fills FactorString and both scale strings from row 0.
            this.WhenAnyValue(x => x.SelectedAlloy).Subscribe((sel) =>
            {
                // 用户选择其他选项时， 系数跟着改变
                if (sel == Alloies.Length - 1)
                {
                    // The last entry leaves FactorString as it is and unlocks it, so a device
                    // value that matched no table entry survives.
                    ReadOnlyFactor = false;
                    EnableFactor = true;
                }
                else
                {
                    // Any other out-of-range index skips the factor update.
                    if (sel >= 0 && sel < Alloies.Length - 1)
                    {
                        // Example: index 2 gives FactorString "2" and locks the field.
                        FactorString = Factors[sel].ToString();
                        ReadOnlyFactor = true;
                        EnableFactor = false;
                    }
                }

                // 合金系数改变时， 刷新腐蚀和点蚀的量程。 因为CD600
                Corrosion20mAString = (int)this.ProductId == 51021 ? (DefaultGeneralCorroScale[sel] * 5).ToString() : DefaultGeneralCorroScale[sel].ToString();
                // Example: index 2 gives a corrosion scale "1", or "5" for ProductId 51021, and a
                // pitting scale "10"; the last index gives "10" (or "50") and "100".
                Pitting20mAString = DefaultLocalizedCorroScal[sel].ToString();

                // 页面加载过程中也会触发， 判断	IsPageStartupCompleted 是否完成
                if (IsPageStartupCompleted)
                    Task.Run(() => MvvmCross.Mvx.Resolve<IUserDialogs>().AlertAsync(Resources.AlloyFactorChangedMsg));
            });

            // Keeps the picker text and the index in step; text not found in Alloies, including
            // the initial null, is ignored.
            this.WhenAnyValue(x => x.SelectedAlloyString)
                .Subscribe((selString) =>
                {
                    int index = System.Array.IndexOf(Alloies, selString);
                    if (index != -1)
                        SelectedAlloy = index;
                });

            // Example: no password and EnableFactor true gives true; any password gives false
            // whatever EnableFactor is.
            this.WhenAnyValue(x => x.PasswordVM.HasPassword, y => y.EnableFactor)
                .Subscribe(t =>
                {
                    if (t.Item1) MultipleEnableFactor = false;
                    else MultipleEnableFactor = t.Item2;
                });

            SetPasswordCommand = new MvxAsyncCommand(SetPasswordTask);
        }

        /// <summary>
        /// Equals on arrays compares references, so assigning a new array with the same contents
        /// still raises a change notification.
        /// </summary>
        public string[] ReadingIntervals
        {
            get { return readingIntervals; }
            set
            {
                if (Equals(ReadingIntervals, value)) return;
                readingIntervals = value;
                RaisePropertyChanged(() => ReadingIntervals);
            }
        }

        public ushort[] ReadingIntervalValues
        {
            get { return readingIntervalValues; }
            set
            {
                if (Equals(ReadingIntervalValues, value)) return;
                readingIntervalValues = value;
                RaisePropertyChanged(() => ReadingIntervalValues);
            }
        }

        public string SelectedReadingInterval
        {
            get { return selectedReadingInterval; }
            set
            {
                if (string.Equals(selectedReadingInterval, value)) return;
                selectedReadingInterval = value;
                RaisePropertyChanged(() => SelectedReadingInterval);
            }
        }

        public bool EnableInterval
        {
            get { return enableInterval; }
            set
            {
                if (enableInterval == value) return;
                enableInterval = value;
                RaisePropertyChanged(() => EnableInterval);
            }
        }

        public string SampleInterval
        {
            get { return sampleInterval; }
            set
            {
                if (string.Equals(sampleInterval, value)) return;
                sampleInterval = value;
                RaisePropertyChanged(() => SampleInterval);
            }
        }

        /// <summary>
        /// 典型合金系数
        /// </summary>
        public string[] Alloies
        {
            get { return alloies; }
            set
            {
                if (Equals(Alloies, value)) return;
                alloies = value;
                RaisePropertyChanged(() => Alloies);
            }
        }

        /// <summary>
        /// 合金对应的系数值
        /// </summary>
        public float[] Factors
        {
            get => factors;
            set
            {
                if (Equals(Factors, value)) return;
                factors = value;
                RaisePropertyChanged(() => Factors);
            }
        }

        /// <summary>
        /// 默认的通用腐蚀量程
        /// </summary>
        public float[] DefaultGeneralCorroScale
        {
            get { return defaultGeneralCorroScale; }

            set
            {
                if (Equals(DefaultGeneralCorroScale, value)) return;
                defaultGeneralCorroScale = value;
                RaisePropertyChanged(() => DefaultGeneralCorroScale);
            }
        }

        /// <summary>
        /// 默认的局部腐蚀量程
        /// </summary>
        public float[] DefaultLocalizedCorroScal
        {
            get { return defaultLocalizedCorroScal; }

            set
            {
                if (object.Equals(DefaultLocalizedCorroScal, value)) return;
                defaultLocalizedCorroScal = value;
                RaisePropertyChanged(() => DefaultLocalizedCorroScal);
            }
        }

        /// <summary>
        /// Setting this drives the alloy subscription, which overwrites the factor and scale
        /// fields.
        /// </summary>
        public int SelectedAlloy
        {
            get { return selectedAlloy; }
            set
            {
                if (selectedAlloy == value) return;
                selectedAlloy = value;
                RaisePropertyChanged(() => SelectedAlloy);
            }
        }

        public string SelectedAlloyString
        {
            get { return selectedAlloyString; }
            set
            {
                if (string.Equals(selectedAlloyString, value)) return;
                selectedAlloyString = value;
                RaisePropertyChanged(() => SelectedAlloyString);
            }
        }

        public string FactorString
        {
            get { return factorString; }
            set
            {
                if (string.Equals(factorString, value)) return;
                factorString = value;
                RaisePropertyChanged(() => FactorString);
            }
        }

        /// <summary>
        /// 系数只读权限控制
        /// </summary>
        public bool ReadOnlyFactor
        {
            get => readOnlyFactor;
            set
            {
                if (readOnlyFactor != value)
                {
                    readOnlyFactor = value;
                    RaisePropertyChanged(() => ReadOnlyFactor);
                }
            }
        }

        /// <summary>
        /// 系数可用 权限控制
        /// </summary>
        public bool EnableFactor
        {
            get => enableFactor;
            set
            {
                if (enableFactor != value)
                {
                    enableFactor = value;
                    RaisePropertyChanged(() => EnableFactor);
                }
            }
        }

        public bool MultipleEnableFactor
        {
            get => multipleEnableFactor;
            set
            {
                if (multipleEnableFactor != value)
                {
                    multipleEnableFactor = value;
                    RaisePropertyChanged(() => MultipleEnableFactor);
                }
            }
        }

        public string Corrosion20mAString
        {
            get { return corrosion20mAString; }
            set
            {
                if (string.Equals(corrosion20mAString, value)) return;
                corrosion20mAString = value;
                RaisePropertyChanged(() => Corrosion20mAString);
            }
        }

        public string Pitting20mAString
        {
            get { return pitting20mAString; }
            set
            {
                if (string.Equals(pitting20mAString, value)) return;
                pitting20mAString = value;
                RaisePropertyChanged(() => Pitting20mAString);
            }
        }

        public bool Corrosion20mAVisible
        {
            get { return corrosion20mAVisible; }
            set
            {
                if (corrosion20mAVisible == value) return;
                corrosion20mAVisible = value;
                RaisePropertyChanged(() => Corrosion20mAVisible);
            }
        }
        public bool Pitting20mAVisible
        {
            get { return pitting20mAVisible; }
            set
            {
                if (pitting20mAVisible == value) return;
                pitting20mAVisible = value;
                RaisePropertyChanged(() => Pitting20mAVisible);
            }
        }

        public string Smooth1String
        {
            get { return smooth1String; }
            set
            {
                if (string.Equals(smooth1String, value)) return;
                smooth1String = value;
                RaisePropertyChanged(() => Smooth1String);
            }
        }

        public string Smooth2String
        {
            get { return smooth2String; }
            set
            {
                if (string.Equals(smooth2String, value)) return;
                smooth2String = value;
                RaisePropertyChanged(() => Smooth2String);
            }
        }

        /// <summary>
        /// 设置命令
        /// </summary>
        public ReactiveCommand SetCommand
        {
            get { return setCommand; }
            protected set
            {
                if (Equals(setCommand, value)) return;
                setCommand = value;
                RaisePropertyChanged(() => SetCommand);
            }
        }

        /// <summary>
        /// 设置密码
        /// </summary>
        public MvxAsyncCommand SetPasswordCommand
        {
            get { return setPasswordCommand; }
            set
            {
                if (Equals(setPasswordCommand, value)) return;
                setPasswordCommand = value;
                RaisePropertyChanged(() => SetPasswordCommand);
            }
        }

        /// <summary>
        /// Reads the device in a fixed order inside one try block; a failure at any read logs the
        /// error and leaves IsPageStartupCompleted false.
        /// </summary>
        public override async Task StartTab()
        {
            if (CorrosionMaster == null) return;

            // Runs only when the master has the corrosion type.
            await base.StartTab();
            try
            {
                var sampleInterval = await CorrosionMaster.GetSampleInterval();
                SampleInterval = sampleInterval.ToString();

                var factor = await CorrosionMaster.GetCoefficent();
                // Shows the device value first; selecting a table alloy below replaces it with
                // that alloy's table factor.
                FactorString = factor.ToString(); //给系数文本框赋值

                // A stored name takes priority because it tells apart alloys whose factors are
                // equal, which a factor lookup cannot.
                var deviceInfoInDb = await MvvmCross.Mvx.Resolve<IBleDeviceService>().SqliteData
                    .LoadFirstAsync<DeviceInfoEntity>(p => p.ProductId == (uint)this.ProductId && p.SN == this.SerialNum);
                // A stored name that is no longer in Alloies falls through to the factor lookup.
                if (deviceInfoInDb != null && deviceInfoInDb.FactorName != null && System.Array.IndexOf(Alloies, deviceInfoInDb.FactorName) != -1)
                {
                    var indexInAloyFactorNameArray = System.Array.IndexOf(Alloies, deviceInfoInDb.FactorName); //从本地拿数据
                    SelectedAlloy = indexInAloyFactorNameArray;
                    SelectedAlloyString = Alloies[indexInAloyFactorNameArray];
                }
                else
                {
                    // Exact float match, returning the first hit; example: a device factor of 1
                    // selects index 4, not 12 to 15.
                    int index = System.Array.IndexOf(Factors, factor); //从下位机拿数据
                    if (index != -1)
                    {
                        SelectedAlloy = index;
                        SelectedAlloyString = Alloies[index];
                    }
                    else
                    {
                        // No match selects the last, editable entry, which keeps the device factor
                        // in FactorString.
                        SelectedAlloy = Factors.Length - 1;
                        SelectedAlloyString = Alloies[Alloies.Length - 1];
                    }
                }


                // Read after the alloy is chosen, so the device's scales replace the table
                // defaults that the selection wrote; only items 0 and 2 are shown.
                var list = await CorrosionMaster.Get4mA20mA();
                float corroscale = list[0];
                Corrosion20mAString = corroscale.ToString("F3"); //电极腐蚀量程

                float pitting = list[2];
                Pitting20mAString = pitting.ToString("F2"); //电极点蚀量程

                // Shown with one decimal, so a value such as 0.25 displays as "0.3" and is written
                // back that way on the next set.
                var tuple = await CorrosionMaster.GetSmoothingFactors();
                float filter1 = tuple.Item1;
                float filter2 = tuple.Item2;

                Smooth1String = filter1.ToString("F1");
                Smooth2String = filter2.ToString("F1");

                // Set last, so only alloy changes the user makes after a full load raise the
                // alert.
                IsPageStartupCompleted = true;

            }
            catch (System.Exception e)
            {
                // Errors are only logged; fields not reached keep their previous or default text.
                LogUtil.Info(e.ToString());
            }
        }

        /// <summary>
        /// Parses every field before any check or write, so text that does not parse, or an
        /// interval outside the ushort range, fails before the device is touched.
        /// </summary>
        private async Task SetAsync()
        {
            if (CorrosionMaster == null) return;
            var dialog = MvvmCross.Mvx.Resolve<IUserDialogs>();

            try
            {
                // The loading dialog is disposed when the block exits, also when a check throws,
                // before the catch shows the message.
                using (dialog.Loading(Resources.LevelSettingViewModel_Dialog_SettingDev, null, null, true, MaskType.Black))
                {
                    // float.Parse follows the current culture's decimal separator.
                    var factor = float.Parse(FactorString);
                    float corrosionScale = float.Parse(Corrosion20mAString);
                    var pitting = float.Parse(Pitting20mAString);
                    float filter1 = float.Parse(this.Smooth1String);
                    float filter2 = float.Parse(this.Smooth2String);

                    ushort samplingInterval = ushort.Parse(this.SampleInterval);
                    // ProductId 51021 allows a corrosion scale up to 50, all others up to 10; zero
                    // and negative values fail either way.
                    if ((int)ProductId == 51021)
                    {
                        if (corrosionScale <= 0 || corrosionScale > 50)
                        {
                            throw new System.Exception(string.Format(Resources.CorrosionSettingViewModel_Exception1, 0, 50));
                        }
                    }
                    else
                    {
                        if (corrosionScale <= 0 || corrosionScale > 10)
                        {
                            throw new System.Exception(string.Format(Resources.CorrosionSettingViewModel_Exception1, 0, 10));
                        }
                    }

                    // Each limit is an open lower bound: pitting must lie in (0, 120] and both
                    // filters in (0, 1].
                    if (pitting <= 0 || pitting > 120)
                    {
                        throw new System.Exception(Resources.CorrosionSettingViewModel_Exception2);
                    }

                    if (filter1 <= 0 || filter1 > 1)
                    {
                        throw new System.Exception(Resources.CorrosionSettingViewModel_Exception3);
                    }

                    if (filter2 <= 0 || filter2 > 1)
                    {
                        throw new System.Exception(Resources.CorrosionSettingViewModel_Exception4);
                    }

                    // Valid range is 3 to 1440 inclusive; out of range, the field is first reset
                    // to the device's current value and then the error is raised.
                    if (samplingInterval < 3 || samplingInterval > 1440)
                    {
                        var sampleInterval = await CorrosionMaster.GetSampleInterval();
                        this.SampleInterval = sampleInterval.ToString();
                        throw new System.Exception(Resources.CorrosionSettingViewModel_Exception5);
                    }

                    // Writes go in this order with no rollback, so a failure partway leaves the
                    // earlier writes applied on the device; the middle 4–20 mA argument is always
                    // 0. The alloy name is stored only after all four succeed.
                    await this.CorrosionMaster.SetSampleInterval(samplingInterval);
                    await this.CorrosionMaster.SetCoefficent(factor);
                    await this.CorrosionMaster.Set4mA20mA(corrosionScale, 0, pitting);
                    await this.CorrosionMaster.SetSmoothingFactor(filter1, filter2);

                    //更新列表数据
                    await UpdateFactorAsync(ProductId, this.SerialNum, Alloies[SelectedAlloy]);
                }
            }
            catch (System.Exception e)
            {
                // Every parse, range and communication error reaches the user only as its message
                // text.
                await dialog.AlertAsync(e.Message);
            }
        }

        /// <summary>
        /// 点出设置密码的页面
        /// </summary>
        public async System.Threading.Tasks.Task SetPasswordTask()
        {
            // Passes this tab's PageParameter on to the password page.
            await Mvx.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<PasswordViewModel, DevicePageParameter>(this.PageParameter);
        }

    }
}
