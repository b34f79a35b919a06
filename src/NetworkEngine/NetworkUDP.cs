/*
 * Listens for UDP datagrams on one port and passes each one to a subclass's two decoders.
 * RecvThread binds the socket, then loops. Each pass copies a datagram into the next of cycleSize
 * reused slots and calls DecodeHeader and then DecodeContent on the receiving thread. A slot is
 * refilled cycleSize datagrams later, so a subclass that keeps one longer must copy it. Dispose
 * sets the flag and closes the socket; the blocked ReceiveFrom then fails and the loop ends
 * without logging.
 */
using System.Net;
using System.Net.Sockets;
using Lib.Log;

namespace Lib.NetworkEngine.Udp
{
    /// <summary>
    /// Receives UDP datagrams on a port of any local address, each into the next slot of a ring of
    /// cycleSize buffers, and hands each to DecodeHeader then DecodeContent.
    /// </summary>
    public abstract class NetworkUDP : IDisposable
    {
        protected bool _disposedValue;
        private readonly BufferData[] _ring;
        private Socket _socket;

        protected NetworkUDP(int port, int cycleSize)
        {
            Port = port;
            _ring = BufferData.CreateRing(cycleSize);
        }

        public int Port { get; set; }

        public string LogType { get; set; }

        protected int CycleBufferIndex { get; private set; }

        protected abstract int DecodeHeader(BufferData data);

        protected abstract void DecodeContent(BufferData data);

        protected void RecvThread()
        {
            // 65536 bytes is more than the largest possible UDP payload, so ReceiveFrom never
            // truncates a datagram.
            var datagram = new byte[65536];
            try
            {
                _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _socket.Bind(new IPEndPoint(IPAddress.Any, Port));
            }
            catch (Exception ex)
            {
                Logger.Error(LogType, $"Bind UDP port {Port} failed", ex);
                // If the bind fails, for example because the port is in use, the thread ends after
                // logging and never retries.
                return;
            }

            while (!_disposedValue)
            {
                try
                {
                    EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    var length = _socket.ReceiveFrom(datagram, ref remote);
                    var slot = _ring[CycleBufferIndex];
                    // The index moves on before decoding. With cycleSize 3, the slots are used in
                    // the order 0, 1, 2, 0.
                    CycleBufferIndex = (CycleBufferIndex + 1) % _ring.Length;
                    // A slot's buffer only grows. After a shorter datagram, the bytes past
                    // RealLength are left over from an earlier one.
                    if (slot.Buffer.Length < length)
                        slot.Buffer = new byte[length];
                    Buffer.BlockCopy(datagram, 0, slot.Buffer, 0, length);
                    slot.RealLength = length;
                    slot.ShouldLength = length;
                    slot.Offset = 0;
                    slot.RemoteIp = ((IPEndPoint)remote).Address.ToString();
                    // DecodeHeader's return value is ignored here, because a datagram always
                    // arrives whole.
                    DecodeHeader(slot);
                    DecodeContent(slot);
                }
                catch (Exception ex)
                {
                    // Exceptions thrown by the decoders are also logged, and the loop goes on with
                    // the next datagram.
                    if (!_disposedValue)
                        Logger.Error(LogType, "Receive error", ex);
                }
            }
        }

        public virtual void Dispose()
        {
            _disposedValue = true;
            _socket?.Close();
        }
    }
}
