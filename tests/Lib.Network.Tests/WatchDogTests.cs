using System.Collections.Concurrent;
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
            using var watchDog = new WatchDog("127.0.0.1", 28101, new List<string> { "127.0.0.1" }, (ip, info, type) => replies.Enqueue(type));

            // The first requests go out as soon as it starts.
            Assert.True(Wait.Until(() => replies.Contains(ReturnTypeEnum.BackendStatusReply)));
            Assert.Equal(BackendStatusEnum.InvalidLicense, watchDog.Info.Frame2TcStatus);
            Assert.Contains("no licence", watchDog.Info.Frame2TcStatusDescription);
            Assert.Equal(BackendWachDogStatusEnum.Availlable, watchDog.Info.ServiceStatus);

            watchDog.ImportConfig("{\"channels\":8}");
            Assert.True(Wait.Until(() => watchDog.Info.LastImportConfig == true));
            watchDog.ResetStatus();
            watchDog.ExportConfig();
            Assert.True(Wait.Until(() => watchDog.Info.LastConfig == "{\"channels\":8}"));

            watchDog.EditLicense(OperationType.Add, "ABCD-1234");
            Assert.True(Wait.Until(() => watchDog.Info.EiditLicesenInfo != null));
            Assert.False(watchDog.Info.EiditLicesenInfo.Result);
            Assert.Equal("ABCD-1234", watchDog.Info.EiditLicesenInfo.License);

            watchDog.ShutdownBackend();
            Assert.True(Wait.Until(() => watchDog.Info.Frame2TcStatus == BackendStatusEnum.Stopped));
            watchDog.StartBackend();
            Assert.True(Wait.Until(() => watchDog.Info.Frame2TcStatus == BackendStatusEnum.InvalidLicense));
        }
    }
}
