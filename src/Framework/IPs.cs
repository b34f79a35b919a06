/*
 * Turns an address string into an IPAddress with IPAddress.Parse, which throws on null or
 * malformed text.
 */
using System.Net;

namespace Lib.Framework.IPs
{
    public static class IPExtension
    {
        public static IPAddress ToIpAddress(this string ipAddress)
        {
            return IPAddress.Parse(ipAddress);
        }
    }
}
