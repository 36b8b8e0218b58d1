/*
 * Converts a Revit ElementId to and from a long, mapping a null id to a missing value.
 */
using Autodesk.Revit.DB;

namespace BimModelChecker.Services;

internal static class RevitId
{
  internal static long Value(ElementId id, long missing = -1)
  {
    return id == null ? missing : id.Value;
  }

  internal static ElementId Create(long value)
  {
    return new ElementId(value);
  }
}
