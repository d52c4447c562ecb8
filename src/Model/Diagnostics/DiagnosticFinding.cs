namespace ModelInspector.Model.Diagnostics;

public sealed record DiagnosticFinding
{
    public required string RuleId { get; init; }
    public required string Title { get; init; }
    public required string Description { get; init; }
    public required DiagnosticSeverity Severity { get; init; }
    /// <summary>
    /// The list is stored as given, not copied, and Count reads it each time it is used.
    /// </summary>
    public required IReadOnlyList<long> ElementIds { get; init; }

    /// <summary>
    /// Count of elements associated with this finding. Always equal to
    /// ElementIds.Count.
    /// </summary>
    public int Count => ElementIds.Count;
}
