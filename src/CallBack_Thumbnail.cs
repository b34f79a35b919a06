/*
 * Fills a thumbnail callback from a byte buffer: a result type byte, a 4-byte channel id, a result
 * flag byte, a thumbnail type byte and an 8-byte frame number. Two lengths follow, then the bodies
 * they size: ASCII command-id text parsed as a GUID, then the JPEG bytes. The return value is the
 * offset after the JPEG, so the caller can keep reading.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Framework;

namespace Lib.Network
{
    [DataContract]
    public class CallBack_Thumbnail : CallBackBase
    {
        [DataMember] public CnlID CnlId { get; set; }
        [DataMember] public ThumbnailType ThumbnailType { get; set; }
        [DataMember] public ulong Frame { get; set; }
        [DataMember] public byte[] JpegData { get; set; }

        internal override int Decode(byte[] buffer, int offset)
        {
            ResultEventType = (ResultEventTypeEnum)buffer[offset];
            offset += 1;
            CnlId = (CnlID)BitConverter.ToInt32(buffer, offset);
            offset += 4;
            CommandResult = buffer[offset] != 0;
            offset += 1;
            ThumbnailType = (ThumbnailType)buffer[offset++];
            Frame = BitConverter.ToUInt64(buffer, offset);
            offset += 8;
            var count = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            var jpegByteCount = BitConverter.ToUInt32(buffer, offset);
            offset += 4;
            if ((uint)count > (uint)(buffer.Length - offset))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            // jpegByteCount is already unsigned, and it passes only if it fits in the bytes left
            // after the id text, so the int casts below stay non-negative.
            if (jpegByteCount > (uint)(buffer.Length - offset - count))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            CommandId = Guid.Parse(Extension.BytesToString(buffer, offset, count, Encoding.ASCII));
            offset += count;
            JpegData = new byte[jpegByteCount];
            Buffer.BlockCopy(buffer, offset, JpegData, 0, (int)jpegByteCount);
            offset += (int)jpegByteCount;
            return offset;
        }
    }
}
