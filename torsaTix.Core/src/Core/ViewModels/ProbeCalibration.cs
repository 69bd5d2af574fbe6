/*
 * Runs a device-specific slope calibration over Modbus after asking the user for a reference
 * value, then reports the outcome in an alert. Subclasses supply the prompt through
 * GetPromptConfig, and the bound command passes a string that names the calibration point.
 * DoSlopeCalibrationAsync pauses live reading and prompts. It then picks one branch by product id
 * or by IsLaster. Each branch writes the entered value to a register, waits, triggers calibration
 * through a command register, reads a result register and shows a success or failure alert. The
 * constructor also starts a read of register 43009, kept in phMode, and sets IsLaster from product
 * id and firmware version.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using torsaTix.Core.Resources;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Tcp;


namespace torsaTix.Core.ViewModels
{

    /// <summary>
    /// Preserve(AllMembers = true) tells the MvvmCross linker to keep every member, so members
    /// reached only through bindings are not stripped.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public abstract class ProbeCalibration : ProbeChartViewModel
    {
        /// <summary>
        /// Builds the prompt for the calibration point named by the command parameter. Its config
        /// goes straight to PromptAsync, and the entered Text is later parsed as a float, or as a
        /// ushort for BX3542Gauge.
        /// </summary>
        protected abstract Acr.UserDialogs.PromptConfig GetPromptConfig(string param);

        /// <summary>
        /// Sets the header, starts the 43009 read and decides IsLaster before any command can run.
        /// </summary>
        public ProbeCalibration(ProbeModbusMaster master,DevicePageParameter param)
            : base(master, param, true)
        {


            this.Header = Resources.Resources.G_Calibration;
            // The read starts without being awaited, so the constructor returns while the request
            // is in flight; code that needs the value must await phMode.
            phMode = PhMode();
            // IsLaster is true only for BX3580 or BX3562 with firmware 60 or above: "58" gives
            // false, "60" gives true. int.Parse throws when FwVersion is not integer text.
            IsLaster = (this.ProductId == Model.DeviceModel.BX3580 || this.ProductId == Model.DeviceModel.BX3562) && !(int.Parse(param.FwVersion)<60);

        }

        /// <summary>
        /// Holds the task started in the constructor; it resolves to the values read from register
        /// 43009.
        /// </summary>
        public Task<ushort[]> phMode;

        /// <summary>
        /// 获取库仑计更新方式
        /// </summary>
        /// <returns></returns>
        public async Task<ushort[]> PhMode()
        {

            // Requests one register at 43009 and hands back the array from the master as it is,
            // without unpacking it.
            return await ModbusRtuMaster.ReadMultipleRegisters(43009, 1);

        }

        private bool isLast;

        /// <summary>
        /// Bound flag that routes DoSlopeCalibrationAsync into the second branch when the device is
        /// not ST500HTPHSDI.
        /// </summary>
        public bool IsLaster
        {
            get => isLast; set {
                // Skips the notification when nothing changed, so bound views hear only real
                // changes.
                if (isLast == value)
                {
                    return;
                }
                isLast =value;
                RaisePropertyChanged(() => IsLaster);
            }
        }

        /// <summary>
        /// Each read of this property builds a new MvxCommand; its string parameter reaches
        /// DoSlopeCalibrationAsync as os.
        /// </summary>
        public System.Windows.Input.ICommand SlopeCommand => new MvxCommand<string>(DoSlopeCalibrationAsync);

        /// <summary>
        /// async void, so the command fires it and returns at once. Branch order matters:
        /// ST500HTPHSDI is tested first, then IsLaster, so an IsLaster device never reaches the
        /// product checks below or the generic SlopCalibrateAsync path.
        /// </summary>
        public async void DoSlopeCalibrationAsync(string os)
        {
            // Pauses live value reading before any calibration traffic; it is resumed by the early
            // returns on bad input or by the last line.
            ToggleDeviceValueReading(false);
            IUserDialogs userDialogs = Mvx.IoCProvider.Resolve<IUserDialogs>();
            // A cancelled prompt leaves result.Ok false. The ST500, IsLaster and Df3540 group
            // branches then go straight to the final resume. BX3542Gauge returns through its else.
            // BX3502, BX3570 and the generic branch still wait 4 seconds first.
            PromptResult result = await userDialogs.PromptAsync(GetPromptConfig(os));

            #region ST500 高精度温度PH零点矫正
            if (ProductId == DeviceModel.ST500HTPHSDI)
            {
                // Stays false unless register 1030 reads 0 after a trigger, so a master that is
                // not a ProbeModbusMaster also ends in the fail alert.
                bool f_IsZeroSuccess = false;
                if (result.Ok)
                {
                    if (float.TryParse(result.Text, out float f_ResultValue))
                    {
                        // A determinate progress dialog, because this sequence has fixed timed
                        // steps that the loop below reports.
                        IProgressDialog f_ZeroLoadingDialog = userDialogs.Progress(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText, null, null, true, MaskType.None);

                        try
                        {

                            if (ModbusRtuMaster is ProbeModbusMaster f_Master)
                            {
                                #region  将基准值写入指定寄存器
                                await f_Master.WriteMultipleRegisters(1049, f_ResultValue);//1049寄存器 用来手动录入PH缓冲液温度值（基准值） 
                                #endregion 将基准值写入指定寄存器

                                // 延时 10 秒
                                for (int f_CountDelaySec = 0; f_CountDelaySec < 10; f_CountDelaySec++)
                                {
                                    // The bar lags one tick behind the wait: ticks 1 to 9 show 0
                                    // to 80 percent, e.g. tick 9 gives (9-1)*10 = 80. The loop
                                    // waits about 10 seconds in total.
                                    if (f_CountDelaySec >= 1)
                                    {
                                        f_ZeroLoadingDialog.PercentComplete = (f_CountDelaySec - 1) * 10;
                                    }
                                    await Task.Delay(1000);
                                }

                                #region 读取 1025 寄存器，确定矫正进度
                                // Read once, after the wait. Only 1 and 2 lead to a trigger write;
                                // any other value fails without writing 1024.
                                ushort f_ProcessStatus = await f_Master.ReadSingleRegister(1025);
                                #endregion 读取 1025 寄存器，确定矫正进度

                                if (f_ProcessStatus == 1 || f_ProcessStatus == 2)
                                {
                                    ushort f_WriteMutipleValue = 0;
                                    // Progress 1 maps to command 3 and progress 2 to command 5,
                                    // both sent to register 1024.
                                    if (f_ProcessStatus == 1)
                                    {
                                        f_WriteMutipleValue = 3;
                                    }
                                    else
                                    {
                                        f_WriteMutipleValue = 5;
                                    }
                                    await f_Master.WritSingleRegister(1024, f_WriteMutipleValue);
                                    // Gives the device one second to act on the command before its
                                    // result is read.
                                    await Task.Delay(1000);

                                    #region 1030 寄存器返回值表明本次矫正结果：0（成功）或其他（失败）
                                    // The bar jumps from 80 to 100 because the fixed waits are
                                    // over before the result read.
                                    f_ZeroLoadingDialog.PercentComplete = 100;
                                    ushort f_Status = await f_Master.ReadSingleRegister(1030);
                                    #endregion 1030 寄存器返回值表明本次矫正结果：0（成功）或其他（失败）

                                    if (f_Status == 0)
                                    {
                                        f_IsZeroSuccess = true;
                                    }
                                    else
                                    {
                                        f_IsZeroSuccess = false;
                                    }
                                }
                                else
                                {
                                    f_IsZeroSuccess = false;
                                }
                            }
                        }
                        catch (Exception canceled)
                        {
                            // Any failed bus task is caught here, and it counts as a failed
                            // calibration.
                            LogUtil.Info(canceled.ToString());
                            // Sets the flag again even though it starts false, so the alert shows
                            // the fail text.
                            f_IsZeroSuccess = false;
                        }
                        finally
                        {
                            // Dispose runs on success and failure alike, so the dialog closes
                            // before the alert is shown.
                            f_ZeroLoadingDialog?.Dispose();
                        }
                        // Drops the reference to the disposed dialog.
                        f_ZeroLoadingDialog = null;
                        // Message and title are the same text, both chosen by f_IsZeroSuccess.
                        await userDialogs.AlertAsync(f_IsZeroSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail, f_IsZeroSuccess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
                    }
                    else
                    {
                        // A non-numeric entry resumes reading and returns before anything is
                        // written to the device.
                        ToggleDeviceValueReading(true);
                        return;
                    }
                }
            }
            #endregion ST500 高精度温度PH零点矫正

            #region
            else if (IsLaster) //安培罐
            {
                bool isSucess = false;
                // status starts at 0 and only changes when register 1030 is read; the failure
                // alert turns it into ST736CalResult text.
                ushort status = 0;
                if (result.Ok)
                {
                    if(float.TryParse(result.Text,out float zeroValue))
                    {
                        // Progress dialog driven by the same ten-tick loop as the ST500 branch.
                        var mLoadingDialog = userDialogs.Progress(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText
                           , null, null, true, MaskType.None);

                        try
                        {
                            var mmaster = ModbusRtuMaster as ProbeModbusMaster;
                            if (mmaster != null)
                            {
                                ushort address = 0;
                                // os "High" selects 1049. In this branch the IsLaster test also
                                // selects 1049.
                                if (os == "High")
                                {
                                    address = 1049;
                                }
                                else if(IsLaster) {

                                    //新罐体
                                    address = 1049;
                                }
                                else
                                {
                                    address = 1025;
                                }

                                //矫正温度写入寄存器
                                await mmaster.WriteMultipleRegisters(address, zeroValue);


                                // The same ten-second loop as the ST500 branch. Here the bar stops
                                // at 80 percent, because this branch never sets it to 100.
                                for (int i = 0; i < 10; i++)
                                {
                                    if (i >= 1)
                                    {
                                        mLoadingDialog.PercentComplete = (i - 1) * 10;
                                    }

                                    await Task.Delay(1000);
                                }
                                // 3 PH矫正寄存器
                                await mmaster.WriteMultipleRegisters(1024, 3);
                                // 矫正等待
                                await Task.Delay(3000);
                                //显示矫正进度状态 => 读取进度状态  0 成功，1 矫正失败（量程不符合标准液），2 请将探头置于pH10~pH3之间的标准液中，3 请将探头置于pH10~pH6之间的标准液中，4 请将探头置于pH6~pH3之间的标准液中
                                ushort[] readres = await mmaster.ReadMultipleRegisters(1030, 1);
                                // Only the first word of the one-register read is used; 0 means
                                // success.
                                status = readres[0];
                                if (status == 0)
                                {
                                     isSucess = true;
                                }
                                else
                                {
                                    isSucess = false;
                                }



                            }
                        }
                        catch (Exception canceled)
                        {
                            // Any failed bus call ends here and counts as a failed calibration.
                            LogUtil.Info(canceled.ToString());
                            isSucess = false;
                        }
                        finally
                        {
                            mLoadingDialog?.Dispose();
                        }

                        mLoadingDialog = null;
                        // On failure the message is the ST736CalResult text for status and the
                        // title is the fail text.
                        await userDialogs.AlertAsync(isSucess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : ((ST736CalResult)status).ToText(),
                            isSucess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
                    }
                    else
                    {
                        // Bad input resumes reading and returns without writing anything.
                        ToggleDeviceValueReading(true);
                        return;
                    }
                }
            }
            #endregion


            #region BX3542Gauge 光谱余氯
            else if (this.ProductId == DeviceModel.BX3542Gauge)
            {
                bool isSucess = false;
                // Unlike the other branches, the entry must parse as a ushort, so "12.5" or a
                // negative number counts as bad input. Cancel and bad input both take the else
                // path.
                if (result.Ok && ushort.TryParse(result.Text, out ushort zeroValue))
                {
                    // An indeterminate Loading dialog, since this sequence reports no progress
                    // steps.
                    var mLoadingDialog = userDialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText
                        , null, null, true, MaskType.None);

                    try
                    {
                        var mmaster = ModbusRtuMaster as ProbeModbusMaster;
                        if (mmaster != null)
                        {
                            // The value goes to 44001, then 1 goes to 44003 to start. After 500
                            // ms, 41002 reading 0 means success.
                            await mmaster.WriteMultipleRegisters(44001, zeroValue);//矫正温度写入寄存器
                            await mmaster.WriteMultipleRegisters(44003, 1);
                            await Task.Delay(500);


                            // Single-register read; any value other than 0 is reported as a
                            // failure with the fail text.
                            ushort readValue = await mmaster.ReadSingleRegister(41002);
                            if (readValue == 0)
                            {
                                isSucess = true;
                            }
                            else
                            {
                                isSucess = false;
                            }


                        }
                    }
                    catch (Exception canceled)
                    {
                        LogUtil.Info(canceled.ToString());
                        isSucess = false;
                    }
                    finally
                    {
                        mLoadingDialog?.Dispose();
                    }

                    mLoadingDialog = null;
                    // Message and title are the same text, chosen by isSucess.
                    await userDialogs.AlertAsync(isSucess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail,
                        isSucess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
                }
                else
                {
                    ToggleDeviceValueReading(true);
                    return;
                }

            }
            #endregion

            #region Df3540、BX3520、BX3521、BX3524 光谱余氯
            else if (this.ProductId == DeviceModel.Df3540 || this.ProductId == DeviceModel.BX3520 || this.ProductId == DeviceModel.BX3521 || this.ProductId == DeviceModel.BX3524)
            {
                // status keeps 0 unless register 1054 is read, and 0 falls outside the success
                // range.
                bool isSucess = false;
                ushort status = 0;
                if (result.Ok)
                {
                    if (float.TryParse(result.Text, out float zeroValue))
                    {
                        var mLoadingDialog = userDialogs.Progress(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText
                            , null, null, true, MaskType.None);

                        try
                        {
                            var mmaster = ModbusRtuMaster as ProbeModbusMaster;
                            if (mmaster != null)
                            {
                                ushort address = 0;
                                ushort writeValue = 0;
                                // os names the point. "Mid" writes to 1009 with command 4, "High"
                                // to 1011 with command 5, and anything else, null included, to
                                // 1007 with command 3.
                                if (os == "Mid")
                                {
                                    address = 1009;
                                    writeValue = 4;
                                }
                                else if (os == "High")
                                {
                                    address = 1011;
                                    writeValue = 5;
                                }
                                else
                                {
                                    address = 1007;
                                    writeValue = 3;
                                }
                                // The entered float is written first. The command value waits
                                // until the settle loop below is over.
                                await mmaster.WriteMultipleRegisters(address, zeroValue);//矫正温度写入寄存器

                                for (int i = 0; i < 10; i++)
                                {
                                    if (i >= 1)
                                    {
                                        mLoadingDialog.PercentComplete = (i - 1) * 10;
                                    }

                                    await Task.Delay(1000);
                                }
                                // The command goes to 1024 only after about ten seconds of
                                // settling. Three more seconds pass before the result read from
                                // 1054.
                                await mmaster.WriteMultipleRegisters(1024, writeValue);
                                await Task.Delay(3000);

                                ushort[] readres = await mmaster.ReadMultipleRegisters(1054, 1);
                                status = readres[0];
                                // Success is any value from 256 to 258 inclusive: 257 passes,
                                // while 255 and 259 fail and are shown as ST736CalResult text.
                                if (status < 259
                                    && status > 255)
                                {
                                    isSucess = true;
                                }
                                else
                                {
                                    isSucess = false;
                                }
                            }
                        }
                        catch (Exception canceled)
                        {
                            LogUtil.Info(canceled.ToString());
                            isSucess = false;
                        }
                        finally
                        {
                            mLoadingDialog?.Dispose();
                        }

                        mLoadingDialog = null;
                        // Failure shows the enum text for the raw 1054 value as the message and
                        // the fail text as the title.
                        await userDialogs.AlertAsync(isSucess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : ((ST736CalResult)status).ToText(),
                            isSucess ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
                    }
                    else
                    {
                        ToggleDeviceValueReading(true);
                        return;
                    }
                }
            }
            #endregion

            #region BX3502 浊度零点矫正
            else if (this.ProductId == DeviceModel.BX3502 || this.ProductId == DeviceModel.BX3507)
            {
                if (result.Ok)
                {
                    if (float.TryParse(result.Text, out float zeroValue))
                    {
                        // Starts as InvalidData, so a master that is not a ProbeModbusMaster
                        // reports that result.
                        ST500CalibrationResult status = ST500CalibrationResult.InvalidData;
                        var mLoadingDialog = userDialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText
                            , null, null, true, MaskType.None);

                        try
                        {
                            var mmaster = ModbusRtuMaster as ProbeModbusMaster;
                            if (mmaster != null)
                            {
                                // The value goes to 1009 and command 3 to 1024, then one second
                                // passes before 1030 is read.
                                await mmaster.WriteMultipleRegisters(1009, zeroValue);//矫正温度写入寄存器
                                await mmaster.WriteMultipleRegisters(1024, 3);
                                await Task.Delay(1000);

                                ushort[] readValue = await mmaster.ReadMultipleRegisters(1030, 1);
                                // The result maps as 0 to Success, 256 to LessThan, 1024 to
                                // MoreThan, and anything else to InvalidData.
                                if (readValue[0] == 0)
                                {
                                    status = ST500CalibrationResult.Success;
                                }
                                else if (readValue[0] == 256)
                                {
                                    status = ST500CalibrationResult.LessThan;
                                }
                                else if (readValue[0] == 1024)
                                {
                                    status = ST500CalibrationResult.MoreThan;
                                }
                                else
                                {
                                    status = ST500CalibrationResult.InvalidData;
                                }


                            }
                        }
                        catch (Exception canceled)
                        {
                            LogUtil.Info(canceled.ToString());
                            // A failed bus call is shown as InvalidData text rather than a
                            // separate error.
                            status = ST500CalibrationResult.InvalidData;
                        }
                        finally
                        {
                            mLoadingDialog?.Dispose();
                        }

                        mLoadingDialog = null;
                        // Any status other than Success gives status.ToText() as the message and
                        // the fail text as the title.
                        await userDialogs.AlertAsync(status == ST500CalibrationResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : status.ToText(),
                            status == ST500CalibrationResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
                    }
                    else
                    {
                        ToggleDeviceValueReading(true);
                        return;
                    }
                }

                // Runs even after a cancelled prompt, delaying the resume by 4 seconds.
                await Task.Delay(4000);//矫正完成延时
               
            }
            #endregion

            #region BX3570 微量溶解氧
            else if (this.ProductId == DeviceModel.BX3570 || this.ProductId == DeviceModel.BX3571)
            {
                if (result.Ok)
                {
                    if (float.TryParse(result.Text, out float zeroValue))
                    {
                        // Starts as InvalidData, the value kept when the cast fails.
                        var status = ST500CalibrationResult.InvalidData;
                        var mLoadingDialog = userDialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText
                            , null, null, true, MaskType.None);

                        try
                        {
                            var mmaster = ModbusRtuMaster as ProbeModbusMaster;
                            if (mmaster != null)
                            {
                                await mmaster.WriteMultipleRegisters(44001, zeroValue);//矫正温度写入寄存器
                                await Task.Delay(2000);//矫正写入2秒的缓冲时间
                                // Command 4 goes to 43005, and the result is read from 48034 right
                                // after, with no wait in between.
                                await mmaster.WriteMultipleRegisters(43005, 4);

                                ushort[] readValue = await mmaster.ReadMultipleRegisters(48034, 1);
                                // The result maps as 0 to Success, 3 to LessThan, 4 to MoreThan,
                                // and anything else to InvalidData.
                                if (readValue[0] == 0)
                                {
                                    status = ST500CalibrationResult.Success;
                                }
                                else if (readValue[0] == 3)
                                {
                                    status = ST500CalibrationResult.LessThan;
                                }
                                else if (readValue[0] == 4)
                                {
                                    status = ST500CalibrationResult.MoreThan;
                                }
                                else
                                {
                                    status = ST500CalibrationResult.InvalidData;
                                }
                            }
                        }
                        catch (Exception canceled)
                        {
                            LogUtil.Info(canceled.ToString());
                            status = ST500CalibrationResult.InvalidData;
                        }
                        finally
                        {
                            mLoadingDialog?.Dispose();
                        }

                        mLoadingDialog = null;
                        // The alert follows the same pattern as the BX3502 branch: success text,
                        // or the enum text under the fail title.
                        await userDialogs.AlertAsync(status == ST500CalibrationResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : status.ToText(),
                            status == ST500CalibrationResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail);
                    }
                    else
                    {
                        ToggleDeviceValueReading(true);
                        return;
                    }
                }
                
                // Runs after a cancel too, so live reading resumes 4 seconds later.
                await Task.Delay(4000);
               
            }
            #endregion

            else
            {
                if (result.Ok)
                {
                    if (float.TryParse(result.Text,out float zeroValue))
                    {
                        // Defaults to a CalibrationResult built from ProductId; when the master is
                        // not a ProbeModbusMaster, this default decides the alert.
                        var status = new CalibrationResult(ProductId);
                        var mLoadingDialog = userDialogs.Loading(Resources.Resources.ST500Calibration_Dialog_ZeroLoadingText
                       , null, null, true, MaskType.None);

                        try
                        {
                            if (ModbusRtuMaster is ProbeModbusMaster master)
                            {
                                // SlopCalibrateAsync does the whole device exchange for the point
                                // named by os and returns the outcome with its message.
                                status = await master.SlopCalibrateAsync(zeroValue, os);
                            }

                        }
                        catch (Exception canceled)
                        {
                            LogUtil.Info(canceled.ToString());
                            // A failed exchange is reported as a plain failure with that
                            // result's message.
                            status = CalibrationResult.Fail();
                        }
                        finally
                        {
                            // Closes the loading dialog before the alert, whether the exchange
                            // succeeded or threw.
                            mLoadingDialog?.Dispose();
                        }

                        mLoadingDialog = null;
                        // Success shows an empty title. Failure shows the result's Message as the
                        // title.
                        await userDialogs.AlertAsync(status.CalResult == CalResult.Success ? Resources.Resources.ST500Calibration_Alert_ZeroSuccess : Resources.Resources.ST500Calibration_Alert_ZeroFail,
                           status.CalResult == CalResult.Success ? "" : status.Message);
                    }
                    else
                    {
                        ToggleDeviceValueReading(true);
                        return;
                    }
                }

                // Delays the resume by 4 seconds, after a cancel as well.
                await Task.Delay(4000);
            }

            

            // Runs after every branch that does not return early. Each branch catches its own bus
            // exceptions, so failed calibrations also reach this resume.
            ToggleDeviceValueReading(true);
        }
    }
}
