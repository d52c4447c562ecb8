/*
 * Selects which hierarchy of levels the model tree groups elements under.
 */
namespace ModelInspector.Model;

public enum GroupingMode
{
    CategoryFamilyTypeInstance,
    LevelCategoryTypeInstance,
    WorksetCategoryTypeInstance
}
