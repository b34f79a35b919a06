/*
 * Plays the backend on TCP 27100 and compares the exact bytes that TcpReceive commands put on the
 * wire with frames built by Frame. It also checks that a command on a client that never connected
 * returns false.
 */
using System.Net;
using System.Net.Sockets;
using Backend.Network.ProtocolSdk;
using Lib.Network;
using Lib.Network.Tcp;

namespace Lib.Network.Tests
{
    /// <summary>
    /// The test plays the backend on port 27100 and reads what the commands put on the wire.
    /// </summary>
    public class TcpReceiveTests
    {
        /// <summary>
        /// Builds one frame: the start mark, channel, command type and a zero int (16 bytes), then
        /// the payload, then the end mark.
        /// </summary>
        private static byte[] Frame(int cnl, CommandTypeEnum type, Action<BinaryWriter> payload)
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write(0x49344449);
            w.Write(cnl);
            w.Write((int)type);
            w.Write(0);
            payload(w);
            w.Write(0x4F344449);
            return stream.ToArray();
        }

        private static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadTimeout = 10000;
            // Blocks until all count bytes arrive and throws if the stream ends first or nothing
            // comes within 10 seconds.
            stream.ReadExactly(bytes);
            return bytes;
        }

        [Fact]
        public void CommandsArriveFramedAndFailWhileDisconnected()
        {
            using (var offline = new TcpReceive("127.0.0.1", 40))
            {
                // Init is never called on this client, so Play has no connection and returns
                // false.
                Assert.False(offline.Play(new Datas.SBE_Play((CnlID)3, 1, 2)));
            }

            var listener = new TcpListener(IPAddress.Loopback, 27100);
            listener.Start();
            try
            {
                using var client = new TcpReceive("127.0.0.1", 40);
                client.Init();
                // Accepted only after Init has started the client's connect.
                using var backend = listener.AcceptTcpClient();
                var stream = backend.GetStream();
                Assert.True(Wait.Until(() => client.IsConnected));

                Assert.True(client.Play(new Datas.SBE_Play((CnlID)3, 1, 2)));
                var play = Frame(3, CommandTypeEnum.CommandType_Play, w => { w.Write(1); w.Write(2); });
                Assert.Equal(play, Read(stream, play.Length));

                Assert.True(client.Gang(new[] { (CnlID)1, (CnlID)2 }, 7));
                // Gang frames use channel 0. The payload is the count 2, then each channel id as a
                // uint followed by the same byte 7.
                var gang = Frame(0, CommandTypeEnum.Gang, w =>
                {
                    w.Write(2);
                    w.Write(1u); w.Write((byte)7);
                    w.Write(2u); w.Write((byte)7);
                });
                Assert.Equal(gang, Read(stream, gang.Length));

                Assert.True(client.SetLimit((CnlID)4, true, 100, false, 200));
                // Each flag is written as a byte and each limit as a ulong, and the payload ends
                // with a zero uint.
                var limit = Frame(4, CommandTypeEnum.SetLimit, w =>
                {
                    w.Write((byte)1); w.Write(100UL);
                    w.Write((byte)0); w.Write(200UL);
                    w.Write(0u);
                });
                Assert.Equal(limit, Read(stream, limit.Length));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
