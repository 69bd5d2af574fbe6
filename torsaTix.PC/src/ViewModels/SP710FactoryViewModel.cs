/*
 * Partial view model for a factory tab that reads and writes an SP-710 style device's settings
 * through the `_sfcMaster` link and reports every step by appending lines to `Message`. `OnLoaded`
 * pulls system, fluorescein, PTSA, conductivity, temperature, pH/ORP and colorimetry settings into
 * bound properties once. The remaining commands either write properties back to the device or run
 * device actions, then usually re-read so the properties show what the device stored.
 * Product-number commands chain hardware version, device name, fluorescein mode and product number
 * writes, stopping at the first failure. PTSA advanced calibration steps through ten points, fits
 * slope, T1 and T2 with `CMin`, and can write the fit back.
 */
using Acr.UserDialogs;
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using torsaTix.Model;
using Modbus.Utility;

namespace torsaTix.PC.ViewModels {
    partial class SP710FactoryViewModel : ModebusDeviceTabCsvViewModel
    {

		#region Public Methods

		/// <summary>
		/// Runs the initial read sequence the first time the view loads; `_loaded` makes later
		/// calls do nothing, so reopening the tab does not repeat the device reads.
		/// </summary>
		public async void OnLoaded()
		{
			if (!_loaded)
			{
				_loaded = true;

                // Resets advanced calibration state and default calibration solution values before
                // reading, so these start fresh even if a later read fails and the method returns
                // early.
                PtsaAdvWriteEnable = false;
                PtsaAdvCalNum = 0x0000;
                PtsaRereadNum = 0x0000;

                CondCalibSolution = 1000.0f;
                OrpCalibSolution = 229;

                // The work status result is not checked. Each later read returns early on failure,
                // so one failed read leaves every following group unread.
                await GetWorkStatus();
                if (await GetSystemParameters() == false)
                    return;
                if (await GetFlcnModelStatus() == false)
                    return;
                if (await GetPtsaParameters() == false)
                    return;
                if (await GetCondParameters() == false)
                    return;
                if (await GetTemperatureParameters() == false)
                    return;
                if (await GetpHORPParameters() == false)
                    return;
                if (await GetFluoresceinParameters() == false)
                    return;
                if(await GetColorimetryMethod() == false)
                    return;

                // Must stay after `GetSystemParameters`, which fills `SysSoftVersion`. pH module
                // reads happen only for firmware newer than "v1.0r268"; for example "v1.0r270"
                // compares 1, 0, 270 against 1, 0, 268 and gives 1. A null version gives -1 and
                // skips them.
                if(CompareVersions(SysSoftVersion, "v1.0r268") > 0) {
                    if (await pHModuleGetParameters() == false)
                        return;
                    if (await pHModuleGetSystemParameters() == false)
                        return;
                }
            }
		}

        /// <summary>
        /// Returns the number formed by the Index-th run of decimal digits in `Version`, counting
        /// from 0, or -1 when there are fewer runs. For "v1.0r268", index 0 gives 1, index 2 gives
        /// 268 and index 3 gives -1. Letters and dots only act as separators.
        /// </summary>
        private int _GetNumFromVersion(string Version, int Index)
        {
            int VerIndex = 0;
            int Num = 0;
            bool IsFind = false;

            // Digits are accumulated only while the current run is the requested one. Other runs
            // are just counted when they end.
            for (int i = 0; i < Version.Length; i++)
            {
                if ((Version[i] >= '0') && (Version[i] <= '9'))
                {
                    if (VerIndex == Index)
                    {
                        Num *= 10;
                        Num += (Version[i] - '0');
                    }
                    IsFind = true;
                }
                else
                {
                    // A non-digit closes a run. If that run was the requested one it is returned
                    // at once; otherwise the run counter moves on.
                    if (IsFind == true)
                    {
                        if (VerIndex == Index)
                            return Num;
                        VerIndex++;
                    }
                    Num = 0;
                    IsFind = false;
                }
            }
            // Handles a requested run that ends at the end of the string, such as the final "268"
            // in "v1.0r268".
            if ((IsFind == true) && (VerIndex == Index))
                return Num;
            return -1;
        }



        /// <summary>
        /// Returns 1, -1 or 0 by comparing digit runs one position at a time. A run missing from
        /// one version counts as 0, so "v1.0" equals "v1.0.0". A null first version is always
        /// treated as older.
        /// </summary>
        private int CompareVersions(string Version1, string Version2)
        {
            if (Version1 == null)
                return -1;
            // The loop has no bound. It ends at the first difference, or at the first index where
            // neither version has a run.
            for (int i = 0; ; i++)
            {
                int num1 = _GetNumFromVersion(Version1, i);
                bool IsFind1;
                if (num1 < 0)
                {
                    IsFind1 = false;
                    num1 = 0;
                }
                else
                    IsFind1 = true;

                int num2 = _GetNumFromVersion(Version2, i);
                bool IsFind2;
                if (num2 < 0)
                {
                    IsFind2 = false;
                    num2 = 0;
                }
                else
                    IsFind2 = true;

                if (num1 > num2)
                    return 1;
                if (num1 < num2)
                    return -1;
                // Both versions are exhausted and every earlier run matched, so the versions are
                // equal.
                if ((IsFind1 == false) && (IsFind2 == false))
                    return 0;
            }
        }

