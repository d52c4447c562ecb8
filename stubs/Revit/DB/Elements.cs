// Stand-in for Revit's API: the element classes that the add-in reads. The setters are the host's
// side: the example and the tests use them to build a document as Revit would have loaded it.
namespace Autodesk.Revit.DB;

public class Element
{
    /// <summary>Given by <see cref="Document.Add{T}"/>; invalid until the element is added.</summary>
    public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

    public Document Document { get; internal set; } = null!;

    public string Name { get; set; } = string.Empty;

    public Category? Category { get; set; }

    /// <summary>Host side: the type that <see cref="GetTypeId"/> answers.</summary>
    public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

    public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

    public ElementId GroupId { get; set; } = ElementId.InvalidElementId;

    public bool Pinned { get; set; }

    public DesignOption? DesignOption { get; set; }

    /// <summary>0 until the host puts the element on a user workset.</summary>
    public WorksetId WorksetId { get; set; } = new(0);

    /// <summary>The view a view-specific element (a detail line, a text note) belongs to.</summary>
    public ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;

    public ElementId GetTypeId() => TypeId;

    /// <summary>True when the element itself is hidden in the view (Hide in view > Elements).</summary>
    public bool IsHidden(View view) => view.IsElementHidden(Id);
}

public class ElementType : Element
{
    public string FamilyName { get; set; } = string.Empty;
}

public class GroupType : ElementType
{
}

public class DimensionType : ElementType
{
}

public class Level : Element
{
}

public class DesignOption : Element
{
}

public class Group : Element
{
}

public class Dimension : Element
{
    public DimensionType? DimensionType { get; set; }
}

public class TextNote : Element
{
}

public class PointCloudInstance : Element
{
}

public class ImportInstance : Element
{
    public bool IsLinked { get; set; }
}

public class GraphicsStyle : Element
{
    public Category? GraphicsStyleCategory { get; set; }
}

public class CurveElement : Element
{
    /// <summary>A <see cref="GraphicsStyle"/> in a real document.</summary>
    public Element? LineStyle { get; set; }
}

public class ParameterFilterElement : Element
{
    private readonly ElementFilter _filter;

    public ParameterFilterElement(ElementFilter filter) => _filter = filter;

    public ElementFilter GetElementFilter() => _filter;
}
