/*
 * Declares data-contract enums for export status, export audio mode, export position, import type,
 * import status and transfer status. It also declares a packed struct that marshals license data
 * to and from a fixed-size byte block. EnumMember markers let data-contract serialization handle
 * each enum member. The byte-based enums fit in one byte.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Lib.Network
{
    /// <summary>
    /// Byte-based, with Stopped 0 through FINISH 3 by position.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ExportStatusType : byte
    {
        [System.Runtime.Serialization.EnumMember]
        Stopped,
        [System.Runtime.Serialization.EnumMember]
        ERROR,
        [System.Runtime.Serialization.EnumMember]
        PROGRESS,
        [System.Runtime.Serialization.EnumMember]
        FINISH,
    }

    /// <summary>
    /// Int-based, with values 0 to 2 in declaration order; the Description attributes give the
    /// display text.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ExportSSMAudioMode
    {
        /// <summary>
        /// Normal frame rate with audio
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        [Description("Normal frame rate with audio")]
        NormalFrameRateWithAudio,

        /// <summary>
        /// Normally frame rate no audio
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        [Description("Normal frame rate without audio")]
        NormalFrameRateWithoutAudio,

        /// <summary>
        /// High frame rate
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        [Description("High frame rate with audio")]
        HighFrameRateWithAudio,
    }

    /// <summary>
    /// The Description text for Remote is "Server", so display labels differ from member names.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ExportPostion : byte
    {
        [System.Runtime.Serialization.EnumMember]
        [Description("Server")]
        Remote, // 远程

        [System.Runtime.Serialization.EnumMember]
        [Description("Local")]
        Local, // 本地
    }
}

namespace Lib.Network.Udp
{
    /// <summary>
    /// Pack = 1 and the fixed ByValArray sizes give an 86-byte layout: 36 + 18 + 1 + 8 + 11 + 11 +
    /// 1. ProductID takes one byte because it is a byte enum.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct Dog_LicesenInfo
    {
        /// <summary>
        /// Each array is marshalled inline at its SizeConst length rather than as a reference.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] license;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 18)]
        public byte[] macAddress;
        public ProductID productID;
        public ulong options;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] dateInString;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public byte[] dateOutString;
        public byte isValid;
    }
}

namespace Lib.Network
{
    [System.Runtime.Serialization.DataContract]
    public enum ImportType : int
    {
        [System.Runtime.Serialization.EnumMember]
        Clip = 0,

        [System.Runtime.Serialization.EnumMember]
        TimeLapse,

        /// <summary>
        /// Max follows the real kinds, with value 2.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Max,
    }
    [System.Runtime.Serialization.DataContract]
    public enum ImportStatus : int
    {
        [System.Runtime.Serialization.EnumMember]
        ImportSuccess,
        [System.Runtime.Serialization.EnumMember]
        Importing,
        [System.Runtime.Serialization.EnumMember]
        ImportCancel,
        [System.Runtime.Serialization.EnumMember]
        ImportFail,
        [System.Runtime.Serialization.EnumMember]
        ImportFail_wrongFrameRate,
        [System.Runtime.Serialization.EnumMember]
        ImportFail_wrongHeightAndWidth,
        [System.Runtime.Serialization.EnumMember]
        ImportFail_NoVideo,
        /// <summary>
        /// Shares value 3 with ImportFail, so the two cannot be told apart once stored as a number.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ImportFail_ProtectFailed = ImportFail,
    }

    /// <summary>
    /// Values are 0 to 2 by position.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum TransferStatus : int
    {
        [System.Runtime.Serialization.EnumMember]
        Transfering,
        [System.Runtime.Serialization.EnumMember]
        Finished,
        [System.Runtime.Serialization.EnumMember]
        Error,
    }
}
