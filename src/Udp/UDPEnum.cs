/*
 * Enums for the backend link: command codes (DogCmdTypeEnum), reply codes (ReturnTypeEnum), server
 * kinds, product ids, license operations, and backend and watchdog status values. Most carry
 * DataContract and EnumMember markers for data-contract serialization; ReturnTypeEnum has none.
 * Where values are implicit, declaration order fixes the numbers, so inserting a member shifts
 * every later value.
 */
namespace Lib.Network.Udp
{
    /// <summary>
    /// Every command has an explicit code from 0 to 19, so reordering members does not change the
    /// value sent.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    /// <summary>
    /// command type
    /// </summary>
    public enum DogCmdTypeEnum : byte
    {
        /// <summary>
        /// UI register
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        registerUI = 0,
        /// <summary>
        /// UI unregister
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        unregisterUI = 1,
        /// <summary>
        /// backend app shutdown
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        shutdownBackend = 2,
        /// <summary>
        /// backend app start
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        startBackend = 3,
        /// <summary>
        /// backend app format
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        formatBackend = 4,
        /// <summary>
        /// import config
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ImportConfig = 5,
        /// <summary>
        /// export config
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ExportConfig = 6,
        /// <summary>
        /// get status
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        GetBackendStatus = 7,
        /// <summary>
        /// get server type
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        GetServerType = 8,
        /// <summary>
        /// 获取反馈链路中connector 的图片
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        GetConnectorsPic = 9,
        /// <summary>
        /// export log files
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ExportLogs = 10,
        /// <summary>
        /// edit license
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        EditLicense = 11,
        [System.Runtime.Serialization.EnumMember]
        ListLicense = 12,
        [System.Runtime.Serialization.EnumMember]
        //get disk cap
        GetDiskCapacity = 13,
        [System.Runtime.Serialization.EnumMember]
        GetSubfolders = 14,
        [System.Runtime.Serialization.EnumMember]
        CreateFolder = 15,
        [System.Runtime.Serialization.EnumMember]
        GetBackEndVersion = 16,
        [System.Runtime.Serialization.EnumMember]
        GetProtocolVersion = 17,
        [System.Runtime.Serialization.EnumMember]
        GetAudioConfig = 18,
        [System.Runtime.Serialization.EnumMember]
        SetAudioConfig = 19
    }


    /// <summary>
    /// Int-based, with implicit values 0 to 10 in declaration order; Server_4K is 4 and Server_4K6
    /// is 10.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ServerType
    {
        [System.Runtime.Serialization.EnumMember]
        Server_8cnl,
        [System.Runtime.Serialization.EnumMember]
        Server_6cnl,
        [System.Runtime.Serialization.EnumMember]
        Server_DemoNUC,
        [System.Runtime.Serialization.EnumMember]
        Server_16cnl,

        [System.Runtime.Serialization.EnumMember]
        Server_4K,

        [System.Runtime.Serialization.EnumMember]
        Server_4K1,
        [System.Runtime.Serialization.EnumMember]
        Server_4k2,
        [System.Runtime.Serialization.EnumMember]
        Server_4K3,
        [System.Runtime.Serialization.EnumMember]
        Server_4k4,
        [System.Runtime.Serialization.EnumMember]
        Server_4K5,
        [System.Runtime.Serialization.EnumMember]
        Server_4K6,
    }

    /// <summary>
    /// Explicit codes 0 to 12. Dog_LicesenInfo stores one of these in its single productID byte.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ProductID : byte
    {
        [System.Runtime.Serialization.EnumMember]
        ViBox = 0,
        [System.Runtime.Serialization.EnumMember]
        BMR = 1,
        [System.Runtime.Serialization.EnumMember]
        KeyPlay = 2,
        [System.Runtime.Serialization.EnumMember]
        RefBox = 3,
        [System.Runtime.Serialization.EnumMember]
        Xport = 4,
        [System.Runtime.Serialization.EnumMember]
        Backend = 5,
        [System.Runtime.Serialization.EnumMember]
        SloMo = 6,

        [System.Runtime.Serialization.EnumMember]
        RESTService = 7, //RESTService

        [System.Runtime.Serialization.EnumMember]
        DBService = 8, //service

        [System.Runtime.Serialization.EnumMember]
        DBService1 = 9, //service

        [System.Runtime.Serialization.EnumMember]
        DBService2 = 10, //service

        [System.Runtime.Serialization.EnumMember]
        DBService3 = 11, //service

        [System.Runtime.Serialization.EnumMember]
        DBService4 = 12, //service
    }

