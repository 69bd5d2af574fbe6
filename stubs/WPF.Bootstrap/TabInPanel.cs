// Replaces WPF.Bootstrap's TabInPanel: a tab control whose tabs sit inside a panel.
using System.Windows.Controls;

namespace WPF.Bootstrap.Controls
{
    public class TabInPanel : TabControl
    {
    }
}
