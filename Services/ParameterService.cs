/*
 * Finds a parameter on an element or on its type, given a name, aliases, a GUID or a built-in
 * identifier. Four caches are keyed by document and share one run lifecycle: parsed identifiers,
 * per-element lookup outcomes, element-to-type ids and type elements. Find tries each candidate
 * text through FindCandidate, which calls FindType and FindOnElement, so repeated checks over the
 * same elements query Revit only once.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace BimModelChecker.Services;

public class ParameterService
{
  /// <summary>
  /// One parser shared by all instances and by ValidateIdentifier. It is built from the
  /// BuiltInParameter enum and its INVALID value.
  /// </summary>
  private static readonly ParameterIdentifierParser Identifiers =
    new(typeof(BuiltInParameter), (long) BuiltInParameter.INVALID);

  private readonly RunScopedCache<string, ParameterIdentifier> _identifiers = new(4096, StringComparer.Ordinal);
  /// <summary>
  /// Caches every outcome, including a not-found null and an ambiguity error, so repeats neither
  /// query the element nor rebuild the exception.
  /// </summary>
  private readonly RunScopedCache<LookupKey, LookupResult> _parameters = new(50000);
  /// <summary>
  /// Element id to type id. A value of -1 records an element without a type, so FindType returns
  /// null without asking Revit again.
  /// </summary>
  private readonly RunScopedCache<long, long> _elementTypeIds = new(50000);
  private readonly RunScopedCache<long, Element> _types = new(50000);

  /// <summary>
  /// Every cache is started with the same document, so no cache is left holding data from another
  /// run.
  /// </summary>
  public void BeginRun(Document document)
  {
    _identifiers.BeginRun(document);
    _parameters.BeginRun(document);
    _elementTypeIds.BeginRun(document);
    _types.BeginRun(document);
  }

  public void EndRun()
  {
    _identifiers.EndRun();
    _parameters.EndRun();
    _elementTypeIds.EndRun();
    _types.EndRun();
  }

  /// <summary>
  /// Tries the name first, then each distinct non-blank alias in order, and returns the first
  /// meaningful match. If nothing qualifies, it returns the earliest match that failed
  /// isMeaningful, else null. For example, if "Mark" is empty, alias "MARK" is skipped as a
  /// duplicate and a filled alias "Code" wins.
  /// </summary>
  public Parameter Find(
    Element element,
    Document doc,
    string name,
    IEnumerable<string> aliases = null,
    bool includeType = true,
    Func<Parameter, bool> isMeaningful = null)
  {
    if (element == null) return null;
    var elementId = RevitId.Value(element.Id);
    // Shared by reference across all candidate calls, so the earliest non-meaningful match is kept
    // as the fallback.
    Parameter firstEmpty = null;
    var parameter = FindCandidate(element, elementId, doc, name, includeType, isMeaningful, ref firstEmpty);
    if (parameter != null) return parameter;

    if (aliases != null)
    {
      var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      if (!string.IsNullOrWhiteSpace(name)) seen.Add(name);
      foreach (var alias in aliases)
      {
        if (string.IsNullOrWhiteSpace(alias) || !seen.Add(alias)) continue;
        parameter = FindCandidate(element, elementId, doc, alias, includeType, isMeaningful, ref firstEmpty);
        if (parameter != null) return parameter;
      }
    }
    return firstEmpty;
  }

  /// <summary>
  /// Type-scoped identifiers search only the type and ignore includeType. Instance-scoped ones
  /// search only the element. Any other scope searches the element first, then its type when
  /// includeType is true. A match that fails isMeaningful is stored once in firstEmpty, and null is
  /// returned so the caller keeps trying.
  /// </summary>
  private Parameter FindCandidate(
    Element element,
    long elementId,
    Document doc,
    string text,
    bool includeType,
    Func<Parameter, bool> isMeaningful,
    ref Parameter firstEmpty)
  {
    if (string.IsNullOrWhiteSpace(text)) return null;
    if (!_identifiers.TryGet(doc, text, out var identifier))
    {
      identifier = Identifiers.Parse(text);
      _identifiers.Store(doc, text, identifier);
    }

    Parameter parameter;
    if (identifier.Scope == ParameterScope.Type)
    {
      var type = FindType(element, elementId, doc);
      parameter = type == null ? null : FindOnElement(type, RevitId.Value(type.Id), doc, identifier);
    }
    else
    {
      parameter = FindOnElement(element, elementId, doc, identifier);
      if (parameter == null && identifier.Scope != ParameterScope.Instance && includeType)
      {
        var type = FindType(element, elementId, doc);
        parameter = type == null ? null : FindOnElement(type, RevitId.Value(type.Id), doc, identifier);
      }
    }

    if (parameter == null) return null;
    if (isMeaningful == null || isMeaningful(parameter)) return parameter;
    firstEmpty ??= parameter;
    return null;
  }

  private Element FindType(Element element, long elementId, Document doc)
  {
    if (!_elementTypeIds.TryGet(doc, elementId, out var typeId))
    {
      typeId = RevitId.Value(element.GetTypeId());
      _elementTypeIds.Store(doc, elementId, typeId);
    }
    if (typeId == -1L) return null;
    if (!_types.TryGet(doc, typeId, out var type))
    {
      type = doc.GetElement(RevitId.Create(typeId));
      _types.Store(doc, typeId, type);
    }
    return type;
  }

  /// <summary>
  /// A GUID or built-in identifier goes straight to get_Parameter. A plain name with several
  /// matches is an error, while zero matches yields null.
  /// </summary>
  private Parameter FindOnElement(Element element, long elementId, Document doc, ParameterIdentifier identifier)
  {
    var key = new LookupKey(elementId, identifier.LookupKey);
    if (!_parameters.TryGet(doc, key, out var lookup))
    {
      Parameter parameter = null;
      RuleConfigurationException ambiguity = null;
      switch (identifier.Kind)
      {
        case ParameterIdentifierKind.Guid:
          parameter = element.get_Parameter(identifier.Guid);
          break;
        case ParameterIdentifierKind.BuiltIn:
          parameter = element.get_Parameter((BuiltInParameter) identifier.BuiltInValue);
          break;
        default:
          var matches = element.GetParameters(identifier.Name);
          if (matches.Count > 1)
            ambiguity = new RuleConfigurationException(
              "Неоднозначное имя параметра «" + identifier.Name + "»: найдено "
              + matches.Count + ". Укажите guid:… или builtin:… в маппинге.");
          else if (matches.Count == 1) parameter = matches[0];
          break;
      }

      lookup = new LookupResult(parameter, ambiguity);
      _parameters.Store(doc, key, lookup);
    }

    // Thrown after the cache read rather than inside the fill, so every later lookup with this key
    // fails too, not only the first.
    if (lookup.Ambiguity != null) throw lookup.Ambiguity;
    return lookup.Parameter;
  }

  public static void ValidateIdentifier(string identifier) => Identifiers.Validate(identifier);

  private sealed class LookupResult
  {
    internal Parameter Parameter { get; }
    internal RuleConfigurationException Ambiguity { get; }

    internal LookupResult(Parameter parameter, RuleConfigurationException ambiguity)
    {
      Parameter = parameter;
      Ambiguity = ambiguity;
    }
  }

  /// <summary>
  /// Keyed by the id of the element actually searched, so instance and type lookups of the same
  /// identifier stay separate.
  /// </summary>
  private readonly struct LookupKey : IEquatable<LookupKey>
  {
    private readonly long _elementId;
    private readonly string _identifier;

    internal LookupKey(long elementId, string identifier)
    {
      _elementId = elementId;
      _identifier = identifier;
    }

    public bool Equals(LookupKey other) =>
      _elementId == other._elementId && string.Equals(_identifier, other._identifier, StringComparison.Ordinal);

    public override bool Equals(object other) => other is LookupKey key && Equals(key);

    public override int GetHashCode() =>
      (_elementId.GetHashCode() * 397) ^ StringComparer.Ordinal.GetHashCode(_identifier);
  }
}
