/*
 * A plain data holder with four settable string properties, none of them read or checked here.
 */
using Autodesk.Revit.DB;
using BimModelChecker.Models;

namespace BimModelChecker.Services
{
    public sealed class EirAttributeUpdate
    {
        public string OldName { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public string Parameter { get; set; }
    }
}
