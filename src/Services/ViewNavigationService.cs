/*
 * Zooms to and isolates elements in the active view, each action running as a work item on the
 * active document through RunOnDocumentAsync. ZoomToAsync and IsolateAsync first filter the
 * requested ids with ToValidIds and do nothing when none resolve to an element. Isolation and its
 * reset change the view inside their own named transaction, after checking that the view supports
 * temporary visibility modes. ZoomAndIsolateAsync chains the two actions as separate work items,
 * isolate first.
 */
using Autodesk.Revit.DB;
using ModelInspector.Infrastructure;
using ModelInspector.Revit;

namespace ModelInspector.Services;

/// <summary>
/// Navigates the active Revit view: zoom to elements and isolate them (temporary view mode).
/// Isolate is applied in its own transaction; it can be reset with <see cref="ResetTemporaryViewModesAsync"/>.
/// </summary>
public sealed class ViewNavigationService : IViewNavigationService
{
    private readonly IRevitContext _context;

    public ViewNavigationService(IRevitContext context)
    {
        _context = context;
    }

    public Task ZoomToAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default)
    {
        return _context.RunOnDocumentAsync<object?>((uiDoc, doc) =>
        {
            var ids = ToValidIds(doc, elementIds);
            // With no valid ids neither the view nor the selection is touched.
            if (ids.Count == 0)
            {
                return null;
            }

            // ShowElements changes the view (pan/zoom): with several elements Revit may raise
            // "may not include all elements" dialogs — suppress while navigating.
            using (new DialogSuppressor(uiDoc.Application))
            {
                uiDoc.ShowElements(ids);
            }

            // Keep them selected so they are identifiable in the model.
            uiDoc.Selection.SetElementIds(ids);
            return null;
        }, cancellationToken);
    }

    public Task IsolateAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default)
    {
        return _context.RunOnDocumentAsync<object?>((_, doc) =>
        {
            var ids = ToValidIds(doc, elementIds);
            if (ids.Count == 0)
            {
                return null;
            }

            var view = doc.ActiveView;
            // Checked before any transaction is opened, so unsupported views get an information
            // message and no model change.
            if (view == null || !view.CanUseTemporaryVisibilityModes())
            {
                UserNotifier.ShowInfo(
                    "Isolate not available",
                    "The active view does not support temporary view modes (for example schedules or sheets).");
                return null;
            }

            // Commit is reached only if the isolate call succeeds; an exception disposes the
            // transaction uncommitted, which rolls it back under the Revit API.
            using (var tx = new Transaction(doc, "Model Inspector: isolate elements"))
            {
                tx.Start();
                view.IsolateElementsTemporary(ids);
                tx.Commit();
            }

            return null;
        }, cancellationToken);
    }

    public async Task ZoomAndIsolateAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default)
    {
        // The steps run in this order and as two work items; if isolation throws, the zoom never
        // runs, but an unsupported view only shows the message and the zoom still proceeds.
        await IsolateAsync(elementIds, cancellationToken).ConfigureAwait(false);
        await ZoomToAsync(elementIds, cancellationToken).ConfigureAwait(false);
    }

    public Task ResetTemporaryViewModesAsync(CancellationToken cancellationToken = default)
    {
        return _context.RunOnDocumentAsync<object?>((_, doc) =>
        {
            var view = doc.ActiveView;
            // Returns silently here, unlike IsolateAsync, which tells the user.
            if (view == null || !view.CanUseTemporaryVisibilityModes())
            {
                return null;
            }

            using (var tx = new Transaction(doc, "Model Inspector: reset view"))
            {
                tx.Start();
                // Only the temporary hide/isolate mode is turned off; other temporary view modes
                // are left as they are.
                view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                tx.Commit();
            }

            return null;
        }, cancellationToken);
    }

    /// <summary>
    /// Converts each long to an ElementId and keeps those that resolve to an element, preserving
    /// input order; an empty input or all-missing ids give an empty list.
    /// </summary>
    private static IList<ElementId> ToValidIds(Document doc, IReadOnlyCollection<long> elementIds)
    {
        var ids = new List<ElementId>(elementIds.Count);
        foreach (var id in elementIds)
        {
            var elementId = new ElementId(id);
            if (doc.GetElement(elementId) != null)
            {
                ids.Add(elementId);
            }
        }

        return ids;
    }
}
