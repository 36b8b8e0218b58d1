// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// The document keeps its elements in memory, in the order they were added. A test or host builds a
// model with Add(element) and PostFailure(warning).
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly List<Element> _elements = new();
        private readonly Dictionary<long, Element> _byId = new();
        private readonly Dictionary<string, Element> _byUniqueId = new(StringComparer.Ordinal);
        private readonly List<FailureMessage> _warnings = new();
        private readonly Guid _documentGuid = Guid.NewGuid();
        private long _nextId = 1;

        public Document() => ProjectInformation = Add(new ProjectInfo());

        public string Title { get; set; } = string.Empty;
        public ProjectInfo ProjectInformation { get; }
        public BindingMap ParameterBindings { get; } = new();

        /// <summary>The Phase elements, in the order they were added (the chronological order).</summary>
        public PhaseArray Phases => new(_elements.OfType<Phase>());

        internal IEnumerable<Element> Elements => _elements;

        /// <summary>Gives the element the next Id and a UniqueId and stores it; returns the element.</summary>
        public T Add<T>(T element) where T : Element
        {
            element.Id = new ElementId(_nextId++);
            element.UniqueId = _documentGuid + "-" + element.Id.Value.ToString("x8");
            element.Document = this;
            _elements.Add(element);
            _byId[element.Id.Value] = element;
            _byUniqueId[element.UniqueId] = element;
            return element;
        }

        public Element GetElement(ElementId id)
            => id is not null && _byId.TryGetValue(id.Value, out var element) ? element : null;

        public Element GetElement(string uniqueId)
            => uniqueId is not null && _byUniqueId.TryGetValue(uniqueId, out var element) ? element : null;

        /// <summary>Records a warning; it stays in the document, as an unresolved Revit warning does.</summary>
        public void PostFailure(FailureMessage message) => _warnings.Add(message);

        public IList<FailureMessage> GetWarnings() => _warnings.ToList();
    }

    public class PhaseArray : IEnumerable<Phase>
    {
        private readonly List<Phase> _phases;

        internal PhaseArray(IEnumerable<Phase> phases) => _phases = phases.ToList();

        public IEnumerator<Phase> GetEnumerator() => _phases.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
