using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.UI;

namespace BimModelChecker;

public class App : IExternalApplication
{
    /// <summary>
    /// Tab and panel share one name; both are looked up by this string, so renaming one side alone
    /// creates a second tab or panel.
    /// </summary>
    private const string TabName = "JalleFenManager";
    private const string PanelName = "JalleFenManager";

    public Result OnStartup(UIControlledApplication application)
    {
        try
        {
            // CreateRibbonTab throws when the tab exists, for example when another add-in sharing
            // this tab name loaded first; that case is swallowed so startup continues.
            try { application.CreateRibbonTab(TabName); }
            catch { /* already exists */ }

            // Reuses a panel of the same name on the tab instead of adding a duplicate.
            var panel = GetOrCreatePanel(application);
            var assemblyPath = Assembly.GetExecutingAssembly().Location;

            // The class name string must match the command type's full name in this assembly, or
            // Revit fails when the button is clicked.
            var data = new PushButtonData(
                "MiriRixCheckerOpen",
                "Проверка\nмодели",
                assemblyPath,
                "BimModelChecker.Commands.ShowCheckerCommand");

            // AddItem returns a RibbonItem; the icon and tooltip are set only when it is a
            // PushButton.
            if (panel.AddItem(data) is PushButton button)
            {
                // One 32x32 vector drawing serves both the small and the large image sizes.
                var icon = CreateCommandIcon();
                button.Image = icon;
                button.LargeImage = icon;
                button.ToolTip = "JalleFenManager — бесплатная проверка модели Revit перед координацией.";
            }
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            // Any startup failure is shown to the user and reported as Failed rather than thrown
            // into Revit.
            TaskDialog.Show("JalleFenManager", "Ошибка инициализации плагина:\n" + ex.Message);
            return Result.Failed;
        }
    }

    public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;

    private static RibbonPanel GetOrCreatePanel(UIControlledApplication application)
    {
        foreach (var panel in application.GetRibbonPanels(TabName))
        {
            if (panel.Name == PanelName) return panel;
        }
        return application.CreateRibbonPanel(TabName, PanelName);
    }

    /// <summary>
    /// Layers draw in order on a 32x32 canvas: background tile, two bars, then the checkmark
    /// stroked on top.
    /// </summary>
    private static ImageSource CreateCommandIcon()
    {
        // Brand tile: solid filled square, mint factor bar, white checkmark.
        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing(
            new SolidColorBrush(Color.FromRgb(97, 65, 238)),
            null,
            new RectangleGeometry(new Rect(0, 0, 32, 32), 4, 4)));
        group.Children.Add(new GeometryDrawing(
            new SolidColorBrush(Color.FromRgb(241, 237, 255)),
            null,
            new RectangleGeometry(new Rect(7, 7, 7, 18), 1.5, 1.5)));
        group.Children.Add(new GeometryDrawing(
            new SolidColorBrush(Color.FromRgb(178, 246, 210)),
            null,
            new RectangleGeometry(new Rect(17, 7, 8, 18), 1.5, 1.5)));
        var check = Geometry.Parse("M 8 16 L 14 22 L 25 10");
        group.Children.Add(new GeometryDrawing(
            null,
            new Pen(new SolidColorBrush(Color.FromRgb(255, 255, 255)), 3)
            {
                StartLineCap = PenLineCap.Round,
                EndLineCap = PenLineCap.Round,
                LineJoin = PenLineJoin.Round
            },
            check));

        var image = new DrawingImage(group);
        // Frozen so the image can be shared and read from any thread without change notifications.
        image.Freeze();
        return image;
    }
}
