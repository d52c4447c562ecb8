using Autodesk.Revit.DB;
using ModelInspector.Revit;

namespace ModelInspector.Tests;

public class SelectionAndNavigationTests
{
    [Fact]
    public async Task Select_in_model_drops_missing_ids_and_reaches_the_context_as_a_selection_change()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        var changes = new List<long[]>();
        // ToArray copies each change's ids, so the list keeps what each event carried.
        session.Context.SelectionChanged += (_, e) => changes.Add(e.SelectedIds.ToArray());
        // The element is added and then deleted in a committed change, so its id no longer
        // resolves when it is passed first to SelectAsync.
        var deleted = model.Add(new Element { Name = "Gone" }).Id;
        model.Commit(() => model.Document.Delete(deleted));

        await session.Run(session.Selection.SelectAsync(new[] { deleted.Value, model.WallA.Id.Value, model.Door.Id.Value }));
        IReadOnlyCollection<long> selected = await session.Run(session.Selection.GetSelectionAsync());
        await session.Run(session.Selection.ClearAsync());

        // Only the two live ids survive, in the order they were given.
        Assert.Equal(new[] { model.WallA.Id.Value, model.Door.Id.Value }, selected);
        // Exactly two changes are expected: one matching the selection read back, and one empty
        // for ClearAsync. Reading the selection raises none.
        Assert.Equal(new[] { selected.ToArray(), Array.Empty<long>() }, changes);
    }

    [Fact]
    public async Task Zoom_and_isolate_isolates_in_a_transaction_then_shows_with_the_zoom_dialog_answered()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        var structural = new List<bool>();
        session.Context.ModelChanged += (_, e) => structural.Add(e.StructuralChange);
        long[] walls = { model.WallA.Id.Value, model.WallB.Id.Value };

        // Wall B stays hidden in the isolated view, so Revit would ask before zooming to it.
        string output = await Session.CaptureOutput(() => session.Run(session.Navigation.ZoomAndIsolateAsync(walls)));

        Assert.Equal("", output);
        // Only Wall A is left among the plan's view-independent elements once Wall B is hidden.
        Assert.Equal(new[] { model.WallA.Id }, new FilteredElementCollector(model.Document, model.Plan.Id).WhereElementIsViewIndependent().ToElementIds());
        Assert.Equal(walls, await session.Run(session.Selection.GetSelectionAsync()));
        // Isolating raised one model change, marked as not structural.
        Assert.Equal(new[] { false }, structural);

        await session.Run(session.Navigation.ResetTemporaryViewModesAsync());
        // Resetting the temporary view modes brings Wall C back into the plan's collector.
        Assert.Contains(model.WallC.Id, new FilteredElementCollector(model.Document, model.Plan.Id).ToElementIds());
    }

    [Fact]
    public async Task Isolate_in_a_view_without_temporary_modes_tells_the_user_and_changes_nothing()
    {
        using var session = new Session();
        SampleModel model = session.Open();
        // A schedule view stands for a view without temporary modes. The count taken next is
        // compared after the call.
        model.Plan.ViewType = ViewType.Schedule;
        int shown = new FilteredElementCollector(model.Document, model.Plan.Id).Count();

        string output = await Session.CaptureOutput(() => session.Run(session.Navigation.IsolateAsync(new[] { model.WallA.Id.Value })));

        Assert.Contains("Isolate not available", output);
        Assert.Equal(shown, new FilteredElementCollector(model.Document, model.Plan.Id).Count());
    }
}
