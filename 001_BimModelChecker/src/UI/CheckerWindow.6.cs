using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Microsoft.Win32;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        private CheckDefinition BuildOvEquipmentParametersCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "OV-EQP-001",
                groupId = "G04_EQUIPMENT",
                name = "Оборудование имеет тип/марку и привязку",
                description = "Проверяет обязательные параметры оборудования, клапанов, решёток и диффузоров.",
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
                    ["type"] = "allParametersNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Mark", ["aliases"] = new[] { "Марка" } },
                        new Dictionary<string, object> { ["name"] = "Name", ["aliases"] = new[] { "Наименование" } },
                        new Dictionary<string, object> { ["name"] = "Код классификатора", ["aliases"] = new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } },
                        new Dictionary<string, object> { ["name"] = "Level", ["aliases"] = new[] { "Уровень", "Опорный уровень" } }
                    }
                },
                failureMessage = "У оборудования ОВ не заполнены обязательные параметры."
            };
        }

        private CheckDefinition BuildOvSystemCheck(string id, string name, string groupId, IEnumerable<string> categories)
        {
            // The name argument is ignored; every OV system check gets the same fixed name.
            return BuildMepSystemCheck(id, groupId, "Реальная система элементов ОВ", categories, "Hvac");
        }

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
                        new Dictionary<string, object> { ["name"] = "Space", ["aliases"] = new[] { "Помещение", "Пространство", "Room" } },
                        new Dictionary<string, object> { ["name"] = "Расход", ["aliases"] = new[] { "Flow", "Air Flow", "ADSK_Расход воздуха" } },
                        new Dictionary<string, object> { ["name"] = "Отметка", ["aliases"] = new[] { "Elevation", "Высотная отметка" } }
                    }
                },
                failureMessage = "У воздухораспределителя не заполнены параметры помещения/расхода/отметки."
            };
        }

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

        private CheckDefinition BuildVkWarningCheck(string id, string name, string groupId)
        {
            // Reuses the generic warning check and only moves it into the VK group; its name still
            // follows the id prefix, not the name argument.
            var check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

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
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_PipeCurves" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "pipeSlopeAssigned",
                    ["targetSystemClassifications"] = new[] { "Sanitary" },
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Slope", ["aliases"] = new[] { "Уклон", "ВК_Уклон" } }
                    }
                },
                failureMessage = "У самотёчной трубы не задан уклон."
            };
        }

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
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document"
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте отметки выпусков, стояков и лежаков по спецификациям/видам контроля."
                },
                failureMessage = "Высотные отметки требуют ручной проверки."
            };
        }

        private CheckDefinition BuildVkDiameterCheck()
        {
            return new CheckDefinition
            {
                id = "VK-WAT-001",
                groupId = "G04_WATER_SUPPLY",
                name = "Диаметры труб заданы",
                description = "Проверяет, что у труб задан диаметр.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_PipeCurves" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "parameterGreaterThan",
                    ["name"] = "Diameter",
                    ["aliases"] = new[] { "Диаметр" },
                    ["value"] = 0
                },
                failureMessage = "У трубы не задан диаметр."
            };
        }

        private CheckDefinition BuildVkPipeSystemCheck(string id, string name, string groupId, IEnumerable<string> categories)
        {
            return BuildMepSystemCheck(id, groupId, name, categories, "Piping");
        }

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
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = categories.ToArray()
                },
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

        private CheckDefinition BuildVkConnectionWarningsCheck()
        {
            return BuildConnectivityCheck("VK-SYS-002", "G06_SYSTEM_CONNECTIVITY", "Открытые физические соединители ВК", new[] { "OST_PipeCurves", "OST_PipeFitting", "OST_PipeAccessory", "OST_PlumbingFixtures", "OST_MechanicalEquipment" }, "Piping");
        }

        /// <summary>
        /// The name parameter is ignored; the title is chosen by id prefix: "KR-" and "AR-" get
        /// their own wording, every other prefix gets the engineering wording about spaces.
        /// </summary>
        private CheckDefinition BuildWarningCheck(string id, string name) => new CheckDefinition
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
            rule = new Dictionary<string, object> { ["type"] = "warningCount", ["value"] = 0, ["filter"] = new Dictionary<string, object> { ["failureDefinitions"] = StableWarningDefinitions(id) } },
            failureMessage = "Найдены предупреждения Revit по заданному фильтру: {count}."
        };

        private CheckDefinition BuildInPlaceCheck(string id, string name, IEnumerable<string> categories) => new CheckDefinition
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

        private CheckDefinition BuildCadImportCheck(string id) => new CheckDefinition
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

        /// <summary>
        /// These overloads reuse the parameterless builders and only replace the id, so the rest of
        /// the definition stays shared across disciplines.
        /// </summary>
        private CheckDefinition BuildPinnedElementsCheck(string id)
        {
            var check = BuildPinnedElementsCheck();
            check.id = id;
            return check;
        }

        private CheckDefinition BuildUnplacedViewsCheck(string id)
        {
            var check = BuildUnplacedViewsCheck();
            check.id = id;
            return check;
        }

        private CheckDefinition BuildGridsAndLinksPinnedCheck(string id)
        {
            var check = BuildGridsAndLinksPinnedCheck();
            check.id = id;
            return check;
        }

        private CheckDefinition BuildLevelAssignedCheck(string id, IEnumerable<string> categories) => new CheckDefinition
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

        private CheckDefinition BuildLevelNameCheck(string id, IEnumerable<string> categories) => new CheckDefinition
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

        private CheckDefinition BuildOutsideDistanceCheck(string id, IEnumerable<string> categories) => new CheckDefinition
        {
            id = id,
            groupId = "G02_LEVELS_COORDINATES",
            name = "Удалённость от внутреннего начала координат",
            description = "Проверяет удалённость габаритов элемента от внутреннего начала координат Revit. Граница здания и общие координаты проекта не определяются.",
            enabled = true,
            required = true,
            severity = "Error",
            automation = "automatic",
            target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
            rule = new Dictionary<string, object> { ["type"] = "boundingBoxDistanceFromProjectOrigin", ["valueMeters"] = _modelHealthSettings.OutsideBuildingMaxDistanceMeters },
            failureMessage = "Элемент превышает допустимое удаление от внутреннего начала координат Revit."
        };

        private CheckDefinition BuildKrMaterialAssignedCheck(IEnumerable<string> categories) => new CheckDefinition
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

        private CheckDefinition BuildKrTypeLibraryManualCheck() => new CheckDefinition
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

        /// <summary>
        /// Rebuilds the two EIR checks from the current settings. throwOnError is not consulted
        /// here: load errors are always swallowed.
        /// </summary>
        private void ApplyEirSettings(bool throwOnError)
        {
            // Existing EIR checks are removed and the duplicate flag reset before the null check,
            // so a missing checkset still leaves no stale EIR state behind.
            RemoveEirCheck();
            _customEirDuplicatesBase = false;
            if (_checkset == null)
            {
                return;
            }

            CorporateEirMatrix matrix = null;
            CorporateEirMatrix customMatrix = null;
            IList<CorporateEirMappingRow> mapping = null;
            IList<CorporateEirMappingRow> customMapping = null;

            // Any failure while loading the base matrix or mapping is swallowed; matrix and
            // mapping stay null (or partly set) and the EIR check is still added below with
            // whatever matrix was obtained.
            try
            {
                matrix = _eirService.LoadMatrix(_eirSettings.MatrixPath);
                mapping = _eirService.LoadMapping(_eirSettings.MappingPath);
                // When the matrix fails to load or has no section code, the attribute map is built
                // for the "АР" section.
                var sectionCode = matrix?.sectionCode ?? "АР";
                foreach (var pair in _eirService.BuildAttributeParameterMap(mapping, sectionCode))
                {
                    // Keys already present as rows of the loaded parameter profile are skipped, so
                    // the profile stays authoritative over the EIR mapping for those labels.
                    if (_parameterProfile?.Rows.Any(row => string.Equals(row.Key, pair.Key, StringComparison.OrdinalIgnoreCase)) == true)
                    {
                        continue;
                    }

                    // Only fills a key that is missing or still maps to itself, as
                    // InitializeParameterMappings seeds it; a label the user has already remapped
                    // to another parameter is not overwritten by the EIR mapping.
                    if (!_parameterMappings.ContainsKey(pair.Key) || string.Equals(_parameterMappings[pair.Key], pair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        _parameterMappings[pair.Key] = pair.Value;
                    }
                }
            }
            catch
            {
            }

            // Custom requirements load independently of the base set, so a broken base file does
            // not stop the custom check, and a broken custom file is likewise swallowed.
            try
            {
                customMatrix = _eirService.LoadMatrix(_eirSettings.CustomRequirementsPath);
                customMapping = _eirService.LoadMapping(_eirSettings.CustomMappingPath);
                // The duplicate flag is computed only when both base files loaded; otherwise it
                // stays false from the reset at the top.
                if (matrix != null && mapping != null)
                {
                    _customEirDuplicatesBase = EirSetsAreEquivalent(matrix, mapping, customMatrix, customMapping);
                }
            }
            catch
            {
            }

            // Both EIR checks are appended every call, even when loading failed and the matrices
            // are null; RemoveEirCheck at the top keeps repeated calls from stacking duplicates.
            _checkset.checks.Add(_eirService.BuildEirCheckDefinition(_eirSettings, matrix));
            var customCheck = _eirService.BuildCustomCheckDefinition(_eirSettings, customMatrix);
            // The custom mapping path is written into the rule after building, so the custom check
            // carries it regardless of how BuildCustomCheckDefinition fills the rule.
            customCheck.rule["mappingPath"] = _eirSettings.CustomMappingPath;
            _checkset.checks.Add(customCheck);

            // Reconciling after the EIR checks are added lets the profile pick up parameter labels
            // the new checks introduce.
            if (_parameterProfile != null)
            {
                ReconcileParameterProfile();
            }
        }

        private void RemoveEirCheck()
        {
            if (_checkset?.checks == null)
            {
                return;
            }

            // Removes by the two fixed ids, case-insensitively; these must match the ids produced
            // by the EIR service builders or old checks would accumulate.
            _checkset.checks.RemoveAll(c =>
                string.Equals(c.id, "AR-EIR-001", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(c.id, "AR-EIR-002", StringComparison.OrdinalIgnoreCase));
        }

        private static string GetEirSettingsPath()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MiriRixChecker");
            return Path.Combine(folder, "eir-settings.json");
        }

        private void ExportCsv(object sender, RoutedEventArgs e)
        {
            // Export is a no-op with no result rows, so no empty report file is ever created.
            if (_rows.Count == 0)
            {
                return;
            }

            var dialog = new SaveFileDialog { Title = "Сохранить отчёт CSV", Filter = "CSV files (*.csv)|*.csv", FileName = BuildDefaultReportName("csv") };
            // Cancelling the dialog leaves the status text unchanged and writes nothing.
            if (dialog.ShowDialog(this) == true)
            {
                _csvExporter.Export(dialog.FileName, _rows);
                _status.Text = "CSV-отчёт сохранён: " + dialog.FileName;
            }
        }

        private void ExportJson(object sender, RoutedEventArgs e)
        {
            if (_rows.Count == 0)
            {
                return;
            }

            var dialog = new SaveFileDialog { Title = "Сохранить отчёт JSON", Filter = "JSON files (*.json)|*.json", FileName = BuildDefaultReportName("json") };
            if (dialog.ShowDialog(this) == true)
            {
                var document = _jsonService.ToJson(_rows.ToList());
                // UTF8Encoding(true) writes a byte-order mark, which helps tools detect UTF-8 for
                // the Cyrillic text.
                File.WriteAllText(dialog.FileName, document, new System.Text.UTF8Encoding(true));
                _status.Text = "JSON-отчёт сохранён: " + dialog.FileName;
            }
        }

        private string BuildDefaultReportName(string extension)
        {
            var title = _uiDocument?.Document?.Title ?? "RevitModel";
            // Every character invalid in file names is replaced by "_", so the document title can
            // be used as a file name; a missing document gives "RevitModel".
            foreach (var value in Path.GetInvalidFileNameChars())
            {
                title = title.Replace(value, '_');
            }

            // Minutes resolution: two exports in the same minute propose the same default name.
            return title + "_model-check_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + "." + extension;
        }

        private string BuildWindowTitle()
        {
            // Any unrecognised or null discipline code falls back to "АР".
            var disciplineShort = string.Equals(_selectedDiscipline, "KR", StringComparison.OrdinalIgnoreCase) ? "КР"
                : string.Equals(_selectedDiscipline, "VK", StringComparison.OrdinalIgnoreCase) ? "ВК"
                : string.Equals(_selectedDiscipline, "PT", StringComparison.OrdinalIgnoreCase) ? "ПТ"
                : string.Equals(_selectedDiscipline, "OV", StringComparison.OrdinalIgnoreCase) ? "ОВ"
                : string.Equals(_selectedDiscipline, "EOM", StringComparison.OrdinalIgnoreCase) ? "ЭОМ"
                : string.Equals(_selectedDiscipline, "SS", StringComparison.OrdinalIgnoreCase) ? "СС"
                : string.Equals(_selectedDiscipline, "TX", StringComparison.OrdinalIgnoreCase) ? "ТХ"
                : "АР";

            return "[" + disciplineShort + "] Самоконтроль модели перед координацией";
        }

        /// <summary>
        /// Resets to an identity map: each parameter label found in the checkset maps to itself,
        /// and the profile is dropped until LoadParameterMappings runs.
        /// </summary>
        private void InitializeParameterMappings()
        {
            _parameterProfile = null;
            _parameterMappings.Clear();
            foreach (var label in ExtractParameterDisplayNames(_checkset))
            {
                // The same label can appear in several checks; the first occurrence wins and later
                // ones are ignored.
                if (!_parameterMappings.ContainsKey(label))
                {
                    _parameterMappings[label] = label;
                }
            }
        }

        /// <summary>
        /// Without a checkset path there is no file to read, so the profile is reconciled from the
        /// in-memory mappings alone.
        /// </summary>
        private void LoadParameterMappings()
        {
            var path = GetParameterMappingPath();
            _parameterProfile = string.IsNullOrWhiteSpace(path)
                ? _parameterProfileService.Reconcile(null, _parameterMappings)
                : _parameterProfileService.Load(path, _parameterMappings);
            ApplyParameterProfile();
        }

        /// <summary>
        /// Nothing is saved for an unsaved checkset. The profile is reconciled first so the file
        /// reflects the checks currently loaded.
        /// </summary>
        private void SaveParameterMappings()
        {
            var path = GetParameterMappingPath();
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            ReconcileParameterProfile();
            _parameterProfileService.Save(path, _parameterProfile);
        }

        /// <summary>
        /// The mapping file sits beside the checkset, e.g. "ar.json" gives
        /// "ar.json.parameter-map.json"; null means no persistent location.
        /// </summary>
        private string GetParameterMappingPath()
        {
            if (!string.IsNullOrWhiteSpace(_checksetPath))
            {
                return _checksetPath + ".parameter-map.json";
            }

            return null;
        }

        private CheckDefinition FindCheck(string id)
        {
            return _checkset?.checks?.FirstOrDefault(c =>
                string.Equals(c.id, id, StringComparison.OrdinalIgnoreCase));
        }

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
        /// Yields the rule's own parameter label, then the label of each dictionary in its
        /// "parameters" list. Non-dictionary items are skipped, and only one nesting level is read.
        /// </summary>
        private static IEnumerable<string> ExtractParameterDisplayNames(Dictionary<string, object> rule)
        {
            if (rule == null)
            {
                yield break;
            }

            var primary = GetParameterDisplayName(rule);
            if (!string.IsNullOrWhiteSpace(primary))
            {
                yield return primary;
            }

            var nestedRules = GetDictionaryObject(rule, "parameters") as System.Collections.IEnumerable;
            // A string is itself IEnumerable of chars, so it is excluded here to avoid iterating
            // characters as rules.
            if (nestedRules == null || nestedRules is string)
            {
                yield break;
            }

            foreach (var item in nestedRules)
            {
                if (!(item is Dictionary<string, object> nested))
                {
                    continue;
                }

                var nestedName = GetParameterDisplayName(nested);
                if (!string.IsNullOrWhiteSpace(nestedName))
                {
                    yield return nestedName;
                }
            }
        }

        /// <summary>
        /// Lookup order is "Наименование", then "name", then "parameter"; the first non-blank value
        /// wins, and the last may return null or blank.
        /// </summary>
        private static string GetParameterDisplayName(Dictionary<string, object> source)
        {
            var value = GetDictionaryValue(source, "Наименование");
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            value = GetDictionaryValue(source, "name");
            if (!string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            return GetDictionaryValue(source, "parameter");
        }
    }
}
