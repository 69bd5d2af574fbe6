/*
 * Turns the callback-based action sheet of IUserDialogs into a Task that completes with the text
 * of the chosen button, or with the cancel text.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace torsaTix.Core
{
    public static class ActionSheetAsyncExtension
    {
        public static async Task<string> ActionSheetAsync(this IUserDialogs userDialogs, string title, string message, string cancel, params string[] buttons)
        {
            var tcs = new TaskCompletionSource<string>();
            var cfg = new ActionSheetConfig();

            if (title != null)
                cfg.Title = title;
            if (message != null)
                cfg.Message = message;

            // TrySetResult is used rather than SetResult, so a second callback after the task has
            // completed is ignored instead of throwing.
            cfg.SetCancel(cancel, () => tcs.TrySetResult(cancel));

            foreach (var btn in buttons)
                cfg.Add(btn, () => tcs.TrySetResult(btn));

            userDialogs.ActionSheet(cfg);

            return await tcs.Task;
        }
    }
}
