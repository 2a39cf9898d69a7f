// Stand-in for Xamarin.Forms' Android platform services (Xamarin.Forms.Platform.Android needs the
// Android SDK): the main thread with its message queue, timers, animation ticks, named sizes,
// assemblies for [assembly: Dependency], opened URIs, and the alerts and action sheets that pages
// show, which the device program shows and answers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// The device's main thread: it runs posted work, timers, ticks and await continuations in
    /// the order they arrive. Timers and animation ticks are "ticks": they do not keep the device
    /// from counting as idle.
    /// </summary>
    public class MainLooper : SynchronizationContext
    {
        static readonly BlockingCollection<(Action Work, bool Tick)> queue = new BlockingCollection<(Action, bool)>();
        static int busy;
        static long lastWork = Environment.TickCount64;

        public static Thread Thread { get; private set; }

        /// <summary>Starts the main thread once.</summary>
        public static void Start()
        {
            if (Thread != null)
                return;
            Thread = new Thread(() =>
            {
                SetSynchronizationContext(new MainLooper());
                foreach (var item in queue.GetConsumingEnumerable())
                {
                    if (!item.Tick)
                        Interlocked.Increment(ref busy);
                    try
                    {
                        item.Work();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("Unhandled on the main thread: " + e);
                    }
                    finally
                    {
                        Settle();
                        if (!item.Tick)
                        {
                            lastWork = Environment.TickCount64;
                            Interlocked.Decrement(ref busy);
                        }
                    }
                }
            }) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        /// <summary>Raised on the main thread after each piece of work.</summary>
        public static event Action Settled;

        static void Settle()
        {
            try
            {
                Settled?.Invoke();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Unhandled on the main thread: " + e);
            }
        }

        public static void Post(Action work, bool tick = false)
        {
            if (!tick)
            {
                Interlocked.Increment(ref busy);
                queue.Add((() => { Interlocked.Decrement(ref busy); work(); }, false));
            }
            else
            {
                queue.Add((work, true));
            }
        }

        /// <summary>Runs the work on the main thread and waits for it.</summary>
        public static T Invoke<T>(Func<T> work)
        {
            if (Thread.CurrentThread == Thread)
                return work();
            var done = new TaskCompletionSource<T>();
            Post(() =>
            {
                try
                {
                    done.SetResult(work());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits until the main thread has had no work (timers and animation ticks aside, which
        /// run on whether the user waits or not) and no request was under way
        /// for the quiet time, or the longest wait has passed.
        /// </summary>
        public static void WaitUntilIdle(int quietMilliseconds = 300, int longestMilliseconds = 15000)
        {
            long end = Environment.TickCount64 + longestMilliseconds;
            while (Environment.TickCount64 < end)
            {
                if (Volatile.Read(ref busy) == 0 && AndroidPlatformServices.RequestsUnderWay == 0 &&
                    Environment.TickCount64 - Math.Max(Volatile.Read(ref lastWork), AndroidPlatformServices.LastRequest) >= quietMilliseconds)
                    return;
                Thread.Sleep(20);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return true; });
    }

    public class AndroidPlatformServices : IPlatformServices, ISystemResourcesProvider
    {
        static bool installed;
        static int requestsUnderWay;
        static long lastRequest;

        /// <summary>The alerts and action sheets open on the screen, the newest last.</summary>
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>The URIs the app asked the device to open.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static bool QuitRequested { get; set; }

        public static int RequestsUnderWay => Volatile.Read(ref requestsUnderWay);

        public static long LastRequest => Volatile.Read(ref lastRequest);

        public static void Install()
        {
            if (installed)
                return;
            installed = true;
            MainLooper.Start();
            var services = new AndroidPlatformServices();
            Device.PlatformServices = services;
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DiagnosticListenerObserver.Watch();

            MessagingCenter.Subscribe<Page, AlertArguments>(services, Page.AlertSignalName, (page, args) =>
                Show(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }.Where(x => x != null).ToArray(),
                    answer => args.SetResult(answer == args.Accept), () => args.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(services, Page.ActionSheetSignalName, (page, args) =>
                Show(new Dialog(args.Title, null, new[] { args.Destruction }.Concat(args.Buttons ?? new string[0]).Concat(new[] { args.Cancel }).Where(x => x != null).ToArray(),
                    answer => args.SetResult(answer), () => args.SetResult(args.Cancel))));
        }

        static void Show(Dialog dialog)
        {
            lock (Dialogs)
                Dialogs.Add(dialog);
        }

        public class Dialog
        {
            readonly Action<string> answer;
            readonly Action dismiss;

            public Dialog(string title, string message, string[] buttons, Action<string> answer, Action dismiss)
            {
                Title = title;
                Message = message;
                Buttons = buttons;
                this.answer = answer;
                this.dismiss = dismiss;
            }

            public string Title { get; }

            public string Message { get; }

            public string[] Buttons { get; }

            /// <summary>Taps one of the buttons, or dismisses the dialog with null.</summary>
            public void Answer(string button)
            {
                lock (Dialogs)
                    Dialogs.Remove(this);
                if (button == null)
                    dismiss();
                else
                    answer(button);
            }
        }

        /// <summary>
        /// The screen is fixed at 1080 by 1920 pixels at 2.625, which gives the 411 by 731 scaled
        /// size. Xamarin.Forms on Android reads these from the device's display.
        /// </summary>
        class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(411, 731);

            public override double ScalingFactor => 2.625;
        }

        /// <summary>Animation frames, sent on the main thread every 16 ms while animations run.</summary>
        class AndroidTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => MainLooper.Post(() => SendSignals(), tick: true), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>Counts the HTTP requests under way, so the device can tell when the app is idle.</summary>
        class DiagnosticListenerObserver : IObserver<System.Diagnostics.DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public static void Watch() => System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new DiagnosticListenerObserver());

            public void OnNext(System.Diagnostics.DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request")
                    Interlocked.Increment(ref requestsUnderWay);
                else if (e.Key == "System.Net.Http.Response")
                {
                    Interlocked.Decrement(ref requestsUnderWay);
                    Volatile.Write(ref lastRequest, Environment.TickCount64);
                }
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        public bool IsInvokeRequired => Thread.CurrentThread != MainLooper.Thread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// This is always Light, whereas Xamarin.Forms on Android reads the night mode from the
        /// device's configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => MainLooper.Post(action);

        public Ticker CreateTicker() => new AndroidTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>Android's text sizes in scaled pixels.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// This throws on every call, where Xamarin.Forms on Android hands back the app's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The device keeps no isolated storage.");

        /// <summary>
        /// This only records the URI for the device program, whereas Xamarin.Forms on Android
        /// starts an activity to view it.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            lock (OpenedUris)
                OpenedUris.Add(uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => MainLooper.Post(() =>
            {
                if (callback())
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    timer.Dispose();
            }, tick: true), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => QuitRequested = true;

        /// <summary>
        /// This gives a fixed 100 by 20 whatever the view and constraints, where Xamarin.Forms on
        /// Android measures the view's native renderer.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
