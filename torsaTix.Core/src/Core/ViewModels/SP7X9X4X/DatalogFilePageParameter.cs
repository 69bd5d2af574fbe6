/*
 * Page parameter for a datalog file page: it copies the device identity fields from another page
 * parameter and adds a file name and a separate name-length value.
 */
namespace torsaTix.Core.ViewModels.SP7X9X4X
{
    [MvvmCross.Preserve(AllMembers = true)]
    public class DatalogFilePageParameter : DevicePageParameter
    {

        public string FileName { get; set; }
        public ushort FileNameLength { get; set; }


        public DatalogFilePageParameter(DevicePageParameter pageParameter)
        {
            // A null source leaves the identity fields at their defaults.
            if (pageParameter != null)
            {
                DeviceGuid = pageParameter.DeviceGuid;
                ProductName = pageParameter.ProductName;
                ProductId = pageParameter.ProductId;
                SerialNum = pageParameter.SerialNum;
            }
        }
    }
}
