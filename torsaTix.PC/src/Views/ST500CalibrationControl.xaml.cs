/*
 * Calibration tab that runs two device operations, auto setup and sensitivity adjustment, each
 * behind a yes/no warning whose text comes from the ST500Calibration view model. A confirmed
 * operation runs under ProgressDialog. The returned ProgressViewModel decides the outcome: a
 * PercentComplete below 100 counts as failure and shows an error, otherwise a success message
 * follows. When the DataContext changes, the slope label text is replaced if any of the three
 * slope modes is enabled.
 */
using System.Windows;
using System.Windows.Controls;
using MvvmDialogs;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Properties;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;

namespace torsaTix.PC.Views
{
	public partial class ST500CalibrationControl : ProbeChartTab
	{
		protected ST500Calibration ViewModel => DataContext as ST500Calibration;

		public ST500CalibrationControl()
		{
			InitializeComponent();
		}

		private void ButtonAutoSetup_OnClick(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(ViewModel.SuretoAutoSetup, Properties.Resources.G_AutoSetup,
					MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				ProgressViewModel Vm = ProgressDialog.Show(ViewModel.AutoSetupAsync,
					Properties.Resources.ST500CalibrationControl_Str_38_0_1, "", null, "Hidden");
				// An operation that stops at, say, 80 percent reports failure and returns before
				// the success message.
				if (Vm.PercentComplete < 100)
				{
					MessageBox.Show(Properties.Resources.ST500CalibrationControl_Str_41_0_2, Properties.Resources.G_AutoSetup,
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				MessageBox.Show(Properties.Resources.ST500CalibrationControl_Str_43_0_4, Properties.Resources.G_AutoSetup,
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void ButtonAdjSen_OnClick(object sender, RoutedEventArgs e)
		{
			if (MessageBox.Show(ViewModel.AdjSen, Properties.Resources.G_Adjsut_Sen,
					MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				ProgressViewModel Vm = ProgressDialog.Show(ViewModel.DoAdjSenAsync,
					Properties.Resources.ST500CalibrationControl_Str_38_0_1, "", null, "Hidden");
				if (Vm.PercentComplete < 100)
				{
					MessageBox.Show(Properties.Resources.ST500Calibration_Alert_SetSensFailed, Properties.Resources.G_Adjsut_Sen,
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				MessageBox.Show(Properties.Resources.ST500Calibration_Alert_SetSensSuccess, Properties.Resources.G_Adjsut_Sen,
					MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void Control_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The null check covers a DataContext that is not an ST500Calibration.
			if (ViewModel != null && (ViewModel.IsHighSlopeEnabled || ViewModel.IsLowSlopeEnabled || ViewModel.IsMidSlopeEnabled))
				Slope.Content = Properties.Resources.ST500CalibrationControl_Str_50_0_6;
		}
	}
}
