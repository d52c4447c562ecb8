// Stand-in for Revit's API: a view and what it shows. The Set and Hide members are the host's side.
namespace Autodesk.Revit.DB;

public enum ViewType
{
    FloorPlan,
    Schedule,
    DrawingSheet
}

public enum TemporaryViewMode
{
    TemporaryHideIsolate
}

public class View : Element
{
    private readonly HashSet<long> _hiddenElements = new();
    private readonly HashSet<long> _hiddenCategories = new();
    private readonly Dictionary<long, bool> _filterVisibility = new();
    private readonly Dictionary<int, WorksetVisibility> _worksetVisibility = new();
    private HashSet<long>? _isolated;

    public bool IsTemplate { get; set; }

    public ViewType ViewType { get; set; } = ViewType.FloorPlan;

    public bool GetCategoryHidden(ElementId categoryId) => _hiddenCategories.Contains(categoryId.Value);

    public void SetCategoryHidden(ElementId categoryId, bool hide)
    {
        if (hide) _hiddenCategories.Add(categoryId.Value);
        else _hiddenCategories.Remove(categoryId.Value);
    }

    public void HideElements(ICollection<ElementId> elementIds)
    {
        foreach (var id in elementIds) _hiddenElements.Add(id.Value);
    }

    public ICollection<ElementId> GetFilters() => _filterVisibility.Keys.Select(id => new ElementId(id)).ToList();

    /// <summary>Applies the filter to the view, its elements visible.</summary>
    public void AddFilter(ElementId filterId) => _filterVisibility[filterId.Value] = true;

    public bool GetFilterVisibility(ElementId filterId) =>
        _filterVisibility.TryGetValue(filterId.Value, out var visible)
            ? visible
            : throw new Exceptions.ArgumentException($"Filter {filterId} is not applied to view {Name}.");

    public void SetFilterVisibility(ElementId filterId, bool visible)
    {
        _ = GetFilterVisibility(filterId);
        _filterVisibility[filterId.Value] = visible;
    }

    public WorksetVisibility GetWorksetVisibility(WorksetId worksetId) =>
        _worksetVisibility.GetValueOrDefault(worksetId.IntegerValue, WorksetVisibility.UseGlobalSetting);

    public void SetWorksetVisibility(WorksetId worksetId, WorksetVisibility visibility) =>
        _worksetVisibility[worksetId.IntegerValue] = visibility;

    /// <summary>Templates, schedules and sheets have no temporary hide/isolate.</summary>
    public bool CanUseTemporaryVisibilityModes() =>
        !IsTemplate && ViewType is not (ViewType.Schedule or ViewType.DrawingSheet);

    public void IsolateElementsTemporary(ICollection<ElementId> elementIds)
    {
        EnsureTemporaryModeChange();
        _isolated = elementIds.Select(id => id.Value).ToHashSet();
    }

    public void DisableTemporaryViewMode(TemporaryViewMode mode)
    {
        EnsureTemporaryModeChange();
        _isolated = null;
    }

    internal bool IsElementHidden(ElementId elementId) => _hiddenElements.Contains(elementId.Value);

    /// <summary>
    /// Whether the view draws the element: a model element or one of this view's own, not hidden by
    /// element or by category, and among the isolated elements while an isolate is on.
    /// </summary>
    internal bool Shows(Element element) =>
        element is not (ElementType or View)
        && (element.OwnerViewId == ElementId.InvalidElementId || element.OwnerViewId == Id)
        && !IsElementHidden(element.Id)
        && !(element.Category is { } category && GetCategoryHidden(category.Id))
        && (_isolated is null || _isolated.Contains(element.Id.Value));

    private void EnsureTemporaryModeChange()
    {
        if (!CanUseTemporaryVisibilityModes())
            throw new Exceptions.ArgumentException($"View {Name} cannot use temporary view modes.");
        if (!Document.IsModifiable)
            throw new Exceptions.ApplicationException("The view can be modified only inside a started transaction.");
    }
}
