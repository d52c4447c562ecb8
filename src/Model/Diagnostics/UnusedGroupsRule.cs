/*
 * Reports group types marked IsUnused, splits their count into model and detail types, and lists
 * the group type ids as the finding's elements.
 */
namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Group types with no instances. They stay in the Project Browser and in the
/// file until they are purged.
/// </summary>
public sealed class UnusedGroupsRule : IDiagnosticRule
{
    public string Id => "MI.UNUSED_GROUPS";
    public string Title => "Unused groups";
    public DiagnosticSeverity Severity => DiagnosticSeverity.Warning;

    public DiagnosticFinding? Evaluate(ModelSnapshot snapshot)
    {
        List<GroupTypeSnapshot> unused = snapshot.GroupTypes.Where(g => g.IsUnused).ToList();
        // No unused group types yields no finding.
        if (unused.Count == 0) return null;

        int modelTypes = unused.Count(g => g.IsModelGroup);
        // The detail count is derived, so any type not marked as a model group counts as detail.
        // For example, 5 unused types with 3 model groups give 2 detail.
        int detailTypes = unused.Count - modelTypes;

        return new DiagnosticFinding
        {
            RuleId = Id,
            Title = Title,
            Description =
                $"{unused.Count} group types have no placed instances " +
                $"({modelTypes} model, {detailTypes} detail). " +
                "They stay in the Project Browser and in the file until you run Purge Unused.",
            Severity = Severity,
            ElementIds = unused.Select(g => g.Id).ToList(),
        };
    }
}
