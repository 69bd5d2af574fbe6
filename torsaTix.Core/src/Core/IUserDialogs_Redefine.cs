/*
 * Extends the Acr.UserDialogs dialog service with further prompts: a boolean confirm, a selection
 * confirm built on the login config and result types, multi-input dialogs, and
 * coefficient-formulation dialogs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace torsaTix.Core
{
    public interface IUserDialogs_Redefine : IUserDialogs
    {
        Task<bool> MyConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);

        Task<LoginResult> SelectionConfirmAsync(LoginConfig config, CancellationToken? cancelToken = null);

        /// <summary>
        /// This form returns an IDisposable handle rather than awaiting a result, unlike the async
        /// variant below it.
        /// </summary>
        IDisposable MutipleInput(MutipleInputConfig config);

        Task<MutipleInputResult> MutipleInputAsync(MutipleInputConfig config, CancellationToken? cancelToken = null);


        IDisposable CoefficientFormulationInput(CoefficientFormulationResult config);

        Task<CoefficientFormulationResult> CoefficientFormulationAsync(CoefficientFormulationConfig config, CancellationToken? cancelToken = null);
    }
}
