/*
 * Diagnosis tab that forces the probe's current output to 4 mA or 20 mA, or clears the forcing,
 * through the ST5xxDiagnosisViewModel in DataContext. Each button runs its view-model function
 * under a progress dialog owned by this control. A confirmation appears only when PercentComplete
 * is exactly 100; anything less ends with no message at all. A hyperlink handler opens the link's
 * address with the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using torsaTix.Core.ViewModels;
using torsaTix.PC.Properties;
using torsaTix.PC.ViewModels;
using torsaTix.PC.WpfUserDialog;


namespace torsaTix.PC.Views
{
	public partial class ST500DiagnosisControl : UserControl
	{
		protected ST5xxDiagnosisViewModel ViewModel => DataContext as ST5xxDiagnosisViewModel;

		public ST500DiagnosisControl()
		{
			InitializeComponent();
		}

		private void Kitlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Starting a process with the URI opens it in the system's default handler, and
			// Handled stops further processing of the navigation.
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		private void ButtonForce4mA_OnClick(object sender, RoutedEventArgs e)
		{
			ProgressViewModel Vm = ProgressDialog.Show(ViewModel.Force4mA, Properties.Resources.ProbeSettingControl_Str_68_0_6, Properties.Resources.ST500DiagnosisControl_Str_40_1_1, this, "Hidden");
			// Only a full 100 counts as success; a partial run shows nothing instead of an error.
			if (Vm.PercentComplete == 100)
			{
				MessageBox.Show(Properties.Resources.ST500DiagnosisControl_Str_44_0_2,
					Properties.Resources.G_Force_4_20mA_Output, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}


		private void ButtonForce20mA_OnClick(object sender, RoutedEventArgs e)
		{
			ProgressViewModel Vm = ProgressDialog.Show(ViewModel.Force20mA, Properties.Resources.ProbeSettingControl_Str_68_0_6, Properties.Resources.ST500DiagnosisControl_Str_40_1_1, this, "Hidden");
			if (Vm.PercentComplete == 100)
			{
				MessageBox.Show(Properties.Resources.ST500DiagnosisControl_Str_44_0_2,
					Properties.Resources.G_Force_4_20mA_Output, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		private void ButtonClearForce_OnClick(object sender, RoutedEventArgs e)
		{
			ProgressViewModel Vm = ProgressDialog.Show(ViewModel.ClearForce, Properties.Resources.ProbeSettingControl_Str_68_0_6, Properties.Resources.ST500DiagnosisControl_Str_40_1_1, this, "Hidden");
			if (Vm.PercentComplete == 100)
			{
				MessageBox.Show(Properties.Resources.ST500DiagnosisControl_Str_66_0_10,
					Properties.Resources.G_Force_4_20mA_Output, MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}
	}
}
