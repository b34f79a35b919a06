// Part of the backend stand-in (see BackendServer.cs): clip export.
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Network;

namespace Backend.StandIn
{
    /// <summary>
    /// Port 27104: reads the export frames by their length tables and answers
    /// CallBack_ExportClipStatus PROGRESS then FINISH with the task id and path sent; a stop
    /// answers Stopped.
    /// </summary>
    internal sealed class ExportPort : Port
    {
        private readonly Dictionary<Guid, Export> _exports = new Dictionary<Guid, Export>();

        public ExportPort(BackendServer server) : base(server)
        {
        }

        public override int Number => 27104;

        private sealed class Export
        {
            public Guid TaskId;
            public uint Camera;
            public byte FileType, NetDriver, Position;
            public ulong Start, Stop;
            public string Path;
        }

        public override (string Text, Action Reply) Handle(Session s, int cnl, CommandTypeEnum type)
        {
            var r = s.In;
            switch (type)
            {
                case CommandTypeEnum.EXPORT_CLIP:
                {
                    var e = new Export { Camera = r.ReadUInt32(), NetDriver = r.ReadByte(), FileType = r.ReadByte(), Start = r.ReadUInt64(), Stop = r.ReadUInt64() };
                    // The gop and bitrate only reach the log line. No file is written to Path, so
                    // they change nothing in the callbacks.
                    var gop = r.ReadInt32();
                    var bitrate = r.ReadInt32();
                    e.Position = r.ReadByte();
                    r.ReadBytes(4 + 4 + 1 + 4); // audio and video ports, audio type, preset
                    var audioCount = r.ReadInt32();
                    r.ReadUInt32(); // bits per sample
                    r.ReadBytes(audioCount * 4 + audioCount + 32); // camera map, audio map, flags
                    var lengths = Enumerable.Range(0, 10).Select(_ => r.ReadInt32()).ToArray();
                    var fields = lengths.Select(r.ReadBytes).ToArray();
                    e.Path = Unicode(fields[0]);
                    e.TaskId = new Guid(fields[1]);
                    return ($"task={e.TaskId} path={e.Path} camera={e.Camera} frames={e.Start}-{e.Stop} gop={gop} bitrate={bitrate} " +
                            $"clipId={Ascii(fields[3])} clipName={Unicode(fields[4])}", () => Run(s, e));
                }
                case CommandTypeEnum.EXPORT_ELEMENTS:
                {
                    var e = new Export { FileType = r.ReadByte() };
                    r.ReadBytes(4 + 4); // gop, compression
                    e.Position = r.ReadByte();
                    r.ReadBytes(4 + 4 + 32); // ports, flags
                    var audioCount = r.ReadInt32();
                    r.ReadUInt32(); // bits per sample
                    var lengths = Enumerable.Range(0, 11).Select(_ => r.ReadInt32()).ToArray();
                    e.Path = Unicode(r.ReadBytes(lengths[0]));
                    e.TaskId = new Guid(r.ReadBytes(lengths[1]));
                    var playlistId = Ascii(r.ReadBytes(lengths[2]));
                    // lengths[3] is the item count; each item ends with audioCount camera ids and
                    // audioCount audio map bytes.
                    for (int i = 0; i < lengths[3]; i++)
                    {
                        var camera = r.ReadUInt32();
                        r.ReadBytes(4 + 4);
                        var timeIn = r.ReadUInt64();
                        var timeOut = r.ReadUInt64();
                        r.ReadBytes(8 + 8 + 4 + 4 + 1 + 4 + audioCount * 4 + audioCount);
                        if (i == 0)
                        {
                            e.Camera = camera;
                            e.Start = timeIn;
                        }
                        e.Stop = timeOut;
                    }
                    var fields = lengths.Skip(4).Select(r.ReadBytes).ToArray();
                    return ($"task={e.TaskId} path={e.Path} playlist={playlistId} items={lengths[3]} clipId={Ascii(fields[0])} clipName={Unicode(fields[1])}", () => Run(s, e));
                }
                case CommandTypeEnum.EXPORT_STOP:
                case CommandTypeEnum.STOP_EXPORT_AT_ONCE:
                {
                    var camera = r.ReadUInt32();
                    var taskId = ReadId(r, r.ReadInt32());
                    return ($"task={taskId} camera={camera}", () =>
                    {
                        Export e;
                        lock (_exports) _exports.Remove(taskId, out e);
                        Status(s, e ?? new Export { TaskId = taskId, Camera = camera, Path = "" }, ExportStatusType.Stopped, 0, e?.Start ?? 0);
                    });
                }
                case CommandTypeEnum.EXPORT_SET_LOGO:
                {
                    var logo = $"enabled={r.ReadByte()} full={r.ReadByte()} x={r.ReadInt32()} y={r.ReadInt32()} position={r.ReadInt32()}";
                    return ($"{logo} picture={r.ReadBytes((int)r.ReadUInt32()).Length} bytes", null);
                }
                default:
                    return (null, null);
            }
        }

        /// <summary>
        /// Reports the export half done, then finished, unless it was stopped in between.
        /// </summary>
        private void Run(Session s, Export e)
        {
            lock (_exports) _exports[e.TaskId] = e;
            // The stub's progress is fixed, whatever the clip length. It sends one PROGRESS at 50
            // with the midpoint frame (Start 100, Stop 300 gives 200), then FINISH at 100 with
            // Stop about 100 ms later. A stop in between removes the entry and silences FINISH.
            Status(s, e, ExportStatusType.PROGRESS, 50, e.Start + (e.Stop - e.Start) / 2);
            Task.Delay(100).ContinueWith(_ =>
            {
                bool running;
                lock (_exports) running = _exports.Remove(e.TaskId);
                if (running)
                    Status(s, e, ExportStatusType.FINISH, 100, e.Stop);
            });
        }

        private static void Status(Session s, Export e, ExportStatusType status, float progress, ulong current)
        {
            s.Reply(w =>
            {
                w.Write((byte)ResultEventTypeEnum.ResultEvent_ExportClipStatus);
                w.Write(e.Camera);
                w.Write(e.FileType);
                // In this stub the audio mask, error message length and command id are always
                // zero.
                w.Write(0); // audio mask
                w.Write(e.NetDriver);
                w.Write((byte)status);
                w.Write(e.Position);
                w.Write(progress);
                w.Write(e.Start);
                w.Write(e.Stop);
                w.Write(current);
                var path = Encoding.Unicode.GetBytes(e.Path);
                w.Write(path.Length);
                w.Write(0); // error message
                w.Write(16);
                w.Write(0); // command id
                w.Write(path);
                w.Write(e.TaskId.ToByteArray());
            });
        }
    }
}
