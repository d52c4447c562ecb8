/*
 * Contract for running delegates on the Revit thread and getting their results back as tasks, plus
 * events for selection, model and active-context changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ModelInspector.Revit;

/// <summary>Runs work on the Revit thread and raises Revit context events.</summary>
public interface IRevitContext
{
    Task<T> RunAsync<T>(Func<UIApplication, T> work, CancellationToken cancellationToken = default);

    Task RunAsync(Action<UIApplication> work, CancellationToken cancellationToken = default);

    /// <summary>
    /// Variant that passes the work both a UIDocument and a Document.
    /// </summary>
    Task<T> RunOnDocumentAsync<T>(Func<UIDocument, Document, T> work, CancellationToken cancellationToken = default);

    event EventHandler<RevitSelectionChangedEventArgs> SelectionChanged;

    event EventHandler<RevitModelChangedEventArgs> ModelChanged;

    event EventHandler ActiveContextChanged;

    bool HasActiveDocument { get; }
}
