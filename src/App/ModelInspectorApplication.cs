using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.UI;
using RaldaLiaSystems.Licensing;
using RaldaLiaSystems.Licensing.Telemetry;
using ModelInspector.Infrastructure;

namespace ModelInspector.App;

/// <summary>
/// Revit external application:
/// initialises logging, builds the dependency graph, registers the single
/// dockable pane and the ribbon command inside the shared Syvonor panel.
/// </summary>
public sealed class ModelInspectorApplication : IExternalApplication
{
    /// <summary>
    /// Kept so the Help button can be appended to the same panel once Revit has finished
    /// initialising.
    /// </summary>
    private static RibbonPanel? _sharedPanel;

    /// <summary>
    /// Null before OnStartup succeeds and after OnShutdown; callers must tolerate null.
    /// </summary>
    internal static AppServices? Services { get; private set; }

    /// <summary>Installed plug-in version, read from the assembly.</summary>
    internal static string PluginVersion =>
        Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "1.0.0.0";

    /// <summary>Usage/crash telemetry session.</summary>
    internal static TelemetrySession? Telemetry { get; private set; }

    public Result OnStartup(UIControlledApplication application)
    {
        try
        {
            // Logging starts first so every later startup step, including failures, can be
            // recorded.
            Log.Initialize(PluginVersion);
            RaldaLiaModuleRegistry.Register(new RaldaLiaModule(
                Constants.ProductId,
                Constants.ProductDisplayName,
                Constants.ProductTagline,
                PluginVersion,
                Constants.BuiltForRevitVersion));
            // TryCreate may yield null, so every telemetry call in the plug-in goes through the
            // null-conditional operator.
            Telemetry = TelemetrySession.TryCreate(
                Constants.ProductId, PluginVersion,
                application.ControlledApplication.VersionNumber, Log.Info);
            Telemetry?.Startup();

            // Runs before the pane is registered and only logs; a missing licence never stops
            // startup.
            CheckLicenseSilently();
            Services = AppServices.Build(application);
            // The pane must be registered during OnStartup; the command later looks it up by the
            // same InspectorPaneId.
            application.RegisterDockablePane(
                Constants.InspectorPaneId,
                Constants.PaneTitle,
                Services.Pane);

            // The tab and panel are shared with other plug-ins, so both are reused if they already
            // exist.
            EnsureRibbonTab(application, Constants.RibbonTabName);
            _sharedPanel = GetOrCreateRibbonPanel(application, Constants.RibbonTabName, Constants.RibbonPanelName);
            AddInspectorButton(_sharedPanel);
            // The Help button is added after initialisation so it lands after the inspector button
            // in the shared panel.
            application.ControlledApplication.ApplicationInitialized += OnApplicationInitialized;

            Log.Info("Add-in started successfully.");
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            // Any startup failure is logged and shown, and Failed is returned instead of throwing
            // into Revit.
            Log.Error("Add-in startup failed", ex);
            UserNotifier.ShowError("Model Inspector could not start", ex);
            return Result.Failed;
        }
    }

    public Result OnShutdown(UIControlledApplication application)
    {
        try
        {
            // Services is cleared after disposal so later access sees null rather than a disposed
            // graph.
            Services?.Dispose();
            Services = null;
            Log.Info("Add-in shut down.");
        }
        catch (Exception ex)
        {
            Log.Error("Error during shutdown", ex);
        }

        // Shutdown always reports success; errors are only logged.
        return Result.Succeeded;
    }

    /// <summary>
    /// Startup licence check: reports whether a valid local licence is
    /// present, logging the result. It never blocks startup or prompts - the
    /// command-gated flow in <c>ShowInspectorCommand</c> presents activation when
    /// no valid licence is found.
    /// </summary>
    private static void CheckLicenseSilently()
    {
        try
        {
            var manager = new LicenseManager("model-inspector", PluginVersion);
            // Network is disabled so startup never waits on a remote check; blocking is acceptable
            // because the call stays local.
            var outcome = manager.ValidateLicenseAsync(allowNetwork: false).GetAwaiter().GetResult();
            Log.Info(outcome.IsValid
                ? $"Licence valid ({outcome.Payload?.LicenseType})."
                : $"No valid local licence: {outcome.ResultCode}.");
        }
        catch (Exception ex)
        {
            // A failed check only warns; the command repeats validation when the pane is opened.
            Log.Warn("Silent licence check failed", ex);
        }
    }

