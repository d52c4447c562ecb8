/*
 * Builds a `ModelSnapshot` from the open document in a fixed order. It first builds a
 * `ScanLookups` cache, then collects element snapshots for the requested scope and drops those
 * that fail the search text. Next it optionally marks elements named by warnings, counts group
 * types over the whole document, and optionally runs diagnostics on the flagged elements. Names
 * are interned through `StringPool` by both this class and `ScanLookups`, and the pool is reset in
 * a `finally` once the snapshot is built, so interned names last for one scan only.
 */
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModelInspector.Infrastructure;
using ModelInspector.Model;
using ModelInspector.Model.Diagnostics;
using ModelInspector.Revit;

namespace ModelInspector.Services;

/// <summary>
/// Turns live Revit state into an immutable <see cref="ModelSnapshot"/>. Runs inside an external
/// event, so element reads are legal; everything that outlives the callback (the snapshot) is plain
/// data. Scope determines the collector; only elements passing the configured filters are captured.
/// </summary>
public sealed class ModelScanner : IModelScanner
{
    private readonly IRevitContext _context;
    private readonly IWarningService _warningService;
    private readonly IDiagnosticsEngine _diagnostics;

    public ModelScanner(IRevitContext context, IWarningService warningService, IDiagnosticsEngine diagnostics)
    {
        _context = context;
        _warningService = warningService;
        _diagnostics = diagnostics;
    }

    /// <summary>
    /// The same token is handed both to the document runner and into `Capture`, where the element
    /// loop checks it once per element.
    /// </summary>
    public Task<ModelSnapshot> ScanAsync(ScanRequest request, CancellationToken cancellationToken = default) =>
        _context.RunOnDocumentAsync(
            (uiDoc, doc) => Capture(uiDoc, doc, request, cancellationToken),
            cancellationToken);

    private ModelSnapshot Capture(UIDocument uiDoc, Document doc, ScanRequest request, CancellationToken ct)
    {
        // The stopwatch spans lookup building, collection, warnings, group counting and
        // diagnostics; its `Elapsed` after `Stop` becomes the snapshot's `scanDuration`.
        var stopwatch = Stopwatch.StartNew();
        try
        {
            var view = doc.ActiveView;
            // Built once before any element is read, so every snapshot reuses its type, level,
            // category and workset caches; the same instance is later passed to diagnostics.
            var lookups = new ScanLookups(doc);

            var elements = CaptureElements(uiDoc, doc, view, request, lookups, ct);
            // With warnings disabled the empty array makes `ApplyWarningFlags` return the element
            // list unchanged.
            var warnings = request.IncludeWarnings ? _warningService.Capture(doc) : Array.Empty<WarningSnapshot>();
            elements = ApplyWarningFlags(elements, warnings);
            // Group types are counted over the whole document, whatever the scope or search text.
            var groupTypes = CaptureGroupTypes(doc);

            // Diagnostics runs after warning flags are applied, so it receives elements that
            // already carry `HasWarning`.
            if (request.IncludeDiagnostics)
                elements = _diagnostics.Apply(doc, view, elements, lookups, ct);

            stopwatch.Stop();
            Log.Info($"Scan '{request.Scope}' completed: {elements.Count} elements, {warnings.Count} warnings in {stopwatch.ElapsedMilliseconds} ms.");
            // With no active view the name becomes empty and the view id 0.
            return new ModelSnapshot(
                elements,
                warnings,
                groupTypes,
                documentTitle: doc.Title,
                activeViewName: view?.Name ?? string.Empty,
                activeViewId: view?.Id.Value ?? 0L,
                scanDuration: stopwatch.Elapsed);
        }
        finally
        {
            // Runs on success, cancellation or exception alike; strings already placed in
            // snapshots stay usable because the pool only holds references to them.
            StringPool.Reset();
        }
    }

