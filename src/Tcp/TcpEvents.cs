/*
 * Callback signatures: ReceivedDelegate delivers a decoded notification list with sender IP and
 * transport, and InfoControlerDelegate delivers one CallBackBase per IP.
 */
using Backend.Network.ProtocolSdk;
using Lib.Network.Udp;
using System.Collections.Generic;

namespace Lib.Network.Tcp

{

    public delegate void ReceivedDelegate(string remoteIp, List<IBackendNotification> notification, BroadCastType type);


    public delegate void InfoControlerDelegate(string ip, CallBackBase notification);
}
