// Example: drives a backend (or the stand-in in stubs/Backend) through Lib.Network.
// Usage: dotnet run --project example -- [ip] [udpNotificationPort] [watchDogLocalPort]
using Backend.Network.ProtocolSdk;
using Lib.Network;
using Lib.Network.Tcp;
using Lib.Network.Udp;

// A port argument that is not a whole number makes int.Parse throw, so the program stops before
// anything connects.
var ip = args.Length > 0 ? args[0] : "127.0.0.1";
var udpPort = args.Length > 1 ? int.Parse(args[1]) : 28200;
var watchDogPort = args.Length > 2 ? int.Parse(args[2]) : 28101;

void WaitFor(Func<bool> condition, string what)
{
    // The condition is polled every 20 ms for up to 10 s and checked once more after the loop, so
    // a condition met right at the deadline still prints ok. A timeout only prints a line; the
    // program still goes on to the next step.
    var until = DateTime.Now.AddSeconds(10);
    while (!condition() && DateTime.Now < until) Thread.Sleep(20);
    Console.WriteLine(condition() ? $"ok: {what}" : $"timed out: {what}");
}

// Notifications: Timecode over TCP, PlayerStatus over UDP to udpPort.
var notifications = new Dictionary<BroadCastType, int>();
var broadcast = new BroadcastClient(ip, 40, udpPort, BroadCastType.TCPAndUDP, 1024, 100, 100, 50);
broadcast.UpdateBroadcastInfoKey(new[] { BroadcastInfoKey.Timecode }, new[] { BroadcastInfoKey.PlayerStatus });
broadcast.Init((remoteIp, items, type) =>
{
    // Notifications arrive on receiving threads, while the WaitFor below reads the same dictionary
    // on the main thread, so both sides lock it.
    lock (notifications)
    {
        // GetValueOrDefault gives 0 for a transport not seen yet, so the first notification over
        // it stores 1.
        notifications[type] = notifications.GetValueOrDefault(type) + 1;
        // Only the first two notifications per transport are printed. Each payload's first 8 bytes
        // are read as a frame number in this machine's byte order.
        if (notifications[type] <= 2)
            Console.WriteLine($"notification over {type}: " + string.Join(", ", items.Select(i => $"{i.Key}=frame {BitConverter.ToUInt64(i.Payload)}")));
    }
}, (remoteIp, connected) => Console.WriteLine($"playback {remoteIp} connected: {connected}"));
// The wait ends once two distinct transport types have each delivered at least one notification.
WaitFor(() => { lock (notifications) return notifications.Count == 2; }, "notifications over TCP and UDP");

var callbacks = new List<CallBackBase>();
// Metadata, ingest and export all report through this one method. The list is locked because
// WaitFor scans it from the main thread.
void OnCallBack(string remoteIp, CallBackBase cb)
{
    Console.WriteLine($"callback {cb.GetType().Name} {cb.ResultEventType} result {cb.CommandResult}");
    lock (callbacks) callbacks.Add(cb);
}

// Metadata: two protections, then the list.
using var metadata = new TcpMetadata(ip, 40) { ReceivedEvent = OnCallBack };
metadata.Init();
WaitFor(() => metadata.IsConnected, "metadata connected");
metadata.CreateProtection(Guid.NewGuid(), default, (CamID)1, 100, 200, Guid.NewGuid(), "first");
metadata.CreateProtection(Guid.NewGuid(), default, (CamID)2, 300, 400, Guid.NewGuid(), "second");
metadata.GetAllProtection(Guid.NewGuid());
WaitFor(() => { lock (callbacks) return callbacks.OfType<CallBack_SerializeProtection>().Any(); }, "protection list");
lock (callbacks)
    foreach (var item in callbacks.OfType<CallBack_SerializeProtection>().Last().ProtectionItems)
        Console.WriteLine($"  protection {item.Name}: camera {item.CamID}, frames {item.FrameIn}-{item.FrameOut}");

// Playback: play channel 1 at normal speed.
Console.WriteLine($"Play sent: {broadcast.TcpReceive.Play(new Datas.SBE_Play((CnlID)1, 1, 1))}");

// Ingest: one PNG file.
var png = Path.Combine(Path.GetTempPath(), "example-ingest.png");
File.WriteAllBytes(png, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0 });
using var ingest = new TcpIngest(ip, 40);
// Every callback from the ingest connection is cast to a transfer report and printed. It is then
// stored through OnCallBack, so the wait for a finished transfer can see it.
ingest.ReceivedEvent = (remoteIp, cb) =>
{
    var transfer = (CallBack_Transfer)cb;
    Console.WriteLine($"ingest {transfer.IngestId}: {transfer.TransferStatus}");
    OnCallBack(remoteIp, cb);
};
ingest.Init();
WaitFor(() => ingest.IsConnected, "ingest connected");
ingest.StartIngest((CamID)1, png, Guid.NewGuid());
// Earlier transfer reports with any other status do not end this wait; only one marked Finished
// does.
WaitFor(() => { lock (callbacks) return callbacks.OfType<CallBack_Transfer>().Any(t => t.TransferStatus == TransferStatus.Finished); }, "ingest finished");

// Export: frames 0 to 250 of camera 1.
using var export = new TcpExport(ip, 40) { ReceivedEvent = OnCallBack };
export.Init();
WaitFor(() => export.IsConnected, "export connected");
export.ExportClip(Guid.NewGuid(), "/tmp/export.mxf", (CamID)1, 0, 250, 12, 50000, default, default, default, default,
    Array.Empty<CamID>(), Array.Empty<byte>(), 0, 16, ExportPostion.Remote, 0, 0, "clip1", "Clip one", "00:00:00:00", "00:00:10:00", "00:00:10:00", "", false, 1, 0);
// All export status callbacks are collected, but the wait ends only on one whose status is FINISH.
WaitFor(() => { lock (callbacks) return callbacks.OfType<CallBack_ExportClipStatus>().Any(s => s.StatusType == ExportStatusType.FINISH); }, "export finished");

// Watchdog: replies come back to watchDogPort on this machine.
var status = new ManualResetEventSlim();
using (var watchDog = new WatchDog(ip, watchDogPort, new List<string> { ip }, (remoteIp, info, type) =>
{
    // Replies of any other type are ignored, so only a status reply releases the wait.
    if (type == ReturnTypeEnum.BackendStatusReply)
    {
        Console.WriteLine($"watchdog status {info.Frame2TcStatus}: {info.Frame2TcStatusDescription}");
        status.Set();
    }
}))
{
    // The watchdog is disposed when this block ends, whether the status arrived or the 10 s wait
    // ran out.
    Console.WriteLine(status.Wait(TimeSpan.FromSeconds(10)) ? "ok: watchdog status" : "timed out: watchdog status");
}

// The broadcast client has no using, so it is disposed here. Metadata, ingest and export are
// disposed when the top-level scope ends, after "done" is printed.
broadcast.Dispose();
Console.WriteLine("done");
