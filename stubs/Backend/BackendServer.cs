// Stand-in for the video replay backend server, which is not rebuilt here. It listens on the
// backend's fixed ports (TCP 27100, 27101, 27103, 27104, 27300 and UDP 28100), prints one line per
// command it decodes, and answers from what it was sent and what it holds in memory.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Backend.Network.ProtocolSdk;

namespace Backend.StandIn
{
    public sealed class BackendServer : IDisposable
    {
        /// <summary>
        /// A blank 8x8 JPEG, answered where the backend would send a picture.
        /// </summary>
        internal static readonly byte[] PlaceholderJpeg = Convert.FromBase64String(
            "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDABALDA4MChAODQ4SERATGCgaGBYWGDEjJR0oOjM9PDkzODdASFxOQERXRTc4UG1RV19iZ2hnPk1xeXBkeFxlZ2P/wAALCAAIAAgBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAAAP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8AP//Z");

        private readonly IPAddress _ip;
        private readonly Action<string> _print;
        private readonly List<TcpListener> _listeners = new List<TcpListener>();
        private readonly List<Session> _sessions = new List<Session>();
        private WatchDogPort _watchDog;

        public BackendServer(string ip, Action<string> print)
        {
            _ip = IPAddress.Parse(ip);
            _print = print;
        }

        internal bool IsStopped { get; private set; }

        internal UdpClient NotificationSender { get; } = new UdpClient();

        public void Start()
        {
            var ports = new Port[] { new PlaybackPort(this), new MetadataPort(this), new IngestPort(this), new ExportPort(this), new AudioPort(this) };
            foreach (var port in ports)
            {
                var listener = new TcpListener(_ip, port.Number);
                listener.Start();
                _listeners.Add(listener);
                Task.Factory.StartNew(() => Accept(listener, port), TaskCreationOptions.LongRunning);
            }
            _watchDog = new WatchDogPort(this, _ip);
        }

        internal void Print(int port, string text)
        {
            _print($"[{port}] {text}");
        }

        private void Accept(TcpListener listener, Port port)
        {
            while (!IsStopped)
            {
                try
                {
                    var session = new Session(listener.AcceptTcpClient());
                    lock (_sessions) _sessions.Add(session);
                    Print(port.Number, $"client {session.RemoteAddress} connected");
                    port.Opened(session);
                    Task.Factory.StartNew(() => Serve(session, port), TaskCreationOptions.LongRunning);
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }
        }

        private void Serve(Session session, Port port)
        {
            var r = session.In;
            try
            {
                while (!IsStopped)
                {
                    var start = r.ReadInt32();
                    if (start != Session.StartMark)
                    {
                        Print(port.Number, $"bad start mark {start:X8}, closing");
                        break;
                    }
                    var cnl = r.ReadInt32();
                    var type = (CommandTypeEnum)r.ReadInt32();
                    r.ReadInt32(); // delayFrame
                    var (text, reply) = port.Handle(session, cnl, type);
                    if (text == null)
                    {
                        text = $"{SkipToStopMark(r)} bytes not decoded";
                    }
                    else if (r.ReadInt32() != Session.StopMark)
                    {
                        Print(port.Number, $"{type} cnl={cnl} {text}: bad stop mark, closing");
                        break;
                    }
                    Print(port.Number, $"{type} cnl={cnl} {text}");
                    reply?.Invoke();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
            session.Close();
            lock (_sessions) _sessions.Remove(session);
            Print(port.Number, $"client {session.RemoteAddress} disconnected");
        }

        private static int SkipToStopMark(BinaryReader r)
        {
            int count = 0;
            uint last = 0;
            while (last != Session.StopMark)
            {
                last = (last >> 8) | ((uint)r.ReadByte() << 24);
                count++;
            }
            return count - 4;
        }

        public void Dispose()
        {
            IsStopped = true;
            _listeners.ForEach(l => l.Stop());
            lock (_sessions) _sessions.ForEach(s => s.Close());
            _watchDog?.Dispose();
            NotificationSender.Dispose();
        }
    }

    /// <summary>
    /// One listening port: Handle reads a command's payload after its header and returns what it
    /// read, and the reply to send once the stop mark has been read (null text: not decoded).
    /// </summary>
    internal abstract class Port
    {
        protected Port(BackendServer server)
        {
            Server = server;
        }

        public abstract int Number { get; }

        protected BackendServer Server { get; }

        public virtual void Opened(Session session)
        {
        }

        public abstract (string Text, Action Reply) Handle(Session session, int cnl, CommandTypeEnum type);

        protected static string Ascii(byte[] bytes) => Encoding.ASCII.GetString(bytes).TrimEnd('\0');

        protected static string Unicode(byte[] bytes) => Encoding.Unicode.GetString(bytes).TrimEnd('\0');

        /// <summary>
        /// Reads an id of the given byte length; only 16 bytes make a Guid.
        /// </summary>
        protected static Guid ReadId(BinaryReader r, int length)
        {
            var bytes = r.ReadBytes(length);
            return length == 16 ? new Guid(bytes) : Guid.Empty;
        }

        protected static void WriteId(BinaryWriter w, Guid id)
        {
            w.Write(16);
            w.Write(id.ToByteArray());
        }

        /// <summary>
        /// Event type and result flag, the start of most callbacks.
        /// </summary>
        protected static void WriteBase(BinaryWriter w, ResultEventTypeEnum type, bool result)
        {
            w.Write((byte)type);
            w.Write((byte)(result ? 1 : 0));
        }

        /// <summary>
        /// Reads a packed Timecode (int32 frame rate, hour, minute, second, frame).
        /// </summary>
        protected static string ReadTimecode(BinaryReader r)
        {
            r.ReadInt32();
            var t = r.ReadBytes(4);
            return $"{t[0]:00}:{t[1]:00}:{t[2]:00}:{t[3]:00}";
        }

        /// <summary>
        /// Writes a frame count as a Timecode at 25 frames a second.
        /// </summary>
        protected static void WriteTimecode(BinaryWriter w, ulong frame)
        {
            w.Write(0);
            w.Write((byte)(frame / 90000 % 24));
            w.Write((byte)(frame / 1500 % 60));
            w.Write((byte)(frame / 25 % 60));
            w.Write((byte)(frame % 25));
        }
    }
}
