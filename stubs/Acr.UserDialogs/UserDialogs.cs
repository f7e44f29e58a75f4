// Stand-in for the Acr.UserDialogs package (not served here): the dialog calls the app makes.
// The default instance writes alerts to the console and reads a y/n answer from standard input;
// a host or a test may set UserDialogs.Instance to answer dialogs itself.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, None }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }

        public ConfirmConfig SetTitle(string title) { Title = title; return this; }
        public ConfirmConfig SetMessage(string message) { Message = message; return this; }
        // The console asks y/n whatever the buttons are called.
        public ConfirmConfig UseYesNo() { return this; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ConsoleDialogs();
    }

    public class ConsoleDialogs : IUserDialogs
    {
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Console.WriteLine(string.IsNullOrEmpty(title) ? message : title + ": " + message);
            return new Progress(null);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            Console.Write(config.Title + ": " + config.Message + " (y/n) ");
            string answer = Console.ReadLine();
            return Task.FromResult(answer != null && answer.Trim().StartsWith("y", StringComparison.OrdinalIgnoreCase));
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            return new Progress(title);
        }

        private class Progress : IProgressDialog
        {
            private string _title;
            public Progress(string title) { Title = title; }
            public string Title
            {
                get { return _title; }
                set { _title = value; if (!string.IsNullOrEmpty(value)) Console.WriteLine(value + "..."); }
            }
            public void Dispose() { }
        }
    }
}
