/*
 * Decodes two kinds of payload from byte buffers: a custom callback that fills Key, Value and Tag
 * from length-prefixed fields, and a list of camera-name records that can also be encoded back
 * into the same layout. Lengths are 32-bit integers in BitConverter's machine byte order. Each
 * length is checked against the bytes left before it is used, so one that would run past the end
 * throws ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Framework;

namespace Lib.Network
{
    [System.Runtime.Serialization.DataContract]
    public class CallBack_CustomInfo : CallBackBase
    {
        [System.Runtime.Serialization.DataMember] public string Key { get; set; }
        [System.Runtime.Serialization.DataMember] public byte[] Value { get; set; }
        [System.Runtime.Serialization.DataMember] public string Tag { get; set; }

        /// <summary>
        /// Reads the result type byte and skips one byte. It then reads the key and value lengths
        /// together before either body, so the value bytes follow the key directly and the tag
        /// length comes only after the value. Returns the offset just past the tag so the caller
        /// can keep parsing.
        /// </summary>
        internal override int Decode(byte[] buffer, int offset)
        {
            ResultEventType = (ResultEventTypeEnum)buffer[offset];
            offset += 1;
            offset += 1;
            var keyByteCount = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            var valueByteCount = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            // Casting to uint turns a negative length into a huge value, so -1 becomes 4294967295
            // and fails this check, just as a too-long length does.
            if ((uint)keyByteCount > (uint)(buffer.Length - offset))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            // Subtracting keyByteCount cannot go negative here because the check above already
            // proved the key fits.
            if ((uint)valueByteCount > (uint)(buffer.Length - offset - keyByteCount))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            Key = Extension.BytesToString(buffer, offset, keyByteCount, Encoding.ASCII);
            offset += keyByteCount;
            Value = new byte[valueByteCount];
            Buffer.BlockCopy(buffer, offset, Value, 0, valueByteCount);
            offset += valueByteCount;
            var tagByteCount = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            if ((uint)tagByteCount > (uint)(buffer.Length - offset))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            Tag = Extension.BytesToString(buffer, offset, tagByteCount, Encoding.ASCII);
            offset += tagByteCount;
            return offset;
        }
    }

    public class CallBack_CustomCameraName
    {
        /// <summary>
        /// Reads records of a 4-byte camera id, a 4-byte byte count and that many UTF-16 bytes
        /// until at most one byte remains; an empty buffer yields an empty list.
        /// </summary>
        public static List<KeyValuePair<CamID, string>> Decode(byte[] buffer)
        {
            List<KeyValuePair<CamID, string>> result = new List<KeyValuePair<CamID, string>>();
            var offset = 0;
            while (offset < buffer.Length - 1)
            {
                var camId = (CamID)BitConverter.ToUInt32(buffer, offset);
                offset += 4;
                var strByteCount = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                if ((uint)strByteCount > (uint)(buffer.Length - offset))
                    throw new ArgumentOutOfRangeException(nameof(buffer));
                var str = Extension.BytesToString(buffer, offset, strByteCount, Encoding.Unicode);
                offset += strByteCount;
                result.Add(new KeyValuePair<CamID, string>(camId, str));
            }
            return result;
        }

        /// <summary>
        /// Writes the layout Decode reads, one record per pair in list order; a name of 4 bytes
        /// gives 4 + 4 + 4 = 12 bytes.
        /// </summary>
        public static byte[] Encode(List<KeyValuePair<CamID, string>> camNames)
        {
            List<byte> bytes = new List<byte>();

            foreach (var camName in camNames)
            {
                bytes.AddRange(BitConverter.GetBytes((uint)camName.Key));
                var strBytes = camName.Value.StringToBytes(Encoding.Unicode);
                bytes.AddRange(BitConverter.GetBytes(strBytes.Length));
                bytes.AddRange(strBytes);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Gives the same bytes as the list overload called with this single pair.
        /// </summary>
        public static byte[] Encode(CamID camId, string name)
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(BitConverter.GetBytes((uint)camId));
            var strBytes = name.StringToBytes(Encoding.Unicode);
            bytes.AddRange(BitConverter.GetBytes(strBytes.Length));
            bytes.AddRange(strBytes);

            return bytes.ToArray();

        }
    }
}
