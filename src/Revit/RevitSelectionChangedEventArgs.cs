/*
 * Carries a selection-change notification along with the ids of the selected elements, as a
 * read-only collection of longs.
 */
using System;

namespace ModelInspector.Revit
{
    public sealed class RevitSelectionChangedEventArgs : EventArgs
    {
        public RevitSelectionChangedEventArgs(System.Collections.Generic.IReadOnlyCollection<long> selectedIds)
        {
            SelectedIds = selectedIds;
        }

        public System.Collections.Generic.IReadOnlyCollection<long> SelectedIds { get; }
    }
}
