using System.Collections.Concurrent;
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Network;
using Lib.Network.Tcp;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class TcpMetadataTests
    {
        // Callback objects are reused by the decoder, so each is copied out as text when it arrives.
        private readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();

        private TcpMetadata Connect()
        {
            var metadata = new TcpMetadata("127.0.0.1", 40)
            {
                ReceivedEvent = (ip, cb) => _received.Enqueue(Describe(cb)),
            };
            metadata.Init();
            Assert.True(Wait.Until(() => metadata.IsConnected));
            return metadata;
        }

        /// <summary>
        /// One line per callback type, built from the fields a test checks. Unknown types fall back
        /// to their type name, so they still show in Expect's failure message.
        /// </summary>
        private static string Describe(CallBackBase cb) => cb switch
        {
            CallBack_SerializeProtection list => $"list {list.CommandId}: " + string.Join(",", list.ProtectionItems.Select(p => $"{p.Name}={p.ProtectiontId}")),
            CallBack_CreateProtection created => $"created {created.CommandId} {created.ProtectiontId} {created.Name} {created.FrameIn}-{created.FrameOut}",
            CallBack_DeleteProtection deleted => $"deleted {deleted.CommandId} {deleted.ProtectiontId} {deleted.CommandResult}",
            CallBack_DeleteAllProtection all => $"deleted all {all.CommandId}",
            CallBack_StartImportTGA start => $"tga start {start.IngestId} {start.CommandId}",
            CallBack_ImportTGAFile file => $"tga file {file.IngestId} {file.TgaId} {file.CommandResult}",
            CallBack_StopImportTGA stop => $"tga stop {stop.IngestId} files {stop.FrameOut}",
            CallBack_Thumbnail thumbnail => $"thumbnail {thumbnail.CommandId} {thumbnail.Frame} {thumbnail.JpegData[0]:X2}{thumbnail.JpegData[1]:X2}",
            CallBack_CustomInfo info => $"custom {info.Key}={Encoding.ASCII.GetString(info.Value)} tag {info.Tag}",
            CallBack_GetTimeIDResult time => $"time {time.CommandId} {time.CamId} {time.TimeID}",
            CallBack_ImportProgress progress => $"import {progress.CommandId} {progress.ImportStatus}",
            _ => cb.GetType().Name,
        };

        private void Expect(string text)
        {
            // On timeout the message lists every line received, which shows what arrived instead.
            Assert.True(Wait.Until(() => _received.Contains(text)), $"no '{text}' in: {string.Join(" | ", _received)}");
        }

        [Fact]
        public void ProtectionsAreCreatedListedAndDeleted()
        {
            using var metadata = Connect();
            var commandId = Guid.NewGuid();
            Assert.True(metadata.DeleteAllProtection(commandId));
            Expect($"deleted all {commandId}");

            var first = Guid.NewGuid();
            var second = Guid.NewGuid();
            commandId = Guid.NewGuid();
            Assert.True(metadata.CreateProtection(commandId, default, (CamID)1, 100, 200, first, "first"));
            Expect($"created {commandId} {first} first 100-200");
            Assert.True(metadata.CreateProtection(Guid.NewGuid(), default, (CamID)2, 300, 400, second, "second"));
            // An empty or reversed range is not sent.
            Assert.False(metadata.CreateProtection(Guid.NewGuid(), default, (CamID)3, 500, 500, Guid.NewGuid(), "empty"));

            commandId = Guid.NewGuid();
            metadata.GetAllProtection(commandId);
            // The list holds both protections, in the order they were created.
            Expect($"list {commandId}: first={first},second={second}");

            commandId = Guid.NewGuid();
            metadata.DeleteProtection(commandId, first);
            // The last field is CommandResult, True here.
            Expect($"deleted {commandId} {first} True");
            commandId = Guid.NewGuid();
            metadata.GetAllProtection(commandId);
            Expect($"list {commandId}: second={second}");

            commandId = Guid.NewGuid();
            metadata.DeleteAllProtection(commandId);
            Expect($"deleted all {commandId}");
            commandId = Guid.NewGuid();
            metadata.GetAllProtection(commandId);
            // An empty list joins to nothing, which leaves the trailing space after the colon.
            Expect($"list {commandId}: ");
        }

        [Fact]
        public void ImportsThumbnailsCustomInfoAndTimeIdsGetTheirCallbacks()
        {
            using var metadata = Connect();
            var task = Guid.NewGuid();
            var commandId = Guid.NewGuid();
            metadata.StartImportTGA(commandId, task, (CnlID)1, default);
            Expect($"tga start {task} {commandId}");
            metadata.ImportTGAFile(Guid.NewGuid(), task, (CnlID)1, "logo", new byte[1000]);
            Expect($"tga file {task} logo True");
            metadata.StopImportTGA(Guid.NewGuid(), task, (CnlID)1);
            // The stop reply reports the number of imported files in FrameOut: one here.
            Expect($"tga stop {task} files 1");

            commandId = Guid.NewGuid();
            var thumbnail = new Datas.SBE_GetThumbnail((CnlID)2, default, 1234, 36);
            // The command id travels as ASCII in the request's tag bytes, and the callback's
            // CommandId is read back from them.
            Encoding.ASCII.GetBytes(commandId.ToString()).CopyTo(thumbnail.tag, 0);
            metadata.GetThumbnail(thumbnail);
            // FF D8 is the JPEG start-of-image marker, so the reply data begins as a JPEG.
            Expect($"thumbnail {commandId} 1234 FFD8");

            metadata.SetCustomInfo("venue", "north stand");
            // The set reply carries an empty tag; the get reply below carries "refBox".
            Expect("custom venue=north stand tag ");
            metadata.GetCustomInfo("venue");
            Expect("custom venue=north stand tag refBox");

            commandId = Guid.NewGuid();
            metadata.GetTimeID((CnlID)1, (CamID)4, new Datas.GetTimeIDRequest { refTimeID = 1000, backward_search = 1, numberOfFrameIn = 25 }, commandId);
            // Searching 25 frames backward from 1000 gives 975.
            Expect($"time {commandId} 4 975");
        }

        [Fact]
        public void ClipImportsFinishUnlessStopped()
        {
            using var metadata = Connect();
            // Any file that exists counts as imported: this test assembly serves.
            var clip = typeof(TcpMetadataTests).Assembly.Location;
            var finished = Guid.NewGuid();
            Assert.True(metadata.ImportClip(finished, clip));
            Expect($"import {finished} Importing");
            Expect($"import {finished} ImportSuccess");

            var stopped = Guid.NewGuid();
            Assert.True(metadata.ImportClip(stopped, clip));
            Assert.True(metadata.StopImportClip(stopped));
            Expect($"import {stopped} ImportCancel");
            // Checked straight after the cancel line arrives.
            Assert.DoesNotContain($"import {stopped} ImportSuccess", _received);
        }
    }
}
