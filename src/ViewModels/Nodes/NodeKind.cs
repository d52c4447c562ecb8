/*
 * Kinds of node the inspector tree can hold.
 */
namespace ModelInspector.ViewModels.Nodes;

public enum NodeKind
{
    Category,
    Family,
    Type,
    Instance,
    Level,
    Workset,
    Warning,
    WarningGroup,
    Diagnostic
}
