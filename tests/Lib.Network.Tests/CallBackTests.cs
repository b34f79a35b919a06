/*
 * Builds backend result frames by hand with a little-endian BinaryWriter and feeds them to
 * CallBackConverter.Decode and CallBack_CustomCameraName. Each test checks the decoded fields and
 * that the offset stops just before the StopMark footer. It then damages the buffer, by truncating
 * it or by overstating a count or length, and expects an exception.
 */
using System.Text;
using Backend.Network.ProtocolSdk;
using Lib.Network;

namespace Lib.Network.Tests
{
    public class CallBackTests
    {
        private const uint StopMark = 0x4F344449;

        // One protection record as the backend writes it, after the type and result bytes.
        private static void WriteProtection(BinaryWriter w, uint cam, ulong frameIn, ulong frameOut, Guid id, string name)
        {
            // One record is 323 bytes: 4 + 4 + 8 + 8, then a 4-byte length and 16 id bytes, 5
            // bytes and a 2-byte year, a 256-byte name, and two groups of 4 + 4 bytes.
            w.Write(7u);
            w.Write(cam);
            w.Write(frameIn);
            w.Write(frameOut);
            w.Write(16u);
            w.Write(id.ToByteArray());
            w.Write(new byte[] { 30, 20, 10, 13, 12 });
            w.Write((short)2026);
            var nameBytes = new byte[256];
            // The name is ASCII and zero-padded to 256 bytes. A name longer than 256 bytes makes
            // CopyTo throw.
            Encoding.ASCII.GetBytes(name).CopyTo(nameBytes, 0);
            w.Write(nameBytes);
            // The decode assertions find TimeCodeIn.Second 3 in the first four-byte group and
            // TimeCodeOut.Frame 8 in the second.
            w.Write(0); w.Write(new byte[] { 1, 2, 3, 4 });
            w.Write(0); w.Write(new byte[] { 5, 6, 7, 8 });
        }

        [Fact]
        public void CreateProtectionReplyDecodesToItsFieldsAndStopsOnTheFooter()
        {
            var id = Guid.NewGuid();
            var commandId = Guid.NewGuid();
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)ResultEventTypeEnum.ResultEvent_CreateProtection);
            // The result byte 1 comes back as CommandResult true.
            w.Write((byte)1);
            WriteProtection(w, 3, 100, 200, id, "goal");
            // For CreateProtection the length-prefixed command id follows the record.
            w.Write(16u);
            w.Write(commandId.ToByteArray());
            // The footer position is taken before the StopMark is written, so it marks where
            // decoding must stop.
            var footer = (int)stream.Length;
            w.Write(StopMark);
            var buffer = stream.ToArray();

            int offset = 0;
            var cb = Assert.IsType<CallBack_CreateProtection>(CallBackConverter.Decode(buffer, ref offset));

            // An equal offset means Decode consumed every content byte and left the StopMark
            // unread.
            Assert.Equal(footer, offset);
            Assert.True(cb.CommandResult);
            Assert.Equal(commandId, cb.CommandId);
            Assert.Equal(id, cb.ProtectiontId);
            Assert.Equal((CamID)3, cb.CamID);
            Assert.Equal(100ul, cb.FrameIn);
            Assert.Equal(200ul, cb.FrameOut);
            Assert.Equal("goal", cb.Name);
            Assert.Equal(2026, cb.Date.Year);
            Assert.Equal(12, cb.Date.Month);
            Assert.Equal(3, cb.TimeCodeIn.Second);
            Assert.Equal(8, cb.TimeCodeOut.Frame);

            // A frame cut inside the name is reported, not half decoded.
            var cut = buffer.Take(60).ToArray();
            offset = 0;
            // Type and result take 2 bytes and the name starts 51 bytes into the record, at 53.
            // Cutting at 60 stops 7 bytes into the name.
            Assert.Throws<OperationCanceledException>(() => CallBackConverter.Decode(cut, ref offset));
        }

        [Fact]
        public void ProtectionListWithTwoItemsDecodesBoth()
        {
            var ids = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write((byte)ResultEventTypeEnum.ResultEvent_ProtectionList);
            w.Write((byte)1);
            // In the list reply the command id comes before the count and the records, unlike
            // CreateProtection, where it follows the record.
            w.Write(16u);
            w.Write(Guid.NewGuid().ToByteArray());
            w.Write(2u);
            WriteProtection(w, 1, 10, 20, ids[0], "first");
            WriteProtection(w, 2, 30, 40, ids[1], "second");
            var footer = (int)stream.Length;
            w.Write(StopMark);
            var buffer = stream.ToArray();

            int offset = 0;
            var cb = Assert.IsType<CallBack_SerializeProtection>(CallBackConverter.Decode(buffer, ref offset));

            Assert.Equal(footer, offset);
            Assert.Equal(2u, cb.ProtectionCount);
            Assert.Equal(ids, cb.ProtectionItems.Select(p => p.ProtectiontId));
            Assert.Equal(new[] { "first", "second" }, cb.ProtectionItems.Select(p => p.Name));
            Assert.Equal(new ulong[] { 30, 40 }, new[] { cb.ProtectionItems[1].FrameIn, cb.ProtectionItems[1].FrameOut });
            Assert.Equal((CamID)2, cb.ProtectionItems[1].CamID);

            // A count larger than what follows is refused.
            buffer[22] = 0xFF;
            offset = 0;
            // 1 + 1 + 4 + 16 bytes precede the count, so byte 22 is its low byte. The count
            // becomes 255, and 255 records of 323 bytes far exceed the buffer.
            Assert.Throws<OperationCanceledException>(() => CallBackConverter.Decode(buffer, ref offset));
        }

        [Fact]
        public void CustomCameraNamesRoundTripAndAByteCountPastTheEndThrows()
        {
            var names = new List<KeyValuePair<CamID, string>>
            {
                new((CamID)1, "Cam1"),
                new((CamID)7, "Tribune Nord"),
            };
            var bytes = CallBack_CustomCameraName.Encode(names);

            Assert.Equal(names, CallBack_CustomCameraName.Decode(bytes));
            // A single "Cam1" record encodes to 16 bytes, and the list encoding begins with
            // exactly those bytes.
            Assert.Equal(CallBack_CustomCameraName.Encode((CamID)1, "Cam1"), bytes.Take(16).ToArray());

            // The first record says it holds more bytes than the buffer has.
            BitConverter.GetBytes(1000).CopyTo(bytes, 4);
            // Bytes 4 to 7 of the first record now read 1000 as an int32. Decode throws
            // ArgumentOutOfRangeException instead of returning a short name.
            Assert.Throws<ArgumentOutOfRangeException>(() => CallBack_CustomCameraName.Decode(bytes));
        }
    }
}
