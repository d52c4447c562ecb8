/*
 * Shows model warnings as a filterable two-tier tree and turns tree selection into model
 * selection, zoom and export. Load stores the unfiltered list, and each filter change rebuilds the
 * tree from that list. Warnings are grouped by exact description, with one leaf per occurrence.
 * Group nodes carry the union of their children's element ids, so acting on a group addresses
 * every affected element. The commands act on SelectedNode.
 */
using System.Collections.ObjectModel;
using System.IO;
using ModelInspector.Infrastructure;
using ModelInspector.Model;
using ModelInspector.Services;

namespace ModelInspector.ViewModels;

/// <summary>
/// A warning entry shown in the tree: a warning group node with the
/// individual occurrences and their elements as children. Selecting either
/// level drives the model selection.
/// </summary>
public sealed class WarningNode : ObservableObject
{
    private bool _isSelected;
    private bool _isExpanded;

    /// <summary>
    /// Children defaults to empty, which makes the node a leaf, because IsGroup only checks for any
    /// children.
    /// </summary>
    public WarningNode(string title, IReadOnlyList<long> elementIds, IReadOnlyList<WarningNode>? children = null)
    {
        Title = title;
        ElementIds = elementIds;
        Children = new ObservableCollection<WarningNode>(children ?? Array.Empty<WarningNode>());
    }

    public string Title { get; }

    public IReadOnlyList<long> ElementIds { get; }

    public ObservableCollection<WarningNode> Children { get; }

    public bool IsGroup => Children.Count > 0;

    /// <summary>
    /// Set only through an initializer. Rebuild sets it on group nodes to the number of warnings
    /// sharing a description, so 3 gives the DisplayText "Title  (3)".
    /// </summary>
    public int OccurrenceCount { get; init; }

    /// <summary>Title plus the occurrence count for group nodes.</summary>
    public string DisplayText => IsGroup ? $"{Title}  ({OccurrenceCount})" : Title;

    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }
}

/// <summary>
/// Warnings presented as a tree: warning groups with the affected elements
/// of each occurrence as children. Selecting in the model and zoom + isolate
/// are separate actions.
/// </summary>
public sealed class WarningsViewModel : ObservableObject
{
    private readonly IWarningService _warningService;
    private readonly ISelectionService _selectionService;
    private readonly IViewNavigationService _navigation;

    private string _filterText = string.Empty;
    private WarningNode? _selectedNode;
    private IReadOnlyList<WarningSnapshot> _source = Array.Empty<WarningSnapshot>();

    public WarningsViewModel(IWarningService warningService, ISelectionService selectionService, IViewNavigationService navigation)
    {
        _warningService = warningService;
        _selectionService = selectionService;
        _navigation = navigation;

        // The two model actions are enabled only while a node is selected. Export needs at least
        // one group in the current, filtered tree.
        SelectInModelCommand = new AsyncRelayCommand(SelectInModelAsync, () => SelectedNode is not null);
        ZoomIsolateCommand = new AsyncRelayCommand(ZoomIsolateAsync, () => SelectedNode is not null);
        ExportCommand = new AsyncRelayCommand(ExportAsync, () => Nodes.Count > 0);
    }

    public ObservableCollection<WarningNode> Nodes { get; } = new();

    public AsyncRelayCommand SelectInModelCommand { get; }

    public AsyncRelayCommand ZoomIsolateCommand { get; }

    public AsyncRelayCommand ExportCommand { get; }

    /// <summary>
    /// TotalCount counts every loaded warning, while GroupCount counts only groups that survive the
    /// filter. Summary mixes both, formatted with invariant culture, e.g. "7 warnings in 3 groups".
    /// </summary>
    public int TotalCount => _source.Count;

    public int GroupCount => Nodes.Count;

