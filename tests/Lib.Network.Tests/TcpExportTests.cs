using System.Collections.Concurrent;
using Backend.Network.ProtocolSdk;
using Lib.Network;
using Lib.Network.Tcp;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class TcpExportTests
    {
        /// <summary>
        /// xUnit builds a new test-class instance for each test, so each test starts with an empty
        /// queue.
        /// </summary>
        private readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();

        private TcpExport Connect()
        {
            var export = new TcpExport("127.0.0.1", 40)
            {
                ReceivedEvent = (ip, cb) =>
                {
                    var status = (CallBack_ExportClipStatus)cb;
                    // One line per status, for example "{task} PROGRESS /exports/goal.mxf
                    // 100-350".
                    _received.Enqueue($"{status.TaskGuid} {status.StatusType} {status.Path} {status.StartFrameId}-{status.StopFrameId}");
                },
            };
            export.Init();
            Assert.True(Wait.Until(() => export.IsConnected));
            return export;
        }

        [Fact]
        public void ExportClipReportsProgressThenFinishAndStopReportsStopped()
        {
            using var export = Connect();
            var task = Guid.NewGuid();
            // Two audio tracks: the stand-in walks the camera map, audio map and length table to
            // find the path and task id, so a frame whose table is off by a byte does not answer.
            Assert.True(export.ExportClip(task, "/exports/goal.mxf", (CamID)3, 100, 350, 12, 50000, default, default, default, default,
                new[] { (CamID)3, (CamID)4 }, new byte[] { 1, 2 }, 2, 16, ExportPostion.Local, 0, 0, "clip7", "Goal", "00:00:04:00", "00:00:14:00", "00:00:10:00", "goal", true, 1, 0));
            Assert.True(Wait.Until(() => _received.Count >= 2));
            // Progress must arrive before finish, and both must carry the requested frames 100 to
            // 350.
            Assert.Equal(new[] { $"{task} PROGRESS /exports/goal.mxf 100-350", $"{task} FINISH /exports/goal.mxf 100-350" }, _received);

            _received.Clear();
            Assert.True(export.StopExportClip(task, (CamID)3));
            Assert.True(Wait.Until(() => _received.Count >= 1));
            // The stop reply has an empty path and a zero range, which gives the double space and
            // "0-0".
            Assert.Equal($"{task} Stopped  0-0", _received.Single());
        }

        [Fact]
        public void ExportClipsToOneReportsTheJoinedFile()
        {
            using var export = Connect();
            var task = Guid.NewGuid();
            // Builds one element at normal speed (1/1) with a single audio track mapped to its own
            // camera.
            ClipElement Element(uint camera, ulong timeIn, ulong timeOut) => new ClipElement
            {
                CamId = (CamID)camera, speedN = 1, speedD = 1, timeIn = timeIn, timeOut = timeOut,
                audioCameraMap = new[] { (CamID)camera }, audioFileMap = new byte[] { 1 },
            };
            Assert.True(export.ExportClipsToOne(new ExportElementsParameter
            {
                path = "/exports/joined.mxf", TaskGuid = task, plsId = "pls1", plstItemCount = 2, audioCount = 1,
                elements = new[] { Element(1, 10, 20), Element(2, 30, 40) },
                clipId = "c", clipName = "Joined", timeIns = "", timeOuts = "", timeDuration = "", keywords = "",
            }));
            Assert.True(Wait.Until(() => _received.Any(r => r.Contains("FINISH"))));
            // The joined range runs from the first element's timeIn, 10, to the last element's
            // timeOut, 40.
            Assert.Equal($"{task} FINISH /exports/joined.mxf 10-40", _received.Last());
        }
    }
}
