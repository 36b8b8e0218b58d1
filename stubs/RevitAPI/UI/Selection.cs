// Stand-in for Revit's Selection (RevitAPIUI.dll): Revit is the host and is not rebuilt.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The ids selected in the document's window; reached through UIDocument.Selection.</summary>
    public class Selection
    {
        private List<ElementId> _ids = new();

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _ids = elementIds.Distinct().ToList();
    }
}
