namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Exploded imports leave many single Lines and TextNotes behind, each a full
/// Revit element, which slows the model and bloats its line-style list.
/// </summary>
public sealed class ExplodedCadRule : FlagRuleBase
{
    /// <summary>
    /// Depends on the exploded-CAD flag that the engine's post-process sets; this rule reads only
    /// the flag.
    /// </summary>
    public override string Id => "MI.EXPLODED_CAD";
    public override string Title => "Exploded CAD geometry";
    /// <summary>
    /// Critical, so it sorts ahead of warning-level findings of any count.
    /// </summary>
    public override DiagnosticSeverity Severity => DiagnosticSeverity.Critical;
    protected override ElementFlags Flag => ElementFlags.ExplodedCad;

    protected override string DescribeCount(int count) =>
        $"{count} lines or text notes come from an exploded CAD import. " +
        "Every one of them is a full Revit element: this is the most common cause of slow files " +
        "and of line styles multiplying out of control.";
}

public sealed class DesignOptionRule : FlagRuleBase
{
    public override string Id => "MI.DESIGN_OPTIONS";
    public override string Title => "Elements in design options";
    public override DiagnosticSeverity Severity => DiagnosticSeverity.Info;
    protected override ElementFlags Flag => ElementFlags.InDesignOption;

    protected override string DescribeCount(int count) =>
        $"{count} elements belong to a design option. " +
        "Check that options which were never accepted are still needed.";
}
