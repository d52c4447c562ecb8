using System.Collections.ObjectModel;
using ModelInspector.Infrastructure;
using ModelInspector.Model;

namespace ModelInspector.ViewModels.Nodes;

/// <summary>
/// A node in the hierarchy tree. Leaf rows (<see cref="NodeKind.Instance"/>) carry a single element id;
/// group/category/family/type rows aggregate the ids beneath them so a highlight of a folder highlights
/// everything it contains.
/// </summary>
public sealed class InspectorNode : ObservableObject
{
    /// <summary>
    /// Shared empty list so leaf nodes without a factory allocate nothing when Children is read.
    /// </summary>
    private static readonly IReadOnlyList<InspectorNode> NoChildren = Array.Empty<InspectorNode>();

    private ObservableCollection<InspectorNode>? _children;
    /// <summary>
    /// Cleared after the first build so the closure and whatever it captures can be collected.
    /// </summary>
    private Func<IReadOnlyList<InspectorNode>>? _childrenFactory;
    private bool _isExpanded;
    private bool _isSelected;
    private bool _isVisible = true;

    public InspectorNode(
        NodeKind kind,
        string name,
        IReadOnlyList<long> elementIds,
        ElementFlags aggregatedFlags = ElementFlags.None,
        Func<IReadOnlyList<InspectorNode>>? childrenFactory = null)
    {
        Kind = kind;
        Name = name;
        ElementIds = elementIds;
        AggregatedFlags = aggregatedFlags;
        _childrenFactory = childrenFactory;
        // Decided from the factory alone, so the expander shows before any child exists; a factory
        // that later returns an empty list still reports true.
        HasChildren = childrenFactory is not null;
    }

    public NodeKind Kind { get; }
    public string Name { get; }
    public IReadOnlyList<long> ElementIds { get; }
    public ElementFlags AggregatedFlags { get; }

    public int Count => ElementIds.Count;
    public bool HasChildren { get; }
    public bool HasWarning => (AggregatedFlags & ElementFlags.HasWarning) != 0;
    /// <summary>
    /// Any one of the four hiding reasons marks the row hidden; folders inherit this through their
    /// aggregated flags.
    /// </summary>
    public bool IsHidden => (AggregatedFlags & (ElementFlags.HiddenInView | ElementFlags.CategoryHiddenInView | ElementFlags.HiddenByViewFilter | ElementFlags.HiddenByWorkset)) != 0;
    public bool IsCad => (AggregatedFlags & (ElementFlags.ImportedCad | ElementFlags.LinkedCad | ElementFlags.ExplodedCad)) != 0;

    /// <summary>Leaf labels show only the name; every folder shows its size.</summary>
    public string DisplayText => Kind == NodeKind.Instance ? Name : $"{Name}  ({Count})";

    public ObservableCollection<InspectorNode> Children
    {
        get
        {
            if (_children is not null) return _children;
            // A node built without a factory ends up with an empty collection, not null.
            var children = _childrenFactory?.Invoke() ?? NoChildren;
            _childrenFactory = null; // build once, then let it go
            return _children = new ObservableCollection<InspectorNode>(children);
        }
    }

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (!SetProperty(ref _isExpanded, value)) return;
            // Raising Children on expand makes the tree read the getter, which builds the children
            // only when first opened.
            if (value) OnPropertyChanged(nameof(Children)); // force lazy build on expand
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }

    /// <summary>Walks the currently materialized subtree.</summary>
    public IEnumerable<InspectorNode> EnumerateMaterialized()
    {
        yield return this;
        // Unexpanded branches are skipped, so this never triggers a lazy build.
        if (_children is null) yield break;
        foreach (var child in _children)
            foreach (var node in child.EnumerateMaterialized())
                yield return node;
    }
}
