/*
 * Code-behind for a product list whose data lives in a SolraRioProductListViewModel taken from
 * DataContext. Download chains two modal dialogs: sign-in, then a progress window, and only then
 * the list refresh. Device read and write run view-model functions under a progress dialog. Save
 * and load go through CSV files. Products are added or edited through ProductEditWindow, and the
 * list changes only when that dialog returns true. Text boxes in rows become editable on
 * double-click and return to read-only when they lose focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using torsaTix.SolraRio.Core;
using torsaTix.SolraRio.Win;
using torsaTix.Model.Solrario;
using torsaTix.PC.Properties;
using torsaTix.PC.WpfUserDialog;
using torsaTix.Shared.ViewModels.SolraRio;

namespace torsaTix.PC.Views.SP910
{
	/// <summary>
	/// SolraRioProductListControl.xaml 的交互逻辑
	/// </summary>
	public partial class SolraRioProductListControl : UserControl
	{
		/// <summary>
		/// Both properties return the same DataContext cast; null if it is not a
		/// SolraRioProductListViewModel.
		/// </summary>
		protected SolraRioProductListViewModel ViewModel => DataContext as SolraRioProductListViewModel;

		public SolraRioProductListControl()
		{
			this.InitializeComponent();
		}

		protected SolraRioProductListViewModel SolraRioProductListViewMode => DataContext as SolraRioProductListViewModel;

		private void ButtonDownloadProductList_OnClick(object sender, RoutedEventArgs e)
		{
			SolraRioSigninWindow dialog1 = new SolraRioSigninWindow();
			// The download runs only after sign-in succeeds, and UpdateProductList runs only if
			// the download window also returns true.
			if (dialog1.ShowDialog() == true)
			{
				SolraRioProgressWindows dialog2 = new SolraRioProgressWindows(SolraRioUrl.CL, SolraRioProductListViewMode.SolraRioPlus);
				if (dialog2.ShowDialog() == true)
				{
					SolraRioProductListViewMode.UpdateProductList();
				}
			}
		}

		private void ButtonReadDevice_OnClick(object sender, RoutedEventArgs e)
		{
			// No owner is passed; "Hidden" is passed as the last argument, as the write button
			// does too.
			ProgressDialog.Show(SolraRioProductListViewMode.ReadDeviceFunc, 
				Properties.Resources.SolraRioProductListControl_Str_62_0_0, Properties.Resources.SolraRioProductListControl_Str_62_1_1, null, "Hidden");
		}

		private void ButtonWriteDevice_OnClick(object sender, RoutedEventArgs e)
		{
			ProgressDialog.Show(SolraRioProductListViewMode.WriteDeviceFunc, 
				Properties.Resources.SolraRioProductListControl_Str_62_0_0, Properties.Resources.SolraRioProductListControl_Str_67_1_3, null, "Hidden");
		}

		private void TextBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var item = sender as TextBox;
			// Double-click unlocks the box, and TextBox_OnLostFocus locks it again.
			item.IsReadOnly = false;
		}

		private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
		{
			var item = sender as TextBox;
			item.IsReadOnly = true;
		}

		/// <summary>
		/// 清空软件缓冲列表。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonClear_OnClick(object sender, RoutedEventArgs e)
		{
			ViewModel.ProductList.Clear();
		}

		/// <summary>
		/// 保存列表。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
		{
			SaveFileDialog dialog1 = new SaveFileDialog();
			dialog1.FileName = string.Format("{0}-{1}-ProductList.csv", ViewModel.ProductId, ViewModel.SerialNum);
			// Colons are not allowed in Windows file names, so a serial like "AB:01" becomes
			// "AB-01" in the suggested name.
			dialog1.FileName = dialog1.FileName.Replace(':', '-');
			dialog1.DefaultExt = ".csv"; // Default file extension
			dialog1.Filter = "CSV (.csv)|*.csv"; // Filter files by extension 
			if (dialog1.ShowDialog() == true)
			{
				var filename = dialog1.FileName;
				ViewModel.WriteCsvFile(filename);
			}
		}

		/// <summary>
		/// 打开列表
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonLoad_OnClick(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dialog1 = new OpenFileDialog();
			dialog1.Filter = "Product List(*.csv) | *.csv";
			if (dialog1.ShowDialog(System.Windows.Application.Current.MainWindow) == true)
			{
				// The list is cleared first, so the file's contents replace the list rather than
				// being appended to it.
				ViewModel.ProductList.Clear();
				var filename = dialog1.FileName;
				ViewModel.ReadCsvFile(filename);
			}
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{

		}

		private void ButtonRemovePorducts_Click(object sender, RoutedEventArgs e)
		{
			int checkCounts = 0;
			foreach (ClFile cFile in ViewModel.ProductList)
			{
				if (cFile.IsChecked) checkCounts++;
			}
			// With nothing checked, the error is shown and no confirmation is asked.
			if (checkCounts == 0)
			{
				MessageBox.Show(Properties.Resources.ProductEditError6, "", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (MessageBox.Show(Properties.Resources.ProductEditInfo1, Properties.Resources.ProductEditInfo2, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
			{
				for (int i = 0; i < ViewModel.ProductList.Count; i++)
				{
					if (ViewModel.ProductList[i].IsChecked)
					{
						ViewModel.ProductList.RemoveAt(i);
						// RemoveAt shifts later items down, so i is stepped back to test the item
						// that moved into slot i; with items 0 and 1 checked, both are removed.
						i--;
					}
				}
			}
		}


		private void AddNewProduct_OnClick(object sender, RoutedEventArgs e)
		{
			ProductEditWindow ewin = new ProductEditWindow();
			if (ewin.ShowDialog() == true)
			{
				bool Is_Has_Pn = false;
				int Index = 0;
				// Names are compared exactly, and the first match wins.
				foreach (ClFile p in ViewModel.ProductList)
				{
					if (p.Pn == ewin.cProduct.Pn)
					{
						Is_Has_Pn = true;
						Index = ViewModel.ProductList.IndexOf(p);
						break;
					}
				}
				if (Is_Has_Pn)
				{
					if (MessageBox.Show(string.Format(Properties.Resources.ProductEditInfo3, ewin.cProduct.Pn),
						"", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						// The existing entry is updated in place, so its Index and IsChecked stay
						// as they were and only these four fields change.
						ViewModel.ProductList[Index].Pn = ewin.cProduct.Pn;
						ViewModel.ProductList[Index].P1 = ewin.cProduct.P1;
						ViewModel.ProductList[Index].P2 = ewin.cProduct.P2;
						ViewModel.ProductList[Index].Factor = ewin.cProduct.Factor;
					}
				}
				else
				{
					// The dialog's own cProduct instance becomes the list entry.
					ViewModel.ProductList.Add(ewin.cProduct);
				}
			}
		}

		private void ListViewItem_OnDoubleClick(object sender, MouseButtonEventArgs e)
		{

			ClFile cFile = (sender as ListViewItem).Content as ClFile;
			// Rows whose content is not a ClFile are ignored.
			if (cFile == null) return;
			int index = ViewModel.ProductList.IndexOf(cFile);
			// Passing false locks the name box while an existing product is edited.
			ProductEditWindow ewin = new ProductEditWindow(cFile,false);
			if (ewin.ShowDialog() == true)
			{
				// The slot receives the dialog's copy, so the list now holds a new object and the
				// old one is not changed.
				ViewModel.ProductList[index] = ewin.cProduct;
			}
		}
	}
}
