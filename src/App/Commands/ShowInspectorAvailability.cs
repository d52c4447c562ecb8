using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ModelInspector.App.Commands;

/// <summary>
/// Availability-gates the inspector button: disabled when no document is
/// open or while a Family Editor document is open (family editing is out of scope).
/// </summary>
public sealed class ShowInspectorAvailability : IExternalCommandAvailability
{
    public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
    {
        Document? doc = applicationData.ActiveUIDocument?.Document;
        // Returns false when no UI document is active, so the button is greyed out before any
        // model opens.
        return doc is not null && !doc.IsFamilyDocument;
    }
}
