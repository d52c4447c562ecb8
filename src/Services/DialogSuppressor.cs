using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace ModelInspector.Services
{
    /// <summary>
    /// Automatically answers a fixed set of Revit dialogs, identified by
    /// DialogBoxShowingEventArgs.DialogId, for as long as an instance is alive.
    /// </summary>
    internal sealed class DialogSuppressor : IDisposable
    {
        // Dialog ids that are answered automatically.
        private static readonly HashSet<string> Suppressed = new(StringComparer.Ordinal)
        {
            "TaskDialog_Cannot_Zoom_To_Selection",
            "TaskDialog_Really_Print_Or_Export_Temp_View_Modes",
        };

        private readonly UIApplication _application;

        public DialogSuppressor(UIApplication application)
        {
            _application = application;
            // Subscribing here means the handler stays attached until Dispose runs, so every
            // instance must be disposed or the dialogs keep being answered.
            _application.DialogBoxShowing += OnDialogBoxShowing;
        }

        private static void OnDialogBoxShowing(object sender, DialogBoxShowingEventArgs e)
        {
            // Dialogs outside the fixed set are left alone and shown as usual; the id match is
            // exact and case-sensitive.
            if (!Suppressed.Contains(e.DialogId))
            {
                return;
            }
            // Answer with OK so the dialog is not shown.
            e.OverrideResult((int)TaskDialogResult.Ok);
        }

        public void Dispose()
        {
            // Unsubscribes the same static handler that the constructor attached.
            _application.DialogBoxShowing -= OnDialogBoxShowing;
        }
    }
}
