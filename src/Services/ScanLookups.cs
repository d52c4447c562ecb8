/*
 * Caches the names element snapshots need. The constructor walks the document three times,
 * building the type, level and imported-CAD object style caches. Category and workset names are
 * resolved lazily on first request. Every getter returns a fallback string instead of throwing for
 * unknown ids. Names go through `StringPool`, so an instance belongs to the scan that created it.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using ModelInspector.Model;

namespace ModelInspector.Services;

/// <summary>
/// Built once at the start of a scan so elements don't need to resolve types/levels/worksets
/// one by one against the document.
/// </summary>
public sealed class ScanLookups
{
    private readonly Document _doc;
    private readonly Dictionary<long, TypeInfo> _types = new();
    private readonly Dictionary<long, string> _levels = new();

    // Single-thread by contract — populated and read on the main Revit thread.
    private readonly Dictionary<int, string> _worksets = new();

    private readonly Dictionary<long, string> _categories = new();

    /// <summary>
    /// Holds ids of the subcategories of the imported object styles category.
    /// </summary>
    private readonly HashSet<long> _importObjectStyleIds = new();

    public ScanLookups(Document doc)
    {
        _doc = doc;
        BuildTypeCache();
        BuildLevelCache();
        BuildImportStyleCache();
    }

    private void BuildTypeCache()
    {
        foreach (var element in new FilteredElementCollector(_doc).WhereElementIsElementType())
        {
            if (element is not ElementType type) continue;
            // Reads that throw fall back to defaults, and an empty family name becomes "<System
            // family>".
            var family = SafeGet(() => type.FamilyName, string.Empty);
            var typeName = SafeGet(() => type.Name, "<unnamed>");
            _types[type.Id.Value] = new TypeInfo(
                StringPool.Intern(string.IsNullOrEmpty(family) ? "<System family>" : family),
                StringPool.Intern(typeName));
        }
    }

    private void BuildLevelCache()
    {
        foreach (var element in new FilteredElementCollector(_doc).OfClass(typeof(Level)))
            _levels[element.Id.Value] = StringPool.Intern(element.Name);
    }

    private void BuildImportStyleCache()
    {
        var category = Category.GetCategory(_doc, BuiltInCategory.OST_ImportObjectStyles);
        // Without that category the set stays empty and `HasExplodedCadStyles` is false.
        if (category is null) return;
        foreach (Category sub in category.SubCategories)
            _importObjectStyleIds.Add(sub.Id.Value);
    }

    /// <summary>
    /// Placeholders for unknown ids, including 0, are created on each call and are not cached.
    /// </summary>
    public TypeInfo GetTypeInfo(long typeId) => _types.TryGetValue(typeId, out var info) ? info : new TypeInfo("<No family>", "<No type>");

    public string GetLevelName(long levelId) => levelId <= 0 ? string.Empty : _levels.TryGetValue(levelId, out var name) ? name : string.Empty;

    /// <summary>
    /// On the first request for a category its interned name is stored; the assignment expression
    /// also returns that name.
    /// </summary>
    public string GetCategoryName(Category? category) =>
        category is null ? "<No category>" :
        _categories.TryGetValue(category.Id.Value, out var name) ? name :
        _categories[category.Id.Value] = StringPool.Intern(category.Name);

    public string GetWorksetName(WorksetId worksetId)
    {
        // A non-workshared document returns empty without touching the workset table or the cache.
        if (!_doc.IsWorkshared) return string.Empty;
        var key = worksetId.IntegerValue;
        if (_worksets.TryGetValue(key, out var name)) return name;
        try
        {
            name = StringPool.Intern(_doc.GetWorksetTable().GetWorkset(worksetId)?.Name ?? string.Empty);
        }
        catch (Exception)
        {
            // A failed lookup is cached as empty, so the table is not queried again for that id.
            name = string.Empty;
        }
        return _worksets[key] = name;
    }

    public bool IsExplodedCadStyle(long graphicsStyleCategoryId) => _importObjectStyleIds.Contains(graphicsStyleCategoryId);

    public bool HasExplodedCadStyles => _importObjectStyleIds.Count > 0;
    // SAFETY: broad; justified because lookup failures should degrade to readable fallbacks during scanning.
    private static T SafeGet<T>(Func<T> getter, T fallback)
    {
        // Catches every exception so a single unreadable property degrades to the fallback instead
        // of aborting the cache build.
        try { return getter(); } catch (Exception) { return fallback; }
    }

    public readonly record struct TypeInfo(string FamilyName, string TypeName);
}
