/*
 * Turns a flat model snapshot into a sorted tree of display nodes. The grouping mode picks the top
 * tier: category, level or workset. Every tier groups and sorts element names with the same
 * current-culture comparer. Each group node gets its own element subset, and with it a factory
 * that builds its children from that subset. Top-level levels and worksets go from category
 * straight to type, with no family tier. Leaf instance nodes have no child factory.
 */
using ModelInspector.Model;
using ModelInspector.ViewModels.Nodes;

namespace ModelInspector.ViewModels;

/// <summary>
/// Converts a snapshot into the grouped element hierarchy. Top-level groups
/// are lightweight (nothing below them is materialised), so construction stays
/// fast even for very large models; the branches below each group are
/// built on expand.
/// </summary>
public static class TreeBuilder
{
    /// <summary>
    /// These two labels stand in for a null or empty level or workset name as the group key. Such
    /// elements then gather under one top-level node, which sorts among the real names by
    /// current-culture order.
    /// </summary>
    internal const string NoLevelLabel = "<No level>";
    internal const string NotWorksharedLabel = "<Not workshared>";

    /// <summary>
    /// Any mode other than the two named ones falls through to category grouping, and that includes
    /// values outside the enum.
    /// </summary>
    public static IReadOnlyList<InspectorNode> Build(ModelSnapshot snapshot, GroupingMode mode, CancellationToken cancellationToken = default)
    {
        return mode switch
        {
            GroupingMode.LevelCategoryTypeInstance => BuildByLevel(snapshot, cancellationToken),
            GroupingMode.WorksetCategoryTypeInstance => BuildByWorkset(snapshot, cancellationToken),
            _ => BuildByCategory(snapshot, cancellationToken),
        };
    }

    // --- Shared branch builders (lazy; build each level from raw elements) ---

    private static IReadOnlyList<InspectorNode> BuildByCategory(ModelSnapshot snapshot, CancellationToken cancellationToken)
    {
        // One comparer drives both grouping and ordering, so group identity and sort order agree.
        // It is case-sensitive, so names that differ only in case form separate groups.
        IEnumerable<IGrouping<string, ElementSnapshot>> groups = snapshot.Elements
            .GroupBy(e => e.CategoryName, StringComparer.CurrentCulture)
            .OrderBy(g => g.Key, StringComparer.CurrentCulture);

        var result = new List<InspectorNode>();
        foreach (IGrouping<string, ElementSnapshot> group in groups)
        {
            // Cancellation is checked only between top-level groups. The branch builders called
            // later take no token.
            cancellationToken.ThrowIfCancellationRequested();
            // Turning the group into a list lets Ids, Aggregate and the captured factory share one
            // subset without enumerating the grouping again.
            var categoryElements = group.ToList();
            // The lambda captures categoryElements, so the family tier is built from this subset
            // alone whenever the node invokes it. Each invocation groups again from scratch.
            result.Add(new InspectorNode(
                NodeKind.Category, group.Key, Ids(categoryElements), Aggregate(categoryElements),
                () => BuildFamilyNodes(categoryElements)));
        }

        return result;
    }

    /// <summary>
    /// Second tier under a category: one node per family, and each defers its type tier the same
    /// way.
    /// </summary>
    private static IReadOnlyList<InspectorNode> BuildFamilyNodes(IReadOnlyList<ElementSnapshot> elements)
    {
        IEnumerable<IGrouping<string, ElementSnapshot>> groups = elements
            .GroupBy(e => e.FamilyName, StringComparer.CurrentCulture)
            .OrderBy(g => g.Key, StringComparer.CurrentCulture);

        var result = new List<InspectorNode>();
        foreach (IGrouping<string, ElementSnapshot> group in groups)
        {
            var familyElements = group.ToList();
            result.Add(new InspectorNode(
                NodeKind.Family, group.Key, Ids(familyElements), Aggregate(familyElements),
                () => BuildTypeNodes(familyElements)));
        }

        return result;
    }

    /// <summary>
    /// Runs both under families and directly under categories in level or workset mode.
    /// </summary>
    private static IReadOnlyList<InspectorNode> BuildTypeNodes(IReadOnlyList<ElementSnapshot> elements)
    {
        IEnumerable<IGrouping<string, ElementSnapshot>> groups = elements
            .GroupBy(e => e.TypeName, StringComparer.CurrentCulture)
            .OrderBy(g => g.Key, StringComparer.CurrentCulture);

        var result = new List<InspectorNode>();
        foreach (IGrouping<string, ElementSnapshot> group in groups)
        {
            var typeElements = group.ToList();
            result.Add(new InspectorNode(
                NodeKind.Type, group.Key, Ids(typeElements), Aggregate(typeElements),
                () => BuildInstanceNodes(typeElements)));
        }

        return result;
    }

