/*
 * Decodes a transfer callback made of a result type byte, a 4-byte camera id, a status flag byte,
 * then a 4-byte length and that many ASCII bytes for the ingest id, and returns the offset just
 * past it.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Lib.Framework;
using Lib.Log;
using Backend.Network.ProtocolSdk;
using Lib.Serialize;

namespace Lib.Network
{
    [DataContract]
    public class CallBack_Transfer : CallBackBase
    {
        [DataMember] public CamID CamID { get; set; }
        [DataMember] public TransferStatus TransferStatus { get; set; }
        [DataMember] public string IngestId { get; set; }
        [DataMember] public string FileName { get; set; }

        internal override int Decode(byte[] buffer, int offset)
        {
            ResultEventType = (ResultEventTypeEnum)buffer[offset];
            offset += 1;
            CamID = (CamID)BitConverter.ToUInt32(buffer, offset);
            offset += 4;
            
            // Any nonzero flag marks the transfer as finished; a zero flag marks it as failed.
            TransferStatus = buffer[offset] > 0 ? Network.TransferStatus.Finished : Network.TransferStatus.Error;
            offset++;

            var ilen = BitConverter.ToInt32(buffer, offset);
            offset += 4;
            // A negative length becomes a large uint and fails here, just like one longer than the
            // bytes left.
            if ((uint)ilen > (uint)(buffer.Length - offset))
                throw new ArgumentOutOfRangeException(nameof(buffer));
            IngestId = Lib.Framework.Extension.BytesToString(buffer, offset, ilen, Encoding.ASCII);
            offset += ilen;
            return offset;
        }
    }
}
