/*
 * Builds the check catalogue for a WPF window hosted in Revit. The catalogue is a list of check
 * groups, each holding check specs. GetStageSpecs post-processes the raw stage groups. It drops
 * retired checks, rewrites the text of specs whose rule type it can resolve, turns some checks off
 * by default, and moves threshold statistics into an optional trailing group. Static builders
 * produce the rule definitions: a type key plus options, such as the fire protection set, which
 * reuses water-supply builders and renames their ids. EirSetsAreEquivalent compares two EIR
 * matrices and their mappings using normalized snapshots. The constructor stores the Revit
 * handles, creates an external event and loads the default checkset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BimModelChecker.Services;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Grid = System.Windows.Controls.Grid;

namespace BimModelChecker.UI;

public partial class CheckerWindow : Window
{
    /// <summary>
    /// When true, GetStageSpecs turns AR-EIR-002 off by default and gives it a hint that it repeats
    /// the base matrix and mapping.
    /// </summary>
    private bool _customEirDuplicatesBase;
    private readonly UIApplication _uiApplication;
    private readonly UIDocument _uiDocument;
    private readonly ExternalEvent _externalEvent;
    private BimModelChecker.Models.ParameterMappingProfile? _parameterProfile;
    private bool _settingsPending;
    private BimModelChecker.Models.Checkset _checkset = new();
    private string? _checksetPath;
    private CheckBox? _usePhasesCheckBox;
    private TextBlock? _phaseSummary;
    private Button? _selectPhasesButton;
    /// <summary>
    /// These are declared non-nullable with null!, so code that reads them assumes they were
    /// assigned before first use.
    /// </summary>
    private TextBlock _title = null!;
    private TextBlock _status = null!;
    private ScrollViewer _scroll = null!;
    private StackPanel _body = null!;

    private const string MiririxWebsite = "https://checker-vendor.example/";

    /// <summary>
    /// Runs over a working copy of the raw groups. Several branches below can match the same spec,
    /// and later SetSpecText calls overwrite the text set by earlier ones. The statistics branch
    /// ends the loop for that spec with continue.
    /// </summary>
    private IList<CheckGroupSpec> GetStageSpecs()
    {
        var specs = GetRawStageSpecs();
        var stats = new List<CheckSpec>();

        foreach (var group in specs)
        {
            // Retired duplicates are removed first, so no rewriting or moving below ever sees
            // them.
            group.Checks.RemoveAll(spec => RetiredDuplicateChecks.Contains(spec.Id));

            // The loop runs over a ToList copy because the statistics branch removes specs from
            // group.Checks during the loop.
            foreach (var spec in group.Checks.ToList())
            {
                // Rule ids with no matching definition are dropped, so resolved can be shorter
                // than the id list.
                var resolved = GetRuleIds(spec).Select(FindCheck).Where(c => c != null).ToList();
                // A rule type is read only when exactly one definition resolved. For specs that
                // combine several rules, kind stays null and only the id-based conditions can
                // match.
                var kind = resolved.Count == 1 ? RuleType(resolved[0]!) : null;

                // Сравнения с порогом — информативный блок для адаптации под регламент,
                // а не часть обязательного блока здоровья модели.
                if (spec.Id.EndsWith("-HLT-004", StringComparison.OrdinalIgnoreCase)
                    || spec.Id.EndsWith("-HLT-005", StringComparison.OrdinalIgnoreCase))
                {
                    // Matches any discipline prefix, for example PT-HLT-004 and PT-HLT-005. The
                    // spec is unchecked, rewritten, and moved into stats, which becomes its own
                    // group at the end.
                    spec.DefaultSelected = false;
                    spec.ReportHint = "Необязательная статистика модели; превышение порога требует анализа, а не подтверждает ошибку элемента.";
                    spec.DescriptionLines = new[]
                    {
                        "Показывает количество объектов и сравнивает его с пользовательским порогом.",
                        "Статистика не входит в обязательный блок здоровья модели. Включайте по регламенту проекта."
                    };
                    group.Checks.Remove(spec);
                    stats.Add(spec);
                    continue;
                }

                // Проверка по названиям — эвристика, а не ошибка.
                if (kind == "levelNameDoesNotMatch" || kind == "genericModelNameMatches"
                    || kind == "genericModelAllowedByName" || spec.Id == "AR-LVL-002" || spec.Id == "KR-LVL-002")
                {
                    // An example: AR-LVL-002 with no resolvable rule still gets the level-name
                    // title because of the id test. Its description falls back to the generic
                    // pattern text when resolved is empty.
                    spec.DefaultSelected = false;
                    SetSpecText(spec,
                        kind == "levelNameDoesNotMatch" || spec.Id.EndsWith("-LVL-002", StringComparison.OrdinalIgnoreCase)
                            ? "Названия уровней: необязательная эвристика" : "Названия типов обобщённых моделей: эвристика",
                        "Необязательная эвристика по названиям. Требует подтверждения по регламенту проекта.",
                        resolved.FirstOrDefault()?.description ?? "Поиск по шаблону названия не определяет назначение или корректность элемента.",
                        "Совпадение с шаблоном — повод для проверки проектировщиком, а не доказательство ошибки модели.");
                }
                if (spec.Id == "AR-EIR-002")
                {
                    // AR-EIR-002 is selected by default only while the custom EIR set differs from
                    // the base one.
                    spec.DefaultSelected = !_customEirDuplicatesBase;
                    if (_customEirDuplicatesBase)
                    {
                        spec.ReportHint = "Набор совпадает с основной матрицей и маппингом EIR; по умолчанию повторная проверка выключена.";
                    }
                }
                if (kind == "warningCount" || spec.Id.EndsWith("-HLT-001", StringComparison.OrdinalIgnoreCase))
                {
                    // This is true only for a single resolved rule whose filter dictionary has a
                    // failureDefinitions key. For example, a rule of {type: warningCount, filter:
                    // {failureDefinitions: [...]}} gets the stable-identifier wording, while a
                    // filter by text alone gets the manual-confirmation wording.
                    var specificWarnings = resolved.Count == 1
                        && resolved[0].rule != null
                        && resolved[0].rule.TryGetValue("filter", out var filterValue)
                        && filterValue is Dictionary<string, object> filter
                        && filter.ContainsKey("failureDefinitions");
                    SetSpecText(spec,
                        resolved.FirstOrDefault()?.name ?? "Предупреждения Revit о геометрии",
                        specificWarnings ? "Конкретные виды предупреждений Revit по стабильным идентификаторам." : "Обзор предупреждений Revit; поиск по словам требует подтверждения.",
                        specificWarnings ? resolved[0].description : "Поиск по тексту не доказывает отсутствие проблем и требует ручного подтверждения.",
                        "Это проверка зарегистрированных предупреждений Revit, а не самостоятельный поиск пересечений или обрывов сети.");
                }
                // Applies to any discipline's LOC-001 or to a rule of this type. The wording notes
                // that the internal origin is not the shared project coordinates.
                if (kind == "boundingBoxDistanceFromProjectOrigin" || spec.Id.EndsWith("-LOC-001", StringComparison.OrdinalIgnoreCase))
                {
                    SetSpecText(spec,
                        "Удалённость от внутреннего начала координат",
                        "Расстояние от габаритов элемента до внутреннего нуля Revit, в метрах.",
                        "Порог задаётся в настройках. Внутреннее начало координат не равно границе здания или общей системе координат проекта.",
                        "Объекты без доступных габаритов не подтверждают прохождение проверки.");
                }
                if (kind == "levelAssigned" || spec.Id.EndsWith("-LVL-001", StringComparison.OrdinalIgnoreCase))
                {
                    SetSpecText(spec,
                        "Элементам назначен уровень",
                        "Проверяется действующая ссылка на уровень.",
                        "Наличие уровня не подтверждает правильность этажа, смещений или пространственного положения элемента.");
                }
                // The listed ids are connectivity checks that may combine several rules, so they
                // are matched by id as well as by kind. The title falls back to a generic name
                // when nothing resolved.
                if (kind == "mepConnectivity" || spec.Id == "OV-DCT-002" || spec.Id == "VK-SYS-002"
                    || spec.Id == "EOM-TRAY-002" || spec.Id == "SS-TRC-003")
                {
                    SetSpecText(spec,
                        resolved.FirstOrDefault()?.name ?? "Открытые физические соединители",
                        "Свободные физические соединители для проверки проектировщиком.",
                        "Анализируются физические соединители элементов. Открытый конец может быть штатным окончанием сети и выводится как предупреждение.",
                        "Для кабельных лотков и коробов наличие MEPSystem не требуется. Электрические логические соединители не проверяются как геометрические стыки.");
                }
                if (kind == "systemAssigned")
                {
                    // resolved[0] is used directly because kind is only non-null when exactly one
                    // definition resolved.
                    SetSpecText(spec,
                        resolved[0].name,
                        "Подтверждение реальной системы или электрической цепи Revit.",
                        "Текст параметров «Система», «Тип системы» и «Номер цепи» не заменяет связь с системой Revit.",
                        "Для семейства без доступных инженерных соединителей или электрических систем требуется ручное подтверждение.");
                }
                if (spec.Id == "VK-SAN-001")
                {
                    SetSpecText(spec,
                        "Уклон труб системы Sanitary",
                        "Положительный уклон невертикальных труб с классификацией Sanitary.",
                        "Применимость определяется классификацией системы, а не буквой в её имени. Неизвестная классификация требует подтверждения.",
                        "Вертикальные стояки исключаются. Проверка не подтверждает проектное направление потока; границы допустимого уклона требуют регламента проекта.");
                }
                // Mirrored is the element's transform flag, not a parameter value.
                // HandFlipped and FacingFlipped alone are not evaluated by this check.
                if (spec.Id == "AR-DOW-005")
                {
                    SetSpecText(spec,
                        "Отзеркаленные двери и окна",
                        "Проверяется зеркальное преобразование — системное свойство Mirrored.",
                        "Сохраняется проверка дверей и окон на зеркальное преобразование (Mirrored).",
                        "Операции HandFlipped и FacingFlipped сами по себе этой проверкой не определяются.");
                }
                if (spec.Id == "OV-EQP-003")
                {
                    // This check needs all three fields per air terminal. It is off by default
                    // because projects may not require all of them.
                    spec.DefaultSelected = false;
                    SetSpecText(spec,
                        "Три обязательных поля воздухораспределителей",
                        "Помещение/пространство, расход и отметка — должны быть заполнены все три.",
                        "Включайте, если все три поля предусмотрены регламентом проекта для каждого воздухораспределителя.",
                        "Заполнение одного поля не считается успешной проверкой остальных.");
                }
                if (spec.Id == "EOM-CIR-003")
                {
                    spec.DefaultSelected = false;
                }
            }
        }

        // Groups left empty by the removals and moves are dropped before any groups are added.
        var result = specs.Where(g => g.Checks.Count > 0).ToList();
        if (string.Equals(_selectedDiscipline, "EOM", StringComparison.OrdinalIgnoreCase))
        {
            // For the EOM discipline, the circuit label spec is appended to whichever group
            // already holds EOM-CIR-001. If no such group exists, nothing is added.
            var circuitGroup = result.FirstOrDefault(g => g.Checks.Any(s => s.Id == "EOM-CIR-001"));
            if (circuitGroup != null)
            {
                circuitGroup.Checks.Add(new CheckSpec
                {
                    Id = "EOM-CIR-003",
                    DefaultSelected = false,
                    Title = "Текст номера цепи или группы",
                    ReportTitle = "Текст номера цепи или группы",
                    ShortName = "Текст номера цепи или группы",
                    ReportHint = "Необязательная проверка заполнения текста; фактическая электрическая цепь проверяется отдельно.",
                    DescriptionLines = new[]
                    {
                        "Проверяет наличие номера цепи или группы для регламента оформления. Текст не подтверждает подключение прибора к системе Revit."
                    }
                });
            }
        }
        // Statistics go last as a separate group, and only if at least one spec was moved there.
        if (stats.Count > 0)
        {
            result.Add(new CheckGroupSpec
            {
                Title = "Статистика модели (необязательно)",
                ReportTitle = "Статистика модели",
                Checks = stats
            });
        }
        return result;
    }

    /// <summary>
    /// Sets one name for the title, the report title and the short name. The params array becomes
    /// the description lines as given, one line per argument.
    /// </summary>
    private static void SetSpecText(CheckSpec spec, string name, string hint, params string[] details)
    {
        spec.ReportTitle = spec.ShortName = spec.Title = name;
        spec.ReportHint = hint;
        spec.DescriptionLines = details;
    }

    /// <summary>
    /// Returns null when the check or its rule is missing or has no type key. Otherwise it returns
    /// the type value as text, for example "mepConnectivity".
    /// </summary>
    private static string? RuleType(BimModelChecker.Models.CheckDefinition? check)
    {
        return check?.rule != null && check.rule.TryGetValue("type", out var value)
            ? Convert.ToString(value)
            : null;
    }

    /// <summary>
    /// Four overlap and duplicate failure names are common to every prefix. An AR- id adds the two
    /// room failures, a KR- id adds nothing, and any other id adds the two space failures. For
    /// example, OV-HLT-001 yields six names ending in Spaces, while KR-HLT-001 yields four.
    /// </summary>
    private static string[] StableWarningDefinitions(string id)
    {
        var definitions = new List<string>
        {
            "OverlapFailures.DuplicateInstances",
            "PerformanceFailures.DuplicateInstances",
            "OverlapFailures.WallsOverlap",
            "OverlapFailures.FloorsOverlap"
        };

        if (id.StartsWith("AR-", StringComparison.OrdinalIgnoreCase))
        {
            definitions.Add("RoomFailures.RoomNotEnclosedRooms");
            definitions.Add("RoomFailures.RoomsInSameRegionRooms");
        }
        else if (!id.StartsWith("KR-", StringComparison.OrdinalIgnoreCase))
        {
            definitions.Add("RoomFailures.RoomNotEnclosedSpaces");
            definitions.Add("RoomFailures.RoomsInSameRegionSpaces");
        }

        return definitions.ToArray();
    }

    /// <summary>
    /// Passes if any one of Circuit Number or its aliases has text. It is not required and has
    /// Warning severity, so it reports text filling only, not a real circuit.
    /// </summary>
    private static BimModelChecker.Models.CheckDefinition BuildEomCircuitLabelCheck(IEnumerable<string> categories) => new()
    {
        id = "EOM-CIR-003",
        groupId = "EOM-G06_CIRCUITS",
        name = "Текст номера цепи или группы",
        description = "Необязательная проверка оформления. Заполненный текст не подтверждает включение прибора в электрическую цепь Revit.",
        enabled = true,
        required = false,
        severity = "Warning",
        automation = "automatic",
        target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
        rule = new Dictionary<string, object>
        {
            ["type"] = "anyParameterNotEmpty",
            ["parameters"] = new[] { new Dictionary<string, object> { ["name"] = "Circuit Number", ["aliases"] = new[] { "Номер цепи", "Цепь", "ЭОМ_Группа", "Группа" } } }
        },
        failureMessage = "Текст номера цепи или группы не заполнен."
    };

    /// <summary>
    /// The domains key is added only for a non-blank domain. With none, the rule holds only its
    /// type and connectors of every domain are checked. The check is not required and has Warning
    /// severity, because an open end may be a normal network end.
    /// </summary>
    private static BimModelChecker.Models.CheckDefinition BuildConnectivityCheck(string id, string group, string name, IEnumerable<string> categories, string? domain = null)
    {
        var rule = new Dictionary<string, object> { ["type"] = "mepConnectivity" };
        if (!string.IsNullOrWhiteSpace(domain)) rule["domains"] = new[] { domain };
        return new BimModelChecker.Models.CheckDefinition
        {
            id = id,
            groupId = group,
            name = name,
            description = "Проверяет открытые физические соединители. Штатные окончания сети требуют подтверждения проектировщиком.",
            enabled = true,
            required = false,
            severity = "Warning",
            automation = "automatic",
            target = new Dictionary<string, object>
            {
                ["scope"] = "Document",
                ["categories"] = categories.ToArray()
            },
            rule = rule,
            failureMessage = "Открытый физический соединитель требует проверки проектировщиком."
        };
    }

    /// <summary>
    /// This check is required and has Error severity. A non-null allowed list is copied into
    /// allowedSystemClassifications, and an empty list still adds an empty array.
    /// </summary>
    private static BimModelChecker.Models.CheckDefinition BuildMepSystemCheck(string id, string group, string name, IEnumerable<string> categories, string domain, IEnumerable<string>? allowed = null)
    {
        var rule = new Dictionary<string, object>
        {
            ["type"] = "systemAssigned",
            ["domains"] = new[] { domain }
        };
        if (allowed != null) rule["allowedSystemClassifications"] = allowed.ToArray();
        return new BimModelChecker.Models.CheckDefinition
        {
            id = id,
            groupId = group,
            name = name,
            description = "Проверяет фактическую принадлежность системе Revit. Название или тип системы в текстовом параметре не является доказательством.",
            enabled = true,
            required = true,
            severity = "Error",
            automation = "automatic",
            target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
            rule = rule,
            failureMessage = "Не подтверждено включение элемента в требуемую реальную систему Revit."
        };
    }

    /// <summary>
    /// Generic models are added only to the in-place and location checks. The level check uses only
    /// the piping categories.
    /// </summary>
    private IList<BimModelChecker.Models.CheckDefinition> BuildFireProtectionChecks()
    {
        string[] pipeCategories = { "OST_PipeCurves", "OST_PipeFitting", "OST_PipeAccessory", "OST_Sprinklers", "OST_MechanicalEquipment" };
        var modelCategories = pipeCategories.Concat(new[] { "OST_GenericModel" }).ToArray();

        // The water-supply diameter and equipment builders are reused, then their id, group, name
        // and description are overwritten to give fire protection ids.
        var pipeDiameter = BuildVkDiameterCheck();
        pipeDiameter.id = "PT-PIPE-001";
        pipeDiameter.groupId = "PT-G03_PIPES";
        pipeDiameter.name = "Диаметры труб пожаротушения заданы";
        pipeDiameter.description = "Проверяет положительный диаметр труб пожаротушения.";

        var equipment = BuildVkEquipmentParametersCheck(new[] { "OST_Sprinklers", "OST_MechanicalEquipment", "OST_PipeAccessory" });
        equipment.id = "PT-EQP-001";
        equipment.groupId = "PT-G04_EQUIPMENT";
        equipment.name = "Параметры оросителей, оборудования и арматуры ПТ";
        equipment.description = "Проверяет марку, наименование, код классификатора и уровень оросителей, оборудования и арматуры пожаротушения.";

        // These ids must match those in GetFireProtectionStageSpecs, because specs refer to checks
        // only by id.
        return new List<BimModelChecker.Models.CheckDefinition>
        {
            BuildWarningCheck("PT-HLT-001", "Предупреждения Revit о пожаротушении"),
            BuildInPlaceCheck("PT-HLT-002", "Модели в контексте ПТ", modelCategories),
            BuildCadImportCheck("PT-HLT-003"),
            BuildPinnedElementsCheck("PT-HLT-004"),
            BuildUnplacedViewsCheck("PT-HLT-005"),
            BuildGridsAndLinksPinnedCheck("PT-HLT-006"),
            BuildLevelAssignedCheck("PT-LVL-001", pipeCategories),
            BuildOutsideDistanceCheck("PT-LOC-001", modelCategories),
            pipeDiameter,
            equipment,
            BuildMepSystemCheck("PT-SYS-001", "PT-G05_SYSTEMS", "Фактическая система пожаротушения Revit", pipeCategories, "Piping",
                new[] { "FireProtectWet", "FireProtectDry", "FireProtectPreaction", "FireProtectOther" }),
            BuildConnectivityCheck("PT-SYS-002", "PT-G05_SYSTEMS", "Открытые физические соединители ПТ", pipeCategories, "Piping")
        };
    }

    private static IList<CheckGroupSpec> GetFireProtectionStageSpecs()
    {
        return new List<CheckGroupSpec>
        {
            SpecGroup("Здоровье модели (обязательный блок)",
                SimpleSpec("PT-HLT-001", "Предупреждения Revit"),
                SimpleSpec("PT-HLT-002", "Модели в контексте ПТ"),
                SimpleSpec("PT-HLT-003", "CAD-импорты"),
                SimpleSpec("PT-HLT-004", "Закреплённые элементы"),
                SimpleSpec("PT-HLT-005", "Виды не на листах"),
                SimpleSpec("PT-HLT-006", "Оси и связи закреплены")),
            SpecGroup("Уровни и расположение",
                SimpleSpec("PT-LVL-001", "Элементам назначен уровень"),
                SimpleSpec("PT-LOC-001", "Удалённость от внутреннего начала координат")),
            SpecGroup("Трубы пожаротушения",
                SimpleSpec("PT-PIPE-001", "Диаметры труб пожаротушения заданы", "Положительный диаметр у труб пожаротушения.")),
            SpecGroup("Оросители, оборудование и арматура",
                SimpleSpec("PT-EQP-001", "Параметры оросителей, оборудования и арматуры ПТ", "Марка, наименование, код классификатора и уровень.")),
            SpecGroup("Системы пожаротушения",
                SimpleSpec("PT-SYS-001", "Фактическая система пожаротушения Revit", "FireProtectWet, FireProtectDry, FireProtectPreaction или FireProtectOther."),
                SimpleSpec("PT-SYS-002", "Открытые физические соединители ПТ")),
            SpecGroup("Параметры EIR",
                SimpleSpec("AR-EIR-001", "Проверка параметров по EIR"),
                SimpleSpec("AR-EIR-002", "Пользовательские параметры"))
        };
    }

    /// <summary>
    /// The params array becomes a mutable list, so GetStageSpecs can later remove or add specs in
    /// the group.
    /// </summary>
    private static CheckGroupSpec SpecGroup(string title, params CheckSpec[] checks) => new()
    {
        Title = title,
        ReportTitle = title,
        Checks = checks.ToList()
    };

    /// <summary>
    /// The report hint keeps the raw description, which may be null. Blank or missing descriptions
    /// give an empty DescriptionLines array instead of a blank line.
    /// </summary>
    private static CheckSpec SimpleSpec(string id, string name, string? description = null) => new()
    {
        Id = id,
        Title = name,
        ReportTitle = name,
        ShortName = name,
        ReportHint = description,
        DescriptionLines = string.IsNullOrWhiteSpace(description) ? Array.Empty<string>() : new[] { description }
    };
    /// <summary>
    /// Returns false when either matrix is null. Otherwise both matrices and both mappings are
    /// turned into normalized serialized snapshots and compared as strings.
    /// </summary>
    private bool EirSetsAreEquivalent(
        BimModelChecker.Models.CorporateEirMatrix matrix,
        IEnumerable<BimModelChecker.Models.CorporateEirMappingRow> mapping,
        BimModelChecker.Models.CorporateEirMatrix custom,
        IEnumerable<BimModelChecker.Models.CorporateEirMappingRow> customMapping)
    {
        if (matrix == null || custom == null) return false;
        // Trims and upper-cases text and treats null as empty, so " Fire rating" and "FIRE RATING"
        // compare equal.
        Func<string?, string> key = value => (value ?? "").Trim().ToUpperInvariant();
        // Each list is sorted after normalizing, so item order does not matter. Pairs are joined
        // with a NUL separator, so a name and group cannot run together into a different pair.
        // Only required requirements count, with duplicates removed.
        Func<BimModelChecker.Models.CorporateEirMatrix, string> matrixSnapshot = value => BimModelChecker.Services.EirEditingSession.Serialize(new
        {
            section = key(value.sectionCode),
            categories = value.categories.Select(key).OrderBy(x => x).ToArray(),
            attributes = value.attributes.Select(a => key(a.attributeName) + "\0" + key(a.parameterGroup)).OrderBy(x => x).ToArray(),
            requirements = value.requirements.Where(r => r.required).Select(r => key(r.categoryName) + "\0" + key(r.attributeName)).Distinct().OrderBy(x => x).ToArray()
        });
        // Each mapping is resolved against its own matrix's section code, and the resulting
        // attribute-to-parameter pairs are normalized and sorted the same way.
        Func<IEnumerable<BimModelChecker.Models.CorporateEirMappingRow>, string, string> mappingSnapshot = (rows, section) =>
            BimModelChecker.Services.EirEditingSession.Serialize(_eirService.BuildAttributeParameterMap(rows, section, true).Select(p => key(p.Key) + "\0" + key(p.Value)).OrderBy(x => x).ToArray());
        // Both the matrix snapshots and the mapping snapshots must match. Equal matrices with
        // different parameter mappings still return false.
        return matrixSnapshot(matrix) == matrixSnapshot(custom)
            && mappingSnapshot(mapping, matrix.sectionCode) == mappingSnapshot(customMapping, custom.sectionCode);
    }

    private TextBlock? _selectedCount;
    private TextBlock? _selectionTotal;
    private TextBlock? _profileName;
    private TextBlock? _heroTitle;
    private ContentControl? _heroAside;
    private Border? _hero;
    private StackPanel? _selectionBody;
    private Grid? _selectionView;
    private ScrollViewer? _selectionScroll;
    private WrapPanel? _disciplinePanel;
    private Button? _setupTab;
    private Button? _reportTab;
    private Button? _runButton;
    private DateTime? _lastRunAt;
    private bool _isReportView;
    private bool _isRunning;
    private HashSet<string>? _lastSelectedRuleIds;
    private int _lastAvailableRuleCount;
    private bool _updatingGroupSelection;

    /// <summary>
    /// Chains to the parameterless constructor first, so its setup runs before the Revit handles
    /// are stored. A null application throws before any field is set.
    /// </summary>
    public CheckerWindow(UIApplication uiApplication) : this()
    {
        _uiApplication = uiApplication ?? throw new ArgumentNullException(nameof(uiApplication));
        // ActiveUIDocument is null in the Revit API when no document is active, so this field may
        // be null.
        _uiDocument = uiApplication.ActiveUIDocument;
        // Revit allows model access from a modeless window only through an external event raised
        // back into the API context. The event is created once here and kept for the window's
        // lifetime.
        _externalEvent = ExternalEvent.Create(_externalEventHandler);
        // The default checkset is loaded last, after the application, document and event are
        // assigned.
        TryLoadDefaultCheckset();
    }
}
