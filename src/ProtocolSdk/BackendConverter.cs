namespace Backend.Network.ProtocolSdk
{
    /// <summary>
    /// One notification item: the key it was sent under and its payload bytes.
    /// </summary>
    public interface IBackendNotification
    {
        BroadcastInfoKey Key { get; }

        byte[] Payload { get; }
    }

    /// <summary>
    /// Decodes a notification block: a ushort item count, then per item a ushort key, an int32
    /// length and that many payload bytes.
    /// </summary>
    public static class BackendConverter
    {
        private sealed class Notification : IBackendNotification
        {
            public BroadcastInfoKey Key { get; set; }

            public byte[] Payload { get; set; }
        }

        private static readonly Dictionary<BroadcastInfoKey, Notification> _cache = new Dictionary<BroadcastInfoKey, Notification>();

        /// <summary>
        /// Returns a new object per item and moves offset past the last one.
        /// </summary>
        public static List<IBackendNotification> Decode(byte[] buffer, ref int offset)
        {
            return Decode(buffer, ref offset, false);
        }

        /// <summary>
        /// Same as Decode, but hands out one object per key, refilled on every call.
        /// </summary>
        public static List<IBackendNotification> DecodeUseCache(byte[] buffer, ref int offset)
        {
            return Decode(buffer, ref offset, true);
        }

        public static void ClearCache()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        private static List<IBackendNotification> Decode(byte[] buffer, ref int offset, bool useCache)
        {
            int count = BitConverter.ToUInt16(buffer, offset);
            offset += 2;
            var result = new List<IBackendNotification>(count);
            for (int i = 0; i < count; i++)
            {
                var key = (BroadcastInfoKey)BitConverter.ToUInt16(buffer, offset);
                offset += 2;
                var length = BitConverter.ToInt32(buffer, offset);
                offset += 4;
                if ((uint)length > (uint)(buffer.Length - offset))
                    throw new ArgumentOutOfRangeException(nameof(buffer));

                Notification item;
                if (useCache)
                {
                    lock (_cache)
                    {
                        if (!_cache.TryGetValue(key, out item))
                        {
                            item = new Notification { Key = key };
                            _cache.Add(key, item);
                        }
                    }
                }
                else
                {
                    item = new Notification { Key = key };
                }

                if (item.Payload == null || item.Payload.Length != length)
                    item.Payload = new byte[length];
                Buffer.BlockCopy(buffer, offset, item.Payload, 0, length);
                offset += length;
                result.Add(item);
            }
            return result;
        }
    }
}
