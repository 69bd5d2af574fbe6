/*
 * These view models adapt shared device pages to particular products and run firmware updates over
 * Modbus RTU. The SP700 and SP910 page models both replace the System page with the boot view
 * model. SP700 builds a reduced page set for pH/ORP products. SP910 adds a user-method page ahead
 * of System on non-boot connections. The boot view model's update command loads a .zip or .bin
 * image, checks hardware compatibility and format, and sends up to two images through the shared
 * firmware-update view model. It then reports the result and asks for the device to disconnect.
 */
using ReactiveUI;
using torsaTix.Core;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.PC.Helpers;
using System;
using System.Collections.Generic;

namespace torsaTix.PC.ViewModels
{
	/// <summary>
	/// Holds one colour method's values as settable properties, with no logic of its own.
	/// </summary>
	public class Sp700ColorMethod
	{
		public int Index {get; set;}
		public string Name { get; set; }
		public string AdChannel {get; set;}
		public ushort TimeSec1 {get; set;}
		public ushort TimeSec2 { get; set; }
		public ushort TimeSec3 { get; set; }
		public ushort ZeroValue {get; set;}
		public ushort SampleValue { get; set; }
		public float Max {get; set;}
		public float Slope {get; set;}
		public float Intercept { get; set; }
		public float DefSlope { get; set; }
		public float DefIntercept {get; set;}
		public float Absb {get; set;}

		public ushort UnitId { get; set; }
	}

	public class SP700ViewModel : Core.ViewModels.SP700ViewModel
	{
		public SP700ViewModel() : base(null)
		{
		}
		protected override void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			// Passing this makes the page model the boot view model's parent, so firmware updates
			// on this page go through the zip/bin flow below.
			System = new SpXXXBootViewModel(rtuDevice, param, SystemParam, this);
		}

		protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			bool ret = false;

			if (ProductIdExtension.IspHORPModel(param.ProductId))
			{   // torsaTix-pH_ORP인 경우
				CreateSystemViewModel(rtuDevice, param);
				// System is added before the reading page, so it comes first in the page list.
				DevicePageItems.Add(System);

				// rtuDevice may be null and the master is cast with as, so the reading page gets
				// null unless the master is the BLE pH/ORP type.
				var reading = new pH_ORP_ReadingViewModel(rtuDevice?.ModbusRtuMaster as pH_ORP_ModbusBleMaster, param);
				DevicePageItems.Add(reading);

				// Returning here without calling the base means the base's usual page set is not
				// built for pH/ORP products.
				ret = true;
			}
			else
			{   // 이외의 torsaTix
				ret = base.CreateSubViewModels(rtuDevice, param);
			}

