// Stand-in for the sound device that TcpAudio plays to: this machine has none. It keeps the PCM
// samples it is given while playing and logs how many bytes it has played.
using Lib.Log;

namespace Lib.AudioMonitor
{
    public static class AudioDeviceMonitor
    {
        private static readonly MemoryStream _played = new MemoryStream();
        private static string _logType = "AudioDeviceMonitor.log";
        private static bool _isPlaying;

        /// <summary>
        /// Bytes kept since Init.
        /// </summary>
        public static long PlayedBytes
        {
            get { lock (_played) return _played.Length; }
        }

        public static void Init(int channel, string logType)
        {
            lock (_played)
            {
                _logType = logType;
                _isPlaying = false;
                _played.SetLength(0);
            }
            Logger.Info(_logType, $"AudioDeviceMonitor init, channel {channel}");
        }

        public static void Play()
        {
            lock (_played) _isPlaying = true;
            Logger.Info(_logType, "AudioDeviceMonitor play");
        }

        public static void Stop()
        {
            lock (_played) _isPlaying = false;
            Logger.Info(_logType, $"AudioDeviceMonitor stop, {PlayedBytes} bytes played");
        }

        public static void AddSamples(byte[] buffer, int offset, int count)
        {
            lock (_played)
            {
                if (_isPlaying)
                    _played.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Nothing is queued on a device here, so there is nothing to silence.
        /// </summary>
        public static void MuteBuffer()
        {
        }
    }
}
