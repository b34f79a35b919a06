/*
 * Sends fragmented notification datagrams to a UdpReceive listening on UDP 28300 and records the
 * key list of each message it delivers. The tests check that fragments are joined whatever their
 * order and that malformed datagrams are dropped. Because the newest message is held back, each
 * test sends one extra message after the ones it checks.
 */
using System.Collections.Concurrent;
using System.Net.Sockets;
using Backend.Network.ProtocolSdk;
using Lib.Network;
using Lib.Network.Udp;

namespace Lib.Network.Tests
{
    /// <summary>
    /// The test sends the notification datagrams itself.
    /// </summary>
    public class UdpReceiveTests
    {
        private const int Port = 28300;
        private readonly UdpClient _sender = new UdpClient();
        private readonly ConcurrentQueue<BroadcastInfoKey[]> _received = new ConcurrentQueue<BroadcastInfoKey[]>();

        // A notification block with one 1-byte payload per key.
        private static byte[] Block(params BroadcastInfoKey[] keys)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // Layout: a ushort key count, then for each key the ushort key, an int payload length
            // of 1 and the payload byte 9. Two keys take 2 + 2×7 = 16 bytes.
            w.Write((ushort)keys.Length);
            foreach (var key in keys)
            {
                w.Write((ushort)key);
                w.Write(1);
                w.Write((byte)9);
            }
            return stream.ToArray();
        }

        private void Send(ulong id, uint index, uint count, byte[] fragment, int stopMark = 0x4F344449)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(0x49344449);
            // The length counts the type byte, the 8-byte id, the index, the count, the fragment
            // and the footer.
            w.Write(1 + 8 + 4 + 4 + fragment.Length + 4);
            w.Write((byte)ResultEventTypeEnum.Clock);
            w.Write(id);
            w.Write(index);
            w.Write(count);
            w.Write(fragment);
            w.Write(stopMark);
            _sender.Send(stream.ToArray(), "127.0.0.1", Port);
        }

        // MaxDelay stays 0, as BroadcastClient leaves it: the newest message is held back until the next one starts.
        private UdpReceive Start()
        {
            var receive = new UdpReceive("127.0.0.1", 40, Port, null, 100, 100)
            {
                ReceivedEvent = (ip, items, type) => _received.Enqueue(items.Select(i => i.Key).ToArray()),
            };
            receive.Init();
            // Gives the receive socket time to bind before the first datagram is sent.
            Thread.Sleep(200);
            return receive;
        }

        [Fact]
        public void FragmentsOutOfOrderJoinIntoOneList()
        {
            using var receive = Start();
            var block = Block(BroadcastInfoKey.Timecode, BroadcastInfoKey.PlayerStatus);
            // The second fragment of message 1 goes first; the 16-byte block is split after byte
            // 10.
            Send(1, 1, 2, block[10..]);
            Send(1, 0, 2, block[..10]);
            // Message 2 only releases message 1, which is why a single list is expected.
            Send(2, 0, 1, Block(BroadcastInfoKey.Timecode));

            Assert.True(Wait.Until(() => _received.Count >= 1));
            Assert.Equal(new[] { BroadcastInfoKey.Timecode, BroadcastInfoKey.PlayerStatus }, _received.Single());
        }

        [Fact]
        public void BadDatagramsAreDroppedAndTheNextMessageArrives()
        {
            using var receive = Start();
            // A wrong stop mark: message 1 is dropped.
            Send(1, 0, 1, Block(BroadcastInfoKey.Timecode), stopMark: 0x12345678);
            // Fragment index 3 of a two-fragment message: message 2 is dropped.
            Send(2, 3, 2, Block(BroadcastInfoKey.Timecode));
            Send(3, 0, 1, Block(BroadcastInfoKey.PlayerStatus));
            // Message 4 releases message 3, so the one delivered list is PlayerStatus alone.
            Send(4, 0, 1, Block(BroadcastInfoKey.Timecode));

            Assert.True(Wait.Until(() => _received.Count >= 1));
            Thread.Sleep(100);
            Assert.Equal(BroadcastInfoKey.PlayerStatus, _received.Single().Single());
        }
    }
}