    public string Summary => _source.Count == 0
        ? "No warnings"
        : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} warnings in {1} groups", _source.Count, Nodes.Count);

    public WarningNode? SelectedNode
    {
        get => _selectedNode;
        set => SetProperty(ref _selectedNode, value);
    }

    public string FilterText
    {
        get => _filterText;
        set
        {
            // SetProperty returns false when the value is unchanged, so setting the same text does
            // not rebuild.
            if (!SetProperty(ref _filterText, value))
            {
                return;
            }

            Rebuild();
        }
    }

    public void Load(IReadOnlyList<WarningSnapshot> warnings)
    {
        // Keeps the list reference as the unfiltered source that every later filter change reads
        // again.
        _source = warnings;
        Rebuild();
    }

    private void Rebuild()
    {
        // A blank or whitespace-only filter shows everything. Otherwise a warning matches if its
        // description or element summary contains the text, ignoring case under the current
        // culture.
        IReadOnlyList<WarningSnapshot> filtered = string.IsNullOrWhiteSpace(_filterText)
            ? _source
            : _source.Where(w => w.Description.Contains(_filterText, StringComparison.CurrentCultureIgnoreCase)
                || w.ElementsSummary.Contains(_filterText, StringComparison.CurrentCultureIgnoreCase)).ToList();

        // Groups use ordinal equality on the exact description, then sort by size descending, with
        // ties broken by current-culture title. For example, groups of 5 and 2 put the 5 first.
        IEnumerable<IGrouping<string, WarningSnapshot>> groups = filtered
            .GroupBy(w => w.Description, StringComparer.Ordinal)
            .OrderByDescending(g => g.Count())
            .ThenBy(g => g.Key, StringComparer.CurrentCulture);

        // Clearing and re-adding replaces every node, so the expansion and selection flags held on
        // old nodes do not carry over.
        Nodes.Clear();
        foreach (IGrouping<string, WarningSnapshot> group in groups)
        {
            var occurrences = group.ToList();
            // Each occurrence becomes a leaf whose ids merge failing and additional elements
            // without duplicates: {1,2} and {2,3} give {1,2,3}.
            var children = occurrences.Select(w => new WarningNode(
                string.IsNullOrEmpty(w.ElementsSummary) ? "(elements could not be identified)" : w.ElementsSummary,
                w.FailingElementIds.Concat(w.AdditionalElementIds).Distinct().ToList())).ToList();

            // The group's ids are the distinct union across all occurrences.
            var ids = children.SelectMany(c => c.ElementIds).Distinct().ToList();
            Nodes.Add(new WarningNode(group.Key, ids, children) { OccurrenceCount = occurrences.Count });
        }

        // These properties are computed rather than stored, so Rebuild raises their change
        // notifications itself.
        OnPropertyChanged(nameof(TotalCount));
        OnPropertyChanged(nameof(GroupCount));
        OnPropertyChanged(nameof(Summary));
    }

    private Task SelectInModelAsync()
    {
        return SelectedNode is null ? Task.CompletedTask : _selectionService.SelectAsync(SelectedNode.ElementIds);
    }

    private async Task ZoomIsolateAsync()
    {
        if (SelectedNode is null)
        {
            return;
        }

        // The selection is awaited before zoom and isolate, and both continue on the captured
        // context.
        await _selectionService.SelectAsync(SelectedNode.ElementIds).ConfigureAwait(true);
        await _navigation.ZoomAndIsolateAsync(SelectedNode.ElementIds).ConfigureAwait(true);
    }

    private async Task ExportAsync()
    {
        // The file name carries local time to the minute, so two exports in the same minute
        // resolve to the same path.
        var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            $"ModelInspector_Warnings_{DateTime.Now:yyyyMMdd_HHmm}.html");

        await _warningService.ExportAsync(path, CancellationToken.None).ConfigureAwait(true);
        // Runs only after the awaited export completes; if the service throws, the notice is
        // skipped.
        UserNotifier.ShowInfo("Warning report exported", path);
    }
}
