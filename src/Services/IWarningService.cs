/*
 * Contract for document warnings: Capture reads a given document synchronously, while the async
 * members take no document and accept a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ModelInspector.Model;

namespace ModelInspector.Services;

/// <summary>Document warnings.</summary>
public interface IWarningService
{
    /// <summary>Warnings of the given document.</summary>
    IReadOnlyList<WarningSnapshot> Capture(Autodesk.Revit.DB.Document doc);

    Task<IReadOnlyList<WarningSnapshot>> RefreshAsync(CancellationToken cancellationToken = default);
    Task ExportAsync(string filePath, CancellationToken cancellationToken = default);
}
