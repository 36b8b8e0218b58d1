/*
 * Loads and saves EIR requirement matrices, attribute-to-parameter mappings and settings as UTF-8
 * JSON through one shared serializer, and seeds a per-discipline folder in the user's application
 * data from embedded resources. A matrix's categories and attributes are expanded into a grid of
 * editable rows, and edited rows are written back as requirements sorted by category, sort order
 * and attribute name. The settings paths feed two check definitions of rule type
 * "eirRequiredParameters": one points at the base matrix and mapping, the other at the custom
 * copies. Mapping rows become an attribute-to-parameter dictionary filtered by section code, and
 * category names resolve to Revit built-in categories after normalization.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BimModelChecker.Models;

namespace BimModelChecker.Services;

public class CorporateEirService
{
    /// <summary>
    /// One serializer instance is shared by every load and save in the class, so these length and
    /// recursion limits apply equally to matrix, mapping and settings files.
    /// </summary>
    private readonly JsonDataSerializer _serializer = new()
    {
        MaxJsonLength = int.MaxValue,
        RecursionLimit = 256
    };

    /// <summary>
    /// Sorted with the default culture-aware string order and wrapped read-only so callers cannot
    /// change it. After Normalize, every name here matches a case in ResolveBuiltInCategories and
    /// so resolves to exactly one built-in category.
    /// </summary>
    public static IReadOnlyList<string> SupportedCategoryNames { get; } = Array.AsReadOnly(new[]
    {
        "Обобщенные модели", "Двери", "Импосты витража", "Крыши", "Лестницы", "Ограждение", "Окна",
        "Пандус", "Панели витража", "Парковка", "Перекрытия", "Помещения", "Потолки", "Стены", "Шкафы", "Каркас несущий",
        "Несущие колонны", "Фундамент несущей конструкции", "Соединения несущих конструкций", "Электрооборудование", "Электрические приборы", "Осветительные приборы", "Осветительные устройства", "Кабельные лотки",
        "Соединительные детали кабельных лотков", "Электрические трубы", "Соединительные детали электрических труб", "Воздуховоды", "Гибкие воздуховоды", "Соединительные детали воздуховодов", "Арматура воздуховодов", "Воздухораспределители",
        "Материалы изоляции воздуховодов", "Оборудование", "Арматура трубопроводов", "Соединительные детали трубопроводов", "Трубы", "Гибкие трубы", "Материалы изоляции труб", "Сантехнические приборы",
        "Спринклеры", "Мебель", "Пространства", "Пожарная сигнализация", "Охранная сигнализация", "Телефонные устройства", "Провода"
    }.OrderBy(name => name).ToArray());

    /// <summary>
    /// The whole file is read as UTF-8, so a missing file throws. Unlike LoadMapping and
    /// LoadSettings, a null deserialized result gets no fallback to an empty object.
    /// </summary>
    public CorporateEirMatrix LoadMatrix(string path)
    {
        var json = File.ReadAllText(path, Encoding.UTF8);
        return _serializer.Deserialize<CorporateEirMatrix>(json);
    }

    public void SaveMatrix(string path, CorporateEirMatrix matrix)
    {
        // When the path is a bare file name there is no directory part, so nothing is created and
        // the file is written relative to the current directory.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var json = _serializer.Serialize(matrix);
        // UTF8Encoding(true) writes a byte-order mark. The loaders read with Encoding.UTF8, which
        // consumes that mark, so saved files load back unchanged.
        File.WriteAllText(path, json, new UTF8Encoding(true));
    }

    /// <summary>
    /// Builds one row for each category times attribute pair, categories in matrix order and
    /// attributes by sortOrder then name. Required is taken from requirementsMatrix when one is
    /// given, otherwise from sourceMatrix. A pair with no matching requirement gets false, and
    /// requirements naming pairs outside the grid are dropped. Example: categories [Стены, Окна]
    /// and attributes A (sort 2) and B (sort 1) give Стены/B, Стены/A, Окна/B, Окна/A.
    /// </summary>
    public IList<CorporateEirRequirementEditRow> BuildRequirementEditRows(
        CorporateEirMatrix sourceMatrix,
        CorporateEirMatrix? requirementsMatrix = null)
    {
        var requirements = (requirementsMatrix ?? sourceMatrix)?.requirements ?? new List<CorporateEirRequirement>();
        // The key joins category and attribute with a newline, so "ab"+"c" and "a"+"bc" stay
        // distinct. Matching ignores case, and when several requirements share a key the first in
        // list order decides.
        var requirementStates = requirements
            .GroupBy(r => $"{r.categoryName ?? string.Empty}\n{r.attributeName ?? string.Empty}", StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().required, StringComparer.OrdinalIgnoreCase);

        var attributes = (sourceMatrix?.attributes ?? new List<CorporateEirAttribute>())
            .OrderBy(a => a.sortOrder)
            .ThenBy(a => a.attributeName)
            .ToList();
        var rows = new List<CorporateEirRequirementEditRow>();

        foreach (var category in sourceMatrix?.categories ?? new List<string>())
        {
            foreach (var attribute in attributes)
            {
                // Built exactly like the grouping key above, with null parts turned into empty
                // strings, so the lookup matches.
                var key = $"{category ?? string.Empty}\n{attribute.attributeName ?? string.Empty}";
                rows.Add(new CorporateEirRequirementEditRow
                {
                    CategoryName = category,
                    AttributeName = attribute.attributeName,
                    ParameterGroup = attribute.parameterGroup,
                    SortOrder = attribute.sortOrder,
                    Required = requirementStates.TryGetValue(key, out var required) && required
                });
            }
        }

        return rows;
    }

    /// <summary>
    /// Returns a new matrix and leaves sourceMatrix unchanged. Categories are copied into a new
    /// list, and each attribute is rebuilt from its name, group and sort order only. Every row
    /// becomes a requirement, including rows with Required false. A null sourceMatrix gives a null
    /// sectionCode and empty lists, and null rows give no requirements.
    /// </summary>
    public CorporateEirMatrix BuildCustomMatrix(
        CorporateEirMatrix sourceMatrix,
        IEnumerable<CorporateEirRequirementEditRow> rows)
    {
        return new CorporateEirMatrix
        {
            sectionCode = sourceMatrix?.sectionCode,
            categories = new List<string>(sourceMatrix?.categories ?? new List<string>()),
            attributes = (sourceMatrix?.attributes ?? new List<CorporateEirAttribute>())
                .Select(a => new CorporateEirAttribute
                {
                    attributeName = a.attributeName,
                    parameterGroup = a.parameterGroup,
                    sortOrder = a.sortOrder
                })
                .ToList(),
            requirements = (rows ?? Enumerable.Empty<CorporateEirRequirementEditRow>())
                .OrderBy(r => r.CategoryName)
                .ThenBy(r => r.SortOrder)
                .ThenBy(r => r.AttributeName)
                .Select(r => new CorporateEirRequirement
                {
                    categoryName = r.CategoryName,
                    attributeName = r.AttributeName,
                    required = r.Required
                })
                .ToList()
        };
    }

    /// <summary>
    /// Replaces only the requirements of the given matrix in place, using the same ordering and
    /// fields as BuildCustomMatrix. Categories and attributes are left as they were. The matrix is
    /// dereferenced without a check, so it must not be null.
    /// </summary>
    public void ApplyRequirementEditRows(
        CorporateEirMatrix matrix,
        IEnumerable<CorporateEirRequirementEditRow> rows)
    {
        matrix.requirements = (rows ?? Enumerable.Empty<CorporateEirRequirementEditRow>())
            .OrderBy(r => r.CategoryName)
            .ThenBy(r => r.SortOrder)
            .ThenBy(r => r.AttributeName)
            .Select(r => new CorporateEirRequirement
            {
                categoryName = r.CategoryName,
                attributeName = r.AttributeName,
                required = r.Required
            })
            .ToList();
    }

    public IList<CorporateEirMappingRow> LoadMapping(string path)
    {
        var json = File.ReadAllText(path, Encoding.UTF8);
        // A null deserialized result becomes an empty list, so callers can iterate the result
        // directly.
        return _serializer.Deserialize<List<CorporateEirMappingRow>>(json) ?? new List<CorporateEirMappingRow>();
    }

    public void SaveMapping(string path, IEnumerable<CorporateEirMappingRow> rows)
    {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // Rows are materialized into a List before serializing, and null rows are saved as an
        // empty list.
        var json = _serializer.Serialize((rows ?? Enumerable.Empty<CorporateEirMappingRow>()).ToList());
        File.WriteAllText(path, json, new UTF8Encoding(true));
    }

    public void SaveSettings(string path, CorporateEirSettings settings)
    {
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
            Directory.CreateDirectory(directory);
        var json = _serializer.Serialize(settings);
        File.WriteAllText(path, json, new UTF8Encoding(true));
    }

    /// <summary>
    /// A missing file yields default settings instead of an exception. Read errors on an existing
    /// file still propagate.
    /// </summary>
    public CorporateEirSettings LoadSettings(string path)
    {
        if (!File.Exists(path)) return new CorporateEirSettings();
        var json = File.ReadAllText(path, Encoding.UTF8);
        return _serializer.Deserialize<CorporateEirSettings>(json) ?? new CorporateEirSettings();
    }

    /// <summary>
    /// Resolves the discipline to a folder such as &lt;AppData&gt;/MiriRixChecker/EIR/AR and makes
    /// sure its four JSON files exist. Each file is written only when it is absent, so later edits
    /// survive repeated calls. The base matrix and mapping must exist before the custom files are
    /// created, because the custom files are copies of them. On a first run the custom files
    /// therefore equal the embedded templates. If only a custom file is missing, it is copied from
    /// the current, possibly edited, base file.
    /// </summary>
    public CorporateEirSettings EnsureEmbeddedSettings(string disciplineCode)
    {
        var code = NormalizeDisciplineCode(disciplineCode);
        var root = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "MiriRixChecker", "EIR", code);
        var settings = new CorporateEirSettings
        {
            MatrixPath = Path.Combine(root, "eir-matrix.json"),
            MappingPath = Path.Combine(root, "eir-mapping.json"),
            CustomRequirementsPath = Path.Combine(root, "eir-custom-requirements.json"),
            CustomMappingPath = Path.Combine(root, "eir-custom-mapping.json")
        };

        // This has no effect when the folder already exists. It has to run before any file below
        // is written or copied.
        Directory.CreateDirectory(root);

        if (!File.Exists(settings.MatrixPath))
            SaveEmbeddedMatrix(code, settings.MatrixPath);
        if (!File.Exists(settings.MappingPath))
            SaveEmbeddedMapping(code, settings.MappingPath);
        if (!File.Exists(settings.CustomRequirementsPath))
            File.Copy(settings.MatrixPath, settings.CustomRequirementsPath, true);
        if (!File.Exists(settings.CustomMappingPath))
            File.Copy(settings.MappingPath, settings.CustomMappingPath, true);

        return settings;
    }

    /// <summary>
    /// The embedded JSON is deserialized and saved again through SaveMatrix rather than copied as
    /// raw bytes. That allows the override below and writes the file in the same encoding as other
    /// saves.
    /// </summary>
    private void SaveEmbeddedMatrix(string disciplineCode, string path)
    {
        var json = ReadEmbeddedJson(disciplineCode, "matrix.json");
        var matrix = _serializer.Deserialize<CorporateEirMatrix>(json) ?? new CorporateEirMatrix();
        // The code is already normalized to its Latin form here. The section code is set to the
        // Cyrillic form, which BuildEirCheckDefinition passes on as sectionCode.
        if (string.Equals(disciplineCode, "PT", StringComparison.OrdinalIgnoreCase))
            matrix.sectionCode = "ПТ";
        SaveMatrix(path, matrix);
    }

    private void SaveEmbeddedMapping(string disciplineCode, string path)
    {
        var json = ReadEmbeddedJson(disciplineCode, "mapping.json");
        var mapping = _serializer.Deserialize<List<CorporateEirMappingRow>>(json) ?? new List<CorporateEirMappingRow>();
        // Every PT mapping row gets FileSelection "ПТ", so BuildAttributeParameterMap keeps all of
        // them when filtering by section code "ПТ".
        if (string.Equals(disciplineCode, "PT", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var row in mapping)
                row.FileSelection = "ПТ";
        }
        SaveMapping(path, mapping);
    }

    /// <summary>
    /// Matches resource names by suffix, ignoring case, so the assembly's namespace prefix does not
    /// matter. For example, AR and matrix.json look for a name ending in
    /// ".EmbeddedEir.AR.matrix.json", and the first match is used. When no resource matches, a
    /// FileNotFoundException is thrown naming the discipline and file.
    /// </summary>
    private static string ReadEmbeddedJson(string disciplineCode, string fileName)
    {
        var assembly = typeof(CorporateEirService).Assembly;
        var resourceSuffix = $".EmbeddedEir.{disciplineCode}.{fileName}";
        var resourceName = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith(resourceSuffix, StringComparison.OrdinalIgnoreCase));

        if (string.IsNullOrWhiteSpace(resourceName))
            throw new FileNotFoundException($"Встроенный EIR-шаблон не найден: {disciplineCode}/{fileName}");

        // The name came from GetManifestResourceNames, so the stream exists and the null-forgiving
        // operator is used.
        using var stream = assembly.GetManifestResourceStream(resourceName)!;
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Input is trimmed and uppercased with invariant rules, which also uppercases Cyrillic, so
    /// both Cyrillic and Latin codes are accepted: for example " вк " becomes "ВК" and then "VK".
    /// Null, empty and unknown codes all fall back to "AR".
    /// </summary>
    private static string NormalizeDisciplineCode(string? disciplineCode)
    {
        return (disciplineCode ?? string.Empty).Trim().ToUpperInvariant() switch
        {
            "АР" or "AR" => "AR",
            "КР" or "KR" => "KR",
            "ВК" or "VK" => "VK",
            "ПТ" or "PT" => "PT",
            "ОВ" or "OV" => "OV",
            "ЭОМ" or "EOM" => "EOM",
            "СС" or "SS" => "SS",
            "ТХ" or "TX" => "TX",
            _ => "AR"
        };
    }

    /// <summary>
    /// The rule refers to the matrix and mapping by path. The matrix object itself is used only for
    /// the counts in the description and for sectionCode. sectionCode defaults to "АР" when the
    /// matrix or its sectionCode is null, and settings must not be null. Example: 3 categories and
    /// 8 requirements, 5 of them required, give "категорий 3, требований 5".
    /// </summary>
    public CheckDefinition BuildEirCheckDefinition(CorporateEirSettings settings, CorporateEirMatrix matrix)
    {
        var categoryCount = matrix?.categories?.Count ?? 0;
        // Only requirements with required set to true are counted, not every grid cell.
        var requiredCount = matrix?.requirements?.Count(r => r.required) ?? 0;
        return new CheckDefinition
        {
            id = "AR-EIR-001",
            groupId = "AR-EIR",
            name = "Проверка параметров по EIR",
            description = $"Проверяет заполнение обязательных параметров по корпоративной матрице EIR: категорий {categoryCount}, требований {requiredCount}.",
            enabled = true,
            required = true,
            severity = "error",
            automation = "automatic",
            target = new Dictionary<string, object>(),
            rule = new Dictionary<string, object>
            {
                ["type"] = "eirRequiredParameters",
                ["matrixPath"] = settings.MatrixPath,
                ["mappingPath"] = settings.MappingPath,
                ["preferRuleMapping"] = true,
                ["sectionCode"] = matrix?.sectionCode ?? "АР",
                ["detailLimit"] = 1000
            },
            failureMessage = "Не заполнен обязательный параметр EIR."
        };
    }

    /// <summary>
    /// Differs from BuildEirCheckDefinition in its id, text and required being false. It points at
    /// the custom requirements file, and at the custom mapping unless that path is blank, in which
    /// case the base mapping is used. The custom requirements path has no such fallback.
    /// </summary>
    public CheckDefinition BuildCustomCheckDefinition(CorporateEirSettings settings, CorporateEirMatrix matrix)
    {
        var categoryCount = matrix?.categories?.Count ?? 0;
        var requiredCount = matrix?.requirements?.Count(r => r.required) ?? 0;
        return new CheckDefinition
        {
            id = "AR-EIR-002",
            groupId = "AR-EIR",
            name = "Пользовательские параметры",
            description = $"Проверяет заполнение пользовательского набора обязательных параметров на основе EIR: категорий {categoryCount}, требований {requiredCount}.",
            enabled = true,
            required = false,
            severity = "error",
            automation = "automatic",
            target = new Dictionary<string, object>(),
            rule = new Dictionary<string, object>
            {
                ["type"] = "eirRequiredParameters",
                ["matrixPath"] = settings.CustomRequirementsPath,
                ["mappingPath"] = string.IsNullOrWhiteSpace(settings.CustomMappingPath) ? settings.MappingPath : settings.CustomMappingPath,
                ["preferRuleMapping"] = true,
                ["sectionCode"] = matrix?.sectionCode ?? "АР",
                ["detailLimit"] = 1000
            },
            failureMessage = "Не заполнен обязательный пользовательский параметр."
        };
    }

    /// <summary>
    /// Later rows overwrite earlier ones for the same trimmed attribute, and keys ignore case.
    /// Because the dictionary keeps the first spelling of a key, rows (A, P1, "АР") then (a, P2,
    /// blank FileSelection) with sectionCode "АР" give {"A": "P2"}.
    /// </summary>
    public IDictionary<string, string> BuildAttributeParameterMap(IEnumerable<CorporateEirMappingRow> rows, string sectionCode, bool includeEmpty = false)
    {
        var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows ?? Enumerable.Empty<CorporateEirMappingRow>())
        {
            // The null-conditional operator also skips null rows, so row is non-null from here on.
            if (string.IsNullOrWhiteSpace(row?.Attribute)) continue;
            if (!includeEmpty && string.IsNullOrWhiteSpace(row.Parameter)) continue;
            // A row is dropped only when both sectionCode and FileSelection are non-blank and
            // differ after trimming, ignoring case. A blank on either side keeps the row.
            if (!string.IsNullOrWhiteSpace(sectionCode) && !string.IsNullOrWhiteSpace(row.FileSelection) &&
                !string.Equals(row.FileSelection.Trim(), sectionCode.Trim(), StringComparison.OrdinalIgnoreCase))
                continue;

            // When includeEmpty is set, a null Parameter is stored as an empty string.
            result[row.Attribute.Trim()] = (row.Parameter ?? string.Empty).Trim();
        }
        return result;
    }

    /// <summary>
    /// This is an iterator, so the switch runs only when the result is enumerated. It yields at
    /// most one category and nothing for an unknown name. Several aliases share a target: "колонны"
    /// resolves like "несущие колонны", and "короба" yields the same category as "кабельные лотки".
    /// </summary>
    public IEnumerable<Autodesk.Revit.DB.BuiltInCategory> ResolveBuiltInCategories(string categoryName)
    {
        switch (Normalize(categoryName))
        {
            case "обобщенныемодели": yield return Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel; break;
            case "двери": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Doors; break;
            case "импостывитража": yield return Autodesk.Revit.DB.BuiltInCategory.OST_CurtainWallMullions; break;
            case "крыши": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Roofs; break;
            case "лестницы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Stairs; break;
            case "ограждение": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Railings; break;
            case "окна": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Windows; break;
            case "пандус": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Ramps; break;
            case "панеливитража": yield return Autodesk.Revit.DB.BuiltInCategory.OST_CurtainWallPanels; break;
            case "парковка": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Parking; break;
            case "перекрытия": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Floors; break;
            case "помещения": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Rooms; break;
            case "потолки": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Ceilings; break;
            case "стены": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Walls; break;
            case "шкафы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Casework; break;
            case "каркаснесущий": yield return Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFraming; break;
            case "несущиеколонны":
            case "колонны": yield return Autodesk.Revit.DB.BuiltInCategory.OST_StructuralColumns; break;
            case "фундаментнесущейконструкции": yield return Autodesk.Revit.DB.BuiltInCategory.OST_StructuralFoundation; break;
            case "соединениянесущихконструкций": yield return Autodesk.Revit.DB.BuiltInCategory.OST_StructConnections; break;
            case "электрооборудование": yield return Autodesk.Revit.DB.BuiltInCategory.OST_ElectricalEquipment; break;
            case "электрическиеприборы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_ElectricalFixtures; break;
            case "осветительныеприборы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_LightingFixtures; break;
            case "осветительныеустройства": yield return Autodesk.Revit.DB.BuiltInCategory.OST_LightingDevices; break;
            case "кабельныелотки": yield return Autodesk.Revit.DB.BuiltInCategory.OST_CableTray; break;
            case "соединительныедеталикабельныхлотков": yield return Autodesk.Revit.DB.BuiltInCategory.OST_CableTrayFitting; break;
            case "кабельныетрубы":
            case "трубыэом":
            case "электрическиетрубы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Conduit; break;
            case "соединительныедеталиэлектрическихтруб":
            case "соединительныедеталикабельныхтруб":
            case "фитингиэлектрическихтруб": yield return Autodesk.Revit.DB.BuiltInCategory.OST_ConduitFitting; break;
            case "воздуховоды": yield return Autodesk.Revit.DB.BuiltInCategory.OST_DuctCurves; break;
            case "гибкиевоздуховоды": yield return Autodesk.Revit.DB.BuiltInCategory.OST_FlexDuctCurves; break;
            case "соединительныедеталивоздуховодов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_DuctFitting; break;
            case "арматуравоздуховодов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_DuctAccessory; break;
            case "воздухораспределители": yield return Autodesk.Revit.DB.BuiltInCategory.OST_DuctTerminal; break;
            case "изоляциявоздуховодов":
            case "материалыизоляциивоздуховодов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_DuctInsulations; break;
            case "оборудование": yield return Autodesk.Revit.DB.BuiltInCategory.OST_MechanicalEquipment; break;
            case "арматуратрубопроводов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_PipeAccessory; break;
            case "соединительныедеталитрубопроводов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_PipeFitting; break;
            case "трубы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_PipeCurves; break;
            case "гибкиетрубы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_FlexPipeCurves; break;
            case "материалыизоляциитруб":
            case "изоляциятруб":
            case "материалыизоляциитрубопроводов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_PipeInsulations; break;
            case "сантехническиеприборы": yield return Autodesk.Revit.DB.BuiltInCategory.OST_PlumbingFixtures; break;
            case "спринклеры": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Sprinklers; break;
            case "мебель": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Furniture; break;
            case "пространства": yield return Autodesk.Revit.DB.BuiltInCategory.OST_MEPSpaces; break;
            case "датчики":
            case "пожарнаясигнализация": yield return Autodesk.Revit.DB.BuiltInCategory.OST_FireAlarmDevices; break;
            case "охраннаясигнализация": yield return Autodesk.Revit.DB.BuiltInCategory.OST_SecurityDevices; break;
            case "телефонныеустройства": yield return Autodesk.Revit.DB.BuiltInCategory.OST_TelephoneDevices; break;
            case "провода": yield return Autodesk.Revit.DB.BuiltInCategory.OST_Wire; break;
            case "короба": yield return Autodesk.Revit.DB.BuiltInCategory.OST_CableTray; break;
            case "соединительныедеталикоробов": yield return Autodesk.Revit.DB.BuiltInCategory.OST_CableTrayFitting; break;
        }
    }

    /// <summary>
    /// Lowercasing runs first so that an uppercase "Ё" also becomes "ё" before it is replaced.
    /// Example: "Несущие-колонны" becomes "несущиеколонны". Only ordinary spaces, hyphens and
    /// underscores are removed, so tabs or other whitespace would prevent a match.
    /// </summary>
    private static string Normalize(string value)
    {
        return (value ?? string.Empty)
            .ToLowerInvariant()
            .Replace("ё", "е")
            .Replace(" ", string.Empty)
            .Replace("-", string.Empty)
            .Replace("_", string.Empty);
    }
}
