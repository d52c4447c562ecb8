using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ModelInspector.Services;

/// <summary>Two-way sync with the Revit UI selection.</summary>
public interface ISelectionService
{
    /// <summary>Selects elements in the active view; invalid ids are skipped without losing valid ones.</summary>
    Task SelectAsync(IReadOnlyCollection<long> elementIds, CancellationToken cancellationToken = default);

    /// <summary>Current Revit selection as element ids.</summary>
    Task<IReadOnlyCollection<long>> GetSelectionAsync(CancellationToken cancellationToken = default);

    /// <summary>Clears the current Revit selection.</summary>
    Task ClearAsync(CancellationToken cancellationToken = default);
}
