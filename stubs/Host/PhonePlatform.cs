// Stand-in for the phone's Xamarin.Forms platform (the Android renderer layer is not here): one
// main thread that runs the app's work, its timers and its async continuations in order.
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

namespace MagnuM.Host
{
    public class PhonePlatform : IPlatformServices
    {
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly ConcurrentDictionary<Timer, bool> m_timers = new ConcurrentDictionary<Timer, bool>();
        private Thread m_mainThread;
        private bool m_running;

        public PhonePlatform()
        {
            Context = new MainThreadContext(this);
        }

        public SynchronizationContext Context { get; }

        /// <summary>Called on the main thread each time it has nothing left to do.</summary>
        public Action Idle { get; set; }

        public void Post(Action action)
        {
            if (!m_queue.IsAddingCompleted)
                m_queue.Add(action);
        }

        /// <summary>Runs the main thread's work until Quit; the calling thread becomes the main thread.</summary>
        public void Run()
        {
            m_mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
            m_running = true;
            while (m_running)
            {
                var action = m_queue.Take();
                action();
                if (m_queue.Count == 0 && m_running)
                    Idle?.Invoke();
            }
        }

        public void Quit()
        {
            m_running = false;
            Post(() => { });
        }

        public bool IsInvokeRequired => Thread.CurrentThread != m_mainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, while on Android the theme follows the phone's dark mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (callback() || !m_timers.TryRemove(timer, out var _))
                    return;
                timer.Dispose();
            }), null, Timeout.InfiniteTimeSpan, interval);
            // Held until it stops: a timer nothing holds may be collected and stop firing.
            m_timers[timer] = true;
            timer.Change(interval, interval);
        }

        public Ticker CreateTicker() => new MainThreadTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(input));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 20;
                default: return 14;
            }
        }

        /// <summary>
        /// Every name gives Color.Default here, while the Android platform looks the name up among
        /// the system's colour resources.
        /// </summary>
        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// On Android this downloads the stream from the uri, but here it always throws.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            throw new NotSupportedException("The phone stand-in loads no images.");

        /// <summary>
        /// On Android this returns the app's isolated storage, but here it always throws.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() =>
            throw new NotSupportedException("The phone stand-in has no isolated storage.");

        /// <summary>
        /// Does nothing here, while Android opens the uri in the app that handles it.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
        }

        public void QuitApplication() => Quit();

        /// <summary>Nothing is drawn: every view measures as one line of text.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));

        private class MainThreadContext : SynchronizationContext
        {
            private readonly PhonePlatform m_platform;

            public MainThreadContext(PhonePlatform platform)
            {
                m_platform = platform;
            }

            public override void Post(SendOrPostCallback d, object state) => m_platform.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!m_platform.IsInvokeRequired)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    m_platform.Post(() => { d(state); done.Set(); });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private class MainThreadTicker : Ticker
        {
            private readonly PhonePlatform m_platform;
            private Timer m_timer;

            public MainThreadTicker(PhonePlatform platform)
            {
                m_platform = platform;
            }

            protected override void EnableTimer()
            {
                m_timer = new Timer(_ => m_platform.Post(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                m_timer?.Dispose();
                m_timer = null;
            }
        }
    }

    /// <summary>The screen of the phone stand-in: a 360 x 640 portrait screen.</summary>
    public class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(720, 1280);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 2;
    }
}
