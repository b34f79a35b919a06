/*
 * Wraps one server address in a TCP receiver plus an optional UDP receiver, and routes incoming
 * data to a single stored callback according to the broadcast mode. The TCP connection is always
 * created because its connect events drive everything else: on each connect, RegisterNotifications
 * sends the stored TCP and UDP key lists over TCP, and UDP registrations carry the configured UDP
 * port. ChangeBroadCastType reuses the delegates stored by Init to rewire which receiver delivers
 * data, and re-registers at once if TCP is connected. Call Init before ChangeBroadCastType, and
 * call UpdateBroadcastInfoKey before a connection so the keys are in place for registration.
 */
using Backend.Network.ProtocolSdk;

using Lib.NetworkEngine.Tcp;

namespace Lib.Network
{
    public class BroadcastClient : IDisposable
    {
        /// <summary>
        /// Only stores settings; no receiver is created and nothing connects until Init runs.
        /// </summary>
        public BroadcastClient(string ipAddress, int refreshRate, int udpPort, BroadCastType broadCastType, int udpbufferSize, int udpcycleSize, int tcpbufferSize, int tcpcycleSize)
        {
            BroadCastType = broadCastType;
            _tcpbufferSize = tcpbufferSize;
            _tcpcycleSize = tcpcycleSize;
            _udpbufferSize = udpbufferSize;
            _udpcycleSize = udpcycleSize;
            _udpPort = udpPort;
            _refreshRate = refreshRate;
            _beIP = ipAddress;
        }

        public Tcp.TcpReceive TcpReceive { get; set; }
        public Udp.UdpReceive UdpMessage { get; set; }
        protected BroadCastType BroadCastType { get; set; }


        /// <summary>
        /// Key lists set only by UpdateBroadcastInfoKey and read at every registration; the TCP
        /// list goes out without a port and the UDP list with _udpPort.
        /// </summary>
        private BroadcastInfoKey[] _tcpBroadcastInfoKey;
        private readonly int _tcpbufferSize;
        private readonly int _tcpcycleSize;
        private BroadcastInfoKey[] _udpBroadcastInfoKey;
        private readonly int _udpbufferSize;
        private readonly int _udpcycleSize;
        private readonly int _udpPort;
        private readonly int _refreshRate;
        private readonly string _beIP;

        // 보관용
        private Tcp.ReceivedDelegate? _receivedDelegate;
        /// <summary>
        /// Kept so ChangeBroadCastType and ConnectedEvent can rewire receivers later without the
        /// caller passing the delegates again.
        /// </summary>
        private NetworkConnectedDelegate? _networkConnected;
        /// <summary>
        /// TcpReceive is built in every mode. In UDP mode its ReceivedEvent stays null, so data
        /// reaches receivedDelegate only through UdpMessage. In the remaining mode both receivers
        /// point at the same delegate, so the callback can be raised from either transport.
        /// </summary>
        public void Init(Tcp.ReceivedDelegate receivedDelegate,NetworkConnectedDelegate networkConnected, bool isCache=false)
        {
            // 보관 시작
            _receivedDelegate = receivedDelegate;
            _networkConnected = networkConnected;

            TcpReceive = new Tcp.TcpReceive(_beIP, _refreshRate, null, _tcpbufferSize, _tcpcycleSize)
            {
                IsConnected = false,
                ConnectedEvent = null,
                ReceivedEvent = null,
                IsCache = false
            };
            // Assigned after the object initializer, so this value replaces the false set inside
            // it; isCache only reaches the TCP receiver.
            TcpReceive.IsCache = isCache;
            // Subscribes with += so the initializer's null is replaced by ConnectedEvent, which
            // re-registers keys on every connect or disconnect.
            TcpReceive.ConnectedEvent += ConnectedEvent;
            if (BroadCastType==BroadCastType.TCP)
            {
                TcpReceive.ReceivedEvent = receivedDelegate;
                TcpReceive.Init();
                
            }
            else if (BroadCastType == BroadCastType.UDP)
            {
                UdpMessage = new(_beIP, _refreshRate, _udpPort, null, _udpbufferSize, _udpcycleSize)
                {
                    ReceivedEvent = receivedDelegate,
                };
                // In both branches that use UDP, the UDP receiver is initialized before
                // TcpReceive.Init, so it already exists when the TCP connect event asks the server
                // for UDP delivery.
                UdpMessage.Init();
                TcpReceive.Init();
            }
            else
            {
                TcpReceive.ReceivedEvent = receivedDelegate;
                UdpMessage = new(_beIP, _refreshRate, _udpPort, null, _udpbufferSize, _udpcycleSize)
                {
                    ReceivedEvent = receivedDelegate,
                };
                UdpMessage.Init();
                TcpReceive.Init();
            }
        }
        // null 처리가 아주 중요..
        public void ChangeBroadCastType(BroadCastType broadCastType)
        {
            // Requires Init to have run, because TcpReceive is dereferenced in every branch.
            BroadCastType = broadCastType;
            if (BroadCastType == BroadCastType.TCP)
            {
                // udp를 null 처리하고 tcp를 구독해
                UdpMessage?.Dispose();
                // Nulling the reference after Dispose is what lets a later switch to UDP or to
                // both modes rebuild the receiver through the null checks below.
                UdpMessage = null;
                TcpReceive.ReceivedEvent = null;
                TcpReceive.ReceivedEvent= _receivedDelegate;
            }
            else if (BroadCastType == BroadCastType.UDP)
            {
                // An existing UdpMessage is kept. For example, switching from both modes to UDP
                // reuses the running receiver, and only TCP delivery is cut.
                TcpReceive.ReceivedEvent = null;
                if (UdpMessage == null)
                {
                    UdpMessage = new(_beIP, _refreshRate, _udpPort, null, _udpbufferSize, _udpcycleSize)
                    {
                        ReceivedEvent = _receivedDelegate,
                    };
                    UdpMessage.Init();
                }
            }
            else
            {
                TcpReceive.ReceivedEvent = null;
                TcpReceive.ReceivedEvent = _receivedDelegate;
                
                if (UdpMessage == null)
                {
                    UdpMessage = new(_beIP, _refreshRate, _udpPort, null, _udpbufferSize, _udpcycleSize)
                    {
                        ReceivedEvent = _receivedDelegate,
                    };
                    UdpMessage.Init();
                }
            }

            // Registers only when TCP is already connected; otherwise the next connect event
            // performs the registration with the new mode.
            RegisterNotifications(TcpReceive.IsConnected);
        }

