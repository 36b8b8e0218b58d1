// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// Elements are plain objects: a test or host sets their properties and parameters, then adds them
// to a Document, which gives each one its Id and UniqueId.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>An id compared by value; InvalidElementId is -1.</summary>
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(long id) => Value = id;

        public static ElementId InvalidElementId { get; } = new(-1);

        public long Value { get; }

        public bool Equals(ElementId other) => other is not null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);
        public static bool operator !=(ElementId left, ElementId right) => !(left == right);
    }

    /// <summary>A category whose Id equals its BuiltInCategory value.</summary>
    public class Category
    {
        public Category(BuiltInCategory builtInCategory, string name)
        {
            Id = new ElementId((long)builtInCategory);
            Name = name;
        }

        public ElementId Id { get; }
        public string Name { get; }
    }

    public class Element
    {
        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public string UniqueId { get; internal set; } = string.Empty;
        public Document Document { get; internal set; }

        public string Name { get; set; } = string.Empty;
        public Category Category { get; set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public bool Pinned { get; set; }
        public ElementId CreatedPhaseId { get; set; } = ElementId.InvalidElementId;
        public ElementId DemolishedPhaseId { get; set; } = ElementId.InvalidElementId;
        public Location Location { get; set; }

        /// <summary>The id of the element's type; read through GetTypeId().</summary>
        public ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The model extents; returned by get_BoundingBox for any view.</summary>
        public BoundingBoxXYZ Extents { get; set; }

        /// <summary>Materials of the element's geometry (paint materials are not modelled).</summary>
        public List<ElementId> MaterialIds { get; } = new();

        public ParameterSet Parameters { get; }

        public Element() => Parameters = new ParameterSet(this);

        public ElementId GetTypeId() => TypeId;

        /// <summary>An element has phases once it has a created phase.</summary>
        public bool HasPhases() => CreatedPhaseId != ElementId.InvalidElementId;

        public BoundingBoxXYZ get_BoundingBox(View view) => Extents;

        public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
            => returnPaintMaterials ? new List<ElementId>() : MaterialIds.ToList();

        public Parameter get_Parameter(BuiltInParameter parameterId)
            => parameterId == BuiltInParameter.INVALID ? null : Parameters.FirstOrDefault(p => p.Definition.BuiltInParameter == parameterId);

        public Parameter get_Parameter(Guid guid)
            => guid == Guid.Empty ? null : Parameters.FirstOrDefault(p => p.GUID == guid);

        public IList<Parameter> GetParameters(string name)
            => Parameters.Where(p => p.Definition.Name == name).ToList();

        public Parameter LookupParameter(string name)
            => Parameters.FirstOrDefault(p => p.Definition.Name == name);
    }

    /// <summary>Base of every type element; WhereElementIsElementType keeps exactly these.</summary>
    public class ElementType : Element
    {
    }
}
