/*
 * Holds direct references to CsvHelper's record manager and record writer factory and to
 * MvvmCross's view-model/view type finder, so a linking build does not strip their constructors;
 * Preserve keeps these include methods themselves.
 */
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Expressions;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using System.Globalization;
using torsaTix.Cloud;

namespace torsaTix.Shared {
	#region ReSharper disable once ClassNeverInstantiated.Global
	[Preserve(AllMembers = true)]
	public class LinkerPleaseInclude
	{
		public LinkerPleaseInclude()
		{
		}

		public void Include(out RecordManager recordManager, out RecordWriterFactory recordWriterFactory)
		{
			var csvWriter = new CsvWriter(null, new CsvConfiguration(CultureInfo.CurrentCulture));
			recordManager = new RecordManager(csvWriter);
			recordWriterFactory = new RecordWriterFactory(csvWriter);
		}

		public void Include(out MvxViewModelViewTypeFinder finder)
		{
			finder = new MvxViewModelViewTypeFinder(null, null);
		}

	}
	#endregion
}
