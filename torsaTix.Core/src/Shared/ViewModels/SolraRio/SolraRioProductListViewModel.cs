/*
 * Provides a device tab that edits a list of ClFile product entries and moves them between the
 * device, CSV files and the SolraRioPlus model. Every source feeds the list the same way: it sends
 * ClFile messages on ReactiveUI's shared MessageBus. A subscription set up in the constructor then
 * merges each message into ProductList by product name on the main thread. Writing to the device
 * and exporting to CSV read ProductList directly. Because merging is scheduled rather than
 * immediate, ProductList may lag behind messages that were just sent.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Plugin.File;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using torsaTix.Core;
using torsaTix.Core.Resources;
using torsaTix.Core.ViewModels.SP7X9X4X;
using torsaTix.SolraRio;
using torsaTix.Model;
using torsaTix.Modbus;
using torsaTix.Modbus.SubFuncCode;
using torsaTix.Model.Solrario;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using System.Globalization;
using torsaTix.Cloud;
using torsaTix.Shared;

namespace torsaTix.Shared.ViewModels.SolraRio
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class SolraRioProductListViewModel : SpDeviceTabViewModel
    {
        SolraRioPlus _SolraRioPlus;

        /// <summary>
        /// Gets or sets the SolraRio Plus model.
        /// </summary>
        public SolraRioPlus SolraRioPlus
        {
            get { return _SolraRioPlus; }
            set
            {
                if (object.Equals(_SolraRioPlus, value)) return;
                _SolraRioPlus = value;
                RaisePropertyChanged(() => SolraRioPlus);
            }
        }

        private bool _IsOlderVersion;
        /// <summary>
        /// Gets or sets whether IsOlderVersion is selected.
        /// </summary>
        public bool IsOlderVersion
        {
            get { return _IsOlderVersion; }
            set
            {
                if (_IsOlderVersion == value) return;
                _IsOlderVersion = value;
                RaisePropertyChanged(() => IsOlderVersion);
            }
        }


        public SolraRioProductListViewModel(ModbusRtuMaster rtuMaster, DevicePageParameter param) : base(rtuMaster, param)
        {
            Header = torsaTix.Core.Resources.Resources.SolraRioProductListViewModel_Header;

            VersionNum currentVersion = new VersionNum(param.FwVersion);
            // IsOlderVersion is true unless VersionNum reports the firmware version from param as
            // at or above "v1.0r326".
            IsOlderVersion = currentVersion.GreaterOrEqual("v1.0r326") == false;

            SolraRioPlus = new SolraRioPlus();
            ProductList = new BindingList<ClFile>();

            // The bus is shared, so ClFile messages sent from anywhere reach this subscription.
            // ObserveOn moves each handler run onto the main thread, so ProductList is changed
            // there even when the device read sends from another thread.
            MessageBus.Current.Listen<ClFile>().ObserveOn(RxApp.MainThreadScheduler).Subscribe(clFile =>
            {
                // Entries merge by Pn, and only the first match is updated. An existing entry
                // keeps its object and has P1, P2 and Factor overwritten; an unseen Pn is
                // appended. For example, two messages with the same Pn leave one row holding the
                // later values.
                var subFile = ProductList.FirstOrDefault(cl => cl.Pn == clFile.Pn);
                if (subFile != null)
                {
                    subFile.P1 = clFile.P1;
                    subFile.P2 = clFile.P2;
                    subFile.Factor = clFile.Factor;
                }
                else
                {
                    ProductList.Add(clFile);
                }
            });
        }

        private BindingList<ClFile> _ProductList;

        /// <summary>
        /// Gets or sets the Product List.
        /// </summary>
        public BindingList<ClFile> ProductList
        {
            get { return _ProductList; }
            set
            {
                if (object.Equals(ProductList, value)) return;
                _ProductList = value;
                RaisePropertyChanged(() => ProductList);
            }
        }

        /// <summary>
        /// Sends the model's products through the bus instead of adding them directly.
        /// product.Factor * 1000 goes in the constructor slot that ReadCsvFile fills with the
        /// Factor column, so a model factor of 0.25 arrives as 250.
        /// </summary>
        public void UpdateProductList()
        {
            foreach (var product in SolraRioPlus.ProductList)
            {
                MessageBus.Current.SendMessage(new ClFile(product.Product, product.Factor * 1000)
                {
                    P1 = product.P1,
                    P2 = product.P2,
                });
            }
        }

        /// <summary>
        /// Reads the entry count, then each entry by index, sending each one to the bus. Progress
        /// is (i + 1) * 100 / count in integer math, so a count of 3 gives 33, 66, then 100. A
        /// count of zero leaves progress untouched. Any exception is only written to the console,
        /// and entries already sent stay in the list.
        /// </summary>
        public async Task ReadDeviceFunc(IProgressDialog progressViewModel)
        {
            try
            {
                var count = await ((ModbusRtuSfcMaster)SpModbusRtuSfcMaster).ReadClNumber();
                for (int i = 0; i < count; i++)
                {
                    var clFile = await ((ModbusRtuSfcMaster)SpModbusRtuSfcMaster).ReadClFile(i);
                    progressViewModel.PercentComplete = (i + 1) * 100 / count;
                    MessageBus.Current.SendMessage(clFile);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Writes every ProductList entry in order between StartClWrite and EndClWrite. The last
        /// loop step sets progress to 100. It is replaced by 99 when EndClWrite returns false or
        /// any step throws, which is the only failure sign the caller gets.
        /// </summary>
        public async Task WriteDeviceFunc(IProgressDialog progressViewModel)
        {
            try
            {
                await ((ModbusRtuSfcMaster)SpModbusRtuSfcMaster).StartClWrite();
                // count is taken once. An empty list writes no entries and calls EndClWrite right
                // after StartClWrite, leaving progress as it was on success.
                var count = ProductList.Count;
                for (int i = 0; i < count; i++)
                {
                    await ((ModbusRtuSfcMaster)SpModbusRtuSfcMaster).WriteClFile(ProductList[i]);
                    progressViewModel.PercentComplete = (i + 1) * 100 / count;
                }

                var ack = await ((ModbusRtuSfcMaster)SpModbusRtuSfcMaster).EndClWrite();
                if (!ack)
                    progressViewModel.PercentComplete = 99;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                progressViewModel.PercentComplete = 99;
            }
        }

        /// <summary>
        /// Writes one hand-built row of localized column titles, then one row per entry in the
        /// order Pn, P1, P2, Factor. Factor is written exactly as stored, with no scaling. This
        /// method and ReadCsvFile both use the current culture, so a round trip assumes the same
        /// culture on both ends.
        /// </summary>
        public void WriteCsvFile(string csvFileName)
        {
            var files = MvvmCross.Mvx.Resolve<IMvxFileStore>();
            files.WriteFile(csvFileName, stream =>
            {
                using (var writer = new StreamWriter(stream))
                {
                    var cf = new CsvHelper.CsvWriter(writer, new CsvHelper.Configuration.CsvConfiguration(CultureInfo.CurrentCulture) { HasHeaderRecord = false });
                    cf.WriteField(torsaTix.Core.Resources.Resources.SolraRioProductListViewModel_WirteCsv_F_Product);
                    cf.WriteField(torsaTix.Core.Resources.Resources.CTVP_P1);
                    cf.WriteField(torsaTix.Core.Resources.Resources.CTVP_P2);
                    cf.WriteField(torsaTix.Core.Resources.Resources.SolraRioProductListViewModel_WirteCsv_F_Factor);
                    cf.NextRecord();

                    foreach (var p in ProductList)
                    {
                        cf.WriteField(p.Pn);
                        cf.WriteField(p.P1);
                        cf.WriteField(p.P2);
                        cf.WriteField(p.Factor);
                        cf.NextRecord();
                    }
                }
            });
        }

        /// <summary>
        /// Does nothing when the file cannot be read. Otherwise the first row is consumed as the
        /// header, and each later row is parsed by column position as Pn, P1, P2 and Factor and
        /// sent to the bus, merging by name like device reads. A field that does not parse as a
        /// float throws out of this method.
        /// </summary>
        public void ReadCsvFile(string csvFileName)
        {
            var files = MvvmCross.Mvx.Resolve<IMvxFileStore>();
            if (files.TryReadTextFile(csvFileName, out var data))
            {
                var cf = new CsvHelper.CsvReader(new StringReader(data), CultureInfo.CurrentCulture,false);
                cf.Read();
                cf.ReadHeader();
                while (cf.Read())
                {
                    var product = cf.GetField<string>(0);
                    var p1 = cf.GetField<float>(1);
                    var p2 = cf.GetField<float>(2);
                    var factor = cf.GetField<float>(3);

                    MessageBus.Current.SendMessage(new ClFile(product, factor) { P1 = p1, P2 = p2 });
                }
            }
        }
    }
}
