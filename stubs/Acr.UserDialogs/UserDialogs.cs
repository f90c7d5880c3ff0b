// Stand-in for Acr.UserDialogs (not served by any registry here): dialogs are written to the console and recorded
// in UserDialogs.Shown; answers come from UserDialogs.Answers, filled by a test or a host:
//   confirm -> a bool; prompt -> a string (the text, Ok); date prompt -> a DateTime (Ok);
//   action sheet -> a string (the text of the option chosen).
// An empty queue (or an answer of another type) means cancel. Callbacks run synchronously.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(ConfirmConfig config);
        IDisposable Toast(string title);
        IDisposable Toast(ToastConfig cfg);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null);
        IDisposable Prompt(PromptConfig config);
        IDisposable DatePrompt(DatePromptConfig config);
        IDisposable ActionSheet(ActionSheetConfig config);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogsImpl();

        public static ConcurrentQueue<object> Answers { get; } = new ConcurrentQueue<object>();

        public static ConcurrentQueue<string> Shown { get; } = new ConcurrentQueue<string>();

        // The Android activity given at start: the dialogs here need none.
        public static void Init(object activity) { }

        public static void Reset()
        {
            Answers.Clear();
            Shown.Clear();
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        private sealed class Nothing : IDisposable
        {
            public static readonly Nothing Instance = new Nothing();
            public void Dispose() { }
        }

        private sealed class ProgressDialog : IProgressDialog
        {
            private readonly UserDialogsImpl _owner;
            private string _title;

            public ProgressDialog(UserDialogsImpl owner, string title)
            {
                _owner = owner;
                _title = title;
            }

            public bool IsShowing { get; private set; }

            public string Title
            {
                get => _title;
                set
                {
                    _title = value;
                    if (IsShowing) _owner.Record($"[loading] {value}".TrimEnd());
                }
            }

            public void Show()
            {
                if (IsShowing) return;
                IsShowing = true;
                _owner.Record($"[loading] {_title}".TrimEnd());
            }

            public void Hide()
            {
                if (!IsShowing) return;
                IsShowing = false;
                _owner.Record("[loading] hide");
            }

            public void Dispose() => Hide();
        }

        private ProgressDialog _loading;

        private void Record(string line)
        {
            UserDialogs.Shown.Enqueue(line);
            Console.WriteLine(line);
        }

        private static object NextAnswer() => UserDialogs.Answers.TryDequeue(out var answer) ? answer : null;

        private static string Text(string title, string message)
            => string.Join(" - ", new[] { title, message }.Where(s => !string.IsNullOrEmpty(s)));

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            Record($"[alert] {Text(title, message)}");
            return Nothing.Instance;
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            Alert(message, title, okText);
            return Task.CompletedTask;
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var answer = Ask(config);
            config.OnAction?.Invoke(answer);
            return Nothing.Instance;
        }

        /// <summary>
        /// A set OnAction is invoked here as well; the library's ConfirmAsync throws an
        /// ArgumentException for a config whose OnAction is set.
        /// </summary>
        public Task<bool> ConfirmAsync(ConfirmConfig config)
        {
            var answer = Ask(config);
            config.OnAction?.Invoke(answer);
            return Task.FromResult(answer);
        }

        private bool Ask(ConfirmConfig config)
        {
            Record($"[confirm] {Text(config.Title, config.Message)} [{config.OkText}/{config.CancelText}]");
            return NextAnswer() is bool b && b;
        }

        public IDisposable Toast(string title)
        {
            Record($"[toast] {title}");
            return Nothing.Instance;
        }

        /// <summary>
        /// Only the message is used: Position and the static default colours have no effect in this
        /// stub.
        /// </summary>
        public IDisposable Toast(ToastConfig cfg) => Toast(cfg.Message);

        /// <summary>
        /// maskType is ignored in this stub.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            HideLoading();
            _loading = new ProgressDialog(this, title);
            _loading.Show();
        }

        public void HideLoading()
        {
            var loading = Interlocked.Exchange(ref _loading, null);
            loading?.Hide();
        }

        /// <summary>
        /// Always shown at once, with no cancel action, cancel text, mask type or show flag, all of
        /// which the library's Loading accepts.
        /// </summary>
        public IProgressDialog Loading(string title = null)
        {
            var dialog = new ProgressDialog(this, title);
            dialog.Show();
            return dialog;
        }

        /// <summary>
        /// InputType and MaxLength are not applied in this stub, so an answer longer than MaxLength
        /// is passed on whole.
        /// </summary>
        public IDisposable Prompt(PromptConfig config)
        {
            Record($"[prompt] {Text(config.Title, config.Message)}");
            var result = NextAnswer() is string text ? new PromptResult(true, text) : new PromptResult(false, config.Text);
            config.OnAction?.Invoke(result);
            return Nothing.Instance;
        }

        public IDisposable DatePrompt(DatePromptConfig config)
        {
            Record($"[date] {config.SelectedDate:yyyy-MM-dd}");
            var result = NextAnswer() is DateTime date
                ? new DatePromptResult(true, date)
                : new DatePromptResult(false, config.SelectedDate ?? DateTime.Today);
            config.OnAction?.Invoke(result);
            return Nothing.Instance;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            var all = config.Options.Concat(new[] { config.Destructive, config.Cancel }).Where(o => o != null).ToList();
            Record("[actionsheet] " + string.Join(" | ", all.Select(o => o.Text)));
            var chosen = NextAnswer() is string text ? all.FirstOrDefault(o => o.Text == text) : null;
            (chosen ?? config.Cancel)?.Action?.Invoke();
            return Nothing.Instance;
        }
    }
}
