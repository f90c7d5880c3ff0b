// Stand-in for MvvmCross (not served by any registry here): ICommand implementations wrapping an action.
// CanExecute is always true; a fire-and-forget async execution that fails is written to the console.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void Execute(T parameter);
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }

    public abstract class MvxCommandBase
    {
        /// <summary>
        /// Here subscribers are dropped and the event never fires, whereas MvvmCross commands keep
        /// their handlers and raise the event through RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        /// <summary>
        /// This is always true here, whereas MvvmCross asks the optional can-execute function given
        /// to the command's constructor.
        /// </summary>
        public bool CanExecute(object parameter) => true;

        protected static T Cast<T>(object parameter) => parameter is T value ? value : default;

        protected static void Observe(Task task, string commandType)
        {
            task.ContinueWith(t => Console.Error.WriteLine($"[command] {commandType} failed: {t.Exception?.GetBaseException()}"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute) => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

        public void Execute() => _execute();
        public void Execute(object parameter) => _execute();
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute) => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

        public void Execute(T parameter) => _execute(parameter);
        public void Execute(object parameter) => _execute(Cast<T>(parameter));
    }

    public class MvxAsyncCommand : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;

        public MvxAsyncCommand(Func<Task> execute) => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

        public Task ExecuteAsync(object parameter = null) => _execute() ?? Task.CompletedTask;
        public void Execute() => Observe(ExecuteAsync(), GetType().Name);
        public void Execute(object parameter) => Execute();
    }

    public class MvxAsyncCommand<T> : MvxCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;

        public MvxAsyncCommand(Func<T, Task> execute) => _execute = execute ?? throw new ArgumentNullException(nameof(execute));

        public Task ExecuteAsync(T parameter) => _execute(parameter) ?? Task.CompletedTask;
        public void Execute(T parameter) => Observe(ExecuteAsync(parameter), GetType().Name);
        public void Execute(object parameter) => Execute(Cast<T>(parameter));
    }
}
