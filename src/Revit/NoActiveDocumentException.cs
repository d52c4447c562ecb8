using System;

namespace ModelInspector.Revit
{
    /// <summary>Thrown when no Revit document is active.</summary>
    public sealed class NoActiveDocumentException : InvalidOperationException
    {
        /// <summary>
        /// Carries a fixed message so callers can tell this case apart from other invalid-operation
        /// errors.
        /// </summary>
        public NoActiveDocumentException() : base("No active Revit document.")
        {
        }
    }
}
