/*
 * Enumerates the sets of elements the inspector can be scoped to.
 */
namespace ModelInspector.Model;

public enum InspectorScope
{
    CurrentSelection,
    ActiveView,
    EntireModel,
    ImportedCad,
    Levels
}
