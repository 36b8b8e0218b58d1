// Stand-in for Revit's UIApplication and UIDocument (RevitAPIUI.dll): Revit is the host and is not rebuilt.
// The host program builds them around an in-memory Document; the add-in only reads them.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
            // Revit runs one session; its external events hand this application to their handlers.
            Current = this;
        }

        internal static UIApplication? Current { get; private set; }

        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) => Document = document;

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new();

        /// <summary>Revit always has an active view while a document is open; the host sets it.</summary>
        public View ActiveView { get; set; } = null!;

        /// <summary>Revit zooms the active view to the elements; the stand-in draws nothing, so no state changes.</summary>
        public void ShowElements(ICollection<ElementId> elementIds) { }

        /// <summary>Revit redraws the active view; the stand-in draws nothing.</summary>
        public void RefreshActiveView() { }
    }
}
