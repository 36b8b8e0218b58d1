// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private static readonly FailureDefinitionRegistry Registry = new();

        public static FailureDefinitionRegistry GetFailureDefinitionRegistry() => Registry;
    }
}
