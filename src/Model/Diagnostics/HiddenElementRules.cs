/*
 * FlagRuleBase implements Evaluate for rules that look for a single ElementFlags bit. It collects
 * the ids of the snapshot elements that carry the bit and returns null when there are none.
 * Otherwise it builds a finding from the subclass's Id, Title, Severity and DescribeCount text.
 * The two rules here only supply those members. Evaluate is virtual, so a subclass can replace the
 * whole check.
 */
namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Shared shape of the per-flag rules: group elements by a flag, explain the
/// consequence, point at the offenders.
/// </summary>
public abstract class FlagRuleBase : IDiagnosticRule
{
    public abstract string Id { get; }
    public abstract string Title { get; }
    public abstract DiagnosticSeverity Severity { get; }

    protected abstract ElementFlags Flag { get; }

    /// <summary>
    /// Called only with the number of matching ids, which is at least 1 when reached from Evaluate.
    /// </summary>
    protected abstract string DescribeCount(int count);

    /// <summary>
    /// Ids keep the order of snapshot.Elements. For example, if two of five elements carry the
    /// flag, DescribeCount(2) produces the text and the finding lists those two ids.
    /// </summary>
    public virtual DiagnosticFinding? Evaluate(ModelSnapshot snapshot)
    {
        List<long> ids = snapshot.Elements
            .Where(e => e.HasFlag(Flag))
            .Select(e => e.Id)
            .ToList();

        // Returning null rather than an empty finding is how the rule reports that it found
        // nothing.
        if (ids.Count == 0) return null;

        return new DiagnosticFinding
        {
            RuleId = Id,
            Title = Title,
            Description = DescribeCount(ids.Count),
            Severity = Severity,
            ElementIds = ids,
        };
    }
}

public sealed class HiddenElementsRule : FlagRuleBase
{
    public override string Id => "MI.HIDDEN_ELEMENTS";
    public override string Title => "Elements hidden in the active view";
    public override DiagnosticSeverity Severity => DiagnosticSeverity.Warning;
    protected override ElementFlags Flag => ElementFlags.HiddenInView;

    protected override string DescribeCount(int count) =>
        $"{count} elements are hidden manually (Hide in view > Elements). " +
        "They will not appear on printed sheets and are easy to miss during visual checks.";
}

public sealed class HiddenConstraintsRule : FlagRuleBase
{
    public override string Id => "MI.HIDDEN_CONSTRAINTS";
    public override string Title => "Hidden constraints";
    public override DiagnosticSeverity Severity => DiagnosticSeverity.Critical;
    /// <summary>
    /// An element that carries both HiddenInView and HiddenConstraint is counted by this rule and
    /// by HiddenElementsRule.
    /// </summary>
    protected override ElementFlags Flag => ElementFlags.HiddenConstraint;

    protected override string DescribeCount(int count) =>
        $"{count} constraints (locked alignments or constraining dimensions) are not visible " +
        "in the active view. They can move elements unexpectedly while editing.";
}
