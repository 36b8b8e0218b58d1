// Stand-in for Revit's command attributes (RevitAPI.dll): Revit is the host and is not rebuilt.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }

    /// <summary>Tells Revit how a command handles transactions; Revit reads it before Execute.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) => Mode = mode;

        public TransactionMode Mode { get; }
    }
}
