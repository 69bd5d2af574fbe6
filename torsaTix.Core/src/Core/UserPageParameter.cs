/*
 * A parameter object with a single settable Title string.
 */
namespace torsaTix.Core
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class UserPageParameter
    {
        public UserPageParameter()
        { }

       public string  Title { get; set; }
    }
}
