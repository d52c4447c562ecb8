// Stand-in for Revit's API: the arguments of the UI events.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events;

public sealed class ViewActivatedEventArgs : EventArgs
{
}

public sealed class SelectionChangedEventArgs : EventArgs
{
    private readonly ICollection<ElementId> _selected;

    internal SelectionChangedEventArgs(ICollection<ElementId> selected) => _selected = selected;

    public ICollection<ElementId> GetSelectedElements() => _selected;
}

public sealed class DialogBoxShowingEventArgs : EventArgs
{
    internal DialogBoxShowingEventArgs(string dialogId) => DialogId = dialogId;

    public string DialogId { get; }

    internal bool IsOverridden { get; private set; }

    /// <summary>Answers the dialog with this result, so it is not shown.</summary>
    public void OverrideResult(int resultCode) => IsOverridden = true;
}
