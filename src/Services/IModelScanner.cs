using System.Threading;
using System.Threading.Tasks;
using ModelInspector.Model;

namespace ModelInspector.Services;

/// <summary>
/// Produces an immutable <see cref="ModelSnapshot"/> from one limited-time
/// external-event call (never keep Revit elements between external calls).
/// </summary>
public interface IModelScanner
{
    /// <summary>
    /// The snapshot holds no Revit elements, so it stays usable after the external call returns.
    /// </summary>
    Task<ModelSnapshot> ScanAsync(ScanRequest request, CancellationToken cancellationToken = default);
}