        /// <summary>
        /// Only stores the arrays; they take effect at the next registration, which happens on a
        /// TCP connect or on ChangeBroadCastType while connected.
        /// </summary>
        public void UpdateBroadcastInfoKey(BroadcastInfoKey[] tcpBroadcastInfoKey, BroadcastInfoKey[] udpBroadcastInfoKey)
        {
            _tcpBroadcastInfoKey = tcpBroadcastInfoKey;
            _udpBroadcastInfoKey = udpBroadcastInfoKey;
        }

        /// <summary>
        /// Does nothing when disconnected. Each mode sends two registrations, so the channel that
        /// is not in use is sent an empty key list instead of keeping its old keys.
        /// </summary>
        private void RegisterNotifications(bool isConnected)
        {
            if (isConnected)
            {
                if (BroadCastType == BroadCastType.TCP)
                {
                    TcpReceive.RegisterNotifications(Array.Empty<BroadcastInfoKey>(), (short)_udpPort); // udp를 보내지 않더라도 ,클라이언트의 요청에 의한 서버가 특정 udp 포트로 보내는 경우가 있는 것 같아 임시대응 
                    TcpReceive.RegisterNotifications(in _tcpBroadcastInfoKey);
                }
                else if (BroadCastType == BroadCastType.UDP)
                { 
                    TcpReceive.RegisterNotifications(Array.Empty<BroadcastInfoKey>()); // udp를 보내지 않도록 하고 tcp 로그 라인으로 가게
                    TcpReceive.RegisterNotifications(in _udpBroadcastInfoKey, (short)_udpPort);
                }
                else
                {
                    TcpReceive.RegisterNotifications(in _tcpBroadcastInfoKey);
                    TcpReceive.RegisterNotifications(in _udpBroadcastInfoKey, (short)_udpPort);
                }
            }
        }

        /// <summary>
        /// Raised for both connect and disconnect; registration runs before the user callback, so
        /// the callback sees keys already sent.
        /// </summary>
        private void ConnectedEvent(string ip, bool isConnected)
        {
            RegisterNotifications(isConnected);
            _networkConnected?.Invoke(ip, isConnected);
        }

        /// <summary>
        /// TCP is disposed before UDP, and all references and delegates are cleared, so Init must
        /// run again before any other method is used.
        /// </summary>
        public void Dispose()
        {
            TcpReceive?.Dispose();
            TcpReceive = null;
            UdpMessage?.Dispose();
            UdpMessage = null;
            _udpBroadcastInfoKey = null;
            _tcpBroadcastInfoKey = null;
            _receivedDelegate = null;
            _networkConnected = null;
        }
    }
}
