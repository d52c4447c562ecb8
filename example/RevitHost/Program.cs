// Plays Revit's part for the add-in with the Revit stand-in: loads the add-in named by its manifest,
// starts it, opens a small model, clicks the two ribbon buttons and shuts the add-in down.
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ModelInspector.App.Commands;

string directory = AppContext.BaseDirectory;
XElement manifest = XDocument.Load(Path.Combine(directory, "ModelInspector.addin")).Root!.Element("AddIn")!;
Assembly assembly = Assembly.LoadFrom(Path.Combine(directory, manifest.Element("Assembly")!.Value));
var addIn = (IExternalApplication)Activator.CreateInstance(
    assembly.GetType(manifest.Element("FullClassName")!.Value, throwOnError: true)!)!;

var revit = new Application("2027");
var startup = new UIControlledApplication(revit);
Report("OnStartup", () => addIn.OnStartup(startup));
revit.Initialize();
revit.OpenAndActivateDocument(BuildModel());

var session = new UIApplication(revit);
Report("ShowInspectorAvailability", () => new ShowInspectorAvailability().IsCommandAvailable(session, new CategorySet()));
Click(new ShowInspectorCommand());
Click(new HelpCommand());
Report("OnShutdown", () => addIn.OnShutdown(startup));

void Click(IExternalCommand command)
{
    string message = string.Empty;
    Report(command.GetType().Name, () =>
    {
        Result result = command.Execute(new ExternalCommandData(session), ref message, new ElementSet());
        return message.Length == 0 ? result : $"{result} ({message.Trim()})";
    });
}

// Revit reports an exception that leaves the add-in by its message, and goes on.
static void Report(string step, Func<object> call)
{
    try
    {
        Console.WriteLine($"{step}: {call()}");
    }
    catch (Exception ex)
    {
        Console.WriteLine($"{step} threw: {ex.Message.Trim()}");
    }
}

// Two levels with walls and a door, in a plan view, and one warning on two overlapping walls.
static Document BuildModel()
{
    var model = new Document("Sample project");
    model.ActiveView = model.Add(new View { Name = "Level 1" });
    Category walls = Category.GetCategory(model, BuiltInCategory.OST_Walls);
    Category doors = Category.GetCategory(model, BuiltInCategory.OST_Doors);
    Level level1 = model.Add(new Level { Name = "Level 1" });
    Level level2 = model.Add(new Level { Name = "Level 2" });
    ElementType wallType = model.Add(new ElementType { Name = "Generic - 200mm", FamilyName = "Basic Wall", Category = walls });
    ElementType doorType = model.Add(new ElementType { Name = "0915 x 2134mm", FamilyName = "Single-Flush", Category = doors });

    Element wallA = model.Add(new Element { Name = "Basic Wall", Category = walls, TypeId = wallType.Id, LevelId = level1.Id });
    Element wallB = model.Add(new Element { Name = "Basic Wall", Category = walls, TypeId = wallType.Id, LevelId = level1.Id });
    model.Add(new Element { Name = "Basic Wall", Category = walls, TypeId = wallType.Id, LevelId = level2.Id });
    model.Add(new Element { Name = "Single-Flush", Category = doors, TypeId = doorType.Id, LevelId = level1.Id });

    model.PostFailure(new FailureMessage(new FailureDefinitionId(new Guid("5a0c2f71-3b8e-4d6a-9e14-2c7f0b9d8a63")),
            "Highlighted walls overlap. One of them may be ignored when Revit finds room boundaries.")
        .SetFailingElements(new[] { wallA.Id, wallB.Id }));
    return model;
}
