/*
 * Collapses detail rows into one summary row per check id, compared case-insensitively, and sorts
 * the summaries by group and check id. Each summary takes the most severe status, the largest
 * total and filled counts, and an issue count. Fill-type rules also get a filled percentage. The
 * rule type is read from the matching checkset definition and decides which of these values
 * appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BimModelChecker.Models;

namespace BimModelChecker.Services;

public class ResultSummaryService
{
  /// <summary>
  /// Rule types whose summaries report filled/total and a percentage.
  /// </summary>
  private static readonly HashSet<string> FillRuleTypes = new(StringComparer.OrdinalIgnoreCase)
  {
    "parameterExists",
    "parameterNotEmpty",
    "allParametersNotEmpty",
    "anyParameterNotEmpty",
    "parameterGreaterThan",
    "anyParameterGreaterThan",
    "allParametersGreaterThan",
    "parameterInList",
    "parameterNotInList",
    "eirRequiredParameters"
  };

  /// <summary>
  /// Check ids kept out of fill treatment even when their rule type is a fill type.
  /// </summary>
  private static readonly HashSet<string> CountOnlyCheckIds = new(StringComparer.OrdinalIgnoreCase)
  {
    "AR-LVL-001",
    "KR-LVL-001",
    "AR-ROM-002",
    "AR-ROM-003"
  };

  /// <summary>
  /// Rule types whose summaries copy the first row's current and expected values.
  /// </summary>
  private static readonly HashSet<string> CountValueRuleTypes = new(StringComparer.OrdinalIgnoreCase)
  {
    "pinnedElementCount",
    "unplacedViewCount"
  };

  public IList<CheckResultRow> Build(IList<CheckResultRow> details, Checkset checkset)
  {
    var summaries = new List<CheckResultRow>();
    var groups = (details ?? new List<CheckResultRow>())
      .Where(row => row != null)
      .GroupBy(row => row.CheckId, StringComparer.OrdinalIgnoreCase);

    foreach (var group in groups)
    {
      var rows = group.ToList();
      var first = rows[0];
      var definition = checkset?.checks?.FirstOrDefault(check =>
        string.Equals(check.id, first.CheckId, StringComparison.OrdinalIgnoreCase));
      var ruleType = GetRuleType(definition);
      var status = CheckStatuses.GetMostSevere(rows.Select(row => row.Status));
      // Counts take the maximum across rows, not a sum, and are clamped so that 0 <= filled <=
      // total. For example, filled values 7 and 12 with total 10 give filled 10.
      var total = Math.Max(0, rows.Max(row => row.TotalCount));
      var filled = Math.Min(total, Math.Max(0, rows.Max(row => row.FilledCount)));
      var isFillCheck = FillRuleTypes.Contains(ruleType)
        && !CountOnlyCheckIds.Contains(first.CheckId);
      var isCountValueCheck = CountValueRuleTypes.Contains(ruleType);

      // A passing fill check with nothing to count is reported as NotApplicable instead.
      if (isFillCheck && total == 0 && status == "Passed")
        status = "NotApplicable";

      // For example, filled 3 of total 4 gives 75.0, shown as "75%".
      var percent = isFillCheck && total > 0 && (status == "Passed"
        || status == "Failed"
        || status == "Warning")
        ? 100.0 * filled / total
        : (double?) null;
      var issues = GetIssueCount(rows);
      if (status == "NotApplicable") issues = null;
      // Severity and message come from the first row whose normalized status equals the summary
      // status, falling back to the first row.
      var authoritative = rows.FirstOrDefault(row => CheckStatuses.Normalize(row.Status) == status) ?? first;
      var message = BuildMessage(
        status,
        status == "NotApplicable" && CheckStatuses.IsConfirmedPass(authoritative.Status)
          ? null
          : authoritative.Message,
        percent,
        filled,
        total,
        issues);
      // A Warning or other non-failed summary still reports how many model issues its rows
      // contain.
      if (status != "Failed" && rows.Any(row => CheckStatuses.IsModelFailure(row.Status)) && issues.HasValue)
        message += $" Замечаний к модели: {issues.Value}.";

      // CurrentValue is "filled/total" for fill checks, or empty when total is 0. Count-value
      // rules copy the first row's value, and other rules show the issue count.
      summaries.Add(new CheckResultRow
      {
        IsSelected = true,
        IsSummary = true,
        HasDetails = rows.Any(row => row.ElementId.HasValue || !CheckStatuses.IsConfirmedPass(row.Status)),
        GroupId = first.GroupId,
        CheckId = first.CheckId,
        CheckName = first.CheckName,
        Severity = authoritative.Severity,
        Automation = first.Automation,
        Status = status,
        Category = first.Category,
        ParameterName = ruleType,
        TotalCount = total,
        FailedCount = rows.Any(row => CheckStatuses.IsModelFailure(row.Status)) ? issues ?? 0 : 0,
        IssueCount = issues,
        FilledCount = filled,
        FilledPercent = percent,
        CurrentValue = isFillCheck
          ? total > 0 ? $"{filled}/{total}" : string.Empty
          : isCountValueCheck
            ? first.CurrentValue
            : issues.HasValue ? issues.Value.ToString() : null,
        ExpectedValue = percent.HasValue ? $"{percent:0.#}%" : isCountValueCheck ? first.ExpectedValue : string.Empty,
        Message = message,
        DocumentTitle = first.DocumentTitle,
        CheckedAt = rows.Max(row => row.CheckedAt)
      });
    }

    return summaries
      .OrderBy(row => row.GroupId)
      .ThenBy(row => row.CheckId)
      .ToList();
  }

  /// <summary>
  /// Passed and Failed get fixed text, prefixed with fill statistics when a percentage exists.
  /// Other statuses use their status description, preceded by the row's own message when that
  /// message differs from it.
  /// </summary>
  private static string BuildMessage(string status, string original, double? percent, int filled, int total, int? issues)
  {
    if (status == "Passed" || status == "Failed")
    {
      var prefix = percent.HasValue ? $"Заполнение: {percent:0.#}% ({filled} из {total}). " : string.Empty;
      return prefix + (status == "Failed"
        ? issues.HasValue ? $"Замечаний: {issues.Value}." : "Найдены замечания к модели."
        : "Проверка пройдена.");
    }

    var fixedText = CheckStatuses.GetDescription(status);
    if (!string.IsNullOrWhiteSpace(original) && !string.Equals(original, fixedText, StringComparison.Ordinal))
      return original + " " + fixedText;
    return fixedText;
  }

  /// <summary>
  /// Returns an empty string when the definition or rule is missing, so the rule-type set lookups
  /// simply miss.
  /// </summary>
  private static string GetRuleType(CheckDefinition definition)
    => definition?.rule != null && definition.rule.TryGetValue("type", out var value) ? value?.ToString() : string.Empty;

  /// <summary>
  /// The largest non-negative reported IssueCount wins if it is above zero. Without failing rows,
  /// the result is that maximum, or 0 when every row is a confirmed pass, else null. With failures,
  /// distinct ids are counted, plus each failing row with no id. For example, two failures on
  /// element 5 and one row with no id give 2.
  /// </summary>
  private static int? GetIssueCount(IList<CheckResultRow> rows)
  {
    var counted = rows
      .Where(row => row.IssueCount.HasValue && row.IssueCount.Value >= 0)
      .Select(row => row.IssueCount.Value)
      .ToList();
    if (counted.Count > 0 && counted.Max() > 0) return counted.Max();

    var problems = rows.Where(row => CheckStatuses.IsModelFailure(row.Status)).ToList();
    if (problems.Count == 0)
      return counted.Count > 0 ? counted.Max()
        : rows.All(row => CheckStatuses.IsConfirmedPass(row.Status)) ? 0 : (int?) null;

    // The "i:" and "u:" prefixes stop an ElementId and a UniqueId with the same text from merging.
    var distinctElementCount = problems
      .Where(row => row.ElementId.HasValue || !string.IsNullOrWhiteSpace(row.UniqueId))
      .Select(row => row.ElementId.HasValue ? "i:" + row.ElementId.Value : "u:" + row.UniqueId)
      .Distinct(StringComparer.OrdinalIgnoreCase)
      .Count();
    return distinctElementCount + problems.Count(row => !row.ElementId.HasValue && string.IsNullOrWhiteSpace(row.UniqueId));
  }
}
