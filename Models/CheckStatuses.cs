using System;
using System.Collections.Generic;

namespace BimModelChecker.Models;

/// <summary>
/// The eight status names and how the report reads them. Every method accepts null or unknown
/// text, which counts as ExecutionError.
/// </summary>
public static class CheckStatuses
{
    public const string Passed = "Passed";
    public const string Failed = "Failed";
    public const string Warning = "Warning";
    public const string Manual = "Manual";
    public const string NotApplicable = "NotApplicable";
    public const string NotSupported = "NotSupported";
    public const string ConfigurationError = "ConfigurationError";
    public const string ExecutionError = "ExecutionError";

    /// <summary>
    /// Least severe first. NotApplicable ranks below Passed, so a check with one passing rule and
    /// one rule with nothing to check still passes; errors of the check itself rank above Failed,
    /// because a count from an incomplete run is not a confirmed result.
    /// </summary>
    private static readonly string[] SeverityOrder =
    {
        NotApplicable, Passed, NotSupported, Manual, Warning, Failed, ConfigurationError, ExecutionError
    };

    public static string Normalize(string status)
    {
        var text = (status ?? string.Empty).Trim();
        foreach (var name in SeverityOrder)
            if (string.Equals(name, text, StringComparison.OrdinalIgnoreCase)) return name;
        return ExecutionError;
    }

    /// <summary>
    /// The worst status wins; an empty sequence gives NotApplicable.
    /// </summary>
    public static string GetMostSevere(IEnumerable<string> statuses)
    {
        var worst = 0;
        foreach (var status in statuses ?? Array.Empty<string>())
            worst = Math.Max(worst, Array.IndexOf(SeverityOrder, Normalize(status)));
        return SeverityOrder[worst];
    }

    public static string GetLabel(string status)
    {
        switch (Normalize(status))
        {
            case Passed: return "Пройдено";
            case Failed: return "Ошибка модели";
            case Warning: return "Предупреждение";
            case Manual: return "Вручную";
            case NotApplicable: return "Не применимо";
            case NotSupported: return "Недоступно";
            case ConfigurationError: return "Ошибка настройки";
            default: return "Сбой проверки";
        }
    }

    /// <summary>
    /// Passed, Failed and NotApplicable read as the rule engine's own messages, so a summary does
    /// not repeat the same sentence twice.
    /// </summary>
    public static string GetDescription(string status)
    {
        switch (Normalize(status))
        {
            case Passed: return "Проверка пройдена.";
            case Failed: return "Найдены замечания к модели.";
            case Warning: return "Найдены предупреждения, требуется внимание.";
            case Manual: return "Требуется ручная проверка.";
            case NotApplicable: return "Нет применимых объектов для проверки.";
            case NotSupported: return "Проверка недоступна.";
            case ConfigurationError: return "Ошибка настройки проверки, результат не подтверждён.";
            default: return "Сбой выполнения проверки, результат не подтверждён.";
        }
    }

    /// <summary>
    /// Only Passed is a confirmed pass; NotApplicable is not.
    /// </summary>
    public static bool IsConfirmedPass(string status) => Normalize(status) == Passed;

    /// <summary>
    /// Findings about the model itself, as the rule engine counts them: Failed and Warning.
    /// </summary>
    public static bool IsModelFailure(string status)
    {
        var normalized = Normalize(status);
        return normalized == Failed || normalized == Warning;
    }

    /// <summary>
    /// Results that need a look from the user: warnings and every unconfirmed status.
    /// </summary>
    public static bool IsAttention(string status)
    {
        var normalized = Normalize(status);
        return normalized != Passed && normalized != Failed && normalized != NotApplicable;
    }
}
