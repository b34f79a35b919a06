using System.Runtime.InteropServices;
using System.Text;

namespace Lib.Framework
{
    public static class Extension
    {
        /// <summary>
        /// Decodes count bytes from offset; trailing '\0' characters of a fixed-size field are
        /// removed.
        /// </summary>
        public static string BytesToString(this byte[] buffer, int offset, int count, Encoding encoding)
        {
            return encoding.GetString(buffer, offset, count).TrimEnd('\0');
        }

        public static byte[] StringToBytes(this string text, Encoding encoding)
        {
            return encoding.GetBytes(text);
        }

        /// <summary>
        /// Writes the encoded text into a fixed-size buffer, cut to the buffer's size.
        /// </summary>
        public static void StringToBytes(string text, byte[] destination, Encoding encoding)
        {
            var bytes = encoding.GetBytes(text);
            Buffer.BlockCopy(bytes, 0, destination, 0, Math.Min(bytes.Length, destination.Length));
        }

        public static Guid ToGuid(this byte[] buffer, int offset)
        {
            return new Guid(new ReadOnlySpan<byte>(buffer, offset, 16));
        }

        /// <summary>
        /// The marshalled bytes of a packed struct, in field order.
        /// </summary>
        public static byte[] StructToBytes<T>(this T value) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var bytes = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, ptr, false);
                Marshal.Copy(ptr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return bytes;
        }

        public static byte[] ToCopy(this byte[] buffer, int index, int length)
        {
            var copy = new byte[length];
            Buffer.BlockCopy(buffer, index, copy, 0, length);
            return copy;
        }

        public static string Trim0(this string text)
        {
            return text?.TrimEnd('\0');
        }

        public static void Apply<T>(this T value, Action<T> action)
        {
            action(value);
        }
    }
}
