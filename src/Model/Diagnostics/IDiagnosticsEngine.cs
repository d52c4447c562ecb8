using System.Collections.Generic;
using System.Threading;
using Autodesk.Revit.DB;
using ModelInspector.Services;

namespace ModelInspector.Model.Diagnostics;

/// <summary>
/// Evaluates diagnostic rules and stamps ElementSnapshot.Diagnostics with the ids of
/// the findings affecting each element, so the tree can group by diagnostic and the
/// way a user interacts with the diagnostics matches the way they interact with the model.
/// </summary>
public interface IDiagnosticsEngine
{
    /// <summary>
    /// Returns the elements updated with their diagnostics. The Revit thread uses the document
    /// and view to resolve link geometry and view-specific hiding per element; pass null
    /// outside the Revit thread to keep id-based detection only.
    /// </summary>
    IReadOnlyList<ElementSnapshot> Apply(
        Document? doc, View? view,
        IReadOnlyList<ElementSnapshot> elements, ScanLookups? lookups, CancellationToken cancellationToken);

    /// <summary>Runs every rule against an already-populated snapshot.</summary>
    IReadOnlyList<DiagnosticFinding> Evaluate(ModelSnapshot snapshot);
}
