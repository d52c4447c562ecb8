/*
 * Immutable scan options: Scope must be set at creation, and diagnostics and warnings are included
 * by default.
 */
using ModelInspector.Model;

namespace ModelInspector.Services;

public sealed record ScanRequest
{
    public required InspectorScope Scope { get; init; }

    public bool IncludeDiagnostics { get; init; } = true;

    public bool IncludeWarnings { get; init; } = true;

    /// <summary>
    /// Off unless set, unlike the two flags above.
    /// </summary>
    public bool IncludeAnnotations { get; init; }

    /// <summary>
    /// Empty by default, never null unless set so.
    /// </summary>
    public string SearchText { get; init; } = string.Empty;
}
