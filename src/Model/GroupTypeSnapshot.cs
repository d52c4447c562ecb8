/*
 * Immutable group-type record; IsUnused is derived from PlacedInstanceCount and is true only when
 * that count is exactly zero.
 */
namespace ModelInspector.Model;

public sealed record GroupTypeSnapshot
{
    public required long Id { get; init; }
    public required string Name { get; init; }
    public required bool IsModelGroup { get; init; }
    public required int PlacedInstanceCount { get; init; }

    public bool IsUnused => PlacedInstanceCount == 0;
}
