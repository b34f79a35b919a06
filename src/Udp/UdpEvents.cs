/*
 * Callback signature for a watchdog reply, carrying the sender IP and the reply kind.
 */
namespace Lib.Network.Udp
{
    public delegate void InfoWachDogDelegate(string ip, InfoWachDog notification, ReturnTypeEnum returnType);
}
