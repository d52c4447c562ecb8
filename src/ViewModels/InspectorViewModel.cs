/*
 * Keeps an inspector window in step with the active Revit document: each refresh asks the scanner
 * for a snapshot, then builds the grouped tree and the diagnostic findings on a worker thread and
 * loads them, with the warnings, into the bound collections. Changes to the model, the active
 * context or the search text only restart a 750 ms debounce timer, so bursts of events lead to a
 * single refresh. Selection flows both ways, tree to Revit and Revit to tree, and two suppression
 * flags stop each direction from echoing back into the other. The current scan's cancellation
 * source decides which scan may clear IsBusy, and RebuildTreeAsync reuses the cached snapshot when
 * only the grouping changes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Threading;

using ModelInspector.Infrastructure;
using ModelInspector.Model;
using ModelInspector.Model.Diagnostics;
using ModelInspector.Revit;
using ModelInspector.Services;
using ModelInspector.ViewModels.Nodes;

namespace ModelInspector.ViewModels;

/// <summary>Main view model for the inspector window.</summary>
public sealed class InspectorViewModel : ObservableObject, IDisposable
{
    private readonly IRevitContext _context;
    private readonly IModelScanner _scanner;
    private readonly ISelectionService _selectionService;
    private readonly IViewNavigationService _navigation;
    private readonly IDiagnosticsEngine _diagnostics;
    private readonly Dispatcher _dispatcher;
    /// <summary>
    /// One-shot debounce timer: each restart pushes the next refresh 750 ms past the most recent
    /// trigger.
    /// </summary>
    private readonly DispatcherTimer _refreshDebounce;
    /// <summary>
    /// Cancellation source of the scan now running, or null when none runs; whichever scan still
    /// holds it is the only one allowed to clear IsBusy.
    /// </summary>
    private CancellationTokenSource? _scanCts;
    /// <summary>
    /// Set while selection comes in from Revit, so that assigning SelectedNode does not push that
    /// selection back to Revit.
    /// </summary>
    private bool _suppressRevitPush;
    /// <summary>
    /// Set while a tree selection is pushed to Revit, so that the Revit selection event caused by
    /// that push does not move the tree again.
    /// </summary>
    private bool _suppressTreeSync;

    /// <summary>
    /// Last completed scan; grouping changes rebuild the tree from it without rescanning.
    /// </summary>
    private ModelSnapshot _snapshot = ModelSnapshot.Empty;
    /// <summary>
    /// Elements of the last snapshot keyed by Id, used to find the grouping path of an element
    /// selected in Revit.
    /// </summary>
    private Dictionary<long, ElementSnapshot> _byId = new();
    private InspectorScope _scope = InspectorScope.ActiveView;
    private GroupingMode _grouping;
    private string _searchText = string.Empty;
    private InspectorNode? _selectedNode;
    private DiagnosticFinding? _selectedFinding;
    private bool _isBusy;
    private bool _autoRefresh = true;
    private string _statusText = "Ready.";

    /// <summary>Initializes a new instance of <see cref="InspectorViewModel"/>.</summary>
    public InspectorViewModel(
        IRevitContext context,
        IModelScanner scanner,
        IWarningService warningService,
        ISelectionService selectionService,
        IViewNavigationService navigation,
        IDiagnosticsEngine diagnostics)
    {
        _context = context;
        _scanner = scanner;
        _selectionService = selectionService;
        _navigation = navigation;
        _diagnostics = diagnostics;
        // The constructing thread's dispatcher; event handlers post their work to it and the
        // debounce timer runs on it.
        _dispatcher = Dispatcher.CurrentDispatcher;

        Warnings = new WarningsViewModel(warningService, selectionService, navigation);

        RefreshCommand = new AsyncRelayCommand(() => RefreshAsync(force: true));
        SelectInModelCommand = new AsyncRelayCommand(SelectInModelAsync, () => SelectedNode is not null);
        ZoomIsolateCommand = new AsyncRelayCommand(ZoomIsolateAsync, () => SelectedNode is not null);
        ResetViewCommand = new AsyncRelayCommand(() => _navigation.ResetTemporaryViewModesAsync());
        ExpandAllCommand = new RelayCommand(() => SetExpansion(true));
        CollapseAllCommand = new RelayCommand(() => SetExpansion(false));
        SelectDiagnosticCommand = new AsyncRelayCommand(SelectDiagnosticAsync, () => SelectedFinding is not null);

        // Background priority lets a pending refresh wait behind input and rendering work.
        _refreshDebounce = new DispatcherTimer(DispatcherPriority.Background, _dispatcher)
        {
            Interval = TimeSpan.FromMilliseconds(750),
        };
        _refreshDebounce.Tick += OnDebounceElapsed;

        // These subscriptions are removed in Dispose; until then the context holds a reference to
        // this instance.
        _context.SelectionChanged += OnRevitSelectionChanged;
        _context.ModelChanged += OnRevitModelChanged;
        _context.ActiveContextChanged += OnActiveContextChanged;
    }

    /// <summary>The model tree.</summary>
    public ObservableCollection<InspectorNode> Nodes { get; } = new();

    /// <summary>The diagnostics findings.</summary>
    public ObservableCollection<DiagnosticFinding> Findings { get; } = new();

    /// <summary>The warnings panel view model.</summary>
    public WarningsViewModel Warnings { get; }

    /// <summary>Refreshes the model inventory.</summary>
    public AsyncRelayCommand RefreshCommand { get; }

    /// <summary>Selects the current node's elements in Revit.</summary>
    public AsyncRelayCommand SelectInModelCommand { get; }

    /// <summary>Selects, zooms, and isolates the current node's elements.</summary>
    public AsyncRelayCommand ZoomIsolateCommand { get; }

    /// <summary>Resets temporary view modes.</summary>
    public AsyncRelayCommand ResetViewCommand { get; }

    /// <summary>Selects the current diagnostic finding's elements.</summary>
    public AsyncRelayCommand SelectDiagnosticCommand { get; }

    /// <summary>Expands all tree nodes.</summary>
    public RelayCommand ExpandAllCommand { get; }

    /// <summary>Collapses all tree nodes.</summary>
    public RelayCommand CollapseAllCommand { get; }

    /// <summary>The available scopes.</summary>
    public IReadOnlyList<InspectorScope> AvailableScopes { get; } = (InspectorScope[])Enum.GetValues(typeof(InspectorScope));

    /// <summary>The available grouping modes.</summary>
    public IReadOnlyList<GroupingMode> AvailableGroupings { get; } = (GroupingMode[])Enum.GetValues(typeof(GroupingMode));

    /// <summary>Gets or sets the current scope.</summary>
    public InspectorScope Scope
    {
        get => _scope;
        set
        {
            // Assigning the current scope again does nothing and starts no rescan.
            if (!SetProperty(ref _scope, value))
            {
                return;
            }

            // Levels scope reorganises by level by default.
            GroupingMode target;
            // Example: switching to Levels forces level grouping; later switching from Levels to
            // ActiveView while level grouping is active falls back to category grouping; in all
            // other cases the user's grouping is kept.
            if (value == InspectorScope.Levels)
            {
                target = GroupingMode.LevelCategoryTypeInstance;
            }
            else if (_grouping == GroupingMode.LevelCategoryTypeInstance)
            {
                target = GroupingMode.CategoryFamilyTypeInstance;
            }
            else
            {
                target = _grouping;
            }

            if (target != _grouping)
            {
                // The field is set directly because the Grouping setter would start
                // RebuildTreeAsync, while the forced refresh below already builds the tree with
                // the new grouping.
                _grouping = target;
                OnPropertyChanged(nameof(Grouping));
            }

            // Forced, so the scope change rescans even while another scan is running; the new scan
            // cancels the older one.
            _ = RefreshAsync(force: true);
        }
    }

    /// <summary>Gets or sets the grouping mode.</summary>
    public GroupingMode Grouping
    {
        get => _grouping;
        set
        {
            if (!SetProperty(ref _grouping, value))
            {
                return;
            }

            // Only regroups the cached snapshot; no new scan is made.
            _ = RebuildTreeAsync();
        }
    }

    /// <summary>Gets or sets the search text.</summary>
    public string SearchText
    {
        get => _searchText;
        set
        {
            if (!SetProperty(ref _searchText, value))
            {
                return;
            }

            // Search text feeds the ScanRequest, so typing leads to a debounced, non-forced rescan
            // and not one rescan per keystroke.
            RestartDebounce();
        }
    }

    /// <summary>Gets or sets the selected tree node.</summary>
    public InspectorNode? SelectedNode
    {
        get => _selectedNode;
        set
        {
            if (!SetProperty(ref _selectedNode, value))
            {
                return;
            }

            // SelectionSummary is computed from SelectedNode, so the binding must be told it
            // changed as well.
            OnPropertyChanged(nameof(SelectionSummary));
            // A null selection, for example after ReplaceNodes clears it, is never pushed to
            // Revit.
            if (!_suppressRevitPush && value is not null)
            {
                _ = PushSelectionToRevitAsync(value);
            }
        }
    }

    /// <summary>Gets or sets the selected diagnostics finding.</summary>
    public DiagnosticFinding? SelectedFinding
    {
        get => _selectedFinding;
        set => SetProperty(ref _selectedFinding, value);
    }

    /// <summary>True while a scan is running.</summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set => SetProperty(ref _isBusy, value);
    }

    /// <summary>Automatically rebuilds when the model changes.</summary>
    public bool AutoRefresh
    {
        get => _autoRefresh;
        set => SetProperty(ref _autoRefresh, value);
    }

    /// <summary>Status text shown in the window footer.</summary>
    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    /// <summary>A short summary of the current selection.</summary>
    public string SelectionSummary
        => SelectedNode is null
            ? "Nothing selected"
            : string.Format(CultureInfo.InvariantCulture, "{0}: {1} elements", SelectedNode.Name, SelectedNode.Count);

    /// <summary>Scans the model and rebuilds all panels.</summary>
    /// <param name="force">Forces a refresh even if another scan is already running.</param>
    public async Task RefreshAsync(bool force = false)
    {
        // Non-forced calls, which come from the debounce timer, return at once while a scan runs.
        if (!force && IsBusy)
        {
            return;
        }

        // With no document, all panels are emptied so they show no data from a closed model. The
        // running scan and the cached snapshot go too, so neither brings the closed model's tree back.
        if (!_context.HasActiveDocument)
        {
            _scanCts?.Cancel();
            _snapshot = ModelSnapshot.Empty;
            _byId = new();
            Nodes.Clear();
            Findings.Clear();
            Warnings.Load(Array.Empty<WarningSnapshot>());
            StatusText = "No document open.";
            return;
        }

        // A new scan supersedes any scan still running.
        _scanCts?.Cancel();
        // The local cts is checked after each await, because _scanCts may by then belong to a
        // newer scan.
        var cts = new CancellationTokenSource();
        _scanCts = cts;

        IsBusy = true;
        StatusText = "Scanning the model...";

        try
        {
            var request = new ScanRequest
            {
                Scope = Scope,
                SearchText = SearchText,
                IncludeDiagnostics = true,
                IncludeWarnings = true,
                IncludeAnnotations = Scope == InspectorScope.ImportedCad,
            };

            var snapshot = await _scanner.ScanAsync(request, cts.Token).ConfigureAwait(true);
            // A superseded scan can finish without throwing, so this check keeps its result from
            // overwriting the newer scan's state.
            if (cts.IsCancellationRequested)
            {
                return;
            }

            _snapshot = snapshot;
            // A duplicate Id in the snapshot makes ToDictionary throw, which ends up in the
            // general catch as a failed scan.
            _byId = snapshot.Elements.ToDictionary(e => e.Id);

            // Tree construction and diagnostics are pure model work - off the UI thread.
            var (nodes, findings) = await Task.Run(
                () => (
                    TreeBuilder.Build(snapshot, Grouping, cts.Token),
                    _diagnostics.Evaluate(snapshot)),
                cts.Token).ConfigureAwait(true);

            if (cts.IsCancellationRequested)
            {
                return;
            }

            // ReplaceNodes also clears SelectedNode, so every refresh drops the tree selection.
            ReplaceNodes(nodes);
            ReplaceFindings(findings);
            Warnings.Load(snapshot.Warnings);

            // Example: 1532.6 ms is shown as "1,533 ms", because N0 rounds to whole numbers with
            // invariant group separators.
            StatusText = string.Format(
                CultureInfo.InvariantCulture,
                "{0} elements - {1} warnings - {2} findings - scanned in {3:N0} ms",
                snapshot.Elements.Count,
                snapshot.Warnings.Count,
                findings.Count,
                snapshot.ScanDuration.TotalMilliseconds);
        }
        catch (OperationCanceledException)
        {
            // A newer scan took over.
        }
        catch (NoActiveDocumentException)
        {
            StatusText = "No document open.";
        }
        catch (Exception ex)
        {
            Log.Error("Scan failed", ex);
            StatusText = "The scan failed. See the log file for details.";
            UserNotifier.ShowError("Model scan failed", ex);
        }
        finally
        {
            // Example: if scan A is cancelled by scan B, A reaches here while _scanCts holds B's
            // source, so A leaves IsBusy set for B to clear.
            if (ReferenceEquals(_scanCts, cts))
            {
                IsBusy = false;
                _scanCts = null;
            }

            // Each scan disposes its own source, whether or not it still owns _scanCts.
            cts.Dispose();
        }
    }

    /// <summary>
    /// Regroups the cached snapshot on a worker thread; an empty snapshot, such as the one left
    /// when no document is open, builds nothing.
    /// </summary>
    private async Task RebuildTreeAsync()
    {
        if (_snapshot.Elements.Count == 0)
        {
            return;
        }

        IsBusy = true;
        try
        {
            var snapshot = _snapshot;
            var grouping = Grouping;
            // Snapshot and grouping are read before the await, so the check below can tell whether
            // either changed while the tree was being built.
            var nodes = await Task.Run(() => TreeBuilder.Build(snapshot, grouping)).ConfigureAwait(true);
            // A newer scan or grouping has superseded this rebuild, so its tree must not replace theirs.
            if (!ReferenceEquals(snapshot, _snapshot) || grouping != Grouping)
            {
                return;
            }

            ReplaceNodes(nodes);
        }
        finally
        {
            // A running scan owns IsBusy, so only the scan may clear it.
            if (_scanCts is null)
            {
                IsBusy = false;
            }
        }
    }

    private void ReplaceNodes(IReadOnlyList<InspectorNode> nodes)
    {
        // Clearing and re-adding keeps the same collection instance that the view is bound to.
        Nodes.Clear();
        foreach (var node in nodes)
        {
            Nodes.Add(node);
        }

        // Assigning null pushes nothing to Revit, since the setter skips null values.
        SelectedNode = null;
    }

    private void ReplaceFindings(IReadOnlyList<DiagnosticFinding> findings)
    {
        Findings.Clear();
        foreach (var f in findings)
        {
            Findings.Add(f);
        }
    }

    // ---- selection sync ----------------------------------------------

    private async Task PushSelectionToRevitAsync(InspectorNode node)
    {
        try
        {
            // The flag stays set for the whole await, so selection events that arrive during the
            // call are ignored.
            _suppressTreeSync = true;
            await _selectionService.SelectAsync(node.ElementIds).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // A failed push is only logged; the tree selection stays as it is.
            Log.Warn("Could not push the selection to Revit", ex);
        }
        finally
        {
            _suppressTreeSync = false;
        }
    }

    /// <summary>
    /// The suppression flag is read when the event arrives, and the id list is captured before the
    /// sync is posted to the dispatcher at Background priority.
    /// </summary>
    private void OnRevitSelectionChanged(object? sender, RevitSelectionChangedEventArgs e)
    {
        if (_suppressTreeSync)
        {
            return;
        }

        var ids = e.SelectedIds;
        _dispatcher.InvokeAsync(() => SyncTreeToSelection(ids), DispatcherPriority.Background);
    }

    private void SyncTreeToSelection(IReadOnlyCollection<long> selectedIds)
    {
        // An empty Revit selection leaves the tree selection untouched.
        if (selectedIds.Count == 0)
        {
            return;
        }

        // Follow the grouping path of the first selected element down the tree.
        var targetId = selectedIds.First();
        // An element missing from the last snapshot, for example one outside the current scope, is
        // ignored.
        if (!_byId.TryGetValue(targetId, out var element))
        {
            return;
        }

        // BuildPath always gives three labels, so the walk below goes at most three levels deep.
        var path = BuildPath(element);
        // Navigation matches node names exactly and by ordinal comparison. The labels from
        // BuildPath, including the no-level and not-workshared ones, must stay identical to the
        // names the tree builder gives its groups, or the sync stops silently.
        var current = Nodes.FirstOrDefault(n => string.Equals(n.Name, path[0], StringComparison.Ordinal));
        // Each matched node is expanded before descending; if a label matches nothing, current
        // becomes null and the sync stops.
        for (var level = 1; level < path.Length && current is not null; level++)
        {
            current.IsExpanded = true;
            current = current.Children.FirstOrDefault(n => string.Equals(n.Name, path[level], StringComparison.Ordinal));
        }

        if (current is null)
        {
            return;
        }

        current.IsExpanded = true;

        // Prefer a leaf that wraps exactly this element; otherwise the deepest expanded node.
        var leaf = current.Children.FirstOrDefault(n => n.ElementIds.Count == 1 && n.ElementIds[0] == targetId)
                   ?? current;

        try
        {
            // IsSelected drives the tree view control, and SelectedNode drives the bindings;
            // neither pushes anything to Revit while the flag is set.
            _suppressRevitPush = true;
            leaf.IsSelected = true;
            SelectedNode = leaf;
        }
        finally
        {
            _suppressRevitPush = false;
        }
    }

    /// <summary>
    /// Mirrors the first three grouping levels of each mode; the default arm also covers every mode
    /// not listed, such as CategoryFamilyTypeInstance.
    /// </summary>
    private string[] BuildPath(ElementSnapshot element)
    {
        return Grouping switch
        {
            GroupingMode.LevelCategoryTypeInstance => new[]
            {
                string.IsNullOrEmpty(element.LevelName) ? TreeBuilder.NoLevelLabel : element.LevelName,
                element.CategoryName,
                element.TypeName,
            },
            GroupingMode.WorksetCategoryTypeInstance => new[]
            {
                string.IsNullOrEmpty(element.WorksetName) ? TreeBuilder.NotWorksharedLabel : element.WorksetName,
                element.CategoryName,
                element.TypeName,
            },
            _ => new[]
            {
                element.CategoryName,
                element.FamilyName,
                element.TypeName,
            },
        };
    }

    // ---- commands -----------------------------------------------------

    private Task SelectInModelAsync()
        => SelectedNode is null ? Task.CompletedTask : PushSelectionToRevitAsync(SelectedNode);

    private async Task ZoomIsolateAsync()
    {
        // The node is read once, as a refresh during the push may clear or replace SelectedNode.
        var node = SelectedNode;
        if (node is null)
        {
            return;
        }

        // Selection is pushed first and the zoom comes second, both on the same captured node.
        await PushSelectionToRevitAsync(node).ConfigureAwait(true);
        await _navigation.ZoomAndIsolateAsync(node.ElementIds).ConfigureAwait(true);
    }

    /// <summary>
    /// Sets no suppression flag, so if Revit reports the new selection, the tree may move to the
    /// finding's first element.
    /// </summary>
    private Task SelectDiagnosticAsync()
        => SelectedFinding is null
            ? Task.CompletedTask
            : _selectionService.SelectAsync(SelectedFinding.ElementIds);

    /// <summary>
    /// Expanding opens the top two levels; collapsing closes only the top level and leaves the
    /// children's expansion flags as they were.
    /// </summary>
    private void SetExpansion(bool expanded)
    {
        foreach (var category in Nodes)
        {
            category.IsExpanded = expanded;
            if (expanded)
            {
                foreach (var child in category.Children)
                {
                    child.IsExpanded = true;
                }
            }
        }
    }

    // ---- model change handling ---------------------------------------

    private void OnRevitModelChanged(object? sender, RevitModelChangedEventArgs e)
    {
        // AutoRefresh gates model edits only; a change of active context always restarts the
        // debounce.
        if (!AutoRefresh)
        {
            return;
        }

        // The restart is posted to the dispatcher that owns the timer.
        _dispatcher.InvokeAsync(RestartDebounce, DispatcherPriority.Background);
    }

    private void OnActiveContextChanged(object? sender, EventArgs e)
        => _dispatcher.InvokeAsync(RestartDebounce, DispatcherPriority.Background);

    /// <summary>
    /// Stopping before starting resets the countdown, so each new trigger gives the full 750 ms
    /// again.
    /// </summary>
    private void RestartDebounce()
    {
        _refreshDebounce.Stop();
        _refreshDebounce.Start();
    }

    private void OnDebounceElapsed(object? sender, EventArgs e)
    {
        // Stopping here makes the timer fire once; while a scan runs it is re-armed and tries
        // again 750 ms later.
        _refreshDebounce.Stop();
        if (IsBusy)
        {
            _refreshDebounce.Start();
            return;
        }

        // Non-forced, so RefreshAsync itself checks IsBusy again when it starts.
        _ = RefreshAsync();
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Detaches from the context and the timer first, so no new refresh can start while the
        // scan is being cancelled.
        _context.SelectionChanged -= OnRevitSelectionChanged;
        _context.ModelChanged -= OnRevitModelChanged;
        _context.ActiveContextChanged -= OnActiveContextChanged;
        _refreshDebounce.Stop();
        _refreshDebounce.Tick -= OnDebounceElapsed;
        _scanCts?.Cancel();
        _scanCts?.Dispose();
    }
}
