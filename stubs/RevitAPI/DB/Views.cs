// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// Views, sheets and the elements that place a view or schedule on a sheet.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
namespace Autodesk.Revit.DB
{
    /// <summary>Undefined is the default ViewType, as in Revit; give views an explicit type.</summary>
    public class View : Element
    {
        public bool IsTemplate { get; set; }
        public ViewType ViewType { get; set; }
    }

    public class View3D : View
    {
        public View3D() => ViewType = ViewType.ThreeD;

        public bool IsPerspective { get; set; }
    }

    public class ViewSheet : View
    {
        public ViewSheet() => ViewType = ViewType.DrawingSheet;
    }

    /// <summary>Places the view ViewId on a sheet.</summary>
    public class Viewport : Element
    {
        public ElementId ViewId { get; set; } = ElementId.InvalidElementId;
    }

    /// <summary>Places the schedule ScheduleId on a sheet.</summary>
    public class ScheduleSheetInstance : Element
    {
        public ElementId ScheduleId { get; set; } = ElementId.InvalidElementId;
    }
}
