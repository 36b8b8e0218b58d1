using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BimModelChecker.Services;

/// <summary>
/// How long one check took in the last run.
/// </summary>
internal sealed class RuleRunTiming
{
    public string? CheckId { get; set; }
    public string? RuleType { get; set; }
    public double Milliseconds { get; set; }
    public int ResultRows { get; set; }
    public string? Status { get; set; }
}

internal static class RunDiagnostics
{
    /// <summary>
    /// Writes the timings of the last run to the add-in's folder in AppData, replacing the previous
    /// run. A finished run must never turn into an error, so any failure to write is ignored.
    /// </summary>
    internal static void Save(IReadOnlyList<RuleRunTiming> timings, double ruleEngineMilliseconds, double summaryMilliseconds)
    {
        try
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiriRixChecker");
            Directory.CreateDirectory(folder);
            var json = new JsonDataSerializer { MaxJsonLength = int.MaxValue }.Serialize(new
            {
                ruleEngineMilliseconds,
                summaryMilliseconds,
                timings
            });
            File.WriteAllText(Path.Combine(folder, "last-run-timings.json"), json, new UTF8Encoding(true));
        }
        catch (Exception)
        {
        }
    }
}
