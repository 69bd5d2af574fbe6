using System.Windows;
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
	/// <summary>
	/// This is the Factory panel for SP505.
	/// It lets the meter be set to factory mode or user mode, reads back
	/// the work status, and shows messages in a text box.
	/// </summary>
	public partial class SP505FactoryView : UserControl
	{
		public SP505FactoryView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Puts the caret at the end and scrolls down so the newest message stays visible.
		/// </summary>
		private void MessageBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			MessageBox.SelectionStart = MessageBox.Text.Length;
			MessageBox.ScrollToEnd();
		}

		/// <summary>
		/// Loaded fires again whenever the view re-enters the visual tree, so OnLoaded may run more
		/// than once.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{ 
			var vm = this.DataContext as torsaTix.PC.ViewModels.SP505FactoryViewModel;
			vm.OnLoaded();
		}
	}
}