    /// <summary>
    /// Once Revit is fully up, adds the Help button to the shared Syvonor panel -
    /// it sorts after the Model Inspector button, so the panel reads Model Inspector,
    /// Help. The append is idempotent.
    /// </summary>
    private static void OnApplicationInitialized(object? sender, Autodesk.Revit.DB.Events.ApplicationInitializedEventArgs e)
    {
        try
        {
            // Null when OnStartup failed before the panel was created, in which case no Help
            // button is added.
            if (_sharedPanel is not null)
            {
                AddHelpButton(_sharedPanel);
            }
        }
        catch (Exception ex)
        {
            Log.Warn("Could not append the Help button", ex);
        }
    }

    private static void EnsureRibbonTab(UIControlledApplication application, string tabName)
    {
        // Trying to create an existing tab yields ArgumentException.
        try
        {
            // Revit offers no existence check here, so creation is attempted and the duplicate
            // exception swallowed.
            application.CreateRibbonTab(tabName);
        }
        catch (Autodesk.Revit.Exceptions.ArgumentException)
        {
            // Tab already exists.
        }
    }

    private static RibbonPanel GetOrCreateRibbonPanel(UIControlledApplication application, string tabName, string panelName)
    {
        // Panel names are compared case-insensitively, so "syvonor tools" would also match.
        var existing = application.GetRibbonPanels(tabName)
            .FirstOrDefault(p => string.Equals(p.Name, panelName, StringComparison.OrdinalIgnoreCase));
        return existing ?? application.CreateRibbonPanel(tabName, panelName);
    }

    /// <summary>
    /// The button name is the duplicate check key and must match the PushButtonData name below.
    /// </summary>
    private static void AddInspectorButton(RibbonPanel panel)
    {
        // Idempotent re-load: skip if the button is already in the shared panel.
        if (panel.GetItems().Any(i => i.Name == Constants.InspectorButtonName))
        {
            return;
        }

        string assemblyPath = Assembly.GetExecutingAssembly().Location;
        var buttonData = new PushButtonData(
            Constants.InspectorButtonName,
            "Model\nInspector",
            assemblyPath,
            "ModelInspector.App.Commands.ShowInspectorCommand")
        {
            ToolTip = "Browse the model by Category, Family, Type and Instance, manage warnings and run model diagnostics.",
            LongDescription = "Syvonor - Model Inspector: hierarchical model tree with two-way selection sync with Revit, a warnings manager grouped by type, and diagnostics for hidden elements, hidden constraints, unused groups and imported or exploded CAD geometry.",
            AvailabilityClassName = "ModelInspector.App.Commands.ShowInspectorAvailability"
        };
        // Missing icon files are skipped, leaving the button without an image rather than failing.
        ApplyIcons(buttonData, "ModelInspector16.png", "ModelInspector32.png");

        panel.AddItem(buttonData);
    }

    private static void AddHelpButton(RibbonPanel panel)
    {
        if (panel.GetItems().Any(i => i.Name == Constants.HelpButtonName))
        {
            return;
        }

        string assemblyPath = Assembly.GetExecutingAssembly().Location;
        var buttonData = new PushButtonData(
            Constants.HelpButtonName,
            "Help",
            assemblyPath,
            "ModelInspector.App.Commands.HelpCommand")
        {
            ToolTip = "About Syvonor: version, licence status and support contacts.",
            LongDescription = "Shows the installed plug-in version, the current licence status (active, expired or not activated), and Syvonor contact details."
        };
        ApplyIcons(buttonData, "RaldaLiaHelp16.png", "RaldaLiaHelp32.png");

        panel.AddItem(buttonData);
    }

    /// <summary>
    /// Icons are expected in a Resources folder beside the plug-in assembly.
    /// </summary>
    private static void ApplyIcons(PushButtonData buttonData, string smallFileName, string largeFileName)
    {
        string dir = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty,
            "Resources");
        string smallPath = Path.Combine(dir, smallFileName);
        string largePath = Path.Combine(dir, largeFileName);

        if (File.Exists(smallPath))
        {
            buttonData.Image = LoadImage(smallPath);
        }

        if (File.Exists(largePath))
        {
            buttonData.LargeImage = LoadImage(largePath);
        }
    }

    private static System.Windows.Media.Imaging.BitmapImage LoadImage(string path)
    {
        var image = new System.Windows.Media.Imaging.BitmapImage();
        image.BeginInit();
        // OnLoad reads the file fully at EndInit so the file handle is released.
        image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
        image.UriSource = new Uri(path);
        image.EndInit();
        // Frozen so the image can be used from threads other than the one that created it.
        image.Freeze();
        return image;
    }
}
