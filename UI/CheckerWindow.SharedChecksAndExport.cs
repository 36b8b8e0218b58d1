/*
 * Builds fixed check definitions for the OV, VK and KR sections and the model-health group,
 * exports the current result rows to CSV or JSON, seeds the parameter-mapping table from the
 * checkset's rules, and composes the window title from the selected discipline. Each builder
 * returns a new CheckDefinition whose target and rule are loosely typed string-keyed dictionaries.
 * Several builders call a base builder and then overwrite only id or groupId. The export handlers
 * read _rows and write _status. InitializeParameterMappings reads _checkset, so it has to run
 * after _checkset is assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow
    {
        /// <summary>
        /// The rule lists three parameters, each with a primary name and alternative alias names.
        /// It is enabled but not required, so a failure is reported as a Warning.
        /// </summary>
        private CheckDefinition BuildOvAirTerminalParametersCheck()
        {
            return new CheckDefinition
            {
                id = "OV-EQP-003",
                groupId = "G04_EQUIPMENT",
                name = "Воздухораспределители имеют параметры контроля",
                description = "При включении проверки у каждого воздухораспределителя обязательны все три поля: помещение/пространство, расход и отметка. Включайте, если все три поля предусмотрены регламентом проекта.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_DuctTerminal" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "allParametersNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object>
                        {
                            // Each entry is a Dictionary<string, object>, which is the shape
                            // ExtractParameterDisplayNames matches when it collects "name" values
                            // for the mapping table.
                            ["name"] = "Space",
                            ["aliases"] = new[] { "Помещение", "Пространство", "Room" }
                        },
                        new Dictionary<string, object>
                        {
                            ["name"] = "Расход",
                            ["aliases"] = new[] { "Flow", "Air Flow", "ADSK_Расход воздуха" }
                        },
                        new Dictionary<string, object>
                        {
                            ["name"] = "Отметка",
                            ["aliases"] = new[] { "Elevation", "Высотная отметка" }
                        }
                    }
                },
                failureMessage = "У воздухораспределителя не заполнены параметры помещения/расхода/отметки."
            };
        }

        /// <summary>
        /// Uses a parameterGreaterThan rule with threshold 0, so an insulation element whose
        /// thickness parameter exists but equals zero is treated the same way as a missing
        /// thickness.
        /// </summary>
        private CheckDefinition BuildOvInsulationCheck()
        {
            return new CheckDefinition
            {
                id = "OV-INS-001",
                groupId = "G05_INSULATION",
                name = "Изоляция включена в расчёт габаритов",
                description = "Проверяет, что у объектов изоляции задана толщина.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_DuctInsulations" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "parameterGreaterThan",
                    ["name"] = "Thickness",
                    ["aliases"] = new[] { "Толщина", "Толщина изоляции", "Insulation Thickness" },
                    ["value"] = 0
                },
                failureMessage = "У изоляции не задана толщина."
            };
        }

        /// <summary>
        /// Reuses the shared warning-count definition, whose id-prefix logic and stable-warning
        /// filter still apply, and only moves it into the caller's group.
        /// </summary>
        private CheckDefinition BuildVkWarningCheck(string id, string name, string groupId)
        {
            var check = BuildWarningCheck(id, name);
            // This overwrites the G01_MODEL_HEALTH group that BuildWarningCheck assigns.
            check.groupId = groupId;
            return check;
        }

        /// <summary>
        /// Limited to pipe curves whose system classification is "Sanitary". It is required and
        /// reported as an Error, unlike the optional OV warnings.
        /// </summary>
        private CheckDefinition BuildVkSlopeCheck()
        {
            return new CheckDefinition
            {
                id = "VK-SAN-001",
                groupId = "G03_GRAVITY_SEWER",
                name = "Уклон задан для самотёчных труб",
                description = "Проверяет наличие и ненулевое значение уклона у самотёчных труб.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = new[] { "OST_PipeCurves" } },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "pipeSlopeAssigned",
                    ["targetSystemClassifications"] = new[] { "Sanitary" },
                    ["parameters"] = new[] { new Dictionary<string, object> { ["name"] = "Slope", ["aliases"] = new[] { "Уклон", "ВК_Уклон" } } }
                },
                failureMessage = "У самотёчной трубы не задан уклон."
            };
        }

        /// <summary>
        /// A manual check has no categories in its target. The rule carries only an expectedResult
        /// text for the reviewer instead of parameters to evaluate.
        /// </summary>
        private CheckDefinition BuildVkElevationManualCheck()
        {
            return new CheckDefinition
            {
                id = "VK-SAN-003",
                groupId = "G03_GRAVITY_SEWER",
                name = "Высотные отметки на выпуске/стояках корректны",
                description = "Проверка отметок и уровней стояков, выпусков и лежаков.",
                enabled = true,
                required = true,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте отметки выпусков, стояков и лежаков по спецификациям/видам контроля."
                },
                failureMessage = "Высотные отметки требуют ручной проверки."
            };
        }

        /// <summary>
        /// Delegates with the domain fixed to "Piping" and null as the last argument.
        /// </summary>
        private CheckDefinition BuildVkPipeSystemCheck(string id, string name, string groupId, IEnumerable<string> categories)
        {
            return BuildMepSystemCheck(id, groupId, name, categories, "Piping", null);
        }

        /// <summary>
        /// Calls ToArray on categories, so a null sequence throws ArgumentNullException here. The
        /// stored target holds an array rather than the caller's lazy sequence. All four listed
        /// parameters have aliases covering Russian and shared-parameter naming.
        /// </summary>
        private CheckDefinition BuildVkEquipmentParametersCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "VK-EQP-001",
                groupId = "G05_EQUIPMENT",
                name = "Оборудование имеет марку/наименование/код",
                description = "Проверяет обязательные параметры оборудования и арматуры.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "allParametersNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Mark", ["aliases"] = new[] { "Марка" } },
                        new Dictionary<string, object> { ["name"] = "Name", ["aliases"] = new[] { "Наименование" } },
                        new Dictionary<string, object> { ["name"] = "Код классификатора", ["aliases"] = new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } },
                        new Dictionary<string, object> { ["name"] = "Level", ["aliases"] = new[] { "Уровень", "Опорный уровень" } }
                    }
                },
                failureMessage = "У оборудования или арматуры не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// Covers five pipe-related categories in the "Piping" domain under the system-connectivity
        /// group.
        /// </summary>
        private CheckDefinition BuildVkConnectionWarningsCheck()
        {
            return BuildConnectivityCheck(
                "VK-SYS-002",
                "G06_SYSTEM_CONNECTIVITY",
                "Открытые физические соединители ВК",
                new[] { "OST_PipeCurves", "OST_PipeFitting", "OST_PipeAccessory", "OST_PlumbingFixtures", "OST_MechanicalEquipment" },
                "Piping");
        }

        /// <summary>
        /// The displayed name is chosen from the id prefix, compared case-insensitively. For
        /// example, "KR-GEN-001" gets the duplicates-and-intersections text, "ar-gen-001" also adds
        /// rooms, and any other prefix, such as "VK-", adds spaces. The failure-definition filter
        /// comes from StableWarningDefinitions for the same id, and the threshold value is 0.
        /// </summary>
        private CheckDefinition BuildWarningCheck(string id, string name)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = "G01_MODEL_HEALTH",
                name = id.StartsWith("KR-", StringComparison.OrdinalIgnoreCase)
                    ? "Предупреждения Revit: дубли и пересечения"
                    : id.StartsWith("AR-", StringComparison.OrdinalIgnoreCase)
                        ? "Предупреждения Revit: дубли, пересечения и помещения"
                    : "Предупреждения Revit: дубли, пересечения и пространства",
                description = "Проверяет конкретные виды предупреждений Revit по стабильным идентификаторам. Для АР включены незамкнутые и дублирующиеся помещения; для инженерных разделов — пространства.",
                enabled = true,
                required = true,
                severity = "Warning",
                automation = "semiAutomatic",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "warningCount",
                    ["value"] = 0,
                    ["filter"] = new Dictionary<string, object>
                    {
                        ["failureDefinitions"] = StableWarningDefinitions(id)
                    }
                },
                failureMessage = "Найдены предупреждения Revit по заданному фильтру: {count}."
            };
        }

        /// <summary>
        /// The categories become the rule's includeCategories list rather than target categories,
        /// so the target scope is the whole document.
        /// </summary>
        private CheckDefinition BuildInPlaceCheck(string id, string name, IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = "G01_MODEL_HEALTH",
                name = name,
                description = "Проверяет модели в контексте в рабочих категориях раздела.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object> { ["type"] = "inPlaceFamilyCount", ["includeCategories"] = categories.ToArray() },
                failureMessage = "Найдены модели в контексте: {count}."
            };
        }

        /// <summary>
        /// onlyNotLinked is set to true in the rule.
        /// </summary>
        private CheckDefinition BuildCadImportCheck(string id)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = "G01_MODEL_HEALTH",
                name = "CAD-импорты в модели",
                description = "Проверяет CAD-импорты в модели вместо связей.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object> { ["type"] = "cadImportCount", ["onlyNotLinked"] = true },
                failureMessage = "Найдены CAD-импорты в модели: {count}."
            };
        }

        /// <summary>
        /// Takes the parameterless definition and replaces only its id, so every other field stays
        /// as that overload builds it.
        /// </summary>
        private CheckDefinition BuildUnplacedViewsCheck(string id)
        {
            var check = BuildUnplacedViewsCheck();
            check.id = id;
            return check;
        }

        /// <summary>
        /// Same pattern as the unplaced-views overload: only the id differs from the parameterless
        /// definition.
        /// </summary>
        private CheckDefinition BuildGridsAndLinksPinnedCheck(string id)
        {
            var check = BuildGridsAndLinksPinnedCheck();
            check.id = id;
            return check;
        }

        /// <summary>
        /// Requires a level reference only. As the description states, it does not compare the
        /// level against the element's geometry or elevation.
        /// </summary>
        private CheckDefinition BuildLevelAssignedCheck(string id, IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = "G02_LEVELS_COORDINATES",
                name = "Элементам назначен уровень",
                description = "Проверяет наличие действующей ссылки на уровень. Соответствие этажу, геометрии и отметкам этой проверкой не подтверждается.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
                rule = new Dictionary<string, object> { ["type"] = "levelAssigned" },
                failureMessage = "У элемента не найден назначенный уровень."
            };
        }

        /// <summary>
        /// The rule value is the token "$forbiddenAuxiliaryLevelNameRegex" rather than a literal
        /// pattern. The check is optional and semiAutomatic.
        /// </summary>
        private CheckDefinition BuildLevelNameCheck(string id, IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = "G02_LEVELS_COORDINATES",
                name = "Элементы на вспомогательных уровнях",
                description = "Проверяет, что уровень не похож на временный, рабочий или копию.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "semiAutomatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
                rule = new Dictionary<string, object> { ["type"] = "levelNameDoesNotMatch", ["value"] = "$forbiddenAuxiliaryLevelNameRegex" },
                failureMessage = "Элемент расположен на вспомогательном уровне."
            };
        }

        /// <summary>
        /// The distance limit is read from _modelHealthSettings when the definition is built, so a
        /// later change to the settings needs the check to be rebuilt before it takes effect.
        /// </summary>
        private CheckDefinition BuildOutsideDistanceCheck(string id, IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = "G02_LEVELS_COORDINATES",
                name = "Удалённость от внутреннего начала координат",
                description = "Проверяет удалённость габаритов элемента от внутреннего начала координат Revit. Граница здания и общие координаты проекта не определяются.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = categories.ToArray()
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "boundingBoxDistanceFromProjectOrigin",
                    ["valueMeters"] = _modelHealthSettings.OutsideBuildingMaxDistanceMeters
                },
                failureMessage = "Элемент превышает допустимое удаление от внутреннего начала координат Revit."
            };
        }

        /// <summary>
        /// The group id carries a "KR-" prefix, unlike the shared G0x groups. The category list is
        /// copied with ToArray, so null categories throw here.
        /// </summary>
        private CheckDefinition BuildKrMaterialAssignedCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "KR-MAT-001",
                groupId = "KR-G04_MATERIALS",
                name = "Материалы назначены у несущих элементов",
                description = "Проверяет наличие конструктивного материала у колонн, балок, фундаментов, плит и стен.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
                rule = new Dictionary<string, object> { ["type"] = "materialAssigned" },
                failureMessage = "У несущего элемента не назначен материал."
            };
        }

        /// <summary>
        /// A manual review with a fixed expectedResult text. There is nothing to evaluate
        /// automatically, so it is Warning severity with an empty category target.
        /// </summary>
        private CheckDefinition BuildKrTypeLibraryManualCheck()
        {
            return new CheckDefinition
            {
                id = "KR-MAT-002",
                groupId = "KR-G04_MATERIALS",
                name = "Конструкции соответствуют библиотеке типов",
                description = "Проверка соответствия типов плит и стен корпоративной библиотеке.",
                enabled = true,
                required = true,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте, что типы плит и стен взяты из согласованной библиотеки типов КР."
                },
                failureMessage = "Тип конструкции требует сверки с библиотекой."
            };
        }

        /// <summary>
        /// Resolves to a per-user roaming application-data folder plus a fixed subfolder and file
        /// name. It only builds the path and does not create the folder or the file.
        /// </summary>
        private static string GetEirSettingsPath()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "MiriRixChecker"), "eir-settings.json");
        }

        private void ExportCsv(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no result rows the handler returns silently, without opening a dialog or
            // changing the status text.
            if (_rows.Count == 0)
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                Title = "Сохранить отчёт CSV",
                Filter = "CSV files (*.csv)|*.csv",
                FileName = BuildDefaultReportName("csv")
            };
            // ShowDialog returns a nullable bool. Comparing with true treats both cancel (false)
            // and null as "do nothing".
            if (dialog.ShowDialog(this) == true)
            {
                // The status text changes only after the exporter returns. If Export throws, the
                // exception propagates and the status keeps its previous text.
                _csvExporter.Export(dialog.FileName, _rows);
                _status.Text = "CSV-отчёт сохранён: " + dialog.FileName;
            }
        }


        private void ExportJson(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same empty guard as ExportCsv, so the JSON export is never offered for an empty
            // result set.
            if (_rows.Count == 0)
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                Title = "Сохранить отчёт JSON",
                Filter = "JSON files (*.json)|*.json",
                FileName = BuildDefaultReportName("json")
            };
            if (dialog.ShowDialog(this) == true)
            {
                // The rows are copied with ToList before serialising. UTF8Encoding(true) writes a
                // byte-order mark, and WriteAllText replaces any existing file at the chosen path.
                File.WriteAllText(dialog.FileName, _jsonService.ToJson(_rows.ToList()), new System.Text.UTF8Encoding(true));
                _status.Text = "JSON-отчёт сохранён: " + dialog.FileName;
            }
        }

        /// <summary>
        /// Builds the dialog's suggested file name from the document title and the local time to
        /// the minute. Two exports within the same minute therefore propose the same name.
        /// </summary>
        private string BuildDefaultReportName(string extension)
        {
            // Falls back to "RevitModel" when there is no UI document or no open document.
            var title = _uiDocument?.Document?.Title ?? "RevitModel";
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                // Each character that is invalid in a file name becomes '_'. For example, the
                // title "Tower:A" becomes "Tower_A", giving
                // "Tower_A_model-check_<yyyyMMdd_HHmm>.csv".
                title = title.Replace(invalid, '_');
            }

            return string.Format(
                "{0}_model-check_{1:yyyyMMdd_HHmm}.{2}",
                title,
                DateTime.Now,
                extension);
        }

        /// <summary>
        /// Resets state before refilling. The profile is dropped and every parameter name found in
        /// the checkset maps to itself, so a name is recorded once however many checks use it.
        /// </summary>
        private void InitializeParameterMappings()
        {
            _parameterProfile = null;
            _parameterMappings.Clear();
            foreach (var parameterName in ExtractParameterDisplayNames(_checkset))
            {
                // A name repeated across checks, such as a shared "Mark", would otherwise be
                // rewritten. The guard keeps the first entry, which here has the same identity
                // value anyway.
                if (!_parameterMappings.ContainsKey(parameterName))
                {
                    _parameterMappings[parameterName] = parameterName;
                }
            }
        }

        /// <summary>
        /// A lazy iterator: nothing is read until the caller enumerates it, and a null checkset or
        /// null checks list yields no names.
        /// </summary>
        private static IEnumerable<string> ExtractParameterDisplayNames(Checkset checkset)
        {
            if (checkset?.checks == null)
            {
                yield break;
            }

            foreach (var check in checkset.checks)
            {
                foreach (var name in ExtractParameterDisplayNames(check.rule))
                {
                    yield return name;
                }
            }
        }

        /// <summary>
        /// Yields the rule's own display name first, then one for each dictionary entry under
        /// "parameters". Aliases are never yielded. For example, the OV-EQP-003 rule yields
        /// "Space", "Расход" and "Отметка", and the OV-INS-001 rule yields "Thickness".
        /// </summary>
        private static IEnumerable<string> ExtractParameterDisplayNames(Dictionary<string, object> rule)
        {
            if (rule == null)
            {
                yield break;
            }

            // Single-parameter rules, such as parameterGreaterThan, keep their parameter name at
            // the top level of the rule.
            var parameterName = GetParameterDisplayName(rule);
            if (!string.IsNullOrWhiteSpace(parameterName))
            {
                yield return parameterName;
            }

            var parametersObject = GetDictionaryObject(rule, "parameters");
            var parameters = parametersObject as System.Collections.IEnumerable;
            // A string is itself IEnumerable of chars. Without this test, a "parameters" value
            // given as a plain string would be walked character by character.
            if (parametersObject is string || parameters == null)
            {
                yield break;
            }

            foreach (var item in parameters)
            {
                // Items that are not Dictionary<string, object> are skipped without error. The
                // same happens to entries whose display name is blank.
                if (item is Dictionary<string, object> parameter)
                {
                    var name = GetParameterDisplayName(parameter);
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        yield return name;
                    }
                }
            }
        }

        /// <summary>
        /// Lookup order is the "Наименование" key, then "name", then "parameter". The last lookup
        /// is returned as is, so the result can be blank, and callers filter that out.
        /// </summary>
        private static string GetParameterDisplayName(Dictionary<string, object> source)
        {
            var localized = GetDictionaryValue(source, "Наименование");
            if (!string.IsNullOrWhiteSpace(localized))
            {
                return localized;
            }

            var name = GetDictionaryValue(source, "name");
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            return GetDictionaryValue(source, "parameter");
        }

        /// <summary>
        /// Maps the discipline code, compared case-insensitively, to its Cyrillic section label.
        /// Any unmatched value, including null, falls through to "АР".
        /// </summary>
        private string BuildWindowTitle()
        {
            var section = string.Equals(_selectedDiscipline, "KR", StringComparison.OrdinalIgnoreCase)
                ? "КР"
                : string.Equals(_selectedDiscipline, "VK", StringComparison.OrdinalIgnoreCase)
                    ? "ВК"
                    : string.Equals(_selectedDiscipline, "PT", StringComparison.OrdinalIgnoreCase)
                        ? "ПТ"
                        : string.Equals(_selectedDiscipline, "OV", StringComparison.OrdinalIgnoreCase)
                            ? "ОВ"
                            : string.Equals(_selectedDiscipline, "EOM", StringComparison.OrdinalIgnoreCase)
                                ? "ЭОМ"
                                : string.Equals(_selectedDiscipline, "SS", StringComparison.OrdinalIgnoreCase)
                                    ? "СС"
                                    : string.Equals(_selectedDiscipline, "TX", StringComparison.OrdinalIgnoreCase)
                                        ? "ТХ"
                                        : "АР";
            // Only the bracketed section prefix changes between disciplines; the rest of the title
            // is fixed.
            return "[" + section + "] Самоконтроль модели перед координацией";
        }
    }
}
