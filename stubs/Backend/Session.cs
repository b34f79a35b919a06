// Part of the backend stand-in (see BackendServer.cs).
using System.Net;
using System.Net.Sockets;

namespace Backend.StandIn
{
    /// <summary>
    /// One client connection: reads commands (SBaseCmd header, payload, StopMark) and writes
    /// framed replies (StartMark, int32 content length, content ending in StopMark).
    /// </summary>
    internal sealed class Session
    {
        internal const int StartMark = 0x49344449;
        internal const int StopMark = 0x4F344449;

        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly object _writeLock = new object();

        public Session(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
            In = new BinaryReader(_stream);
            RemoteAddress = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
        }

        public BinaryReader In { get; }

        public IPAddress RemoteAddress { get; }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// What the port keeps for this connection.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Writes one reply frame; the content gets the StopMark appended.
        /// </summary>
        public void Reply(Action<BinaryWriter> content)
        {
            var body = new MemoryStream();
            var w = new BinaryWriter(body);
            content(w);
            w.Write(StopMark);
            var frame = new MemoryStream();
            var f = new BinaryWriter(frame);
            f.Write(StartMark);
            f.Write((int)body.Length);
            f.Write(body.ToArray());
            WriteRaw(frame.ToArray());
        }

        public void WriteRaw(byte[] bytes)
        {
            lock (_writeLock)
            {
                _stream.Write(bytes);
            }
        }

        public void Close()
        {
            IsClosed = true;
            _client.Close();
        }
    }
}
