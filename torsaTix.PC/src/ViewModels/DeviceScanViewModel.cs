/*
 * Backs the PC device list: it extends the shared scan view model with USB RS-485 serial
 * connection, a Wi-Fi scan dialog and disconnect-by-restart. Connection requests travel over the
 * ReactiveUI message bus. ConnectUsbRS485 or the Wi-Fi dialog posts a message, and subscriptions
 * made in the constructor answer on the UI thread by connecting a Modbus RTU device or starting a
 * scan. The device count drives IsDeviceEmpty, SelectedIndex and whether Disconnect can run. Each
 * change of selection is sent on as a DeviceItemMessage. Parity and Baud are static, so the values
 * from the last serial dialog are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Views;
using ReactiveUI;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.PC.Helpers;
using torsaTix.PC.Messages;
using torsaTix.PC.Views;
using torsaTix.PC.WpfUserDialog;
using torsaTix.Rn4020;
using torsaTix.Shared.Message;
using torsaTix.Shared.Messages;

namespace torsaTix.PC.ViewModels
{
	public class DeviceScanViewModel : Core.ViewModels.DeviceScanViewModel
	{
		private MainViewModel _mainVm;
		private ReactiveCommand _ConnectUsbRS485Command;
		private ReactiveCommand _connectWifiCommand;
		private ReactiveCommand _disconnectCommand;
		private bool _isDeviceEmpty;
		private ItemViewModel _selectedItem;
		private int _selectedIndex;

		public static int Parity { get; set; }
		public static int Baud { get; set; }



		public DeviceScanViewModel(MainViewModel mainVm)
		{
			MainViewModel = mainVm;

			// These starting values match what the CountChanged handler sets for an empty list, so
			// bindings agree before any device appears.
			SelectedIndex = -1;
			IsDeviceEmpty = true;

			// The command always passes Modbus address 0, which makes ConnectUsbRS485 refuse an
			// adapter that is already listed instead of adding another address on it.
			ConnectUsbRS485Command = ReactiveCommand.CreateFromTask(async () => { await ConnectUsbRS485(0); });
			// ==============================================
			// ConnectWifiCommand
			// ==============================================
			ConnectWifiCommand = ReactiveCommand.Create(() =>
			{
				var connectWifiWindow = new ConnectWifiWindow
				{
					Owner = Application.Current.MainWindow
				};
				// ShowDialog returns a nullable bool, and only an explicit true posts the SSID;
				// cancelling or closing the window does nothing.
				if (connectWifiWindow.ShowDialog() == true)
					MessageBus.Current.SendMessage(new WifiScanMessage(connectWifiWindow.ViewModel.DeviceSsid));
			});
			// IsUsingWifi is set before StartScanCommand runs, so the scan started with the SSID
			// already sees Wi-Fi mode.
			MessageBus.Current.Listen<WifiScanMessage>()
				.Subscribe(m =>
				{
					IsUsingWifi = true;
					StartScanCommand.Execute(m.DeviceSsid);
				});

			// ==============================================
			// IsDeviceEmpty 変化
			// ==============================================
			Devices.CountChanged
				.Subscribe(count =>
				{
					if (count > 0)
					{
						// An index of -1 (nothing selected) becomes 0, and an index of 1 or more
						// is kept, so a user's choice survives devices being added.
						if (SelectedIndex <= 0)
							// 選択されていなければ最初の要素を選択しておく
							SelectedIndex = 0;
						IsDeviceEmpty = false;
					}
					else
					{
						IsDeviceEmpty = true;
						SelectedIndex = -1;
					}
				});

			this.WhenAnyValue(x => x.SelectedItem)
				.Subscribe(item =>
				{
					// Only DeviceItemViewModel has a boot mode; any other item type, or a null
					// selection, sends IsInBoot as false.
					var d = item as DeviceItemViewModel;
					MessageBus.Current.SendMessage(
						new DeviceItemMessage {ItemVm = item, IsInBoot = d != null && d.IsBootMode});
				});
			// StartWith(0) gives the command a starting value of false, so Disconnect stays
			// disabled until a count change reports at least one device.
			DisconnectCommand = ReactiveCommand.Create(Disconnect,
				Devices.CountChanged.StartWith(0).Select(count => count > 0));

			// ==============================================
			// serial device message
			// ==============================================
			MessageBus.Current.Listen<SerialDeviceMessage>()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(async msg =>
				{
					// This handler runs on the main thread because the failure path opens windows.
					// When ConnectRtuDevice reports no connection and ST71XYModem is set, the boot
					// window opens. If that window returns false, the device is disconnected;
					// otherwise an error toast is shown for 2000 ms.
					if (!(await ConnectRtuDevice(msg.Guid, msg.SerialModbusRtuDevice, msg.macAddress, msg.ModbusAddress))
						.Connected)
					{
						if (ST71XYModem)
						{
							var bootWindow = new ST71XBootWindow((ModbusRtuDevice) (msg.SerialModbusRtuDevice));
							if (bootWindow.ShowDialog() == false)
								await msg.SerialModbusRtuDevice.DisconnectAsyc(0, true);
						}
						else
						{
							(Mvx.Resolve<IUserDialogs>() as WpfUserDialogs)?.ShowError(Properties.Resources.DeviceScanViewModel_Comm_Error,2000);
                        }
					}
				});

			// Follows the same connect, boot-window or error flow as the serial handler, here for
			// a BLE-attached Modbus RTU device.
			MessageBus.Current.Listen<SystemBleDeviceMessage>()
				.ObserveOn(RxApp.MainThreadScheduler)
				.Subscribe(async msg =>
				{
					if (!(await ConnectRtuDevice(msg.Guid, msg.SystemBleModbusRtuDevice, msg.macAddress,
							msg.ModbusAddress)).Connected)
					{
						if (ST71XYModem)
						{
							var bootWindow = new ST71XBootWindow((ModbusRtuDevice)(msg.SystemBleModbusRtuDevice));
							if (bootWindow.ShowDialog() == false)
								await msg.SystemBleModbusRtuDevice.DisconnectAsyc(0, true);
						}
						else
						{
							(Mvx.Resolve<IUserDialogs>() as WpfUserDialogs)?.ShowError(
								Properties.Resources.DeviceScanViewModel_Comm_Error, 2000);
						}
					}
				});

			// ==============================================
			// disconnect
			// ==============================================
			MessageBus.Current.Listen<DisconnectDeviceMessage>()
				.Subscribe(msg =>
				{
					// A device matches only if both the serial number and the product ID are
					// equal. Only the first match is removed, and items that are not
					// DeviceItemViewModel are never removed.
					var removeItem = _deviceItems.FirstOrDefault(d => d.SerialNumber == msg.SerialNumber && d.ProductId == msg.ProductId) as DeviceItemViewModel;
					if(removeItem != null)
					{
						_deviceItems.Remove(removeItem);
						LogUtil.Info(string.Format(Properties.Resources.DeviceScanViewModel_DebugOutput, _deviceItems.Count));
					}		
				});
		}

		/// <summary>
		/// Reads parity and baud from a dialog and lists the serial ports, asking which one to use
		/// when there are several. It then reuses or opens that adapter and, on success, posts a
		/// SerialDeviceMessage for the constructor's handler to connect. An address of 0 accepts
		/// only an adapter that is not yet listed.
		/// </summary>
		public async Task ConnectUsbRS485(byte modbusAddress)
		{
			var dlg = Mvx.Resolve<IUserDialogs>() as WpfUserDialogs;
			// Without the WPF dialog implementation the method returns at once, and Parity and
			// Baud keep their earlier values.
			if (dlg == null)
			{
				return;
			}
			var result = await dlg.SelectionConfirmAsync(new LoginConfig()
			{
				OkText = Properties.Resources.G_OK,
				Title = "Serial Setting",
				LoginPlaceholder = "Even",
				PasswordPlaceholder = "9600",
			});
			// The first field is read for parity and the second for baud. Parity is 2 for Even, 1
			// for Odd, 0 for anything else.
			if (result.LoginText == "Even")
			{
				Parity = 2;
			}
			else if (result.LoginText == "Odd")
			{
				Parity = 1;
			}
			else
			{
				Parity = 0;
			}
			// The second field holds the baud rate as text; for example, "9600" gives Baud 9600.
			Baud = int.Parse(result.Password);

			var errorCode = 0;
			// The missing-adapter case only records errorCode 1 here, and the message is shown at
			// the end of the method.
			if (!global::System.IO.Ports.SerialPort.GetPortNames().Any())
			{
				errorCode = 1;
			}
			else
			{
				var mldpMacs =
					global::System.IO.Ports.SerialPort.GetPortNames().Select(port => new ScanResult(port, string.Empty, port)).ToArray();
				var macIndex = 0;
				// With exactly one port, index 0 is used directly. With several, the user picks
				// one, and cancelling returns without connecting.
				if (mldpMacs.Length > 1)
				{
					var connectBleWindow = new ConnectBleViewModel(mldpMacs);
					if ((await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate(connectBleWindow))
						&& connectBleWindow.DialogResult)
					{
						macIndex = connectBleWindow.SelectedBleIndex;
					}
					else
					{
						return;
					}
				}

				SerialModbusRtuDevice device = null;
				var connect = false;
				// Devices already in the list are recognised by the GUID that
				// SerialAdapter.GetGuid derives from the port name.
				var existDevice =
					Devices.FirstOrDefault(item => item.DeviceGuid == SerialAdapter.GetGuid(mldpMacs[macIndex].PortName));
				if (existDevice != null)
				{
					if (modbusAddress == 0)
					{
						ShowMessageBox(TranslateHelper.GetString("USB_485_Adapter_conected"),
							TranslateHelper.GetString("USB_485_Adapter"), MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					// The same adapter already serving this Modbus address is refused, so one
					// slave is never listed twice.
					if (Devices.Any(item =>
						item.DeviceGuid == SerialAdapter.GetGuid(mldpMacs[macIndex].PortName) &&
						item is DeviceItemViewModel d && d.ModbusAddress == modbusAddress))
					{
						ShowMessageBox(TranslateHelper.GetString("USB_485_Adapter_conect_failed"),
							TranslateHelper.GetString("USB_485_Adapter"), MessageBoxButton.OK, MessageBoxImage.Error);
						return;
					}

					// Reuses the listed device's serial connection so another address can share
					// the open port. If the listed item is not a DeviceItemViewModel, connect
					// stays false and the open-failed message appears.
					if (existDevice is DeviceItemViewModel cur)
					{
						device = cur.ModbusRtuDevice as SerialModbusRtuDevice;
						connect = true;
					}
				}
				else
				{
					var serialAdapter = new SerialAdapter();
					// The device object is built even when Open fails, but connect stays false, so
					// the failure message is shown instead of posting.
					connect = serialAdapter.Open(mldpMacs[macIndex].PortName, Baud,Parity);
					device = new SerialModbusRtuDevice(false, serialAdapter.SerialPort, mldpMacs[macIndex].PortName,
						serialAdapter.Guid, false, Baud);
                }

				if (connect && device != null)
				{
					MessageBus.Current.SendMessage(new SerialDeviceMessage
					{
						Guid = device.Guid,
						SerialModbusRtuDevice = device,
						ModbusAddress = modbusAddress,
					});
				}
				else
				{
					ShowMessageBox(TranslateHelper.GetString("USB_485_Adapter_open_failed"),
						TranslateHelper.GetString("USB_485_Adapter"), MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}

			if (errorCode == 1)
			{
				ShowMessageBox(TranslateHelper.GetString("USB_485_Adapter_not_found"),
					TranslateHelper.GetString("USB_485_Adapter"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		

		public MainViewModel MainViewModel
		{
			get => _mainVm;
			set
			{
				if (Equals(_mainVm, value))
					return;
				_mainVm = value;
				RaisePropertyChanged(nameof(MainViewModel));
			}
		}


		public ReactiveCommand ConnectUsbRS485Command
		{
			get => _ConnectUsbRS485Command;
			protected set
			{
				if (Equals(_ConnectUsbRS485Command, value))
					return;
				_ConnectUsbRS485Command = value;
				RaisePropertyChanged(nameof(ConnectUsbRS485Command));
			}
		}


		public ReactiveCommand ConnectWifiCommand
		{
			get => _connectWifiCommand;
			set
			{
				if (Equals(_connectWifiCommand, value))
					return;

				_connectWifiCommand = value;
				RaisePropertyChanged(nameof(ConnectWifiCommand));
			}
		}


		public ReactiveCommand DisconnectCommand
		{
			get => _disconnectCommand;
			set
			{
				if (Equals(_disconnectCommand, value))
					return;

				_disconnectCommand = value;
				RaisePropertyChanged(nameof(DisconnectCommand));
			}
		}


		public bool IsDeviceEmpty
		{
			get => _isDeviceEmpty;
			set
			{
				if (_isDeviceEmpty == value)
					return;

				_isDeviceEmpty = value;
				RaisePropertyChanged(nameof(IsDeviceEmpty));
			}
		}

		/// <summary>
		/// Only waits two seconds; because the method is async void, callers cannot await it or
		/// observe its completion.
		/// </summary>
		internal async void OnActivated()
		{
			await Task.Delay(2000);

		}


		public ItemViewModel SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (Equals(_selectedItem, value))
					return;

				_selectedItem = value;
				RaisePropertyChanged(nameof(SelectedItem));
			}
		}


		public int SelectedIndex
		{
			get => _selectedIndex;
			set
			{
				if (_selectedIndex == value)
					return;

				_selectedIndex = value;
				RaisePropertyChanged(nameof(SelectedIndex));
			}
		}

		/// <summary>
		/// 切断
		/// </summary>
		void Disconnect()
		{
			// Starts a new instance of the process and closes this WPF application, so every
			// connection is dropped, not just the selected device.
			global::System.Windows.Forms.Application.Restart();
			Application.Current.Shutdown();
		}


		/// <summary>
		/// Always answers ST500, whatever the system parameters, without asking the user.
		/// </summary>
		protected override async Task<ProductId> UserDialogsChooseProductId(SystemParam system)
		{
			// モデル名を返す
			return await Task.FromResult(ProductId.ST500);
		}


		/// <summary>
		/// Adds one simulated LS202 level device, but only when the list is empty. The device is
		/// registered in the BLE service's modbus map under a fresh GUID so that lookups by GUID
		/// find it, and then its reading task starts.
		/// </summary>
		public override void CreateSimulatorDevices()
		{
			if (_deviceItems.Count > 0)
				return;
			var modbus = Mvx.Resolve<IBleDeviceService>().BleModbuses;
			var device = new SerialModbusRtuDevice(false, null, "SIMULATOR", Guid.NewGuid(), false, 2, 9600);
			var sp = new SystemParam {ProductId = ProductId.LS202};
			device.CreateModbusRtuMaster(11, sp, SlaveMode.App, "SIMULATOR");
			modbus[device.Guid] = device;
			var item = new LevelItemViewModel(sp, device, false) {Status = global::torsaTix.Mldp.MldpStatus.Ready};
			item.SerialNumber = "201705";
			_deviceItems.Add(item);
			item.StartReadingTask();
		}

		protected MessageBoxResult ShowMessageBox(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
		{
			Mvx.IoCProvider.Resolve<IMvxViewsContainer>();
			// Cancel is returned if the delegate has not set a result by the time
			// InvokeOnMainThread returns.
			MessageBoxResult result = MessageBoxResult.Cancel;
			InvokeOnMainThread(() =>
			{
				result = MessageBox.Show(messageBoxText, caption, button, icon);
			}, true);

			return result;
		}
	}
}
