/*
 * Code-behind for a user control that only runs InitializeComponent to build its XAML layout, with
 * no other logic.
 */
using System.Windows.Controls;
using System.Windows;
using torsaTix.PC.ViewModels;

namespace torsaTix.PC.Views.Factory {
    /// <summary>
    /// Interaction logic for SP600Cond2Control.xaml
    /// </summary>
    public partial class SP600Cond2Control : UserControl {
        public SP600Cond2Control() {
            InitializeComponent();
        }
    }
}
