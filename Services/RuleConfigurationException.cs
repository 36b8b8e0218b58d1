using System;

namespace BimModelChecker.Services;

/// <summary>
/// A check that is set up wrongly. The rule engine reports it as ConfigurationError, not as an
/// execution failure.
/// </summary>
public sealed class RuleConfigurationException : Exception
{
    public RuleConfigurationException(string message) : base(message)
    {
    }
}
