using System.Net.Sockets;
using Lib.Log;

namespace Lib.NetworkEngine.Tcp
{
    public delegate void NetworkConnectedDelegate(string ip, bool isConnected);

    /// <summary>
    /// Keeps one TCP connection to IpAddress:Port open, reconnecting about once a second, and
    /// reads frames from it: a header of InfoSizeBuffer's size, then the content length that
    /// DecodeHeader returns, into the next slot of a ring of cycleSize buffers.
    /// </summary>
    public abstract class TcpClientSync : IDisposable
    {
        protected readonly int _bufferSize;
        protected bool disposedValue;
        private readonly BufferData[] _ring;
        private readonly object _sendLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;

        /// <param name="size">largest content in KiB</param>
        /// <param name="cycleSize">number of ring slots</param>
        protected TcpClientSync(int size, int cycleSize)
        {
            _bufferSize = size * 1024;
            _ring = BufferData.CreateRing(cycleSize);
        }

        protected byte[] InfoSizeBuffer { get; set; }

        public string IpAddress { get; set; }

        public int Port { get; set; }

        public string LogType { get; set; }

        public bool IsConnected { get; set; }

        public NetworkConnectedDelegate ConnectedEvent { get; set; }

        protected int CycleBufferIndex { get; private set; }

        public virtual void Init()
        {
            Task.Factory.StartNew(ConnectLoop, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Gets InfoSizeBuffer filled with a header and returns the length of the content after it.
        /// </summary>
        protected abstract int DecodeHeader(byte[] buffer);

        /// <summary>
        /// Gets exactly the content of one frame, in a ring slot that is reused cycleSize frames
        /// later.
        /// </summary>
        protected virtual void DecodeContent(in BufferData data)
        {
        }

        /// <summary>
        /// Writes all bytes and returns their count; throws when not connected.
        /// </summary>
        public int SendMsg(byte[] buffer)
        {
            lock (_sendLock)
            {
                var stream = _stream;
                if (!IsConnected || stream == null)
                    throw new InvalidOperationException($"Not connected to {IpAddress}:{Port}");
                stream.Write(buffer, 0, buffer.Length);
                return buffer.Length;
            }
        }

        private void ConnectLoop()
        {
            while (!disposedValue)
            {
                try
                {
                    _client = new TcpClient();
                    _client.Connect(IpAddress, Port);
                    _client.NoDelay = true;
                    _stream = _client.GetStream();
                    SetConnected(true);
                    Logger.Info(LogType, $"Connected to {IpAddress}:{Port}");
                    ReceiveLoop(_stream);
                }
                catch (Exception ex)
                {
                    if (!disposedValue && IsConnected)
                        Logger.Error(LogType, $"Connection to {IpAddress}:{Port} lost", ex);
                }

                Close();
                if (IsConnected)
                    SetConnected(false);
                if (!disposedValue)
                    Thread.Sleep(1000);
            }
        }

        private void ReceiveLoop(NetworkStream stream)
        {
            while (!disposedValue)
            {
                stream.ReadExactly(InfoSizeBuffer, 0, InfoSizeBuffer.Length);
                var length = DecodeHeader(InfoSizeBuffer);
                var slot = _ring[CycleBufferIndex];
                if (slot.Buffer.Length < length)
                    slot.Buffer = new byte[length];
                stream.ReadExactly(slot.Buffer, 0, length);
                slot.RealLength = length;
                slot.ShouldLength = length;
                slot.Offset = 0;
                slot.RemoteIp = IpAddress;
                CycleBufferIndex = (CycleBufferIndex + 1) % _ring.Length;
                DecodeContent(slot);
            }
        }

        private void SetConnected(bool isConnected)
        {
            IsConnected = isConnected;
            try
            {
                ConnectedEvent?.Invoke(IpAddress, isConnected);
            }
            catch (Exception ex)
            {
                Logger.Error(LogType, "ConnectedEvent error", ex);
            }
        }

        private void Close()
        {
            lock (_sendLock)
            {
                _stream = null;
                _client?.Close();
            }
        }

        public virtual void Dispose()
        {
            disposedValue = true;
            Close();
        }
    }
}
