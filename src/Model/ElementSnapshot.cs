/*
 * Immutable record of one element's identity, category, family, type and placement; level,
 * workset, group and design-option values are optional and default to zero or empty.
 */
namespace ModelInspector.Model;

/// <summary>
/// Plain, immutable, UI/Revit-free representation of a single Revit element.
/// </summary>
public sealed record ElementSnapshot
{
    public required long Id { get; init; }
    public required string Name { get; init; }
    public required long CategoryId { get; init; }
    public required string CategoryName { get; init; }

    public required string FamilyName { get; init; }

    public required long TypeId { get; init; }
    public required string TypeName { get; init; }

    public long LevelId { get; init; }
    public string LevelName { get; init; } = string.Empty;

    public string WorksetName { get; init; } = string.Empty;

    public long GroupId { get; init; }
    public string DesignOptionName { get; init; } = string.Empty;

    public ElementFlags Flags { get; init; }

    /// <summary>
    /// True when any bit of flag is also set in Flags, so a multi-bit mask matches on one shared
    /// bit and a zero mask never matches.
    /// </summary>
    public bool HasFlag(ElementFlags flag) => (Flags & flag) != 0;
}
