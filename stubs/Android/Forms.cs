// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: it sets up what Xamarin.Forms core
// needs from a platform (main-thread posting, timers, device info and idiom, named sizes, a rough
// native measure, system resources) with no Android views behind it. The main thread is the
// thread that calls Init, and its SynchronizationContext is the main loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            // This stub needs a SynchronizationContext on the calling thread and throws without
            // one; Xamarin.Forms on Android posts to the main Looper and has no such check.
            var mainLoop = SynchronizationContext.Current
                ?? throw new InvalidOperationException("Forms.Init must run on the main loop.");
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices(activity, mainLoop);
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            // This stub always sets Phone, while on Android Forms picks Tablet when the smallest
            // screen width is 600 dp or more.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.ResourcesProvider>();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    internal class AndroidPlatformServices : IPlatformServices
    {
        // Timers stay referenced here while they run, else the collector could end them.
        static readonly HashSet<Timer> RunningTimers = new();

        readonly Activity _activity;
        readonly SynchronizationContext _mainLoop;
        readonly int _mainThreadId = Environment.CurrentManagedThreadId;

        public AndroidPlatformServices(Activity activity, SynchronizationContext mainLoop)
        {
            _activity = activity;
            _mainLoop = mainLoop;
        }

        /// <summary>
        /// This stub compares with the thread that built the object, unlike Android, which checks
        /// against the main Looper's thread.
        /// </summary>
        public bool IsInvokeRequired => Environment.CurrentManagedThreadId != _mainThreadId;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This stub always returns the light theme, while on Android the requested theme follows
        /// the system's night mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _mainLoop.Post(_ => action(), null);

        public Ticker CreateTicker() => new MainLoopTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using var client = new HttpClient();
            return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() =>
            new FolderStorage(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ".isolated-storage"));

        /// <summary>No browser here: the address is written to the screen (console).</summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine($"[Otwórz] {uri}");

        public void QuitApplication() => _activity.Finish();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    lock (RunningTimers)
                        if (RunningTimers.Remove(timer))
                            timer.Dispose();
            }));
            lock (RunningTimers)
                RunningTimers.Add(timer);
            timer.Change(interval, interval);
        }

        /// <summary>A rough text measure: a character is 0.55 of the font size wide, a line 1.2 of it high.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            (string text, double fontSize, double padding) = view switch
            {
                Label label => (label.Text, label.FontSize, 0d),
                Button button => (button.Text, button.FontSize, 16d),
                Entry entry => (string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text, entry.FontSize, 16d),
                Editor editor => (editor.Text, editor.FontSize, 16d),
                _ => (null, 0d, 0d),
            };
            if (text == null && fontSize == 0)
                return new SizeRequest(new Size(40, 40));
            double oneLine = (text ?? "").Length * fontSize * 0.55 + padding;
            double width = Math.Max(Math.Min(oneLine, widthConstraint), padding + fontSize);
            double lines = Math.Max(1, Math.Ceiling(oneLine / width));
            var size = new Size(width, lines * fontSize * 1.2 + padding);
            return new SizeRequest(size, size);
        }

        /// <summary>Animation frames every 16 ms, run on the main loop.</summary>
        class MainLoopTicker : Ticker
        {
            readonly AndroidPlatformServices _services;
            Timer _timer;

            public MainLoopTicker(AndroidPlatformServices services) => _services = services;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => _services.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>The app's isolated storage: a folder under its data.</summary>
        class FolderStorage : IIsolatedStorageFile
        {
            readonly string _root;

            public FolderStorage(string root) => Directory.CreateDirectory(_root = root);

            string Full(string path) => Path.Combine(_root, path);

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
                Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path)), TimeSpan.Zero));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
                Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }
    }

    /// <summary>
    /// This stub uses fixed screen values, while on Android they are read from the display metrics.
    /// </summary>
    internal class AndroidDeviceInfo : DeviceInfo
    {
        // A common phone: 1080 × 1920 pixels at density 2.625.
        public override Size PixelScreenSize => new(1080, 1920);

        public override Size ScaledScreenSize => new(1080 / ScalingFactor, 1920 / ScalingFactor);

        public override double ScalingFactor => 2.625;
    }

    /// <summary>The platform's named styles; the app uses none, so the dictionary is empty.</summary>
    internal class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
