using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Network;
using Lib.Network.Tcp;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class TcpIngestTests
    {
        private readonly StandInFixture _backend;

        public TcpIngestTests(StandInFixture backend)
        {
            _backend = backend;
            // The fixture is shared by the collection, so its lines are cleared here; Printed then
            // matches only this test's output.
            _backend.Lines.Clear();
        }

        [Fact]
        public void PngFinishesAndMissingOrOtherFilesDoNot()
        {
            var folder = Directory.CreateTempSubdirectory();
            try
            {
                var png = Path.Combine(folder.FullName, "frame.png");
                File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 });
                var text = Path.Combine(folder.FullName, "notes.txt");
                File.WriteAllText(text, "not a picture");
                var fake = Path.Combine(folder.FullName, "fake.png");
                File.WriteAllText(fake, "not a picture");

                var received = new ConcurrentQueue<string>();
                using var ingest = new TcpIngest("127.0.0.1", 40);
                ingest.ReceivedEvent = (ip, cb) =>
                {
                    var transfer = (CallBack_Transfer)cb;
                    received.Enqueue($"{transfer.IngestId} {transfer.TransferStatus}");
                };
                ingest.Init();
                Assert.True(Wait.Until(() => ingest.IsConnected));
                // The start-work command goes out on every connect.
                Assert.True(_backend.Printed("CommandType_Start_Work"));

                Guid pngId = Guid.NewGuid(), fakeId = Guid.NewGuid(), missingId = Guid.NewGuid(), textId = Guid.NewGuid();
                ingest.StartIngest((CamID)2, png, pngId);
                // The backend rejects it (flag 0), after a Finished reply on the same connection.
                ingest.StartIngest((CamID)2, fake, fakeId);
                ingest.StartIngest((CamID)2, Path.Combine(folder.FullName, "missing.png"), missingId);
                ingest.StartIngest((CamID)2, text, textId);
                // Three callbacks are expected, not four, because the rejected fake file gets
                // none. The wait is longer than the default because four transfers run in turn.
                Assert.True(Wait.Until(() => received.Count >= 3, 15000));
                Assert.True(_backend.Printed($"ingest camera=2 id={fakeId} file=13 bytes png=False"));
                // Callbacks follow the order in which the files were sent: the real PNG finishes,
                // while the missing file and the text file fail.
                Assert.Equal(new[] { $"{pngId} Finished", $"{missingId} Error", $"{textId} Error" }, received);
                Assert.True(_backend.Printed($"ingest camera=2 id={pngId} file=11 bytes png=True"));

                Assert.True(ingest.BMR_StartRec(new Datas.SBMR_StartRec((CamID)5)));
                Assert.True(_backend.Printed("CommandType_StartRec cnl=0 camera=5"));
            }
            finally
            {
                folder.Delete(true);
            }
        }
    }

    /// <summary>
    /// The test plays the backend on port 27103.
    /// </summary>
    public class TcpIngestReconnectTests
    {
        [Fact]
        public void FinishedPngIsNotReportedAgainWhenTheConnectionDrops()
        {
            var png = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.png");
            // The first four bytes of the PNG signature, enough for the file to be sent.
            File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // The listener starts before Init, so the client's first connect succeeds and the
            // backend side can be accepted below.
            var listener = new TcpListener(IPAddress.Loopback, 27103);
            listener.Start();
            try
            {
                var received = new ConcurrentQueue<string>();
                using var ingest = new TcpIngest("127.0.0.1", 40);
                ingest.ReceivedEvent = (ip, cb) => received.Enqueue(((CallBack_Transfer)cb).TransferStatus.ToString());
                ingest.Init();
                var backend = listener.AcceptTcpClient();
                backend.GetStream().ReadTimeout = 10000;
                var reader = new BinaryReader(backend.GetStream());
                // Discards the start-work command sent on connect, which is the size of the
                // SBMR_StartWork struct.
                reader.ReadBytes(Marshal.SizeOf<Datas.SBMR_StartWork>());

                var commandId = Guid.NewGuid();
                var id = commandId.ToString();
                ingest.StartIngest((CamID)1, png, commandId);
                // Header, camera, the two lengths, id, file and footer; then the Finished reply.
                reader.ReadBytes(16 + 4 + 4 + 4 + id.Length + 4 + 4);
                var reply = new MemoryStream();
                var w = new BinaryWriter(reply);
                w.Write(0x49344449);
                // The length counts every byte after it, footer included: 1+4+1+4+36+4 = 50.
                w.Write(1 + 4 + 1 + 4 + id.Length + 4);
                w.Write((byte)ResultEventTypeEnum.ResultEvent_Transfer);
                w.Write(1);
                // This status byte is the one the client reports as Finished, as the final assert
                // shows.
                w.Write((byte)1);
                w.Write(id.Length);
                w.Write(Encoding.ASCII.GetBytes(id));
                w.Write(0x4F344449);
                backend.GetStream().Write(reply.ToArray());
                Assert.True(Wait.Until(() => received.Count >= 1));

                // Closing the backend side drops the connection; the 100 ms after the disconnect
                // gives any repeated report time to arrive.
                backend.Close();
                Assert.True(Wait.Until(() => !ingest.IsConnected));
                Thread.Sleep(100);
                Assert.Equal(new[] { "Finished" }, received);
            }
            finally
            {
                listener.Stop();
                File.Delete(png);
            }
        }

        [Fact]
        public void PngThatCouldNotBeSentIsNotReportedAgainOnConnect()
        {
            var png = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.png");
            File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            // Created but not started, so nothing accepts the client's first connect.
            var listener = new TcpListener(IPAddress.Loopback, 27103);
            try
            {
                var received = new ConcurrentQueue<string>();
                using var ingest = new TcpIngest("127.0.0.1", 40);
                ingest.ReceivedEvent = (ip, cb) => received.Enqueue(((CallBack_Transfer)cb).TransferStatus.ToString());
                ingest.Init();
                // Nothing listens yet, so the send fails.
                ingest.StartIngest((CamID)1, png, Guid.NewGuid());
                // The failed send is reported as a single Error.
                Assert.True(Wait.Until(() => received.Count >= 1));

                // Starting the listener now lets the client reconnect; the assert then checks the
                // Error is not reported a second time.
                listener.Start();
                using var backend = listener.AcceptTcpClient();
                Assert.True(Wait.Until(() => ingest.IsConnected));
                Thread.Sleep(100);
                Assert.Equal(new[] { "Error" }, received);
            }
            finally
            {
                listener.Stop();
                File.Delete(png);
            }
        }
    }
}
