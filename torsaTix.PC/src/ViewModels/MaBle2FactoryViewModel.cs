/*
 * Backs a factory-settings tab for a Modbus RTU device: each bound command runs one async method
 * that calls the device master, copies what comes back into change-notifying properties and
 * appends a success or failure line to Message. System identity values and the two serial-port
 * settings pass through Para, a shared object that GetPara fills and that SetPara and
 * ParaSaveAsCsv reuse. So a parameter write needs a successful read first. ParaSaveAsCsv runs both
 * reads in order before it saves a CSV record. Two external sensors are read by slave address and
 * register through the same master, each with its own settings and results.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using torsaTix.Modbus;
using torsaTix.Model;

namespace torsaTix.PC.ViewModels
{
	class MaBle2FactoryViewModel : ModebusDeviceTabCsvViewModel
	{
		/// <summary>
		/// The master cast to its device-specific type; it is null when the base master is some
		/// other type, and only some methods check for that before using it.
		/// </summary>
		private MaBle2ModbusRtuMaster _sfcMaster;
		/// <summary>
		/// Builds every command here, so the bindings exist as soon as the view model does. It also
		/// seeds the sensor addresses that the read commands use until the user edits them.
		/// </summary>
		public MaBle2FactoryViewModel(ModbusRtuDevice modbusDevice, ProductId id) : 
			base("Factory", modbusDevice, id)
		{
			// An 'as' cast yields null rather than throwing when the types do not match.
			_sfcMaster = ModbusRtuMaster as MaBle2ModbusRtuMaster;

			SetWorkStatusCommand = ReactiveCommand.CreateFromTask<string>(SetWorkStatus);
			GetWorkStatusCommand = ReactiveCommand.CreateFromTask(GetWorkStatus);

			ResetBTLECommand = ReactiveCommand.CreateFromTask<bool>(RebootBTLE);
			RestartCPUCommand = ReactiveCommand.CreateFromTask<bool>(RebootCPU);

			ParaSaveAsCsvCommand = ReactiveCommand.CreateFromTask<bool>(ParaSaveAsCsv);

			SysSetSerialCommand = ReactiveCommand.CreateFromTask(SetSystemSerial);
			SysSetHardVersionCommand = ReactiveCommand.CreateFromTask(SetSystemHardversion);
			SysReadCommand = ReactiveCommand.CreateFromTask<bool>(GetSystemParameters);

			ReadParaCommand = ReactiveCommand.CreateFromTask<bool>(GetPara);
			WriteParaCommand = ReactiveCommand.CreateFromTask<bool>(SetPara);

			// Sensor 1 and sensor 2 start with the same PN and value registers and differ only by
			// slave address, 10 versus 60.
			SensorModbusAddr = 10;
			SensorPNRegAddr = 41005;
			SensorValueRegAddr = 1006;
			ReadPNCommand = ReactiveCommand.CreateFromTask<bool>(ReadSensorPN);
			ReadValueCommand = ReactiveCommand.CreateFromTask<bool>(ReadSensorValue);

			SensorModbusAddr2 = 60;
			SensorPNRegAddr2 = 41005;
			SensorValueRegAddr2 = 1006;
			ReadPNCommand2 = ReactiveCommand.CreateFromTask<bool>(ReadSensorPN2);
			ReadValueCommand2 = ReactiveCommand.CreateFromTask<bool>(ReadSensorValue2);
		}

		/// <summary>
		/// Returns the device's success flag as the command result and also writes it to the log as
		/// text.
		/// </summary>
		public async Task<bool> RebootCPU()
		{
			bool flag = await _sfcMaster.RebootCPU();
			if(flag)
			{
				Message = Message + "\r\n" + "Restart system success!";
			}
			else
			{
				Message = Message + "\r\n" + "Restart system failed!";
			}
			return flag;
		}

		public async Task<bool> RebootBTLE()
		{
			// The bluetooth reset is carried out by the master's RebootRN4870 call; its flag
			// decides the log line and the return value.
			bool flag = await _sfcMaster.RebootRN4870();
			if (flag)
			{
				Message = Message + "\r\n" + "Reset bluetooth success!";
			}
			else
			{
				Message = Message + "\r\n" + "Reset bluetooth failed!";
			}
			return flag;
		}

		/// <summary>
		/// The selection string is passed to the device as is. Only an exact "OK!" reply updates
		/// WorkStatus. Any other reply is only logged, and WorkStatus keeps its previous text.
		/// </summary>
		public async Task SetWorkStatus(string selection)
		{
			if (_sfcMaster == null)
				return;

			string result = await _sfcMaster.SetWorkStatus(selection);
			Message = Message + "\r\n" + "Set " + selection + "work status " + result;
			if(result == "OK!")
			{
				// Any successful selection other than exactly "factory" is shown as user status;
				// for example, "user" or any other string that the device accepts.
				if(selection == "factory")
				{
					WorkStatus = "Factory work status!";
				}
				else
				{
					WorkStatus = "User work status!";
				}
			}
		}

		public async Task GetWorkStatus()
		{
			if (_sfcMaster == null)
				return;
			string result = await _sfcMaster.GetWorkStatus();
			// The device's reply is shown unchanged, so WorkStatus may hold text other than the
			// two fixed strings that SetWorkStatus sets.
			WorkStatus = result;
			Message = Message + "\r\n" + "Work status: " + result + "!";
		}

		/// <summary>
		/// Reads the system block and then the parameters, so the CSV record reflects the device
		/// and not stale edits. If either read fails, it returns false before anything is saved,
		/// and that read's own failure line is the only log entry.
		/// </summary>
		public async Task<bool> ParaSaveAsCsv()
		{
			bool flag = await GetSystemParameters();
			if (!flag) return false;
			flag = await GetPara();
			if (!flag) return false;

			// Product number, serial and versions come from the properties that
			// GetSystemParameters has just refreshed. The timestamp is local time formatted as
			// year-month-day hours:minutes:seconds with a 24-hour clock.
			var records = new CsvMABLE2Para
			{
				PN = SysProductNumber,
				SN = SysSerial,
				MAC = _sfcMaster.macAddress,
				time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),

				SysDeviceName = SysDeviceName,
				SysHardVersion = SysHardVersion,
				SysSoftVersion = SysSoftVersion,
				Para = Para
			};

			// The base-class save result alone decides the log line and the return value.
			bool ret = CsvMaBle2ParaSave(records);
			if (!ret)
			{
				Message = Message + "\r\n" + "Parameters save failed!";
			}
			else
			{
				Message = Message + "\r\n" + "Parameters save success!";
			}

			return ret;
		}

		/// <summary>
		/// Sends whatever SysSerial holds now, either typed by the user or left over from the last
		/// system read; nothing is re-read afterwards.
		/// </summary>
		public async Task SetSystemSerial()
		{
			bool ret;
			ret = await _sfcMaster.SysSetSerial(SysSerial);
			if(ret)
			{
				Message = Message + "\r\n" + "Set serial success!";
			}
			else
			{
				Message = Message + "\r\n" + "Set serial failed!";
			}
		}

		public async Task SetSystemHardversion()
		{
			bool ret;
			// Like SetSystemSerial, this sends the current SysHardVersion text and only logs the
			// outcome.
			ret = await _sfcMaster.SysSetHardversion(SysHardVersion);
			if (ret)
			{
				Message = Message + "\r\n" + "Set hardversion success!";
			}
			else
			{
				Message = Message + "\r\n" + "Set hardversion failed!";
			}
		}

		/// <summary>
		/// A null block from the master counts as a failed read. The status numbers are copied
		/// directly. Each character array becomes a string that is cut at its first NUL, and the
		/// reserved words are copied into SysRsv.
		/// </summary>
		public async Task<bool> GetSystemParameters()
		{
			if (_sfcMaster == null) return false;

			SysParameter sys = await _sfcMaster.GetSystemParametersAsync();
			if (sys == null)
			{
				Message = Message + "\r\n" + "Read system parameter failed!";
				return false;
			}

			Message = Message + "\r\n" + "Read system parameter success!";

			SysRunStatus = sys.RunStatus;
			SysCommStatus = sys.CommStatus;
			SysCalibStatus = sys.CalibStatus;
			SysConfigStatus = sys.ConfigStatus;
			SysProductNumber = sys.ProductNumber;

			// Example: the characters A, B, NUL, x become "AB". An array with no NUL is kept
			// whole, padding included.
			SysDeviceName = new string(sys.DeviceName);
			var i = SysDeviceName.IndexOf('\0');
			if (i != -1)
			{
				SysDeviceName = SysDeviceName.Substring(0, i);
			}

			SysSerial = new string(sys.Serial);
			i = SysSerial.IndexOf('\0');
			if (i != -1)
			{
				SysSerial = SysSerial.Substring(0, i);
			}

			SysHardVersion = new string(sys.HardVersion);
			i = SysHardVersion.IndexOf('\0');
			if (i != -1)
			{
				SysHardVersion = SysHardVersion.Substring(0, i);
			}

			SysSoftVersion = new string(sys.SoftVersion);
			i = SysSoftVersion.IndexOf('\0');
			if (i != -1)
			{
				SysSoftVersion = SysSoftVersion.Substring(0, i);
			}

			SysIsBrarelia = sys.IsBrarelia;

			// The copy is element by element into the existing seven-entry SysRsv, so sys.Rsv must
			// be no longer than seven. SysRsv keeps the same array instance, and any of its slots
			// beyond sys.Rsv.Length keep their old values.
			for (var j = 0; j < sys.Rsv.Length; j++)
			{
				SysRsv[j] = sys.Rsv[j];
			}

			return true;
		}

		/// <summary>
		/// On success it keeps the returned object in Para and splits its serial-port fields into
		/// separate bindable properties for the view. On a null result it leaves Para and those
		/// properties untouched.
		/// </summary>
		public async Task<bool> GetPara()
		{
			MaBle2Para para = await _sfcMaster.GetPara();
			if (para != null)
			{
				if (Para == null)
				{
					Para = new MaBle2Para();
				}

				// From here Para is the object the master returned, so SetPara later changes that
				// same object before sending it back.
				Para = para;

				Usart1BaudRate = para.USART1_BaudRate;
				Usart1Databits = para.USART1_Databits;
				Usart1Stopbits = para.USART1_Stopbits;
				Usart1Parity = para.USART1_Parity;
				// Both the numeric parity and its text form are loaded, but SetPara writes back
				// only the text.
				sUsart1Parity = para.sUSART1_Parity;

				Usart3BaudRate = para.USART3_BaudRate;
				Usart3Databits = para.USART3_Databits;
				Usart3Stopbits = para.USART3_Stopbits;
				Usart3Parity = para.USART3_Parity;
				sUsart3Parity = para.sUSART3_Parity;

				Message = Message + "\r\n" + "Read parameter success!";
				return true;
			}
			else
			{
				Message = Message + "\r\n" + "Read parameter failed!";
				return false;
			}
		}

		public async Task<bool> SetPara()
		{
			// Only the text form of parity is copied back, not the numeric Usart1Parity, so the
			// value sent for parity comes from sUsart1Parity. Para must already hold a read
			// result; before any successful GetPara it is null and the write is reported as failed.
			if (Para == null)
			{
				Message = Message + "\r\n" + "Write parameter failed!";
				return false;
			}
			Para.USART1_BaudRate = Usart1BaudRate;
			Para.USART1_Databits = Usart1Databits;
			Para.USART1_Stopbits = Usart1Stopbits;
			Para.sUSART1_Parity = sUsart1Parity;

			Para.USART3_BaudRate = Usart3BaudRate;
			Para.USART3_Databits = Usart3Databits;
			Para.USART3_Stopbits = Usart3Stopbits;
			Para.sUSART3_Parity = sUsart3Parity;

			// Para goes to the device with the edited fields changed and every other field as last
			// read.
			bool ret = await _sfcMaster.SetPara(Para);
			if( ret )
			{
				Message = Message + "\r\n" + "Write parameter success!";	
			}
			else
			{
				Message = Message + "\r\n" + "Write parameter failed!";
			}

			return ret;
		}

		/// <summary>
		/// A thin pass-through to the master. Callers take a null array to mean the read failed and
		/// use only its first element.
		/// </summary>
		public async Task<uint[]> ReadUint32(ushort ModbusAddr, ushort RegAddr)
		{
			return await _sfcMaster.ReadUint32(ModbusAddr, RegAddr);
		}

		/// <summary>
		/// Same contract as ReadUint32, but the registers are returned as single-precision values.
		/// </summary>
		public async Task<Single[]> ReadFloat(ushort ModbusAddr, ushort RegAddr)
		{
			return await _sfcMaster.ReadFloat(ModbusAddr, RegAddr);
		}

		/// <summary>
		/// Uses the sensor address and PN register as they are at call time, so edits in the view
		/// apply to the next read without rebuilding the command.
		/// </summary>
		public async Task<bool> ReadSensorPN()
		{
			uint[] pRet = await ReadUint32(SensorModbusAddr, SensorPNRegAddr);
			if (pRet != null)
			{
				// Only the first element is kept, even if the array holds more.
				SensorPN = pRet[0];
				Message = Message + "\r\n" + "Read PN success!";
				return true;
			}
			Message = Message + "\r\n" + "Read PN failed!";
			return false;
		}

		/// <summary>
		/// On failure SensorValue keeps its last reading; only the log shows that this read failed.
		/// </summary>
		public async Task<bool> ReadSensorValue()
		{
			float[] pRet = await ReadFloat(SensorModbusAddr,SensorValueRegAddr);
			if (pRet != null)
			{
				SensorValue = pRet[0];
				Message = Message + "\r\n" + "Read measure value success!";
				return true;
			}
			Message = Message + "\r\n" + "Read measure value failed!";
			return false;
		}

		/// <summary>
		/// Same flow as ReadSensorPN, using the second sensor's address, register and result
		/// property.
		/// </summary>
		public async Task<bool> ReadSensorPN2()
		{
			uint[] pRet = await ReadUint32(SensorModbusAddr2, SensorPNRegAddr2);
			if (pRet != null)
			{
				SensorPN2 = pRet[0];
				Message = Message + "\r\n" + "Read PN2 success!";
				return true;
			}
			Message = Message + "\r\n" + "Read PN2 failed!";
			return false;
		}

		/// <summary>
		/// Same flow as ReadSensorValue, using the second sensor's address, register and result
		/// property.
		/// </summary>
		public async Task<bool> ReadSensorValue2()
		{
			float[] pRet = await ReadFloat(SensorModbusAddr2, SensorValueRegAddr2);
			if (pRet != null)
			{
				SensorValue2 = pRet[0];
				Message = Message + "\r\n" + "Read measure value2 success!";
				return true;
			}
			Message = Message + "\r\n" + "Read measure value2 failed!";
			return false;
		}

		/// <summary>
		/// Every operation grows this log by a CRLF and one line, so it accumulates for the life of
		/// the view model.
		/// </summary>
		private string _message;
		public string Message
		{
			get { return _message; }
			set
			{
				// The same equality-guard-then-notify pattern is used by every bindable property
				// below. Each append changes the text, so each append raises a notification.
				if (String.Equals(_message, value)) return;
				_message = value;
				RaisePropertyChanged(() => Message);
			}
		}

		/// <summary>
		/// Command properties are assigned only in the constructor; the guarded setter still lets a
		/// replacement command notify the view.
		/// </summary>
		private ReactiveCommand _restartCPUCommand;
		public ReactiveCommand RestartCPUCommand
		{
			get => _restartCPUCommand;
			set
			{
				if (Equals(_restartCPUCommand, value)) return;
				_restartCPUCommand = value;
				RaisePropertyChanged(() => RestartCPUCommand);
			}
		}

		private ReactiveCommand _resetBTLECommand;
		public ReactiveCommand ResetBTLECommand
		{
			get => _resetBTLECommand;
			set
			{
				if (Equals(_resetBTLECommand, value)) return;
				_resetBTLECommand = value;
				RaisePropertyChanged(() => ResetBTLECommand);
			}
		}

		private ReactiveCommand _paraSaveAsCsvCommand;
		public ReactiveCommand ParaSaveAsCsvCommand
		{
			get => _paraSaveAsCsvCommand;
			set
			{
				if (Equals(_paraSaveAsCsvCommand, value)) return;
				_paraSaveAsCsvCommand = value;
				RaisePropertyChanged(() => ParaSaveAsCsvCommand);
			}
		}

		/// <summary>
		/// Holds either one of the two fixed strings set by SetWorkStatus or the raw reply read by
		/// GetWorkStatus.
		/// </summary>
		private string _workStatus;
		public string WorkStatus
		{
			get => _workStatus;
			set
			{
				if (String.Equals(_workStatus, value)) return;
				_workStatus = value;
				RaisePropertyChanged(() => WorkStatus);
			}
		} // 未知，用户工作状态，工厂工作状态

		private ReactiveCommand _setWorkStatusCommand;
		public ReactiveCommand SetWorkStatusCommand
		{
			get => _setWorkStatusCommand;
			set
			{
				if (Equals(_setWorkStatusCommand, value)) return;
				_setWorkStatusCommand = value;
				RaisePropertyChanged(() => SetWorkStatusCommand);
			}
		}

		private ReactiveCommand _getWorkStatusCommand;
		public ReactiveCommand GetWorkStatusCommand
		{
			get => _getWorkStatusCommand;
			set
			{
				if (Equals(_getWorkStatusCommand, value)) return;
				_getWorkStatusCommand = value;
				RaisePropertyChanged(() => GetWorkStatusCommand);
			}
		}

		private ReactiveCommand _sysSetSerialCommand;
		public ReactiveCommand SysSetSerialCommand
		{
			get => _sysSetSerialCommand;
			set
			{
				if (Equals(_sysSetSerialCommand, value)) return;
				_sysSetSerialCommand = value;
				RaisePropertyChanged(() => SysSetSerialCommand);
			}
		}

		private ReactiveCommand _sysSetHardVersionCommand;
		public ReactiveCommand SysSetHardVersionCommand
		{
			get => _sysSetHardVersionCommand;
			set
			{
				if (Equals(_sysSetHardVersionCommand, value)) return;
				_sysSetHardVersionCommand = value;
				RaisePropertyChanged(() => SysSetHardVersionCommand);
			}
		} // 写硬件版本号

		private ReactiveCommand _sysReadCommand;
		public ReactiveCommand SysReadCommand
		{
			get => _sysReadCommand;
			set
			{
				if (Equals(_sysReadCommand, value)) return;
				_sysReadCommand = value;
				RaisePropertyChanged(() => SysReadCommand);
			}
		} // 读取系统参数

		/// <summary>
		/// These status fields and SysIsBrarelia are plain fields, so setting them raises no
		/// change notification and bound views will not refresh from them.
		/// </summary>
		public UInt16 SysRunStatus;
		public UInt16 SysCommStatus;
		public UInt16 SysCalibStatus;
		public UInt16 SysConfigStatus;
		/// <summary>
		/// A fixed seven-entry buffer that is filled in place by GetSystemParameters.
		/// </summary>
		public UInt16[] SysRsv = new UInt16[7];

		/// <summary>
		/// Both the CSV record and the view take the product number from here after a system read.
		/// </summary>
		private UInt32 _sysProductNumber;
		public UInt32 SysProductNumber
		{
			get => _sysProductNumber;
			set
			{
				if (_sysProductNumber == value) return;
				_sysProductNumber = value;
				RaisePropertyChanged(() => SysProductNumber);
			}
		} // 产品代号

		private string _sysDeviceName;
		public string SysDeviceName
		{
			get => _sysDeviceName;
			set
			{
				if (String.Equals(_sysDeviceName, value)) return;
				_sysDeviceName = value;
				RaisePropertyChanged(() => SysDeviceName);
			}
		}

		private string _sysSerial;
		public string SysSerial
		{
			get => _sysSerial;
			set
			{
				if (String.Equals(_sysSerial, value)) return;
				_sysSerial = value;
				RaisePropertyChanged(() => SysSerial);
			}
		} // 序列号

		private string _sysHardVersion;
		public string SysHardVersion
		{
			get => _sysHardVersion;
			set
			{
				if (String.Equals(_sysHardVersion, value)) return;
				_sysHardVersion = value;
				RaisePropertyChanged(() => SysHardVersion);
			}
		} //硬件版本

		private string _sysSoftVersion;
		public string SysSoftVersion
		{
			get => _sysSoftVersion;
			set
			{
				if (String.Equals(_sysSoftVersion, value)) return;
				_sysSoftVersion = value;
				RaisePropertyChanged(() => SysSoftVersion);
			}
		} // 软件版本

		public UInt16 SysIsBrarelia;

		private ReactiveCommand _readParaCommand;
		public ReactiveCommand ReadParaCommand
		{
			get => _readParaCommand;
			set
			{
				if (Equals(_readParaCommand, value)) return;
				_readParaCommand = value;
				RaisePropertyChanged(() => ReadParaCommand);
			}
		} // 读取配置参数命令

		private ReactiveCommand _writeParaCommand;
		public ReactiveCommand WriteParaCommand
		{
			get => _writeParaCommand;
			set
			{
				if (Equals(_writeParaCommand, value)) return;
				_writeParaCommand = value;
				RaisePropertyChanged(() => WriteParaCommand);
			}
		} // 写配置参数命令

		/// <summary>
		/// A plain field, so assigning it raises no notification. It is null until the first
		/// successful GetPara, and it is the shared state between reading, writing and CSV export.
		/// </summary>
		public MaBle2Para Para; 

		/// <summary>
		/// The USART1 and USART3 properties are editable copies of Para's fields. Edits stay here
		/// until SetPara copies them back.
		/// </summary>
		private UInt32 _usart1BaudRate; // USART1通讯波特率
		public UInt32 Usart1BaudRate
		{
			get => _usart1BaudRate;
			set
			{
				if (_usart1BaudRate == value) return;
				_usart1BaudRate = value;
				RaisePropertyChanged(() => Usart1BaudRate);
			}
		}

		private UInt16 _usart1Databits; // USART1通讯数据位
		public UInt16 Usart1Databits
		{
			get => _usart1Databits;
			set
			{
				if (_usart1Databits == value) return;
				_usart1Databits = value;
				RaisePropertyChanged(() => Usart1Databits);
			}
		}

		private UInt16 _usart1Stopbits; // USART1通讯停止位
		public UInt16 Usart1Stopbits
		{
			get => _usart1Stopbits;
			set
			{
				if (_usart1Stopbits == value) return;
				_usart1Stopbits = value;
				RaisePropertyChanged(() => Usart1Stopbits);
			}
		}

		private UInt16 _usart1Parity; // USART1通讯校验位
		public UInt16 Usart1Parity
		{
			get => _usart1Parity;
			set
			{
				if (_usart1Parity == value) return;
				_usart1Parity = value;
				RaisePropertyChanged(() => Usart1Parity);
			}
		}

		/// <summary>
		/// This text form of parity, and not the numeric one above, is what SetPara sends.
		/// </summary>
		private string _sUsart1Parity; // USART1通讯校验位对应文本
		public string sUsart1Parity
		{
			get => _sUsart1Parity;
			set
			{
				if (String.Equals(_sUsart1Parity, value)) return;
				_sUsart1Parity = value;
				RaisePropertyChanged(() => sUsart1Parity);
			}
		}

		private UInt32 _usart3BaudRate; // USART3通讯波特率
		public UInt32 Usart3BaudRate
		{
			get => _usart3BaudRate;
			set
			{
				if (_usart3BaudRate == value) return;
				_usart3BaudRate = value;
				RaisePropertyChanged(() => Usart3BaudRate);
			}
		}

		private UInt16 _usart3Databits; // USART3通讯数据位
		public UInt16 Usart3Databits
		{
			get => _usart3Databits;
			set
			{
				if (_usart3Databits == value) return;
				_usart3Databits = value;
				RaisePropertyChanged(() => Usart3Databits);
			}
		}

		private UInt16 _usart3Stopbits; // USART3通讯停止位
		public UInt16 Usart3Stopbits
		{
			get => _usart3Stopbits;
			set
			{
				if (_usart3Stopbits == value) return;
				_usart3Stopbits = value;
				RaisePropertyChanged(() => Usart3Stopbits);
			}
		}

		private UInt16 _usart3Parity; // USART3通讯校验位
		public UInt16 Usart3Parity
		{
			get => _usart3Parity;
			set
			{
				if (_usart3Parity == value) return;
				_usart3Parity = value;
				RaisePropertyChanged(() => Usart3Parity);
			}
		}

		/// <summary>
		/// As for USART1, only this text parity is copied back into Para on write.
		/// </summary>
		private string _sUsart3Parity; // USART3通讯校验位对应文本
		public string sUsart3Parity
		{
			get => _sUsart3Parity;
			set
			{
				if (String.Equals(_sUsart3Parity, value)) return;
				_sUsart3Parity = value;
				RaisePropertyChanged(() => sUsart3Parity);
			}
		}

		/// <summary>
		/// Defaults to 10 in the constructor; it is read fresh on each PN or value read of the
		/// first sensor.
		/// </summary>
		private UInt16 _sensorModbusAddr;
		public UInt16 SensorModbusAddr
		{
			get => _sensorModbusAddr;
			set
			{
				if (_sensorModbusAddr == value) return;
				_sensorModbusAddr = value;
				RaisePropertyChanged(() => SensorModbusAddr);	
			}
		} // 传感器modbus地址

		/// <summary>
		/// Read with ReadUint32, so the register's contents arrive as unsigned 32-bit values.
		/// </summary>
		private UInt16 _sensorPNRegAddr;
		public UInt16 SensorPNRegAddr
		{
			get => _sensorPNRegAddr;
			set
			{
				if (_sensorPNRegAddr == value) return;
				_sensorPNRegAddr = value;
				RaisePropertyChanged(() => SensorPNRegAddr);
			}
		} // 传感器产品序列号寄存器

		/// <summary>
		/// Holds the first value returned by the last successful PN read; a failed read leaves it
		/// unchanged.
		/// </summary>
		private UInt32 _sensorPN;
		public UInt32 SensorPN
		{
			get => _sensorPN;
			set
			{
				if (_sensorPN == value) return;
				_sensorPN = value;
				RaisePropertyChanged(() => SensorPN);
			}
		}

		private ReactiveCommand _readPNCommand;
		public ReactiveCommand ReadPNCommand
		{
			get => _readPNCommand;
			set
			{
				if (Equals(_readPNCommand, value)) return;
				_readPNCommand = value;
				RaisePropertyChanged(() => ReadPNCommand);
			}
		} // 读传感器产品序列号

		/// <summary>
		/// Read with ReadFloat, so the register's contents are taken as single-precision values.
		/// </summary>
		private UInt16 _sensorValueRegAddr;
		public UInt16 SensorValueRegAddr
		{
			get => _sensorValueRegAddr;
			set
			{
				if (_sensorValueRegAddr == value) return;
				_sensorValueRegAddr = value;
				RaisePropertyChanged(() => SensorValueRegAddr);
			}
		} // 传感器测量值寄存器

		/// <summary>
		/// The float equality guard never matches NaN, so storing NaN again still raises a
		/// notification.
		/// </summary>
		private float _sensorValue;
		public float SensorValue
		{
			get => _sensorValue;
			set
			{
				if (_sensorValue == value) return;
				_sensorValue = value;
				RaisePropertyChanged(() => SensorValue);
			}
		}

		private ReactiveCommand _readValueCommand;
		public ReactiveCommand ReadValueCommand
		{
			get => _readValueCommand;
			set
			{
				if (Equals(_readValueCommand, value)) return;
				_readValueCommand = value;
				RaisePropertyChanged(() => ReadValueCommand);
			}
		} // 读传感器测量值

		/// <summary>
		/// Defaults to 60, which keeps the second sensor's reads apart from the first sensor's on
		/// the same bus.
		/// </summary>
		private UInt16 _sensorModbusAddr2;
		public UInt16 SensorModbusAddr2
		{
			get => _sensorModbusAddr2;
			set
			{
				if (_sensorModbusAddr2 == value) return;
				_sensorModbusAddr2 = value;
				RaisePropertyChanged(() => SensorModbusAddr2);
			}
		} // 传感器2 modbus地址

		/// <summary>
		/// Starts with the same register as the first sensor and can be changed independently.
		/// </summary>
		private UInt16 _sensorPNRegAddr2;
		public UInt16 SensorPNRegAddr2
		{
			get => _sensorPNRegAddr2;
			set
			{
				if (_sensorPNRegAddr2 == value) return;
				_sensorPNRegAddr2 = value;
				RaisePropertyChanged(() => SensorPNRegAddr2);
			}
		} // 传感器2产品序列号寄存器

		/// <summary>
		/// Updated only by ReadSensorPN2 on success.
		/// </summary>
		private UInt32 _sensorPN2;
		public UInt32 SensorPN2
		{
			get => _sensorPN2;
			set
			{
				if (_sensorPN2 == value) return;
				_sensorPN2 = value;
				RaisePropertyChanged(() => SensorPN2);
			}
		}

		private ReactiveCommand _readPNCommand2;
		public ReactiveCommand ReadPNCommand2
		{
			get => _readPNCommand2;
			set
			{
				if (Equals(_readPNCommand2, value)) return;
				_readPNCommand2 = value;
				RaisePropertyChanged(() => ReadPNCommand2);
			}
		} // 读传感器2产品序列号

		/// <summary>
		/// Starts with the same register as the first sensor's value register and can be changed
		/// independently.
		/// </summary>
		private UInt16 _sensorValueRegAddr2;
		public UInt16 SensorValueRegAddr2
		{
			get => _sensorValueRegAddr2;
			set
			{
				if (_sensorValueRegAddr2 == value) return;
				_sensorValueRegAddr2 = value;
				RaisePropertyChanged(() => SensorValueRegAddr2);
			}
		} // 传感器2测量值寄存器

		/// <summary>
		/// Holds the first float from the last successful second-sensor value read; as with
		/// SensorValue, NaN always notifies.
		/// </summary>
		private float _sensorValue2;
		public float SensorValue2
		{
			get => _sensorValue2;
			set
			{
				if (_sensorValue2 == value) return;
				_sensorValue2 = value;
				RaisePropertyChanged(() => SensorValue2);
			}
		}

		/// <summary>
		/// Bound to ReadSensorValue2, whose boolean result becomes the command's output.
		/// </summary>
		private ReactiveCommand _readValueCommand2;
		public ReactiveCommand ReadValueCommand2
		{
			get => _readValueCommand2;
			set
			{
				if (Equals(_readValueCommand2, value)) return;
				_readValueCommand2 = value;
				RaisePropertyChanged(() => ReadValueCommand2);
			}
		} // 读传感器2测量值
	}
}
