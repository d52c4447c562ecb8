// Stand-in for Revit's API: the ribbon panels and buttons an add-in adds.
using System.Windows.Media;

namespace Autodesk.Revit.UI;

public sealed class RibbonPanel
{
    private readonly List<RibbonItem> _items = new();

    internal RibbonPanel(string name) => Name = name;

    public string Name { get; }

    public IList<RibbonItem> GetItems() => _items.ToList();

    /// <summary>
    /// Only the button's name reaches the item; Revit's item also carries the data's text, tooltip
    /// and images.
    /// </summary>
    public RibbonItem AddItem(PushButtonData buttonData)
    {
        var item = new RibbonItem(buttonData.Name);
        _items.Add(item);
        return item;
    }
}

public sealed class RibbonItem
{
    internal RibbonItem(string name) => Name = name;

    public string Name { get; }
}

public sealed class PushButtonData
{
    /// <summary>Revit loads <paramref name="className"/> from <paramref name="assemblyName"/> on a click.</summary>
    public PushButtonData(string name, string text, string assemblyName, string className) => Name = name;

    public string Name { get; }

    public string ToolTip { get; set; } = string.Empty;

    public string LongDescription { get; set; } = string.Empty;

    public string AvailabilityClassName { get; set; } = string.Empty;

    public ImageSource? Image { get; set; }

    public ImageSource? LargeImage { get; set; }
}
