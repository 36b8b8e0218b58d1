using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BimModelChecker.Models;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Doors only; the rule type names the FromRoom/ToRoom pair, so no parameter list is needed
        /// here.
        /// </summary>
        private CheckDefinition BuildArDoorRoomAssignmentCheck()
        {
            return new CheckDefinition
            {
                id = "AR-DOW-007",
                groupId = "AR-G04_DOORS_WINDOWS",
                name = "Из помещения / В помещение заполнены",
                description = "Проверяет заполнение FromRoom/ToRoom у дверей.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_Doors" }
                },
                rule = new Dictionary<string, object> { ["type"] = "fromRoomToRoomAssigned" },
                failureMessage = "У двери не заполнены Из помещения / В помещение."
            };
        }

        /// <summary>
        /// The categories are copied with ToArray at build time, so later changes to the caller's
        /// sequence do not reach the stored definition.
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
                        new Dictionary<string, object> { ["name"] = "Base Constraint", ["aliases"] = new[] { "Базовая зависимость", "Основание", "Базовый уровень" } },
                        new Dictionary<string, object> { ["name"] = "Top Constraint", ["aliases"] = new[] { "Верхняя зависимость", "Верх", "Верхний уровень" } }
                    }
                },
                failureMessage = "У стены не заполнена базовая или верхняя привязка."
            };
        }

        private CheckDefinition BuildArWallAttachmentManualCheck()
        {
            // The expected result is the fifth argument and the failure message the sixth; both
            // are strings, so swapping them compiles but shows the wrong text to the reviewer.
            return BuildManualCheck(
                "AR-GEO-004",
                "AR-G05_GEOMETRY",
                "Привязать к верху отключено по регламенту",
                "Полуавтоматический контроль параметра привязки стен к верху.",
                "Проверьте стены/перегородки: параметр «Привязать к верху» должен использоваться только там, где это разрешено правилами разделения.",
                "Привязка стен к верху требует ручной проверки.");
        }

        private CheckDefinition BuildArStairRampLevelCheck(IEnumerable<string> categories)
        {
            // The id is passed in here because the shared builder takes it as an argument;
            // changing it afterwards would leave the builder's other fields unchanged.
            CheckDefinition check = BuildLevelAssignedCheck("AR-GEO-005", categories);
            // BuildLevelAssignedCheck supplies the rule, target and severity; only the labels are
            // replaced, so the check still tests that a level is assigned and nothing about stair
            // or ramp geometry.
            check.groupId = "AR-G05_GEOMETRY";
            check.name = "Лестницам и пандусам назначен уровень";
            check.description = "Проверяет наличие назначенного уровня. Геометрия лестницы или пандуса и соответствие этажу не проверяются.";
            check.failureMessage = "У лестницы или пандуса не найден назначенный уровень.";
            return check;
        }

        /// <summary>
        /// "allRequirements" takes no parameter list; which fields it demands is decided by the
        /// rule type, and the failure message here names mark, type and level.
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
                rule = new Dictionary<string, object> { ["type"] = "allRequirements" },
                failureMessage = "У лестницы или пандуса не заполнены марка, тип или уровень."
            };
        }

        /// <summary>
        /// Every manual check is built the same way: not required, severity Warning, no categories
        /// in the target, and a "manualReview" rule that carries the text the reviewer should
        /// confirm.
        /// </summary>
        private static CheckDefinition BuildManualCheck(string id, string groupId, string name, string description, string expectedResult, string failureMessage)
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
        /// The list order is the order the structural checks are returned in; ids stay unique only
        /// while each builder call gets a distinct id string.
        /// </summary>
        private IList<CheckDefinition> BuildKrChecks()
        {
            // In-place, level and material lists are nested subsets: generic models are left out
            // of the level check, and stairs and ramps are left out of the material check.
            string[] inPlaceCategories = new[]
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
            string[] levelCategories = new[]
            {
                "OST_StructuralColumns",
                "OST_StructuralFraming",
                "OST_StructuralFoundation",
                "OST_Floors",
                "OST_Walls",
                "OST_Stairs",
                "OST_Ramps"
            };
            // Only load-bearing categories that carry a material are listed here.
            string[] materialCategories = new[]
            {
                "OST_StructuralColumns",
                "OST_StructuralFraming",
                "OST_StructuralFoundation",
                "OST_Floors",
                "OST_Walls"
            };

            return new List<CheckDefinition>
            {
                BuildWarningCheck("KR-HLT-001", "Критичные предупреждения Revit отсутствуют"),
                BuildInPlaceCheck("KR-HLT-002", "Модели в контексте КР", inPlaceCategories),
                BuildCadImportCheck("KR-HLT-003"),
                BuildPinnedElementsCheck("KR-HLT-004"),
                BuildUnplacedViewsCheck("KR-HLT-005"),
                BuildGridsAndLinksPinnedCheck("KR-HLT-006"),
                BuildLevelAssignedCheck("KR-LVL-001", levelCategories),
                BuildLevelNameCheck("KR-LVL-002", levelCategories),
                BuildOutsideDistanceCheck("KR-LOC-001", inPlaceCategories),
                BuildKrMaterialAssignedCheck(materialCategories),
                BuildKrTypeLibraryManualCheck()
            };
        }

        /// <summary>
        /// Plumbing checks use the same health and level builders as the structural set, with ids
        /// prefixed "VK-".
        /// </summary>
        private IList<CheckDefinition> BuildVkChecks()
        {
            string[] inPlaceCategories = new[]
            {
                "OST_PipeCurves",
                "OST_PipeFitting",
                "OST_PipeAccessory",
                "OST_PlumbingFixtures",
                "OST_MechanicalEquipment",
                "OST_GenericModel"
            };
            string[] levelCategories = new[]
            {
                "OST_PipeCurves",
                "OST_PipeFitting",
                "OST_PipeAccessory",
                "OST_PlumbingFixtures",
                "OST_MechanicalEquipment"
            };
            // Equipment parameters are checked on fixtures, mechanical equipment and accessories
            // only; pipes and fittings are not included.
            string[] equipmentCategories = new[]
            {
                "OST_PlumbingFixtures",
                "OST_MechanicalEquipment",
                "OST_PipeAccessory"
            };

            return new List<CheckDefinition>
            {
                BuildVkWarningCheck("VK-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("VK-HLT-002", "Модели в контексте ВК", inPlaceCategories),
                BuildCadImportCheck("VK-HLT-003"),
                BuildPinnedElementsCheck("VK-HLT-004"),
                BuildUnplacedViewsCheck("VK-HLT-005"),
                BuildGridsAndLinksPinnedCheck("VK-HLT-006"),
                BuildLevelAssignedCheck("VK-LVL-001", levelCategories),
                BuildOutsideDistanceCheck("VK-LOC-001", inPlaceCategories),
                BuildVkSlopeCheck(),
                BuildVkElevationManualCheck(),
                BuildVkDiameterCheck(),
                BuildVkEquipmentParametersCheck(equipmentCategories),
                BuildVkPipeSystemCheck("VK-SYS-001", "Реальная система трубопроводов и оборудования ВК", "G06_SYSTEM_CONNECTIVITY", levelCategories),
                BuildVkConnectionWarningsCheck()
            };
        }

        /// <summary>
        /// Fire protection has its own builder, and this method only passes its list through.
        /// </summary>
        private IList<CheckDefinition> BuildPtChecks()
        {
            return BuildFireProtectionChecks();
        }

        /// <summary>
        /// Room, circuit and label checks each get their own category list, narrower than the level
        /// list, because not every electrical category is placed in rooms or on circuits.
        /// </summary>
        private IList<CheckDefinition> BuildEomChecks()
        {
            string[] inPlaceCategories = new[]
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
            string[] levelCategories = new[]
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
            // Room binding and circuit labels are checked on fixtures and devices, never on panels
            // or cable routes.
            string[] roomCategories = new[]
            {
                "OST_ElectricalFixtures",
                "OST_LightingFixtures",
                "OST_LightingDevices"
            };

            return new List<CheckDefinition>
            {
                BuildEomWarningCheck("EOM-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("EOM-HLT-002", "Модели в контексте ЭОМ", inPlaceCategories),
                BuildCadImportCheck("EOM-HLT-003"),
                BuildPinnedElementsCheck("EOM-HLT-004"),
                BuildUnplacedViewsCheck("EOM-HLT-005"),
                BuildGridsAndLinksPinnedCheck("EOM-HLT-006"),
                BuildLevelAssignedCheck("EOM-LVL-001", levelCategories),
                BuildEomRoomBindingCheck(roomCategories),
                BuildOutsideDistanceCheck("EOM-LOC-001", inPlaceCategories),
                BuildEomPanelParametersCheck(),
                BuildEomPanelPlacementCheck(),
                BuildEomLightingParametersCheck(),
                BuildEomFixturesParametersCheck(),
                BuildEomCableTraySizeCheck(),
                BuildEomConduitSizeCheck(),
                BuildEomRouteBreakWarningsCheck(),
                BuildEomCircuitAssignedCheck(new[] { "OST_ElectricalFixtures", "OST_LightingFixtures" }),
                BuildEomCircuitLabelCheck(roomCategories),
                BuildEomPanelGroupsManualCheck()
            };
        }

        /// <summary>
        /// The shared warning check is built first and only its group is overwritten, so the id,
        /// name and rule come from BuildWarningCheck.
        /// </summary>
        private CheckDefinition BuildEomWarningCheck(string id, string name, string groupId)
        {
            CheckDefinition check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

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
                            // "anyParameterNotEmpty" passes when at least one of the listed names
                            // has a value, so a device bound only to a space through "Space" or
                            // "Пространство" counts as placed in a room.
                            ["name"] = "Room",
                            ["aliases"] = new[] { "Помещение", "ЭОМ_Помещение", "ADSK_Помещение", "Space", "Пространство" }
                        }
                    }
                },
                failureMessage = "У элемента ЭОМ не заполнено помещение/зона."
            };
        }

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
        /// "parameterGreaterThan" with value 0 treats a zero height as missing, so equipment
        /// mounted exactly at 0 will fail this check.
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
        /// Both width and height must be greater than zero; a tray with one zero dimension fails.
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
        /// Diameter must be strictly positive; the same rule shape is used for the panel height
        /// check.
        /// </summary>
        private CheckDefinition BuildEomConduitSizeCheck()
        {
            return new CheckDefinition
            {
                id = "EOM-CON-001",
                groupId = "EOM-G05_CABLE_ROUTES",
                name = "Трубы имеют диаметр",
                description = "Проверяет диаметр электротехнических труб.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_Conduit" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "parameterGreaterThan",
                    ["name"] = "Diameter",
                    ["aliases"] = new[] { "Диаметр", "Conduit Diameter" },
                    ["value"] = 0
                },
                failureMessage = "У трубы не задан диаметр."
            };
        }

        /// <summary>
        /// The last argument is null, so this connectivity check gets no extra setting from the
        /// caller.
        /// </summary>
        private CheckDefinition BuildEomRouteBreakWarningsCheck()
        {
            return BuildConnectivityCheck(
                "EOM-TRAY-002",
                "EOM-G05_CABLE_ROUTES",
                "Открытые соединители трасс ЭОМ",
                new[] { "OST_CableTray", "OST_CableTrayFitting", "OST_Conduit", "OST_ConduitFitting" },
                null);
        }

        /// <summary>
        /// The check looks for real ElectricalSystem membership as a load, not a circuit-number
        /// text value; LightingDevices are left out of the category list for this reason.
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
        /// Built directly rather than through BuildManualCheck, but with the same manual,
        /// non-required Warning shape.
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
        /// The low-voltage lists are nested in the same way: in-place includes generic models, the
        /// level list drops them, and room binding covers devices only.
        /// </summary>
        private IList<CheckDefinition> BuildSsChecks()
        {
            string[] inPlaceCategories = new[]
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
            string[] levelCategories = new[]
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
            // This list is reused for room binding, device parameters and install height, so
            // changing it changes all three checks.
            string[] roomCategories = new[]
            {
                "OST_CommunicationDevices",
                "OST_DataDevices",
                "OST_FireAlarmDevices",
                "OST_SecurityDevices",
                "OST_NurseCallDevices",
                "OST_ElectricalFixtures"
            };

            return new List<CheckDefinition>
            {
                BuildSsWarningCheck("SS-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("SS-HLT-002", "Модели в контексте СС", inPlaceCategories),
                BuildCadImportCheck("SS-HLT-003"),
                BuildPinnedElementsCheck("SS-HLT-004"),
                BuildUnplacedViewsCheck("SS-HLT-005"),
                BuildGridsAndLinksPinnedCheck("SS-HLT-006"),
                BuildLevelAssignedCheck("SS-LVL-001", levelCategories),
                BuildSsRoomBindingCheck(roomCategories),
                BuildOutsideDistanceCheck("SS-LOC-001", inPlaceCategories),
                BuildSsDeviceParametersCheck(roomCategories),
                BuildSsInstallHeightCheck(roomCategories),
                BuildSsPlacementManualCheck(),
                BuildSsCableTraySizeCheck(),
                BuildSsConduitSizeCheck(),
                BuildSsRouteBreakWarningsCheck(),
                BuildSsPenetrationsManualCheck()
            };
        }

        /// <summary>
        /// This repeats BuildEomWarningCheck for the low-voltage section: the warning check is
        /// built and only its group is replaced.
        /// </summary>
        private CheckDefinition BuildSsWarningCheck(string id, string name, string groupId)
        {
            CheckDefinition check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }
    }
}
