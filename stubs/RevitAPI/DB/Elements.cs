// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// Element classes the add-in tests with is/as/OfClass, with the members it reads.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
    }

    /// <summary>Document.Phases lists the Phase elements in the order they were added.</summary>
    public class Phase : Element
    {
    }

    public class Grid : Element
    {
    }

    public class Material : Element
    {
    }

    public class ProjectInfo : Element
    {
    }

    public class ImportInstance : Element
    {
        public bool IsLinked { get; set; }
    }

    public class RevitLinkInstance : Element
    {
    }

    public class Family : Element
    {
        public bool IsInPlace { get; set; }
    }

    public class FamilySymbol : ElementType
    {
        public Family Family { get; set; }
        public string FamilyName => Family?.Name ?? string.Empty;
    }

    public class FamilyInstance : Element
    {
        /// <summary>The instance's type, read through GetTypeId(); the symbol must be in the document.</summary>
        public FamilySymbol Symbol
        {
            get => Document?.GetElement(GetTypeId()) as FamilySymbol;
            set => TypeId = value?.Id ?? ElementId.InvalidElementId;
        }

        public Element Host { get; set; }
        public bool Mirrored { get; set; }
        public Architecture.Room FromRoom { get; set; }
        public Architecture.Room ToRoom { get; set; }
        public MEPModel MEPModel { get; set; }
    }

    public class SpatialElement : Element
    {
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
    }
}
