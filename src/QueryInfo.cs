/*
 * Decodes protection entries by reading fixed fields in order and returning the offset after the
 * last one, so entries can be read back to back. ProtectionItem reads its own numeric fields and
 * then passes the same buffer and offset to its ProtectionDate and two TimeCode objects. The
 * property initializers create those objects, which lets Decode fill them in place.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Framework;

namespace Lib.Network
{
    [DataContract]
    public class ProtectionItem
    {

        [DataMember] public Guid ProtectiontId { get; set; } = Guid.Empty;
        [DataMember] public ProtectionDate Date { get; set; } = new ProtectionDate();
        [DataMember] public TrainTypeEnum TrainType { get; set; }
        [DataMember] public CamID CamID { get; set; }
        [DataMember] public Datas.TimeCode TimeCodeIn { get; set; } = new Datas.TimeCode();
        [DataMember] public Datas.TimeCode TimeCodeOut { get; set; } = new Datas.TimeCode();
        [DataMember] public ulong FrameIn { get; set; }
        [DataMember] public ulong FrameOut { get; set; }
        [DataMember] public string Name { get; set; }

        internal int Decode(byte[] buffer, int offset)
        {
            TrainType = (TrainTypeEnum)BitConverter.ToUInt32(buffer, offset);
            offset += 4;

            CamID = (CamID)BitConverter.ToUInt32(buffer, offset);
            offset += 4;

            FrameIn = BitConverter.ToUInt64(buffer, offset);
            offset += 8;
            FrameOut = BitConverter.ToUInt64(buffer, offset);
            offset += 8;

            // The id is length-prefixed: a 16-byte id becomes the GUID, and any other length is
            // skipped and leaves ProtectiontId as it was. With a 16-byte id, the fields before
            // Date take 4 + 4 + 8 + 8 + 4 + 16 = 44 bytes.
            var prtIdLen = BitConverter.ToUInt32(buffer, offset);
            offset += 4;
            if (prtIdLen == 16) ProtectiontId = buffer.ToGuid(offset);
            offset += (int)prtIdLen;

            offset = Date.Decode(buffer, offset);

            // The name is a fixed 256-byte field, so offset moves by 256 whatever the length of
            // the text.
            Name = Extension.BytesToString(buffer, offset, 256, Encoding.ASCII);
            offset += 256;

            offset = TimeCodeIn.Decode(buffer, offset);
            offset = TimeCodeOut.Decode(buffer, offset);

            return offset;
        }           


    }

    [DataContract]
    public class ProtectionDate
    {
        [DataMember] public byte Second { get; set; }
        [DataMember] public byte Minute { get; set; }
        [DataMember] public byte Hour { get; set; }
        [DataMember] public byte Day { get; set; }
        [DataMember] public byte Month { get; set; }
        [DataMember] public short Year { get; set; }

        /// <summary>
        /// Reads five single bytes and a 2-byte year, 7 bytes in all.
        /// </summary>
        internal int Decode(byte[] buffer, int offset)
        {
            Second = buffer[offset];
            offset++;
            Minute = buffer[offset];
            offset++;
            Hour = buffer[offset];
            offset++;
            Day = buffer[offset];
            offset++;
            Month = buffer[offset];
            offset++;
            Year = BitConverter.ToInt16(buffer, offset);
            offset += 2;
            return offset;
        }
    }
}
