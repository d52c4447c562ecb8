/*
 * Checks TreeBuilder.Build against one fixed in-memory snapshot of three walls and a door, in
 * several grouping modes. The tests look at root order, display text, element ids, flag
 * aggregation and placeholder names for unset levels and worksets. They also check that child
 * branches are only materialized as they are read.
 */
using ModelInspector.Model;
using ModelInspector.ViewModels;
using ModelInspector.ViewModels.Nodes;

namespace ModelInspector.Tests;

public class TreeBuilderTests
{
    /// <summary>
    /// Each element carries a different flag. Wall C has an empty workset and the door has an empty
    /// level, which sends them to the placeholder branches.
    /// </summary>
    private static readonly ModelSnapshot Snapshot = new(
        new[]
        {
            Element(1, "Wall A", "Walls", "Basic Wall", "Generic 200", "Level 1", "Architecture", ElementFlags.Pinned),
            Element(2, "Wall B", "Walls", "Basic Wall", "Generic 200", "Level 1", "Architecture", ElementFlags.HiddenInView),
            Element(3, "Wall C", "Walls", "Basic Wall", "Generic 300", "Level 2", "", ElementFlags.None),
            Element(4, "Door", "Doors", "Single-Flush", "0915 x 2134", "", "Architecture", ElementFlags.HasWarning),
        },
        Array.Empty<WarningSnapshot>(), Array.Empty<GroupTypeSnapshot>(), "Tower", "Level 1", 1, TimeSpan.Zero);

    [Fact]
    public void Category_grouping_builds_each_branch_when_it_is_first_read()
    {
        IReadOnlyList<InspectorNode> roots = TreeBuilder.Build(Snapshot, GroupingMode.CategoryFamilyTypeInstance);

        // Root display text is the name, two spaces, then the element count in parentheses.
        Assert.Equal(new[] { "Doors  (1)", "Walls  (3)" }, roots.Select(n => n.DisplayText));
        InspectorNode walls = roots[1];
        Assert.Equal(new long[] { 1, 2, 3 }, walls.ElementIds);
        // Wall C's None flag adds nothing, so the branch holds the union of Pinned and
        // HiddenInView.
        Assert.Equal(ElementFlags.Pinned | ElementFlags.HiddenInView, walls.AggregatedFlags);
        Assert.True(walls.HasChildren);
        // HasChildren is already true, yet only the walls node itself is materialized before
        // Children is read.
        Assert.Single(walls.EnumerateMaterialized());

        InspectorNode family = Assert.Single(walls.Children);
        Assert.Equal((NodeKind.Family, "Basic Wall"), (family.Kind, family.Name));
        Assert.Equal(new[] { "Generic 200", "Generic 300" }, family.Children.Select(n => n.Name));
        // The count is 4 because reading walls.Children and family.Children materialized the
        // family and both types (1 + 1 + 2). The instances are not yet read, so they are not
        // counted.
        Assert.Equal(4, walls.EnumerateMaterialized().Count());

        InspectorNode[] instances = family.Children[0].Children.ToArray();
        // Instance text is the name, then the level after a dash, then the id in brackets.
        Assert.Equal(new[] { "Wall A  -  Level 1  [1]", "Wall B  -  Level 1  [2]" }, instances.Select(n => n.DisplayText));
        Assert.All(instances, n => Assert.False(n.HasChildren));
        // The door's level is empty, so its instance name has no level part.
        Assert.Equal("Door  [4]", roots[0].Children[0].Children[0].Children[0].Name);
    }

    [Fact]
    public void Level_and_workset_groupings_put_the_unset_ones_under_a_placeholder_and_skip_the_family()
    {
        IReadOnlyList<InspectorNode> levels = TreeBuilder.Build(Snapshot, GroupingMode.LevelCategoryTypeInstance);
        IReadOnlyList<InspectorNode> worksets = TreeBuilder.Build(Snapshot, GroupingMode.WorksetCategoryTypeInstance);

        // Order() sorts the names, so this only checks which roots exist. The door falls under
        // "<No level>" and Wall C under "<Not workshared>".
        Assert.Equal(new[] { "<No level>", "Level 1", "Level 2" }, levels.Select(n => n.Name).Order());
        Assert.Equal(new[] { "<Not workshared>", "Architecture" }, worksets.Select(n => n.Name).Order());
        InspectorNode level1 = levels.Single(n => n.Name == "Level 1");
        Assert.Equal(NodeKind.Level, level1.Kind);
        InspectorNode category = Assert.Single(level1.Children);
        Assert.Equal((NodeKind.Category, "Walls"), (category.Kind, category.Name));
        // In level mode the category leads straight to the type with no family branch between.
        // Generic 200 counts Wall A and Wall B.
        InspectorNode type = Assert.Single(category.Children);
        Assert.Equal((NodeKind.Type, "Generic 200", 2), (type.Kind, type.Name, type.Count));
        // The Architecture workset holds Wall A, Wall B and the door, so their three flags
        // combine.
        Assert.Equal(ElementFlags.HasWarning | ElementFlags.Pinned | ElementFlags.HiddenInView,
            worksets.Single(n => n.Name == "Architecture").AggregatedFlags);
    }

    /// <summary>
    /// CategoryId and TypeId come from string lengths. "Walls" and "Doors" both give 5, and
    /// "Generic 200" and "Generic 300" both give 11, yet the tests above expect separate branches
    /// for each.
    /// </summary>
    private static ElementSnapshot Element(long id, string name, string category, string family, string type, string level, string workset, ElementFlags flags) =>
        new()
        {
            Id = id, Name = name, CategoryId = category.Length, CategoryName = category, FamilyName = family,
            TypeId = type.Length, TypeName = type, LevelName = level, WorksetName = workset, Flags = flags,
        };
}
