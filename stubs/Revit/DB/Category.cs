// Stand-in for Revit's API: categories. A built-in category's id is its BuiltInCategory value, as
// the add-in's casts expect; the values here are the stand-in's own.
using System.Collections;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB;

public enum BuiltInCategory
{
    OST_Walls = -2001,
    OST_Doors = -2002,
    OST_Floors = -2003,
    OST_Lines = -2005,
    OST_TextNotes = -2006,
    OST_Constraints = -2008,
    OST_ImportObjectStyles = -2009,
    OST_IOSModelGroups = -2010,
    OST_IOSDetailGroups = -2011
}

public sealed class Category
{
    private readonly List<Category> _subCategories = new();

    internal Category(ElementId id, string name)
    {
        Id = id;
        Name = name;
    }

    public ElementId Id { get; }

    public string Name { get; }

    public IEnumerable<Category> SubCategories => _subCategories;

    /// <summary>Every category the stand-in makes is one that a view can hide.</summary>
    public bool get_AllowsVisibilityControl(View view) => true;

    public static Category GetCategory(Document document, BuiltInCategory builtInCategory) =>
        document.Settings.Categories.Get(builtInCategory);

    internal void AddSubCategory(Category subCategory) => _subCategories.Add(subCategory);
}

public sealed class Settings
{
    internal Settings(Document document) => Categories = new Categories(document);

    public Categories Categories { get; }
}

/// <summary>
/// A document's top-level categories. Each built-in category comes into being the first time it is
/// asked for, so every one of them exists for the add-in as it does in Revit.
/// </summary>
public sealed class Categories : IEnumerable<Category>
{
    private readonly Document _document;
    private readonly Dictionary<BuiltInCategory, Category> _builtIn = new();

    internal Categories(Document document) => _document = document;

    /// <summary>Host side: adds a subcategory (an imported layer, a line style) under a category.</summary>
    public Category NewSubcategory(Category parent, string name)
    {
        var subCategory = new Category(_document.NewElementId(), name);
        parent.AddSubCategory(subCategory);
        return subCategory;
    }

    internal Category Get(BuiltInCategory builtInCategory)
    {
        if (!_builtIn.TryGetValue(builtInCategory, out var category))
        {
            // "OST_TextNotes" is named "Text Notes".
            string name = Regex.Replace(builtInCategory.ToString()[4..], "(?<=[a-z])(?=[A-Z])", " ");
            category = new Category(new ElementId((long)builtInCategory), name);
            _builtIn[builtInCategory] = category;
        }

        return category;
    }

    public IEnumerator<Category> GetEnumerator() => _builtIn.Values.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
