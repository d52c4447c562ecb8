// Stand-in for Revit's API: element collection and the filters the add-in passes to it.
using System.Collections;

namespace Autodesk.Revit.DB;

public sealed class FilteredElementCollector : IEnumerable<Element>
{
    private IEnumerable<Element> _elements;

    /// <summary>Every element of the document.</summary>
    public FilteredElementCollector(Document document) => _elements = document.Elements;

    /// <summary>The elements that the view shows.</summary>
    public FilteredElementCollector(Document document, ElementId viewId)
    {
        var view = document.GetElement(viewId) as View
                   ?? throw new Exceptions.ArgumentException($"{viewId} is not a view of the document.");
        _elements = document.Elements.Where(view.Shows);
    }

    /// <summary>Just the given elements, in document order.</summary>
    public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
    {
        if (elementIds.Count == 0)
            throw new Exceptions.ArgumentException("The element id collection is empty.");
        var ids = elementIds.Select(id => id.Value).ToHashSet();
        _elements = document.Elements.Where(e => ids.Contains(e.Id.Value));
    }

    public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);

    public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);

    public FilteredElementCollector WhereElementIsViewIndependent() =>
        Where(e => e.OwnerViewId == ElementId.InvalidElementId);

    public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

    public FilteredElementCollector OfCategory(BuiltInCategory category) =>
        Where(e => e.Category?.Id.Value == (long)category);

    public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

    public ICollection<ElementId> ToElementIds() => _elements.Select(e => e.Id).ToList();

    /// <summary>
    /// Enumerates, and ToElementIds collects, even when no filter was applied, unlike Revit, which
    /// throws InvalidOperationException for a collector without a filter.
    /// </summary>
    public IEnumerator<Element> GetEnumerator() => _elements.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private FilteredElementCollector Where(Func<Element, bool> predicate)
    {
        _elements = _elements.Where(predicate);
        return this;
    }
}

public abstract class ElementFilter
{
    public abstract bool PassesFilter(Element element);
}

/// <summary>Passes elements of any of the classes, subclasses included.</summary>
public sealed class ElementMulticlassFilter : ElementFilter
{
    private readonly IList<Type> _types;

    public ElementMulticlassFilter(IList<Type> types) => _types = types;

    public override bool PassesFilter(Element element) => _types.Any(t => t.IsInstanceOfType(element));
}

public sealed class ElementCategoryFilter : ElementFilter
{
    private readonly BuiltInCategory _category;

    public ElementCategoryFilter(BuiltInCategory category) => _category = category;

    public override bool PassesFilter(Element element) => element.Category?.Id.Value == (long)_category;
}
