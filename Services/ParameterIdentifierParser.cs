/*
 * Turns a parameter identifier from rule configuration into a ParameterIdentifier with a scope and
 * one of three kinds: GUID, built-in enum value or plain name. The constructor indexes each name
 * and value of an int- or long-backed enum once. Parse and Validate then strip an optional "type:"
 * or "instance:" prefix through Unscope and look built-ins up through TryBuiltIn against those
 * tables. Parse resolves fully, while Validate only rejects malformed explicit "guid:" and
 * "builtin:" forms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BimModelChecker.Services
{
    /// <summary>Разбор идентификатора параметра: GUID, встроенный параметр или имя с областью экземпляра/типа.</summary>
    internal sealed class ParameterIdentifierParser
    {
        /// <summary>
        /// Enum value that counts as no parameter; TryBuiltIn rejects it even when a name or number
        /// maps to it.
        /// </summary>
        private readonly long _invalid;
        /// <summary>
        /// Exact-case table for unprefixed identifiers, so a parameter name that differs from an
        /// enum name only in case stays a Name.
        /// </summary>
        private readonly Dictionary<string, long> _exactNames = new Dictionary<string, long>(StringComparer.Ordinal);
        /// <summary>
        /// Case-insensitive table for the explicit "builtin:" form; when names collide ignoring
        /// case, the first one enumerated keeps its value.
        /// </summary>
        private readonly Dictionary<string, long> _ignoreCaseNames = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every defined value, so a numeric identifier resolves only if the enum defines it.
        /// </summary>
        private readonly HashSet<long> _values = new HashSet<long>();

        internal ParameterIdentifierParser(Type builtInEnum, long invalid)
        {
            if (builtInEnum == null || !builtInEnum.IsEnum || (Enum.GetUnderlyingType(builtInEnum) != typeof(int) && Enum.GetUnderlyingType(builtInEnum) != typeof(long)))
            {
                throw new ArgumentException("An Int32 or Int64 enum is required.", "builtInEnum");
            }

            _invalid = invalid;
            foreach (var name in Enum.GetNames(builtInEnum))
            {
                // GetNames and GetValues list members in the same order, so the name's index picks
                // its value.
                var raw = Enum.GetValues(builtInEnum).GetValue(Array.IndexOf(Enum.GetNames(builtInEnum), name));
                var value = Convert.ToInt64(raw, CultureInfo.InvariantCulture);
                _exactNames[name] = value;
                if (!_ignoreCaseNames.ContainsKey(name))
                {
                    _ignoreCaseNames[name] = value;
                }
                _values.Add(value);
            }
        }

        internal ParameterIdentifier Parse(string identifier)
        {
            ParameterScope scope;
            var value = Unscope(identifier, out scope);
            // A "guid:" prefix followed by unparseable text is an error rather than falling
            // through to a name.
            if (value.StartsWith("guid:", StringComparison.OrdinalIgnoreCase))
            {
                Guid parsed;
                if (!Guid.TryParse(value.Substring(5), out parsed))
                {
                    throw new RuleConfigurationException("Некорректный GUID параметра: " + identifier);
                }
                return new ParameterIdentifier(scope, ParameterIdentifierKind.Guid, null, parsed, 0);
            }

            Guid bareGuid;
            // A bare GUID is tried before built-ins and names, so parseable GUID text never
            // becomes a name.
            if (Guid.TryParse(value, out bareGuid))
            {
                return new ParameterIdentifier(scope, ParameterIdentifierKind.Guid, null, bareGuid, 0);
            }

            // For example "builtin:42" resolves only when 42 is a defined enum value other than
            // the invalid one.
            if (value.StartsWith("builtin:", StringComparison.OrdinalIgnoreCase))
            {
                long parsedBuiltIn;
                if (!TryBuiltIn(value.Substring(8).Trim(), true, out parsedBuiltIn))
                {
                    throw new RuleConfigurationException("Неизвестный BuiltInParameter: " + identifier);
                }
                return new ParameterIdentifier(scope, ParameterIdentifierKind.BuiltIn, null, Guid.Empty, parsedBuiltIn);
            }

            long bareBuiltIn;
            // Unprefixed text is a built-in only on an exact-case name or a defined number; an
            // undefined number like "99999" falls through to a Name.
            if (TryBuiltIn(value, false, out bareBuiltIn))
            {
                return new ParameterIdentifier(scope, ParameterIdentifierKind.BuiltIn, null, Guid.Empty, bareBuiltIn);
            }

            return new ParameterIdentifier(scope, ParameterIdentifierKind.Name, value, Guid.Empty, 0);
        }

        /// <summary>
        /// Unprefixed text always passes here, because Parse would accept it as a name.
        /// </summary>
        internal void Validate(string identifier)
        {
            ParameterScope scope;
            var value = Unscope(identifier, out scope);
            Guid guid;
            if (value.StartsWith("guid:", StringComparison.OrdinalIgnoreCase) && !Guid.TryParse(value.Substring(5), out guid))
            {
                throw new RuleConfigurationException("Некорректный GUID параметра: " + identifier);
            }

            long builtIn;
            if (value.StartsWith("builtin:", StringComparison.OrdinalIgnoreCase) && !TryBuiltIn(value.Substring(8).Trim(), true, out builtIn))
            {
                throw new RuleConfigurationException("Неизвестный BuiltInParameter: " + identifier);
            }
        }

        /// <summary>
        /// Removes at most one scope prefix, defaulting to InstanceThenType; null, whitespace, or a
        /// bare prefix such as "type:" throws.
        /// </summary>
        private static string Unscope(string identifier, out ParameterScope scope)
        {
            var value = (identifier ?? String.Empty).Trim();
            scope = ParameterScope.InstanceThenType;
            if (value.StartsWith("type:", StringComparison.OrdinalIgnoreCase))
            {
                scope = ParameterScope.Type; value = value.Substring(5).Trim();
            }
            else if (value.StartsWith("instance:", StringComparison.OrdinalIgnoreCase))
            {
                scope = ParameterScope.Instance; value = value.Substring(9).Trim();
            }

            if (value.Length == 0)
            {
                throw new RuleConfigurationException("Не задан идентификатор параметра.");
            }
            return value;
        }

        private bool TryBuiltIn(string key, bool ignoreCase, out long value)
        {
            var map = ignoreCase ? _ignoreCaseNames : _exactNames;
            if (map.TryGetValue(key, out value))
            {
                // A name mapped to the invalid value is reported as unknown, though value still
                // carries it.
                return value != _invalid;
            }
            return Int64.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value != _invalid && _values.Contains(value);
        }
    }
}
