// Stand-in for Revit's API: external events. A raised event's handler runs when the host is next
// idle (Application.Idle), on the host's thread; the raised events are kept here, once per process.
namespace Autodesk.Revit.UI;

public interface IExternalEventHandler
{
    void Execute(UIApplication app);

    string GetName();
}

public sealed class ExternalEvent : IDisposable
{
    private static readonly List<ExternalEvent> Raised = new();

    private readonly IExternalEventHandler _handler;
    private bool _disposed;

    private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

    public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);

    /// <summary>A second raise before the event has run adds nothing.</summary>
    public void Raise()
    {
        lock (Raised)
        {
            if (!_disposed && !Raised.Contains(this)) Raised.Add(this);
        }
    }

    public void Dispose()
    {
        lock (Raised)
        {
            _disposed = true;
            Raised.Remove(this);
        }
    }

    internal static void RunRaised(UIApplication app)
    {
        List<ExternalEvent> pending;
        lock (Raised)
        {
            pending = Raised.ToList();
            Raised.Clear();
        }

        foreach (var externalEvent in pending) externalEvent._handler.Execute(app);
    }
}
