using System.Collections.Concurrent;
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
            _backend.Lines.Clear();
        }

        [Fact]
        public void PngFinishesAndMissingOrOtherFilesFail()
        {
            var folder = Directory.CreateTempSubdirectory();
            try
            {
                var png = Path.Combine(folder.FullName, "frame.png");
                File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 });
                var text = Path.Combine(folder.FullName, "notes.txt");
                File.WriteAllText(text, "not a picture");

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

                Guid pngId = Guid.NewGuid(), missingId = Guid.NewGuid(), textId = Guid.NewGuid();
                ingest.StartIngest((CamID)2, png, pngId);
                ingest.StartIngest((CamID)2, Path.Combine(folder.FullName, "missing.png"), missingId);
                ingest.StartIngest((CamID)2, text, textId);
                Assert.True(Wait.Until(() => received.Count >= 3, 15000));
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
}
