/*
 * Code-behind for a WPF user control whose constructor only builds the visual tree declared in its
 * XAML.
 */
using System.Windows.Controls;

namespace torsaTix.PC.Views.Factory
{
    /// <summary>
    /// Interaction logic for SP360FluoresceinControl.xaml
    /// </summary>
    public partial class SP360FluoresceinControl : UserControl
    {
        public SP360FluoresceinControl()
        {
            InitializeComponent();
        }
    }
}
