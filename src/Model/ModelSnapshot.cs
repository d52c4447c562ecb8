/*
 * Holds one captured read of a document: element, warning and group type lists, the document
 * title, the active view name and id, and how long the scan took. Every value is set once in the
 * constructor and exposed through get-only properties.
 */
namespace ModelInspector.Model;

using System;
using System.Collections.Generic;

/// <summary>
/// Immutable point-in-time read of a Revit document.
/// </summary>
public sealed class ModelSnapshot
{
    public ModelSnapshot(
        IReadOnlyList<ElementSnapshot> elements,
        IReadOnlyList<WarningSnapshot> warnings,
        IReadOnlyList<GroupTypeSnapshot> groupTypes,
        string documentTitle,
        string activeViewName,
        long activeViewId,
        TimeSpan scanDuration)
    {
        Elements = elements;
        Warnings = warnings;
        GroupTypes = groupTypes;
        DocumentTitle = documentTitle;
        ActiveViewName = activeViewName;
        ActiveViewId = activeViewId;
        ScanDuration = scanDuration;
        // The capture time is taken from the clock when the object is built, not supplied by the
        // caller, so even Empty carries the moment its static field was initialised.
        CapturedAtUtc = DateTime.UtcNow;
    }

    public IReadOnlyList<ElementSnapshot> Elements { get; }
    public IReadOnlyList<WarningSnapshot> Warnings { get; }
    public IReadOnlyList<GroupTypeSnapshot> GroupTypes { get; }
    public string DocumentTitle { get; }
    public string ActiveViewName { get; }
    public long ActiveViewId { get; }
    public TimeSpan ScanDuration { get; }
    public DateTime CapturedAtUtc { get; }

    /// <summary>
    /// A shared instance with empty lists and strings, a zero view id and a zero duration.
    /// </summary>
    public static readonly ModelSnapshot Empty = new(
        Array.Empty<ElementSnapshot>(),
        Array.Empty<WarningSnapshot>(),
        Array.Empty<GroupTypeSnapshot>(),
        string.Empty,
        string.Empty,
        0,
        TimeSpan.Zero);
}
