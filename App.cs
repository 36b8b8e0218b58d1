/*
 * Registers the add-in's ribbon entry when Revit starts: it makes sure a tab exists, gets a panel,
 * and adds one push button that launches a command class from this same assembly. Any failure
 * during setup is shown in a dialog and reported as Failed, and shutdown has nothing to release.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.UI;

namespace BimModelChecker;

public partial class App : IExternalApplication
{
    private const string TabName = "JalleFenManager";
    private const string PanelName = "JalleFenManager";

    public Result OnStartup(UIControlledApplication application)
    {
        try
        {
            // Every exception is swallowed here so that the panel and button steps still run.
            try { application.CreateRibbonTab(TabName); }
            catch { /* already exists */ }

            var panel = GetOrCreatePanel(application);
            var assemblyPath = Assembly.GetExecutingAssembly().Location;

            // Revit loads the command by this full class-name string from assemblyPath at click
            // time, so renaming or moving that class breaks the button without a compile error.
            var data = new PushButtonData(
                "MiriRixCheckerOpen",
                "Проверка\nмодели",
                assemblyPath,
                "BimModelChecker.Commands.ShowCheckerCommand");

            // AddItem returns a general ribbon item, and the icon and tooltip are only set when it
            // is a PushButton.
            if (panel.AddItem(data) is PushButton button)
            {
                var icon = CreateCommandIcon();
                button.Image = icon;
                button.LargeImage = icon;
                button.ToolTip = "JalleFenManager — бесплатная проверка модели Revit перед координацией.";
            }
            return Result.Succeeded;
        }
        catch (Exception ex)
        {
            TaskDialog.Show("JalleFenManager", "Ошибка инициализации плагина:\n" + ex.Message);
            return Result.Failed;
        }
    }

    public Result OnShutdown(UIControlledApplication application) => Result.Succeeded;
}
