// Stand-in for the video replay backend server, which is not rebuilt here: see BackendServer.
// Usage: dotnet run --project stubs/Backend -- [ip]   (default 127.0.0.1)
using Backend.StandIn;

var ip = args.Length > 0 ? args[0] : "127.0.0.1";
using var server = new BackendServer(ip, Console.WriteLine);
server.Start();
Console.WriteLine($"backend stand-in listening on {ip}: TCP 27100 27101 27103 27104 27300, UDP 28100. Ctrl+C stops it.");
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
stop.Wait();
