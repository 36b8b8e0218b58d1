// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// Points, boxes, transforms and element locations, in feet like Revit's internal units.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        public static XYZ operator -(XYZ left, XYZ right) => new(left.X - right.X, left.Y - right.Y, left.Z - right.Z);
    }

    /// <summary>Maps a point p to Origin + p.X*BasisX + p.Y*BasisY + p.Z*BasisZ; identity by default.</summary>
    public class Transform
    {
        public XYZ Origin { get; set; } = new(0, 0, 0);
        public XYZ BasisX { get; set; } = new(1, 0, 0);
        public XYZ BasisY { get; set; } = new(0, 1, 0);
        public XYZ BasisZ { get; set; } = new(0, 0, 1);

        public XYZ OfPoint(XYZ point) => new(
            Origin.X + point.X * BasisX.X + point.Y * BasisY.X + point.Z * BasisZ.X,
            Origin.Y + point.X * BasisX.Y + point.Y * BasisY.Y + point.Z * BasisZ.Y,
            Origin.Z + point.X * BasisX.Z + point.Y * BasisY.Z + point.Z * BasisZ.Z);
    }

    /// <summary>Min and Max are in the box's own coordinates; Transform maps them to the model.</summary>
    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = new(0, 0, 0);
        public XYZ Max { get; set; } = new(0, 0, 0);
        public Transform Transform { get; set; } = new();
    }

    public class Location
    {
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) => Curve = curve;

        public Curve Curve { get; set; }
    }

    /// <summary>A curve between two end points (index 0 and 1).</summary>
    public class Curve
    {
        private readonly XYZ[] _ends;

        public Curve(XYZ end0, XYZ end1) => _ends = new[] { end0, end1 };

        public XYZ GetEndPoint(int index) => _ends[index];
    }
}
