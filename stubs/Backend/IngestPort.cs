// Part of the backend stand-in (see BackendServer.cs): the recorder's ingest and control commands.
using Backend.Network.ProtocolSdk;

namespace Backend.StandIn
{
    /// <summary>
    /// Port 27103: reads the ingest frame (type 0x77) by its lengths and answers CallBack_Transfer,
    /// Finished for a file that starts with the PNG signature; prints the recorder commands.
    /// </summary>
    internal sealed class IngestPort : Port
    {
        private const int Ingest = 0x77;
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public IngestPort(BackendServer server) : base(server)
        {
        }

        public override int Number => 27103;

        public override (string Text, Action Reply) Handle(Session s, int cnl, CommandTypeEnum type)
        {
            var r = s.In;
            switch (type)
            {
                case (CommandTypeEnum)Ingest:
                {
                    var camera = r.ReadInt32();
                    var idLength = r.ReadInt32();
                    var fileLength = r.ReadInt32();
                    var ingestId = r.ReadBytes(idLength);
                    var file = r.ReadBytes(fileLength);
                    var isPng = file.AsSpan().StartsWith(PngSignature);
                    return ($"ingest camera={camera} id={Ascii(ingestId)} file={fileLength} bytes png={isPng}", () => s.Reply(w =>
                    {
                        w.Write((byte)ResultEventTypeEnum.ResultEvent_Transfer);
                        w.Write(camera);
                        w.Write((byte)(isPng ? 1 : 0));
                        w.Write(ingestId.Length);
                        w.Write(ingestId);
                    }));
                }
                case CommandTypeEnum.CommandType_Start_Work:
                    return ("", null);
                case CommandTypeEnum.CommandType_StartRec:
                case CommandTypeEnum.CommandType_StopRec:
                case CommandTypeEnum.CommandType_StopRecAtOnce:
                    return ($"camera={r.ReadUInt32()}", null);
                case CommandTypeEnum.CommandType_StartRec_With_TimeID:
                    return ($"camera={r.ReadUInt32()} timeId={r.ReadUInt64()}", null);
                case CommandTypeEnum.CommandType_StartRec_With_Timecode:
                case CommandTypeEnum.CommandType_StopRec_With_Timecode:
                    return ($"camera={r.ReadUInt32()} timecode={ReadTimecode(r)}", null);
                case CommandTypeEnum.CommandType_CameraSelectIndex:
                    return ($"camera={r.ReadUInt32()} netDriver={r.ReadByte()} index={r.ReadByte()} select={r.ReadByte()}", null);
                case CommandTypeEnum.CommandType_ExportClipByTC:
                    return ($"camera={r.ReadUInt32()} tcIn={ReadTimecode(r)} tcOut={ReadTimecode(r)} fileType={r.ReadByte()} file={Unicode(r.ReadBytes(520))}", null);
                default:
                    // The camera and driver settings (0x85, 0x86) carry bytes of the device's own
                    // format, with no length: they are skipped to the stop mark.
                    return (null, null);
            }
        }
    }
}
