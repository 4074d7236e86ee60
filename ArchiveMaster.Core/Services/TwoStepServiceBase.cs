/*
 * Base of a job's work: an initialize step that finds what to do and an execute step that does it,
 * both reporting progress and message while they run off the UI thread.
 */
using ArchiveMaster.Enums;
using ArchiveMaster.Models;

namespace ArchiveMaster.Services;

public abstract class TwoStepServiceBase<TConfig>(TConfig config)
{
    public TConfig Config { get; } = config;

    /// <summary>Progress from 0 to 1 (null leaves it as it is) and a message (null leaves it as it is).</summary>
    public event Action<double?, string> ProgressUpdate;

    public virtual Task InitializeAsync(CancellationToken token) => Task.CompletedTask;

    public abstract Task ExecuteAsync(CancellationToken token);

    protected void NotifyProgress(double? progress, string message = null) => ProgressUpdate?.Invoke(progress, message);

    /// <summary>
    /// Runs the action on each row in order, reporting progress and stopping on cancel; a row whose
    /// action throws is marked failed with the message and the rest go on.
    /// </summary>
    protected void ForEach<T>(IList<T> items, Action<T> action, CancellationToken token) where T : SimpleFileInfo
    {
        for (int i = 0; i < items.Count; i++)
        {
            token.ThrowIfCancellationRequested();
            NotifyProgress((double)i / items.Count);
            try
            {
                action(items[i]);
                if (items[i].Status == ProcessStatus.Ready)
                {
                    items[i].Complete();
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                items[i].Error(ex.Message);
            }
        }

        NotifyProgress(1);
    }
}
