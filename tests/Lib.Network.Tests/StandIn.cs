using System.Collections.Concurrent;
using Backend.StandIn;

namespace Lib.Network.Tests
{
    /// <summary>
    /// The backend stand-in, started in-process on 127.0.0.1 for the tests of one collection;
    /// Lines holds what it printed.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        private readonly BackendServer _server;

        public StandInFixture()
        {
            // Lines.Enqueue can be passed here because auto-property initializers run before the
            // constructor body, so the queue already exists when the server gets it.
            _server = new BackendServer("127.0.0.1", Lines.Enqueue);
            _server.Start();
        }

        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();

        public bool Printed(string text) => Wait.Until(() => Lines.Any(l => l.Contains(text)));

        public void Dispose() => _server.Dispose();
    }

    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<StandInFixture>
    {
    }

    public static class Wait
    {
        /// <summary>
        /// Checks the condition at least once, even when the deadline is 0, and then every 10 ms.
        /// It returns true as soon as the condition holds and false once the deadline has passed;
        /// with the default it gives up after 10 seconds.
        /// </summary>
        public static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > until)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
