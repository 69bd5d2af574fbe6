/*
 * Builds the tab view models of a probe device page. One CreateSubViewModels overload picks a
 * calibration and a diagnosis view model by product id, casting the Modbus master to the type each
 * one takes, then adds them and a probe setting view model to DevicePageItems. The other overload
 * asks CreateSystem for an optional system tab and adds it only for certain product and firmware
 * combinations. ShowInitialViewModels then navigates to the created tabs after the base class's
 * own. Each tab is held in a property whose protected setter raises a change notification only
 * when the value actually changes.
 */
using System;
using torsaTix.Modbus;
using torsaTix.Core.ViewModels.SP910;
using System.Threading.Tasks;
using MvvmCross.Navigation;
using torsaTix.Model;
using torsaTix.Core.ViewModels.Probe;


namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// Preserve with AllMembers keeps every member through the linker, so members reached only by
    /// binding or reflection are not stripped.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class ProbePageViewModel : DevicePageViewModel
    {
		public ProbePageViewModel(IMvxNavigationService service) : base(service)
		{

		}

		/// <summary>
		/// This class assigns it only in the ModbusRtuMaster overload of CreateSubViewModels, and
		/// not at all when the page is opened in boot mode.
		/// </summary>
		private ProbeCalibration _calibration;
		public ProbeCalibration Calibration
		{
			get

			{

				return _calibration;

			}



			protected set

			{

				// object.Equals handles null on either side, so assigning the same instance, or
				// null while already null, raises no PropertyChanged.
				if (object.Equals(_calibration, value))

				{

					return;

				}



				_calibration = value;

				// The expression form names the property for the event, so renaming the property
				// keeps the notification in step.
				RaisePropertyChanged(() => Calibration);

			}

		}
		private ProbeDiagnosisViewModel _diagnosis;

		public ProbeDiagnosisViewModel Diagnosis

		{

			get

			{

				return _diagnosis;

			}



			protected set

			{

				if (object.Equals(_diagnosis, value))

				{

					return;

				}



				_diagnosis = value;

				RaisePropertyChanged(() => Diagnosis);

			}

		}
		/// <summary>
		/// Built for every non-boot product from the uncast master, unlike Calibration and
		/// Diagnosis.
		/// </summary>
		private torsaTix.Core.ViewModels.Probe.ProbeSettingViewModel _probeSetting;
		public torsaTix.Core.ViewModels.Probe.ProbeSettingViewModel ProbeSetting

		{

			get

			{

				return _probeSetting;

			}



			protected set

			{

				if (object.Equals(_probeSetting, value))

				{

					return;

				}



				_probeSetting = value;

				RaisePropertyChanged(() => ProbeSetting);

			}

		}
		/// <summary>
		/// This class itself only ever assigns null here, in CreateSystem, so it becomes non-null
		/// only through an override of CreateSystem or other subclass code.
		/// </summary>
		private torsaTix.Core.ViewModels.SP910.SystemXFViewModel _st500System;
		public torsaTix.Core.ViewModels.SP910.SystemXFViewModel ST500System

		{

			get

			{

				return _st500System;

			}



			protected set

			{

				if (object.Equals(_st500System, value))

				{

					return;

				}



				_st500System = value;

				RaisePropertyChanged(() => ST500System);

			}

		}

		/// <summary>
		/// Returns false on every path that does not throw; a boot-mode parameter returns before
		/// any tab is created, so nothing is added to DevicePageItems.
		/// </summary>
		protected override bool CreateSubViewModels(ModbusRtuMaster rtuMaster, DevicePageParameter param)
		{
			try
			{
				if (param.IsBoot)
				{
					return false;
				}
				// Within the ST500xx family calibration and diagnosis are chosen independently:
				// ST590 gets ST590Calibration with ST590DiagnosisViewModel, while ST500_HART gets
				// St735CalibrationViewModel with the ST5xxDiagnosisViewModel fallback. Every cast
				// here is to ProbeModbusMaster, so a master of another type throws
				// InvalidCastException.
				if (ProductIdExtension.IsST500xx(param.ProductId))
				{
					if (param.ProductId == ProductId.ST500_HART)
						Calibration = new St735CalibrationViewModel((ProbeModbusMaster)rtuMaster, param);
					else if (param.ProductId == ProductId.ST590)
						Calibration = new ST590Calibration((ProbeModbusMaster)rtuMaster, param);
					else if (param.ProductId == ProductId.HM1500 || param.ProductId == ProductId.HM1500_HART)
						Calibration = new HM1500Calibration((ProbeModbusMaster)rtuMaster, param);
					else
						Calibration = new ST500Calibration((ProbeModbusMaster)rtuMaster, param);

					if (param.ProductId == ProductId.ST590)
						Diagnosis = new ST590DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
					else if (param.ProductId == ProductId.LT737 || param.ProductId == ProductId.LT737_HART
						|| param.ProductId == ProductId.LT737_HART2 || param.ProductId == ProductId.LT737_Boot
						)
						Diagnosis = new LT737DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
					else
						Diagnosis = new ST5xxDiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
				}
				else
				{
					// Each case casts the master to the type its calibration and diagnosis classes
					// take, and assigns both properties together; a master of a different type for
					// that product fails the cast with InvalidCastException.
					switch (param.ProductId)
					{
						case ProductId.ST720:
							Calibration = new ST720Calibration((ProbeModbusMaster)rtuMaster, param);
							Diagnosis = new ST720DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
							break;
						case ProductId.ST720_Smart_Sanitary:
						case ProductId.ST723: // the conductivity member of IsSt71X no case names
							Calibration = new ST720Calibration((ProbeModbusMaster)rtuMaster, param);
							Diagnosis = new ST720DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
							break;
						case ProductId.ST710:
							Calibration = new ST710Calibration((ProbeModbusMaster)rtuMaster, param);
							Diagnosis = new ST711DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
							break;
						case ProductId.ST710_Smart_Boot:
						case ProductId.ST1710: // the pH member of IsSt71X no case names
							Calibration = new ST710Calibration((ProbeModbusMaster)rtuMaster, param);
							Diagnosis = new ST711DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
							break;
						case ProductId.ST711:
							Calibration = new ST711Calibration((ProbeModbusMaster)rtuMaster, param);
							Diagnosis = new ST711DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
							break;
						case ProductId.ST712:
							Calibration = new ST712Calibration((ProbeModbusMaster)rtuMaster, param);
							Diagnosis = new ST711DiagnosisViewModel((ProbeModbusMaster)rtuMaster, param);
							break;
						case ProductId.LT635_IGT_Water_GC:
                        case ProductId.LT635_IGT_Water_4_20mA:
						case (ProductId)53250: case (ProductId)53251: // the codes ModbusRtuDevice gives the LT635 master
							Calibration = new LT635Calibration((LT635ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new LT635DiagnosisViewModel((LT635ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST600:
                        case ProductId.ST600_Application_1:
                        case ProductId.ST600_Application_2:
                        case ProductId.ST600_Application_3:
                        case ProductId.ST600_Application_4:
                        case ProductId.ST600_Water_POD:
                        case ProductId.LT600_Water_POD:
                        case ProductId.LT600_Application_5:
						// Several families share one pair here: the ST600, LT600 and ST76x ids all
						// use the ST765 master with the ST76x calibration and diagnosis.
						case ProductId.ST764: case ProductId.ST765: case ProductId.ST765SS: case ProductId.ST765SSDCL:
							Calibration = new ST76xCalibration((ST765ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST76xDiagnosisViewModel((ST765ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST770:
						case ProductId.ST770_Cat_5:
						case ProductId.ST770_Quick_Connect:
						case ProductId.ST770_Bio:
						case ProductId.ST770_Cat_5_N:
						case ProductId.ST770_Quick_Connect_BL:
						case ProductId.ST770_Quick_Connect_GR:
						case ProductId.ST772: case ProductId.ST774: case ProductId.ST772T: case ProductId.ST772P: case ProductId.ST772TP: case ProductId.ST776: case ProductId.ST773:
							Calibration = new ST772Calibration((ST772ModbusBleMaster)rtuMaster, param);
							Diagnosis = new ST772DiagnosisViewModel((ST772ModbusBleMaster)rtuMaster, param);
							break;
						case ProductId.ST580_Fish_Box:
						case ProductId.ST580_TAP_Water_4_20mA:
						case ProductId.ST580_pH_Buffer_Line_5:
						case ProductId.ST580_Beverage_Pan_Cartridge:
						case ProductId.ST588:
							Calibration = new ST588Calibration((ST588ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST588DiagnosisViewModel((ST588ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.AST530:
							Calibration = new ST530Calibration((ST588ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST530DiagnosisViewModel((ST588ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST540_Glass_Product:
						case ProductId.ST540_1XX_TAP:
						case ProductId.ST540:
							Calibration = new ST540SSCalibration((ST540SSModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST540SSDiagnosisViewModel((ST540SSModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.Seabird_Inductive_Conductivity:
						case ProductId.ST600_Hydrogennal_CIP_Boot:
						case ProductId.LT600_HYGENAL_BOOT:
						case ProductId.ST600T: case ProductId.ST601T: case ProductId.ST604T:
							Calibration = new ST60xTCalibration((ST60xTModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST60xTDiagnosisViewModel((ST60xTModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.LT736_HART:
                        case ProductId.LT736_HART2:
						case ProductId.LT736: case ProductId.LT736B:
                            Calibration = new LT736Calibration((LT736ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new LT736DiagnosisViewModel((LT736ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST725HT:
						case ProductId.ST725_HT_HART:
                        case ProductId.ST725_HART:
						case ProductId.ST725: case ProductId.ST726:
                            Calibration = new ST725Calibration((ST725ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST725DiagnosisViewModel((ST725ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST725_params:
							Calibration = new ST725Calibration((ST725ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST725DiagnosisViewModel((ST725ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST750_xx:
							Calibration = new ST750Calibration((ST750ModbusRtuMaster)rtuMaster, param);
							Diagnosis = new ST750DiagnosisViewModel((ST750ModbusRtuMaster)rtuMaster, param);
							break;
						case ProductId.ST100_Temperature:
						case ProductId.RT100:
							Calibration = new RT1xxCalibration((RT1xxModbusBleMaster)rtuMaster, param);
							Diagnosis = new RT1xxDiagnosisViewModel((RT1xxModbusBleMaster)rtuMaster, param);
							break;
						case ProductId.ST100_Temperature_GC:
							Calibration = new RT1xxCalibration((RT1xxModbusBleMaster)rtuMaster, param);
							Diagnosis = new RT1xxDiagnosisViewModel((RT1xxModbusBleMaster)rtuMaster, param);
							break;
						case ProductId.Hydrogennal_Temperature_Boot:
							Calibration = new RT1xxCalibration((RT1xxModbusBleMaster)rtuMaster, param);
							// Unlike the other temperature ids, this case and the next pair
							// RT1xxCalibration with RT5xDiagnosisViewModel.
							Diagnosis = new RT5xDiagnosisViewModel((RT1xxModbusBleMaster)rtuMaster, param);
							break;
						case ProductId.RT5x_Smart_AC_DC_Amplifier_Boot:
							Calibration = new RT1xxCalibration((RT1xxModbusBleMaster)rtuMaster, param);
							Diagnosis = new RT5xDiagnosisViewModel((RT1xxModbusBleMaster)rtuMaster, param);
							break;
						case ProductId.ST100_RELEASE_1_BOOT:
							Calibration = new RT1xxCalibration((RT1xxModbusBleMaster)rtuMaster, param);
							Diagnosis = new RT1xxDiagnosisViewModel((RT1xxModbusBleMaster)rtuMaster, param);
							break;
						default:
							// An id with no case aborts here, before the tabs are added below, so
							// this call adds nothing to DevicePageItems.
							throw new NotImplementedException(param.ProductId.ToString());
					}

				}
				// Tabs are added as setting, calibration, diagnosis, which is not the order
				// ShowInitialViewModels navigates them in.
				ProbeSetting = new ProbeSettingViewModel(rtuMaster, param);
				DevicePageItems.Add(ProbeSetting);

				DevicePageItems.Add(Calibration);

				DevicePageItems.Add(Diagnosis);
				return false;
			}
			catch (Exception)
			{
				// The bare throw rethrows with the original stack trace, so cast failures and
				// NotImplementedException reach the caller unchanged.
				throw;
			}
		} 
        /// <summary>
        /// Returns true whenever it does not throw. The system tab comes from CreateSystem and is
        /// added only after the product and firmware test below.
        /// </summary>
        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            try
            {
                CreateSystem(rtuDevice, param);
				if (ST500System != null)
				{
					// && binds tighter than ||, so the tab is added when neither the device's
					// OEMPN nor ProductId is one of the two ST5x0 sensing ids, or else when the
					// firmware version parses to 60 or more. For example, an OEMPN of
					// ST5x0_Sensing_Smart with FwVersion "59" gets no system tab, while "60" adds
					// it. int.Parse runs only when the left side is false and throws if FwVersion
					// is not an integer string.
					if (rtuDevice.ModbusRtuMaster.system.OEMPN != (uint)ProductId.ST5x0_Sensing_Smart && rtuDevice.ModbusRtuMaster.system.OEMPN != (uint)ProductId.ST5x0_Sensing_Smart_IGT 
						&& ProductId != ProductId.ST5x0_Sensing_Smart && ProductId != ProductId.ST5x0_Sensing_Smart_IGT ||
						int.Parse(param.FwVersion)>=60)
					{
						DevicePageItems.Add(ST500System);
					}
				}
				return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// The default leaves the page with no system tab; an override can assign ST500System from
        /// the device, and the caller still decides whether to add it.
        /// </summary>
        protected virtual void CreateSystem(ModbusRtuDevice master, DevicePageParameter param)
        {
            ST500System = null;
        }

        /// <summary>
        /// Each await finishes before the next navigation starts, so the tabs open after the base
        /// ones in the order calibration, diagnosis, setting.
        /// </summary>
        protected override async Task ShowInitialViewModels()
        {
            await base.ShowInitialViewModels();
            await _navigationService.Navigate(Calibration);
			await _navigationService.Navigate(Diagnosis);
            await _navigationService.Navigate(ProbeSetting);

			// The system tab is only navigated to when CreateSystem produced one and it was added
			// to DevicePageItems, so the firmware and variant test also applies here.
			if (ST500System != null && DevicePageItems.Contains(ST500System))
            {
                await _navigationService.Navigate(ST500System);
            }
        }
    }
}
