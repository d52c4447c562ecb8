// Stand-in for Revit's API: the Revit session. Application is also the host's side: the example and
// the tests create one, initialise it, open documents in it and let it go idle, as Revit would.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.ApplicationServices;

/// <summary>What an external application sees of the session during OnStartup.</summary>
public class ControlledApplication
{
    protected ControlledApplication(string versionNumber) => VersionNumber = versionNumber;

    public string VersionNumber { get; }

    public event EventHandler<ApplicationInitializedEventArgs>? ApplicationInitialized;

    public event EventHandler<DocumentOpenedEventArgs>? DocumentOpened;

    public event EventHandler<DocumentClosedEventArgs>? DocumentClosed;

    public event EventHandler<DocumentChangedEventArgs>? DocumentChanged;

    protected void OnApplicationInitialized() => ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs());

    protected void OnDocumentOpened() => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs());

    protected void OnDocumentClosed() => DocumentClosed?.Invoke(this, new DocumentClosedEventArgs());

    protected void OnDocumentChanged(DocumentChangedEventArgs e) => DocumentChanged?.Invoke(this, e);
}

public sealed class Application : ControlledApplication
{
    public Application(string versionNumber) : base(versionNumber)
    {
    }

    internal UIDocument? ActiveUIDocument { get; private set; }

    internal Dictionary<Guid, IDockablePaneProvider> DockablePanes { get; } = new();

    internal EventHandler<ViewActivatedEventArgs>? ViewActivated { get; set; }

    internal EventHandler<SelectionChangedEventArgs>? SelectionChanged { get; set; }

    internal EventHandler<DialogBoxShowingEventArgs>? DialogBoxShowing { get; set; }

    /// <summary>Host side: Revit has finished starting up.</summary>
    public void Initialize() => OnApplicationInitialized();

    /// <summary>Host side: opens the document and activates its view, with Revit's events.</summary>
    public UIDocument OpenAndActivateDocument(Document document)
    {
        document.Application = this;
        ActiveUIDocument = new UIDocument(this, document);
        OnDocumentOpened();
        ViewActivated?.Invoke(new UIApplication(this), new ViewActivatedEventArgs());
        return ActiveUIDocument;
    }

    /// <summary>
    /// Host side: Revit is idle, so the external events raised since the last call run now.
    /// </summary>
    public void Idle() => ExternalEvent.RunRaised(new UIApplication(this));

    internal void CloseDocument(Document document)
    {
        if (ActiveUIDocument?.Document == document) ActiveUIDocument = null;
        OnDocumentClosed();
    }

    internal void RaiseDocumentChanged(ICollection<ElementId> added, ICollection<ElementId> deleted) =>
        OnDocumentChanged(new DocumentChangedEventArgs(added, deleted));
}
