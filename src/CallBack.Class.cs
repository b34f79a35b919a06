/*
 * Decodes binary result messages into DataContract objects, one subclass per result type. Each
 * Decode takes the buffer and a start offset, reads fields in a fixed wire order with BitConverter
 * (host byte order), and returns the offset just past what it consumed so a caller can continue
 * from there. Most subclasses call base.Decode first to take the type byte and result byte; others
 * read their own header. Variable-length ids and strings are length-prefixed. Several decoders
 * read a Guid only when its length is 16, but the offset always moves by the stated length. The
 * KnownType list lets DataContract serialization handle subclasses through the base type.
 */
using System.Runtime.Serialization;
using System.Text;

using Backend.Network.ProtocolSdk;

using Lib.Framework;

namespace Lib.Network
{
    // base

    [DataContract]
    [KnownType(typeof(CallBack_CreateProtection))]
    [KnownType(typeof(CallBack_DeleteAllProtection))]
    [KnownType(typeof(CallBack_DeleteProtection))]
    [KnownType(typeof(CallBack_ExportClipStatus))]
    [KnownType(typeof(CallBack_ImportProgress))]
    [KnownType(typeof(CallBack_SerializeProtection))]
    [KnownType(typeof(CallBack_Thumbnail))]
    [KnownType(typeof(CallBack_Transfer))]
    [KnownType(typeof(CallBack_CustomInfo))]
    [KnownType(typeof(CallBack_StartImportTGA))]
    [KnownType(typeof(CallBack_ImportTGAFile))]
    [KnownType(typeof(CallBack_StopImportTGA))]
    [KnownType(typeof(CallBack_E2EDelayTestPatternResult))]
    [KnownType(typeof(CallBack_GetTimeIDResult))]
    public class CallBackBase
    {
        /// <summary>
        /// First byte of every message; CallBackConverter peeks at it to pick the subclass, and
        /// each decoder reads it again.
        /// </summary>
        [DataMember]
        public ResultEventTypeEnum ResultEventType { get; set; }

        /// <summary>
        /// Never read by base.Decode; each subclass reads it from a length-prefixed field, usually
        /// at the end of the message.
        /// </summary>
        [DataMember]
        public Guid CommandId { get; set; }

        [DataMember]
        public bool CommandResult { get; set; }

