using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace BimModelChecker.Services;

/// <summary>
/// Reads rule values and Revit parameter values. Numbers are read in Revit's internal units and
/// with the invariant culture.
/// </summary>
internal static class ValueConverter
{
    internal static bool ToBool(object value)
    {
        if (value is bool flag) return flag;
        if (value is string text) return bool.TryParse(text.Trim(), out var parsed) && parsed;
        return IsNumber(value) && Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
    }

    internal static double ToDouble(object value)
    {
        if (value is string text)
            return double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : 0;
        return IsNumber(value) ? Convert.ToDouble(value, CultureInfo.InvariantCulture) : 0;
    }

    /// <summary>
    /// The value as the report shows it; never null. Text parameters give their text, the others
    /// their display value, or the raw value when Revit has no display value.
    /// </summary>
    internal static string ParameterToString(Parameter parameter)
    {
        if (parameter == null) return string.Empty;
        switch (parameter.StorageType)
        {
            case StorageType.String: return parameter.AsString() ?? string.Empty;
            case StorageType.Integer: return parameter.AsValueString() ?? parameter.AsInteger().ToString(CultureInfo.InvariantCulture);
            case StorageType.Double: return parameter.AsValueString() ?? parameter.AsDouble().ToString("R", CultureInfo.InvariantCulture);
            case StorageType.ElementId: return parameter.AsValueString() ?? RevitId.Value(parameter.AsElementId()).ToString(CultureInfo.InvariantCulture);
            default: return parameter.AsValueString() ?? string.Empty;
        }
    }

    /// <summary>
    /// A parameter with no numeric value gives 0.
    /// </summary>
    internal static double ParameterToDouble(Parameter parameter)
    {
        return TryParameterToDouble(parameter, out var value) ? value : 0;
    }

    internal static bool TryParameterToDouble(Parameter parameter, out double value)
    {
        value = 0;
        if (parameter == null || !parameter.HasValue) return false;
        switch (parameter.StorageType)
        {
            case StorageType.Double: value = parameter.AsDouble(); return true;
            case StorageType.Integer: value = parameter.AsInteger(); return true;
            case StorageType.String:
                return double.TryParse((parameter.AsString() ?? string.Empty).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            default: return false;
        }
    }

    /// <summary>
    /// A parameter is filled when it has a value, an element id points at an element of the
    /// document, a text is not blank, and the shown value is none of the emptyValues (e.g. "&lt;Нет&gt;"),
    /// compared trimmed and ignoring case.
    /// </summary>
    internal static bool IsFilled(Parameter parameter, Document doc, IEnumerable<string> emptyValues)
    {
        if (parameter == null || !parameter.HasValue) return false;
        string shown;
        switch (parameter.StorageType)
        {
            case StorageType.String:
                shown = parameter.AsString();
                if (string.IsNullOrWhiteSpace(shown)) return false;
                break;
            case StorageType.ElementId:
                var id = parameter.AsElementId();
                if (id == null || id == ElementId.InvalidElementId || (doc != null && doc.GetElement(id) == null)) return false;
                shown = parameter.AsValueString();
                break;
            case StorageType.Integer:
            case StorageType.Double:
                shown = parameter.AsValueString();
                break;
            default:
                return false;
        }
        var text = (shown ?? string.Empty).Trim();
        return text.Length == 0 || !(emptyValues ?? Enumerable.Empty<string>())
            .Any(empty => string.Equals(empty?.Trim(), text, StringComparison.OrdinalIgnoreCase));
    }

    internal static double FeetToDisplayMeters(double feet) => feet * 0.3048;

    internal static bool IsNumber(object value) =>
        value is int || value is long || value is decimal || value is double || value is float;
}
