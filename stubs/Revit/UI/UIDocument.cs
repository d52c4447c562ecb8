// Stand-in for Revit's API: the open document's UI side, its selection and zooming to elements.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI;

public sealed class UIDocument
{
    private readonly Application _application;

    internal UIDocument(Application application, Document document)
    {
        _application = application;
        Document = document;
        Selection = new Selection.Selection(application);
    }

    public Document Document { get; }

    public UIApplication Application => new(_application);

    public Selection.Selection Selection { get; }

    /// <summary>
    /// Zooms the active view to the elements. When the view does not show one of them, Revit asks
    /// first: the dialog goes to DialogBoxShowing, and is shown when no handler answers it.
    /// </summary>
    public void ShowElements(ICollection<ElementId> elementIds)
    {
        var view = Document.ActiveView;
        if (elementIds.All(id => view is not null && Document.GetElement(id) is { } e && view.Shows(e))) return;

        var dialog = new DialogBoxShowingEventArgs("TaskDialog_Cannot_Zoom_To_Selection");
        _application.DialogBoxShowing?.Invoke(Application, dialog);
        if (!dialog.IsOverridden)
            TaskDialog.Show("Revit", "None of the elements can be shown in the active view, or only some of them.");
    }
}
