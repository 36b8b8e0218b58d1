using System.Collections.Generic;

namespace BimModelChecker.Models;

/// <summary>
/// A set of checks as stored in the checkset JSON; the property names are the JSON keys.
/// </summary>
public class Checkset
{
    public string schemaVersion { get; set; }
    public string checksetId { get; set; }
    public string checksetName { get; set; }
    public string discipline { get; set; }
    public string description { get; set; }
    public string language { get; set; }
    /// <summary>
    /// Values referenced from rules as "$name", e.g. "emptyValues" (a list of texts that count as
    /// an empty parameter).
    /// </summary>
    public Dictionary<string, object> globalParameters { get; set; } = new Dictionary<string, object>();
    /// <summary>
    /// Named category lists, referenced from a target's "categories" as "$name".
    /// </summary>
    public Dictionary<string, object> categorySets { get; set; } = new Dictionary<string, object>();
    public List<CheckDefinition> checks { get; set; } = new List<CheckDefinition>();
}

/// <summary>
/// One check of a checkset. A check with enabled == false never runs.
/// </summary>
public class CheckDefinition
{
    public string id { get; set; }
    public string groupId { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public bool enabled { get; set; }
    public bool required { get; set; }
    /// <summary>
    /// "warning" (any case) reports failures as Warning; anything else reports them as Failed.
    /// </summary>
    public string severity { get; set; }
    public string automation { get; set; }
    /// <summary>
    /// Which elements the rule looks at: "class", "categories", "elementKind", "nameFilter".
    /// </summary>
    public Dictionary<string, object> target { get; set; } = new Dictionary<string, object>();
    /// <summary>
    /// The rule: "type" plus the keys that type reads.
    /// </summary>
    public Dictionary<string, object> rule { get; set; } = new Dictionary<string, object>();
    /// <summary>
    /// May hold {count}, {expected}, {duplicateName} and {levelName}; blank falls back to name.
    /// </summary>
    public string failureMessage { get; set; }
}
