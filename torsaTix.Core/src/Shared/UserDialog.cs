/*
 * Shows a success or failure alert titled with the given title; a null or empty custom message
 * falls back to the title followed by the localized success or fail suffix.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using torsaTix.Core.Resources;
using Acr.UserDialogs;

namespace torsaTix.Shared
{
    public class UserDialog
    {
        static public async Task ShowResult(bool success, string title, string okMessage = null, string failMessage = null)
        {
            await Mvx.Resolve<IUserDialogs>().AlertAsync(success ? string.IsNullOrEmpty(okMessage) ? $"{title}{Resources.UserDialog_Success}" : okMessage : string.IsNullOrEmpty(failMessage) ? $"{title}{Resources.UserDialog_Fail}" : failMessage, title);
        }
    }
}
