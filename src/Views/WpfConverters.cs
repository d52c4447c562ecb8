/*
 * Provides one-way WPF binding converters: enum values to display labels, node kinds to glyph
 * strings, diagnostic severities to shared brushes, and booleans to `Visibility`. Every
 * `ConvertBack` returns `Binding.DoNothing`, so two-way bindings never write a value back to the
 * source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using ModelInspector.Model;
using ModelInspector.Model.Diagnostics;
using ModelInspector.ViewModels.Nodes;

namespace ModelInspector.Views;

public sealed class EnumLabelConverter : IValueConverter
{
    /// <summary>
    /// The keys are boxed values from three different enum types. Boxed enum equality compares type
    /// as well as value, so members with the same underlying number from different enums do not
    /// collide.
    /// </summary>
    private static readonly Dictionary<object, string> Labels = new()
    {
        [InspectorScope.CurrentSelection] = "Current selection",
        [InspectorScope.ActiveView] = "Active view",
        [InspectorScope.EntireModel] = "Entire model",
        [InspectorScope.ImportedCad] = "Imported CAD",
        [InspectorScope.Levels] = "Levels",
        [GroupingMode.CategoryFamilyTypeInstance] = "Category > Family > Type",
        [GroupingMode.LevelCategoryTypeInstance] = "Level > Category > Type",
        [GroupingMode.WorksetCategoryTypeInstance] = "Workset > Category > Type",
        [DiagnosticSeverity.Info] = "Information",
        [DiagnosticSeverity.Warning] = "Warning",
        [DiagnosticSeverity.Critical] = "Critical"
    };

    /// <summary>
    /// For example, `InspectorScope.Levels` gives "Levels". An enum value with no entry falls back
    /// to its `ToString()` name, and null gives an empty string.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is not null && Labels.TryGetValue(value, out string? label) ? label : value?.ToString() ?? string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

public sealed class NodeGlyphConverter : IValueConverter
{
    /// <summary>
    /// `Warning` and `WarningGroup` share one glyph. An unlisted kind, and any value that is not a
    /// `NodeKind`, gets the same glyph as `Instance`.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is NodeKind kind
            ? kind switch
            {
                NodeKind.Category => "\uE8B7",
                NodeKind.Family => "\uE8F1",
                NodeKind.Type => "\uE8EC",
                NodeKind.Instance => "\uE7C3",
                NodeKind.Level => "\uE81E",
                NodeKind.Workset => "\uE716",
                NodeKind.Warning or NodeKind.WarningGroup => "\uE7BA",
                NodeKind.Diagnostic => "\uE783",
                _ => "\uE7C3"
            }
            : "\uE7C3";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

public sealed class SeverityBrushConverter : IValueConverter
{
    private static readonly SolidColorBrush Info = new(Color.FromRgb(0x3B, 0x82, 0xF6));
    private static readonly SolidColorBrush Warning = new(Color.FromRgb(0xD9, 0x77, 0x06));
    private static readonly SolidColorBrush Critical = new(Color.FromRgb(0xDC, 0x26, 0x26));

    /// <summary>
    /// The static brushes are shared by every binding that uses this converter. Freezing makes them
    /// read-only and usable from any thread.
    /// </summary>
    static SeverityBrushConverter()
    {
        Info.Freeze();
        Warning.Freeze();
        Critical.Freeze();
    }

    /// <summary>
    /// `Info` is also returned for values that are not a `DiagnosticSeverity`, such as null.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value is DiagnosticSeverity severity
            ? severity switch
            {
                DiagnosticSeverity.Warning => Warning,
                DiagnosticSeverity.Critical => Critical,
                _ => Info
            }
            : Info;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}

public sealed class BoolToVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A null or non-bool value counts as false.
        bool visible = value is bool b && b;
        // The parameter "invert" (any letter case) flips the result, so a null value with "invert"
        // becomes `Visible`.
        if (string.Equals(parameter as string, "invert", StringComparison.OrdinalIgnoreCase))
        {
            visible = !visible;
        }
        // `Collapsed` rather than `Hidden`, so a hidden element takes no layout space.
        return visible ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => Binding.DoNothing;
}
