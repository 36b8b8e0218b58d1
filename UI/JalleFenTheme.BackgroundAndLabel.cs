/*
 * Holds the theme's page background brush and a factory for wrapped, vertically centered text
 * labels.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;

namespace BimModelChecker.UI;

public static partial class JalleFenTheme
{
    public static readonly Brush Background = ColorBrush("#F5F5FC");

    public static TextBlock Label(string text, double size = 13, Brush foreground = null, FontWeight? weight = null)
    {
        var label = new TextBlock { Text = text, FontSize = size };
        // A null foreground or weight falls back to the theme's Text brush and normal weight.
        label.Foreground = foreground ?? Text;
        label.FontWeight = weight ?? FontWeights.Normal;
        label.TextWrapping = TextWrapping.Wrap;
        label.VerticalAlignment = VerticalAlignment.Center;
        return label;
    }
}
