/*
 * Provides the add-in's ribbon helpers: finding or creating a named panel on a tab, and drawing a
 * vector icon for a command button. The panel lookup scans the tab's existing panels first, so
 * repeated calls reuse the panel rather than adding another with the same name.
 */
using System;
using System.Windows.Media;
using Autodesk.Revit.UI;

namespace BimModelChecker;

public partial class App : IExternalApplication
{
    private static RibbonPanel GetOrCreatePanel(UIControlledApplication application)
    {
        foreach (var existing in application.GetRibbonPanels(TabName))
            if (existing.Name == PanelName)
                return existing;

        return application.CreateRibbonPanel(TabName, PanelName);
    }

    private static ImageSource CreateCommandIcon()
    {
        // On a 32x32 canvas, the layers are a tile with 4-unit corners, then a 7-wide bar and an
        // 8-wide bar, both 18 tall and starting at y 7.
        var tile = new DrawingGroup
        {
            Children =
            {
                new GeometryDrawing(
                    new SolidColorBrush(Color.FromRgb(0x61, 0x41, 0xEE)),
                    null,
                    new RectangleGeometry(new System.Windows.Rect(0, 0, 32, 32), 4, 4)),
                new GeometryDrawing(
                    new SolidColorBrush(Color.FromRgb(0xF1, 0xED, 0xFF)),
                    null,
                    new RectangleGeometry(new System.Windows.Rect(7, 7, 7, 18), 1.5, 1.5)),
                new GeometryDrawing(
                    new SolidColorBrush(Color.FromRgb(0xB2, 0xF6, 0xD2)),
                    null,
                    new RectangleGeometry(new System.Windows.Rect(17, 7, 8, 18), 1.5, 1.5))
            }
        };

        // The checkmark runs from (8,16) down to (14,22) and up to (25,10). It has no fill and a
        // 3-wide white stroke with rounded caps and join.
        var check = System.Windows.Media.Geometry.Parse("M 8 16 L 14 22 L 25 10");
        tile.Children.Add(new GeometryDrawing(
            null,
            new System.Windows.Media.Pen(new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0xFF)), 3)
            {
                StartLineCap = System.Windows.Media.PenLineCap.Round,
                EndLineCap = System.Windows.Media.PenLineCap.Round,
                LineJoin = System.Windows.Media.PenLineJoin.Round
            },
            check));

        var image = new DrawingImage(tile);
        // Freezing makes the image read-only, so WPF can share it across threads.
        image.Freeze();
        return image;
    }
}