			return ret;
		}
	}

	public class SP910ViewModel : Core.ViewModels.SP910ViewModel
	{
		public SP910UserMethodViewModel UserMethod
		{
			get => userMethod;
			set
			{
				// Assigning the same instance again raises no change notification.
				if (Equals(userMethod, value))
				{
					return;
				}

				userMethod = value;
				RaisePropertyChanged(() => UserMethod);
			}
		}
		private SP910UserMethodViewModel userMethod;

		public SP910ViewModel() : base(null)
		{
		}

		protected override void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			System = new SpXXXBootViewModel(rtuDevice, param, SystemParam, this);
		}

		protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			// The base runs first so that System is already in DevicePageItems before its index is
			// looked up.
			var isSP910 = base.CreateSubViewModels(rtuDevice, param);

			if (!param.IsBoot)
			{
				// IndexOf gives -1 if System is not in the list, and Insert rejects that with an
				// exception, so System must have been added by the base.
				var indexOfSystem = DevicePageItems.IndexOf(System);
				if (ProductId != ProductId.EXEM)
				{
					UserMethod = new SP910UserMethodViewModel(rtuDevice, param.ProductId);
					// Inserting at System's index puts the user method directly before System and
					// moves System one place later.
					DevicePageItems.Insert(indexOfSystem, UserMethod);
				}
			}
			return isSP910;
		}
	}


	public class SpXXXBootViewModel : FileBootViewModel
	{
		/// <summary>
		/// The as cast yields null if the update view model is of another type, and
		/// BootRtuMasterExecute dereferences this property.
		/// </summary>
		public torsaTix.Core.ViewModels.SP7X9X4X.SpUpdateFirmwareViewModel SpUpdateFirmwareViewModel
		{
			get
			{
				return UpdateFirmwareViewModel as torsaTix.Core.ViewModels.SP7X9X4X.SpUpdateFirmwareViewModel;
			}
		}

		private string curHardVersion;

		public SpXXXBootViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
			: base(rtuDevice, param, new SystemParam() { ProductId = param.ProductId }, null)
		{
			curHardVersion = param.HardVersion;

			UpdateFirmwareCommand = ReactiveCommand.CreateFromTask<int>(BootRtuMasterExecute);
		}

		public SpXXXBootViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param, SystemParam system, DevicePageViewModel parentViewModel)
			: base(rtuDevice, param, system, parentViewModel)
		{
			curHardVersion = param.HardVersion;
			UpdateFirmwareCommand = ReactiveCommand.CreateFromTask<int>(BootRtuMasterExecute);
		}

		/// <summary>
		/// Returns 0 on success and 1 when there is nothing to send or a check fails; otherwise it
		/// returns the update call's code. A code of 2 selects the not-supported message.
		/// </summary>
		async System.Threading.Tasks.Task<int> BootRtuMasterExecute()
		{
			UpdateFirmwareViewModel.Progress = 0;

			SpBinFile opcSetBinFile = null;
			SpBinFile appSetBinFile = null;

			string ext = System.IO.Path.GetExtension(BinFilePath);
			// Lower-casing makes the extension match case-insensitive; any other extension leaves
			// both images null and returns 1 below.
			if (ext?.ToLower() == ".zip")
			{
				using (var archive = new System.IO.Compression.ZipArchive(System.IO.File.OpenRead(BinFilePath), System.IO.Compression.ZipArchiveMode.Read, false))
				{
					foreach (System.IO.Compression.ZipArchiveEntry entry in archive.Entries)
					{
						var entryStream = entry.Open();
						using (var ms = new System.IO.MemoryStream())
						{
							entryStream.CopyTo(ms);
							// Each entry is fully buffered, and entries with format errors are
							// skipped. A later entry of the same kind replaces an earlier one, so
							// at most one app image and one other image are kept.
							var binFile = new SpBinFile(ms.ToArray(), ProductId);
							if (binFile.FormatError != 0)
								continue;

							if (binFile.IsApp)
								appSetBinFile = binFile;
							else
								opcSetBinFile = binFile;
						}
					}
				}
			}
			else if (ext?.ToLower() == ".bin")
			{
				var bytes = await OpenFile();

				if (bytes == null)
					return 1;

				// A .bin file always goes into the app slot, whatever its IsApp says, and it is
				// not filtered for format errors here.
				appSetBinFile = new SpBinFile(bytes, ProductId);
			}

			if (appSetBinFile == null && opcSetBinFile == null)
				return 1;

			// Only the listed products get the hardware-version check; other products skip it.
			if (ProductIdExtension.IsSP710(ProductId) || ProductIdExtension.IsSP710B(ProductId)
					|| ProductId == ProductId.SP210 || ProductId == ProductId.SP350
					|| ProductId == ProductId.HW400
					|| ProductId == ProductId.SP350P || ProductId == ProductId.SP350RO
					|| ProductId == ProductId.SP380 || ProductId == ProductId.SP380P
					|| ProductIdExtension.IsSp395(ProductId) || ProductIdExtension.IsSp400(ProductId)
					)
			{
				var hardVer = 0.0f;
				if (curHardVersion != null && appSetBinFile != null)
				{
					// Drops the first character of the hardware version and parses the rest as a
					// float, e.g. "V3.0" gives 3.0. An empty string skips the check, like a missing
					// one; a remainder that is not numeric stops the update like a mismatch.
					// An app image with Info "02" needs hardware above 2.8, and any other app
					// image needs 2.8 or below; either mismatch stops the update before anything
					// is written.
					if (curHardVersion.Length > 0
						&& (!float.TryParse(curHardVersion.Substring(1, curHardVersion.Length - 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hardVer)
						|| (appSetBinFile.Info == "02" && hardVer <= 2.8)
						|| (appSetBinFile.Info != "02" && hardVer > 2.8)))
					{
						System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, TranslateHelper.GetString("firmware_version_mismatch"), "torsaTix", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
						return 1;
					}
				}
			}

			// This catches a faulty .bin image; zip entries with errors were already dropped.
			if ((appSetBinFile != null && appSetBinFile.FormatError != 0) || (opcSetBinFile != null && opcSetBinFile.FormatError != 0))
			{
				System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, TranslateHelper.GetString("firmware_not_supported"), "torsaTix", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
				return 1;
			}

			// The count of images to send (1 or 2) is passed along with each image's step number.
			int totalFile = 0;

			if (appSetBinFile != null && appSetBinFile.FormatError == 0)
				totalFile++;
			if (opcSetBinFile != null && opcSetBinFile.FormatError == 0)
				totalFile++;

			int ret = 0;

			if (appSetBinFile != null)
			{
				BinInfo = appSetBinFile.Info;
				ret = await SpUpdateFirmwareViewModel.UpdateFirmwareAsync(System.IO.Path.GetFileName(BinFilePath), appSetBinFile.Bytes.Length,
						appSetBinFile.Bytes, ProgressAction, !IsFactory, 1, totalFile, appSetBinFile.IsApp);
			}

			// The second image is sent only outside boot mode, and only if the app update
			// succeeded or there was no app image. For example, a zip holding only a non-app image
			// keeps ret at 0, so that image is sent as step 2 of 1.
			if (IsBootMode == false && ret == 0 && opcSetBinFile != null)
			{
				BinInfo = opcSetBinFile.Info;
				ret = await SpUpdateFirmwareViewModel.UpdateFirmwareAsync(System.IO.Path.GetFileName(BinFilePath), opcSetBinFile.Bytes.Length,
						opcSetBinFile.Bytes, ProgressAction, !IsFactory, 2, totalFile, opcSetBinFile.IsApp);
			}

			if (ret == 0)
			{
				System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, TranslateHelper.GetString("firmware_updated"), "torsaTix", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			}
			else
			{
				string msg = TranslateHelper.GetString("firmware_update_failed");
				if (ret == 2)
				{
					msg = TranslateHelper.GetString("firmware_update_not_supported");
				}
				System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, msg, "torsaTix", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}

			// Every attempt that reaches sending ends with a disconnect request, whether it
			// succeeded or failed; the earlier returns of 1 skip it.
			MessageBus.Current.SendMessage(new torsaTix.Shared.Messages.DisconnectDeviceMessage(ProductId, SerialNum));

			return ret;
		}

		public override async System.Threading.Tasks.Task StartTab()
		{
			// Device value reading is paused while this tab is active and resumed by StopTab.
			ToggleDeviceValueReading(false);
			await System.Threading.Tasks.Task.Yield();
		}

		public override void StopTab()
		{
			ToggleDeviceValueReading(true);
		}
	}
}
