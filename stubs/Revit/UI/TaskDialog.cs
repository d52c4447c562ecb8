// Stand-in for Revit's API: a task dialog. With no window to show it in, it writes its title and
// text to standard output and answers with its default button.
namespace Autodesk.Revit.UI;

public enum TaskDialogIcon
{
    TaskDialogIconNone,
    TaskDialogIconError,
    TaskDialogIconInformation
}

[Flags]
public enum TaskDialogCommonButtons
{
    None = 0,
    Ok = 1,
    Close = 2
}

public enum TaskDialogResult
{
    None,
    Ok,
    Close
}

public sealed class TaskDialog
{
    private readonly string _title;

    public TaskDialog(string title) => _title = title;

    public string MainInstruction { get; set; } = string.Empty;

    public string MainContent { get; set; } = string.Empty;

    public string ExpandedContent { get; set; } = string.Empty;

    public TaskDialogIcon MainIcon { get; set; }

    public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;

    public static TaskDialogResult Show(string title, string mainInstruction) =>
        new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

    /// <summary>The default button is Ok where the dialog has one, else Close.</summary>
    public TaskDialogResult Show()
    {
        Console.WriteLine($"[{_title}] {MainInstruction}");
        if (MainContent.Length > 0) Console.WriteLine(MainContent);
        if (CommonButtons.HasFlag(TaskDialogCommonButtons.Ok)) return TaskDialogResult.Ok;
        return CommonButtons.HasFlag(TaskDialogCommonButtons.Close) ? TaskDialogResult.Close : TaskDialogResult.None;
    }
}
