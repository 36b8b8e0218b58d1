namespace BimModelChecker.Models;

/// <summary>
/// Thresholds of the model health checks. The defaults apply whenever no settings file exists.
/// </summary>
public class ModelHealthSettings
{
    public int PinnedElementsWarningLimit { get; set; } = 100;
    public int UnplacedViewsWarningLimit { get; set; } = 100;
    public double OutsideBuildingMaxDistanceMeters { get; set; } = 1000.0;
}
