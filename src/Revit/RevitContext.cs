/*
 * Bridges add-in code to Revit by wiring application events in Subscribe and translating them into
 * the context's own events. A UIApplication is captured on application initialization or, failing
 * that, on the first view activation; only then are selection changes forwarded as arrays of
 * element id values. Document changes raise ModelChanged with a flag for added or deleted
 * elements, while document open, close and view activation raise ActiveContextChanged. All work
 * methods forward to the injected RevitTask, and RunOnDocumentAsync adds an active-document check
 * in front of the caller's work. Dispose runs Unsubscribe once.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace ModelInspector.Revit;

/// <summary>
/// Central bridge to Revit: queued execution of work on the Revit thread, currently active
/// document, and notifications for selection / model changes.
/// </summary>
public sealed class RevitContext : IRevitContext, IDisposable
{
    /// <summary>
    /// Every RunAsync and RunOnDocumentAsync call is forwarded to this instance, so this class
    /// itself never calls the Revit API for queued work.
    /// </summary>
    private readonly RevitTask _revitTask;
    private readonly UIControlledApplication _controlledApplication;
    /// <summary>
    /// Stays null until AttachUiApplication runs; while null, HasActiveDocument is false and no
    /// selection events are forwarded.
    /// </summary>
    private UIApplication? _uiApplication;
    /// <summary>
    /// Set by the first Dispose so later Dispose calls return without unsubscribing again.
    /// </summary>
    private bool _disposed;

    public RevitContext(
        UIControlledApplication controlledApplication,
        RevitTask revitTask)
    {
        _controlledApplication = controlledApplication;
        _revitTask = revitTask;
    }

    /// <inheritdoc />
    public event EventHandler<RevitSelectionChangedEventArgs>? SelectionChanged;

    /// <inheritdoc />
    public event EventHandler<RevitModelChangedEventArgs>? ModelChanged;

    /// <inheritdoc />
    public event EventHandler? ActiveContextChanged;

    /// <inheritdoc />
    public bool HasActiveDocument => _uiApplication?.ActiveUIDocument?.Document != null;

    /// <summary>
    /// Subscribes to application-level events (call from <see cref="IExternalApplication.OnStartup"/>).
    /// </summary>
    public void Subscribe()
    {
        _controlledApplication.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;
        _controlledApplication.ControlledApplication.DocumentChanged += OnDocumentChanged;
        _controlledApplication.ControlledApplication.DocumentOpened += OnDocumentOpened;
        _controlledApplication.ControlledApplication.DocumentClosed += OnDocumentClosed;
        _controlledApplication.ViewActivated += OnViewActivated;
    }

    /// <summary>
    /// Unsubscribes from events (call from <see cref="IExternalApplication.OnShutdown"/>).
    /// </summary>
    public void Unsubscribe()
    {
        _controlledApplication.ControlledApplication.ApplicationInitialized -= OnApplicationInitialized;
        _controlledApplication.ControlledApplication.DocumentChanged -= OnDocumentChanged;
        _controlledApplication.ControlledApplication.DocumentOpened -= OnDocumentOpened;
        _controlledApplication.ControlledApplication.DocumentClosed -= OnDocumentClosed;
        _controlledApplication.ViewActivated -= OnViewActivated;
        // The selection handler is only ever added during an attach, so it is removed only when a
        // UIApplication was captured.
        if (_uiApplication != null)
        {
            _uiApplication.SelectionChanged -= OnRevitSelectionChanged;
        }
    }

    /// <inheritdoc />
    public Task<T> RunAsync<T>(Func<UIApplication, T> work, CancellationToken cancellationToken = default)
        => _revitTask.RunAsync(work, cancellationToken);

    /// <inheritdoc />
    public Task RunAsync(Action<UIApplication> work, CancellationToken cancellationToken = default)
        => _revitTask.RunAsync(work, cancellationToken);

    /// <inheritdoc />
    public Task<T> RunOnDocumentAsync<T>(Func<UIDocument, Autodesk.Revit.DB.Document, T> work, CancellationToken cancellationToken = default)
        => _revitTask.RunAsync(app =>
        {
            // Runs inside the queued work item, before the caller's delegate, so work never
            // receives a null UI document or document; both missing cases throw
            // NoActiveDocumentException there.
            var uiDoc = app.ActiveUIDocument ?? throw new NoActiveDocumentException();
            var doc = uiDoc.Document ?? throw new NoActiveDocumentException();
            return work(uiDoc, doc);
        }, cancellationToken);

    private void OnApplicationInitialized(object? sender, ApplicationInitializedEventArgs e)
    {
        // If the sender is not an Application, nothing is attached here and OnViewActivated gets
        // the next chance.
        if (sender is RevitApplication application)
        {
            AttachUiApplication(new UIApplication(application));
        }
    }

    private void OnViewActivated(object? sender, ViewActivatedEventArgs e)
    {
        // Attach to UIApplication SelectionChanged once it's available.
        if (_uiApplication == null && sender is UIApplication uiApplication)
        {
            AttachUiApplication(uiApplication);
        }

        // Raised on every view activation, including ones after the UIApplication is already
        // attached.
        ActiveContextChanged?.Invoke(this, EventArgs.Empty);
    }

    private void AttachUiApplication(UIApplication uiApplication)
    {
        // The first attach wins, which keeps OnRevitSelectionChanged from being subscribed twice
        // when both initialization and view activation supply an application.
        if (_uiApplication != null)
        {
            return;
        }

        _uiApplication = uiApplication;
        _uiApplication.SelectionChanged += OnRevitSelectionChanged;
    }

    private void OnRevitSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // With no subscribers the selection is never read, so the conversion and its possible
        // failure are skipped.
        var handler = SelectionChanged;
        if (handler == null)
        {
            return;
        }

        IReadOnlyCollection<long> ids;
        try
        {
            // Each ElementId becomes its long Value; selecting elements 101 and 205 yields the
            // array [101, 205].
            ids = e.GetSelectedElements().Select(id => id.Value).ToArray();
        }
        catch (Exception ex)
        {
            // A failed read is logged and no SelectionChanged event is raised for that change.
            Infrastructure.Log.Warn("Could not read the current selection", ex);
            return;
        }

        handler(this, new RevitSelectionChangedEventArgs(ids));
    }

    private void OnDocumentChanged(object? sender, DocumentChangedEventArgs e)
    {
        // Only additions or deletions count as structural; a change with 0 added, 0 deleted and 3
        // modified elements gives false.
        var structural = e.GetAddedElementIds().Count > 0 || e.GetDeletedElementIds().Count > 0;
        ModelChanged?.Invoke(this, new RevitModelChangedEventArgs(structural));
    }

    private void OnDocumentOpened(object? sender, DocumentOpenedEventArgs e)
    {
        ActiveContextChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnDocumentClosed(object? sender, DocumentClosedEventArgs e)
    {
        ActiveContextChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Unsubscribe();
    }
}
