/*
 * Turns the document's warnings into WarningSnapshot objects holding description, failure
 * definition GUID, severity, failing and additional element ids and a short element summary.
 * Capture works directly on the given document without queuing, so RefreshAsync and ExportAsync
 * wrap it in RunOnDocumentAsync to get the active document. ExportAsync then hands the snapshots
 * and the document title to WarningHtmlExporter within the same work item. A failure to read
 * warnings yields an empty list instead of an exception.
 */
using System.Globalization;
using Autodesk.Revit.DB;
using ModelInspector.Model;
using ModelInspector.Revit;

namespace ModelInspector.Services;

/// <summary>
/// Reads (and exports) the model's warnings via the Revit API. Must be called from the UI thread.
/// </summary>
public sealed class WarningService : IWarningService
{
    private readonly IRevitContext _context;

    public WarningService(IRevitContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Captures all current model warnings as snapshots. Runs on the calling (UI) thread.
    /// </summary>
    public IReadOnlyList<WarningSnapshot> Capture(Document doc)
    {
        IList<FailureMessage> warnings;
        try
        {
            // A failure here is logged and produces an empty list, so callers cannot tell it apart
            // from a model without warnings.
            warnings = doc.GetWarnings();
        }
        catch (Exception ex)
        {
            Infrastructure.Log.Warn("Could not read model warnings", ex);
            return Array.Empty<WarningSnapshot>();
        }

        var result = new List<WarningSnapshot>(warnings.Count);
        foreach (var warning in warnings)
        {
            var failing = ToIdList(warning.GetFailingElements());
            var additional = ToIdList(warning.GetAdditionalElements());
            result.Add(new WarningSnapshot
            {
                Description = warning.GetDescriptionText(),
                DefinitionGuid = warning.GetFailureDefinitionId().Guid.ToString("N", CultureInfo.InvariantCulture),
                Severity = warning.GetSeverity().ToString(),
                FailingElementIds = failing,
                AdditionalElementIds = additional,
                ElementsSummary = BuildSummary(doc, failing, additional)
            });
        }

        return result;
    }

    public async Task<IReadOnlyList<WarningSnapshot>> RefreshAsync(CancellationToken cancellationToken = default)
    {
        return await _context.RunOnDocumentAsync((_, doc) => Capture(doc), cancellationToken).ConfigureAwait(false);
    }

    public Task ExportAsync(string filePath, CancellationToken cancellationToken = default)
    {
        return _context.RunOnDocumentAsync<object?>((_, doc) =>
        {
            var warnings = Capture(doc);
            WarningHtmlExporter.Write(filePath, doc.Title, warnings);
            return null;
        }, cancellationToken);
    }

    private static IReadOnlyList<long> ToIdList(ICollection<ElementId> ids)
    {
        // Null or empty collections map to the shared empty array.
        if (ids == null || ids.Count == 0)
        {
            return Array.Empty<long>();
        }

        var result = new long[ids.Count];
        var i = 0;
        foreach (var id in ids)
        {
            result[i++] = id.Value;
        }

        return result;
    }

    private static string BuildSummary(Document doc, IReadOnlyList<long> failing, IReadOnlyList<long> additional)
    {
        // Samples at most three ids, failing ones first, then additional ones.
        var sample = failing.Concat(additional).Take(3).ToList();
        if (sample.Count == 0)
        {
            return string.Empty;
        }

        var parts = new List<string>(sample.Count);
        foreach (var id in sample)
        {
            try
            {
                var element = doc.GetElement(new ElementId(id));
                // Ids with no element are skipped, so the summary can list fewer than three
                // entries.
                if (element == null)
                {
                    continue;
                }

                // A missing category is shown as "?", giving for example "?: Name".
                var name = element.Category?.Name ?? "?";
                parts.Add($"{name}: {element.Name}");
            }
            catch (Exception)
            {
                // If reading an element throws, the raw id is shown instead.
                parts.Add($"Id {id}");
            }
        }

        // The suffix counts ids beyond the sample: 5 failing plus 1 additional gives total 6,
        // sample 3, so "(+3)" is appended; with 3 or fewer ids no suffix appears.
        var total = failing.Count + additional.Count;
        var text = string.Join(" | ", parts);
        return total > sample.Count ? $"{text} (+{total - sample.Count})" : text;
    }
}
