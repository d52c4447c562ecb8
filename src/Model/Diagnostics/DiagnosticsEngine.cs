using Autodesk.Revit.DB;

using ModelInspector.Infrastructure;
using ModelInspector.Services;

namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Runs every registered rule against a snapshot.
/// </summary>
public sealed class DiagnosticsEngine : IDiagnosticsEngine
{
    private readonly IReadOnlyList<IDiagnosticRule> _rules;

    public DiagnosticsEngine(IReadOnlyList<IDiagnosticRule> rules)
        => _rules = rules;

    public static DiagnosticsEngine CreateDefault() => new(
        [
            new HiddenElementsRule(),
            new HiddenConstraintsRule(),
            new UnusedGroupsRule(),
            new ImportedCadRule(),
            new ExplodedCadRule(),
            new DesignOptionRule(),
            new WarningDensityRule(),
        ]);

    // ------------------------------------------------------------------
    // Post-process: flags exploded-CAD geometry and hidden constraints,
    // using the lookup tables handed over by the scan, and appends hidden
    // constraints that the scanned elements do not contain.
    // ------------------------------------------------------------------

    public IReadOnlyList<ElementSnapshot> Apply(
        Document doc, View? view, IReadOnlyList<ElementSnapshot> elements,
        ScanLookups lookups, CancellationToken cancellationToken)
    {
        // Both tables are built before the element pass so each scanned element needs only two
        // hash lookups.
        HashSet<long> explodedCadIds = CollectExplodedCadIds(doc, lookups, cancellationToken);
        Dictionary<long, ElementSnapshot> constraints = CollectHiddenConstraints(doc, view, cancellationToken);

        // With nothing to flag or append, the input list is returned as is, with no copy.
        if (explodedCadIds.Count == 0 && constraints.Count == 0)
            return elements;

        var result = new List<ElementSnapshot>(elements.Count + constraints.Count);
        // Ids of the scanned elements, so a constraint already in the list is not appended a
        // second time.
        var present = new HashSet<long>(elements.Count);

        foreach (ElementSnapshot element in elements)
        {
            cancellationToken.ThrowIfCancellationRequested();
            present.Add(element.Id);

            ElementFlags flags = element.Flags;
            if (explodedCadIds.Contains(element.Id)) flags |= ElementFlags.ExplodedCad;
            if (constraints.ContainsKey(element.Id)) flags |= ElementFlags.HiddenConstraint;

            // An unchanged element keeps its original instance; only a changed one gets a new
            // record through the with-expression.
            result.Add(flags == element.Flags ? element : element with { Flags = flags });
        }

        // Hidden constraints missing from the scanned elements are added as new entries.
        foreach (KeyValuePair<long, ElementSnapshot> pair in constraints)
            if (!present.Contains(pair.Key))
                result.Add(pair.Value);

        return result;
    }

    private static HashSet<long> CollectExplodedCadIds(
        Document doc, ScanLookups lookups, CancellationToken cancellationToken)
    {
        var found = new HashSet<long>();
        // Without exploded-CAD styles from the scan no element can match, so the collector is
        // never run.
        if (!lookups.HasExplodedCadStyles) return found;

        // Only curves and text notes are checked as exploded geometry; a
        // multiclass filter collects both in one pass.
        var filter = new ElementMulticlassFilter(new List<Type> { typeof(CurveElement), typeof(TextNote) });

        foreach (Element element in new FilteredElementCollector(doc)
            .WhereElementIsNotElementType()
            .WherePasses(filter))
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Curves are matched by their line style's category and text notes by their own
                // category; any other type yields null and is ignored.
                long? styleId = element switch
                {
                    CurveElement curve => (curve.LineStyle as GraphicsStyle)?.GraphicsStyleCategory?.Id.Value,
                    TextNote => element.Category?.Id.Value,
                    _ => null,
                };

                if (styleId.HasValue && lookups.IsExplodedCadStyle(styleId.Value))
                    found.Add(element.Id.Value);
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException)
            {
                // Elements the API cannot read are skipped.
            }
        }

        return found;
    }

    private static Dictionary<long, ElementSnapshot> CollectHiddenConstraints(
        Document doc, View? view, CancellationToken cancellationToken)
    {
        var result = new Dictionary<long, ElementSnapshot>();
        // Without a view, or with a view template, there is nothing to compare against, so no
        // constraint is reported.
        if (view == null || view.IsTemplate) return result;

        // Every constraint of the active view, or of no view, that the active view does not show
        // is reported as hidden.
        try
        {
            // Constraints the view shows; every other constraint that is not drawn in another view
            // counts as hidden.
            HashSet<long> visibleInView = new FilteredElementCollector(doc, view.Id)
                .OfCategory(BuiltInCategory.OST_Constraints)
                .WhereElementIsNotElementType()
                .ToElementIds()
                .Select(id => id.Value)
                .ToHashSet();

            foreach (Element element in new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Constraints)
                .WhereElementIsNotElementType())
            {
                cancellationToken.ThrowIfCancellationRequested();

                long id = element.Id.Value;
                if (visibleInView.Contains(id)) continue;
                // A constraint drawn in another view belongs to that view, not hidden in this one.
                if (element.OwnerViewId != ElementId.InvalidElementId && element.OwnerViewId != view.Id) continue;

                // A synthetic entry for a constraint the scan may not hold, carrying both hidden
                // flags and a type id of 0.
                result[id] = new ElementSnapshot
                {
                    Id = id,
                    Name = SafeName(element),
                    CategoryId = (long)BuiltInCategory.OST_Constraints,
                    CategoryName = element.Category?.Name ?? "Constraints",
                    FamilyName = "<Constraints>",
                    TypeId = 0,
                    TypeName = element is Dimension dim ? dim.DimensionType?.Name ?? "Constraint" : "Constraint",
                    Flags = ElementFlags.HiddenInView | ElementFlags.HiddenConstraint,
                };
            }
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException ex)
        {
            Log.Warn("Constraint analysis failed", ex);
        }

        return result;
    }

    /// <summary>
    /// Falls back to "Constraint &lt;id&gt;" when the name is empty or reading it throws, so a row
    /// always has a label.
    /// </summary>
    private static string SafeName(Element element)
    {
        try
        {
            return string.IsNullOrEmpty(element.Name) ? $"Constraint {element.Id.Value}" : element.Name;
        }
        catch (Exception)
        {
            return $"Constraint {element.Id.Value}";
        }
    }

    /// <summary>Evaluates all rules; rule failures never break the rest.</summary>
    public IReadOnlyList<DiagnosticFinding> Evaluate(ModelSnapshot snapshot)
    {
        var findings = new List<DiagnosticFinding>(_rules.Count);

        foreach (IDiagnosticRule rule in _rules)
        {
            try
            {
                DiagnosticFinding? finding = rule.Evaluate(snapshot);
                // Null and zero-count findings are dropped, so rules that find nothing leave no
                // empty entries.
                if (finding is { Count: > 0 })
                    findings.Add(finding);
            }
            catch (Exception ex)
            {
                Log.Error($"Diagnostic rule '{rule.Id}' failed", ex);
            }
        }

        // Most severe first, then the largest count within a severity.
        return findings
            .OrderByDescending(f => f.Severity)
            .ThenByDescending(f => f.Count)
            .ToList();
    }
}
