// Stand-in for the maker's licence windows: plain WPF windows built in code.
using System.Windows;
using System.Windows.Controls;

namespace RaldaLiaSystems.Licensing.UI;

/// <summary>About the product: its name and version, its licence status and the support contact.</summary>
public sealed class HelpWindow : Window
{
    public HelpWindow(string productId)
    {
        RaldaLiaModule? module = RaldaLiaModuleRegistry.Find(productId);
        var outcome = new LicenseManager(productId, module?.Version ?? string.Empty)
            .ValidateLicenseAsync(allowNetwork: false).GetAwaiter().GetResult();

        Title = $"Help - {module?.Name ?? productId}";
        Content = Texts(
            $"{module?.Name ?? productId} {module?.Version}",
            module?.Description ?? string.Empty,
            $"Licence: {LicenseMessages.ForOutcome(outcome)}",
            "Support: support@vendor.example");
    }

    internal static StackPanel Texts(params string[] lines)
    {
        var panel = new StackPanel { Margin = new Thickness(16) };
        foreach (string line in lines)
            panel.Children.Add(new TextBlock { Text = line, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
        return panel;
    }
}

/// <summary>
/// Says why there is no valid licence. The stand-in can activate nothing, so Result stays null.
/// </summary>
public sealed class LicenseActivationWindow : Window
{
    public LicenseActivationWindow(LicenseManager manager, string productName)
    {
        var outcome = manager.ValidateLicenseAsync(allowNetwork: false).GetAwaiter().GetResult();
        Title = $"Activate {productName}";
        Content = HelpWindow.Texts(LicenseMessages.ForOutcome(outcome), "Support: support@vendor.example");
    }

    public LicenseOutcome? Result { get; }
}
