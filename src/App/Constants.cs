/*
 * Holds the fixed identifiers and display strings for the ribbon tab, panel, buttons and dockable
 * pane. The pane id is built from a constant Guid, so registering and showing the pane always use
 * the same value.
 */
using Autodesk.Revit.UI;

namespace ModelInspector.App;

public static class Constants
{
    public const string ProductId = "model-inspector";
    public const string ProductDisplayName = "Model Inspector";
    public const string SuiteName = "Syvonor";
    public const string SupportEmail = "support@vendor.example";

    public const string ProductTagline =
        "Browses the model by Category, Family, Type and Instance, manages warnings and reports what the model is hiding.";

    public const string BuiltForRevitVersion = "2027";

    public const string RibbonTabName = "Syvonor";
    public const string RibbonPanelName = "Syvonor Tools";
    public const string HelpButtonName = "RaldaLiaHelpCommand";
    public const string InspectorButtonName = "ModelInspectorCommand";
    public const string PaneTitle = "Model Inspector";

    /// <summary>Stable id for the dockable pane.</summary>
    public static readonly Guid InspectorPaneGuid = new("6F1A83C4-2D97-4E15-8B3F-9C0D47EA5B62");

    /// <summary>
    /// Static initializers run in textual order, so the Guid field above is already set when this
    /// id is created, and every read returns that one instance.
    /// </summary>
    public static DockablePaneId InspectorPaneId { get; } = new(InspectorPaneGuid);
}