    /// <summary>
    /// Implicit values: Del is 0, Add is 1, and Add1 to Add4 are 2 to 5.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum OperationType : byte
    {
        /// <summary>
        /// 删除license
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Del,
        /// <summary>
        /// 增加license
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Add,
        [System.Runtime.Serialization.EnumMember]
        Add1,
        [System.Runtime.Serialization.EnumMember]
        Add2,
        [System.Runtime.Serialization.EnumMember]
        Add3,
        [System.Runtime.Serialization.EnumMember]
        Add4,
    }

    /// <summary>
    /// Values run 0 to 5 in order. Undefined jumps to 254 so it stays outside the range of real
    /// states.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum BackendStatusEnum : byte
    {
        // 未运行
        [System.Runtime.Serialization.EnumMember]
        Stopped,
        // 运行中
        [System.Runtime.Serialization.EnumMember]
        Running,
        // license无效
        [System.Runtime.Serialization.EnumMember]
        InvalidLicense,
        // 退出中
        [System.Runtime.Serialization.EnumMember]
        Exiting,
        // 启动中
        [System.Runtime.Serialization.EnumMember]
        Starting,
        //通道数超出License数
        [System.Runtime.Serialization.EnumMember]
        OverMaxChannels,

        // 未知
        [System.Runtime.Serialization.EnumMember]
        Undefined = 254
    }

    /// <summary>
    /// msg notification
    /// </summary>
    public enum ReturnTypeEnum : byte
    {
        /// <summary>
        /// Replies are numbered 0 to 15 by position; GetAudioConfigReplay is 14 and
        /// SetAudioConfigReply is 15.
        /// </summary>
        BackendStatusReply,
        FormatReply,
        GetServerTypeReply,
        ExportConfigToUIReply,
        ImportConfigReply,
        GetConnectorPicReply,
        ExportLogsReply,
        EditLicenseReply,
        ListLicenseReply,
        DiskCapacityReply,
        GetSubFoldersReply,
        CreateFolderReply,
        GetBackEndVersionReply,
        GetProtocolVersionReply,
        GetAudioConfigReplay,
        SetAudioConfigReply,
        /// <summary>
        /// ThreadCheck and Exist sit at the fixed codes 253 and 254, apart from the reply sequence.
        /// </summary>
        ThreadCheck = 253,
        Exist = 254,
    }

    /// <summary>
    /// Distinct values 0 to 5 by position.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum BackendMachineStatusEnum : byte
    {
        [System.Runtime.Serialization.EnumMember]
        Undefined,
        [System.Runtime.Serialization.EnumMember]
        NotAvaillable,
        [System.Runtime.Serialization.EnumMember]
        Availlable,
        [System.Runtime.Serialization.EnumMember]
        Availlable1,
        [System.Runtime.Serialization.EnumMember]
        Availlable2,
        [System.Runtime.Serialization.EnumMember]
        Availlable3,
    }

    /// <summary>
    /// Availlable and Availlable1 to Availlable4 all equal 2, so the enum has only three distinct
    /// values: 0, 1 and 2.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum BackendWachDogStatusEnum : byte
    {
        [System.Runtime.Serialization.EnumMember]
        Undefined,
        [System.Runtime.Serialization.EnumMember]
        NotAvaillable,
        [System.Runtime.Serialization.EnumMember]
        Availlable,
        [System.Runtime.Serialization.EnumMember]
        Availlable1 = 2,
        [System.Runtime.Serialization.EnumMember]
        Availlable2 = 2,
        [System.Runtime.Serialization.EnumMember]
        Availlable3 = 2,
        [System.Runtime.Serialization.EnumMember]
        Availlable4 = 2,
    }
}
