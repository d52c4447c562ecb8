// Stand-in for Revit's API: the UI side of the session that an add-in is handed.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

public enum Result
{
    Failed = -1,
    Succeeded = 0,
    Cancelled = 1
}

/// <summary>Handed to an external application's OnStartup and OnShutdown.</summary>
public sealed class UIControlledApplication
{
    private readonly Application _application;
    private readonly Dictionary<string, List<RibbonPanel>> _ribbonTabs = new();

    public UIControlledApplication(Application application) => _application = application;

    public ControlledApplication ControlledApplication => _application;

    public event EventHandler<ViewActivatedEventArgs>? ViewActivated
    {
        add => _application.ViewActivated += value;
        remove => _application.ViewActivated -= value;
    }

    /// <summary>
    /// The title is ignored here, whereas Revit shows it as the pane's caption.
    /// </summary>
    public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
    {
        if (!_application.DockablePanes.TryAdd(id.Guid, provider))
            throw new Exceptions.ArgumentException($"A dockable pane with id {id.Guid} is already registered.");
    }

    public void CreateRibbonTab(string tabName)
    {
        if (!_ribbonTabs.TryAdd(tabName, new List<RibbonPanel>()))
            throw new Exceptions.ArgumentException($"The ribbon tab '{tabName}' already exists.");
    }

    public List<RibbonPanel> GetRibbonPanels(string tabName) => Tab(tabName).ToList();

    public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
    {
        var panels = Tab(tabName);
        if (panels.Any(p => p.Name == panelName))
            throw new Exceptions.ArgumentException($"The panel '{panelName}' already exists in '{tabName}'.");
        var panel = new RibbonPanel(panelName);
        panels.Add(panel);
        return panel;
    }

    private List<RibbonPanel> Tab(string tabName) =>
        _ribbonTabs.TryGetValue(tabName, out var panels)
            ? panels
            : throw new Exceptions.ArgumentException($"There is no ribbon tab '{tabName}'.");
}

/// <summary>The running session; any number of instances see the same one.</summary>
public sealed class UIApplication
{
    private readonly Application _application;

    public UIApplication(Application application) => _application = application;

    public UIDocument? ActiveUIDocument => _application.ActiveUIDocument;

    /// <summary>The stand-in has no main window.</summary>
    public IntPtr MainWindowHandle => IntPtr.Zero;

    public event EventHandler<SelectionChangedEventArgs>? SelectionChanged
    {
        add => _application.SelectionChanged += value;
        remove => _application.SelectionChanged -= value;
    }

    public event EventHandler<DialogBoxShowingEventArgs>? DialogBoxShowing
    {
        add => _application.DialogBoxShowing += value;
        remove => _application.DialogBoxShowing -= value;
    }

    public DockablePane GetDockablePane(DockablePaneId id) =>
        _application.DockablePanes.TryGetValue(id.Guid, out var provider)
            ? new DockablePane(provider)
            : throw new Exceptions.ArgumentException($"No dockable pane with id {id.Guid} is registered.");
}

/// <summary>What Revit hands an external command: the session it runs in.</summary>
public sealed class ExternalCommandData
{
    public ExternalCommandData(UIApplication application) => Application = application;

    public UIApplication Application { get; }
}

/// <summary>
/// Both sets are empty classes here; Revit's ElementSet and CategorySet hold elements and
/// categories that can be added and counted.
/// </summary>
public sealed class ElementSet
{
}

public sealed class CategorySet
{
}

public interface IExternalApplication
{
    Result OnStartup(UIControlledApplication application);

    Result OnShutdown(UIControlledApplication application);
}

public interface IExternalCommand
{
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
}

public interface IExternalCommandAvailability
{
    bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
}
