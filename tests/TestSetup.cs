using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GalleDor.Host;
using Xamarin.Forms;
using Xunit;

// The repositories are shared by the whole program, as in the app.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleDor.Tests
{
    static class TestSetup
    {
        // The settings file and the local tables live in the personal folder: give the tests
        // their own.
        [ModuleInitializer]
        internal static void UseOwnHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "galledor-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
        }

        // The app as the host starts it, with dialogs the tests answer.
        internal static TestDialogs Globals()
        {
            HostPlatform.StartApp();
            var dialogs = new TestDialogs();
            UserDialogs.Instance = dialogs;
            return dialogs;
        }

        internal static Page Top()
        {
            return ((NavigationPage)Application.Current.MainPage).CurrentPage;
        }

        internal static void Press(Page page, string text)
        {
            HostPlatform.Run(() => page.Descendants().OfType<Button>().First(b => b.Text == text && b.IsVisible).SendClicked());
        }

        internal static void TapRow(Page page, int index)
        {
            HostPlatform.Run(() => page.Descendants().OfType<ListView>().First().NotifyRowTapped(index, null));
        }

        // Taps the chooser row of a page and picks the entry with this code (null: the first).
        internal static ChooseAStringViewModel Choose(Page page, string name, string code = null)
        {
            View view = page.FindByName<View>(name);
            HostPlatform.Run(() => ((TapGestureRecognizer)view.GestureRecognizers[0]).SendTapped(view), false);
            for (int i = 0; i < 3000 && Top() == page; i++)
            {
                Thread.Sleep(10);
                HostPlatform.Run(() => { }, false);
            }
            var chooser = (ChooseAStringViewModel)Top().BindingContext;
            TapRow(Top(), code == null ? 0 : chooser.FilteredList.FindIndex(p => p.Code == code));
            return chooser;
        }

        // The entry under the label with this caption.
        internal static Entry EntryFor(Page page, string caption)
        {
            return page.Descendants().SkipWhile(e => (e as Label)?.Text != caption).OfType<Entry>().First();
        }

        internal static void Type(Page page, string caption, string text)
        {
            HostPlatform.Run(() => EntryFor(page, caption).Text = text);
        }
    }

    /// <summary>Records the alerts and answers confirmations with Answer.</summary>
    class TestDialogs : IUserDialogs, IProgressDialog
    {
        public List<string> Alerts = new List<string>();
        public bool Answer = true;
        public string Title { get; set; }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Alerts.Add(message);
            return this;
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            return Task.FromResult(Answer);
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return this;
        }

        public void Dispose()
        {
        }
    }
}
