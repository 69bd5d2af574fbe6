// Replaces MvvmCross.Platforms.Wpf views: a user control and windows whose DataContext is their view model, and the
// attributes that tie a view to its view model and say how it is shown.
using System;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Views
{
    public class MvxWpfView : UserControl, IMvxView
    {
        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }
    }

    // Non-generic base so XAML can name the window type.
    public class MvxWindow : Window, IMvxView
    {
        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }
    }

    public class MvxWindow<TViewModel> : MvxWindow where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => DataContext as TViewModel;
            set => DataContext = value;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class MvxViewForAttribute : Attribute
    {
        public MvxViewForAttribute(Type viewModel) { ViewModel = viewModel; }
        public Type ViewModel { get; }
    }
}

namespace MvvmCross.Platforms.Wpf.Presenters.Attributes
{
    /// <summary>The view is a window of its own, modal (ShowDialog) or not.</summary>
    public class MvxWindowPresentationAttribute : MvxBasePresentationAttribute
    {
        public string Identifier { get; set; }
        public bool Modal { get; set; }
    }
}
