// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// The collector is a mutable builder over the document's elements: each filter method narrows this
// same collector and returns it, and enumeration applies every filter added so far.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>, IDisposable
    {
        private readonly Document _document;
        private readonly List<Func<Element, bool>> _filters = new();

        public FilteredElementCollector(Document document) => _document = document;

        /// <summary>Keeps elements of the class or of a class derived from it.</summary>
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);

        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);

        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => e is not ElementType);

        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);

        public IList<Element> ToElements() => this.ToList();

        public IEnumerator<Element> GetEnumerator()
            => _document.Elements.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }

        private FilteredElementCollector Where(Func<Element, bool> filter)
        {
            _filters.Add(filter);
            return this;
        }
    }

    public abstract class ElementFilter
    {
        public abstract bool PassesFilter(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId _categoryId;

        public ElementCategoryFilter(BuiltInCategory category) => _categoryId = new ElementId((long)category);

        public override bool PassesFilter(Element element) => element.Category?.Id == _categoryId;
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> _filters;

        public LogicalOrFilter(IList<ElementFilter> filters) => _filters = filters.ToList();

        public override bool PassesFilter(Element element) => _filters.Any(f => f.PassesFilter(element));
    }
}
