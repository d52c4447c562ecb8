// Stand-in for Revit's API: element and workset ids, compared by value.
using System.Globalization;

namespace Autodesk.Revit.DB;

public sealed class ElementId : IEquatable<ElementId>
{
    public static readonly ElementId InvalidElementId = new(-1);

    public ElementId(long value) => Value = value;

    public long Value { get; }

    public bool Equals(ElementId? other) => other is not null && other.Value == Value;

    public override bool Equals(object? obj) => Equals(obj as ElementId);

    public override int GetHashCode() => Value.GetHashCode();

    public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);

    public static bool operator ==(ElementId? left, ElementId? right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(ElementId? left, ElementId? right) => !(left == right);
}

/// <summary>
/// With no == operator here, == compares references; Revit's WorksetId overloads == to compare
/// values.
/// </summary>
public sealed class WorksetId : IEquatable<WorksetId>
{
    public WorksetId(int value) => IntegerValue = value;

    public int IntegerValue { get; }

    public bool Equals(WorksetId? other) => other is not null && other.IntegerValue == IntegerValue;

    public override bool Equals(object? obj) => Equals(obj as WorksetId);

    public override int GetHashCode() => IntegerValue;
}
