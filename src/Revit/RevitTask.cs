/*
 * Lets any thread run code on the Revit API thread and await the outcome. RunAsync wraps the
 * delegate in a work item that owns a TaskCompletionSource, puts it on a shared concurrent queue
 * and raises an external event. When Revit later calls Execute, the handler drains the queue and
 * completes each item's task with a result, a cancellation or an exception. Initialize must run
 * before any RunAsync call, and Dispose cancels the items still waiting.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;

namespace ModelInspector.Revit;

/// <summary>
/// Marshals async work onto Revit's UI thread and returns awaitable results.
/// </summary>
public sealed class RevitTask : IExternalEventHandler, IDisposable
{
    private readonly ConcurrentQueue<IWorkItem> _queue = new();
    private ExternalEvent? _externalEvent;
    /// <summary>
    /// Holds 0 until Dispose runs and 1 after it; it is an int so that Interlocked.Exchange can
    /// guard disposal.
    /// </summary>
    private int _disposed;

    /// <summary>Must be called exactly once, during IExternalApplication.OnStartup.</summary>
    public void Initialize()
    {
        if (_externalEvent is not null)
            throw new InvalidOperationException("RevitTask has already been initialised.");
        _externalEvent = ExternalEvent.Create(this);
    }

    /// <summary>
    /// Runs <paramref name="work"/> on the Revit API thread and awaits its result.
    /// </summary>
    public Task<T> RunAsync<T>(Func<UIApplication, T> work, CancellationToken cancellationToken = default)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        EnsureInitialized();

        var item = new WorkItem<T>(work, cancellationToken);
        _queue.Enqueue(item);
        // One Execute pass drains the whole queue, so several items queued before the handler runs
        // can be served by a single event.
        _externalEvent!.Raise();
        return item.Task;
    }

    /// <summary>Runs an action on the Revit API thread and awaits completion.</summary>
    public Task RunAsync(Action<UIApplication> work, CancellationToken cancellationToken = default)
    {
        if (work is null) throw new ArgumentNullException(nameof(work));
        // Adapts the action to a function that returns null, so both overloads share one queue and
        // one completion path.
        return RunAsync<object?>(app => { work(app); return null; }, cancellationToken);
    }

    // ---------------------------------------------------------------- IExternalEventHandler

    public void Execute(UIApplication app)
    {
        // Items run in the order they were queued, including any queued during the drain.
        // WorkItem.Execute catches every exception, so one failing item does not stop the rest.
        while (_queue.TryDequeue(out var item))
        {
            item.Execute(app);
        }
    }

    public string GetName() => "Model Inspector - Revit Task Queue";

    // ---------------------------------------------------------------- internals

    private void EnsureInitialized()
    {
        if (_externalEvent is null)
            throw new InvalidOperationException("RevitTask is not initialised. Call Initialize() from IExternalApplication.OnStartup.");
    }

    public void Dispose()
    {
        // Only the first call gets past this check; later or concurrent calls see 1 and return.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;

        // Cancel anything still queued so awaiting callers don't hang.
        while (_queue.TryDequeue(out var item))
        {
            item.Cancel();
        }
        _externalEvent?.Dispose();
        // With the event cleared, any later RunAsync call throws InvalidOperationException from
        // EnsureInitialized.
        _externalEvent = null;
    }

    private interface IWorkItem
    {
        void Execute(UIApplication app);
        void Cancel();
    }

    private sealed class WorkItem<T> : IWorkItem
    {
        private readonly Func<UIApplication, T> _work;
        private readonly CancellationToken _token;
        /// <summary>
        /// Stops continuations of awaiting callers from running inline on the Revit thread inside
        /// Execute.
        /// </summary>
        private readonly TaskCompletionSource<T> _tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public WorkItem(Func<UIApplication, T> work, CancellationToken token)
        {
            _work = work;
            _token = token;
        }

        public Task<T> Task => _tcs.Task;

        public void Execute(UIApplication app)
        {
            // A token cancelled before the item is reached skips the work. Cancellation after this
            // point is seen only if the work itself throws.
            if (_token.IsCancellationRequested)
            {
                _tcs.TrySetCanceled(_token);
                return;
            }
            try
            {
                _tcs.TrySetResult(_work(app));
            }
            catch (OperationCanceledException oce)
            {
                // The task is reported as cancelled rather than faulted, using the exception's own
                // token.
                _tcs.TrySetCanceled(oce.CancellationToken);
            }
            catch (Exception ex)
            {
                _tcs.TrySetException(ex);
            }
        }

        /// <summary>
        /// TrySetCanceled does nothing if the task has already completed.
        /// </summary>
        public void Cancel() => _tcs.TrySetCanceled();
    }
}
