// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// Warnings (FailureMessage), failure definition ids and the built-in definitions the add-in names.
// The GUIDs are the stand-in's own.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Autodesk.Revit.DB
{
    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) => Guid = guid;

        public Guid Guid { get; }
    }

    public class FailureMessage
    {
        private readonly FailureDefinitionId _id;
        private readonly string _description;
        private readonly List<ElementId> _failingElements;

        /// <summary>
        /// Revit builds a FailureMessage from the definition id alone and takes its text from the
        /// definition. This stub instead takes the description and the failing elements as
        /// arguments.
        /// </summary>
        public FailureMessage(FailureDefinitionId id, string description, IEnumerable<ElementId> failingElements = null)
        {
            _id = id;
            _description = description;
            _failingElements = failingElements?.ToList() ?? new List<ElementId>();
        }

        public FailureDefinitionId GetFailureDefinitionId() => _id;
        public string GetDescriptionText() => _description;
        public ICollection<ElementId> GetFailingElements() => _failingElements.ToList();
    }

    public static class BuiltInFailures
    {
        public static class OverlapFailures
        {
            public static FailureDefinitionId DuplicateInstances { get; } = new(new Guid("4f58df5d-dde9-4b17-8416-a6bd754f30f2"));
            public static FailureDefinitionId WallsOverlap { get; } = new(new Guid("0ee11997-12de-462d-a97d-34cb34f84402"));
            public static FailureDefinitionId FloorsOverlap { get; } = new(new Guid("9d2269d9-2a34-47ce-a153-8c183ac0a519"));
        }

        public static class PerformanceFailures
        {
            public static FailureDefinitionId DuplicateInstances { get; } = new(new Guid("af135eaa-32d3-4eb0-9928-46836cb52ac2"));
        }

        public static class RoomFailures
        {
            public static FailureDefinitionId RoomNotEnclosedRooms { get; } = new(new Guid("78025bb5-a6b2-4229-a759-cd7fcec86795"));
            public static FailureDefinitionId RoomsInSameRegionRooms { get; } = new(new Guid("04be0bee-8c5a-4df6-aee9-3cdf1675f9b9"));
            public static FailureDefinitionId RoomNotEnclosedSpaces { get; } = new(new Guid("aa29af28-2458-4037-bda8-add5772a3e4b"));
            public static FailureDefinitionId RoomsInSameRegionSpaces { get; } = new(new Guid("7c43b8d8-e8b8-4204-bee2-b19dcb6613c9"));
        }
    }

    /// <summary>Knows the definitions declared in BuiltInFailures.</summary>
    public class FailureDefinitionRegistry
    {
        /// <summary>
        /// Here, only the ids declared in BuiltInFailures are registered. Revit's registry also
        /// holds the definitions that add-ins register at startup.
        /// </summary>
        private readonly HashSet<Guid> _registered = typeof(BuiltInFailures).GetNestedTypes()
            .SelectMany(t => t.GetProperties(BindingFlags.Public | BindingFlags.Static))
            .Select(p => ((FailureDefinitionId)p.GetValue(null)).Guid)
            .ToHashSet();

        internal FailureDefinitionRegistry()
        {
        }

        public FailureDefinitionAccessor FindFailureDefinition(FailureDefinitionId id)
            => _registered.Contains(id.Guid) ? new FailureDefinitionAccessor() : null;
    }

    public class FailureDefinitionAccessor
    {
        internal FailureDefinitionAccessor()
        {
        }
    }
}
