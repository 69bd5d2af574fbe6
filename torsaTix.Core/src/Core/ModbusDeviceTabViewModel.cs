/*
 * Base for device tabs that hold a Modbus RTU master and keep a device name and a product name in
 * step with SQLite rows keyed by product id and serial number. StartTab runs the base start and
 * then loads both names from the database. StopTab cancels the tab's token, pushes the names to
 * the matching item in the BLE device list, and writes them back to the database.
 * UpdateFactorAsync stores a factor string on the same kind of row. Every database step resolves
 * IBleDeviceService at call time, so that service must be registered before a tab starts or stops.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Core.Services;
using torsaTix.Shared.ViewModels;
using torsaTix.Core.Resources;
using SQLite;
using torsaTix.Core.ViewModels;
using torsaTix.Sqlite;

namespace torsaTix.Core
{
    public abstract class ModbusDeviceTabViewModel : DeviceTabViewModel
    {
        private string deviceName;
        private string productName;

        public ModbusRtuMaster ModbusRtuMaster = null;

        /// <summary>
        /// Private and created once per instance; StopTab cancels it, and nothing in this class
        /// replaces it, so it stays cancelled afterwards.
        /// </summary>
        private System.Threading.CancellationTokenSource _ctsTab = new System.Threading.CancellationTokenSource();

        public ModbusDeviceTabViewModel(ModbusRtuMaster master, DevicePageParameter param) : base(param)
        {
            this.ModbusRtuMaster = master;
        }

        /// <summary>
        /// A null device leaves ModbusRtuMaster null; other members do not need it.
        /// </summary>
        public ModbusDeviceTabViewModel(string name, ModbusRtuDevice device, ProductId id) : base(name, id)
        {
            if (device != null)
            {
                this.ModbusRtuMaster = device.ModbusRtuMaster;
            }
        }

        public string DeviceName
        {
            get => deviceName;
            // Ordinal comparison makes a null or identical name raise no PropertyChanged; the
            // ProductName setter below follows the same rule.
            set
            {
                if (string.Equals(deviceName, value, StringComparison.Ordinal))
                {
                    return;
                }

                deviceName = value;
                RaisePropertyChanged(() => DeviceName);
            }
        }

        public string ProductName
        {
            get => productName;
            set
            {
                if (string.Equals(productName, value, StringComparison.Ordinal))
                {
                    return;
                }

                productName = value;
                RaisePropertyChanged(() => ProductName);
            }
        }

        public override async Task StartTab()
        {
            await base.StartTab();
            // Runs after the base start, so DeviceName and ProductName are overwritten with stored
            // values only if a matching row exists.
            await ReadDbAsync(this.ProductId, SerialNum);

        }

        /// <summary>
        /// Being async void, this returns to the caller before the database write completes, and
        /// the caller cannot await it.
        /// </summary>
        public async override void StopTab()
        {
            this._ctsTab.Cancel();
            // The list item is updated before the database write, so the visible name changes even
            // if the write later fails.
            UpdateItemDisplay(this.ProductId, this.SerialNum);
            await UpdateDbAsync(this.ProductId, this.SerialNum, this.DeviceName, this.ProductName);
        }

        protected void UpdateItemDisplay(ProductId id, string serialNum) {
            // The item is matched on ProductId and on this tab's own SerialNum; with no match the
            // method does nothing.
            ItemViewModel itemVM = Mvx.Resolve<IBleDeviceService>().BleDevices.FirstOrDefault((d) => d.ProductId == id && d.SerialNumber == this.SerialNum);
            if (itemVM != null)
            {
                itemVM.UpdateName(this.DeviceName, this.ProductName);
            }
        }

        protected async Task ReadDbAsync(ProductId id, string serialNum) {
            SqliteData db = Mvx.Resolve<IBleDeviceService>().SqliteData;
            // DeviceInfoEntity stores the product id as a uint, so the enum is cast first and the
            // query compares numbers.
            uint uintid = (uint)id;
            var d = await db.LoadFirstAsync<DeviceInfoEntity>((p) => p.ProductId == uintid && p.SN == serialNum);
            // With no stored row the current names stay as they are.
            if (d != null)
            {
                this.DeviceName = d.DeviceName;
                this.ProductName = d.ProductName;
            }
        }

        protected async Task UpdateDbAsync(ProductId id, string serialNum, string deviceName, string productName)
        {
            try
            {
                SqliteData db = Mvx.Resolve<IBleDeviceService>().SqliteData;
                uint uintid = (uint)id;
                // Only an existing row is changed; with no matching row nothing is inserted.
                var d = await db.LoadFirstAsync<DeviceInfoEntity>((p) => p.ProductId == uintid && p.SN == serialNum);
                if (d != null)
                {
                    d.DeviceName = deviceName;
                    d.ProductName = productName;
                    await db.UpdateAsync<DeviceInfoEntity>(d);
                }
            }
            catch (SQLiteException ex)
            {
                // A SQLiteException is written to the console and swallowed; any other exception
                // reaches the caller.
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Same lookup and update as UpdateDbAsync, but it changes only FactorName and leaves both
        /// names untouched.
        /// </summary>
        protected async Task UpdateFactorAsync(ProductId id, string serialNum, string Factor)
        {
            try
            {
                SqliteData db = Mvx.Resolve<IBleDeviceService>().SqliteData;
                uint uintid = (uint)id;
                var d = await db.LoadFirstAsync<DeviceInfoEntity>((p) => p.ProductId == uintid && p.SN == serialNum);
                if (d != null)
                {
                    d.FactorName = Factor;
                    await db.UpdateAsync<DeviceInfoEntity>(d);
                }
            }
            catch (SQLiteException ex)
            {
                System.Console.WriteLine(ex);
            }
        }

    }

}
