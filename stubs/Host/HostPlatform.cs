// Stand-in for the Android platform that runs the app: the main thread with its message loop,
// Xamarin.Forms' platform services, the services the app asks DependencyService for, and the page
// lifecycle (appearing and disappearing) that the platform's renderers would drive. It draws
// nothing.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace GalleDor.Host
{
    public static class HostPlatform
    {
        static MainThread _mainThread = new MainThread();
        static bool _initialized;

        /// <summary>Sets up the platform once; App can then be created inside Run.</summary>
        public static void Init()
        {
            if (_initialized)
                return;
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IKeyboardHelper, KeyboardHelper>();
        }

        /// <summary>
        /// Runs the action on the main thread and returns when it, the async handlers it started
        /// and the work they posted back are done; with waitForHandlers false, as soon as nothing
        /// is queued (for a handler that waits for the user, such as a chooser).
        /// </summary>
        public static void Run(Action action, bool waitForHandlers = true)
        {
            _mainThread.Run(action, waitForHandlers);
        }

        /// <summary>Creates and starts the app, and shows its main page.</summary>
        public static App StartApp()
        {
            Init();
            _mainThread = new MainThread();
            App app = null;
            Run(() =>
            {
                // An app started before goes away first, as its activity would.
                Application.Current?.MainPage?.SendDisappearing();
                app = new App();
                app.SendStart();
                var navigation = (NavigationPage)app.MainPage;
                navigation.Pushed += (s, e) =>
                {
                    navigation.Navigation.NavigationStack[navigation.Navigation.NavigationStack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                navigation.Popped += (s, e) =>
                {
                    e.Page.SendDisappearing();
                    navigation.CurrentPage.SendAppearing();
                };
                app.MainPage.SendAppearing();
            });
            return app;
        }

        /// <summary>The texts a page shows: its labels, buttons and list rows.</summary>
        public static IEnumerable<string> Texts(Page page)
        {
            foreach (Element element in page.Descendants())
            {
                if (element is Label label && label.IsVisible && !string.IsNullOrEmpty(label.Text))
                    yield return label.Text;
                else if (element is Button button && button.IsVisible)
                    yield return "[" + button.Text + "]";
                else if (element is ListView list && list.ItemsSource != null)
                {
                    foreach (object item in list.ItemsSource)
                    {
                        Cell cell = (Cell)list.ItemTemplate.CreateContent();
                        cell.BindingContext = item;
                        if (cell is TextCell textcell)
                            yield return "  " + textcell.Text;
                    }
                }
            }
        }

        // The UI thread: a queue of work, run until every async handler it started has finished.
        class MainThread : SynchronizationContext
        {
            readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            int _operations;
            public Thread Thread;

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _operations);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _operations);
                _queue.Add(() => { });
            }

            public void Run(Action action, bool waitForHandlers)
            {
                SynchronizationContext previous = Current;
                SetSynchronizationContext(this);
                Thread = Thread.CurrentThread;
                int waiting = waitForHandlers ? 0 : _operations + 1;
                try
                {
                    action();
                    while (_operations > waiting || _queue.Count > 0)
                    {
                        if (!_queue.TryTake(out Action work, TimeSpan.FromSeconds(30)))
                            throw new TimeoutException("The main thread waited 30 seconds for work that never came.");
                        work();
                    }
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }

        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => Thread.CurrentThread != _mainThread.Thread;
            public string RuntimePlatform => Device.Android;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                _mainThread.Post(_ => action(), null);
            }

            public Ticker CreateTicker() => new NoTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Run(async () =>
                {
                    do
                    {
                        await Task.Delay(interval);
                    }
                    while (callback());
                });
            }

            public void QuitApplication()
            {
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(new Size(0, 0));
            }
        }

        class NoTicker : Ticker
        {
            protected override void DisableTimer()
            {
            }

            protected override void EnableTimer()
            {
            }
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        // This platform has no soft keyboard to hide.
        class KeyboardHelper : IKeyboardHelper
        {
            public void HideKeyboard()
            {
            }
        }
    }
}
