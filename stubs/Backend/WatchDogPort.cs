// Part of the backend stand-in (see BackendServer.cs): the watchdog on UDP 28100.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Lib.Network.Udp;

namespace Backend.StandIn
{
    /// <summary>
    /// Answers each watchdog request from port 28100: StartMark, 4 bytes, reply type, body,
    /// StopMark. It holds no licence, so it never reports Running, and EditLicense always fails.
    /// </summary>
    internal sealed class WatchDogPort : IDisposable
    {
        private const int Number = 28100;

        private readonly BackendServer _server;
        private readonly UdpClient _socket;
        private bool _shutdown;
        private string _config = "";

        public WatchDogPort(BackendServer server, IPAddress ip)
        {
            _server = server;
            _socket = new UdpClient(new IPEndPoint(ip, Number));
            Task.Factory.StartNew(Receive, TaskCreationOptions.LongRunning);
        }

        private void Receive()
        {
            while (!_server.IsStopped)
            {
                IPEndPoint client = null;
                try
                {
                    var request = _socket.Receive(ref client);
                    Handle(request, client);
                }
                catch (SocketException)
                {
                    // Closed by Dispose, or the client's port is gone.
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    _server.Print(Number, $"bad request from {client}: {ex.Message}");
                }
            }
        }

        private void Handle(byte[] request, IPEndPoint client)
        {
            var r = new BinaryReader(new MemoryStream(request));
            if (r.ReadInt32() != Session.StartMark)
            {
                _server.Print(Number, $"bad start mark from {client}");
                return;
            }
            var command = (DogCmdTypeEnum)r.ReadByte();
            string text = "";
            switch (command)
            {
                case DogCmdTypeEnum.registerUI:
                case DogCmdTypeEnum.GetBackendStatus:
                    Reply(client, ReturnTypeEnum.BackendStatusReply, WriteStatus);
                    break;
                case DogCmdTypeEnum.shutdownBackend:
                case DogCmdTypeEnum.startBackend:
                    _shutdown = command == DogCmdTypeEnum.shutdownBackend;
                    Reply(client, ReturnTypeEnum.BackendStatusReply, WriteStatus);
                    break;
                case DogCmdTypeEnum.formatBackend:
                    Reply(client, ReturnTypeEnum.FormatReply, w => w.Write(true));
                    break;
                case DogCmdTypeEnum.ImportConfig:
                    _config = Encoding.UTF8.GetString(r.ReadBytes(r.ReadInt32()));
                    text = $"{_config.Length} characters";
                    Reply(client, ReturnTypeEnum.ImportConfigReply, w => w.Write(true));
                    break;
                case DogCmdTypeEnum.ExportConfig:
                    Reply(client, ReturnTypeEnum.ExportConfigToUIReply, w => WriteText(w, Encoding.UTF8.GetBytes(_config)));
                    break;
                case DogCmdTypeEnum.GetServerType:
                    Reply(client, ReturnTypeEnum.GetServerTypeReply, w =>
                    {
                        w.Write((uint)ServerType.Server_DemoNUC);
                        WriteText(w, Encoding.UTF8.GetBytes("backend stand-in"));
                    });
                    break;
                case DogCmdTypeEnum.GetConnectorsPic:
                    Reply(client, ReturnTypeEnum.GetConnectorPicReply, w => WriteText(w, BackendServer.PlaceholderJpeg));
                    break;
                case DogCmdTypeEnum.ExportLogs:
                    Reply(client, ReturnTypeEnum.ExportLogsReply, w => w.Write(true));
                    break;
                case DogCmdTypeEnum.EditLicense:
                    var operation = r.ReadByte();
                    var license = r.ReadBytes(r.ReadInt32());
                    text = $"operation={(OperationType)operation}";
                    // It makes and accepts no licence key.
                    Reply(client, ReturnTypeEnum.EditLicenseReply, w =>
                    {
                        w.Write(operation);
                        w.Write(false);
                        WriteText(w, license);
                    });
                    break;
                case DogCmdTypeEnum.ListLicense:
                    // It holds no licence: the list is empty.
                    Reply(client, ReturnTypeEnum.ListLicenseReply, w => w.Write(0u));
                    break;
                case DogCmdTypeEnum.GetDiskCapacity:
                    var letter = r.ReadByte();
                    var drive = new DriveInfo(Path.GetPathRoot(AppContext.BaseDirectory));
                    text = $"drive={(char)letter}";
                    Reply(client, ReturnTypeEnum.DiskCapacityReply, w =>
                    {
                        w.Write(drive.TotalSize);
                        w.Write(drive.AvailableFreeSpace);
                        w.Write(letter);
                    });
                    break;
                case DogCmdTypeEnum.GetBackEndVersion:
                    Reply(client, ReturnTypeEnum.GetBackEndVersionReply, w => WriteVersion(w, typeof(BackendServer).Assembly));
                    break;
                case DogCmdTypeEnum.GetProtocolVersion:
                    Reply(client, ReturnTypeEnum.GetProtocolVersionReply, w => WriteVersion(w, typeof(WatchDog).Assembly));
                    break;
            }
            _server.Print(Number, $"{command} from {client} {text}");
        }

        private void WriteStatus(BinaryWriter w)
        {
            var status = _shutdown ? BackendStatusEnum.Stopped : BackendStatusEnum.InvalidLicense;
            w.Write((byte)status);
            WriteText(w, Encoding.UTF8.GetBytes(_shutdown ? "shut down" : "no licence: this is a backend stand-in"));
        }

        private static void WriteText(BinaryWriter w, byte[] bytes)
        {
            w.Write(bytes.Length);
            w.Write(bytes);
        }

        /// <summary>
        /// Length, then the ASCII version in a 50-byte field.
        /// </summary>
        private static void WriteVersion(BinaryWriter w, System.Reflection.Assembly assembly)
        {
            var version = new byte[50];
            var length = Encoding.ASCII.GetBytes(assembly.GetName().Version.ToString(), version);
            w.Write(length);
            w.Write(version);
        }

        private void Reply(IPEndPoint client, ReturnTypeEnum type, Action<BinaryWriter> body)
        {
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            w.Write(Session.StartMark);
            w.Write(0);
            w.Write((byte)type);
            body(w);
            w.Write(Session.StopMark);
            _socket.Send(reply.ToArray(), client);
        }

        public void Dispose()
        {
            _socket.Dispose();
        }
    }
}
