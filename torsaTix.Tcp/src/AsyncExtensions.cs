/*
 * Races a task against a millisecond delay so callers can bound how long they wait, and the socket
 * class uses it on its connect and read calls, which then fail with TimeoutException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// 异步任务扩展
/// </summary>
public static class AsyncExtensions
{
    /// <summary>
    /// 超时后取消任务
    /// </summary>
    /// <typeparam name="T">任务类型</typeparam>
    /// <param name="task">异步任务</param>
    /// <param name="miniSecond">超时时间</param>
    /// <param name="cancellationTokenSource">取消令牌</param>
    public static async Task<T> TimeoutAfter<T>(this Task<T> task, int miniSecond, CancellationTokenSource cancellationTokenSource = null)
    {
        // Whichever finishes first wins, and awaiting the winning task again rethrows its own
        // exception or yields its result, so faults are not reported as timeouts.
        var completedTask = await Task.WhenAny(task, Task.Delay(TimeSpan.FromMilliseconds(miniSecond)));
        if (completedTask == task) return await task;
        // On timeout the original task keeps running unless the given source cancels whatever it
        // was started with.
        if (cancellationTokenSource != null) cancellationTokenSource.Cancel();
        throw new TimeoutException();
    }

    /// <summary>
    /// 超时后取消任务
    /// </summary>
    /// <param name="task">异步任务</param>
    /// <param name="miniSecond">超时时间</param>
    /// <param name="cancellationTokenSource">取消令牌</param>
    public static async Task TimeoutAfter(this Task task, int miniSecond, CancellationTokenSource cancellationTokenSource = null)
    {
        var completedTask = await Task.WhenAny(task, Task.Delay(TimeSpan.FromMilliseconds(miniSecond)));
        if (completedTask == task)
        {
            await task;
            return;
        }
        if (cancellationTokenSource != null) cancellationTokenSource.Cancel();
        throw new TimeoutException();
    }
}
