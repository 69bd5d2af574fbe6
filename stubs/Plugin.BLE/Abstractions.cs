// Replaces Plugin.BLE abstractions (ICharacteristic, IDevice, IAdapter, CharacteristicUpdatedEventArgs,
// CharacteristicWriteType, TaskBuilder.FromEvent, ToHexString). A BLE adapter is a host: interfaces only.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions
{
    public enum CharacteristicWriteType { Default, WithResponse, WithoutResponse }
}

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// Holds only what the callers use. The Plugin.BLE characteristic can also be read, can start
    /// and stop updates, and exposes its service and properties.
    /// </summary>
    public interface ICharacteristic
    {
        Guid Uuid { get; }
        byte[] Value { get; }
        CharacteristicWriteType WriteType { get; set; }
        Task<bool> WriteAsync(byte[] data);
        event EventHandler<EventArgs.CharacteristicUpdatedEventArgs> ValueUpdated;
    }

    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IAdapter
    {
        Task DisconnectDeviceAsync(IDevice device);
    }
}

namespace Plugin.BLE.Abstractions.EventArgs
{
    public class CharacteristicUpdatedEventArgs : System.EventArgs
    {
        public CharacteristicUpdatedEventArgs(ICharacteristic characteristic) { Characteristic = characteristic; }
        public ICharacteristic Characteristic { get; }
    }
}

namespace Plugin.BLE.Abstractions.Extensions
{
    public static class ByteArrayExtensions
    {
        public static string ToHexString(this byte[] bytes) => BitConverter.ToString(bytes);
    }
}

namespace Plugin.BLE.Abstractions.Utils
{
    public static class TaskBuilder
    {
        /// <summary>Subscribes the handler, runs execute and waits until the handler completes or rejects, or the token cancels.</summary>
        public static async Task<TReturn> FromEvent<TReturn, TEventHandler>(Func<Task> execute,
            Func<Action<TReturn>, Action<Exception>, TEventHandler> getCompleteHandler,
            Action<TEventHandler> subscribeComplete, Action<TEventHandler> unsubscribeComplete,
            CancellationToken token = default)
        {
            var tcs = new TaskCompletionSource<TReturn>(TaskCreationOptions.RunContinuationsAsynchronously);
            var handler = getCompleteHandler(r => tcs.TrySetResult(r), e => tcs.TrySetException(e));
            subscribeComplete(handler);
            try
            {
                using (token.Register(() => tcs.TrySetCanceled(token)))
                {
                    await execute();
                    return await tcs.Task;
                }
            }
            finally
            {
                unsubscribeComplete(handler);
            }
        }
    }
}
