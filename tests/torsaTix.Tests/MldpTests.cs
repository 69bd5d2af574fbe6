/*
 * Tests BleCharacteristic over a fake GATT characteristic that records each write. Inside that
 * same WriteAsync call, the fake raises ValueUpdated once per queued reply, so every reply arrives
 * before the first write completes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using torsaTix.Mldp;
using Xunit;

namespace torsaTix.Tests
{
    public class MldpTests
    {
        /// <summary>A GATT characteristic whose peer answers each write with the queued notifications.</summary>
        class FakeCharacteristic : ICharacteristic
        {
            public readonly List<byte[]> Written = new List<byte[]>();
            public readonly Queue<byte[]> Replies = new Queue<byte[]>();
            public Guid Uuid => MldpServiceGuid.MLDP_DATA_PRIVATE_CHAR;
            public byte[] Value { get; private set; }
            public CharacteristicWriteType WriteType { get; set; }
            public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

            public Task<bool> WriteAsync(byte[] data)
            {
                Written.Add(data);
                while (Replies.Count > 0)
                {
                    Value = Replies.Dequeue();
                    ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
                }
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// The first write carries 20 bytes of the 25-byte request; the two notifications (3 + 6
        /// bytes) are joined and cut to the 8 bytes asked for.
        /// </summary>
        [Fact]
        public async Task BleWrite_SendsChunksAndJoinsNotifiedReply()
        {
            var ch = new FakeCharacteristic();
            var ble = new BleCharacteristic(ch);
            var request = new byte[25];
            request[1] = 0x10;
            ch.Replies.Enqueue(new byte[] { 0x0A, 0x10, 0x00 });
            ch.Replies.Enqueue(new byte[] { 0x01, 0x00, 0x02, 0x11, 0x22, 0x33 });

            var reply = await ble.BleWriteAsync(request, 8);

            Assert.Equal(CharacteristicWriteType.WithoutResponse, ch.WriteType);
            Assert.Equal(new byte[] { 0x0A, 0x10, 0x00, 0x01, 0x00, 0x02, 0x11, 0x22 }, reply);
            Assert.Equal(20, ch.Written[0].Length);
        }

        /// <summary>
        /// Function code 0x83 (0x03 with the Modbus exception bit set) ends the reply after 5
        /// bytes, although 9 were asked for, and those 5 bytes are returned as they are.
        /// </summary>
        [Fact]
        public async Task BleWrite_ReturnsShortExceptionReply()
        {
            var ch = new FakeCharacteristic();
            ch.Replies.Enqueue(new byte[] { 0x0A, 0x83, 0x02, 0xC1, 0x31 });
            var reply = await new BleCharacteristic(ch).BleWriteAsync(new byte[] { 0x0A, 0x03, 0, 0, 0, 2, 0xC4, 0xB0 }, 9);
            Assert.Equal(new byte[] { 0x0A, 0x83, 0x02, 0xC1, 0x31 }, reply);
        }
    }
}
