using System;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;

namespace RevitHost;

/// <summary>
/// Plays Revit for the add-in: builds a small model in memory, starts App as Revit does at launch,
/// then does what Revit does when the ribbon button is clicked and keeps the window open.
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main()
    {
        // The WPF application exists before the command runs, so the window's external events are
        // queued on its dispatcher and run when it is idle, as Revit runs them.
        var wpf = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnLastWindowClose };

        var ribbon = new UIControlledApplication();
        if (new BimModelChecker.App().OnStartup(ribbon) != Result.Succeeded) return 1;

        // The click: Revit finds the button's class in the button's assembly and runs it.
        var button = ribbon.Tabs.SelectMany(ribbon.GetRibbonPanels).SelectMany(panel => panel.Items).OfType<PushButton>().Single();
        var command = (IExternalCommand)Assembly.LoadFrom(button.AssemblyName).CreateInstance(button.ClassName)!;

        var (document, view) = BuildModel();
        var uiDocument = new UIDocument(document) { ActiveView = view };
        var message = string.Empty;
        if (command.Execute(new ExternalCommandData(new UIApplication(uiDocument)), ref message, new ElementSet()) != Result.Succeeded)
        {
            Console.Error.WriteLine(message);
            return 1;
        }
        return wpf.Run();
    }

    /// <summary>
    /// Two phases, a level, three walls (one pinned, one without a mark, one built in the second
    /// phase), two rooms, a pinned and an unpinned grid, and a 3D view.
    /// </summary>
    private static (Document Document, View View) BuildModel()
    {
        var document = new Document { Title = "Пример модели" };
        var existing = document.Add(new Phase { Name = "Существующее положение" });
        var newBuild = document.Add(new Phase { Name = "Новая конструкция" });
        var level = document.Add(new Level { Name = "Уровень 1" });

        Element AddWall(string name, string mark, Phase phase, bool pinned)
        {
            var wall = new Element
            {
                Name = name,
                Category = new Category(BuiltInCategory.OST_Walls, "Стены"),
                LevelId = level.Id,
                CreatedPhaseId = phase.Id,
                Pinned = pinned
            };
            wall.Parameters.Add(new Parameter("Марка", mark, BuiltInParameter.ALL_MODEL_MARK));
            wall.Parameters.Add(new Parameter("Зависимость снизу", level.Id, BuiltInParameter.WALL_BASE_CONSTRAINT));
            return document.Add(wall);
        }
        AddWall("Стена 200", "С-1", existing, true);
        AddWall("Стена 200", string.Empty, existing, false);
        AddWall("Стена 120", "С-3", newBuild, false);

        Room AddRoom(string number, string name)
        {
            var room = new Room
            {
                Name = name,
                Category = new Category(BuiltInCategory.OST_Rooms, "Помещения"),
                LevelId = level.Id,
                CreatedPhaseId = newBuild.Id
            };
            room.Parameters.Add(new Parameter("Номер", number, BuiltInParameter.ROOM_NUMBER));
            room.Parameters.Add(new Parameter("Имя", name, BuiltInParameter.ROOM_NAME));
            room.Parameters.Add(new Parameter("Уровень", level.Id, BuiltInParameter.ROOM_LEVEL_ID));
            return document.Add(room);
        }
        AddRoom("101", "Офис");
        AddRoom("102", "Коридор");

        document.Add(new Grid { Name = "А", Pinned = true });
        document.Add(new Grid { Name = "1" });
        var view = document.Add(new View3D { Name = "{3D}" });
        return (document, view);
    }
}
