// ReSharper disable once CheckNamespace
namespace torsaTix.Core.PageParameter
{
    using MvvmCross;

    /// <summary>
    /// A public parameterless constructor and settable properties let it be created empty and
    /// filled afterwards.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CloudTracPageParameter
    {
        public CloudTracPageParameter()
        {
        }

        public string ConstrollerSn { get; set; }

        public string Email { get; set; }
    }
}
