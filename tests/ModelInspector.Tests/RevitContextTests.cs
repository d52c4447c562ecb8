/*
 * Tests how the add-in follows the Revit session through Session. It covers the context's document
 * state and events, the queue that runs work on Revit's side, and when the inspector button is
 * available. The tests drive the stub Application directly, opening and closing documents and
 * committing transactions, and check what the context and the queue report.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModelInspector.App.Commands;
using ModelInspector.Revit;

namespace ModelInspector.Tests;

public class RevitContextTests
{
    [Fact]
    public async Task Document_work_without_an_open_document_fails()
    {
        using var session = new Session();

        Assert.False(session.Context.HasActiveDocument);
        // While no document is open, queued document work ends with NoActiveDocumentException.
        await Assert.ThrowsAsync<NoActiveDocumentException>(() => session.Run(session.Context.RunOnDocumentAsync((_, doc) => doc.Title)));
    }

    [Fact]
    public void Context_raises_model_changes_as_structural_only_for_additions_and_deletions_and_follows_the_active_context()
    {
        using var session = new Session();
        int contextChanges = 0;
        var structural = new List<bool>();
        session.Context.ActiveContextChanged += (_, _) => contextChanges++;
        session.Context.ModelChanged += (_, e) => structural.Add(e.StructuralChange);

        SampleModel model = session.Open();
        Assert.Equal(2, contextChanges); // the document opened, then its view was activated
        Assert.True(session.Context.HasActiveDocument);

        // An added element and a deleted one are structural changes. A commit that changes nothing
        // still raises ModelChanged, but not as structural.
        model.Commit(() => model.Add(new Element { Name = "New wall" }));
        model.Commit(() => model.Document.Delete(model.Floor.Id));
        model.Commit(() => { });
        Assert.Equal(new[] { true, true, false }, structural);

        // Closing the document raises the context change a third time and leaves no active
        // document.
        model.Document.Close();
        Assert.Equal(3, contextChanges);
        Assert.False(session.Context.HasActiveDocument);
    }

    [Fact]
    public async Task Task_queue_is_initialised_once_and_cancels_work_by_token_before_it_runs_and_on_disposal()
    {
        using var session = new Session();
        // Session has already initialised the queue, so a second Initialize throws.
        Assert.Throws<InvalidOperationException>(() => session.RevitTask.Initialize());
        bool ran = false;
        using var cancellation = new CancellationTokenSource();

        // Cancelling the token before the queue gets to the work cancels the task, and the
        // delegate never runs.
        Task<int> cancelled = session.RevitTask.RunAsync(_ => { ran = true; return 1; }, cancellation.Token);
        cancellation.Cancel();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => session.Run(cancelled));
        Assert.False(ran);

        // Work still waiting in the queue is cancelled as soon as the queue is disposed.
        Task<int> queued = session.RevitTask.RunAsync(_ => 2);
        session.RevitTask.Dispose();
        Assert.True(queued.IsCanceled);
    }

    [Fact]
    public void Inspector_button_is_available_only_in_an_open_project()
    {
        using var session = new Session();
        var availability = new ShowInspectorAvailability();
        var revit = new UIApplication(session.Revit);

        // The button is off with no document and off for a family document. It is on once the
        // sample project is open.
        Assert.False(availability.IsCommandAvailable(revit, new CategorySet()));
        session.Revit.OpenAndActivateDocument(new Document("Door family") { IsFamilyDocument = true });
        Assert.False(availability.IsCommandAvailable(revit, new CategorySet()));
        session.Open();
        Assert.True(availability.IsCommandAvailable(revit, new CategorySet()));
    }
}
