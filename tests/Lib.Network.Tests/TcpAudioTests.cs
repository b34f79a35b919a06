using Lib.AudioMonitor;
using Lib.Network;
using Lib.Network.Tcp;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class TcpAudioTests
    {
        [Fact]
        public void FramesReachTheDeviceOnlyWhileEnabled()
        {
            using var audio = new TcpAudio("127.0.0.1", 20);
            audio.Init();
            Assert.True(Wait.Until(() => audio.IsConnected));
            Assert.True(audio.RegisterAudioMonitor(new Datas.SBE_RegisterAudioMonitor(1, 2, default, default)));

            Thread.Sleep(200);
            Assert.Equal(0, AudioDeviceMonitor.PlayedBytes);

            audio.SetIsEnableAudio(true);
            Assert.True(Wait.Until(() => AudioDeviceMonitor.PlayedBytes >= 3840 * 5));

            audio.SetIsEnableAudio(false);
            Thread.Sleep(100);
            var played = AudioDeviceMonitor.PlayedBytes;
            Thread.Sleep(300);
            Assert.Equal(played, AudioDeviceMonitor.PlayedBytes);
            // The stand-in's frames are 20 ms of 16-bit stereo at 48 kHz.
            Assert.Equal(0, played % 3840);
        }
    }
}
