namespace ModelInspector.Model.Diagnostics;

public enum DiagnosticSeverity
{
    Info,
    Warning,
    Critical
}

/// <summary>One finding of a model audit (unused groups, hidden constraints...).</summary>
public interface IDiagnosticRule
{
    /// <summary>
    /// Identifier of the rule, separate from its display Title.
    /// </summary>
    string Id { get; }
    string Title { get; }
    DiagnosticSeverity Severity { get; }

    /// <summary>Evaluates the snapshot.</summary>
    DiagnosticFinding? Evaluate(ModelSnapshot snapshot);
}
