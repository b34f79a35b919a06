// Part of the backend stand-in (see BackendServer.cs): the audio monitor stream.
using Backend.Network.ProtocolSdk;

namespace Backend.StandIn
{
    /// <summary>
    /// Port 27300: after RegisterAudioMonitor, sends a generated 440 Hz tone as 20 ms frames of
    /// 48 kHz 16-bit stereo PCM, each behind an int32 length.
    /// </summary>
    internal sealed class AudioPort : Port
    {
        private const int SampleRate = 48000;
        private const int SamplesPerFrame = SampleRate / 50;

        public AudioPort(BackendServer server) : base(server)
        {
        }

        public override int Number => 27300;

        public override (string Text, Action Reply) Handle(Session s, int cnl, CommandTypeEnum type)
        {
            var r = s.In;
            if (type != CommandTypeEnum.CommandType_RegisterAudioMonitor)
                return (null, null);
            var text = $"leftType={r.ReadInt32()} rightType={r.ReadInt32()} left={r.ReadInt32()} right={r.ReadInt32()} " +
                       $"leftId={Ascii(r.ReadBytes(256))} rightId={Ascii(r.ReadBytes(256))}";
            return (text, () =>
            {
                if (s.Tag == null)
                {
                    s.Tag = true;
                    Task.Factory.StartNew(() => Stream(s), TaskCreationOptions.LongRunning);
                }
            });
        }

        private void Stream(Session s)
        {
            long sample = 0;
            while (!s.IsClosed && !Server.IsStopped)
            {
                var frame = new MemoryStream();
                var w = new BinaryWriter(frame);
                w.Write(SamplesPerFrame * 4);
                for (int i = 0; i < SamplesPerFrame; i++, sample++)
                {
                    var value = (short)(8000 * Math.Sin(2 * Math.PI * 440 * sample / SampleRate));
                    w.Write(value);
                    w.Write(value);
                }
                try
                {
                    s.WriteRaw(frame.ToArray());
                }
                catch (Exception)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }
    }
}
