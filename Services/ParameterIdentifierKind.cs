namespace BimModelChecker.Services;

/// <summary>
/// How a parameter identifier names the parameter.
/// </summary>
internal enum ParameterIdentifierKind
{
    Name,
    Guid,
    BuiltIn
}

/// <summary>
/// Where a parameter is read: the instance, then its type (no prefix); the type only ("type:");
/// the instance only ("instance:").
/// </summary>
internal enum ParameterScope
{
    InstanceThenType,
    Type,
    Instance
}
