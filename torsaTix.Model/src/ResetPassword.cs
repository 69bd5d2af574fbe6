/*
 * Holder of settable properties for a password-reset request; Preserve(AllMembers = true) keeps
 * the linker from stripping its members.
 */
using Xamarin.Forms.Internals;

namespace torsaTix.Model
{
    [Preserve(AllMembers = true)]
    public class ResetPassword
    {
        public string ProductType { get; set; }
        public string SerialNumber { get; set; }
        public string User { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
