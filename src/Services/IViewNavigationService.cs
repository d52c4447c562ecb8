using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ModelInspector.Services;

/// <summary>Zoom/isolate actions on the active view.</summary>
public interface IViewNavigationService
{
    /// <summary>Sets the active Revit selection to the ids (if they are visible) and shows it.</summary>
    Task ZoomToAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Isolates the given elements in the active view (Temporary Isolate/Hide).
    /// The caller ensures the count is within the configured threshold.
    /// </summary>
    Task IsolateAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default);

    /// <summary>Zoom + isolate the same elements in one transaction.</summary>
    Task ZoomAndIsolateAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default);

    /// <summary>Resets the active view temporary mode.</summary>
    Task ResetTemporaryViewModesAsync(CancellationToken cancellationToken = default);
}