    private static IReadOnlyList<ElementSnapshot> CaptureElements(
        UIDocument uiDoc, Document doc, View? view, ScanRequest request, ScanLookups lookups, CancellationToken ct)
    {
        var collector = BuildCollector(uiDoc, doc, view, request);
        // A null collector (empty selection, no view, or a view template) gives an empty result
        // instead of an error.
        if (collector is null) return Array.Empty<ElementSnapshot>();

        // Without an active view no visibility context exists, so no hidden-state flags are added
        // to any element.
        var visibility = view is null ? null : new ViewVisibilityContext(doc, view);
        var search = request.SearchText;
        var hasSearch = !string.IsNullOrWhiteSpace(search);

        var snapshots = new List<ElementSnapshot>(capacity: 4096);
        foreach (var element in collector)
        {
            // Cancellation throws out of the loop, through `Capture`'s `finally`, so no partial
            // snapshot is returned.
            ct.ThrowIfCancellationRequested();

            var snapshot = CreateSnapshot(element, lookups, visibility);
            // Null means the element has no category or a Revit read failed; either way it is
            // skipped.
            if (snapshot is null) continue;
            if (hasSearch && !Matches(snapshot, search!)) continue;

            snapshots.Add(snapshot);
        }
        return snapshots;
    }

    private static FilteredElementCollector? BuildCollector(UIDocument uiDoc, Document doc, View? view, ScanRequest request)
    {
        FilteredElementCollector collector;
        switch (request.Scope)
        {
            case InspectorScope.CurrentSelection:
            {
                var ids = uiDoc.Selection.GetElementIds();
                // An empty selection yields null, which `CaptureElements` turns into an empty
                // list.
                if (ids.Count == 0) return null;
                collector = new FilteredElementCollector(doc, ids);
                break;
            }
            case InspectorScope.ActiveView:
                // Templates are not collected from; a template view yields no elements.
                if (view is null || view.IsTemplate) return null;
                collector = new FilteredElementCollector(doc, view.Id);
                break;
            case InspectorScope.ImportedCad:
                // Returns before the shared filters below, so `IncludeAnnotations` has no effect
                // on this scope.
                return BuildImportedCadCollector(doc); // curves must not be type-filtered away
            case InspectorScope.Levels:
            // `Levels` and any unlisted scope collect from the whole document.
            default:
                collector = new FilteredElementCollector(doc);
                break;
        }

        // Element types are excluded for every scope; when annotations are off, view-specific
        // elements are dropped as well.
        collector = collector.WhereElementIsNotElementType();
        if (!request.IncludeAnnotations)
            collector = collector.WhereElementIsViewIndependent();
        return collector;
    }

    private static FilteredElementCollector BuildImportedCadCollector(Document doc)
    {
        // Matches an element that is an instance of any of the four listed classes.
        var classFilter = new ElementMulticlassFilter(new List<Type>
        {
            typeof(ImportInstance),
            typeof(CurveElement),
            typeof(TextNote),
            typeof(PointCloudInstance),
        });
        return new FilteredElementCollector(doc)
            .WhereElementIsNotElementType()
            .WherePasses(classFilter);
    }

    private static ElementSnapshot? CreateSnapshot(Element element, ScanLookups lookups, ViewVisibilityContext? visibility)
    {
        try
        {
            var category = element.Category;
            if (category is null) return null;

            var typeId = element.GetTypeId();
            // A null or invalid type id becomes 0; `GetTypeInfo` gives placeholder names for any
            // id missing from its cache.
            var typeIdValue = typeId is null || typeId == ElementId.InvalidElementId ? 0L : typeId.Value;
            var type = lookups.GetTypeInfo(typeIdValue);

            // 0 stands for no level or group; `GetLevelName` returns an empty string for ids of 0
            // or below.
            var levelIdValue = element.LevelId is { } levelId && levelId != ElementId.InvalidElementId ? levelId.Value : 0L;
            var groupIdValue = element.GroupId is { } groupId && groupId != ElementId.InvalidElementId ? groupId.Value : 0L;

            var flags = ElementFlags.None;
            // Flags accumulate by OR; a pinned, linked CAD instance inside a group ends with
            // `InGroup | Pinned | LinkedCad`.
            if (groupIdValue != 0) flags |= ElementFlags.InGroup;
            if (element.Pinned) flags |= ElementFlags.Pinned;
            // An import instance gets exactly one of `LinkedCad` or `ImportedCad`, depending on
            // `IsLinked`.
            if (element is ImportInstance import) flags |= import.IsLinked ? ElementFlags.LinkedCad : ElementFlags.ImportedCad;
            if (element.DesignOption is not null) flags |= ElementFlags.InDesignOption;
            if (visibility is not null) flags |= visibility.Evaluate(element, category);

            return new ElementSnapshot
            {
                Id = element.Id.Value,
                Name = StringPool.Intern(SafeName(element)),
                CategoryId = category.Id.Value,
                CategoryName = lookups.GetCategoryName(category),
                FamilyName = type.FamilyName,
                TypeId = typeIdValue,
                TypeName = type.TypeName,
                LevelId = levelIdValue,
                LevelName = lookups.GetLevelName(levelIdValue),
                WorksetName = lookups.GetWorksetName(element.WorksetId),
                GroupId = groupIdValue,
                DesignOptionName = element.DesignOption is null ? string.Empty : StringPool.Intern(element.DesignOption.Name),
                Flags = flags,
            };
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException)
        {
            // Only Revit API exceptions skip the element; any other exception propagates and ends
            // the scan.
            return null;
        }
    }

