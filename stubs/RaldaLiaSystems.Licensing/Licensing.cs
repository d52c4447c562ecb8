// Stand-in for the maker's licensing library. It has no licence store and its licence server
// refuses every request, so no outcome it gives is ever valid.
namespace RaldaLiaSystems.Licensing;

public enum LicenseResultCode
{
    NotActivated,
    ServerRefused,
    ConfigurationInvalid
}

public sealed class LicensePayload
{
    public string LicenseType { get; } = string.Empty;
}

public sealed class LicenseOutcome
{
    private LicenseOutcome(LicenseResultCode resultCode, string message)
    {
        ResultCode = resultCode;
        Message = message;
    }

    /// <summary>The stand-in makes only failed outcomes.</summary>
    public bool IsValid => false;

    public LicenseResultCode ResultCode { get; }

    public string Message { get; }

    public LicensePayload? Payload => null;

    public static LicenseOutcome Fail(LicenseResultCode code, string message) => new(code, message);
}

public sealed class LicenseManager
{
    private readonly string _productId;
    private readonly string _version;

    public LicenseManager(string productId, string version)
    {
        _productId = productId;
        _version = version;
    }

    /// <summary>
    /// There is never a local licence. With the network allowed, the licence server's stand-in is
    /// asked and refuses.
    /// </summary>
    public Task<LicenseOutcome> ValidateLicenseAsync(bool allowNetwork) =>
        Task.FromResult(allowNetwork
            ? LicenseOutcome.Fail(LicenseResultCode.ServerRefused,
                $"The licence server refused {_productId} {_version}: no licence is registered for this computer.")
            : LicenseOutcome.Fail(LicenseResultCode.NotActivated,
                $"No licence for {_productId} is activated on this computer."));
}

public static class LicenseMessages
{
    public static string ForOutcome(LicenseOutcome outcome) => outcome.ResultCode switch
    {
        LicenseResultCode.NotActivated =>
            "This product is not activated on this computer. Activate it with your licence key to use it.",
        LicenseResultCode.ServerRefused =>
            "The licence server did not accept a licence for this computer. Check your licence key or contact support.",
        _ => outcome.Message,
    };
}

public sealed record RaldaLiaModule(string Id, string Name, string Description, string Version, string HostVersion);

/// <summary>The maker's modules loaded in this process, so its windows can name them.</summary>
public static class RaldaLiaModuleRegistry
{
    private static readonly Dictionary<string, RaldaLiaModule> Modules = new();

    public static void Register(RaldaLiaModule module)
    {
        lock (Modules) Modules[module.Id] = module;
    }

    public static RaldaLiaModule? Find(string id)
    {
        lock (Modules) return Modules.GetValueOrDefault(id);
    }
}
