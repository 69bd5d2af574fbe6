using MvvmCross.ViewModels;

namespace torsaTix.Core.ViewModels
{
    /// <summary>
    /// One bindable text cell of a table shown by the level diagnosis pages (power table, peaks).
    /// </summary>
    public class StringBingArray : MvxViewModel
    {
        string _value;
        public string Value
        {
            get => _value;
            set { _value = value; RaisePropertyChanged(() => Value); }
        }
    }
}
