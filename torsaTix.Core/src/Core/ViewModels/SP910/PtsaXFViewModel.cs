/*
 * Tab for reading and writing a device's PTSA product name and factor. StartTab fills ProductName
 * and ProductFactor from the device, the user edits them, and SetPtsaCommand writes them back
 * under a loading dialog. SetPtsaTaskCore picks one of three write paths by product id and
 * hardware version. An SP380P does a read-modify-write of its parameter block, older SP35x
 * hardware gets raw register writes, and every other product goes through the master's
 * SetPtsaProduct.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using ReactiveUI;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.Modbus;
using torsaTix.Model;
using Xamarin.Essentials;

namespace torsaTix.Core.ViewModels.SP910
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class PtsaXFViewModel : SpDeviceTabViewModel
    {
        /// <summary>
        /// rtuDevice may be null, in which case a null master is passed to the base.
        /// </summary>
        public PtsaXFViewModel(ModbusRtuDevice rtuDevice, DevicePageParameter param)
            : base(rtuDevice?.ModbusRtuMaster, param)
        {
            SetPtsaCommand = ReactiveCommand.CreateFromTask(SetPtsaTask);
            Header = Resources.Resources.G_PTSA;
        }
        public override async Task StartTab()
        {
            // Without a master, or without a PTSA product from the device, the properties keep
            // their current values.
            if (SpModbusRtuSfcMaster == null)
                return;

            var ptsa = await SpModbusRtuSfcMaster.GetPtsaProduct();
            if (ptsa == null)
                return;

            ProductName = ptsa.ProductName;
            ProductFactor = ptsa.ProductFactor;
        }

        /// <summary>
        /// Only read by the SP35x register path, where it selects the value written to 0xA842.
        /// </summary>
        public bool EnableUserPtsaSetting
        {
            get { return _enableUserPtsaSetting; }
            set
            {
                if (_enableUserPtsaSetting == value)
                    return;
                _enableUserPtsaSetting = value;
                RaisePropertyChanged(() => EnableUserPtsaSetting);
            }
        }

        /// <summary>
        /// Null unless the tab's master is an SP380ModbusRtuMaster; the SP380P branch relies on
        /// that type.
        /// </summary>
        private SP380ModbusRtuMaster Sp380Master
        {
            get
            {
                return SpModbusRtuSfcMaster as SP380ModbusRtuMaster;
            }
        }

        public float ProductFactor
        {
            get { return _productFactor; }
            set
            {
                if (_productFactor == value)
                    return;
                _productFactor = value;
                RaisePropertyChanged(() => ProductFactor);
            }
        }
        bool _enableUserPtsaSetting;
        float _productFactor;

        /// <summary>
        /// The loading dialog stays up for the whole write, and the using block disposes it even if
        /// the write throws.
        /// </summary>
        async Task SetPtsaTask()
        {
            using (var progress = Mvx.Resolve<IUserDialogs>().Loading(Resources.Resources.PtsaXFViewModel_Dialog_SetPtsaLoadingText))
            {
                await SetPtsaTaskCore(progress);
            }
        }

        public ReactiveCommand SetPtsaCommand
        {
            get => _SetPtsaCommand;
            set
            {
                if (Equals(_SetPtsaCommand, value))
                    return;
                _SetPtsaCommand = value;
                RaisePropertyChanged(() => SetPtsaCommand);
            }
        }
        ReactiveCommand _SetPtsaCommand;

        public async Task SetPtsaTaskCore(IProgressDialog progress)
        {
            // HardVersion and ProductName must be non-null here, since both are dereferenced
            // without checks.
            string hardVersion = HardVersion;
            // A Bluetooth-prefixed version becomes a v-prefixed one, so "Bluetooth1.4" turns into
            // "v1.4" before the comparison with "v1.5".
            if (hardVersion.StartsWith("Bluetooth"))
            {
                hardVersion = hardVersion.Replace("Bluetooth", "v");
            }
            // isSp35x371 is the negation of VersionNum.CompareGE(hardVersion, "v1.5") and only
            // matters for SP350-family ids.
            var isSp35x371 = !VersionNum.CompareGE(hardVersion, "v1.5");
            //hardcode PID=50402
            if (ProductId == ProductId.SP380P) // SP380P
            {
                // Read-modify-write: the current parameter block is fetched so that fields other
                // than name and factor are written back unchanged. A null read aborts without
                // touching progress.
                var para = await Sp380Master.SP380PGetPtsaPara();
                if (para == null)
                    return;
                // The name is cut to 16 characters and NUL-padded to exactly 16, so "Pump" becomes
                // "Pump" followed by 12 '\0' characters; sName holds the same padded text.
                para.Name = ProductName.Substring(0, Math.Min(ProductName.Length, 16)).PadRight(16, '\0').ToCharArray();
                para.sName = new string(para.Name);
                para.Factor = ProductFactor;
                // Progress reaches 100 only when the set call reports success.
                if (await Sp380Master.SP380PSetPtsaPara(para))
                    progress.PercentComplete = 100;
            }
            else if ((ProductId.IsSp350()) && isSp35x371)
            {
                //Enable User PTS A settings (HideUserPtsaSpecific = 0x0000 / ShowUserPtsaSpecific = 0xA55A)
                await SpModbusRtuSfcMaster.WriteMultipleRegisters(0xA842, EnableUserPtsaSetting ? (ushort)0xA55A : (ushort)0);
                //Set PTS A Factor.
                await SpModbusRtuSfcMaster.WriteMultipleRegisters(0xA848, ProductFactor);
                // Ten characters fill five 16-bit registers, two per register, with the first
                // character in the low byte. "AB" gives ('B' << 8) + 'A' = 0x4241 in sNamevalue[0]
                // and zero in the other four.
                System.Char[] nameBufferChars = ProductName.Substring(0, Math.Min(ProductName.Length, 10)).PadRight(10, '\0').ToCharArray();
                var sNamevalue = new ushort[5];
                for (int i = 0; i < nameBufferChars.Length; i += 2)
                {
                    sNamevalue[(i / 2)] = (ushort)((nameBufferChars[i + 1] << 8) + nameBufferChars[i]);
                }
                // The five packed registers are written starting at 0xA843, and then progress is
                // set to 100.
                await SpModbusRtuSfcMaster.WriteMultipleRegisters(0xA843, sNamevalue);
                progress.PercentComplete = 100;
            }
            else
            {
                // Other products send the name cut to 16 characters without padding, and the
                // progress dialog is handed to SetPtsaProduct.
                var product = new SP910PtsaProduct()
                {
                    ProductFactor = ProductFactor,
                    ProductName = ProductName.Substring(0, Math.Min(ProductName.Length, 16)),
                };
                await SpModbusRtuSfcMaster.SetPtsaProduct(product, progress);
            }
        }
    }
}
