/*
 * Builds the PC version of the SP4xx device page by choosing a system view model for boot or
 * normal mode and adding a settings page depending on product and hardware version.
 * CreateSystemViewModel works out the isOldSP400Platform flag from the hardware version, and
 * CreateSubViewModels reads it, so the flag must be set before the sub view models are built.
 */
using System;
using torsaTix.Core;
using torsaTix.Core.Services;
using torsaTix.Core.ViewModels;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Modbus;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Modbus.Boot;
using Acr.UserDialogs;
using torsaTix.PC.ViewModels;
using torsaTix.Model;

namespace torsaTix.PC.ViewModels
{
	public class SP4xxPageViewModel : torsaTix.Shared.ViewModels.SP7X9X4X.SP4xxPageViewModel
	{
		public SP4xxPageViewModel(Sp4XxItemViewModel itemViewModel, DevicePageParameter param) : base(null)
		{
			if (param.IsBoot)
			{
				if (itemViewModel.YModemBoot != null)
				{
					System = 
						new SP400BootViewModel(null, itemViewModel.YModemBoot, param.ProductId);
				}

				// This check runs after the YModem one, so when both devices are present the
				// Modbus RTU boot view model is the one kept.
				if (itemViewModel.ModbusRtuDevice != null)
				{
					System = 
						new SP400BootViewModel(itemViewModel.ModbusRtuDevice, param);
				}
			}

			isOldSP400Platform = true;
		}

		protected override void CreateSystemViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
            if (!param.IsBoot)
            {
                if (ProductId.IsSp400() || ProductId.IsSp350() || ProductId.IsEM400() || ProductId.IsEM401() || ProductId.IsSp380() || ProductId.IsSp380P() || ProductId.IsSp395())
                {
                    // When the hardware version is null or empty, the flag keeps its earlier
                    // value.
                    if (param.HardVersion != null && param.HardVersion != "")
                    {
                        string ver = param.HardVersion;
                        // A version such as "Bluetooth1.6" becomes "v1.6", which is at least
                        // "v1.5", so the platform counts as new; "Bluetooth1.4" gives "v1.4" and
                        // stays old.
                        if (ver.StartsWith("Bluetooth"))
                        {
                            ver = ver.Replace("Bluetooth", "v");
                        }

                        isOldSP400Platform = !VersionNum.CompareGE(ver, "v1.5");
                    }
                }
                if (!isOldSP400Platform && rtuDevice != null)
                {
                    System = new SP400BootViewModel(rtuDevice, param);
                }
            }
		}

		private bool isOldSP400Platform;

		protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
		{
			base.CreateSubViewModels(rtuDevice, param);

            if (!param.IsBoot)
            {
                // Because && binds tighter than ||, SP400, SP350, EM400 and EM401 always qualify,
                // while SP380, SP380P and SP395 qualify only on the new platform.
                if (ProductId.IsSp400() || ProductId.IsSp350() || ProductId.IsEM400() || ProductId.IsEM401() ||
                    (ProductId.IsSp380() || ProductId.IsSp380P() || ProductId.IsSp395())&& !isOldSP400Platform)
                {
                    SP400SettingViewModel settingViewModel = new SP400SettingViewModel(rtuDevice, param);
                    // For HW400 the settings view model is still built but is not added to the
                    // page.
                    if (ProductId != ProductId.HW400)
                    {
                        DevicePageItems.Add(settingViewModel);
                    }
                }
            }

			// Puts a notice item on the page so that it is not left with no items.
			if (DevicePageItems.Count == 0)
			{
				DevicePageItems.Add(new SPxxxNoticeViewModel());
			}

			// Returns true whatever the base call returned.
			return true;
		}
	}
}
