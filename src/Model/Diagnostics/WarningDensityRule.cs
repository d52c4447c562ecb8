/*
 * Divides the warning count by the element count and reports when the ratio reaches 0.01, listing
 * the elements flagged HasWarning. Findings are emitted at Critical severity.
 */
using System.Globalization;

namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Reports models whose warning count reaches 1% of their element count.
/// </summary>
public sealed class WarningDensityRule : IDiagnosticRule
{
    private const double CriticalRatio = 0.01;

    public string Id => "MI.WARNING_DENSITY";
    public string Title => "High warning density";
    public DiagnosticSeverity Severity => DiagnosticSeverity.Warning;

    public DiagnosticFinding? Evaluate(ModelSnapshot snapshot)
    {
        // Skips empty snapshots, which also keeps the division below from having a zero divisor.
        if (snapshot.Elements.Count == 0 || snapshot.Warnings.Count == 0) return null;

        double ratio = (double)snapshot.Warnings.Count / snapshot.Elements.Count;
        // Exactly 1% is reported. For example, 1,000 warnings over 100,000 elements gives 0.01 and
        // passes, while 999 gives 0.00999 and is skipped.
        if (ratio < CriticalRatio) return null;

        List<long> ids = snapshot.Elements
            .Where(e => e.HasFlag(ElementFlags.HasWarning))
            .Select(e => e.Id)
            .ToList();

        // The ratio can pass while no element carries HasWarning, and then no finding is returned.
        if (ids.Count == 0) return null;

        return new DiagnosticFinding
        {
            RuleId = Id,
            Title = Title,
            Description = string.Format(CultureInfo.InvariantCulture,
                "{0} warnings across {1} elements ({2:P2}). Above 1% a model tends to degrade in both performance and reliability.",
                snapshot.Warnings.Count, snapshot.Elements.Count, ratio),
            Severity = DiagnosticSeverity.Critical,
            ElementIds = ids,
        };
    }
}
