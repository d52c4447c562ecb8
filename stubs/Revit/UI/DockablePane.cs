// Stand-in for Revit's API: dockable panes, which Revit asks their provider to set up when shown.
using System.Windows;

namespace Autodesk.Revit.UI;

public sealed class DockablePaneId
{
    public DockablePaneId(Guid guid) => Guid = guid;

    public Guid Guid { get; }
}

public static class DockablePanes
{
    public static class BuiltInDockablePanes
    {
        public static DockablePaneId ProjectBrowser { get; } = new(new Guid("0d5a1e38-7c47-4d34-9f0b-3a9a5c1d2e61"));
    }
}

public enum DockPosition
{
    Tabbed
}

public sealed class DockablePaneState
{
    public DockPosition DockPosition { get; set; }

    public DockablePaneId? TabBehind { get; set; }
}

public sealed class DockablePaneProviderData
{
    public FrameworkElement? FrameworkElement { get; set; }

    public DockablePaneState? InitialState { get; set; }
}

public interface IDockablePaneProvider
{
    void SetupDockablePane(DockablePaneProviderData data);
}

public sealed class DockablePane
{
    private readonly IDockablePaneProvider _provider;

    internal DockablePane(IDockablePaneProvider provider) => _provider = provider;

    /// <summary>Shows the pane as its provider sets it up.</summary>
    public void Show() => _provider.SetupDockablePane(new DockablePaneProviderData());
}
