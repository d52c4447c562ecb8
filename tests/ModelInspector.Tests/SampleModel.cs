/*
 * Builds one fixed document in the stub API for the tests to scan, and keeps as properties the
 * elements whose ids and flags they check. Most elements are set up for one expected flag: the
 * plan hides them by element, by category, by workset and by filter, and a posted failure names
 * two walls. Tests change the model further through Add and Commit.
 */
using Autodesk.Revit.DB;

namespace ModelInspector.Tests;

/// <summary>
/// A small workshared model on two levels whose active plan hides elements in each of the ways the
/// scanner reports, with CAD, groups, constraints and one warning.
/// </summary>
internal sealed class SampleModel
{
    public SampleModel()
    {
        Document = new Document("Tower");
        Plan = Add(new View { Name = "Level 1" });
        // The plan becomes the active view before anything else. The hiding, workset and filter
        // settings below are applied to it, and scans report it as the active view.
        Document.ActiveView = Plan;
        Category walls = Category(BuiltInCategory.OST_Walls);
        Category modelGroups = Category(BuiltInCategory.OST_IOSModelGroups);
        Category imports = Category(BuiltInCategory.OST_ImportObjectStyles);
        Categories categories = Document.Settings.Categories;

        Level level1 = Add(new Level { Name = "Level 1" });
        Level level2 = Add(new Level { Name = "Level 2" });
        // Only Wall C goes on Structure, which the plan hides below, so it alone is
        // HiddenByWorkset.
        Workset architecture = Workset.Create(Document, "Architecture");
        Workset structure = Workset.Create(Document, "Structure");
        ElementType wallType = Add(new ElementType { Name = "Generic 200", FamilyName = "Basic Wall" });
        ElementType doorType = Add(new ElementType { Name = "0915 x 2134", FamilyName = "Single-Flush" });
        // There are three group types. Core gets the one placed Group below, Stair stays unused,
        // and Tags is a detail group, so two types end up unused.
        GroupType core = Add(new GroupType { Name = "Core", Category = modelGroups });
        Add(new GroupType { Name = "Stair", Category = modelGroups });
        Add(new GroupType { Name = "Tags", Category = Category(BuiltInCategory.OST_IOSDetailGroups) });

        Group = Add(new Group { Name = "Core", Category = modelGroups, TypeId = core.Id, LevelId = level1.Id });
        // Wall A is the only pinned element, and Walls A and B are the failing elements of the
        // warning posted at the end.
        WallA = Add(new Element { Name = "Wall A", Category = walls, TypeId = wallType.Id, LevelId = level1.Id, WorksetId = architecture.Id, Pinned = true });
        WallB = Add(new Element { Name = "Wall B", Category = walls, TypeId = wallType.Id, LevelId = level1.Id, WorksetId = architecture.Id });
        WallC = Add(new Element { Name = "Wall C", Category = walls, TypeId = wallType.Id, LevelId = level2.Id, WorksetId = structure.Id });
        // The door is in a group, in a design option and in the Doors category that the plan
        // hides, so it carries three flags at once.
        Door = Add(new Element
        {
            Name = "Door", Category = Category(BuiltInCategory.OST_Doors), TypeId = doorType.Id, LevelId = level1.Id,
            WorksetId = architecture.Id, GroupId = Group.Id, DesignOption = Add(new DesignOption { Name = "Option 1" }),
        });
        // The floor has no type and is hidden only through the Floors filter set up below.
        Floor = Add(new Element { Name = "Floor", Category = Category(BuiltInCategory.OST_Floors), LevelId = level1.Id, WorksetId = architecture.Id });
        // Import and Link differ in IsLinked, which separates embedded CAD from linked CAD.
        Import = Add(new ImportInstance { Name = "plan.dwg", Category = categories.NewSubcategory(imports, "plan.dwg") });
        Link = Add(new ImportInstance { Name = "site.dwg", Category = categories.NewSubcategory(imports, "site.dwg"), IsLinked = true });
        // layer is a subcategory of the import styles, so the line drawn with it in the plan
        // counts as exploded CAD.
        var layer = Add(new GraphicsStyle { Name = "A-WALL", GraphicsStyleCategory = categories.NewSubcategory(imports, "A-WALL") });
        ExplodedLine = Add(new CurveElement { Name = "Line", Category = Category(BuiltInCategory.OST_Lines), LineStyle = layer, OwnerViewId = Plan.Id });
        var linear = Add(new DimensionType { Name = "Linear" });
        // Two identical constraints owned by the plan. Only the second is hidden below, so the
        // pair shows a hidden constraint and a shown one side by side.
        ShownConstraint = Add(new Dimension { Category = Category(BuiltInCategory.OST_Constraints), OwnerViewId = Plan.Id, DimensionType = linear });
        HiddenConstraint = Add(new Dimension { Category = Category(BuiltInCategory.OST_Constraints), OwnerViewId = Plan.Id, DimensionType = linear });

        Plan.HideElements(new[] { WallB.Id, HiddenConstraint.Id });
        // This hides the whole Doors category rather than the door itself, so the door is flagged
        // CategoryHiddenInView, not HiddenInView.
        Plan.SetCategoryHidden(Door.Category!.Id, true);
        Plan.SetWorksetVisibility(structure.Id, WorksetVisibility.Hidden);
        // A filter on the Floors category is added to the plan and set invisible, which hides the
        // floor without naming it.
        var floors = Add(new ParameterFilterElement(new ElementCategoryFilter(BuiltInCategory.OST_Floors)) { Name = "Floors" });
        Plan.AddFilter(floors.Id);
        Plan.SetFilterVisibility(floors.Id, false);

        // One warning on Wall A and Wall B. The scanner flags both walls HasWarning and summarises
        // the warning as "Walls: Wall A | Walls: Wall B".
        Document.PostFailure(new FailureMessage(new FailureDefinitionId(Guid.NewGuid()), "Highlighted walls overlap.")
            .SetFailingElements(new[] { WallA.Id, WallB.Id }));
    }

    public Document Document { get; }
    public View Plan { get; }
    public Group Group { get; }
    public Element WallA { get; }
    public Element WallB { get; }
    public Element WallC { get; }
    public Element Door { get; }
    public Element Floor { get; }
    public ImportInstance Import { get; }
    public ImportInstance Link { get; }
    public CurveElement ExplodedLine { get; }
    public Dimension ShownConstraint { get; }
    public Dimension HiddenConstraint { get; }

    public T Add<T>(T element) where T : Element => Document.Add(element);

    /// <summary>Makes the change inside a committed transaction, as Revit requires.</summary>
    public void Commit(Action change)
    {
        using var tx = new Transaction(Document, "change");
        tx.Start();
        change();
        tx.Commit();
    }

    private Category Category(BuiltInCategory builtInCategory) =>
        Autodesk.Revit.DB.Category.GetCategory(Document, builtInCategory);
}
