using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace torsaTix.PC.WpfUserDialog
{
    /// <summary>
    /// An edited input box pushes its text to the view model, then runs the command in its Tag (the view model's
    /// "…ChangedCommand" that re-checks the input).
    /// </summary>
    internal static class DialogInput
    {
        public static void TextChanged(object sender)
        {
            var box = sender as TextBox;
            if (box == null || !box.IsLoaded) return;
            BindingOperations.GetBindingExpression(box, TextBox.TextProperty)?.UpdateSource();
            (box.Tag as ICommand)?.Execute(null);
        }
    }
}
