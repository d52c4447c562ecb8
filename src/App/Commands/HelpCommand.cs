/*
 * Revit external command that opens a modal help window with Revit's main window as its owner,
 * wrapped in telemetry. Execute first runs the telemetry notice check, then delegates to
 * ExecuteCore and records the command result, or records a crash and rethrows. ExecuteCore logs
 * any failure to open the window and turns it into Result.Failed.
 */
using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RaldaLiaSystems.Licensing.UI;
using ModelInspector.Infrastructure;

namespace ModelInspector.App.Commands;

/// <summary>
/// Opens the Syvonor Help window - version, licence status and support
/// contacts.
/// </summary>
[Transaction(TransactionMode.ReadOnly)]
[Regeneration(RegenerationOption.Manual)]
public sealed class HelpCommand : IExternalCommand
{
    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        RaldaLiaSystems.Licensing.Telemetry.TelemetryNotice.ShowIfNeeded(ModelInspectorApplication.Telemetry, Constants.ProductDisplayName, commandData.Application.MainWindowHandle);
        try
        {
            Result result = ExecuteCore(commandData, ref message, elements);
            // The result name, such as "Succeeded" or "Failed", is logged together with the
            // command key "Help".
            ModelInspectorApplication.Telemetry?.Command("Help", result.ToString());
            return result;
        }
        catch (Exception ex)
        {
            ModelInspectorApplication.Telemetry?.Crash("Help", ex);
            throw;
        }
    }

    private Result ExecuteCore(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            var window = new HelpWindow("model-inspector");
            // Setting the owner to Revit's main window handle keeps the dialog in front of Revit
            // while it is open.
            new WindowInteropHelper(window) { Owner = commandData.Application.MainWindowHandle };
            window.ShowDialog();
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            Log.Error("Could not open the Help window", ex);
            // When Result.Failed is returned, Revit shows this text to the user.
            message = ex.Message;
            return Result.Failed;
        }
    }
}
