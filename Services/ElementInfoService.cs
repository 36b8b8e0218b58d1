/*
 * Reads family, type and level information from Revit elements, returning empty strings instead of
 * null when something is missing. GetLevelId does most of the work: it tries the element's own
 * level id, then a fixed list of built-in parameters, then parameters looked up by display name.
 * It accepts a parameter value only when it points at a Level in the same document. GetLevelName
 * and HasLevel wrap it, and GetFamilyName and GetTypeName resolve the type element through
 * GetElementType.
 */
using Autodesk.Revit.DB;

namespace BimModelChecker.Services;

public static class ElementInfoService
{
    /// <summary>
    /// Tried in array order, and the first one whose value resolves to a Level wins, so earlier
    /// entries take priority when an element carries several.
    /// </summary>
    private static readonly BuiltInParameter[] LevelBuiltInParameters =
    [
        BuiltInParameter.INSTANCE_FREE_HOST_PARAM,
        BuiltInParameter.FAMILY_HOST_LEVEL_PARAM,
        BuiltInParameter.WALL_BASE_CONSTRAINT,
        BuiltInParameter.ROOM_LEVEL_ID,
        BuiltInParameter.SPACE_LEVEL_ID
    ];

    /// <summary>
    /// Fallback by display name in both the Russian and English labels, used only when the
    /// element's own level id and every built-in parameter fail to yield a Level.
    /// </summary>
    private static readonly string[] LevelParameterNames = ["Уровень", "Level", "Базовый уровень", "Base Level"];

    public static string GetFamilyName(Document doc, Element element)
    {
        // Family instances carry the family name on their symbol; other elements fall back to the
        // family-name parameter of their type element.
        if (element is FamilyInstance instance)
            return instance.Symbol?.FamilyName ?? string.Empty;

        return GetElementType(doc, element)?.get_Parameter(BuiltInParameter.ALL_MODEL_FAMILY_NAME)?.AsString() ?? string.Empty;
    }

    public static string GetTypeName(Document doc, Element element)
    {
        // Prefers the type's name; an element whose type id is InvalidElementId falls back to its
        // own name.
        return GetElementType(doc, element)?.Name ?? element.Name ?? string.Empty;
    }

    public static string GetLevelName(Document doc, Element element)
    {
        var levelId = GetLevelId(doc, element);
        // An element with no resolvable level yields an empty string rather than null.
        return levelId == ElementId.InvalidElementId ? string.Empty : doc.GetElement(levelId)?.Name ?? string.Empty;
    }

    public static ElementId GetLevelId(Document doc, Element element)
    {
        if (element is null)
            return ElementId.InvalidElementId;

        if (element.LevelId != ElementId.InvalidElementId)
            return element.LevelId;

        if (element is SpatialElement spatialElement && spatialElement.LevelId != ElementId.InvalidElementId)
            return spatialElement.LevelId;

        foreach (var built in LevelBuiltInParameters)
        {
            var result = GetLevelIdFromParameter(doc, element.get_Parameter(built));
            if (result != ElementId.InvalidElementId)
                return result;
        }

        foreach (var name in LevelParameterNames)
        {
            var result = GetLevelIdFromParameter(doc, element.LookupParameter(name));
            if (result != ElementId.InvalidElementId)
                return result;
        }

        return ElementId.InvalidElementId;
    }

    public static bool HasLevel(Document doc, Element element)
    {
        return GetLevelId(doc, element) != ElementId.InvalidElementId;
    }

    /// <summary>
    /// Returns InvalidElementId for a missing parameter, a non-ElementId storage type, or an id
    /// that resolves to something other than a Level, so GetLevelId moves on to the next source.
    /// </summary>
    private static ElementId GetLevelIdFromParameter(Document doc, Parameter parameter)
    {
        if (parameter is null)
            return ElementId.InvalidElementId;

        if (parameter.StorageType == StorageType.ElementId)
        {
            var id = parameter.AsElementId();
            if (id != ElementId.InvalidElementId && doc.GetElement(id) is Level)
                return id;
        }

        return ElementId.InvalidElementId;
    }

    /// <summary>
    /// Returns null when the element has no type id, which the callers turn into an empty string or
    /// a fallback name.
    /// </summary>
    public static Element GetElementType(Document doc, Element element)
    {
        var typeId = element.GetTypeId();
        return typeId == ElementId.InvalidElementId ? null : doc.GetElement(typeId);
    }
}
