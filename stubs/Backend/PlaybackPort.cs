// Part of the backend stand-in (see BackendServer.cs): playback commands and notifications.
using System.Net;
using Backend.Network.ProtocolSdk;

namespace Backend.StandIn
{
    /// <summary>
    /// Port 27100: prints the playback commands, and about every 40 ms sends one notification item
    /// per registered key (payload: a running frame counter), over TCP for RegisterBroadcastInfos
    /// and as UDP fragments for RegisterBroadcastInfosV2.
    /// </summary>
    internal sealed class PlaybackPort : Port
    {
        /// <summary>
        /// Largest notification bytes in one UDP datagram; longer blocks go in several fragments.
        /// </summary>
        private const int FragmentSize = 32;

        private long _messageId;

        public PlaybackPort(BackendServer server) : base(server)
        {
        }

        public override int Number => 27100;

        private sealed class Registration
        {
            public BroadcastInfoKey[] TcpKeys = Array.Empty<BroadcastInfoKey>();
            public BroadcastInfoKey[] UdpKeys = Array.Empty<BroadcastInfoKey>();
            public int UdpPort;
        }

        public override void Opened(Session session)
        {
            var registration = new Registration();
            session.Tag = registration;
            Task.Factory.StartNew(() => Notify(session, registration), TaskCreationOptions.LongRunning);
        }

        public override (string Text, Action Reply) Handle(Session session, int cnl, CommandTypeEnum type)
        {
            var r = session.In;
            var registration = (Registration)session.Tag;
            switch (type)
            {
                case CommandTypeEnum.CommandType_Play:
                    return ($"speedN={r.ReadInt32()} speedD={r.ReadInt32()}", null);
                case CommandTypeEnum.CommandType_Jump:
                    return ($"frame={r.ReadInt32()}", null);
                case CommandTypeEnum.CommandType_Preload:
                    return ($"position={r.ReadUInt64()}", null);
                case CommandTypeEnum.CommandType_E2E:
                    return ($"source={r.ReadUInt32()}", null);
                case CommandTypeEnum.CommandType_GFX:
                    return ($"gfxChannel={r.ReadByte()} enable={r.ReadByte()} fadeIn={r.ReadInt32()} fadeOut={r.ReadInt32()} " +
                            $"loopIn={r.ReadInt32()} loopOut={r.ReadInt32()} loopCnt={r.ReadInt32()} limitIn={r.ReadInt64()} limitOut={r.ReadInt64()}", null);
                case CommandTypeEnum.CommandType_Gang:
                    return ($"group={r.ReadByte()}", null);
                case CommandTypeEnum.Gang:
                    var players = Enumerable.Range(0, r.ReadInt32()).Select(_ => $"{r.ReadUInt32()}/{r.ReadByte()}").ToArray();
                    return ($"players(channel/group)=[{string.Join(",", players)}]", null);
                case CommandTypeEnum.CommandType_LogoSetting:
                    return ($"isKeyTc={r.ReadByte()}", null);
                case CommandTypeEnum.CommandType_Clone:
                    return ($"source={r.ReadUInt32()} cloneCamera={r.ReadByte()}", null);
                case CommandTypeEnum.CommandType_CameraSelect:
                    return ($"camera={r.ReadUInt32()}", null);
                case CommandTypeEnum.SetLimit:
                    return ($"inRelative={r.ReadByte()} limitIn={r.ReadUInt64()} outRelative={r.ReadByte()} limitOut={r.ReadUInt64()} reserved={r.ReadUInt32()}", null);
                case CommandTypeEnum.SetLoop:
                    return ($"loopMode={r.ReadInt32()} commandId={new Guid(r.ReadBytes(16))} loopCnt={r.ReadInt32()}", null);
                case CommandTypeEnum.StartTransaction:
                    return ($"liveFrame={r.ReadInt32()}", null);
                case CommandTypeEnum.StopTransaction:
                    return ("", null);
                case CommandTypeEnum.RegisterBroadcastInfos:
                    var tcpKeys = ReadKeys(r);
                    return ($"keys=[{string.Join(",", tcpKeys)}]", () => registration.TcpKeys = tcpKeys);
                case CommandTypeEnum.RegisterBroadcastInfosV2:
                    var udpPort = (ushort)r.ReadInt16();
                    var udpKeys = ReadKeys(r);
                    return ($"udpPort={udpPort} keys=[{string.Join(",", udpKeys)}]", () =>
                    {
                        registration.UdpPort = udpPort;
                        registration.UdpKeys = udpKeys;
                    });
                default:
                    return (null, null);
            }
        }

        private static BroadcastInfoKey[] ReadKeys(BinaryReader r)
        {
            var count = r.ReadUInt16();
            r.ReadUInt16(); // reserved
            return Enumerable.Range(0, count).Select(_ => (BroadcastInfoKey)r.ReadUInt16()).ToArray();
        }

        private void Notify(Session session, Registration registration)
        {
            ulong frame = 0;
            while (!session.IsClosed && !Server.IsStopped)
            {
                Thread.Sleep(40);
                frame++;
                try
                {
                    var tcpKeys = registration.TcpKeys;
                    if (tcpKeys.Length > 0)
                    {
                        session.Reply(w =>
                        {
                            w.Write((byte)ResultEventTypeEnum.BackendNotification);
                            WriteItems(w, tcpKeys, frame);
                        });
                    }
                    var udpKeys = registration.UdpKeys;
                    if (udpKeys.Length > 0)
                    {
                        SendFragments(new IPEndPoint(session.RemoteAddress, registration.UdpPort), udpKeys, frame);
                    }
                }
                catch (Exception)
                {
                    // The client went away; Serve closes the session.
                }
            }
        }

        /// <summary>
        /// The BackendConverter block: item count, then key, length and payload per item.
        /// </summary>
        private static void WriteItems(BinaryWriter w, BroadcastInfoKey[] keys, ulong frame)
        {
            w.Write((ushort)keys.Length);
            foreach (var key in keys)
            {
                w.Write((ushort)key);
                w.Write(8);
                w.Write(frame);
            }
        }

        /// <summary>
        /// Datagram: StartMark, length of what follows the first 8 bytes, Clock, message id,
        /// fragment index, fragment count, fragment bytes, StopMark.
        /// </summary>
        private void SendFragments(IPEndPoint client, BroadcastInfoKey[] keys, ulong frame)
        {
            var block = new MemoryStream();
            WriteItems(new BinaryWriter(block), keys, frame);
            var data = block.ToArray();
            var id = (ulong)Interlocked.Increment(ref _messageId);
            var count = (data.Length + FragmentSize - 1) / FragmentSize;
            for (int i = 0; i < count; i++)
            {
                var length = Math.Min(FragmentSize, data.Length - i * FragmentSize);
                var datagram = new MemoryStream();
                var w = new BinaryWriter(datagram);
                w.Write(Session.StartMark);
                w.Write(1 + 8 + 4 + 4 + length + 4);
                w.Write((byte)ResultEventTypeEnum.Clock);
                w.Write(id);
                w.Write((uint)i);
                w.Write((uint)count);
                w.Write(data, i * FragmentSize, length);
                w.Write(Session.StopMark);
                Server.NotificationSender.Send(datagram.ToArray(), client);
            }
        }
    }
}
