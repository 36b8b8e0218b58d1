/*
 * Identifies a parameter by scope and kind, precomputing a LookupKey that prefixes the identifying
 * value with its kind so keys of different kinds never collide. A built-in value of -1001 gives
 * "B:-1001"; a Guid gives "G:" plus its hyphenated form; any other kind gives "N:" plus the name
 * unchanged.
 */
using System;
using System.Globalization;

namespace BimModelChecker.Services;

internal sealed class ParameterIdentifier
{
    internal ParameterScope Scope { get; }

    internal ParameterIdentifierKind Kind { get; }

    internal string Name { get; }

    internal Guid Guid { get; }

    internal long BuiltInValue { get; }

    internal string LookupKey { get; }

    internal ParameterIdentifier(
        ParameterScope scope,
        ParameterIdentifierKind kind,
        string name,
        Guid guid,
        long builtInValue)
    {
        Scope = scope;
        Kind = kind;
        Name = name;
        Guid = guid;
        BuiltInValue = builtInValue;
        LookupKey = kind == ParameterIdentifierKind.BuiltIn
            ? "B:" + builtInValue.ToString(CultureInfo.InvariantCulture)
            : kind == ParameterIdentifierKind.Guid
                ? "G:" + guid.ToString("D")
                : "N:" + name;
    }
}
