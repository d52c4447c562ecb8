namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Embedded CAD imports travel with the file and drag in their own layers and
/// non-Revit line styles. Links are the recommended way in.
/// </summary>
public sealed class ImportedCadRule : IDiagnosticRule
{
    public string Id => "MI.IMPORTED_CAD";
    public string Title => "Imported CAD (not linked)";
    public DiagnosticSeverity Severity => DiagnosticSeverity.Warning;

    public DiagnosticFinding? Evaluate(ModelSnapshot snapshot)
    {
        List<long> ids = snapshot.Elements
            .Where(e => e.HasFlag(ElementFlags.ImportedCad))
            .Select(e => e.Id)
            .ToList();

        if (ids.Count == 0) return null;

        // Links are only counted for the message; their ids are not listed among the offenders.
        int links = snapshot.Elements.Count(e => e.HasFlag(ElementFlags.LinkedCad));

        return new DiagnosticFinding
        {
            RuleId = Id,
            Title = Title,
            Description =
                $"{ids.Count} CAD imports are embedded in this file" +
                (links > 0 ? $" (plus {links} CAD links)." : ".") +
                " Embedded imports increase file size and bring the CAD's layers and line styles into the model.",
            Severity = Severity,
            ElementIds = ids,
        };
    }
}
