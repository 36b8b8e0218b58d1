using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BimModelChecker.Services;

/// <summary>
/// Strict readers of rule values: a value that does not fit is a configuration error, never a
/// silent default.
/// </summary>
internal static class RuleValueSemantics
{
    /// <summary>
    /// A whole number from 0 to int.MaxValue given as a JSON or C# number.
    /// </summary>
    internal static int RequireCount(object value, string name)
    {
        if (!(value is int || value is long || value is decimal || value is double))
            throw new RuleConfigurationException("Параметр правила «" + name + "» должен быть целым неотрицательным числом.");
        var number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        if (!(number >= 0 && number <= int.MaxValue) || Math.Floor(number) != number)
            throw new RuleConfigurationException("Параметр правила «" + name + "» должен быть целым неотрицательным числом: " + Convert.ToString(value, CultureInfo.InvariantCulture));
        return (int)number;
    }

    /// <summary>
    /// A finite number, or text that parses as one with the invariant culture ("1.5"); with
    /// nonNegative set, below zero is an error too.
    /// </summary>
    internal static double RequireFiniteDouble(object value, string name, bool nonNegative)
    {
        double number;
        if (value is string text)
        {
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                throw new RuleConfigurationException("Параметр правила «" + name + "» должен быть числом: " + text);
        }
        else if (ValueConverter.IsNumber(value))
            number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        else
            throw new RuleConfigurationException("Не задано числовое значение параметра правила «" + name + "».");
        if (double.IsNaN(number) || double.IsInfinity(number))
            throw new RuleConfigurationException("Параметр правила «" + name + "» должен быть конечным числом.");
        if (nonNegative && number < 0)
            throw new RuleConfigurationException("Параметр правила «" + name + "» не может быть отрицательным.");
        return number;
    }

    /// <summary>
    /// The referenced check ids, in their order, that have no status yet; a blank id is always
    /// missing.
    /// </summary>
    internal static List<string> MissingDependencies(IEnumerable<string> checkIds, IEnumerable<string> availableIds)
    {
        var available = new HashSet<string>(availableIds ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        return (checkIds ?? Enumerable.Empty<string>())
            .Where(id => string.IsNullOrEmpty(id) || !available.Contains(id))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }
}
