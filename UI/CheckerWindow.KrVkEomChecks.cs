/*
 * Assembles the model-check catalogue for the KR, VK, EOM and SS disciplines as CheckDefinition
 * records, together with three architectural checks for walls, stairs and ramps, as part of
 * CheckerWindow. Each discipline method declares its category-name arrays first and then returns a
 * list whose order follows the calls in its initializer. Shared builders receive a discipline id
 * prefix and a category array, while the discipline-specific builders in this file fill in the
 * record inline. Every record is data only: target and rule are string-keyed dictionaries, so the
 * compiler checks neither their key names nor their rule-type strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BimModelChecker.Models;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Builds the automatic error-level check AR-GEO-003 for wall base and top constraints. The
        /// caller's categories are copied with ToArray when the record is built, so later changes
        /// to the caller's sequence do not reach the stored target. A null sequence makes ToArray
        /// throw ArgumentNullException.
        /// </summary>
        private CheckDefinition BuildArWallLevelBindingsCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "AR-GEO-003",
                groupId = "AR-G05_GEOMETRY",
                name = "Основание и верх стен заполнены",
                description = "Проверяет базовую и верхнюю привязку стен.",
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
                        new Dictionary<string, object>
                        {
                            // Each parameter entry pairs a primary English parameter name with an
                            // aliases array of Russian alternatives. The "name" and "aliases" keys
                            // take the same shape in every parameter list in this file, so a new
                            // entry should follow it exactly.
                            ["name"] = "Base Constraint",
                            ["aliases"] = new[] { "Базовая зависимость", "Основание", "Базовый уровень" }
                        },
                        new Dictionary<string, object>
                        {
                            ["name"] = "Top Constraint",
                            ["aliases"] = new[] { "Верхняя зависимость", "Верх", "Верхний уровень" }
                        }
                    }
                },
                failureMessage = "У стены не заполнена базовая или верхняя привязка."
            };
        }

        /// <summary>
        /// Delegates to BuildManualCheck, so AR-GEO-004 comes out optional, severity Warning,
        /// automation "manual" and with no category list. The fifth argument becomes the rule's
        /// expectedResult text and the sixth becomes the failure message.
        /// </summary>
        private CheckDefinition BuildArWallAttachmentManualCheck()
        {
            return BuildManualCheck(
                "AR-GEO-004",
                "AR-G05_GEOMETRY",
                "Привязать к верху отключено по регламенту",
                "Полуавтоматический контроль параметра привязки стен к верху.",
                "Проверьте стены/перегородки: параметр «Привязать к верху» должен использоваться только там, где это разрешено правилами разделения.",
                "Привязка стен к верху требует ручной проверки.");
        }

        /// <summary>
        /// Unlike the wall check, this rule dictionary holds only the "allRequirements" type and no
        /// parameter list. The mark, type and level named in the failure message are therefore not
        /// spelled out in this record.
        /// </summary>
        private CheckDefinition BuildArStairRampRequirementsCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "AR-GEO-006",
                groupId = "AR-G05_GEOMETRY",
                name = "Лестницы/пандусы имеют марку, тип и уровень",
                description = "Проверяет базовый набор данных у лестниц и пандусов.",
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
                    ["type"] = "allRequirements"
                },
                failureMessage = "У лестницы или пандуса не заполнены марка, тип или уровень."
            };
        }

        /// <summary>
        /// Shared factory for review-only checks. It fixes enabled = true, required = false,
        /// severity "Warning" and automation "manual". The target carries only the "Document"
        /// scope, and the rule is "manualReview" with the caller's expectedResult text. Arguments
        /// are stored as passed, with no validation, so a null or duplicate id reaches the record
        /// unchanged.
        /// </summary>
        private static CheckDefinition BuildManualCheck(
            string id,
            string groupId,
            string name,
            string description,
            string expectedResult,
            string failureMessage)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = groupId,
                name = name,
                description = description,
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document"
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = expectedResult
                },
                failureMessage = failureMessage
            };
        }

        /// <summary>
        /// Returns the 11 structural (KR) checks. The six HLT entries go through shared builders
        /// that receive only a "KR-" id, and in the case of the in-place check also a display name
        /// and categories. Nothing here enforces unique ids, so any entry added to this list needs
        /// an id that is not already taken.
        /// </summary>
        private IList<CheckDefinition> BuildKrChecks()
        {
            // Full KR category set, including OST_GenericModel. It goes to the in-place and
            // outside-distance checks.
            string[] categories = new[]
            {
                "OST_StructuralColumns",
                "OST_StructuralFraming",
                "OST_StructuralFoundation",
                "OST_Floors",
                "OST_Walls",
                "OST_Stairs",
                "OST_Ramps",
                "OST_GenericModel"
            };

            // The same list without OST_GenericModel: 7 categories used by the two level checks.
            string[] geometryCategories = new[]
            {
                "OST_StructuralColumns",
                "OST_StructuralFraming",
                "OST_StructuralFoundation",
                "OST_Floors",
                "OST_Walls",
                "OST_Stairs",
                "OST_Ramps"
            };

            // Narrows geometryCategories further by dropping stairs and ramps, which leaves 5
            // categories for the material check.
            string[] materialCategories = new[]
            {
                "OST_StructuralColumns",
                "OST_StructuralFraming",
                "OST_StructuralFoundation",
                "OST_Floors",
                "OST_Walls"
            };

            // The order written here is the order of the returned list. The KR warning check uses
            // BuildWarningCheck with two arguments, whereas VK, EOM and SS call their own warning
            // builders with the extra group id "G01_MODEL_HEALTH".
            return new List<CheckDefinition>
            {
                BuildWarningCheck("KR-HLT-001", "Критичные предупреждения Revit отсутствуют"),
                BuildInPlaceCheck("KR-HLT-002", "Модели в контексте КР", categories),
                BuildCadImportCheck("KR-HLT-003"),
                BuildPinnedElementsCheck("KR-HLT-004"),
                BuildUnplacedViewsCheck("KR-HLT-005"),
                BuildGridsAndLinksPinnedCheck("KR-HLT-006"),
                BuildLevelAssignedCheck("KR-LVL-001", geometryCategories),
                BuildLevelNameCheck("KR-LVL-002", geometryCategories),
                BuildOutsideDistanceCheck("KR-LOC-001", categories),
                BuildKrMaterialAssignedCheck(materialCategories),
                BuildKrTypeLibraryManualCheck()
            };
        }

        /// <summary>
        /// Returns the 14 plumbing (VK) checks. The three arrays follow the same nesting pattern as
        /// KR: the full list, the full list minus OST_GenericModel, and a smaller equipment subset.
        /// </summary>
        private IList<CheckDefinition> BuildVkChecks()
        {
            string[] categories = new[]
            {
                "OST_PipeCurves",
                "OST_PipeFitting",
                "OST_PipeAccessory",
                "OST_PlumbingFixtures",
                "OST_MechanicalEquipment",
                "OST_GenericModel"
            };

            // The same as categories without OST_GenericModel. It is passed to both the level
            // check and the pipe-system check VK-SYS-001.
            string[] geometryCategories = new[]
            {
                "OST_PipeCurves",
                "OST_PipeFitting",
                "OST_PipeAccessory",
                "OST_PlumbingFixtures",
                "OST_MechanicalEquipment"
            };

            // The three categories whose elements get the equipment-parameter check: fixtures,
            // mechanical equipment and pipe accessories.
            string[] equipmentCategories = new[]
            {
                "OST_PlumbingFixtures",
                "OST_MechanicalEquipment",
                "OST_PipeAccessory"
            };

            // BuildInPlaceCheck and BuildOutsideDistanceCheck get the wider category list, and the
            // level and system checks get geometryCategories. The slope, elevation, diameter and
            // connection-warning builders take no arguments here.
            return new List<CheckDefinition>
            {
                BuildVkWarningCheck("VK-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("VK-HLT-002", "Модели в контексте ВК", categories),
                BuildCadImportCheck("VK-HLT-003"),
                BuildPinnedElementsCheck("VK-HLT-004"),
                BuildUnplacedViewsCheck("VK-HLT-005"),
                BuildGridsAndLinksPinnedCheck("VK-HLT-006"),
                BuildLevelAssignedCheck("VK-LVL-001", geometryCategories),
                BuildOutsideDistanceCheck("VK-LOC-001", categories),
                BuildVkSlopeCheck(),
                BuildVkElevationManualCheck(),
                BuildVkDiameterCheck(),
                BuildVkEquipmentParametersCheck(equipmentCategories),
                BuildVkPipeSystemCheck("VK-SYS-001", "Реальная система трубопроводов и оборудования ВК", "G06_SYSTEM_CONNECTIVITY", geometryCategories),
                BuildVkConnectionWarningsCheck()
            };
        }

        /// <summary>
        /// Returns the 19 electrical (EOM) checks. Category scoping varies per entry: the wide
        /// list, the geometry list, the receiver list and one inline two-element array are all used
        /// below.
        /// </summary>
        private IList<CheckDefinition> BuildEomChecks()
        {
            // 9 categories, covering equipment, fixtures, lighting, trays, conduits and their
            // fittings, plus OST_GenericModel.
            string[] categories = new[]
            {
                "OST_ElectricalEquipment",
                "OST_ElectricalFixtures",
                "OST_LightingFixtures",
                "OST_LightingDevices",
                "OST_CableTray",
                "OST_CableTrayFitting",
                "OST_Conduit",
                "OST_ConduitFitting",
                "OST_GenericModel"
            };

            // The same as categories without OST_GenericModel: 8 entries for the level check.
            string[] geometryCategories = new[]
            {
                "OST_ElectricalEquipment",
                "OST_ElectricalFixtures",
                "OST_LightingFixtures",
                "OST_LightingDevices",
                "OST_CableTray",
                "OST_CableTrayFitting",
                "OST_Conduit",
                "OST_ConduitFitting"
            };

            // Receiver categories used by both the room-binding check and the circuit-label check.
            string[] receiverCategories = new[]
            {
                "OST_ElectricalFixtures",
                "OST_LightingFixtures",
                "OST_LightingDevices"
            };

            // The circuit-assigned check gets its own array without OST_LightingDevices, which
            // matches its description stating that lighting control devices are not covered.
            // Adding LightingDevices there would contradict that text. The panel, lighting,
            // fixture, tray, conduit, route and manual group builders take no arguments and use
            // fixed categories.
            return new List<CheckDefinition>
            {
                BuildEomWarningCheck("EOM-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("EOM-HLT-002", "Модели в контексте ЭОМ", categories),
                BuildCadImportCheck("EOM-HLT-003"),
                BuildPinnedElementsCheck("EOM-HLT-004"),
                BuildUnplacedViewsCheck("EOM-HLT-005"),
                BuildGridsAndLinksPinnedCheck("EOM-HLT-006"),
                BuildLevelAssignedCheck("EOM-LVL-001", geometryCategories),
                BuildEomRoomBindingCheck(receiverCategories),
                BuildOutsideDistanceCheck("EOM-LOC-001", categories),
                BuildEomPanelParametersCheck(),
                BuildEomPanelPlacementCheck(),
                BuildEomLightingParametersCheck(),
                BuildEomFixturesParametersCheck(),
                BuildEomCableTraySizeCheck(),
                BuildEomConduitSizeCheck(),
                BuildEomRouteBreakWarningsCheck(),
                BuildEomCircuitAssignedCheck(new[] { "OST_ElectricalFixtures", "OST_LightingFixtures" }),
                BuildEomCircuitLabelCheck(receiverCategories),
                BuildEomPanelGroupsManualCheck()
            };
        }

        /// <summary>
        /// Optional Warning-level check for EOM receivers. Its groupId is "G02_LEVELS_COORDINATES",
        /// which has no "EOM-" prefix, unlike the EOM-G03 to EOM-G06 groups used by the other
        /// EOM-specific checks in this file.
        /// </summary>
        private CheckDefinition BuildEomRoomBindingCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "EOM-ROOM-001",
                groupId = "G02_LEVELS_COORDINATES",
                name = "Привязка к помещению",
                description = "Проверяет, что приборы ЭОМ имеют помещение/зону, если это требуется регламентом.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = categories.ToArray()
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "anyParameterNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object>
                        {
                            // The rule type is "anyParameterNotEmpty", but only one parameter
                            // entry is listed. Its five aliases cover Russian names, prefixed ЭОМ_
                            // and ADSK_ variants, and "Space"/"Пространство".
                            ["name"] = "Room",
                            ["aliases"] = new[] { "Помещение", "ЭОМ_Помещение", "ADSK_Помещение", "Space", "Пространство" }
                        }
                    }
                },
                failureMessage = "У элемента ЭОМ не заполнено помещение/зона."
            };
        }

        /// <summary>
        /// Required Error check on OST_ElectricalEquipment only. It lists four parameter entries
        /// under "allParametersNotEmpty": mark, name, classifier code and level. The classifier
        /// entry's primary name is itself Russian, with ADSK_ and GGE_ prefixed aliases.
        /// </summary>
        private CheckDefinition BuildEomPanelParametersCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-EQP-001",
                groupId = "EOM-G03_EQUIPMENT",
                name = "Щиты и шкафы имеют обязательные параметры",
                description = "Проверяет марку, наименование, код классификатора и уровень у щитов/шкафов.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_ElectricalEquipment" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "allParametersNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Mark", ["aliases"] = new[] { "Марка", "Обозначение" } },
                        new Dictionary<string, object> { ["name"] = "Name", ["aliases"] = new[] { "Наименование" } },
                        new Dictionary<string, object> { ["name"] = "Код классификатора", ["aliases"] = new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } },
                        new Dictionary<string, object> { ["name"] = "Level", ["aliases"] = new[] { "Уровень", "Опорный уровень" } }
                    }
                },
                failureMessage = "У щита/шкафа не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// Uses the flat rule shape: "name", "aliases" and "value" sit directly in the rule
        /// dictionary instead of inside a parameters array. The threshold 0 is stored as a boxed
        /// int. The check is optional with severity Warning.
        /// </summary>
        private CheckDefinition BuildEomPanelPlacementCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-EQP-002",
                groupId = "EOM-G03_EQUIPMENT",
                name = "Щиты и шкафы размещены корректно",
                description = "Проверяет отметку/высоту установки щитов и шкафов, если параметр ведется.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_ElectricalEquipment" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "parameterGreaterThan",
                    ["name"] = "ЭОМ_ВысотаУстановки",
                    ["aliases"] = new[] { "Высота установки", "Отметка установки", "Elevation" },
                    ["value"] = 0
                },
                failureMessage = "У щита/шкафа не задана высота или отметка установки."
            };
        }

        /// <summary>
        /// Required Error check on OST_LightingFixtures with five entries. The power entry's
        /// aliases include "Apparent Load", and the name entry also accepts "Тип".
        /// </summary>
        private CheckDefinition BuildEomLightingParametersCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-LGT-001",
                groupId = "EOM-G04_LIGHTING_RECEIVERS",
                name = "Осветительные приборы имеют обязательные параметры",
                description = "Проверяет марку, наименование/тип, мощность, код классификатора и уровень.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_LightingFixtures" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "allParametersNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Mark", ["aliases"] = new[] { "Марка" } },
                        new Dictionary<string, object> { ["name"] = "Name", ["aliases"] = new[] { "Наименование", "Тип" } },
                        new Dictionary<string, object> { ["name"] = "Power", ["aliases"] = new[] { "Мощность", "ЭОМ_Мощность", "Apparent Load" } },
                        new Dictionary<string, object> { ["name"] = "Код классификатора", ["aliases"] = new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } },
                        new Dictionary<string, object> { ["name"] = "Level", ["aliases"] = new[] { "Уровень", "Опорный уровень" } }
                    }
                },
                failureMessage = "У осветительного прибора не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// Covers OST_ElectricalFixtures and OST_LightingDevices. The install-height entry reuses
        /// the name ЭОМ_ВысотаУстановки and the same three aliases as EOM-EQP-002. Here that
        /// parameter sits under "allParametersNotEmpty" and the check is a required Error, whereas
        /// EOM-EQP-002 uses "parameterGreaterThan" 0 and is an optional Warning.
        /// </summary>
        private CheckDefinition BuildEomFixturesParametersCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-FIX-001",
                groupId = "EOM-G04_LIGHTING_RECEIVERS",
                name = "Розетки, выключатели и датчики имеют обязательные параметры",
                description = "Проверяет марку/тип, высоту установки, код классификатора и уровень.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_ElectricalFixtures", "OST_LightingDevices" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "allParametersNotEmpty",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Mark", ["aliases"] = new[] { "Марка", "Тип" } },
                        new Dictionary<string, object> { ["name"] = "ЭОМ_ВысотаУстановки", ["aliases"] = new[] { "Высота установки", "Отметка установки", "Elevation" } },
                        new Dictionary<string, object> { ["name"] = "Код классификатора", ["aliases"] = new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } },
                        new Dictionary<string, object> { ["name"] = "Level", ["aliases"] = new[] { "Уровень", "Опорный уровень" } }
                    }
                },
                failureMessage = "У розетки/выключателя/датчика не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// The rule type is "allParametersGreaterThan" with width and height entries. Unlike the
        /// flat rule in EOM-EQP-002, none of the entries carries a "value" key. The target is
        /// OST_CableTray only, so cable tray fittings are not included.
        /// </summary>
        private CheckDefinition BuildEomCableTraySizeCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-TRAY-001",
                groupId = "EOM-G05_CABLE_ROUTES",
                name = "Лотки и короба имеют размер",
                description = "Проверяет ширину и высоту кабельных лотков/коробов.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_CableTray" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "allParametersGreaterThan",
                    ["parameters"] = new[]
                    {
                        new Dictionary<string, object> { ["name"] = "Width", ["aliases"] = new[] { "Ширина", "Cable Tray Width" } },
                        new Dictionary<string, object> { ["name"] = "Height", ["aliases"] = new[] { "Высота", "Cable Tray Height" } }
                    }
                },
                failureMessage = "У кабельного лотка/короба не задан размер."
            };
        }

        /// <summary>
        /// Passes four route categories, trays and conduits with their fittings, to
        /// BuildConnectivityCheck, with null as the final argument.
        /// </summary>
        private CheckDefinition BuildEomRouteBreakWarningsCheck()
        {
            return BuildConnectivityCheck(
                "EOM-TRAY-002",
                "EOM-G05_CABLE_ROUTES",
                "Открытые соединители трасс ЭОМ",
                new[] { "OST_CableTray", "OST_CableTrayFitting", "OST_Conduit", "OST_ConduitFitting" }
                , null);
        }

        /// <summary>
        /// The rule type is "systemAssigned" with a single "Electrical" domain. The categories come
        /// from BuildEomChecks as an inline two-element array, and ToArray stores a fresh copy of
        /// it.
        /// </summary>
        private CheckDefinition BuildEomCircuitAssignedCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "EOM-CIR-001",
                groupId = "EOM-G06_CIRCUITS",
                name = "Электроприёмники и светильники входят в цепь Revit",
                description = "Проверяет реальные ElectricalSystem, в которых электроприёмник или светильник является нагрузкой. Текст номера цепи не подтверждает подключение. Щиты и устройства управления LightingDevices не проверяются этим правилом.",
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
                    ["type"] = "systemAssigned",
                    ["domains"] = new[] { "Electrical" }
                },
                failureMessage = "Не подтверждено включение электроприёмника в реальную электрическую цепь Revit."
            };
        }

        /// <summary>
        /// Produces the same record shape that BuildManualCheck would for these values: optional,
        /// Warning, "manual", Document scope only and a "manualReview" rule. Building it inline
        /// means any later change to BuildManualCheck's fixed fields will not reach this check.
        /// </summary>
        private CheckDefinition BuildEomPanelGroupsManualCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-CIR-002",
                groupId = "EOM-G06_CIRCUITS",
                name = "У щитов есть отходящие линии/группы",
                description = "Полуавтоматический контроль групп и отходящих линий в щитах.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document"
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте ведомость щитов: у щитов должны быть назначены отходящие линии/группы, если раздел ведет цепи в модели."
                },
                failureMessage = "Группы щитов требуют ручной проверки."
            };
        }

        /// <summary>
        /// Returns the 16 low-current (SS) checks. It mirrors the EOM layout, with device
        /// categories taking the place of EOM receivers.
        /// </summary>
        private IList<CheckDefinition> BuildSsChecks()
        {
            // 12 categories, covering communication, data, fire alarm, security and nurse call
            // devices, electrical fixtures and equipment, trays and conduits with their fittings,
            // and OST_GenericModel.
            string[] categories = new[]
            {
                "OST_CommunicationDevices",
                "OST_DataDevices",
                "OST_FireAlarmDevices",
                "OST_SecurityDevices",
                "OST_NurseCallDevices",
                "OST_ElectricalFixtures",
                "OST_ElectricalEquipment",
                "OST_CableTray",
                "OST_CableTrayFitting",
                "OST_Conduit",
                "OST_ConduitFitting",
                "OST_GenericModel"
            };

            // Six device categories, including OST_ElectricalFixtures but not
            // OST_ElectricalEquipment. The room-binding, device-parameter and install-height
            // checks all share this one array.
            string[] deviceCategories = new[]
            {
                "OST_CommunicationDevices",
                "OST_DataDevices",
                "OST_FireAlarmDevices",
                "OST_SecurityDevices",
                "OST_NurseCallDevices",
                "OST_ElectricalFixtures"
            };

            // The same as categories minus OST_GenericModel: 11 entries for the level check.
            string[] geometryCategories = new[]
            {
                "OST_CommunicationDevices",
                "OST_DataDevices",
                "OST_FireAlarmDevices",
                "OST_SecurityDevices",
                "OST_NurseCallDevices",
                "OST_ElectricalFixtures",
                "OST_ElectricalEquipment",
                "OST_CableTray",
                "OST_CableTrayFitting",
                "OST_Conduit",
                "OST_ConduitFitting"
            };

            // The first six entries repeat the health-check pattern of the other disciplines with
            // the "SS-" prefix. The tray, conduit, route-break and both manual builders take no
            // arguments here.
            return new List<CheckDefinition>
            {
                BuildSsWarningCheck("SS-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("SS-HLT-002", "Модели в контексте СС", categories),
                BuildCadImportCheck("SS-HLT-003"),
                BuildPinnedElementsCheck("SS-HLT-004"),
                BuildUnplacedViewsCheck("SS-HLT-005"),
                BuildGridsAndLinksPinnedCheck("SS-HLT-006"),
                BuildLevelAssignedCheck("SS-LVL-001", geometryCategories),
                BuildSsRoomBindingCheck(deviceCategories),
                BuildOutsideDistanceCheck("SS-LOC-001", categories),
                BuildSsDeviceParametersCheck(deviceCategories),
                BuildSsInstallHeightCheck(deviceCategories),
                BuildSsPlacementManualCheck(),
                BuildSsCableTraySizeCheck(),
                BuildSsConduitSizeCheck(),
                BuildSsRouteBreakWarningsCheck(),
                BuildSsPenetrationsManualCheck()
            };
        }
    }
}
