/*
 * Code-behind for the inspector panel that Revit hosts as a dockable pane. The constructor sets
 * the injected view model as both the `ViewModel` property and the `DataContext`.
 * `SetupDockablePane` gives Revit this control as the pane content, tabbed behind the project
 * browser. The two tree selection handlers copy the selected node into the view model. A
 * double-click on the model tree runs the zoom/isolate command, unless the click landed on an
 * item's expander toggle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.UI;
using ModelInspector.ViewModels;
using ModelInspector.ViewModels.Nodes;
using UserControl = System.Windows.Controls.UserControl;
using TreeView = System.Windows.Controls.TreeView;

namespace ModelInspector.Views;

public partial class InspectorPane : UserControl, IDockablePaneProvider
{
    public InspectorPane(InspectorViewModel viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        // The same instance backs the XAML bindings and the handlers below, so both act on one
        // view model.
        DataContext = viewModel;
    }

    public InspectorViewModel ViewModel { get; }

    public void SetupDockablePane(DockablePaneProviderData data)
    {
        data.FrameworkElement = this;
        data.InitialState = new DockablePaneState
        {
            DockPosition = DockPosition.Tabbed,
            TabBehind = DockablePanes.BuiltInDockablePanes.ProjectBrowser
        };
    }

    private void OnModelTreeSelectedItemChanged(
        object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        // Any value that is not an `InspectorNode`, including null when the selection clears,
        // leaves `SelectedNode` as it was.
        if (e.NewValue is InspectorNode node)
        {
            ViewModel.SelectedNode = node;
        }
    }

    private void OnWarningTreeSelectedItemChanged(
        object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (e.NewValue is WarningNode warning)
        {
            // Warning selections go to the nested warnings view model, not to the top-level
            // `SelectedNode`.
            ViewModel.Warnings.SelectedNode = warning;
        }
    }

    private void OnModelTreeDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Double-clicking the expander toggle only expands/collapses the item;
        // it should not zoom & isolate.
        if (e.OriginalSource is DependencyObject source && IsInsideExpander(source))
        {
            return;
        }

        // The event is marked handled even when the command cannot run; the expander case above
        // returns before this, so its default expand/collapse still happens.
        if (ViewModel.ZoomIsolateCommand.CanExecute(null))
        {
            ViewModel.ZoomIsolateCommand.Execute(null);
        }
        e.Handled = true;
    }

    private static bool IsInsideExpander(DependencyObject source)
    {
        DependencyObject? current = source;
        while (current is not null)
        {
            // The walk stops at the first `TreeViewItem`, so a click in an item's header never
            // matches an ancestor item's expander.
            if (current is System.Windows.Controls.Primitives.ToggleButton { Name: "Expander" })
            {
                return true;
            }
            if (current is TreeViewItem)
            {
                return false;
            }
            current = VisualTreeHelperSafeParent(current);
        }
        return false;
    }

    /// <summary>
    /// `VisualTreeHelper.GetParent` accepts only `Visual` or `Visual3D`; for any other element this
    /// returns null, which ends the walk as "not inside an expander".
    /// </summary>
    private static DependencyObject? VisualTreeHelperSafeParent(DependencyObject child)
        => child is Visual or System.Windows.Media.Media3D.Visual3D
            ? VisualTreeHelper.GetParent(child)
            : null;
}
