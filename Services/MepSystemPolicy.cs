/*
 * Turns collected MEP evidence into check decisions, each holding a status, a message and an
 * optional current value. Membership and Connectivity both start with Applicability, which returns
 * null when the element is in scope and a finished decision otherwise. Classifications are
 * compared after normalization and without case, and empty option arrays impose no filter.
 * Membership confirms that real Revit systems of allowed classifications are assigned;
 * Connectivity looks only at physical, non-electrical connectors and their connected state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BimModelChecker.Services;

internal sealed class MepDecision
{
    public string Status;
    public string Message;
    public string CurrentValue;

    public static MepDecision Of(string status, string message, string current = null)
    {
        return new MepDecision { Status = status, Message = message, CurrentValue = current };
    }
}

internal static class MepSystemPolicy
{
    public static string NormalizeClassification(string value)
    {
        // Balanced and unbalanced power map onto one name, so an option naming PowerCircuit
        // matches either.
        if (string.Equals(value, "PowerBalanced", StringComparison.OrdinalIgnoreCase)
            || string.Equals(value, "PowerUnBalanced", StringComparison.OrdinalIgnoreCase))
            return "PowerCircuit";
        if (string.Equals(value, "Data", StringComparison.OrdinalIgnoreCase))
            return "DataCircuit";
        return value;
    }

    public static bool IsKnownClassification(string value)
    {
        // Values starting with Undefined, plus Fitting and Global, do not count as real
        // classifications; the last two are compared exactly, with case.
        return !string.IsNullOrWhiteSpace(value)
               && !value.StartsWith("Undefined", StringComparison.OrdinalIgnoreCase)
               && value != "Fitting"
               && value != "Global";
    }

    private static bool Contains(IEnumerable<string> values, string value)
    {
        return values.Any(v => string.Equals(NormalizeClassification(v), NormalizeClassification(value), StringComparison.OrdinalIgnoreCase));
    }

    private static bool DomainMatches(MepRuleOptions options, string domain)
    {
        return options.Domains.Length == 0 || Contains(options.Domains, domain);
    }

    private static List<MepConnectorEvidence> RelevantConnectors(MepElementEvidence evidence, MepRuleOptions options)
    {
        return evidence.Connectors
            .Where(c => DomainMatches(options, c.Domain) && (c.Physical || c.Domain == "Electrical"))
            .ToList();
    }

    public static MepDecision Applicability(MepElementEvidence evidence, MepRuleOptions options)
    {
        // Without target classifications every element is in scope.
        if (options.TargetClassifications.Length == 0)
            return null;

        var declared = RelevantConnectors(evidence, options)
            .Select(c => c.DeclaredClassification)
            .Concat(evidence.Systems.Where(s => DomainMatches(options, s.Domain)).Select(s => s.Classification))
            .Where(IsKnownClassification)
            .ToList();
        // One match is enough. Known classifications with no match put the element out of scope;
        // with none known it needs a manual check.
        if (declared.Any(c => Contains(options.TargetClassifications, c)))
            return null;
        if (declared.Count > 0)
            return MepDecision.Of("NotApplicable", "Классификация системы не входит в область этой проверки.");

        return MepDecision.Of("Manual", "Нельзя определить применимость: классификация системы Revit не установлена.");
    }

    public static MepDecision Membership(MepElementEvidence evidence, MepRuleOptions options)
    {
        if (evidence.SystemNotApplicable)
            return MepDecision.Of("NotApplicable", "Лотки и короба проверяются по физическим соединениям; система Revit для них не требуется.");
        if (evidence.Errors.Count > 0)
            return MepDecision.Of("ExecutionError", "Не удалось прочитать инженерные данные: " + string.Join("; ", evidence.Errors));
        var applicability = Applicability(evidence, options);
        if (applicability != null)
            return applicability;

        var connectors = RelevantConnectors(evidence, options);
        // Evidence systems come first, then those attached to connectors; GroupBy keeps the first
        // per Id, so a system seen both ways counts once.
        var systems = evidence.Systems
            .Concat(connectors.Where(c => c.System != null).Select(c => c.System))
            .Where(s => DomainMatches(options, s.Domain))
            .GroupBy(s => s.Id).Select(g => g.First()).ToList();
        if (options.TargetClassifications.Length > 0)
        {
            // Connectors without a known declared classification are kept, since they cannot be
            // ruled out.
            connectors = connectors
                .Where(c => !IsKnownClassification(c.DeclaredClassification) || Contains(options.TargetClassifications, c.DeclaredClassification))
                .ToList();
            systems = systems.Where(s => Contains(options.TargetClassifications, s.Classification)).ToList();
        }

        // NotApplicable when the element has connectors but none survive the filters; Manual when
        // it has none at all.
        if (connectors.Count == 0 && systems.Count == 0)
            return evidence.Connectors.Count > 0
                ? MepDecision.Of("NotApplicable", "Коннекторов выбранного инженерного направления нет.")
                : MepDecision.Of("Manual", "Нельзя подтвердить систему: инженерные коннекторы и реальные системы Revit не найдены. Текстовые параметры проверяются по EIR.");
        if (systems.Count == 0)
            return MepDecision.Of("Failed", "У элемента есть инженерные коннекторы, но реальная система Revit не назначена.", "Система отсутствует");

        var summary = string.Join("; ", systems.Select(s => (string.IsNullOrWhiteSpace(s.Name) ? "Система" : s.Name) + " [ID " + s.Id + "]"));
        // Any system of unknown classification gives Manual before counting; with two systems, one
        // allowed gives Warning and none allowed gives Failed.
        if (options.AllowedClassifications.Length > 0)
        {
            if (systems.Any(s => !IsKnownClassification(s.Classification)))
                return MepDecision.Of("Manual", "Система найдена, но её классификацию нельзя подтвердить.", summary);
            int allowed = systems.Count(s => Contains(options.AllowedClassifications, s.Classification));
            if (allowed == 0)
                return MepDecision.Of("Failed", "Назначена система другой классификации. Требуется: " + string.Join(", ", options.AllowedClassifications) + ".", summary);
            if (allowed < systems.Count)
                return MepDecision.Of("Warning", "Найдены также системы других классификаций. Проверьте назначение подключений оборудования.", summary);
        }

        // Electrical connectors are exempt; one of three plumbing connectors without a system
        // gives a Warning naming that count.
        var missing = connectors.Count(c => c.Domain != "Electrical" && c.System == null);
        if (missing > 0)
            return MepDecision.Of("Warning", "Система найдена, но " + missing + " из " + connectors.Count + " коннекторов не имеют подтверждённой системы. Проверьте резервные и незавершённые подключения.", summary);
        return MepDecision.Of("Passed", "Подтверждена принадлежность реальной системе Revit. Физическая связность проверяется отдельно.", summary);
    }

    public static MepDecision Connectivity(MepElementEvidence evidence, MepRuleOptions options)
    {
        // SystemNotApplicable is not consulted here, unlike Membership.
        if (evidence.Errors.Count > 0)
            return MepDecision.Of("ExecutionError", "Не удалось проверить соединения: " + string.Join("; ", evidence.Errors));
        var applicability = Applicability(evidence, options);
        if (applicability != null)
            return applicability;

        // Only physical, non-electrical connectors of a matching domain are checked.
        var connectors = evidence.Connectors
            .Where(c => c.Physical && c.Domain != "Electrical" && DomainMatches(options, c.Domain))
            .ToList();
        if (options.TargetClassifications.Length > 0)
            connectors = connectors
                .Where(c => !IsKnownClassification(c.DeclaredClassification) || Contains(options.TargetClassifications, c.DeclaredClassification))
                .ToList();
        if (connectors.Count == 0)
            return evidence.Connectors.Count > 0
                ? MepDecision.Of("NotApplicable", "Нет физических коннекторов выбранного направления. Электрические цепи проверяются отдельно.")
                : MepDecision.Of("Manual", "Нельзя проверить соединения: физические коннекторы не найдены.");
        // A single unknown state turns the whole check into an execution error rather than a
        // partial result.
        if (connectors.Any(c => !c.Connected.HasValue))
            return MepDecision.Of("ExecutionError", "Состояние части физических соединений недоступно.");

        // Two open connectors out of five give a Warning listing their ids, with current value "2
        // из 5".
        var open = connectors.Where(c => c.Connected == false).ToList();
        if (open.Count > 0)
            return MepDecision.Of("Warning", "Открытые коннекторы: " + string.Join(", ", open.Select(c => c.Id)) + ". Проверьте, являются ли окончания или резервные подключения допустимыми.", open.Count + " из " + connectors.Count);
        return MepDecision.Of("Passed", "Все проверенные физические коннекторы соединены.", connectors.Count + " соединено");
    }
}
