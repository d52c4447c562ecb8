/*
 * Immutable record of one warning, holding its description, definition identifier, severity as
 * text, separate failing and additional element id lists, and an elements summary string.
 */
namespace ModelInspector.Model;

public sealed record WarningSnapshot
{
    public required string Description { get; init; }
    public required string DefinitionGuid { get; init; }
    public required string Severity { get; init; }
    public required IReadOnlyList<long> FailingElementIds { get; init; }
    public required IReadOnlyList<long> AdditionalElementIds { get; init; }
    public required string ElementsSummary { get; init; }
}
