namespace ManagedWpfUI
{
    using System.ComponentModel;
    using System.Threading.Tasks;

    /// <summary>
    /// Shows the result of a task to bindings: Result is announced once the task completes.
    /// Reading Result before that waits for the task.
    /// </summary>
    public sealed class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            this.Task = task;
            task.ContinueWith(t => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Result))));
        }

        public Task<TResult> Task { get; private set; }

        public TResult Result
        {
            get { return this.Task.Result; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
