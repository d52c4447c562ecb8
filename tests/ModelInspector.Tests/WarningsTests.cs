/*
 * Checks the warnings panel view model on hand-built snapshots, and the WarningService on failures
 * posted into a sample model. The panel is given the session's warning, selection and navigation
 * services, then loaded directly. Its grouping, placeholder child, summary text and filter are
 * checked. The service tests refresh and export through session.Run and inspect the element
 * summaries and the written HTML file.
 */
using Autodesk.Revit.DB;
using ModelInspector.Model;
using ModelInspector.ViewModels;

namespace ModelInspector.Tests;

public class WarningsTests
{
    [Fact]
    public void Warnings_panel_groups_by_description_most_frequent_first_and_filters()
    {
        using var session = new Session();
        var panel = new WarningsViewModel(session.Warnings, session.Selection, session.Navigation);

        // Four warnings are loaded, and two of them share the description "Highlighted walls
        // overlap.".
        panel.Load(new[]
        {
            Warning("Room is not enclosed.", "Rooms: Room 1", 5),
            Warning("Highlighted walls overlap.", "Walls: Wall A | Walls: Wall B", 1, 2),
            Warning("Area is not enclosed.", "", 6),
            Warning("Highlighted walls overlap.", "Walls: Wall B | Walls: Wall C", 2, 3),
        });

        // The group with two warnings comes first. The two single ones follow, here in
        // alphabetical order.
        Assert.Equal(new[] { "Highlighted walls overlap.  (2)", "Area is not enclosed.  (1)", "Room is not enclosed.  (1)" },
            panel.Nodes.Select(n => n.DisplayText));
        // The group's ids join {1, 2} and {2, 3} without repeating 2.
        Assert.Equal(new long[] { 1, 2, 3 }, panel.Nodes[0].ElementIds);
        // A warning with an empty summary gets a placeholder child text.
        Assert.Equal("(elements could not be identified)", panel.Nodes[1].Children.Single().DisplayText);
        Assert.Equal("4 warnings in 3 groups", panel.Summary);

        panel.FilterText = "wall c";
        // The filter ignores case and also matches child titles, so only the warning naming Wall C
        // is kept.
        Assert.Equal("Walls: Wall B | Walls: Wall C", panel.Nodes.Single().Children.Single().Title);
        panel.FilterText = "ROOM";
        Assert.Equal("Room is not enclosed.", panel.Nodes.Single().Title);
        // The summary still counts all 4 loaded warnings but only the 1 group that matches.
        Assert.Equal("4 warnings in 1 groups", panel.Summary);
        panel.FilterText = "  ";
        // A filter of only spaces brings all three groups back.
        Assert.Equal(3, panel.GroupCount);
    }

    [Fact]
    public async Task Element_summary_names_three_elements_and_counts_the_rest()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        // 99999 stands for an id with no element behind it. Wall B and Wall C go in as additional
        // elements.
        model.Document.PostFailure(new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), "Room separation overlaps a wall.")
            .SetFailingElements(new[] { model.WallA.Id, new ElementId(99999) })
            .SetAdditionalElements(new[] { model.WallB.Id, model.WallC.Id }));

        // The posted failure is read at index 1 of the refreshed list.
        IReadOnlyList<WarningSnapshot> warnings = await session.Run(session.Warnings.RefreshAsync());

        // The missing element is one of the three sampled, so it is left out of both the names and the count.
        Assert.Equal("Walls: Wall A | Walls: Wall B (+1)", warnings[1].ElementsSummary);
        // Additional element ids are passed through in the order they were set.
        Assert.Equal(new long[] { model.WallB.Id.Value, model.WallC.Id.Value }, warnings[1].AdditionalElementIds);
    }

    [Fact]
    public async Task Export_writes_an_html_report_grouped_by_warning_and_encoded()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        // Two failures are posted. The report below counts 3 warnings and 2 for the overlap group,
        // so the model already holds one more overlap warning.
        model.Document.PostFailure(new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), "Highlighted walls overlap.")
            .SetFailingElements(new[] { model.WallB.Id, model.WallC.Id }));
        model.Document.PostFailure(new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), "Tag <Room> & its room are apart."));
        // A fresh directory name for each run. It is not created here, so the file only exists if
        // ExportAsync creates the folder.
        string path = Path.Combine(Path.GetTempPath(), $"mi-{Guid.NewGuid():N}", "report.html");

        await session.Run(session.Warnings.ExportAsync(path));

        string html = File.ReadAllText(path);
        Assert.Contains("<h1>Warning report - Tower</h1>", html);
        Assert.Contains("3 warnings in 2 groups", html);
        int overlaps = html.IndexOf("Highlighted walls overlap.<span class=\"count\">2</span>", StringComparison.Ordinal);
        // The overlap group must come before the tag group. The tag text must be HTML-encoded,
        // with < as &lt;, > as &gt; and & as &amp;.
        Assert.InRange(overlaps, 0, html.IndexOf("Tag &lt;Room&gt; &amp; its room are apart.<span class=\"count\">1</span>", StringComparison.Ordinal));
        // The posted overlap's element ids appear comma-separated inside a code element.
        Assert.Contains($"<code>{model.WallB.Id.Value}, {model.WallC.Id.Value}</code>", html);
        // Removes the temporary directory with the report inside it.
        Directory.Delete(Path.GetDirectoryName(path)!, recursive: true);
    }

    /// <summary>
    /// Builds a snapshot with no additional elements. The summary text is given directly rather
    /// than derived from the ids.
    /// </summary>
    private static WarningSnapshot Warning(string description, string summary, params long[] ids) => new()
    {
        Description = description, DefinitionGuid = "0", Severity = "Warning",
        FailingElementIds = ids, AdditionalElementIds = Array.Empty<long>(), ElementsSummary = summary,
    };
}