        /// <summary>
        /// Reads exactly two bytes, so a call at offset 10 returns 12; any nonzero second byte
        /// makes CommandResult true.
        /// </summary>
        internal virtual int Decode(byte[] buffer, int offset)
        {
            ResultEventType = (ResultEventTypeEnum)buffer[offset]; ++offset;
            CommandResult = buffer[offset] != 0; ++offset;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_E2EDelayTestPatternResult : CallBackBase
    {
        [DataMember]
        public bool Status { get; set; }

        [DataMember]
        public float VideoDelay { get; set; }

        [DataMember]
        public float AudioDelay { get; set; }

        /// <summary>
        /// Skips base.Decode, so the byte after the type goes to Status rather than CommandResult;
        /// Status is true only for the value 1, not for any nonzero value.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            this.ResultEventType = (ResultEventTypeEnum)buffer[offset]; ++offset;
            Status = buffer[offset] == 1; ++offset;
            // Each float is four bytes in host byte order.
            VideoDelay = BitConverter.ToSingle(buffer, offset); offset += 4;
            AudioDelay = BitConverter.ToSingle(buffer, offset); offset += 4;

            // cmd ID
            var cmdIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            // The Guid is read whatever the prefix says, and the offset then moves by that prefix.
            CommandId = buffer.ToGuid(offset); offset += (int)cmdIdLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_GetTimeIDResult : CallBackBase
    {
        [DataMember]
        public CamID CamId { get; set; }

        [DataMember]
        public ulong TimeID { get; set; }

        /// <summary>
        /// Starting at 0: header 2 bytes, CamId to 6, TimeID to 14, length to 18, Guid at 18, and a
        /// 16 prefix returns 34.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            CamId = (CamID)BitConverter.ToUInt32(buffer, offset); offset += 4;
            TimeID = BitConverter.ToUInt64(buffer, offset); offset += 8;

            var commandidLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            CommandId = buffer.ToGuid(offset); offset += commandidLen;

            return offset;
        }
    }

    // Protection

    [DataContract]
    public class CallBack_CreateProtection : CallBackBase
    {
        [DataMember]
        public TrainTypeEnum TrainType { get; set; }

        [DataMember]
        public CamID CamID { get; set; }

        /// <summary>
        /// Which id field is filled depends on the wire length; when the length is 0 neither field
        /// is written by Decode.
        /// </summary>
        [DataMember]
        public Guid ProtectiontId { get; set; } = Guid.Empty;

        [DataMember]
        public string ProtectiontIdSecond { get; set; } = "";

        [DataMember]
        public ulong FrameIn { get; set; }

        [DataMember]
        public ulong FrameOut { get; set; }

        /// <summary>
        /// Initialized here because Decode fills this instance in place rather than creating a new
        /// one.
        /// </summary>
        [DataMember]
        public ProtectionDate Date { get; set; } = new ProtectionDate();

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public Datas.TimeCode TimeCodeIn { get; set; } = new Datas.TimeCode();

        [DataMember]
        public Datas.TimeCode TimeCodeOut { get; set; } = new Datas.TimeCode();

        /// <summary>
        /// The layout is the header, two 4-byte values, two 8-byte frames, the length-prefixed id,
        /// the date, a fixed 256-byte name, two timecodes, and the command id last.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            TrainType = (TrainTypeEnum)BitConverter.ToUInt32(buffer, offset); offset += 4;
            CamID = (CamID)BitConverter.ToUInt32(buffer, offset); offset += 4;
            FrameIn = BitConverter.ToUInt64(buffer, offset); offset += 8;
            FrameOut = BitConverter.ToUInt64(buffer, offset); offset += 8;
            var prtIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            // With a prefix of 16 the bytes become a Guid; with 12, a 12-byte ASCII string goes to
            // ProtectiontIdSecond; with 0, nothing is read.
            if (prtIdLen == 16)
                ProtectiontId = buffer.ToGuid(offset);
            else if (prtIdLen != 0)
                ProtectiontIdSecond = buffer.BytesToString(offset, (int)prtIdLen, Encoding.ASCII);
            offset += (int)prtIdLen;

            offset = Date.Decode(buffer, offset);

            // The name field is fixed at 256 bytes on the wire, so the offset moves by 256
            // whatever the text length.
            Name = buffer.BytesToString(offset, 256, Encoding.ASCII);
            offset += 256;

            // TimeCodeIn and TimeCodeOut are decoded in place into the instances created by the
            // property initializers.
            offset = TimeCodeIn.Decode(buffer, offset);
            offset = TimeCodeOut.Decode(buffer, offset);

            // cmd ID
            var cmdIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            CommandId = buffer.ToGuid(offset); offset += (int)cmdIdLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_DeleteAllProtection : CallBackBase
    {
        /// <summary>
        /// After the header the message carries only the command id; a prefix other than 16 is
        /// skipped without being read.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            var cmdIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            if (cmdIdLen == 16)
            {
                CommandId = buffer.ToGuid(offset);
            }
            offset += (int)cmdIdLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_StartImportTGA : CallBackBase
    {
        [DataMember]
        public Guid IngestId { get; set; }

        [DataMember]
        public TrainTypeEnum TrainType { get; set; }

        [DataMember]
        public int TrainId { get; set; }

        [DataMember]
        public int SourceMedia { get; set; }

        /// <summary>
        /// Both lengths come before the fixed fields, and the data they size comes after them;
        /// IngestId is read as a Guid whatever idLen is.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            int idLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            int cmdidLen = BitConverter.ToInt32(buffer, offset); offset += 4;

            TrainType = (TrainTypeEnum)BitConverter.ToInt32(buffer, offset); offset += 4;
            TrainId = BitConverter.ToInt32(buffer, offset); offset += 4;
            SourceMedia = BitConverter.ToInt32(buffer, offset); offset += 4;

            IngestId = buffer.ToGuid(offset); offset += idLen;

            // cmd id
            CommandId = buffer.ToGuid(offset); offset += cmdidLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_ImportTGAFile : CallBackBase
    {
        [DataMember]
        public Guid IngestId { get; set; }

        [DataMember]
        public string TgaId { get; set; }

        /// <summary>
        /// Three lengths precede the variable data. TgaId is UTF-16, so its length is in bytes: a
        /// 24-byte field holds 12 characters.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            int idLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            int tgaidLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            int payloadLen = BitConverter.ToInt32(buffer, offset); offset += 4;

            IngestId = buffer.ToGuid(offset); offset += idLen;
            TgaId = buffer.BytesToString(offset, tgaidLen, Encoding.Unicode); offset += tgaidLen;

            // cmdid
            CommandId = buffer.ToGuid(offset); offset += payloadLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_StopImportTGA : CallBackBase
    {
        [DataMember]
        public Guid IngestId { get; set; }

        [DataMember]
        public int TrainId { get; set; }

        [DataMember]
        public int SourceMedia { get; set; }

        [DataMember]
        public long FrameIn { get; set; }

        [DataMember]
        public long FrameOut { get; set; }

        [DataMember]
        public TrainTypeEnum TrainType { get; set; }

        /// <summary>
        /// The fixed part is 38 bytes: header 2, two lengths 8, three ints 12, two frames 16; the
        /// two ids follow.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            // Read unsigned and cast to int only when the offset advances.
            uint idLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            int cmdidLen = BitConverter.ToInt32(buffer, offset); offset += 4;

            TrainType = (TrainTypeEnum)BitConverter.ToInt32(buffer, offset); offset += 4;
            TrainId = BitConverter.ToInt32(buffer, offset); offset += 4;
            SourceMedia = BitConverter.ToInt32(buffer, offset); offset += 4;
            FrameIn = BitConverter.ToInt64(buffer, offset); offset += 8;
            FrameOut = BitConverter.ToInt64(buffer, offset); offset += 8;

            IngestId = buffer.ToGuid(offset); offset += (int)idLen;

            // cmd id
            CommandId = buffer.ToGuid(offset); offset += cmdidLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_DeleteProtection : CallBackBase
    {
        [DataMember]
        public Guid ProtectiontId { get; set; } = Guid.Empty;

        /// <summary>
        /// Both ids are decoded only at length 16, yet the offset moves by each prefix, so a
        /// message stays aligned even when an id is skipped.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            uint prtIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            if (prtIdLen == 16)
            {
                ProtectiontId = buffer.ToGuid(offset);
            }
            offset += (int)prtIdLen;

            // cmd ID
            var cmdIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            if (cmdIdLen == 16)
            {
                CommandId = buffer.ToGuid(offset);
            }
            offset += (int)cmdIdLen;
            return offset;
        }
    }

    [DataContract]
    public class CallBack_ExportClipStatus : CallBackBase
    {
        [DataMember]
        public CamID CamId { get; set; }

        [DataMember]
        public ExportStatusType StatusType { get; set; }

        [DataMember]
        public NetDriverEnum NetDriver { get; set; }

        [DataMember]
        public FileTypeEnum Filetype { get; set; }

        [DataMember]
        public ExportPostion ExportPostion { get; set; }

        [DataMember]
        public ulong StartFrameId { get; set; }

        [DataMember]
        public ulong CurrentFrameId { get; set; }

        [DataMember]
        public ulong StopFrameId { get; set; }

        [DataMember]
        public int AudioMask { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }

        [DataMember]
        public Guid TaskGuid { get; set; }

        [DataMember]
        public float Progress { get; set; }

        /// <summary>
        /// No result byte here: CamId directly follows the type. Up to and including the four
        /// lengths, the fixed part takes 57 bytes before the path text.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            this.ResultEventType = (ResultEventTypeEnum)buffer[offset]; ++offset;
            this.CamId = (CamID)BitConverter.ToUInt32(buffer, offset); offset += 4;
            try
            {
                this.Filetype = (FileTypeEnum)buffer[offset];
            }
            catch (Exception)
            {
                // Filetype 알수 없음
            }
            // The one-byte field is consumed outside the try, so the offset advances the same way
            // either way.
            offset++;

            AudioMask = BitConverter.ToInt32(buffer, offset); offset += 4;
            try
            {
                NetDriver = (NetDriverEnum)(buffer[offset]);
            }
            catch (Exception)
            {
                // NetDriver 알수 없음
            }
            offset++;
            StatusType = (ExportStatusType)buffer[offset]; offset++;
            this.ExportPostion = (ExportPostion)buffer[offset]; offset++;
            this.Progress = BitConverter.ToSingle(buffer, offset); offset += 4;
            // The wire order is Start, Stop, Current, which differs from the property order.
            StartFrameId = BitConverter.ToUInt64(buffer, offset); offset += 8;
            StopFrameId = BitConverter.ToUInt64(buffer, offset); offset += 8;
            CurrentFrameId = BitConverter.ToUInt64(buffer, offset); offset += 8;

            // All four lengths come first; the data then follows in the same order: path, error,
            // task id, command id.
            var pathLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            var errMessageLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            var taskidLen = BitConverter.ToInt32(buffer, offset); offset += 4;
            var commandidLen = BitConverter.ToInt32(buffer, offset); offset += 4;

            // Both strings are UTF-16, with lengths given in bytes.
            this.Path = buffer.BytesToString(offset, pathLen, Encoding.Unicode);
            offset += pathLen;
            this.ErrorMessage = buffer.BytesToString(offset, errMessageLen, Encoding.Unicode);
            offset += errMessageLen;


            // TaskGuid is set only for a 16-byte id; otherwise it keeps its current value.
            if (taskidLen == 16)
            {
                TaskGuid = buffer.ToGuid(offset);
            }

            offset += taskidLen;


            if (commandidLen == 16)
            {
                CommandId = buffer.ToGuid(offset);

            }
            offset += commandidLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_ImportProgress : CallBackBase
    {
        [DataMember]
        public CnlID CnlId { get; set; }

        [DataMember]
        public ImportType ImportType { get; set; }

        [DataMember]
        public ImportStatus ImportStatus { get; set; }

        [DataMember]
        public Datas.TimeCode TimeCodeIn { get; set; }

        [DataMember]
        public Datas.TimeCode TimeCodeOut { get; set; }

        [DataMember]
        public ulong ImportProcessedFrame { get; set; }

        [DataMember]
        public ulong ImportTotalFrame { get; set; }

        [DataMember]
        public ulong TrainIn { get; set; }

        [DataMember]
        public ulong TrainOut { get; set; }

        /// <summary>
        /// No result byte: CnlId follows the type. The total frame count precedes the processed
        /// count on the wire, and fresh TimeCode objects are created on each decode.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            ResultEventType = (ResultEventTypeEnum)buffer[offset]; ++offset;

            CnlId = (CnlID)BitConverter.ToInt32(buffer, offset); offset += 4;
            this.ImportType = (ImportType)BitConverter.ToInt32(buffer, offset); offset += 4;
            this.ImportStatus = (ImportStatus)BitConverter.ToInt32(buffer, offset); offset += 4;
            ImportTotalFrame = BitConverter.ToUInt64(buffer, offset); offset += 8;
            ImportProcessedFrame = BitConverter.ToUInt64(buffer, offset); offset += 8;
            TimeCodeIn = new Datas.TimeCode();
            offset = TimeCodeIn.Decode(buffer, offset);
            TimeCodeOut = new Datas.TimeCode();
            offset = TimeCodeOut.Decode(buffer, offset);
            TrainIn = BitConverter.ToUInt64(buffer, offset); offset += 8;
            TrainOut = BitConverter.ToUInt64(buffer, offset); offset += 8;

            // cmd ID
            var cmdIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            if (cmdIdLen == 16)
            {
                CommandId = buffer.ToGuid(offset);
            }
            offset += (int)cmdIdLen;

            return offset;
        }
    }

    [DataContract]
    public class CallBack_SerializeProtection : CallBackBase
    {
        [DataMember]
        public ProtectionItem[] ProtectionItems { get; set; }

        [DataMember]
        public uint ProtectionCount { get; private set; }

        /// <summary>
        /// Here the command id comes before the list, whereas most other messages end with it.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            offset = base.Decode(buffer, offset);
            uint cmdIdLen = BitConverter.ToUInt32(buffer, offset); offset += 4;
            if (cmdIdLen == 16)
            {
                CommandId = buffer.ToGuid(offset);
            }
            offset += (int)cmdIdLen;

            ProtectionCount = BitConverter.ToUInt32(buffer, offset); offset += 4;
            // Caps the count by the bytes left: with a 100-byte buffer and offset 30, a count of
            // 80 throws, while a count of 5 passes.
            if (ProtectionCount > (uint)(buffer.Length - offset))
            {
                throw new InvalidDataException($"Protection count {ProtectionCount} exceeds remaining buffer length.");
            }
            // The array is reallocated only when the count changes; otherwise existing items are
            // decoded in place.
            if (ProtectionItems == null || ProtectionItems.Length != (int)ProtectionCount)
            {
                ProtectionItems = new ProtectionItem[(int)ProtectionCount];
            }
            for (int i = 0; i < (int)ProtectionCount; i++)
            {
                // A null slot, such as in a new array, gets a fresh item; a filled slot is
                // overwritten by Decode.
                ProtectionItem pi = ProtectionItems[i] ?? new ProtectionItem();
                offset = pi.Decode(buffer, offset);
                ProtectionItems[i] = pi;
            }
            return offset;
        }
    }
}