    private static string SafeName(Element element)
    {
        try
        {
            // An empty name is replaced by the id in angle brackets, so element 12345 shows as
            // "<12345>".
            return string.IsNullOrEmpty(element.Name) ? $"<{element.Id.Value}>" : element.Name;
        }
        catch (Exception)
        {
            // A throwing `Name` getter gives the same placeholder, so the element is still
            // captured rather than dropped.
            return $"<{element.Id.Value}>";
        }
    }

    private static bool Matches(ElementSnapshot snapshot, string search)
    {
        // Name, type, family and category are tested as case-insensitive ordinal substrings; the
        // first hit wins.
        if (snapshot.Name.Contains(search, StringComparison.OrdinalIgnoreCase)) return true;
        if (snapshot.TypeName.Contains(search, StringComparison.OrdinalIgnoreCase)) return true;
        if (snapshot.FamilyName.Contains(search, StringComparison.OrdinalIgnoreCase)) return true;
        if (snapshot.CategoryName.Contains(search, StringComparison.OrdinalIgnoreCase)) return true;
        // The id must match exactly: search "123" matches id 123 but not 1234.
        return snapshot.Id.ToString(System.Globalization.CultureInfo.InvariantCulture) == search;
    }

    private static IReadOnlyList<GroupTypeSnapshot> CaptureGroupTypes(Document doc)
    {
        // First pass: counts placed group instances per group type id.
        var counts = new Dictionary<long, int>();
        foreach (var element in new FilteredElementCollector(doc).OfClass(typeof(Group)).WhereElementIsNotElementType())
        {
            if (element is not Group group) continue;
            var typeId = group.GetTypeId();
            if (typeId == ElementId.InvalidElementId) continue;
            var key = typeId.Value;
            counts[key] = counts.TryGetValue(key, out var existing) ? existing + 1 : 1;
        }

        var result = new List<GroupTypeSnapshot>();
        // Second pass lists every group type, so an unplaced type appears with a count of 0.
        foreach (var element in new FilteredElementCollector(doc).OfClass(typeof(GroupType)))
        {
            if (element is not GroupType type) continue;
            // A type with no category compares null against the model-group id, giving false.
            var isModelGroup = type.Category?.Id.Value == (long)BuiltInCategory.OST_IOSModelGroups;
            result.Add(new GroupTypeSnapshot
            {
                Id = type.Id.Value,
                Name = type.Name,
                IsModelGroup = isModelGroup,
                PlacedInstanceCount = counts.TryGetValue(type.Id.Value, out var count) ? count : 0,
            });
        }
        return result;
    }

    private static IReadOnlyList<ElementSnapshot> ApplyWarningFlags(
        IReadOnlyList<ElementSnapshot> elements, IReadOnlyList<WarningSnapshot> warnings)
    {
        // Returns the same list instance when there is nothing to mark.
        if (warnings.Count == 0 || elements.Count == 0) return elements;

        var flagged = new HashSet<long>();
        foreach (var warning in warnings)
        {
            // Both failing and additional element ids mark an element as warned.
            foreach (var id in warning.FailingElementIds) flagged.Add(id);
            foreach (var id in warning.AdditionalElementIds) flagged.Add(id);
        }
        if (flagged.Count == 0) return elements;

        var result = new List<ElementSnapshot>(elements.Count);
        foreach (var snapshot in elements)
        {
            // Warned snapshots are copied with `HasWarning` added; all others are kept as the same
            // instances.
            result.Add(flagged.Contains(snapshot.Id)
                ? snapshot with { Flags = snapshot.Flags | ElementFlags.HasWarning }
                : snapshot);
        }
        return result;
    }
}
