/*
 * Data holders describing one element's MEP connectors and systems, plus the rule options they are
 * judged against, as read by MepSystemPolicy. An empty option array means no restriction.
 */
namespace BimModelChecker.Services;

internal sealed class MepSystemEvidence
{
    public long Id;
    public string Name;
    public string Domain;
    public string Classification;
}

internal sealed class MepConnectorEvidence
{
    public int Id;
    public string Domain;
    public bool Physical;
    /// <summary>
    /// Null means the state could not be read, which Connectivity reports as an execution error.
    /// </summary>
    public bool? Connected;
    public string DeclaredClassification;
    public MepSystemEvidence System;
}

internal sealed class MepElementEvidence
{
    public readonly System.Collections.Generic.List<MepConnectorEvidence> Connectors = new();
    public readonly System.Collections.Generic.List<MepSystemEvidence> Systems = new();
    /// <summary>
    /// Any entry makes both checks return ExecutionError with the messages joined.
    /// </summary>
    public readonly System.Collections.Generic.List<string> Errors = new();
    /// <summary>
    /// When set, Membership returns NotApplicable before looking at anything else.
    /// </summary>
    public bool SystemNotApplicable;
}

internal sealed class MepRuleOptions
{
    public string[] Domains = System.Array.Empty<string>();
    public string[] TargetClassifications = System.Array.Empty<string>();
    public string[] AllowedClassifications = System.Array.Empty<string>();
}
