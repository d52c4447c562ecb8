/*
 * Tests the checks that run after a scan. The scanner sets flags on exploded CAD lines and hidden
 * constraints, and DiagnosticsEngine.Evaluate turns a ModelSnapshot into an ordered list of
 * findings. Two tests scan the SampleModel through a Session. The others build a ModelSnapshot by
 * hand with the Snapshot helper and call the engine, or one rule, directly.
 */
using Autodesk.Revit.DB;
using ModelInspector.Model;
using ModelInspector.Model.Diagnostics;
using ModelInspector.Services;
using static ModelInspector.Model.ElementFlags;

namespace ModelInspector.Tests;

public class DiagnosticsTests
{
    [Fact]
    public async Task Scan_applies_the_cad_and_constraint_flags_and_evaluate_orders_the_findings()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        // A constraint drawn in another view is not hidden in the active one.
        View section = model.Add(new View { Name = "Section 1" });
        Dimension elsewhere = model.Add(new Dimension { Category = model.ShownConstraint.Category, OwnerViewId = section.Id });

        ModelSnapshot snapshot = await session.Run(session.Scanner.ScanAsync(
            new ScanRequest { Scope = InspectorScope.EntireModel, IncludeAnnotations = true }));

        // The hidden constraint is among the scanned annotations, so it is flagged, not added again.
        Assert.Equal(ExplodedCad, snapshot.Elements.Single(e => e.Id == model.ExplodedLine.Id.Value).Flags);
        // Both plan dimensions share a type and a view, but only HiddenConstraint is in the plan's
        // hidden list, so only it gets flags.
        Assert.Equal(None, snapshot.Elements.Single(e => e.Id == model.ShownConstraint.Id.Value).Flags);
        Assert.Equal(HiddenInView | HiddenConstraint, snapshot.Elements.Single(e => e.Id == model.HiddenConstraint.Id.Value).Flags);
        // elsewhere has the constraint category too, yet it expects no flag at all.
        Assert.Equal(None, snapshot.Elements.Single(e => e.Id == elsewhere.Id.Value).Flags);

        IReadOnlyList<DiagnosticFinding> findings = session.Engine.Evaluate(snapshot);

        // Evaluate must return the seven findings of this snapshot in exactly this order, with
        // warning density first.
        Assert.Equal(
            new[] { "MI.WARNING_DENSITY", "MI.HIDDEN_CONSTRAINTS", "MI.EXPLODED_CAD", "MI.HIDDEN_ELEMENTS", "MI.UNUSED_GROUPS", "MI.IMPORTED_CAD", "MI.DESIGN_OPTIONS" },
            findings.Select(f => f.RuleId));
        DiagnosticFinding groups = findings.Single(f => f.RuleId == "MI.UNUSED_GROUPS");
        // Stair (model) and Tags (detail) have no placed Group while Core has one, which gives the
        // counts 2, 1 and 1.
        Assert.StartsWith("2 group types have no placed instances (1 model, 1 detail).", groups.Description);
        // Links are named in the text only; the offenders are the embedded imports.
        DiagnosticFinding imports = findings.Single(f => f.RuleId == "MI.IMPORTED_CAD");
        // Only Import's id is listed because Link has IsLinked set, while the description still
        // counts each kind, 1 and 1.
        Assert.Equal(new[] { model.Import.Id.Value }, imports.ElementIds);
        Assert.StartsWith("1 CAD imports are embedded in this file (plus 1 CAD links).", imports.Description);
    }

    [Fact]
    public async Task A_view_template_reports_no_hidden_constraints()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        // Making the active plan a template is the only change: HiddenConstraint stays in its
        // hidden list, yet no element may carry the flag.
        model.Plan.IsTemplate = true;

        ModelSnapshot snapshot = await session.Run(session.Scanner.ScanAsync(new ScanRequest { Scope = InspectorScope.EntireModel }));

        Assert.DoesNotContain(snapshot.Elements, e => e.HasFlag(HiddenConstraint));
    }

    [Fact]
    public void A_failing_rule_leaves_the_other_findings()
    {
        // FailingRule comes first and throws from Evaluate, and the engine must still return the
        // finding of the rule after it.
        var engine = new DiagnosticsEngine(new IDiagnosticRule[] { new FailingRule(), new UnusedGroupsRule() });
        // One model group type with no placed instance is enough for UnusedGroupsRule to report.
        var snapshot = Snapshot(Array.Empty<ElementSnapshot>(), 0,
            new GroupTypeSnapshot { Id = 7, Name = "Core", IsModelGroup = true, PlacedInstanceCount = 0 });

        Assert.Equal("MI.UNUSED_GROUPS", Assert.Single(engine.Evaluate(snapshot)).RuleId);
    }

    [Fact]
    public void Warning_density_is_reported_from_one_percent()
    {
        var rule = new WarningDensityRule();
        ElementSnapshot[] Elements(int count) => Enumerable.Range(1, count)
            .Select(i => new ElementSnapshot
            {
                Id = i, Name = "Wall", CategoryId = 1, CategoryName = "Walls", FamilyName = "Basic Wall", TypeId = 2, TypeName = "Generic",
                Flags = i == 1 ? HasWarning : None,
            }).ToArray();

        // Each snapshot has one warning naming element 1, the only element flagged HasWarning.
        // With 100 elements that is 1/100 = 1%, and the rule reports Critical with element 1. With
        // 101 elements it is about 0.99%, and the rule returns null.
        DiagnosticFinding? atOnePercent = rule.Evaluate(Snapshot(Elements(100), warnings: 1));

        Assert.Equal(DiagnosticSeverity.Critical, atOnePercent!.Severity);
        Assert.Equal(new long[] { 1 }, atOnePercent.ElementIds);
        Assert.Null(rule.Evaluate(Snapshot(Elements(101), warnings: 1)));
    }

    /// <summary>
    /// Builds a snapshot in which every warning names element 1 as failing, with the given group
    /// types and fixed values for the rest.
    /// </summary>
    private static ModelSnapshot Snapshot(IReadOnlyList<ElementSnapshot> elements, int warnings, params GroupTypeSnapshot[] groupTypes) =>
        new(elements,
            Enumerable.Range(0, warnings).Select(_ => new WarningSnapshot
            {
                Description = "Overlap", DefinitionGuid = "0", Severity = "Warning",
                FailingElementIds = new long[] { 1 }, AdditionalElementIds = Array.Empty<long>(), ElementsSummary = "Walls: Wall",
            }).ToList(),
            groupTypes, "Tower", "Level 1", 1, TimeSpan.Zero);

    /// <summary>
    /// A rule whose Evaluate always throws, used to check that one broken rule does not cost the
    /// other findings.
    /// </summary>
    private sealed class FailingRule : IDiagnosticRule
    {
        public string Id => "TEST.FAILING";
        public string Title => "Failing";
        public DiagnosticSeverity Severity => DiagnosticSeverity.Critical;
        public DiagnosticFinding Evaluate(ModelSnapshot snapshot) => throw new InvalidOperationException("broken rule");
    }
}
