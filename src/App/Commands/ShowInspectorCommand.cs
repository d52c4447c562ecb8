using System;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RaldaLiaSystems.Licensing;
using RaldaLiaSystems.Licensing.Telemetry;
using RaldaLiaSystems.Licensing.UI;
using ModelInspector.Infrastructure;
using ModelInspector.ViewModels;

namespace ModelInspector.App.Commands;

/// <summary>
/// Opens the Model Inspector dockable pane. Licence-gated:
/// validates the licence, prompts for activation when missing or invalid,
/// and refreshes the model scan once the pane is visible.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public sealed class ShowInspectorCommand : IExternalCommand
{
    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        // The notice is shown before the licence check, even when the command later cancels.
        TelemetryNotice.ShowIfNeeded(ModelInspectorApplication.Telemetry, Constants.ProductDisplayName, commandData.Application.MainWindowHandle);
        try
        {
            Result result = ExecuteCore(commandData, ref message, elements);
            ModelInspectorApplication.Telemetry?.Command("ShowInspector", result.ToString());
            return result;
        }
        catch (Exception ex)
        {
            ModelInspectorApplication.Telemetry?.Crash("ShowInspector", ex);
            // Rethrown after recording the crash so the failure still reaches Revit.
            throw;
        }
    }

    private Result ExecuteCore(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        try
        {
            LicenseOutcome licence = EnsureLicenseValid(commandData.Application);
            if (!licence.IsValid)
            {
                // The user declined (or cancelled) activation: stop without opening the pane.
                TaskDialog.Show("Syvonor - Model Inspector", LicenseMessages.ForOutcome(licence));
                // Cancelled, not Failed, so Revit shows no error dialog on top of the licence
                // message.
                return Result.Cancelled;
            }

            DockablePane pane = commandData.Application.GetDockablePane(Constants.InspectorPaneId);
            pane.Show();

            InspectorViewModel? viewModel = ModelInspectorApplication.Services?.ViewModel;
            // Not awaited; the command returns while the refresh continues.
            viewModel?.RefreshAsync(true);

            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            Log.Error("Could not open the Model Inspector pane", ex);
            // Revit shows message to the user when Failed is returned.
            message = ex.Message;
            return Result.Failed;
        }
    }

    /// <summary>
    /// Returns a valid licence outcome, prompting for activation when
    /// there is no valid local licence. Returns the licence failure as-is when
    /// the configuration is unreadable or the user cancels activation.
    /// </summary>
    private static LicenseOutcome EnsureLicenseValid(UIApplication uiApplication)
    {
        LicenseManager licenseManager;
        try
        {
            licenseManager = new LicenseManager("model-inspector", ModelInspectorApplication.PluginVersion);
        }
        catch (Exception ex)
        {
            Log.Error("Licensing configuration could not be loaded", ex);
            // Configuration errors become a failed outcome so the caller shows a message instead
            // of throwing.
            return LicenseOutcome.Fail(LicenseResultCode.ConfigurationInvalid,
                "The licensing configuration file is missing or unreadable. Please reinstall the plug-in or contact info@vendor.example.");
        }

        // Network is allowed here, unlike at startup, so an online check may take time.
        LicenseOutcome current = RunSync(() => licenseManager.ValidateLicenseAsync(allowNetwork: true));
        if (current.IsValid)
        {
            return current;
        }

        var activation = new LicenseActivationWindow(licenseManager, "Model Inspector");
        // Owning the dialog by Revit's main window keeps it above Revit and modal to it.
        new WindowInteropHelper(activation) { Owner = uiApplication.MainWindowHandle };
        bool? dialogResult = activation.ShowDialog();
        // Both a true dialog result and a valid Result are required; otherwise the original
        // failure is returned.
        if (dialogResult == true && activation.Result is { IsValid: true } activated)
        {
            return activated;
        }

        return current;
    }

    /// <summary>
    /// Runs an async licence operation synchronously. Task.Run moves the work
    /// off the UI thread so awaited continuations do not deadlock in Revit.
    /// </summary>
    private static LicenseOutcome RunSync(Func<System.Threading.Tasks.Task<LicenseOutcome>> operation) =>
        System.Threading.Tasks.Task.Run(operation).GetAwaiter().GetResult();
}
