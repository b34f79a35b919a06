using Lib.AudioMonitor;
using Lib.Network;
using Lib.Network.Tcp;

namespace Lib.Network.Tests
{
    [Collection("backend")]
    public class TcpAudioTests
    {
        private static TcpAudio Start()
        {
            var audio = new TcpAudio("127.0.0.1", 20);
            audio.Init();
            Assert.True(Wait.Until(() => audio.IsConnected));
            Assert.True(audio.RegisterAudioMonitor(new Datas.SBE_RegisterAudioMonitor(1, 2, default, default)));
            return audio;
        }

        [Fact]
        public void FramesReachTheDeviceOnlyWhileEnabled()
        {
            using var audio = Start();

            Thread.Sleep(200);
            // Connected and registered but not enabled: after 200 ms nothing has reached the
            // device.
            Assert.Equal(0, AudioDeviceMonitor.PlayedBytes);

            audio.SetIsEnableAudio(true);
            // Five frames: 960 samples × 2 channels × 2 bytes = 3840 bytes each, so at least 19200
            // bytes.
            Assert.True(Wait.Until(() => AudioDeviceMonitor.PlayedBytes >= 3840 * 5));

            audio.SetIsEnableAudio(false);
            // Allows 100 ms for frames already in flight, then requires the counter to stay fixed
            // for 300 ms.
            Thread.Sleep(100);
            var played = AudioDeviceMonitor.PlayedBytes;
            Thread.Sleep(300);
            Assert.Equal(played, AudioDeviceMonitor.PlayedBytes);
            // The stand-in's frames are 20 ms of 16-bit stereo at 48 kHz.
            Assert.Equal(0, played % 3840);
        }

        [Fact]
        public void EnablingAgainAfterAnEarlyDisableStartsPlayingOnce()
        {
            using var audio = Start();
            // Playback waits for 20 frames, 400 ms of the stand-in's tone.
            audio.UpdateControlValue(5, 20);
            var log = Path.Combine(AppContext.BaseDirectory, "Logs", audio.LogType);
            // Counts playback starts in the client's log under Logs/LogType; the baseline below
            // allows for lines written earlier.
            int Starts() => File.ReadAllLines(log).Count(line => line.Contains("Start monitor audio"));
            var before = Starts();

            audio.SetIsEnableAudio(true);
            // Disabled again before the 400 ms buffer can fill, so the first enable never reaches
            // playback.
            audio.SetIsEnableAudio(false);
            Thread.Sleep(200);
            audio.SetIsEnableAudio(true);
            Assert.True(Wait.Until(() => AudioDeviceMonitor.PlayedBytes > 0));
            Thread.Sleep(200);
            // Exactly one new start, from the second enable.
            Assert.Equal(before + 1, Starts());
        }
    }
}