        #endregion
        #region Custom Commands

        /// <summary>
        /// Does nothing without a connection. Otherwise it reports the reboot outcome, and on
        /// success it tells the user to wait a few seconds.
        /// </summary>
        public async System.Threading.Tasks.Task RebootBTLEModel()
        {
            if (_sfcMaster != null)
            {
                bool rc = await _sfcMaster.RebootBTLE();
                if (rc == true)
                {
                    Message += System.Environment.NewLine + "Reboot bluetooth model success!";
                    Message += System.Environment.NewLine + "Please wait for 3~5 seconds!";
                }
                else
                {
                    Message += System.Environment.NewLine + "Reboot bluetooth model failed!";
                }
            }
        }

        /// <summary>
        /// `selection` is sent as is. Only the literal reply "OK!" counts as success, and only
        /// "factory" selects the factory label. Any other accepted selection is treated as user
        /// mode.
        /// </summary>
        public async System.Threading.Tasks.Task SetWorkStatus(string selection)
        {
            if (_sfcMaster == null)
                return;
            string str = await _sfcMaster.SetWorkStatus(selection);
            Message += System.Environment.NewLine + "Set " + selection + "work status " + str;
            if (str == "OK!")
            {
                if (selection == "factory")
                    WorkStatus = "Factory work status!";
                else
                {
                    // Entering user mode also sets the auto power-off time to 60 and writes it, so
                    // the device leaves the factory with that value.
                    WorkStatus = "User work status!";
                    PowerOffTime = 60;
                    await SetSysPowerOffTime();
                }
            }
        }

        /// <summary>
        /// Stores the device's reply string unchanged in `WorkStatus`, so the label shows whatever
        /// text the device returns.
        /// </summary>
        public async System.Threading.Tasks.Task GetWorkStatus()
        {
            if (_sfcMaster == null)
                return;
            string str = await _sfcMaster.GetWorkStatus();
            WorkStatus = str;
            Message += System.Environment.NewLine + "Work status: " + str;
        }

        /// <summary>
        /// After the device reports "success", it re-reads every parameter group so the bound
        /// properties match the restored defaults. The reads' results are ignored. Fluorescein
        /// parameters are re-read only when `ProductId` is SP700B.
        /// </summary>
        public async System.Threading.Tasks.Task SetFactoryDefault()
        {
            string rc = await _sfcMaster.ParamLoadFactoryDefault();
            Message += System.Environment.NewLine + "Factory Default " + rc + "!";
            if (rc == "success")
            {
                await GetWorkStatus();
                await GetSystemParameters();
                await GetFlcnModelStatus();
                await GetPtsaParameters();
                await GetCondParameters();
                await GetTemperatureParameters();
                await GetpHORPParameters();
                if (ProductId == ProductId.SP700B)
                    await GetFluoresceinParameters();
            }
        }

        /// <summary>
        /// Writes `SysDeviceName` and returns whether it succeeded. `SetPN` and the `SetSP710*PN`
        /// commands use that result to stop their write chain.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetSystemDeviceName()
        {
            if (await _sfcMaster.SysSetDeviceName(SysDeviceName) == true)
            {
                Message += System.Environment.NewLine + "Set device name success!";
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Set device name failed!";
                return false;
            }
        }

        /// <summary>
        /// Writes `SysSerial` and reports the result. Unlike the name and hardware version setters,
        /// it returns no success flag.
        /// </summary>
        public async System.Threading.Tasks.Task SetSystemSerial()
        {
            if (await _sfcMaster.SysSetSerial(SysSerial) == true)
            {
                Message += System.Environment.NewLine + "Set serial success!";
            }
            else
            {
                Message += System.Environment.NewLine + "Set serial failed!";
            }
        }

        /// <summary>
        /// Writes `SysHardVersion` and returns whether it succeeded. It is the first write in every
        /// product-number chain.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetSystemHardversion()
        {
            if (await _sfcMaster.SysSetHardversion(SysHardVersion) == true)
            {
                Message += System.Environment.NewLine + "Set hardversion success!";
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Set hardversion failed!";
                return false;
            }
        }

        /// <summary>
        /// Writes `ScreenOffTime` and appends the device's status text as returned.
        /// </summary>
        public async System.Threading.Tasks.Task SetSysScreenOffTime()
        {
            string rc = await _sfcMaster.SetScreenOffTimeAsync(ScreenOffTime);
            Message += System.Environment.NewLine + "Set screen off time " + rc + "!";
        }

        /// <summary>
        /// Writes `PowerOffTime`. `SetWorkStatus` also calls this after switching to user mode.
        /// </summary>
        public async System.Threading.Tasks.Task SetSysPowerOffTime()
        {
            string rc = await _sfcMaster.SetPowerOffTimeAsync(PowerOffTime);
            Message += System.Environment.NewLine + "Set power off time " + rc + "!";
        }

