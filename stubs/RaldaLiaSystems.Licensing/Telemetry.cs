// Stand-in for the maker's telemetry. There is no telemetry server: a session sends nothing and
// writes each event through the log callback it was given.
namespace RaldaLiaSystems.Licensing.Telemetry;

public sealed class TelemetrySession
{
    private readonly string _productId;
    private readonly Action<string> _log;

    private TelemetrySession(string productId, string version, string hostVersion, Action<string> log)
    {
        _productId = productId;
        _log = log;
        Label = $"{productId} {version} on host {hostVersion}";
    }

    internal string Label { get; }

    internal bool NoticeShown { get; set; }

    public static TelemetrySession? TryCreate(string productId, string version, string hostVersion, Action<string> log) =>
        new(productId, version, hostVersion, log);

    public void Startup() => Write($"startup of {Label}");

    public void Command(string name, string result) => Write($"command {name}: {result}");

    public void Crash(string name, Exception exception) => Write($"crash in {name}: {exception.GetType().Name}: {exception.Message}");

    internal void Write(string text) => _log($"Telemetry ({_productId}, not sent): {text}");
}

public static class TelemetryNotice
{
    /// <summary>Tells the user once per session what telemetry is kept; nothing without a session.</summary>
    public static void ShowIfNeeded(TelemetrySession? session, string productName, IntPtr ownerHandle)
    {
        if (session is null || session.NoticeShown) return;
        session.NoticeShown = true;
        session.Write($"notice: {productName} records startups, commands and crashes for its maker.");
    }
}
