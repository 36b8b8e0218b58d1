// Stand-in for Revit's external commands (RevitAPIUI.dll): Revit is the host and is not rebuilt.
// When a ribbon button is clicked, Revit creates the button's command class and calls Execute.
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) => Application = application;

        public UIApplication Application { get; }
    }
}
