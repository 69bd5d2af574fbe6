/*
 * Shared base for ST71x calibration view models, holding the boolean flags that tell the view
 * which calibration sections are enabled. Each flag raises a change notification only when its
 * value actually changes. The constructor clears two of the flags, and a derived class sets the
 * others in its own constructor body, which runs after this one.
 */
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using torsaTix.Model;
using torsaTix.Modbus;
using ReactiveUI;
using torsaTix.Core.Resources;
using Xamarin.Essentials;
using torsaTix.Mldp;

namespace torsaTix.Core.ViewModels
{
    [MvvmCross.PreserveAttribute(AllMembers = true)]
    public abstract class ST71XCalibration : ProbeCalibration
    {


        protected ST71XCalibration(ProbeModbusMaster ble, DevicePageParameter param) : base(ble, param)
        {

            // The other flags keep their default of false until a subclass sets them.
            PhOrpEnabled = false;
            Cond723Enable = false;
        }

        bool phEnabled;
        public bool PhEnabled
        {
            get => phEnabled; set
            {
                if (phEnabled == value) return;
                phEnabled = value;
                RaisePropertyChanged(() => PhEnabled);
            }
        }

        bool orpEnabled;
        public bool OrpEnabled
        {
            get => orpEnabled; set
            {
                if (orpEnabled == value) return;
                orpEnabled = value;
                RaisePropertyChanged(() => OrpEnabled);
            }
        }

        bool phOrpEnabled;
        public bool PhOrpEnabled
        {
            get => phOrpEnabled; set
            {
                if (phOrpEnabled == value) return;
                phOrpEnabled = value;
                RaisePropertyChanged(() => PhOrpEnabled);
            }
        }

        bool condEnabled;
        public bool CondEnabled
        {
            get => condEnabled; set
            {
                if (condEnabled == value) return;
                condEnabled = value;
                RaisePropertyChanged(() => CondEnabled);
            }
        }

        /// <summary>
        /// This class never sets the flag, so it starts as false.
        /// </summary>
        bool span20mAEnable;
        public bool Span20mAEnable
        {
            get => span20mAEnable; set
            {
                if (span20mAEnable == value) return;
                span20mAEnable = value;
                RaisePropertyChanged(() => Span20mAEnable);
            }
        }

        bool cond723Enable;
        public bool Cond723Enable
        {
            get => cond723Enable; set
            {
                if (cond723Enable == value) return;
                cond723Enable = value;
                RaisePropertyChanged(() => Cond723Enable);
            }
        }
    }
}
