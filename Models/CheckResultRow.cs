using System;

namespace BimModelChecker.Models;

/// <summary>
/// One result line: a detail row from the rule engine or a summary row per check.
/// </summary>
public class CheckResultRow
{
    public bool IsSelected { get; set; }
    public bool IsSummary { get; set; }
    public bool HasDetails { get; set; }
    public string GroupId { get; set; }
    public string CheckId { get; set; }
    public string CheckName { get; set; }
    public string Severity { get; set; }
    /// <summary>
    /// One of the CheckStatuses names.
    /// </summary>
    public string Status { get; set; }
    public string Automation { get; set; }
    public string Category { get; set; }
    public long? ElementId { get; set; }
    public string UniqueId { get; set; }
    public string FamilyName { get; set; }
    public string TypeName { get; set; }
    public string Level { get; set; }
    /// <summary>
    /// The checked parameter on a detail row; the rule type on a summary row.
    /// </summary>
    public string ParameterName { get; set; }
    public string CurrentValue { get; set; }
    public string ExpectedValue { get; set; }
    public string Message { get; set; }
    public string DocumentTitle { get; set; }
    public DateTime CheckedAt { get; set; }
    public int TotalCount { get; set; }
    public int FilledCount { get; set; }
    public int FailedCount { get; set; }
    /// <summary>
    /// Null means unknown; 0 means confirmed without issues.
    /// </summary>
    public int? IssueCount { get; set; }
    public double? FilledPercent { get; set; }
}
