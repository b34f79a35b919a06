/*
 * Tags which transport delivered a notification; TcpReceive always passes TCP.
 */
namespace Lib.Network
{
    public enum BroadCastType
    {
        TCPAndUDP = 0,
        TCP = 1,
        UDP = 2,
    }
}
