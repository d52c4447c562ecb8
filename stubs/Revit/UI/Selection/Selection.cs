// Stand-in for Revit's API: the current selection of the active document.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI.Selection;

public sealed class Selection
{
    private readonly Application _application;
    private List<ElementId> _ids = new();

    internal Selection(Application application) => _application = application;

    public ICollection<ElementId> GetElementIds() => _ids.ToList();

    /// <summary>Replaces the selection and, as in Revit, raises SelectionChanged.</summary>
    public void SetElementIds(ICollection<ElementId> elementIds)
    {
        _ids = elementIds.ToList();
        _application.SelectionChanged?.Invoke(new UIApplication(_application), new SelectionChangedEventArgs(_ids.ToList()));
    }
}
