/*
 * Reads and replaces the active Revit document's selection, each operation running as a work item
 * through RunOnDocumentAsync. SelectAsync keeps only ids that resolve to an element in the
 * document and sets exactly those, and ClearAsync reuses it with an empty list to empty the
 * selection.
 */
using Autodesk.Revit.DB;
using ModelInspector.Revit;

namespace ModelInspector.Services;

/// <summary>
/// Applies a selection to the active Revit document on the UI thread (via the dispatcher).
/// </summary>
public sealed class SelectionService : ISelectionService
{
    private readonly IRevitContext _context;

    public SelectionService(IRevitContext context)
    {
        _context = context;
    }

    public Task SelectAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default)
    {
        return _context.RunOnDocumentAsync<object?>((uiDoc, doc) =>
        {
            // An empty input clears the current selection rather than leaving it unchanged.
            if (elementIds.Count == 0)
            {
                uiDoc.Selection.SetElementIds(new List<ElementId>(0));
                return null;
            }

            var validIds = new List<ElementId>(elementIds.Count);
            foreach (var id in elementIds)
            {
                var elementId = new ElementId(id);
                // Ids with no element in the document are dropped without notice; for [10, 999]
                // where 999 does not exist only 10 is selected, and if every id is dropped the
                // selection ends up empty.
                if (doc.GetElement(elementId) != null)
                {
                    validIds.Add(elementId);
                }
            }

            uiDoc.Selection.SetElementIds(validIds);
            return null;
        }, cancellationToken);
    }

    public async Task<IReadOnlyCollection<long>> GetSelectionAsync(CancellationToken cancellationToken = default)
    {
        return await _context.RunOnDocumentAsync<IReadOnlyCollection<long>>((uiDoc, _) =>
        {
            var ids = uiDoc.Selection.GetElementIds();
            // Returned as long values, the same form SelectAsync accepts.
            return ids.Select(id => id.Value).ToArray();
        }, cancellationToken).ConfigureAwait(false);
    }

    public Task ClearAsync(CancellationToken cancellationToken = default)
    {
        return SelectAsync(Array.Empty<long>(), cancellationToken);
    }
}
