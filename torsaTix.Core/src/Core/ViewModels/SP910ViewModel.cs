/*
 * Builds the tab pages of a device page for SP910, SolraRio and other known products, choosing
 * which sub view models to create from the product and from whether the device is in boot mode.
 * CreateSubViewModels fills DevicePageItems in the order PTSA, product list, data log, system.
 * ShowInitialViewModels opens them in the order PTSA, product list, system, data log, and skips
 * any that were left null.
 */
using MvvmCross.Navigation;
using torsaTix.Core.ViewModels.SP910;
using torsaTix.Model;
using torsaTix.Modbus;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class SP910ViewModel : torsaTix.Shared.ViewModels.SP7X9X4X.SPxxxDevicePageViewModel
    {
        public SP910ViewModel(IMvxNavigationService service) : base(service)
        {

        }

        protected PtsaXFViewModel ptsa;
        public PtsaXFViewModel Ptsa
        {
            get { return ptsa; }
            protected set
            {
                if (Equals(ptsa, value))
                    return;
                ptsa = value;
                this.RaisePropertyChanged(nameof(Ptsa));
            }
        }

        protected Sp7X9XDatalogXFViewModel datalogViewModel;
        public Sp7X9XDatalogXFViewModel DatalogViewModel
        {
            get { return datalogViewModel; }
            protected set
            {
                if (Equals(datalogViewModel, value))
                    return;
                datalogViewModel = value;
                this.RaisePropertyChanged(nameof(DatalogViewModel));
            }
        }

        protected Shared.ViewModels.SolraRio.SolraRioProductListViewModel productListViewModel;
        public Shared.ViewModels.SolraRio.SolraRioProductListViewModel ProductListViewModel
        {
            get { return productListViewModel; }
            set
            {
                if (Equals(productListViewModel, value)) return;
                productListViewModel = value;
                this.RaisePropertyChanged(nameof(ProductListViewModel));
            }
        }

        /// <summary>
        /// The base call runs first; its result is ignored and true is always returned. For an
        /// unknown product only the System page is added. Example: a SolraRio device in boot mode
        /// gets the product list and System pages but no data log tab, because the product list
        /// check does not look at IsBoot.
        /// </summary>
        protected override bool CreateSubViewModels(ModbusRtuDevice rtuDevice, DevicePageParameter param)
        {
            base.CreateSubViewModels(rtuDevice,param);
            if (ProductId != ProductId.Unknown)
            {
                //bootloaderでなければ、PTSAタブとログタブ
                if (!param.IsBoot)
                {
                    if (ProductId.IsSp910())
                        Ptsa = new PtsaXFViewModel(rtuDevice, param);

                    // Created for every known product outside boot mode, even when it is not
                    // SP910, so the data log tab does not depend on the PTSA check.
                    DatalogViewModel = new Sp7X9XDatalogXFViewModel(rtuDevice, param, this.SystemParam);

                }

                if (ProductId.IsSp910() && !param.IsBoot)
                {
                    this.DevicePageItems.Add(Ptsa);
                }

                if (ProductId == ProductId.SolraRio)
                {
                    ProductListViewModel = new Shared.ViewModels.SolraRio.SolraRioProductListViewModel(rtuDevice.ModbusRtuMaster, param);
                    this.DevicePageItems.Add(ProductListViewModel);
                }

                if (!param.IsBoot)
                {
                    this.DevicePageItems.Add(DatalogViewModel);
                }
            }

            // System is added last for every product, known or not.
            this.DevicePageItems.Add(System);
            return true;
        }
        protected override async System.Threading.Tasks.Task ShowInitialViewModels()
        {
            if (Ptsa != null)
            {
                // Pages are opened PTSA, product list, system, then data log; null tabs are skipped.
                await _navigationService.Navigate(Ptsa);
            }

            if (ProductListViewModel != null)
            {
                await _navigationService.Navigate(ProductListViewModel);
            }

            await _navigationService.Navigate(System);

            if (DatalogViewModel != null)
            {
                await _navigationService.Navigate(DatalogViewModel);
            }
        }
    }
}
