using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lib.Network.Udp;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class WatchDogTests
    {
        [Fact]
        public void StatusConfigAndLicenseRepliesFillInfo()
        {
            var replies = new ConcurrentQueue<ReturnTypeEnum>();
            // The callback receives each reply type; the tests wait on it or on the Info fields.
            using var watchDog = new WatchDog("127.0.0.1", 28101, new List<string> { "127.0.0.1" }, (ip, info, type) => replies.Enqueue(type));

            // The first requests go out as soon as it starts.
            Assert.True(Wait.Until(() => replies.Contains(ReturnTypeEnum.BackendStatusReply)));
            Assert.Equal(BackendStatusEnum.InvalidLicense, watchDog.Info.Frame2TcStatus);
            Assert.Contains("no licence", watchDog.Info.Frame2TcStatusDescription);
            Assert.Equal(BackendWachDogStatusEnum.Availlable, watchDog.Info.ServiceStatus);
            // The stand-in holds no licence.
            Assert.True(Wait.Until(() => watchDog.Info.LicenseInfo != null));
            Assert.Empty(watchDog.Info.LicenseInfo.licensecodes);

            watchDog.ImportConfig("{\"channels\":8}");
            Assert.True(Wait.Until(() => watchDog.Info.LastImportConfig == true));
            watchDog.ResetStatus();
            watchDog.ExportConfig();
            // The exported config is the text that was imported.
            Assert.True(Wait.Until(() => watchDog.Info.LastConfig == "{\"channels\":8}"));

            watchDog.EditLicense(OperationType.Add, "ABCD-1234");
            Assert.True(Wait.Until(() => watchDog.Info.EiditLicesenInfo != null));
            Assert.False(watchDog.Info.EiditLicesenInfo.Result);
            Assert.Equal("ABCD-1234", watchDog.Info.EiditLicesenInfo.License);

            watchDog.ShutdownBackend();
            Assert.True(Wait.Until(() => watchDog.Info.Frame2TcStatus == BackendStatusEnum.Stopped));
            watchDog.StartBackend();
            // After restart the status goes back to InvalidLicense rather than to a running state.
            Assert.True(Wait.Until(() => watchDog.Info.Frame2TcStatus == BackendStatusEnum.InvalidLicense));

            // Dispose lets go of the local port: the sender and the receive socket are closed.
            watchDog.Dispose();
            // Binding the same port succeeds only once Dispose has released it. A SocketException
            // means the port is still held, and the check is retried for up to 2 seconds.
            Assert.True(Wait.Until(() =>
            {
                try
                {
                    new UdpClient(new IPEndPoint(IPAddress.Any, 28101)).Dispose();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }, 2000));
        }
    }

    /// <summary>
    /// The test plays the watchdog on UDP 28100.
    /// </summary>
    public class WatchDogLicenseTests
    {
        // One packed licence record: ASCII fields padded with zeros to their fixed sizes.
        private static void WriteRecord(BinaryWriter w, string license, string mac, ProductID product, ulong options, string dateIn, string dateOut, bool isValid)
        {
            // Zero bytes fill the rest of each fixed field. Text longer than the field makes
            // GetBytes throw, because the target span is too small.
            void Field(string text, int size)
            {
                var bytes = new byte[size];
                Encoding.ASCII.GetBytes(text, bytes);
                w.Write(bytes);
            }
            // One record takes 36+18+1+8+11+11+1 = 86 bytes.
            Field(license, 36);
            Field(mac, 18);
            w.Write((byte)product);
            w.Write(options);
            Field(dateIn, 11);
            Field(dateOut, 11);
            w.Write((byte)(isValid ? 1 : 0));
        }

        [Fact]
        public void ListLicenseReplyFillsLicenseInfo()
        {
            using var backend = new UdpClient(new IPEndPoint(IPAddress.Loopback, 28100));
            backend.Client.ReceiveTimeout = 10000;
            var replies = new ConcurrentQueue<ReturnTypeEnum>();
            using var watchDog = new WatchDog("127.0.0.1", 28102, new List<string> { "127.0.0.1" }, (ip, info, type) => replies.Enqueue(type));

            // ListLicense is among the requests sent at start.
            IPEndPoint client = null;
            // Byte 4 of each request holds the command type. Other requests are skipped until
            // ListLicense arrives, which also captures the client's endpoint; Receive throws if
            // nothing comes within 10 seconds.
            while (backend.Receive(ref client)[4] != (byte)DogCmdTypeEnum.ListLicense)
            {
            }
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            w.Write(0x49344449);
            w.Write(0);
            w.Write((byte)ReturnTypeEnum.ListLicenseReply);
            // The number of records that follow.
            w.Write(2u);
            WriteRecord(w, "LICENSE-ONE", "00:11:22:33:44:55", ProductID.BMR, 5, "20240101", "20251231", true);
            // These options need more than 32 bits, so the assert below shows that all 64 bits are
            // read.
            WriteRecord(w, "LICENSE-TWO", "66:77:88:99:AA:BB", ProductID.KeyPlay, 0x100000000, "20230101", "20231231", false);
            w.Write(0x4F344449);
            backend.Send(reply.ToArray(), client);

            Assert.True(Wait.Until(() => replies.Contains(ReturnTypeEnum.ListLicenseReply)));
            var items = watchDog.Info.LicenseInfo.licensecodes;
            Assert.Equal(2, items.Count);
            Assert.Equal(("LICENSE-ONE", "00:11:22:33:44:55", ProductID.BMR, 5UL, "20240101", "20251231", true),
                (items[0].license, items[0].macAddress, items[0].productID, items[0].options, items[0].dateInString, items[0].dateOutString, items[0].isValid));
            Assert.Equal(("LICENSE-TWO", "66:77:88:99:AA:BB", ProductID.KeyPlay, 0x100000000UL, "20230101", "20231231", false),
                (items[1].license, items[1].macAddress, items[1].productID, items[1].options, items[1].dateInString, items[1].dateOutString, items[1].isValid));
        }
    }
}
