// Stand-in for Revit's API: the arguments of the application's document events.
namespace Autodesk.Revit.DB.Events;

public sealed class ApplicationInitializedEventArgs : EventArgs
{
}

/// <summary>
/// Has no Document, unlike Revit's, which names the opened document.
/// </summary>
public sealed class DocumentOpenedEventArgs : EventArgs
{
}

public sealed class DocumentClosedEventArgs : EventArgs
{
}

public sealed class DocumentChangedEventArgs : EventArgs
{
    private readonly ICollection<ElementId> _added;
    private readonly ICollection<ElementId> _deleted;

    internal DocumentChangedEventArgs(ICollection<ElementId> added, ICollection<ElementId> deleted)
    {
        _added = added;
        _deleted = deleted;
    }

    public ICollection<ElementId> GetAddedElementIds() => _added;

    public ICollection<ElementId> GetDeletedElementIds() => _deleted;
}
