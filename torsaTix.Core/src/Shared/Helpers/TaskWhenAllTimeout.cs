/*
 * Waits for tasks up to one shared timeout and returns, in input order, the results of the tasks
 * that finished first. Tasks still running at the timeout are dropped, and a task that faulted in
 * time rethrows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace torsaTix.Shared.Helpers
{
    public static class TaskWhenAllTimeout
    {
        public static async Task<TResult[]> WhenAll<TResult>(IEnumerable<Task<TResult>> tasks, TimeSpan timeout)
        {
            Task<TResult> timeoutTask = Task.Delay(timeout).ContinueWith<TResult>(_ => default(TResult));
            return await Task.WhenAll(
                (await Task.WhenAll(tasks.Select(task => Task.WhenAny(task, timeoutTask)))).Where(task => task != timeoutTask)
            );
        }
    }
}
