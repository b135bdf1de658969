// Stand-in for the phone's UI thread and Xamarin.Forms' platform services: one main thread that the phone pumps.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    /// <summary>
    /// The work queue of the main thread. Whoever calls <see cref="RunUntilIdle"/> is the main thread while it runs.
    /// </summary>
    public class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        int _thread = -1;
        int _timersArmed;
        DateTime _lastActivity = DateTime.UtcNow;

        public bool IsMainThread => Thread.CurrentThread.ManagedThreadId == _thread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread) d(state);
            else
            {
                var done = new ManualResetEventSlim();
                Enqueue(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>
        /// A timer counts as work to wait for until it first fires (a repeating one, not after that).
        /// </summary>
        public void TimerArmed(bool armed) => Interlocked.Add(ref _timersArmed, armed ? 1 : -1);

        public void Enqueue(Action action)
        {
            _lastActivity = DateTime.UtcNow;
            _queue.Add(action);
        }

        /// <summary>
        /// Runs the action, then the queued work, until nothing is queued, no request is under way and
        /// nothing came for a short while; at most <paramref name="limit"/>.
        /// </summary>
        public void RunUntilIdle(Action action = null, TimeSpan? limit = null)
        {
            var previous = Current;
            _thread = Thread.CurrentThread.ManagedThreadId;
            SetSynchronizationContext(this);
            try
            {
                var busyBefore = BusyWorkers();
                if (action != null) Enqueue(action);
                var end = DateTime.UtcNow + (limit ?? TimeSpan.FromSeconds(20));
                while (DateTime.UtcNow < end)
                {
                    if (_queue.TryTake(out var work, 20))
                    {
                        _lastActivity = DateTime.UtcNow;
                        // An exception from queued work is only printed and the pump goes on,
                        // whereas on a phone an unhandled exception on the UI thread ends the app.
                        try { work(); }
                        catch (Exception e) { Console.Error.WriteLine("Unhandled: " + e); }
                    }
                    else if (ModernHttpClient.NativeMessageHandler.RequestsUnderWay == 0 && BusyWorkers() <= busyBefore && _timersArmed == 0
                             && DateTime.UtcNow - _lastActivity > TimeSpan.FromMilliseconds(100))
                    {
                        // Unlike a phone's UI thread, which runs for the app's whole life, this
                        // pump hands control back once it is idle.
                        return;
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Thread-pool threads at work besides this one: the app's background tasks and the backend's requests
        /// (and a test runner's own, which are there before and after).
        /// </summary>
        static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var available, out _);
            return max - available - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0) + (int)ThreadPool.PendingWorkItemCount;
        }
    }

    /// <summary>
    /// What Xamarin.Forms asks of a platform: main thread, timers, sizes, hashes, resources.
    /// </summary>
    public class PlatformServices : IPlatformServices
    {
        readonly MainThread _main;
        readonly string _storage;

        public PlatformServices(MainThread main, string storage)
        {
            _main = main;
            _storage = storage;
        }

        public bool IsInvokeRequired => !_main.IsMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light, where Android's platform services follow the system's dark or light mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _main.Enqueue(action);

        public Ticker CreateTicker() => new PhoneTicker(_main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 20;
                case NamedSize.Title: return 24;
                case NamedSize.Header: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            new System.Net.Http.HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(Path.Combine(_storage, "isolated"));

        /// <summary>
        /// Prints the link on the phone screen instead of handing it to another app as Android
        /// does.
        /// </summary>
        public void OpenUriAction(Uri uri) => DeviceStandIn.PhoneScreen.Show("Open: " + uri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            var first = true;
            _main.TimerArmed(true);
            timer = new Timer(_ => _main.Enqueue(() =>
            {
                if (first)
                {
                    first = false;
                    _main.TimerArmed(false);
                }
                if (!callback()) timer.Dispose();
            }), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// A fixed size capped at 100 by 20, where Android measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 20)));
    }

    /// <summary>
    /// The app's private files (Xamarin.Forms keeps downloaded images there), in a folder of the device's storage.
    /// </summary>
    class IsolatedStorage : IIsolatedStorageFile
    {
        readonly string _root;

        public IsolatedStorage(string root) { _root = root; }

        string Full(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    class PhoneTicker : Ticker
    {
        readonly MainThread _main;
        Timer _timer;

        public PhoneTicker(MainThread main) { _main = main; }

        /// <summary>
        /// Each 16 ms tick reports 1000 ms elapsed, so most animations end on their first tick,
        /// where Xamarin.Forms' ticker passes the real elapsed time.
        /// </summary>
        protected override void EnableTimer() =>
            _timer = new Timer(_ => _main.Enqueue(() => SendSignals(1000)), null, 16, 16);

        protected override void DisableTimer() => _timer?.Dispose();
    }

    class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Empty, where Android supplies the Device.Styles entries, so dynamic resources on those
        /// keys find nothing.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
