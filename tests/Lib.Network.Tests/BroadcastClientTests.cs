using System.Collections.Concurrent;
using Backend.Network.ProtocolSdk;
using Lib.Network;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class BroadcastClientTests
    {
        private const int UdpPort = 28200;
        private readonly StandInFixture _backend;

        public BroadcastClientTests(StandInFixture backend)
        {
            _backend = backend;
            // Lines belongs to the fixture that every test of the collection shares, so clearing
            // it keeps an earlier test's prints from matching Printed here.
            _backend.Lines.Clear();
        }

        // Four UDP keys make a 58-byte block, which the stand-in sends in two fragments.
        private static readonly BroadcastInfoKey[] UdpKeys = { BroadcastInfoKey.Timecode, BroadcastInfoKey.PlayerStatus, (BroadcastInfoKey)21, (BroadcastInfoKey)22 };

        /// <summary>
        /// Both key sets are handed over, but the transport picks which one is registered: TCP
        /// prints the two-key RegisterBroadcastInfos and UDP prints the four-key V2 form.
        /// </summary>
        private static BroadcastClient Start(BroadCastType type, ConcurrentQueue<(BroadCastType Type, IBackendNotification[] Items)> received, bool isCache = false)
        {
            var client = new BroadcastClient("127.0.0.1", 40, UdpPort, type, 1024, 100, 100, 50);
            client.UpdateBroadcastInfoKey(new[] { BroadcastInfoKey.Timecode, BroadcastInfoKey.PlayerStatus }, UdpKeys);
            // items.ToArray() copies only the array of references, so the item objects stay as
            // delivered, which is what the ReferenceEquals check below compares.
            client.Init((ip, items, transport) => received.Enqueue((transport, items.ToArray())), (ip, connected) => { }, isCache);
            return client;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TcpRegistersTheKeysAndDeliversNotifications(bool isCache)
        {
            var received = new ConcurrentQueue<(BroadCastType Type, IBackendNotification[] Items)>();
            using (var client = Start(BroadCastType.TCP, received, isCache))
            {
                Assert.True(_backend.Printed("RegisterBroadcastInfos cnl=0 keys=[Timecode,PlayerStatus]"));
                // At least three frames are awaited so that frames[0] and frames[1] both exist for
                // the cache comparison.
                Assert.True(Wait.Until(() => received.Count >= 3));
            }

            // ConcurrentQueue.ToArray takes one snapshot, so every assertion below sees the same
            // frames.
            var frames = received.ToArray();
            Assert.All(frames, f => Assert.Equal(BroadCastType.TCP, f.Type));
            Assert.Equal(new[] { BroadcastInfoKey.Timecode, BroadcastInfoKey.PlayerStatus }, frames[0].Items.Select(i => i.Key));
            // The payload is the stand-in's running frame counter, the same for each item of a frame.
            Assert.Equal(BitConverter.ToUInt64(frames[0].Items[0].Payload), BitConverter.ToUInt64(frames[0].Items[1].Payload));
            // With the cache, each key's item is one object refilled frame after frame.
            Assert.Equal(isCache, ReferenceEquals(frames[0].Items[0], frames[1].Items[0]));
        }

        [Fact]
        public void UdpDeliversNotificationsUntilChangedToTcp()
        {
            var received = new ConcurrentQueue<(BroadCastType Type, IBackendNotification[] Items)>();
            using var client = Start(BroadCastType.UDP, received);

            Assert.True(_backend.Printed($"RegisterBroadcastInfosV2 cnl=0 udpPort={UdpPort} keys=[Timecode,PlayerStatus,21,22]"));
            Assert.True(Wait.Until(() => received.Count >= 3));
            Assert.All(received, f => Assert.Equal(BroadCastType.UDP, f.Type));
            // Getting all four keys in order shows the client rejoined both fragments. The block
            // is a 2-byte count plus 14 bytes per item (key 2, length 4, counter 8), so 58 bytes,
            // sent as 32 and 26.
            Assert.Equal(UdpKeys, received.First().Items.Select(i => i.Key));

            client.ChangeBroadCastType(BroadCastType.TCP);
            // The pause lets UDP frames still in flight arrive before the Clear, so the TCP-only
            // assertion is not failed by a late UDP frame.
            Thread.Sleep(200);
            received.Clear();
            Assert.True(Wait.Until(() => received.Count >= 3));
            Assert.All(received, f => Assert.Equal(BroadCastType.TCP, f.Type));
        }
    }
}
