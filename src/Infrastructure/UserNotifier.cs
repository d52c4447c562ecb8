/*
 * Shows modal Revit TaskDialogs under a fixed caption. Errors display the exception message, put
 * the full exception text in the expandable section and offer a Close button. Info dialogs show
 * the given text with an OK button.
 */
using Autodesk.Revit.UI;

namespace ModelInspector.Infrastructure;

public static class UserNotifier
{
    private const string DialogTitle = "Syvonor - Model Inspector";

    public static void ShowError(string title, Exception ex)
    {
        var dialog = new TaskDialog(DialogTitle)
        {
            MainInstruction = title,
            MainContent = ex.Message,
            ExpandedContent = ex.ToString(),
            MainIcon = TaskDialogIcon.TaskDialogIconError,
            CommonButtons = TaskDialogCommonButtons.Close,
        };
        dialog.Show();
    }

    public static void ShowInfo(string title, string content)
    {
        var dialog = new TaskDialog(DialogTitle)
        {
            MainInstruction = title,
            MainContent = content,
            MainIcon = TaskDialogIcon.TaskDialogIconInformation,
            CommonButtons = TaskDialogCommonButtons.Ok,
        };
        dialog.Show();
    }
}
