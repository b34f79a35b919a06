namespace Lib.NetworkEngine
{
    /// <summary>
    /// One slot of a receive ring: the bytes of one frame or datagram and where they stand.
    /// </summary>
    public class BufferData
    {
        public byte[] Buffer { get; set; }

        /// <summary>
        /// Bytes of the frame that are valid in Buffer.
        /// </summary>
        public int RealLength { get; set; }

        /// <summary>
        /// Length the sender announced in its header.
        /// </summary>
        public int ShouldLength { get; set; }

        /// <summary>
        /// Index of the ring slot.
        /// </summary>
        public int Index { get; set; }

        public int Offset { get; set; }

        public string RemoteIp { get; set; }

        /// <summary>
        /// A ring of empty slots, numbered in order; each buffer grows to the largest frame it holds.
        /// </summary>
        internal static BufferData[] CreateRing(int size)
        {
            return Enumerable.Range(0, size).Select(i => new BufferData { Index = i, Buffer = Array.Empty<byte>() }).ToArray();
        }
    }
}
