// Stand-in for Acr.UserDialogs.UserDialogs: keeps what it shows so the stand-in device can show it.
// - Toasts: the messages of the last toasts shown, oldest first (a toast's message is copied when shown,
//   since the app reuses one ToastConfig); disposing the handle Toast returns takes that toast away.
//   ToastCount counts every toast shown.
// - Alerts: an alert waits for its answer. PendingAlert is the oldest unanswered alert (null if none);
//   PendingAlert.Answer() closes it and completes the AlertAsync that showed it.
// - Changed: raised whenever a toast or alert appears or goes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class UserDialogs : IUserDialogs
    {
        const int ToastsKept = 10;

        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Android: the activity the dialogs are shown over.</summary>
        public static void Init(Android.App.Activity activity)
        {
        }

        readonly List<string> toasts = new List<string>();
        readonly List<Alert> alerts = new List<Alert>();

        public event EventHandler Changed;

        public IReadOnlyList<string> Toasts
        {
            get { lock (toasts) return toasts.ToArray(); }
        }

        /// <summary>How many toasts were shown in all (a text shown twice counts twice).</summary>
        public int ToastCount { get; private set; }

        public Alert PendingAlert
        {
            get { lock (alerts) return alerts.Count > 0 ? alerts[0] : null; }
        }

        public IDisposable Toast(ToastConfig config)
        {
            var message = config.Message;
            lock (toasts)
            {
                toasts.Add(message);
                ToastCount++;
                if (toasts.Count > ToastsKept)
                    toasts.RemoveAt(0);
            }
            Changed?.Invoke(this, EventArgs.Empty);
            return new ToastHandle(this, message);
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            var alert = new Alert(this, title, message, okText ?? "Ok");
            lock (alerts)
                alerts.Add(alert);
            Changed?.Invoke(this, EventArgs.Empty);
            return alert.Answered;
        }

        void RemoveToast(string message)
        {
            lock (toasts)
            {
                if (!toasts.Remove(message))
                    return;
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        void Close(Alert alert)
        {
            lock (alerts)
            {
                if (!alerts.Remove(alert))
                    return;
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public class Alert
        {
            readonly UserDialogs owner;
            readonly TaskCompletionSource<bool> answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            internal Alert(UserDialogs owner, string title, string message, string okText)
            {
                this.owner = owner;
                Title = title;
                Message = message;
                OkText = okText;
            }

            public string Title { get; }

            public string Message { get; }

            public string OkText { get; }

            internal Task Answered => answer.Task;

            public void Answer()
            {
                owner.Close(this);
                answer.TrySetResult(true);
            }
        }

        class ToastHandle : IDisposable
        {
            readonly UserDialogs owner;
            readonly string message;

            public ToastHandle(UserDialogs owner, string message)
            {
                this.owner = owner;
                this.message = message;
            }

            public void Dispose() => owner.RemoveToast(message);
        }
    }
}
