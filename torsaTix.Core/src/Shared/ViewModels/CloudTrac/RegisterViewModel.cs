using MvvmCross.Plugin.File;
using torsaTix.Cloud;
using torsaTix.Core.Services;
using MvvmCross;
using MvvmCross.Converters;
using MvvmCross.ViewModels;
using torsaTix.Shared;

namespace torsaTix.Shared.ViewModels.CloudTrac
{
#pragma warning disable IDE1006 // 命名樣式
    /// <summary>
    /// Empty view model; it is kept through linking so navigation can still create it.
    /// </summary>
    [MvvmCross.Preserve(AllMembers = true)]
    public class RegisterViewModel : MvxViewModel
#pragma warning restore IDE1006 // 命名樣式
    {
    }
}