    /// <summary>
    /// Leaf tier with one node per element. It sorts by name with Id as tie-breaker, so elements
    /// with equal names keep a stable order. Each node carries the element's own flags and a null
    /// child factory.
    /// </summary>
    private static IReadOnlyList<InspectorNode> BuildInstanceNodes(IReadOnlyList<ElementSnapshot> elements)
    {
        var result = new List<InspectorNode>(elements.Count);
        foreach (ElementSnapshot instance in elements.OrderBy(e => e.Name, StringComparer.CurrentCulture).ThenBy(e => e.Id))
        {
            // Example: name "Door", level "L1" and id 42 give "Door  -  L1  [42]"; with no level
            // the label is "Door  [42]".
            string label = string.IsNullOrEmpty(instance.LevelName)
                ? $"{instance.Name}  [{instance.Id}]"
                : $"{instance.Name}  -  {instance.LevelName}  [{instance.Id}]";
            result.Add(new InspectorNode(NodeKind.Instance, label, new[] { instance.Id }, instance.Flags, null));
        }

        return result;
    }

    // --- Level grouping: Level -> Category -> Type -> Instance ---

    private static IReadOnlyList<InspectorNode> BuildByLevel(ModelSnapshot snapshot, CancellationToken cancellationToken)
    {
        IEnumerable<IGrouping<string, ElementSnapshot>> levelGroups = snapshot.Elements
            .GroupBy(e => string.IsNullOrEmpty(e.LevelName) ? NoLevelLabel : e.LevelName, StringComparer.CurrentCulture)
            .OrderBy(g => g.Key, StringComparer.CurrentCulture);

        var result = new List<InspectorNode>();
        foreach (IGrouping<string, ElementSnapshot> levelGroup in levelGroups)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var levelElements = levelGroup.ToList();
            // The children come from BuildCategoryNodesUnder, which skips the family tier.
            result.Add(new InspectorNode(NodeKind.Level, levelGroup.Key, Ids(levelElements), Aggregate(levelElements), () => BuildCategoryNodesUnder(levelElements)));
        }

        return result;
    }

    // --- Workset grouping: Workset -> Category -> Type -> Instance ---

    private static IReadOnlyList<InspectorNode> BuildByWorkset(ModelSnapshot snapshot, CancellationToken cancellationToken)
    {
        IEnumerable<IGrouping<string, ElementSnapshot>> worksetGroups = snapshot.Elements
            .GroupBy(e => string.IsNullOrEmpty(e.WorksetName) ? NotWorksharedLabel : e.WorksetName, StringComparer.CurrentCulture)
            .OrderBy(g => g.Key, StringComparer.CurrentCulture);

        var result = new List<InspectorNode>();
        foreach (IGrouping<string, ElementSnapshot> worksetGroup in worksetGroups)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var worksetElements = worksetGroup.ToList();
            result.Add(new InspectorNode(NodeKind.Workset, worksetGroup.Key, Ids(worksetElements), Aggregate(worksetElements), () => BuildCategoryNodesUnder(worksetElements)));
        }

        return result;
    }

    private static IReadOnlyList<InspectorNode> BuildCategoryNodesUnder(IReadOnlyList<ElementSnapshot> elements)
    {
        IEnumerable<IGrouping<string, ElementSnapshot>> groups = elements
            .GroupBy(e => e.CategoryName, StringComparer.CurrentCulture)
            .OrderBy(g => g.Key, StringComparer.CurrentCulture);

        var result = new List<InspectorNode>();
        foreach (IGrouping<string, ElementSnapshot> group in groups)
        {
            var categoryElements = group.ToList();
            result.Add(new InspectorNode(NodeKind.Category, group.Key, Ids(categoryElements), Aggregate(categoryElements), () => BuildTypeNodes(categoryElements))); // Level/Workset -> Category -> Type -> Instance (no family)
        }

        return result;
    }

    /// <summary>
    /// Copies the ids in list order, so a group node holds the id of every element below it at all
    /// depths.
    /// </summary>
    private static long[] Ids(IReadOnlyList<ElementSnapshot> elements)
    {
        var result = new long[elements.Count];
        for (int i = 0; i < elements.Count; i++)
        {
            result[i] = elements[i].Id;
        }

        return result;
    }

    /// <summary>
    /// ORs together the flags of all elements, so a group shows a flag if any element beneath it
    /// has it. An empty list yields None.
    /// </summary>
    private static ElementFlags Aggregate(IReadOnlyList<ElementSnapshot> elements)
    {
        ElementFlags result = ElementFlags.None;
        for (int i = 0; i < elements.Count; i++)
        {
            result |= elements[i].Flags;
        }

        return result;
    }
}
