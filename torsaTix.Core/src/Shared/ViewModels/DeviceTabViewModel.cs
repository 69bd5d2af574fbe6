/*
 * A base for device page tabs that holds the product id, serial number, firmware and hardware
 * versions and beacon flag copied from a DevicePageParameter. Each of these properties raises
 * change notification only when its value actually changes. Tabs built with the name-and-id
 * constructor leave PageParameter and the other device fields unset. ToggleDeviceValueReading
 * publishes a message, keyed by product id and serial number, to start or stop value reading.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System;
using torsaTix.Core;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels;
using torsaTix.Model;
using torsaTix.Shared.Message;

namespace torsaTix.Shared.ViewModels
{
    public class DeviceTabViewModel : TabViewModel
	{
		public ProductId ProductId;

		string serialNum;
		public string SerialNum
		{
			get => serialNum;
			protected set
			{
				// The comparison is ordinal, so only a change in the exact characters raises a
				// notification; null compared with null counts as equal.
				if (string.Equals(serialNum, value, StringComparison.Ordinal))
					return;

				serialNum = value;
				RaisePropertyChanged(() => SerialNum);
			}
		}

		string fwVersion;
		public string FwVersion
		{
			get => fwVersion;
			protected set
			{
				if (string.Equals(fwVersion, value, StringComparison.Ordinal))
					return;

				fwVersion = value;
				RaisePropertyChanged(() => FwVersion);
			}
		}

		string hardVersion;
		public string HardVersion
		{
			get => hardVersion;
			protected set
			{
				if (string.Equals(hardVersion, value, StringComparison.Ordinal))
					return;

				hardVersion = value;
				RaisePropertyChanged(() => HardVersion);
			}
		}

		protected DevicePageParameter PageParameter;

        bool isBeacon;
        public bool IsBeacon
        {
            get => isBeacon;
            protected set
            {
                if (isBeacon == value)
                    return;

                isBeacon = value;
                RaisePropertyChanged(() => IsBeacon);
            }
        }

		bool isIos;
		public bool isiOS
		{
			get => isIos;
			set
			{
				if (isIos == value)
					return;

				isIos = value;
				RaisePropertyChanged(() => isiOS);
			}
		}

		public DeviceTabViewModel(DevicePageParameter param)
        {
            PageParameter = param;
            // A null parameter leaves every device field at its default, while PageParameter is
            // stored as null.
            if (param != null)
            {
                ProductId = param.ProductId;
                SerialNum = param.SerialNum;
                HardVersion = param.HardVersion;
                FwVersion = param.FwVersion;
                IsBeacon = param.IsBeacon;
            }
        }

        public DeviceTabViewModel(string name, ProductId id) : base(name)
        {
            ProductId = id;
        }

        protected void ToggleDeviceValueReading(bool start)
		{
			// The message carries ProductId and SerialNum as they are at call time; a tab made
			// with the name-and-id constructor sends a null SN.
			Mvx.Resolve<IMvxMessenger>().Publish(new ToggleReadingMessage(this) { Id = ProductId, SN = SerialNum, Start = start });
        }

    }
}
