/*
 * Monitors a backend machine over UDP. It pings the machine every five seconds and, while the
 * machine answers, sends status and version queries to its fixed port 28100. Commands go out on
 * one socket bound to every local address at the given port. Replies are read by one socket per
 * listed local address on that same port, each on its own long-running task. Each reply is
 * filtered by sender, checked for header and footer, decoded into the shared Info object and
 * reported through the notification delegate with its reply type. Dispose sets the flag that ends
 * these loops, unregisters and closes the sockets.
 */
namespace Lib.Network.Udp
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using Lib.Framework;
    using Lib.Framework.IPs;

    public class WatchDog : IDisposable
    {
        /// <summary>
        /// Remote port for every command. Replies are accepted only from this port on the remote
        /// address.
        /// </summary>
        private const int CPortNumberUi = 28100;

        private readonly string _logType;
        private readonly IPEndPoint _remoteEP;
        private readonly int _localPort;
        /// <summary>
        /// Paces DoWork's five-second cycle. Dispose sets it so the loop ends without waiting out
        /// the timeout.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent = new AutoResetEvent(false);
        private readonly InfoWachDogDelegate NotifyInfoWdgEvent;
        private readonly UdpClient udpClient;
        /// <summary>
        /// One receive socket per local address given to the constructor, kept so that Dispose can
        /// close them.
        /// </summary>
        private readonly List<UdpClient> _recClients = new List<UdpClient>();
        /// <summary>
        /// A single Ping instance, reused by DoWork on every pass.
        /// </summary>
        private readonly Ping _mPing = new Ping();

        /// <summary>
        /// Called with true when DoWork ends, then cleared.
        /// </summary>
        private Action<bool> disposeAction;
        private bool _disposedValue;

        /// <summary>
        /// Get best interface
        /// </summary>
        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        internal static extern int GetBestInterface(uint destAddr, out uint bestIfIndex);

        /// <summary>
        /// logName replaces the default log name only after the first log line is written. The init
        /// line therefore always goes to the default file, which is named from the address, the
        /// remote port and the local port.
        /// </summary>
        public WatchDog(string ipAddress, int port, List<string> ips, InfoWachDogDelegate notifyInfoWdgEvent, string logName = null)
        {
            _logType = $"UdpDog_{ipAddress}_{CPortNumberUi}_{port}.log";
            this.NotifyInfoWdgEvent = notifyInfoWdgEvent;
            Lib.Log.Logger.Info(_logType, "-----------------------------------Init WatchDog-----------------------------------");
            if (string.IsNullOrEmpty(logName) == false)
            {
                _logType = logName;
            }

            // Statuses start Undefined and the last command results start null. ResetStatus
            // restores LastFormat and LastConfig to null, so a null value means no reply has set
            // it since then.
            this.Info = new InfoWachDog
            {
                MachineStatus = BackendMachineStatusEnum.Undefined,
                ServiceStatus = BackendWachDogStatusEnum.Undefined,
                Frame2TcStatus = BackendStatusEnum.Undefined,
                LastFormat = null,
                LastConfig = null,
                LastImportConfig = null,
                ServerType = ServerType.Server_DemoNUC
            };
            this._localPort = port;
            this._remoteEP = new IPEndPoint(ipAddress.ToIpAddress(), CPortNumberUi);
            this.udpClient = new UdpClient
            {
                ExclusiveAddressUse = false
            };
            // IpTimeToLive and ReuseAddress have the same value, 4, in SocketOptionName. At Socket
            // level this call therefore turns on address reuse, which lets the sockets below share
            // the local port.
            this.udpClient.Client.SetSocketOption(
                SocketOptionLevel.Socket,
                SocketOptionName.IpTimeToLive,
                true);
            // At IP level, the same option sets a TTL of 128 for outgoing datagrams.
            this.udpClient.Client.SetSocketOption(
                       SocketOptionLevel.IP,
                       SocketOptionName.IpTimeToLive,
                       128);
            // The sender uses the given local port on any address. The backend's replies are read
            // by the receive sockets bound to specific addresses at that same port.
            this.udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, this._localPort));

            foreach (var ip in ips)
            {
                var recClient = new UdpClient
                {
                    ExclusiveAddressUse = false
                };
                recClient.Client.SetSocketOption(
                    SocketOptionLevel.Socket,
                    SocketOptionName.IpTimeToLive,
                    true);
                recClient.Client.SetSocketOption(
                    SocketOptionLevel.IP,
                    SocketOptionName.IpTimeToLive,
                    128);
                // A malformed entry makes IPAddress.Parse throw, which ends the constructor.
                recClient.Client.Bind(new IPEndPoint(IPAddress.Parse(ip), this._localPort));
                this._recClients.Add(recClient);

                // Each socket gets its own long-running receive loop. The lambda captures this
                // iteration's recClient.
                Task.Factory.StartNew(() => { this.RecvThread(recClient); }, TaskCreationOptions.LongRunning);

                Lib.Log.Logger.Info(_logType, $"Init udp client finish, local ip {ip}, local port {_localPort}");
            }

            // DoWork starts once every receive socket is bound, so replies to its first queries
            // can be buffered even before the loops reach Receive.
            Task.Factory.StartNew(DoWork, TaskCreationOptions.LongRunning);
        }

        public InfoWachDog Info { get; set; }

        /// <summary>
        /// Sends the registration and the first queries once. Each pass then pings the backend with
        /// a 5000 ms timeout. After a successful ping it resends five queries, whose replies arrive
        /// later on the receive loops. After a failed ping it resets the service and Frame2Tc
        /// statuses to Undefined and notifies with ThreadCheck. Each pass then waits up to five
        /// seconds, so a live backend is polled about every five seconds plus the ping time.
        /// </summary>
        private void DoWork()
        {
            Lib.Log.Logger.Info(_logType, $"Starting DoWork Process, remote ip: {this._remoteEP.Address}, remote port: {this._remoteEP.Port}");
            this.Info.ServiceStatus = BackendWachDogStatusEnum.NotAvaillable;
            this.Info.Frame2TcStatus = BackendStatusEnum.Undefined;

            this.RegisterUi();
            this.ExportConfig();
            this.ListLicense();
            this.GetServerType();
            this.GetBackendStatus();
            while (!this._disposedValue)
            {
                try
                {
                    PingReply reply = _mPing.Send(this._remoteEP.Address, 5000);
                    this.Info.MachineStatus = (reply != null) && (reply.Status == IPStatus.Success) ?
                        BackendMachineStatusEnum.Availlable :
                        BackendMachineStatusEnum.NotAvaillable;
                    // The round-trip time is stored whenever Send returns a reply, whatever its
                    // status.
                    if (reply != null)
                    {
                        this.Info.RoundtripTime = reply.RoundtripTime;
                    }

                    if (this.Info.MachineStatus == BackendMachineStatusEnum.Availlable)
                    {
                        this.ListLicense();
                        this.GetServerType();
                        this.GetBackendStatus();
                        this.GetBackendVersion();
                        this.GetProtocolVersion();
                    }
                    else
                    {

                        this.Info.ServiceStatus = BackendWachDogStatusEnum.Undefined;
                        this.Info.Frame2TcStatus = BackendStatusEnum.Undefined;

                        this.NotifyInfoWdgEvent?.Invoke(this._remoteEP.Address.ToString(), this.Info, ReturnTypeEnum.ThreadCheck);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from Ping.Send or the queries are logged, and the loop goes on to
                    // the next wait.
                    Lib.Log.Logger.Error(_logType, string.Empty, ex);
                }

                _autoResetEvent.WaitOne(5000);
            }

            // After disposal, the statuses go back to Undefined and a final Exist notification is
            // sent. disposeAction then runs and is cleared, so it cannot run a second time.
            this.Info.ServiceStatus = BackendWachDogStatusEnum.Undefined;
            this.Info.Frame2TcStatus = BackendStatusEnum.Undefined;
            this.NotifyInfoWdgEvent?.Invoke(this._remoteEP.Address.ToString(), this.Info, ReturnTypeEnum.Exist);
            Lib.Log.Logger.Info(_logType, "Stopping DoWork thread");
            disposeAction?.Invoke(true);
            disposeAction = null;
        }

        /// <summary>
        /// Receive blocks with no timeout. Dispose closes the socket, which ends the wait, and the
        /// loop exits.
        /// </summary>
        public void RecvThread(UdpClient udpReceive)
        {
            Lib.Log.Logger.Info(_logType, $"Starting RecvThread Process, remote ip: {this._remoteEP.Address}, remote port: {this._remoteEP.Port}");

            IPEndPoint localEP = null;
            while (!this._disposedValue)
            {
                try
                {
                    IPEndPoint remoteEP = null;
                    byte[] buffer = udpReceive.Receive(ref remoteEP);
                    Lib.Log.Logger.Info(_logType, $"Received message from remote [{remoteEP.Address} : {remoteEP.Port}]");
                    // Datagrams from any other address or port are dropped before decoding, so
                    // only the monitored backend's port 28100 updates Info.
                    if (remoteEP.Port != this._remoteEP.Port || !remoteEP.Address.Equals(this._remoteEP.Address))
                    {
                        continue;
                    }
                    // The local endpoint is read once, on the first accepted datagram, and reused
                    // in log lines.
                    if (localEP == null)
                    {
                        localEP = (IPEndPoint)udpReceive.Client.LocalEndPoint;
                    }

                    // A datagram shorter than four bytes makes ToUInt32 throw. The general catch
                    // logs it and the loop goes on. Only the header constant that AddHeader writes
                    // marks the service as available.
                    if (BitConverter.ToUInt32(buffer, 0) == 0x49344449)
                    {
                        this.Info.ServiceStatus = BackendWachDogStatusEnum.Availlable;
                        this.DecodeBackend(buffer, localEP);
                    }
                    else
                    {
                        Lib.Log.Logger.Error(_logType, $"ReadInfoCallbackBackend : Bad Header Received on {localEP.Address} Port: {localEP.Port}. buf length: {buffer.Length}");
                    }
                }
                catch (SocketException ex)
                {
                    // Interrupted is WSAEINTR (10004), also where ErrorCode holds the system's own
                    // number. It is skipped so an interrupted blocking call does not log an error.
                    if (ex.SocketErrorCode != SocketError.Interrupted)
                    {
                        Lib.Log.Logger.Error(_logType, $"Receive message error. ip: {localEP?.Address}, port: {localEP?.Port}", ex);
                    }
                }
                catch (Exception ex)
                {
                    Lib.Log.Logger.Error(_logType, $"ReadInfoCallbackBackend error. remote ip: {_remoteEP.Address}, remote port: {_remoteEP.Port}, local ip[IPAddress.Any]: {localEP?.Address}, local port {localEP?.Port}", ex);
                }
            }
            udpReceive.Close();
            Lib.Log.Logger.Info(_logType, $"Disposed receive thread. ip: {localEP?.Address}, port: {localEP?.Port}");
        }

        /// <summary>
        /// Reply layout: header (4 bytes), 4 bytes that are skipped, a type byte, a type-specific
        /// body, then an optional footer. For example, BackendStatusReply is at offset 8, the status at
        /// 9, a UInt32 length at 10, and UTF-8 text from 14.
        /// </summary>
        private void DecodeBackend(byte[] buffer, IPEndPoint receiveEP)
        {
            int index = 4;
            try
            {
                index += 4;
                var MsgByte = buffer[index];
                index++;

                if (MsgByte == (byte)ReturnTypeEnum.BackendStatusReply)
                {
                    // The status byte is cast straight to BackendStatusEnum. A text length of 3
                    // reads bytes 14 to 16 and leaves index at 17, where the footer check looks.
                    this.Info.Frame2TcStatus = (BackendStatusEnum)buffer[index];
                    index++;
                    uint lenMes = BitConverter.ToUInt32(buffer, index);
                    index += 4;
                    this.Info.Frame2TcStatusDescription = Encoding.UTF8.GetString(buffer, index, (int)lenMes);
                    index += (int)lenMes;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.FormatReply)
                {
                    this.Info.LastFormat = BitConverter.ToBoolean(buffer, index);
                    index++;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.GetServerTypeReply)
                {
                    // ServerType is a UInt32 at 9, its text length is at 13, and the text starts
                    // at 17. A length of 5 leaves index at 22, so the footer check needs at least
                    // 26 bytes.
                    this.Info.ServerType = (ServerType)BitConverter.ToUInt32(buffer, index);
                    index += 4;
                    uint length = BitConverter.ToUInt32(buffer, index);
                    index += 4;
                    this.Info.ServerTypeDescription = Encoding.UTF8.GetString(buffer, index, (int)length);
                    index += (int)length;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.ExportConfigToUIReply)
                {
                    uint length = BitConverter.ToUInt32(buffer, index);
                    index += 4;
                    this.Info.LastConfig = Encoding.UTF8.GetString(buffer, index, (int)length);
                    index += (int)length;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.ImportConfigReply)
                {
                    this.Info.LastImportConfig = BitConverter.ToBoolean(buffer, index);
                    index++;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.GetConnectorPicReply)
                {
                    // The Int32 length is at 9 and the picture bytes start at 13. The index then
                    // moves past them to the footer.
                    int length = BitConverter.ToInt32(buffer, index);
                    index += 4;
                    this.Info.ConnectorPic = buffer.ToCopy(index, length);
                    index += length;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.ExportLogsReply)
                {
                    bool result = BitConverter.ToBoolean(buffer, index);
                    index += 1;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.EditLicenseReply)
                {
                    // The operation byte is at 9, the result at 10, an Int32 length at 11, and the
                    // ASCII text starts at 15. The decoded fields replace EiditLicesenInfo as one
                    // object.
                    OperationType operationType = (OperationType)buffer[index];
                    index += 1;
                    bool result = BitConverter.ToBoolean(buffer, index);
                    index += 1;
                    Int32 length = BitConverter.ToInt32(buffer, index);
                    index += sizeof(Int32);
                    string license = buffer.BytesToString(index, length, System.Text.Encoding.ASCII);
                    index += length;
                    EditLicesenInfo lInfo = new EditLicesenInfo()
                    {
                        OperationType = operationType,
                        Result = result,
                        License = license
                    };
                    this.Info.EiditLicesenInfo = lInfo;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.ListLicenseReply)
                {
                    // The record count is a UInt32 at 9. Fixed-size records follow from 13, each
                    // the marshalled size of Dog_LicesenInfo, so two records of size S leave index
                    // at 13 + 2S. LicenseInfo is replaced only after every record has decoded, so
                    // a short datagram leaves the previous list in place.
                    uint count = BitConverter.ToUInt32(buffer, index);
                    index += 4;
                    int size = Marshal.SizeOf<Dog_LicesenInfo>();
                    List<LicenseItem> licensecodes = new List<LicenseItem>();
                    for (uint i = 0; i < count; i++)
                    {
                        // ToCopy throws for a record that runs past the datagram.
                        GCHandle handle = GCHandle.Alloc(buffer.ToCopy(index, size), GCHandleType.Pinned);
                        // The copy is pinned so that PtrToStructure reads from a fixed address.
                        // The handle is freed in finally, even when marshalling throws.
                        Dog_LicesenInfo temp;
                        try
                        {
                            temp = Marshal.PtrToStructure<Dog_LicesenInfo>(handle.AddrOfPinnedObject());
                        }
                        finally
                        {
                            handle.Free();
                        }
                        index += size;
                        // Each fixed byte field is turned into an ASCII string over its full
                        // length. isValid is true for any nonzero byte.
                        licensecodes.Add(new LicenseItem()
                        {
                            license = temp.license.BytesToString(0, temp.license.Length, Encoding.ASCII),
                            macAddress = temp.macAddress.BytesToString(0, temp.macAddress.Length, Encoding.ASCII),
                            productID = temp.productID,
                            options = temp.options,
                            dateInString = temp.dateInString.BytesToString(0, temp.dateInString.Length, Encoding.ASCII),
                            dateOutString = temp.dateOutString.BytesToString(0, temp.dateOutString.Length, Encoding.ASCII),
                            isValid = temp.isValid != 0
                        });
                    }
                    this.Info.LicenseInfo = new LicenseInfo() { licensecodes = licensecodes };
                }
                else if (MsgByte == (byte)ReturnTypeEnum.DiskCapacityReply)
                {
                    DiskCapacity diskCapacity = new DiskCapacity();
                    // Decode returns the index after the record, and the footer check continues
                    // from there. Entries are keyed by drive letter, so a later reply for the same
                    // drive replaces the earlier entry.
                    index = diskCapacity.Decode(buffer, index);
                    if (this.Info.DiskCapacity.ContainsKey(diskCapacity.DriveLetter))
                    {
                        this.Info.DiskCapacity[diskCapacity.DriveLetter] = diskCapacity;
                    }
                    else
                    {
                        this.Info.DiskCapacity.Add(diskCapacity.DriveLetter, diskCapacity);
                    }
                }
                else if (MsgByte == (byte)ReturnTypeEnum.GetBackEndVersionReply)
                {
                    BackendVerion backendVersion = new BackendVerion();
                    // Like DiskCapacity, the version decoders return the next index for the footer
                    // check.
                    index = backendVersion.Decode(buffer, index);
                    this.Info.BackendVersion = backendVersion.Version;
                }
                else if (MsgByte == (byte)ReturnTypeEnum.GetProtocolVersionReply)
                {
                    ProtocolVerion protocolVersion = new ProtocolVerion();
                    index = protocolVersion.Decode(buffer, index);
                    this.Info.ProtocolVersion = protocolVersion.Version;
                }
                else
                {
                    // Unknown reply types are ignored: there is no footer check and no
                    // notification.
                    return;
                }

                // The footer is checked only when four bytes remain after the body. A wrong or
                // missing footer is logged, but the decoded values are kept and the notification
                // still fires.
                if (buffer.Length >= (index + 4))
                {
                    uint footer = BitConverter.ToUInt32(buffer, index);
                    if (footer != 0x4F344449)
                    {
                        Lib.Log.Logger.Error(_logType, "BackendWachDogCmd : Bad Footer Received  on Backend " + receiveEP.Address?.ToString() + ", Port: " + this._localPort.ToString());
                    }
                }
                else
                {
                    Lib.Log.Logger.Error(_logType, "BackendWachDogCmd : No Footer Received  on Backend " + receiveEP.Address?.ToString() + ", Port: " + receiveEP.Port.ToString());
                }
                // The notification passes the remote address, the shared Info and the reply type,
                // so a handler can tell which field has just changed.
                this.NotifyInfoWdgEvent?.Invoke(this._remoteEP.Address.ToString(), this.Info, (ReturnTypeEnum)MsgByte);
            }
            catch (Exception ex)
            {
                // A read past the end of the datagram throws and lands here, for example when a
                // length field is larger than the bytes that follow. Fields set before the throw
                // stay in Info, and no notification is sent.
                Lib.Log.Logger.Error(_logType, "BackendWachDogCmd : Error while decoding info Backend on " + receiveEP.Address?.ToString(), ex);
            }
        }

        /// <summary>
        /// Header and footer are written by BitConverter in the machine's byte order, the same
        /// order that RecvThread and DecodeBackend read them in. Each command is the header, one
        /// command byte, an optional body and the footer, so a command with no body is nine bytes.
        /// </summary>
        private void AddHeader(List<byte> buffer)
        {
            buffer.AddRange(BitConverter.GetBytes(0x49344449));
        }

        private void AddFooter(List<byte> buffer)
        {
            buffer.AddRange(BitConverter.GetBytes(0x4F344449));
        }

        /// <summary>
        /// Safe to call more than once: only the first call sets the flag, wakes DoWork, sends
        /// UnRegister, closes the sender and the receive sockets, and replaces Info.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!this._disposedValue)
                {
                    this._disposedValue = true;
                    // Setting the event lets DoWork leave its wait at once instead of after up to
                    // five seconds.
                    this._autoResetEvent.Set();
                    // UnRegister is sent before udpClient is closed, because Send uses that
                    // socket.
                    this.UnRegisterUi();
                    this.udpClient.Close();
                    // Closing the receive sockets ends their blocked Receive calls, so the receive
                    // loops can see the flag.
                    this._recClients.ForEach(recClient => recClient.Close());
                    // DoWork's final status writes and its Exist notification use whichever Info
                    // is current when it wakes, which may be this new one.
                    this.Info = new InfoWachDog();
                    Lib.Log.Logger.Info(_logType, "Dispose Process");
                }
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "Dispose Process", ex);
            }
        }

        public void Dispose()
        {
            // Ne changez pas ce code. Placez le code de nettoyage dans 'Dispose(bool disposing)'
            Dispose(true);
        }

        /// <summary>
        /// Sends the registerUI command. Like the other command methods, it logs any failure to
        /// build or send without rethrowing and does not wait for a reply.
        /// </summary>
        public void RegisterUi()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);
                buffer.Add((byte)DogCmdTypeEnum.registerUI);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "RegisterUI error", ex);
            }
        }

        public void UnRegisterUi()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);
                buffer.Add((byte)DogCmdTypeEnum.unregisterUI);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "UnRegisterUI error", ex);
            }
        }

        public void ShutdownBackend()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.shutdownBackend);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "ShutdownBackend error", ex);
            }
        }

        public void StartBackend()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.startBackend);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "StartBackend error", ex);
            }
        }

        public void FormatBackend()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.formatBackend);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "FormatBackend error", ex);
            }
        }

        /// <summary>
        /// The body is a UInt32 byte count followed by the UTF-8 text. A three-character ASCII
        /// config gives 4 + 1 + 4 + 3 + 4 = 16 bytes.
        /// </summary>
        public void ImportConfig(string config)
        {
            try
            {
                byte[] configBytes = Encoding.UTF8.GetBytes(config);
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.ImportConfig);
                buffer.AddRange(BitConverter.GetBytes((uint)configBytes.Length));
                buffer.AddRange(configBytes);

                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "ImportConfig error", ex);
            }
        }

        public void ExportConfig()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.ExportConfig);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "ExportConfig error", ex);
            }
        }

        /// <summary>
        /// The drive letter is sent as one byte. Convert.ToByte throws OverflowException for a char
        /// above 255, and the catch logs it.
        /// </summary>
        public void GetDiskCapacity(char driveLetter)
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.GetDiskCapacity);
                buffer.Add(Convert.ToByte(driveLetter));

                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "ExportConfig error", ex);
            }
        }

        public void GetBackendStatus()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.GetBackendStatus);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "m_UdpClientSend error", ex);
            }
        }

        public void GetServerType()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.GetServerType);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "m_UdpClientSend error", ex);
            }
        }

        public void GetConnectorsPic()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.GetConnectorsPic);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "m_UdpClientSend error", ex);
            }
        }

        public void GetExportlogs()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.ExportLogs);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "m_UdpClientSend error", ex);
            }
        }

        /// <summary>
        /// The body is the operation byte, an Int32 length and the ASCII license bytes. The
        /// EditLicenseReply branch reads a result byte between the operation and the length.
        /// </summary>
        public void EditLicense(OperationType operationType, string liense)
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.EditLicense);
                buffer.Add((byte)operationType);
                byte[] license = liense.StringToBytes(System.Text.Encoding.ASCII);
                buffer.AddRange(BitConverter.GetBytes(license.Length));
                buffer.AddRange(license);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "m_UdpClientSend error", ex);
            }
        }

        public void ListLicense()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.ListLicense);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "m_UdpClientSend error", ex);
            }
        }

        public void GetBackendVersion()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.GetBackEndVersion);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "GetBackendVersion error", ex);
            }
        }

        public void GetProtocolVersion()
        {
            try
            {
                List<byte> buffer = new List<byte>();
                AddHeader(buffer);

                buffer.Add((byte)DogCmdTypeEnum.GetProtocolVersion);
                AddFooter(buffer);
                Send(buffer.ToArray());
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "GetBackendVersion error", ex);
            }
        }

        /// <summary>
        /// Sets the last format and config results back to null, so a later non-null value shows a
        /// reply that arrived after this call.
        /// </summary>
        public void ResetStatus()
        {
            try
            {
                this.Info.LastFormat = null;
                this.Info.LastConfig = null;
            }
            catch (Exception ex)
            {
                Lib.Log.Logger.Error(_logType, "", ex);
            }
        }

        /// <summary>
        /// Every command goes to the fixed remote endpoint from the socket bound at the local port.
        /// Once Dispose has closed that socket, Send throws and the caller's catch logs the
        /// exception.
        /// </summary>
        private void Send(byte[] buffer)
        {
            this.udpClient.Send(buffer, buffer.Length, this._remoteEP);
        }

    }
}
