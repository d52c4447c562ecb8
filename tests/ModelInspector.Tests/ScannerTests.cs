/*
 * Tests scanning through Session.Scanner.ScanAsync against the SampleModel. It checks the flags,
 * names and summaries in a full snapshot, and which elements each InspectorScope and search text
 * collect. Every scan runs through session.Run, and the expected ids come from the model's
 * properties.
 */
using Autodesk.Revit.DB;
using ModelInspector.Model;
using ModelInspector.Services;
using static ModelInspector.Model.ElementFlags;

namespace ModelInspector.Tests;

public class ScannerTests
{
    [Fact]
    public async Task Entire_model_scan_flags_each_element_as_the_active_view_and_the_document_give_it()
    {
        using var session = new Session();
        SampleModel model = session.Open();

        // This scan does not set IncludeAnnotations. The dictionary below lists every scanned
        // element, so the exploded line and the shown constraint must be absent, while the hidden
        // constraint is still there.
        ModelSnapshot snapshot = await session.Run(session.Scanner.ScanAsync(new ScanRequest { Scope = InspectorScope.EntireModel }));

        var flags = snapshot.Elements.ToDictionary(e => e.Id, e => e.Flags);
        Assert.Equal(new Dictionary<long, ElementFlags>
        {
            [model.Group.Id.Value] = None,
            [model.WallA.Id.Value] = Pinned | HasWarning,
            [model.WallB.Id.Value] = HiddenInView | HasWarning,
            [model.WallC.Id.Value] = HiddenByWorkset,
            [model.Door.Id.Value] = CategoryHiddenInView | InGroup | InDesignOption,
            [model.Floor.Id.Value] = HiddenByViewFilter,
            [model.Import.Id.Value] = ImportedCad,
            [model.Link.Id.Value] = LinkedCad,
            [model.HiddenConstraint.Id.Value] = HiddenInView | HiddenConstraint,
        }, flags);

        ElementSnapshot wall = snapshot.Elements.Single(e => e.Id == model.WallA.Id.Value);
        Assert.Equal(("Walls", "Basic Wall", "Generic 200", "Level 1", "Architecture"),
            (wall.CategoryName, wall.FamilyName, wall.TypeName, wall.LevelName, wall.WorksetName));
        Assert.Equal("Option 1", snapshot.Elements.Single(e => e.Id == model.Door.Id.Value).DesignOptionName);
        // A type without a family name is a system family; an element without a type has neither.
        Assert.Equal(("<System family>", "Core"), snapshot.Elements.Where(e => e.Id == model.Group.Id.Value).Select(e => (e.FamilyName, e.TypeName)).Single());
        Assert.Equal(("<No family>", "<No type>"), snapshot.Elements.Where(e => e.Id == model.Import.Id.Value).Select(e => (e.FamilyName, e.TypeName)).Single());
        Assert.Equal(("Tower", "Level 1", model.Plan.Id.Value), (snapshot.DocumentTitle, snapshot.ActiveViewName, snapshot.ActiveViewId));
        // One warning, with its elements written as "category: name" and joined by " | ".
        Assert.Equal("Walls: Wall A | Walls: Wall B", Assert.Single(snapshot.Warnings).ElementsSummary);
        // Group types come in the order they were added. Core counts its one placed Group, and
        // Tags is marked as a detail group.
        Assert.Equal(new[] { ("Core", true, 1), ("Stair", true, 0), ("Tags", false, 0) },
            snapshot.GroupTypes.Select(g => (g.Name, g.IsModelGroup, g.PlacedInstanceCount)));
    }

    [Fact]
    public async Task Each_scope_collects_its_own_elements()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        // Scans with diagnostics off and keeps only the element ids, in snapshot order.
        async Task<long[]> Scan(InspectorScope scope, string search = "") =>
            (await session.Run(session.Scanner.ScanAsync(new ScanRequest { Scope = scope, SearchText = search, IncludeDiagnostics = false })))
            .Elements.Select(e => e.Id).ToArray();
        long[] Ids(params Element[] elements) => elements.Select(e => e.Id.Value).ToArray();

        // The plan hides Wall B and the doors; its own lines and constraints are annotations.
        Assert.Equal(Ids(model.Group, model.WallA, model.WallC, model.Floor, model.Import, model.Link), await Scan(InspectorScope.ActiveView));
        // The ImportedCad scope takes both imports and also the line drawn with an import layer.
        Assert.Equal(Ids(model.Import, model.Link, model.ExplodedLine), await Scan(InspectorScope.ImportedCad));
        // The Levels scope must return exactly the ids of the entire-model scope, in the same
        // order.
        Assert.Equal(await Scan(InspectorScope.EntireModel), await Scan(InspectorScope.Levels));

        // Nothing is selected at first. After Door and then Wall A are selected, they come back
        // with Wall A first, the order in which the model added them.
        Assert.Empty(await Scan(InspectorScope.CurrentSelection));
        await session.Run(session.Selection.SelectAsync(new[] { model.Door.Id.Value, model.WallA.Id.Value }));
        Assert.Equal(Ids(model.WallA, model.Door), await Scan(InspectorScope.CurrentSelection));

        // Search matches names, types, families and categories in any case, and ids only whole.
        Assert.Equal(Ids(model.Door), await Scan(InspectorScope.EntireModel, "single-FLUSH"));
        Assert.Equal(Ids(model.WallA), await Scan(InspectorScope.EntireModel, model.WallA.Id.Value.ToString()));
        // Dropping the last digit leaves part of Wall A's id, and that matches nothing.
        Assert.Empty(await Scan(InspectorScope.EntireModel, model.WallA.Id.Value.ToString()[..^1]));
    }
}
