using System.Collections.Generic;

namespace BimModelChecker.Services;

/// <summary>
/// Counts of one EIR check run. Every (element, attribute) check counts; only the first
/// detailLimit failures get a detail row, the rest are counted as omitted.
/// </summary>
internal sealed class EirRunProgress
{
    private readonly int _detailLimit;
    private readonly HashSet<long> _failedElements = new HashSet<long>();
    private int _detailCount;

    internal EirRunProgress(int detailLimit)
    {
        _detailLimit = detailLimit;
    }

    internal int Total { get; private set; }
    internal int Passed { get; private set; }
    internal int FailedElementCount => _failedElements.Count;
    internal int OmittedDetails { get; private set; }

    /// <summary>
    /// Returns true when the caller should add a detail row for this failure.
    /// </summary>
    internal bool Record(bool filled, long elementId)
    {
        Total++;
        if (filled)
        {
            Passed++;
            return false;
        }
        _failedElements.Add(elementId);
        if (_detailCount < _detailLimit)
        {
            _detailCount++;
            return true;
        }
        OmittedDetails++;
        return false;
    }
}

/// <summary>
/// One parameter an EIR category requires, with the attributes mapped to it.
/// </summary>
internal sealed class EirPreparedParameter
{
    internal string ParameterName { get; set; }
    internal string[] Attributes { get; set; }
    internal bool Demolition { get; set; }
}
