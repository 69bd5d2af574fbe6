/*
 * Talks Modbus RTU to one probe model. It reads a ten-register block at 46000 into a ProbeReading,
 * and runs calibration, analog output settings and a factory restore by writing registers and
 * reading back a status word. Calibration writes any parameter first, then a command code to
 * 43005, waits, and casts the word at 48025 to the result enum. Each command method catches
 * exceptions, logs them and reports failure instead of throwing.
 */
using Modbus.Utility;
using System;
using System.Threading.Tasks;
using Modbus.IO;
using torsaTix.Model;

namespace torsaTix.Modbus
{
	public class ST60xTModbusRtuMaster : ProbeModbusMaster
	{
		public ST60xTModbusRtuMaster(ProductId id, IStreamResource streamResource, byte slaveAddress, string mac) : base(id, streamResource, slaveAddress, mac)
		{
		}
		public override ushort GetCalCmdReg() => throw new NotImplementedException();

		public override ushort GetConcentrationReg() => throw new NotImplementedException();

		public override ushort GetReadingLength() => 10;

		public override ushort GetReadingReg() => 46000;

		public override ushort GetResultReg() => throw new NotImplementedException();

		public override ushort GetSlopeCalCommand(string param = null) => throw new NotImplementedException();

		/// <summary>
		/// Each value is a float split over two registers, with the odd-indexed word as the
		/// high-order half, so res[1] and res[0] form MainReading. Words 6 and 7 are skipped. res
		/// must hold at least ten words, or indexing throws.
		/// </summary>
		public override ProbeReading ParseReading(ushort[] res)
		{
            ProbeReading result = new ProbeReading(productid)
            {
                Data =
                {
                    ["MainReading"] = ModbusUtility.GetSingle(res[1], res[0]),
                    ["MainReading_mA"] = ModbusUtility.GetSingle(res[3], res[2]),
                    ["Temp"] = ModbusUtility.GetSingle(res[5], res[4]),
                    ["Temp_mA"] = ModbusUtility.GetSingle(res[9], res[8])
                }
            };
            result.Reading = (float)result.Data["MainReading"];
            return result;
        }

		public async Task<ST60xTCalResult> ZeroCal()
		{
			ST60xTCalResult ret = ST60xTCalResult.Fail;
			try
			{
				await this.WriteMultipleRegisters(43005, 3);
				// Together the two delays leave 1.1 seconds between the command and the status
				// read.
				await Task.Delay(100);
				await Task.Delay(1000);
				ushort[] res = await this.ReadMultipleRegisters(48025, 1);
				ret = (ST60xTCalResult)res[0];
			}
			catch (Exception ex)
			{
				LogUtil.Info(ex.Message);
			}
			return ret;
		}

		public async Task<ST60xTCalResult> SlopeCal(float sample)
		{
			ST60xTCalResult ret = ST60xTCalResult.Fail;
			try
			{
				// The sample goes in first, so it is already written when command 4 starts the
				// slope step.
				await WriteMultipleRegisters(44003, sample);
				await Task.Delay(100);
				await WritSingleRegister(43005, 4);
				await Task.Delay(100);
				await Task.Delay(1000);
				var res = await ReadMultipleRegisters(48025, 1);

				ret = (ST60xTCalResult)res[0];
			}
			catch (Exception ex)
			{
				LogUtil.Info(ex.Message);
			}

			return ret;

		}

		public async Task<bool> Set4To20mAValue(float data)
		{
			try
			{
				await this.WriteMultipleRegisters(43001, data);
				return true;
			}
			catch (Exception ex)
			{
				LogUtil.Info(ex.ToString());
				return false;
			}
		}

		public async Task<bool> Temp_Set4To20mAValue(float data)
		{
			try
			{
				await this.WriteMultipleRegisters(43008, data);
				return true;
			}
			catch (Exception ex)
			{
				LogUtil.Info(ex.ToString());
				return false;
			}
		}


		public async Task<ST588CalResult> RestoreFactoryParameter()
		{
			ST588CalResult ret = ST588CalResult.Fail;
			try
			{
				// The value 103 goes to two registers in turn, and the outcome is read from 41002
				// rather than 48025.
				await this.WriteMultipleRegisters(41039, (ushort)(103));
				await Task.Delay(100);
				await this.WriteMultipleRegisters(43005, (ushort)(103));
				await Task.Delay(100);

				ushort[] res = await this.ReadMultipleRegisters(41002, 1);
				ret = (ST588CalResult)res[0];
			}
			catch (Exception ex)
			{
				LogUtil.Info(ex.Message);
			}
			return ret;
		}
	}
}