        /// <summary>
        /// `PNIndex` selects one of six product variants: even indexes 0, 2 and 4 are SP-710
        /// variants and odd indexes 1, 3 and 5 are SP-710B variants. Indexes 6 and above return
        /// false before any prompt. The user must confirm before anything is written.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetPN()
        {
            uint PN = 0;

            if (PNIndex >= 6)
                return false;

            string sMsg = "Reset device PN?";
            if (PNIndex == 0)
                sMsg = "Set device as SP-710?";
            else if (PNIndex == 2)
                sMsg = "Set device as SP-710 US?";
            else if (PNIndex == 4)
                sMsg = "Set device as SP-710 CA?";
            else if (PNIndex == 1)
                sMsg = "Set device as SP-710B?";
            else if (PNIndex == 3)
                sMsg = "Set device as SP-710B US?";
            else if (PNIndex == 5)
                sMsg = "Set device as SP-710B CA?";
            
            // Cancel aborts with nothing written to the device.
            if (MessageBox.Show(sMsg, "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
            {
                return false;
            }

            // SP-710 variants get hardware version "v1.5", name "SP-710" and fluorescein disabled,
            // in that order. A failed step returns false but leaves earlier writes on the device.
            if ((PNIndex == 0) || (PNIndex == 2) || (PNIndex == 4))
            {
                if (PNIndex == 0)
                    PN = 0xC4F0;
                else if (PNIndex == 2)
                    PN = 0xC4CD;
                else if (PNIndex == 4)
                    PN = 0xC4D0;

                SysHardVersion = "v1.5";
                if (await SetSystemHardversion() == false)
                    return false;
                SysDeviceName = "SP-710";
                if (await SetSystemDeviceName() == false)
                    return false;
                if (await DisableFlcnModel() == false)
                    return false;

                // The product number is written last, and on success `SetPNNumber` re-reads system
                // parameters, which recomputes the product flags from it.
                return await SetPNNumber(PN);
            }
            else if ((PNIndex == 1) || (PNIndex == 3) || (PNIndex == 5))
            {
                if (PNIndex == 1)
                    PN = 0xC4CC;
                else if (PNIndex == 3)
                    PN = 0xC4CE;
                else if (PNIndex == 5)
                    PN = 0xC4D1;

                SysHardVersion = "v1.8";
                if (await SetSystemHardversion() == false)
                    return false;
                SysDeviceName = "SP-710B";
                if (await SetSystemDeviceName() == false)
                    return false;
                if (await EnableFlcnModel() == false)
                    return false;

                return await SetPNNumber(PN);
            }

            return false;
        }

        /// <summary>
        /// Single-variant version of `SetPN` for the plain SP-710 with the same write order. It
        /// sets hardware version "v1.7" instead of the "v1.5" used by `SetPN`, and reports nothing
        /// back to its caller.
        /// </summary>
        public async System.Threading.Tasks.Task SetSP710PN() 
        {
            if (MessageBox.Show("Set device as SP-710?", "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SysHardVersion = "v1.7";
            if (await SetSystemHardversion() == false)
                return;
            SysDeviceName = "SP-710";
            if (await SetSystemDeviceName() == false)
                return;
            if (await DisableFlcnModel() == false)
                return;

            uint PN  = 0xC4F0;
            await SetPNNumber(PN);
        }

        /// <summary>
        /// Single-variant command for SP-710B. It matches `SetPN` index 1: "v1.8", name "SP-710B",
        /// fluorescein enabled, then the product number.
        /// </summary>
        public async System.Threading.Tasks.Task SetSP710BPN() 
        {
            if (MessageBox.Show("Set device as SP-710B?", "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SysHardVersion = "v1.8";
            if (await SetSystemHardversion() == false)
                return;
            SysDeviceName = "SP-710B";
            if (await SetSystemDeviceName() == false)
                return;
            if (await EnableFlcnModel() == false)
                return;

            uint PN  = 0xC4CC;
            await SetPNNumber(PN);
        }

        /// <summary>
        /// US SP-710 variant: the same chain as `SetSP710PN` with its own product number, again
        /// using hardware version "v1.7".
        /// </summary>
        public async System.Threading.Tasks.Task SetSP710USPN() 
        {
            if (MessageBox.Show("Set device as SP-710 US?", "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SysHardVersion = "v1.7";
            if (await SetSystemHardversion() == false)
                return;
            SysDeviceName = "SP-710";
            if (await SetSystemDeviceName() == false)
                return;
            if (await DisableFlcnModel() == false)
                return;

            uint PN  = 0xC4CD;
            await SetPNNumber(PN);
        }

        /// <summary>
        /// US SP-710B variant: the same chain as `SetSP710BPN` with its own product number.
        /// </summary>
        public async System.Threading.Tasks.Task SetSP710BUSPN() 
        {
            if (MessageBox.Show("Set device as SP-710B US?", "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SysHardVersion = "v1.8";
            if (await SetSystemHardversion() == false)
                return;
            SysDeviceName = "SP-710B";
            if (await SetSystemDeviceName() == false)
                return;
            if (await EnableFlcnModel() == false)
                return;

            uint PN  = 0xC4CE;
            await SetPNNumber(PN);
        }

        /// <summary>
        /// CA SP-710 variant: the same chain as `SetSP710PN` with its own product number.
        /// </summary>
        public async System.Threading.Tasks.Task SetSP710CAPN() 
        {
            if (MessageBox.Show("Set device as SP-710 CA?", "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SysHardVersion = "v1.7";
            if (await SetSystemHardversion() == false)
                return;
            SysDeviceName = "SP-710";
            if (await SetSystemDeviceName() == false)
                return;
            if (await DisableFlcnModel() == false)
                return;

            uint PN  = 0xC4D0;
            await SetPNNumber(PN);
        }

        /// <summary>
        /// CA SP-710B variant: the same chain as `SetSP710BPN` with its own product number.
        /// </summary>
        public async System.Threading.Tasks.Task SetSP710BCAPN() 
        {
            if (MessageBox.Show("Set device as SP-710B CA?", "Confirm Message", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                return;

            SysHardVersion = "v1.8";
            if (await SetSystemHardversion() == false)
                return;
            SysDeviceName = "SP-710B";
            if (await SetSystemDeviceName() == false)
                return;
            if (await EnableFlcnModel() == false)
                return;

            UInt32 PN  = 0xC4D1;
            await SetPNNumber(PN);
        }

        /// <summary>
        /// On success it re-reads system parameters. That refreshes `ProductId`, `IsSP700Enable`,
        /// `IsSP700BEnable` and the calibration-mode flags, which all derive from the product
        /// number.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetPNNumber(uint PN)
        {
            if (await _sfcMaster.SysSetProductNumber(PN) == true)
            {
                Message += System.Environment.NewLine + "Set PN success!";
                await GetSystemParameters();
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Set PN failed!";
                return false;
            }
        }

        /// <summary>
        /// Turns fluorescein mode on, then re-reads its status so `FluoresceinStatus` shows the
        /// device's actual state.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> EnableFlcnModel()
        {
            if (await _sfcMaster.SP710EnableFlcn(true) == true)
            {
                Message += System.Environment.NewLine + "Enable fluorescein model success!";
                await GetFlcnModelStatus();
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Enable fluorescein model failed!";
                return false;
            }
        }

        /// <summary>
        /// Turns fluorescein mode off, then re-reads the status in the same way as
        /// `EnableFlcnModel`.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> DisableFlcnModel()
        {
            if (await _sfcMaster.SP710EnableFlcn(false) == true)
            {
                Message += System.Environment.NewLine + "Disable fluorescein model success!";
                await GetFlcnModelStatus();
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Disable fluorescein model failed!";
                return false;
            }
        }

        /// <summary>
        /// Only the first register of the reply is checked: 0 means "Disable" and any other value
        /// means "Enable". A null reply leaves `FluoresceinStatus` unchanged and returns false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetFlcnModelStatus()
        {
            bool rc = false;
            ushort[] value = await _sfcMaster.SP710GetFlcnModeStatus();
            if (value != null)
            {
                if (value[0] == 0)
                    FluoresceinStatus = "Disable";
                else
                    FluoresceinStatus = "Enable";

                Message += System.Environment.NewLine + "Get fluorescein model status success!";
                rc = true;
            }
            else
            {
                Message += System.Environment.NewLine + "Get fluorescein model status failed!";
            }

            return rc;
        }

        /// <summary>
        /// Returns false with no connection or no reply. Otherwise it copies the system block into
        /// properties, derives product and calibration flags, then reads the power-off and
        /// screen-off times.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetSystemParameters()
        {
            if (_sfcMaster == null)
                return false;

            bool rc = false;

            SysParameter system = await _sfcMaster.GetSystemParametersAsync();
            if (system == null)
            {
                Message += System.Environment.NewLine + "Read system parameter failed!";
            } 
            else
            {
                Message += System.Environment.NewLine + "Read system parameter success!";

                SysRunStatus = system.RunStatus;
                SysCommStatus = system.CommStatus;
                SysCalibStatus = system.CalibStatus;
                SysConfigStatus = system.ConfigStatus;
                SysProductNumber = system.ProductNumber;

                // The product number is cast to `ProductId` twice: a local copy for the checks
                // below and the bound property for other code.
                ProductId productId = (ProductId)SysProductNumber;
                ProductId = (ProductId)SysProductNumber;
                // SP-700 family products other than SP700CT enable the SP-700 controls. The
                // SP-700B family enables the B controls. Any other product disables both.
                if (productId.IsSP700() && (productId != ProductId.SP700CT))
                {
                    IsSP700Enable = true;
                    IsSP700BEnable = false;
                }
                else if (productId.IsSP700B())
                {
                    IsSP700Enable = false ;
                    IsSP700BEnable = true;
                }
                else
                {
                    IsSP700Enable = false;
                    IsSP700BEnable = false;
                }

                // Device strings arrive as fixed-length char arrays. Each is cut at the first NUL
                // so padding does not reach the UI; an array with no NUL is kept whole.
                SysDeviceName = new string(system.DeviceName);
                int tmpIndex = SysDeviceName.IndexOf('\0');
                if (tmpIndex != -1)
                    SysDeviceName = SysDeviceName.Substring(0, tmpIndex);

                SysSerial = new string(system.Serial);
                tmpIndex = SysSerial.IndexOf('\0');
                if (tmpIndex != -1)
                    SysSerial = SysSerial.Substring(0, tmpIndex);

                SysHardVersion = new string(system.HardVersion);
                tmpIndex = SysHardVersion.IndexOf('\0');
                if (tmpIndex != -1)
                    SysHardVersion = SysHardVersion.Substring(0, tmpIndex);

                SysSoftVersion = new string(system.SoftVersion);
                tmpIndex = SysSoftVersion.IndexOf('\0');
                if (tmpIndex != -1)
                    SysSoftVersion = SysSoftVersion.Substring(0, tmpIndex);

                SysIsBrarelia = system.IsBrarelia;

                // The loop is bounded by the device's reserved array, so `SysRsv` must be at least
                // that long.
                for (int i = 0; i < system.Rsv.Length; i++)
                    SysRsv[i] = system.Rsv[i];

                // Success is set before the power-off and screen-off reads, so a failure in those
                // reads only adds a message and does not fail the method.
                rc = true;

                // Derives a number from the hardware version. The regex removes every character
                // except digits and dots, so "v1.5" becomes "1.5" and parses to 1.5. If the result
                // does not look like one decimal number, for example "1.5.2", the value stays 1.
                decimal value = 1;
                string tmp = SysHardVersion;
                tmp = Regex.Replace(tmp, @"[^\d.\d]", "");
                if (Regex.IsMatch(tmp, @"^[+-]?\d*[.]?\d*$"))
                    value = decimal.Parse(tmp);
                // SP-710 products with hardware version 1.5 or lower use the new calibration UI
                // ("v1.5" gives 1.5, so new). Anything else, such as "v1.8" giving 1.8, uses the
                // old one.
                if ((value <= 1.5m) && (productId.IsSP710()))
                {
                    IsNewCal = true;
                    IsOldCal = false;
                }
                else
                {
                    IsNewCal = false;
                    IsOldCal = true;
                }

                // A zero power-off time is treated as a failed read. The screen-off time is read
                // only after a nonzero power-off time, and a zero screen-off time leaves
                // `ScreenOffTime` unchanged without a message.
                ushort value1 = await _sfcMaster.GetPowerOffTimeAsync();
                if (value1 != 0)
                {
                    PowerOffTime = value1;
                    Message += System.Environment.NewLine + "Read power off time success!";

                    value1 = await _sfcMaster.GetScreenOffTimeAsync();
                    if (value1 != 0)
                    {
                        ScreenOffTime = value1;
                        Message += System.Environment.NewLine + "Read screen off time success!";
                        value1 = await _sfcMaster.GetScreenOffTimeAsync();
                    }
                }
                else
                {
                    Message += System.Environment.NewLine + "Read power off time failed!";
                }
            }

            return rc;
        }

        /// <summary>
        /// Builds the whole PTSA parameter block from the bound properties and writes it in one
        /// call, so every field is overwritten with the values currently on screen.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetPtsaParameters()
        {
            SP710PtsaParameter param = new SP710PtsaParameter();
            param.f1 = PtsaSlope;
            param.t1 = PtsaT1;
            param.t2 = PtsaT2;
            param.t365Di = PtsaT365Di;
            param.s365Di = PtsaS365Di;
            param.t420Di = PtsaT420Di;
            param.s420Di = PtsaS420Di;
            param.cT365 = PtsacT365;
            param.cS365 = PtsacS365;
            param.cT420 = PtsacT420;
            param.cS420 = PtsacS420;
            param.Solution = PtsaSolution;
            param.MinRange = PtsaMinValue;
            param.MaxRange = PtsaMaxValue;
            param.ColorThreshold = PtsaColorThreshold;
            param.TurbThreshold = PtsaTurbThreshold;
            // The product name is copied into the fixed-length `Name` array. Shorter names are
            // NUL-padded and longer names are cut at the array length.
            char[] name = PtsaProductName.ToCharArray();
            for (int i = 0; i < param.Name.Length; i++)
            {
                if (i < name.Length)
                    param.Name[i] = name[i];
                else
                    param.Name[i] = '\0';
            }
            param.Ratio = PtsaProductFactor;
            param.CalResult = PtsaCalResult;
            param.S365SwitchGate = PtsaS365SwitchGate;
            param.t365d = Ptsat365d;
            param.s365d = Ptsas365d;
            param.t420d = Ptsat420d;
            param.s420d = Ptsas420d;
            param.GateHys = PtsaGateHys;
            // Reserved words are written back from `PtsaRsv` as read, so fields this view does not
            // edit keep their device values.
            for (int i = 0; i < param.Rsv.Length; i++)
                param.Rsv[i] = PtsaRsv[i];

            if (await _sfcMaster.SP710SetPtsaParameter(param) == true)
            {
                Message += System.Environment.NewLine + "Write PTSA parameters sucess!";
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Write PTSA parameters failed!";
                return false;
            }
        }

        /// <summary>
        /// Fills every PTSA property from the device block and translates `CalResult` into
        /// `PtsaCalInfo`. A null reply returns false and leaves the properties unchanged.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetPtsaParameters()
        {
            if (_sfcMaster == null)
                return false;

            SP710PtsaParameter param = await _sfcMaster.SP710GetPtsaParameters();
            if (param == null)
            {
                Message += System.Environment.NewLine + "Read ptsa parameter failed!";
                return false;
            }
            else
            {
                Message += System.Environment.NewLine + "Read ptsa parameter success!";
                PtsaSlope = param.f1;
                PtsaT1 = param.t1;
                PtsaT2 = param.t2;
                PtsaT365Di = param.t365Di;
                PtsaS365Di = param.s365Di;
                PtsaT420Di = param.t420Di;
                PtsaS420Di = param.s420Di;
                PtsacT365 = param.cT365;
                PtsacS365 = param.cS365;
                PtsacT420 = param.cT420;
                PtsacS420 = param.cS420;
                PtsaSolution = param.Solution;
                PtsaMinValue = param.MinRange;
                PtsaMaxValue = param.MaxRange;
                PtsaColorThreshold = param.ColorThreshold;
                PtsaTurbThreshold = param.TurbThreshold;
                // As with the system strings, the name is cut at the first NUL.
                PtsaProductName = new string(param.Name);
                int tmpIndex = PtsaProductName.IndexOf('\0');
                if (tmpIndex != -1)
                    PtsaProductName = PtsaProductName.Substring(0, tmpIndex);
                PtsaProductFactor = param.Ratio;
                PtsaCalResult = param.CalResult;
                PtsaS365SwitchGate = param.S365SwitchGate;
                Ptsat365d = param.t365d;
                Ptsas365d = param.s365d;
                Ptsat420d = param.t420d;
                Ptsas420d = param.s420d;
                PtsaGateHys = param.GateHys;
                for (int i = 0; i < PtsaRsv.Length; i++)
                    PtsaRsv[i] = param.Rsv[i];
                // Codes 1 to 4 are calibration warnings, shown both in the log and in
                // `PtsaCalInfo`. Code 0 sets "Success" without a log line. Any other code leaves
                // `PtsaCalInfo` as it was.
                if (PtsaCalResult == 1)
                {
                    Message += System.Environment.NewLine + "Below average slope value";
                    PtsaCalInfo = "Below average slope value";
                }
                else if (PtsaCalResult == 2)
                {
                    Message += System.Environment.NewLine + "Above average slope value";
                    PtsaCalInfo = "Above average slope value";
                }
                else if (PtsaCalResult == 3)
                {
                    Message += System.Environment.NewLine + "DI and solution too close";
                    PtsaCalInfo = "DI and solution too close";
                }
                else if (PtsaCalResult == 4)
                {
                    Message += System.Environment.NewLine + "Internal Parameter warning";
                    PtsaCalInfo = "Internal Parameter warning";
                }
                else if (PtsaCalResult == 0)
                {
                    PtsaCalInfo = "Success";
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the second PTSA block: eight origin values and eight gain values taken from
        /// individually bound properties indexed 0 to 7.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> SetPtsaParameters2()
        {
            SP710PtsaParameter2 param = new SP710PtsaParameter2();
            param.originScmp[0] = originScmp0;
            param.originScmp[1] = originScmp1;
            param.originScmp[2] = originScmp2;
            param.originScmp[3] = originScmp3;
            param.originScmp[4] = originScmp4;
            param.originScmp[5] = originScmp5;
            param.originScmp[6] = originScmp6;
            param.originScmp[7] = originScmp7;
            param.gainIndexV[0] = gainIndexV0;
            param.gainIndexV[1] = gainIndexV1;
            param.gainIndexV[2] = gainIndexV2;
            param.gainIndexV[3] = gainIndexV3;
            param.gainIndexV[4] = gainIndexV4;
            param.gainIndexV[5] = gainIndexV5;
            param.gainIndexV[6] = gainIndexV6;
            param.gainIndexV[7] = gainIndexV7;

            if (await _sfcMaster.SP710SetPtsaParameter2(param) == true)
            {
                Message += System.Environment.NewLine + "Write PTSA parameters part 2 sucess!";
                return true;
            }
            else
            {
                Message += System.Environment.NewLine + "Write PTSA parameters part 2 failed!";
                return false;
            }
        }

        /// <summary>
        /// Reads the second PTSA block back into the sixteen individual properties, mapping array
        /// index i to the property with suffix i.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetPtsaParameters2()
        {
            if (_sfcMaster == null)
                return false;

            SP710PtsaParameter2 param = await _sfcMaster.SP710GetPtsaParameters2();
            if (param == null)
            {
                Message += System.Environment.NewLine + "Read ptsa parameter part 2 failed!";
                return false;
            }
            else
            {
                Message += System.Environment.NewLine + "Read ptsa parameter part 2 success!";
                originScmp0 = param.originScmp[0];
                originScmp1 = param.originScmp[1];
                originScmp2 = param.originScmp[2];
                originScmp3 = param.originScmp[3];
                originScmp4 = param.originScmp[4];
                originScmp5 = param.originScmp[5];
                originScmp6 = param.originScmp[6];
                originScmp7 = param.originScmp[7];
                gainIndexV0 = param.gainIndexV[0];
                gainIndexV1 = param.gainIndexV[1];
                gainIndexV2 = param.gainIndexV[2];
                gainIndexV3 = param.gainIndexV[3];
                gainIndexV4 = param.gainIndexV[4];
                gainIndexV5 = param.gainIndexV[5];
                gainIndexV6 = param.gainIndexV[6];
                gainIndexV7 = param.gainIndexV[7];
            }

            return true;
        }

        /// <summary>
        /// Asks the device to run its automatic current step and appends the returned status text.
        /// </summary>
        public async System.Threading.Tasks.Task PtsaAutoCurrent() 
        {
            string msg = await _sfcMaster.PtsaAutoCurrent();
            Message += System.Environment.NewLine + "Ptsa auto current " + msg;
        }

        /// <summary>
        /// The reply holds a dark reading and an AD reading for each channel, in the order t365,
        /// s365, t420, s420. The current column comes from the cached `Ptsac*` properties, not from
        /// this reply, so it shows the values from the last parameter read or edit.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PtsaReadAD()
        {
            ushort[] value = await _sfcMaster.PtsaReadAd();
            if (value != null)
            {
                Message += System.Environment.NewLine + "Read PTSA AD success!";
                Message += System.Environment.NewLine + "\tDark\tAD\tCurrent";
                Message += System.Environment.NewLine + "t365\t" + value[0].ToString() + "\t" + value[1].ToString() + "\t" + PtsacT365.ToString();
                Message += System.Environment.NewLine + "s365\t" + value[2].ToString() + "\t" + value[3].ToString() + "\t" + PtsacS365.ToString();
                Message += System.Environment.NewLine + "t420\t" + value[4].ToString() + "\t" + value[5].ToString() + "\t" + PtsacT420.ToString();
                Message += System.Environment.NewLine + "s420\t" + value[6].ToString() + "\t" + value[7].ToString() + "\t" + PtsacS420.ToString();
            }
            else
            {
                Message += System.Environment.NewLine + "Read PTSA AD failed!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// `PtsaAdvCalNum` selects one of ten calibration points, 0 to 9. An out-of-range value is
        /// reset to 0 before use.
        /// </summary>
        public async System.Threading.Tasks.Task PtsaAdvCal()
        {
            if (PtsaAdvCalNum >= 10)
                PtsaAdvCalNum= 0;

            string tmp = await _sfcMaster.PtsaAdvCal(PtsaAdvCalNum);
            Message += System.Environment.NewLine + "PTSA advanced calibration of " + PtsaAdvCalNum.ToString() + tmp + "!";

            // The point advances only when the device replies exactly "success" and wraps after 9.
            // For example, point 9 succeeds, becomes 10 and resets to 0, while a failure repeats
            // the same point on the next call.
            if (tmp == "success")
            {
                PtsaAdvCalNum++;
                if (PtsaAdvCalNum >= 10)
                    PtsaAdvCalNum = 0;
            }
        }

        /// <summary>
        /// Prints the advanced calibration results in rows of four (T365, S365, T420, S420) and
        /// copies them into `PtsaAdvCalData`. Row printing uses whole groups of four only, so a
        /// trailing partial group is not shown.
        /// </summary>
        public async System.Threading.Tasks.Task PtsaReadAdvCalResult()
        {
            ushort[] value = await _sfcMaster.PtsaReadAdvCalResult();
            if (value != null)
            {
                Message += System.Environment.NewLine + "Read Ptsa advance calibration result success!";
                Message += System.Environment.NewLine + "T365\tS365\tT420\tS420";
                for (int i = 0; i < (value.Length / 4); i++)
                {
                    Message += System.Environment.NewLine + value[i * 4] + "\t" + value[i * 4 + 1] + "\t"
                                + value[i * 4 + 2] + "\t" + value[i * 4 + 3];
                }
                for (int i = 0; i < PtsaAdvCalData.Length; i++)
                {
                    PtsaAdvCalData[i] = value[i];
                }
            }
            else
            {
                Message += System.Environment.NewLine + "Read Ptsa advance calibration result failed!";
            }
        }

        /// <summary>
        /// Reads the advanced calibration results, prints and stores them as `PtsaAdvCalCaculate`
        /// does, then fits slope, T1 and T2 with `CMin` using `modeSP710Serials1`.
        /// </summary>
        public async System.Threading.Tasks.Task PtsaAdvCalCaculate()
        {
            ushort[] value = await _sfcMaster.PtsaReadAdvCalResult();
            if (value != null)
            {
                Message += System.Environment.NewLine + "Read Ptsa advance calibration result success!";
                Message += System.Environment.NewLine + "T365\tS365\tT420\tS420";
                for (int i = 0; i < (value.Length / 4); i++)
                {
                    Message += System.Environment.NewLine + value[i * 4] + "\t" + value[i * 4 + 1] + "\t"
                                + value[i * 4 + 2] + "\t" + value[i * 4 + 3];
                }
                for (int i = 0; i < PtsaAdvCalData.Length; i++)
                {
                    PtsaAdvCalData[i] = value[i];
                }

                // Forty doubles hold ten calibration points of four readings each, in device
                // order. Unfilled entries stay 0.
                double[] Xs = new double[40];
                for (int i = 0; i < value.Length; i++)
                {
                    Xs[i] = value[i];
                }
                CMin min = new CMin();
                min.Ptsa(min.modeSP710Serials1, Xs);
                Message += System.Environment.NewLine + "slope = " + min.gSlope + "'\tt1 = " + min.gT1 + "'\tt2 = " + min.gT2;
                Message += System.Environment.NewLine + "残差 = " + min.Sum();

                // `min.Sum()` is recorded as `PtsaAdvCalRsd`. Only a value from 0 up to but not
                // including 100 accepts the fit and sets `PtsaAdvWriteEnable`. For example, 42.7
                // is accepted and 150 is rejected, leaving the previous fitted values in place.
                double rsd = min.Sum();
                PtsaAdvCalRsd = rsd;
                if ((rsd >= 0) && (rsd < 100))
                {
                    PtsaAdvT1 = min.gT1;
                    PtsaAdvT2 = min.gT2;
                    PtsaAdvSlope = min.gSlope;
                    PtsaAdvWriteEnable = true;
                }
                else
                {
                    PtsaAdvWriteEnable = false;
                }
            }
            else
            {
                Message += System.Environment.NewLine + "Read Ptsa advance calibration result failed!";
            }
        }

        /// <summary>
        /// Same flow as `PtsaAdvCalCaculate` but with the `modeSP710Serials2` fit mode. It accepts
        /// a fit when `min.Sum()` is from 0 up to but not including 300.
        /// </summary>
        public async System.Threading.Tasks.Task PtsaAdvCalCaculateNew()
        {
            ushort[] value = await _sfcMaster.PtsaReadAdvCalResult();
            if (value != null)
            {
                Message += System.Environment.NewLine + "Read Ptsa  new advance calibration result success!";
                Message += System.Environment.NewLine + "T365\tS365\tT420\tS420";
                for (int i = 0; i < (value.Length / 4); i++)
                {
                    Message += System.Environment.NewLine + value[i * 4] + "\t" + value[i * 4 + 1] + "\t"
                                + value[i * 4 + 2] + "\t" + value[i * 4 + 3];
                }
                for (int i = 0; i < PtsaAdvCalData.Length; i++)
                {
                    PtsaAdvCalData[i] = value[i];
                }

                double[] Xs = new double[40];
                for (int i = 0; i < value.Length; i++)
                {
                    Xs[i] = value[i];
                }
                CMin min = new CMin();
                min.Ptsa(min.modeSP710Serials2, Xs);
                Message += System.Environment.NewLine + "slope = " + min.gSlope + "'\tt1 = " + min.gT1 + "'\tt2 = " + min.gT2;
                Message += System.Environment.NewLine + "残差 = " + min.Sum();

                double rsd = min.Sum();
                PtsaAdvCalRsd = rsd;
                if ((rsd >= 0) && (rsd < 300))
                {
                    PtsaAdvT1 = min.gT1;
                    PtsaAdvT2 = min.gT2;
                    PtsaAdvSlope = min.gSlope;
                    PtsaAdvWriteEnable = true;
                }
                else
                {
                    PtsaAdvWriteEnable = false;
                }
            }
            else
            {
                Message += System.Environment.NewLine + "Read Ptsa new advance calibration result failed!";
            }
        }

        /// <summary>
        /// Copies the last accepted fit into the live PTSA properties, writes the full parameter
        /// block, then reads it back so the screen shows what the device stored. It does not check
        /// `PtsaAdvWriteEnable` itself.
        /// </summary>
        public async System.Threading.Tasks.Task PtsaAdvCalWrite()
        {
            PtsaSlope = PtsaAdvSlope;
            PtsaT1 = PtsaAdvT1;
            PtsaT2 = PtsaAdvT2;
            await SetPtsaParameters();
            await GetPtsaParameters();
        }

        /// <summary>
        /// `buf[0]` is a status word. 0 means a clean reading, 255 means the device could not take
        /// its semaphore and no value is shown, and other values are bit flags. A null reply is
        /// reported as a timeout.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> PtsaReadValue()
        {
            float value;
            ushort[] buf = await _sfcMaster.PtsaReadValue();

            value = 0.0f;
            if (buf != null)
            {
                if (buf[0] == 0)
                {
                    Message += System.Environment.NewLine + "Read PTSA value success!";
                    // The reading is a float split over two registers. `ModbusUtility.GetSingle`
                    // takes the high word first, so `buf[2]` is the high half and `buf[1]` the low
                    // half.
                    value = ModbusUtility.GetSingle(buf[2], buf[1]);
                    Message += System.Environment.NewLine + "PTSA value: " + value + " ppb.";
                    return true;
                }
                else
                {
                    if (buf[0] == 255)
                    {
                        Message += System.Environment.NewLine + "Read PTSA value failed! Get Semaphore failed!";
                        return false;
                    }

                    // The flags are tested independently, so several can be reported together. For
                    // example, 0x05 reports both color too high and over range.
                    if ((buf[0] & 0x01) != 0)
                    {
                        Message += System.Environment.NewLine + "PTSA: color too high!";
                    }

                    if ((buf[0] & 0x02) != 0)
                    {
                        Message += System.Environment.NewLine + "PTSA: turbidity too high!";
                    }

                    if ((buf[0] & 0x04) != 0)
                    {
                        Message += System.Environment.NewLine + "PTSA: over range!";
                    }

                    if ((buf[0] & 0x08) != 0)
                    {
                        Message += System.Environment.NewLine + "PTSA: under range!";
                    }

                    // A flagged reading is still decoded and shown, and the method returns true.
                    // Only a timeout or the semaphore failure returns false.
                    value = ModbusUtility.GetSingle(buf[2], buf[1]);
                    Message += System.Environment.NewLine + "PTSA value: " + value + " ppb.";
                    return true;
                }
            }
            else
            {
                Message += System.Environment.NewLine + "Read PTSA value failed! Time out!";
                return false;
            }
        }
        #endregion

    }
}
