/*
 * An MvvmCross view model with no state or commands of its own.
 */
using MvvmCross;
using MvvmCross.ViewModels;

namespace torsaTix.Core
{
    [Preserve(AllMembers = true)]
    public class UserLoginXFViewModel : MvxViewModel
    {
        public UserLoginXFViewModel()
        {
            
        }
    }
}
