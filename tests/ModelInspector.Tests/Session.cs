using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;
using ModelInspector.Model.Diagnostics;
using ModelInspector.Revit;
using ModelInspector.Services;

// Raised external events are kept once per process by the Revit stand-in, and some tests read
// standard output, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModelInspector.Tests;

/// <summary>
/// A Revit session of the stand-in with the add-in's services joined as AppServices.Build joins
/// them (all but the WPF view model and pane).
/// </summary>
internal sealed class Session : IDisposable
{
    public Session()
    {
        Revit = new Application("2027");
        RevitTask = new RevitTask();
        RevitTask.Initialize();
        Context = new RevitContext(new UIControlledApplication(Revit), RevitTask);
        Context.Subscribe();
        Warnings = new WarningService(Context);
        Selection = new SelectionService(Context);
        Navigation = new ViewNavigationService(Context);
        Engine = DiagnosticsEngine.CreateDefault();
        Scanner = new ModelScanner(Context, Warnings, Engine);
        Revit.Initialize();
    }

    public Application Revit { get; }
    public RevitTask RevitTask { get; }
    public RevitContext Context { get; }
    public WarningService Warnings { get; }
    public SelectionService Selection { get; }
    public ViewNavigationService Navigation { get; }
    public DiagnosticsEngine Engine { get; }
    public ModelScanner Scanner { get; }

    /// <summary>Opens a new sample model in the session.</summary>
    public SampleModel Open()
    {
        var model = new SampleModel();
        Revit.OpenAndActivateDocument(model.Document);
        return model;
    }

    /// <summary>
    /// Lets Revit go idle, as it does again and again, until the work (which may queue more) is done.
    /// </summary>
    public async Task<T> Run<T>(Task<T> work)
    {
        await Run((Task)work);
        return await work;
    }

    public async Task Run(Task work)
    {
        for (int i = 0; i < 500 && !work.IsCompleted; i++)
        {
            Revit.Idle();
            await Task.WhenAny(work, Task.Delay(10));
        }

        await work.WaitAsync(TimeSpan.Zero);
    }

    /// <summary>Runs the action with standard output captured, where the stand-in's dialogs go.</summary>
    public static async Task<string> CaptureOutput(Func<Task> action)
    {
        TextWriter original = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            await action();
        }
        finally
        {
            Console.SetOut(original);
        }
        return output.ToString();
    }

    public void Dispose()
    {
        Context.Dispose();
        RevitTask.Dispose();
    }
}
