/*
 * Defines the status snapshot exchanged over the network and the types nested in it, each marked
 * for both protobuf-net and data-contract serialization. InfoWachDog holds machine, service and
 * frame status, license and disk data. Most of its properties write a backing field and then raise
 * PropertyChanged so bound views refresh, while the auto-properties raise nothing. DiskCapacity,
 * BackendVerion and ProtocolVerion can also read themselves from a raw byte buffer, and each
 * Decode returns the offset just past what it consumed, so calls can be chained across one buffer.
 */
using Lib.NetworkEngine.Udp;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Lib.Network.Udp
{
    /// <summary>
    /// Protobuf tags identify fields on the wire independently of declaration order, which is why
    /// tag 4 can sit below tag 14; renumbering or reusing a tag breaks decoding of data from peers
    /// that use the current numbers.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class InfoWachDog : INotifyPropertyChanged
    {
        /// <summary>
        /// OptionalField concerns formatter-style serialization of the backing fields, while the
        /// ProtoMember and DataMember serializers read and write the public properties declared
        /// below them.
        /// </summary>
        [OptionalField]
        private BackendMachineStatusEnum _machineStatus;
        [ProtoMember(1)]
        [DataMember]
        public BackendMachineStatusEnum MachineStatus
        {
            get => _machineStatus; set
            {
                // The setter raises PropertyChanged on every assignment, even when the new value
                // equals the old one, so listeners are notified of repeated writes of the same
                // status too.
                _machineStatus = value;
                RaisePropertyChanged(nameof(MachineStatus));
            }
        }
        [OptionalField]
        private BackendWachDogStatusEnum _serviceStatus;
        [ProtoMember(2)]
        [DataMember]
        public BackendWachDogStatusEnum ServiceStatus
        {
            get => _serviceStatus; set
            {
                _serviceStatus = value;
                RaisePropertyChanged(nameof(ServiceStatus));
            }
        }
        [OptionalField]
        private BackendStatusEnum _frame2TcStatus;
        [ProtoMember(3)]
        [DataMember]
        public BackendStatusEnum Frame2TcStatus
        {
            get => _frame2TcStatus; set
            {
                _frame2TcStatus = value;
                RaisePropertyChanged(nameof(Frame2TcStatus));
            }
        }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        [OptionalField]
        private bool? _lastFormat;
        [ProtoMember(5)]
        [DataMember]
        public bool? LastFormat
        {
            get => _lastFormat; set
            {
                _lastFormat = value;
                RaisePropertyChanged(nameof(LastFormat));
            }
        }
        [OptionalField]
        private string _lastConfig;
        [ProtoMember(6)]
        [DataMember]
        public string LastConfig
        {
            get => _lastConfig; set
            {
                _lastConfig = value;
                RaisePropertyChanged(nameof(LastConfig));
            }
        }
        [OptionalField]
        private bool? _lastImportConfig;
        [ProtoMember(7)]
        [DataMember]
        public bool? LastImportConfig
        {
            get => _lastImportConfig; set
            {
                _lastImportConfig = value;
                RaisePropertyChanged(nameof(LastImportConfig));
            }
        }
        [OptionalField]
        private LicenseInfo _licenseInfo;
        [ProtoMember(8)]
        [DataMember]
        public LicenseInfo LicenseInfo
        {
            get => _licenseInfo; set
            {
                _licenseInfo = value;
                RaisePropertyChanged(nameof(LicenseInfo));
            }
        }
        [OptionalField]
        private ServerType _serverType;

        /// <summary>
        /// 输出格式配置中的serverType属性
        /// </summary>
        [ProtoMember(9)]
        [DataMember]
        public ServerType ServerType
        {
            get => _serverType; set
            {
                _serverType = value;
                RaisePropertyChanged(nameof(ServerType));
            }
        }
        [OptionalField]
        private string _serverTypeDescription;
        [ProtoMember(10)]
        [DataMember]
        public string ServerTypeDescription
        {
            get => _serverTypeDescription; set
            {
                _serverTypeDescription = value;
                RaisePropertyChanged(nameof(ServerTypeDescription));
            }
        }
        /// <summary>
        /// ConnectorPic and the other auto-properties in this class raise no PropertyChanged, so a
        /// view bound to them does not refresh when they are reassigned.
        /// </summary>
        [ProtoMember(11)]
        [DataMember]
        public byte[] ConnectorPic { get; set; }

        [OptionalField]
        private EditLicesenInfo _eiditLicesenInfo;
        [ProtoMember(12)]
        [DataMember]
        public EditLicesenInfo EiditLicesenInfo
        {
            get => _eiditLicesenInfo; set
            {
                _eiditLicesenInfo = value;
                RaisePropertyChanged(nameof(EiditLicesenInfo));
            }
        }

        [ProtoMember(13)]
        [DataMember]
        public long RoundtripTime { get; set; }

        /// <summary>
        /// Initialised to an empty dictionary so a newly constructed instance can be enumerated or
        /// indexed without a null check; keys are single characters.
        /// </summary>
        [ProtoMember(14)]
        [DataMember]
        public Dictionary<char, DiskCapacity> DiskCapacity { get; set; } = new();

        [OptionalField]
        private string? _frame2TcStatusDescription;

        /// <summary>
        /// Tag 4 fills the gap between tags 3 and 5 above; only the tag number, not the position in
        /// the class, places it on the wire.
        /// </summary>
        [ProtoMember(4),DataMember]
        public string? Frame2TcStatusDescription
        {
            get => _frame2TcStatusDescription; set
            {
                _frame2TcStatusDescription = value;
                RaisePropertyChanged(nameof(Frame2TcStatusDescription));
            }
        }
        [ProtoMember(15),DataMember]
        public string BackendVersion { get; set; }

        [ProtoMember(16),DataMember]
        public string ProtocolVersion { get; set; }

        [ProtoMember(17),DataMember]
        public byte[] AudioConfig { get; set;}

        [ProtoMember(18), DataMember]
        public bool SetAudioConfigStatus { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op, and handlers run
        /// synchronously on whichever thread performed the set.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }

    [ProtoContract]
    [DataContract]
    public class DiskCapacity
    {
        [ProtoMember(1)]
        [DataMember]
        public long TotalBytes { get; set; }
        [ProtoMember(2)]
        [DataMember]
        public long FreeBytes { get; set; }

        [ProtoMember(3)]
        [DataMember]
        public char DriveLetter { get; set; }

        /// <summary>
        /// Reads a fixed 17-byte record in machine byte order: an 8-byte total, an 8-byte free
        /// count and one byte widened to a char, so only codes 0 to 255 can appear as the drive
        /// letter. An offset of 40 returns 57, and a buffer too short for any of the reads makes
        /// BitConverter or the indexer throw.
        /// </summary>
        public int Decode(byte[] buffer, int offset)
        {
            TotalBytes = BitConverter.ToInt64(buffer, offset);
            offset += sizeof(Int64);
            FreeBytes = BitConverter.ToInt64(buffer, offset);
            offset += sizeof(Int64);
            DriveLetter = (char)buffer[offset];
            offset++;
            return offset;
        }
    }

    [ProtoContract]
    [DataContract]
    public class BackendVerion
    {
        [ProtoMember(1)]
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// The length prefix sets how many bytes become ASCII version text, but the offset always
        /// advances by a fixed 50 past the prefix, so the record takes 54 bytes whatever the text
        /// length: an offset of 10 returns 64.
        /// </summary>
        public int Decode(byte[] buffer, int offset)
        {
            int StringLength = BitConverter.ToInt32(buffer, offset);
            offset += sizeof(int);
            Version = Framework.Extension.BytesToString(buffer, offset, StringLength, System.Text.Encoding.ASCII);
            offset += 50;
            return offset;
        }
    }

    [ProtoContract]
    [DataContract]
    public class ProtocolVerion
    {
        [ProtoMember(1)]
        [DataMember]
        public string Version { get; set; }

        /// <summary>
        /// Same layout as BackendVerion.Decode: a 4-byte length, ASCII text, then a fixed 50-byte
        /// slot, 54 bytes in all.
        /// </summary>
        public int Decode(byte[] buffer, int offset)
        {
            int StringLength = BitConverter.ToInt32(buffer, offset);
            offset += sizeof(int);
            Version = Framework.Extension.BytesToString(buffer, offset, StringLength, System.Text.Encoding.ASCII);
            offset += 50;
            return offset;
        }
    }

    /// <summary>
    /// 授权码内容
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class LicenseItem
    {
        /// <summary>
        /// 授权码
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        public string license { get; set; }
        /// <summary>
        /// mac
        /// </summary>
        [ProtoMember(2)]
        [DataMember]
        public string macAddress { get; set; }
        /// <summary>
        /// 产品号
        /// </summary>
        [ProtoMember(3)]
        [DataMember]
        public ProductID productID { get; set; }
        /// <summary>
        /// 授权选项
        /// </summary>
        [ProtoMember(4)]
        [DataMember]
        public ulong options { get; set; }
        /// <summary>
        /// 日期 (20231219)
        /// </summary>
        [ProtoMember(5)]
        [DataMember]
        public string dateInString { get; set; }
        /// <summary>
        /// 日期 (2023年12月19日)
        /// </summary>
        [ProtoMember(6)]
        [DataMember]
        public string dateOutString { get; set; }
        /// <summary>
        /// 是否有效
        /// </summary>
        [ProtoMember(7)]
        [DataMember]
        public bool isValid { get; set; }
    }
    /// <summary>
    /// 授权信息
    /// </summary>
    public class LicenseInfo
    {
        /// <summary>
        /// 是否未连接服务器
        /// </summary>
        public string? isInternet { get; set; }

        /// <summary>
        /// 授权码
        /// </summary>
        public List<LicenseItem> licensecodes { get; set; }
    }


    /// <summary>
    /// Carries a license string, a boolean Result and an OperationType under tags 1 to 3.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class EditLicesenInfo
    {
        [ProtoMember(1)]
        [DataMember]
        public string License { get; set; }
        [ProtoMember(2)]
        [DataMember]
        public bool Result { get; set; }
        [ProtoMember(3)]
        [DataMember]
        public OperationType OperationType { get; set; }


    }
}
