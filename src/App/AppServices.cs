/*
 * Builds and owns the add-in's runtime objects. Build creates and initializes the Revit task
 * runner, gives it to a context that then subscribes to the controlled application, and builds the
 * warning, selection, navigation and scanning services on that context. It then creates the view
 * model over them and the pane that displays it. The private constructor leaves Build as the only
 * way to get an instance. Dispose releases the parts in reverse order of creation.
 */
using Autodesk.Revit.UI;

using ModelInspector.Model.Diagnostics;
using ModelInspector.Revit;
using ModelInspector.Services;
using ModelInspector.ViewModels;
using ModelInspector.Views;

namespace ModelInspector.App;

/// <summary>
/// Hand-rolled composition root that wires the add-in's services together.
/// </summary>
public sealed class AppServices : IDisposable
{
    /// <summary>
    /// Set by the first Dispose call, so any later call returns at once.
    /// </summary>
    private bool _disposed;

    private AppServices(
        RevitTask revitTask,
        RevitContext context,
        InspectorViewModel viewModel,
        InspectorPane pane)
    {
        RevitTask = revitTask;
        Context = context;
        ViewModel = viewModel;
        Pane = pane;
    }

    public RevitTask RevitTask { get; }
    public RevitContext Context { get; }
    public InspectorViewModel ViewModel { get; }
    public InspectorPane Pane { get; }

    public static AppServices Build(UIControlledApplication controlledApplication)
    {
        var revitTask = new RevitTask();
        revitTask.Initialize();

        var context = new RevitContext(controlledApplication, revitTask);
        // The context subscribes here, before any service that depends on it is created.
        context.Subscribe();

        var warnings = new WarningService(context);
        var selection = new SelectionService(context);
        var navigation = new ViewNavigationService(context);
        // A single engine instance is passed to both the scanner and the view model.
        var engine = DiagnosticsEngine.CreateDefault();
        var scanner = new ModelScanner(context, warnings, engine);

        var viewModel = new InspectorViewModel(context, scanner, warnings, selection, navigation, engine);
        var pane = new InspectorPane(viewModel);

        return new AppServices(revitTask, context, viewModel, pane);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        // The view model is released first because it was built on the context, and the context
        // before the task runner it was given.
        ViewModel.Dispose();
        Context.Dispose();
        RevitTask.Dispose();
    }
}
