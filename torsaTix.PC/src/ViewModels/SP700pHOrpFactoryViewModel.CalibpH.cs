using System;
using System.Globalization;
using System.Threading.Tasks;
using global::Modbus.Utility;

namespace torsaTix.PC.ViewModels
{
    public partial class SP700pHOrpFactoryViewModel
    {
        /// <summary>
        /// Calibrates the pH module in the buffer the command names ("4", "7", "10"), as CalibORP
        /// does for ORP: reply [0] is the result and [1]-[2] the measured voltage, low word first;
        /// on success the parameters are read again so the new slopes reach the record.
        /// </summary>
        public async Task CalibpH(string buffer)
        {
            if (this._sfcMaster == null) return;
            float pH = float.Parse(buffer, CultureInfo.InvariantCulture);
            var ret = await this._sfcMaster.pHOrpModuleCalibpH(pH);
            if (ret == null)
            {
                this.Message = this.Message + Environment.NewLine + "Calibrate pH" + buffer + " failed!";
                return;
            }
            float voltage = ModbusUtility.GetSingle(ret[2], ret[1]);
            this.Message = this.Message + Environment.NewLine + "Calibrate pH" + buffer + (ret[0] == 0 ? " success!" : " failed!");
            this.Message = this.Message + Environment.NewLine + "pH Voltage: " + voltage.ToString() + " V";
            if (ret[0] == 1)
                this.Message = this.Message + Environment.NewLine + "Solution too high!";
            else if (ret[0] == 2)
                this.Message = this.Message + Environment.NewLine + "Solution too low!";
            if (ret[0] == 0)
                await this.GetParameters();
        }
    }
}
