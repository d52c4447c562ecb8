/*
 * Carries a change notification with a flag saying whether the change was structural.
 */
using System;

namespace ModelInspector.Revit
{
    public sealed class RevitModelChangedEventArgs : EventArgs
    {
        public RevitModelChangedEventArgs(bool structuralChange)
        {
            StructuralChange = structuralChange;
        }

        public bool StructuralChange { get; }
    }
}
