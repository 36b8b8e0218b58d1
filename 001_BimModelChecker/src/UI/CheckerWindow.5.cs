using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BimModelChecker.Engine;
using BimModelChecker.Models;
using Microsoft.Win32;
using BimModelChecker.Reporting;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// The rule type is "anyParameterNotEmpty", so the check passes when any one of the primary
        /// name or its aliases has a value. This lets rooms, spaces or zones satisfy it. It is
        /// optional with severity Warning because the binding is needed only where EIR demands it.
        /// </summary>
        private CheckDefinition BuildSsRoomBindingCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "SS-ROOM-001",
                groupId = "G02_LEVELS_COORDINATES",
                name = "Привязка устройств к помещениям",
                description = "Проверяет заполнение помещения или зоны у устройств СС, если это требуется EIR.",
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
                            // The aliases cover Russian and English room and space names plus the
                            // ADSK shared parameter, so models using either naming pass.
                            ["name"] = "СС_Помещение",
                            ["aliases"] = new[] { "Помещение", "Room", "Space", "Пространство", "Зона", "ADSK_Помещение" }
                        }
                    }
                },
                failureMessage = "У устройства СС не заполнено помещение или зона."
            };
        }

        /// <summary>
        /// Required Error check for the SS devices: all five parameters must be non-empty. Each
        /// entry matches through its aliases, so "Марка" or "Обозначение" counts for Mark.
        /// </summary>
        private CheckDefinition BuildSsDeviceParametersCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "SS-DEV-001",
                groupId = "SS-G03_DEVICES",
                name = "Устройства имеют марку, тип и классификатор",
                description = "Проверяет код классификатора, марку, наименование, тип системы и уровень у устройств СС.",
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
                        ParamRule("Код классификатора", new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" }),
                        ParamRule("Mark", new[] { "Марка", "Обозначение" }),
                        ParamRule("Name", new[] { "Наименование" }),
                        ParamRule("Тип системы", new[] { "СС_ТипСистемы", "Система", "System Type", "ОПС/СКС/СКУД/СОТ" }),
                        ParamRule("Level", new[] { "Уровень", "Опорный уровень" })
                    }
                },
                failureMessage = "У устройства СС не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// This uses a single-parameter rule: the "name" and "aliases" keys sit directly in the
        /// rule dictionary, with no "parameters" list.
        /// </summary>
        private CheckDefinition BuildSsInstallHeightCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "SS-DEV-002",
                groupId = "SS-G03_DEVICES",
                name = "Высота установки заполнена",
                description = "Проверяет высоту установки устройств СС, если параметр требуется регламентом.",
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
                    ["type"] = "parameterNotEmpty",
                    ["name"] = "СС_ВысотаУстановки",
                    ["aliases"] = new[] { "Высота установки", "Отметка установки", "Elevation" }
                },
                failureMessage = "У устройства СС не заполнена высота установки."
            };
        }

        /// <summary>
        /// Manual checks carry only a Document scope with no categories, and an "expectedResult"
        /// text for the reviewer in place of automatic criteria.
        /// </summary>
        private CheckDefinition BuildSsPlacementManualCheck()
        {
            return new CheckDefinition
            {
                id = "SS-DEV-003",
                groupId = "SS-G03_DEVICES",
                name = "Корректность размещения устройств",
                description = "Полуавтоматический контроль устройств в воздухе, внутри стен/перекрытий или не на своей поверхности.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте 3D-вид контроля размещения СС: устройства не должны висеть в воздухе, попадать внутрь конструкций или стоять не на своей поверхности."
                },
                failureMessage = "Размещение устройств СС требует ручной проверки."
            };
        }

        /// <summary>
        /// The "allParametersGreaterThan" rule carries no "value" key, unlike the conduit check
        /// below, so the threshold comes from whatever default the rule engine applies. Both width
        /// and height must pass for a tray to be sized.
        /// </summary>
        private CheckDefinition BuildSsCableTraySizeCheck()
        {
            return new CheckDefinition
            {
                id = "SS-TRC-001",
                groupId = "SS-G04_ROUTES",
                name = "Лотки, короба и кабельканалы имеют типоразмер",
                description = "Проверяет ширину и высоту трасс СС.",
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
                failureMessage = "У трассы СС не задан типоразмер."
            };
        }

        /// <summary>
        /// An explicit value of 0 means a conduit passes only with a positive diameter, so an empty
        /// or zero diameter fails.
        /// </summary>
        private CheckDefinition BuildSsConduitSizeCheck()
        {
            return new CheckDefinition
            {
                id = "SS-TRC-002",
                groupId = "SS-G04_ROUTES",
                name = "Трубы СС имеют диаметр",
                description = "Проверяет диаметр труб СС.",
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
                failureMessage = "У трубы СС не задан диаметр."
            };
        }

        /// <summary>
        /// Connectivity check across trays, conduits and their fittings. The null last argument
        /// passes no system filter, where the OV connectivity check passes "Hvac".
        /// </summary>
        private CheckDefinition BuildSsRouteBreakWarningsCheck()
        {
            return BuildConnectivityCheck(
                "SS-TRC-003",
                "SS-G04_ROUTES",
                "Открытые соединители трасс СС",
                new[]
                {
                    "OST_CableTray",
                    "OST_CableTrayFitting",
                    "OST_Conduit",
                    "OST_ConduitFitting"
                },
                null);
        }

        private CheckDefinition BuildSsPenetrationsManualCheck()
        {
            return new CheckDefinition
            {
                id = "SS-TRC-004",
                groupId = "SS-G04_ROUTES",
                name = "Проходы через конструктив оформлены",
                description = "Полуавтоматический контроль отверстий, гильз или заявок при пересечении конструкций трассами СС.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте пересечения трасс СС со стенами и плитами: отверстия, гильзы или заявки должны быть оформлены по стандарту компании."
                },
                failureMessage = "Проходы трасс СС через конструктив требуют ручной проверки."
            };
        }

        /// <summary>
        /// Assembles the process-equipment (TX) check list. The category arrays differ on purpose:
        /// the model set adds spaces and generic models for the in-place and distance checks, the
        /// service set drops them for the level check, and the equipment sets narrow the scope for
        /// parameter and room checks.
        /// </summary>
        private IList<CheckDefinition> BuildTxChecks()
        {
            var txModelCategories = new[]
            {
                "OST_MechanicalEquipment",
                "OST_PipeCurves",
                "OST_FlexPipeCurves",
                "OST_PipeFitting",
                "OST_PipeAccessory",
                "OST_PipeInsulations",
                "OST_Furniture",
                "OST_MEPSpaces",
                "OST_GenericModel"
            };
            var txServiceCategories = new[]
            {
                "OST_MechanicalEquipment",
                "OST_PipeCurves",
                "OST_FlexPipeCurves",
                "OST_PipeFitting",
                "OST_PipeAccessory",
                "OST_PipeInsulations",
                "OST_Furniture"
            };
            // Furniture is bound to rooms but is left out of the equipment parameter check; it
            // gets its own rule set in TX-FRN-001.
            var txEquipmentCategories = new[] { "OST_MechanicalEquipment", "OST_PipeAccessory", "OST_Furniture" };
            var txEquipmentCoreCategories = new[] { "OST_MechanicalEquipment", "OST_PipeAccessory" };
            // Pipe accessories fall in both this set and the core equipment set, so an accessory
            // must satisfy both the equipment and the pipe parameter lists.
            var txPipeCategories = new[] { "OST_PipeCurves", "OST_FlexPipeCurves", "OST_PipeFitting", "OST_PipeAccessory" };

            // The list order is the order in which the checks are built and returned.
            return new List<CheckDefinition>
            {
                BuildTxWarningCheck("TX-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("TX-HLT-002", "Запрещённые элементы ТХ", txModelCategories),
                BuildCadImportCheck("TX-HLT-003"),
                BuildPinnedElementsCheck("TX-HLT-004"),
                BuildUnplacedViewsCheck("TX-HLT-005"),
                BuildGridsAndLinksPinnedCheck("TX-HLT-006"),
                BuildLevelAssignedCheck("TX-LVL-001", txServiceCategories),
                BuildOutsideDistanceCheck("TX-LOC-001", txModelCategories),
                BuildTxRoomBindingCheck(txEquipmentCategories),
                BuildTxEquipmentParametersCheck(txEquipmentCoreCategories),
                BuildTxPipeParametersCheck(txPipeCategories),
                BuildTxPipeSystemCheck(txPipeCategories),
                BuildTxPipeInsulationManualCheck(),
                BuildTxFurnitureParametersCheck(),
                BuildTxSpacesParametersCheck()
            };
        }

        /// <summary>
        /// Reuses the shared warning check and only replaces its group, so the TX warning check's
        /// other fields come from BuildWarningCheck.
        /// </summary>
        private CheckDefinition BuildTxWarningCheck(string id, string name, string groupId)
        {
            var check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

        private CheckDefinition BuildTxRoomBindingCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "TX-ROOM-001",
                groupId = "TX-G02_LEVELS_LOCATION",
                name = "Привязка элементов к помещениям",
                description = "Проверяет заполнение ADSK_Помещение или системного параметра помещения у элементов ТХ, где это требуется EIR.",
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
                            // For TX the ADSK shared parameter is the primary name and system room
                            // or space names are the fallbacks, which is the reverse of the SS
                            // room check.
                            ["name"] = "ADSK_Помещение",
                            ["aliases"] = new[] { "Помещение", "Пространство: Имя", "Space", "Room" }
                        }
                    }
                },
                failureMessage = "У элемента ТХ не заполнена привязка к помещению."
            };
        }

        private CheckDefinition BuildTxEquipmentParametersCheck(IEnumerable<string> categories)
        {
            return BuildTxParameterSetCheck(
                "TX-EQP-001",
                "TX-G03_EQUIPMENT",
                "Оборудование имеет корректные тип/марку и привязку",
                "Проверяет обязательные параметры оборудования и технологической арматуры.",
                categories,
                BuildTxEquipmentParameterRules(),
                "У оборудования или арматуры ТХ не заполнены обязательные параметры.");
        }

        private CheckDefinition BuildTxPipeParametersCheck(IEnumerable<string> categories)
        {
            return BuildTxParameterSetCheck(
                "TX-PIPE-001",
                "TX-G04_PIPELINES",
                "Трубопроводы и фитинги имеют корректные тип/марку и привязку",
                "Проверяет обязательные параметры трубопроводов, фитингов и арматуры ТХ.",
                categories,
                BuildTxPipeParameterRules(),
                "У трубопровода, фитинга или арматуры ТХ не заполнены обязательные параметры.");
        }

        /// <summary>
        /// MEP system check limited to the "Piping" domain over the pipe categories; the null last
        /// argument is passed to BuildMepSystemCheck as is.
        /// </summary>
        private CheckDefinition BuildTxPipeSystemCheck(IEnumerable<string> categories)
        {
            return BuildMepSystemCheck(
                "TX-PIPE-002",
                "TX-G04_PIPELINES",
                "Реальная система технологических трубопроводов",
                categories,
                "Piping",
                null);
        }

        private CheckDefinition BuildTxPipeInsulationManualCheck()
        {
            return new CheckDefinition
            {
                id = "TX-INS-001",
                groupId = "TX-G05_INSULATION",
                name = "Изоляция включена в расчёт габаритов",
                description = "Проверка наличия изоляции для систем ТХ, где она требуется для координации.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Проверьте технологические системы, для которых требуется изоляция: у трубопроводов должна быть создана изоляция и учтены габариты для координации."
                },
                failureMessage = "Изоляция технологических трубопроводов требует ручной проверки."
            };
        }

        private CheckDefinition BuildTxFurnitureParametersCheck()
        {
            return BuildTxParameterSetCheck(
                "TX-FRN-001",
                "TX-G06_FURNITURE",
                "Мебель имеет обязательные параметры",
                "Проверяет обязательные параметры технологической мебели.",
                new[] { "OST_Furniture" },
                BuildTxFurnitureParameterRules(),
                "У мебели ТХ не заполнены обязательные параметры.");
        }

        /// <summary>
        /// Space parameters are passed inline rather than through a builder method. The two ADSK
        /// category entries have no aliases, so only those exact names satisfy them.
        /// </summary>
        private CheckDefinition BuildTxSpacesParametersCheck()
        {
            return BuildTxParameterSetCheck(
                "TX-SPC-001",
                "TX-G07_SPACES",
                "Пространства имеют обязательные параметры",
                "Проверяет имя, номер, этаж и дополнительные параметры пространств ТХ.",
                new[] { "OST_MEPSpaces" },
                new[]
                {
                    ParamRule("Name", "Имя", "Space Name"),
                    ParamRule("Number", "Номер", "Space Number"),
                    ParamRule("ADSK_Категория помещения"),
                    ParamRule("ADSK_Категория и группа взрывоопасности по ПУЭ"),
                    ParamRule("Этаж", "ADSK_Этаж", "Level")
                },
                "У пространства ТХ не заполнены обязательные параметры.");
        }

        /// <summary>
        /// Shared shape for every TX check that requires a fixed set of parameters to be filled:
        /// always required, severity Error, automatic, and of type "allParametersNotEmpty", so one
        /// empty parameter in the set fails the element. The categories and parameters are copied
        /// to arrays here, so later changes to the caller's sequences do not alter the stored rule.
        /// </summary>
        private CheckDefinition BuildTxParameterSetCheck(string id, string groupId, string name, string description, IEnumerable<string> categories, IEnumerable<Dictionary<string, object>> parameters, string failureMessage)
        {
            return new CheckDefinition
            {
                id = id,
                groupId = groupId,
                name = name,
                description = description,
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
                    ["parameters"] = parameters.ToArray()
                },
                failureMessage = failureMessage
            };
        }

        /// <summary>
        /// Required parameters for TX equipment and valves. Every entry must be filled under the
        /// "allParametersNotEmpty" rule, so adding a line here tightens the check for every element
        /// in the categories passed in, and removing one loosens it.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> BuildTxEquipmentParameterRules()
        {
            return new[]
            {
                ParamRule("Материал", "Material"),
                ParamRule("Классификация систем", "System Classification"),
                ParamRule("Имя системы", "System Name"),
                ParamRule("ADSK_Система_Имя"),
                ParamRule("ADSK_Система_Классификация"),
                ParamRule("ADSK_Система_Сокращение"),
                ParamRule("ADSK_Система_Тип"),
                ParamRule("Пространство: Имя", "ADSK_Помещение", "Space", "Room"),
                ParamRule("ADSK_Этаж", "Этаж", "Level"),
                ParamRule("ADSK_Максимальная потребляемая мощность"),
                ParamRule("ADSK_Количество", "Количество"),
                ParamRule("ADSK_Наименование", "Наименование", "Name"),
                ParamRule("ADSK_Марка", "Марка", "Mark"),
                ParamRule("ADSK_Код изделия", "Код изделия"),
                ParamRule("ADSK_Завод-изготовитель", "Завод-изготовитель"),
                ParamRule("ADSK_Единица измерения", "Единица измерения"),
                ParamRule("ADSK_Масса", "Масса"),
                ParamRule("ADSK_Масса_Текст"),
                ParamRule("ADSK_Примечание", "Примечание", "Comments"),
                ParamRule("SSL_Группа", "Группа"),
                ParamRule("ADSK_Позиция", "Позиция"),
                ParamRule("ADSK_Зона", "Зона"),
                ParamRule("Том проекта"),
                ParamRule("ADSK_Размер_Высота", "Высота"),
                ParamRule("ADSK_Размер_Глубина", "Глубина"),
                ParamRule("ADSK_Размер_Ширина", "Ширина")
            };
        }

        /// <summary>
        /// Required parameters for TX pipes, fittings and pipe accessories. Unlike the equipment
        /// set, it has "Тип системы" and "ADSK_Уклон" but no room, level, power, position or size
        /// entries.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> BuildTxPipeParameterRules()
        {
            return new[]
            {
                ParamRule("Материал", "Material"),
                ParamRule("Классификация систем", "System Classification"),
                ParamRule("Тип системы", "System Type"),
                ParamRule("Имя системы", "System Name"),
                ParamRule("ADSK_Система_Имя"),
                ParamRule("ADSK_Система_Классификация"),
                ParamRule("ADSK_Система_Сокращение"),
                ParamRule("ADSK_Система_Тип"),
                ParamRule("ADSK_Количество", "Количество"),
                ParamRule("ADSK_Наименование", "Наименование", "Name"),
                ParamRule("ADSK_Марка", "Марка", "Mark"),
                ParamRule("ADSK_Код изделия", "Код изделия"),
                ParamRule("ADSK_Завод-изготовитель", "Завод-изготовитель"),
                ParamRule("ADSK_Единица измерения", "Единица измерения"),
                ParamRule("SSL_Группа", "Группа"),
                ParamRule("ADSK_Масса", "Масса"),
                ParamRule("ADSK_Масса_Текст"),
                ParamRule("ADSK_Примечание", "Примечание", "Comments"),
                ParamRule("ADSK_Уклон", "Уклон", "Slope"),
                ParamRule("ADSK_Зона", "Зона"),
                ParamRule("Том проекта")
            };
        }

        /// <summary>
        /// Required parameters for TX furniture; it carries room and level binding and the three
        /// size parameters, but no system parameters.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> BuildTxFurnitureParameterRules()
        {
            return new[]
            {
                ParamRule("Материал", "Material"),
                ParamRule("Пространство: Имя", "ADSK_Помещение", "Space", "Room"),
                ParamRule("ADSK_Этаж", "Этаж", "Level"),
                ParamRule("ADSK_Количество", "Количество"),
                ParamRule("ADSK_Наименование", "Наименование", "Name"),
                ParamRule("ADSK_Марка", "Марка", "Mark"),
                ParamRule("ADSK_Код изделия", "Код изделия"),
                ParamRule("ADSK_Завод-изготовитель", "Завод-изготовитель"),
                ParamRule("ADSK_Единица измерения", "Единица измерения"),
                ParamRule("SSL_Группа", "Группа"),
                ParamRule("ADSK_Масса", "Масса"),
                ParamRule("ADSK_Масса_Текст"),
                ParamRule("ADSK_Примечание", "Примечание", "Comments"),
                ParamRule("Том проекта"),
                ParamRule("ADSK_Позиция", "Позиция"),
                ParamRule("ADSK_Зона", "Зона"),
                ParamRule("ADSK_Размер_Высота", "Высота"),
                ParamRule("ADSK_Размер_Глубина", "Глубина"),
                ParamRule("ADSK_Размер_Ширина", "Ширина")
            };
        }

        /// <summary>
        /// Builds one parameter entry for a rule's "parameters" list: the primary parameter name
        /// plus optional alternative names that count as the same parameter. The order is name
        /// first, then aliases in the order given, for example ParamRule("ADSK_Марка", "Марка",
        /// "Mark") gives three names for the mark.
        /// </summary>
        private static Dictionary<string, object> ParamRule(string name, params string[] aliases)
        {
            var rule = new Dictionary<string, object> { ["name"] = name };
            // An alias list is attached only when at least one alias is given, so a rule built
            // from a name alone, such as "Том проекта", carries just "name" and matches that exact
            // parameter. Calling with no aliases, or passing null for the params array, yields the
            // same name-only dictionary.
            if (aliases != null && aliases.Length > 0) rule["aliases"] = aliases;
            return rule;
        }

        /// <summary>
        /// Assembles the ventilation (OV) check list. The model category set adds generic models
        /// for the in-place and outside-distance checks, and the core and system sets leave them
        /// out.
        /// </summary>
        private IList<CheckDefinition> BuildOvChecks()
        {
            var ovModelCategories = new[] { "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory", "OST_DuctTerminal", "OST_MechanicalEquipment", "OST_GenericModel" };
            var ovCoreCategories = new[] { "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory", "OST_DuctTerminal", "OST_MechanicalEquipment" };
            var ovSystemCategories = new[] { "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory", "OST_DuctTerminal", "OST_MechanicalEquipment" };
            var ovEquipmentCategories = new[] { "OST_MechanicalEquipment", "OST_DuctAccessory", "OST_DuctTerminal" };

            return new List<CheckDefinition>
            {
                BuildOvWarningCheck("OV-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("OV-HLT-002", "Модели в контексте ОВ", ovModelCategories),
                BuildCadImportCheck("OV-HLT-003"),
                BuildPinnedElementsCheck("OV-HLT-004"),
                BuildUnplacedViewsCheck("OV-HLT-005"),
                BuildGridsAndLinksPinnedCheck("OV-HLT-006"),
                BuildLevelAssignedCheck("OV-LVL-001", ovCoreCategories),
                BuildOutsideDistanceCheck("OV-LOC-001", ovModelCategories),
                BuildOvDuctSizeCheck(),
                BuildOvDisconnectedCheck(),
                BuildOvSlopeManualCheck(),
                BuildOvEquipmentParametersCheck(ovEquipmentCategories),
                BuildOvAirTerminalParametersCheck(),
                BuildOvInsulationCheck(),
                BuildOvSystemCheck("OV-SYS-001", "Принадлежность системе", "G07_SYSTEMS_EIR", ovSystemCategories)
            };
        }

        /// <summary>
        /// Same as the TX variant: only the group is overridden on the shared warning check.
        /// </summary>
        private CheckDefinition BuildOvWarningCheck(string id, string name, string groupId)
        {
            var check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

        /// <summary>
        /// "ductSizeAssigned" is a dedicated rule type with no parameter list. Going by the
        /// description, either a diameter or a width and height pair counts as a section.
        /// </summary>
        private CheckDefinition BuildOvDuctSizeCheck()
        {
            return new CheckDefinition
            {
                id = "OV-DCT-001",
                groupId = "G03_DUCTS",
                name = "Воздуховоды имеют корректные размеры и тип",
                description = "Проверяет, что у воздуховодов задано сечение: диаметр или ширина/высота.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_DuctCurves" }
                },
                rule = new Dictionary<string, object> { ["type"] = "ductSizeAssigned" },
                failureMessage = "У воздуховода не задано сечение."
            };
        }

        /// <summary>
        /// Open-connector check for the OV categories, limited to the "Hvac" domain.
        /// </summary>
        private CheckDefinition BuildOvDisconnectedCheck()
        {
            return BuildConnectivityCheck(
                "OV-DCT-002",
                "G03_DUCTS",
                "Открытые физические соединители ОВ",
                new[] { "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory", "OST_DuctTerminal", "OST_MechanicalEquipment" },
                "Hvac");
        }

        private CheckDefinition BuildOvSlopeManualCheck()
        {
            return new CheckDefinition
            {
                id = "OV-DCT-003",
                groupId = "G03_DUCTS",
                name = "Уклоны ОВ проверены, если применимо",
                description = "Контроль уклонов для дренажа/конденсата на отдельных участках.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "manual",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "manualReview",
                    ["expectedResult"] = "Если по проекту требуются уклоны ОВ, проверьте заполненность параметра Уклон_ОВ и значения по спецификации."
                },
                failureMessage = "Уклоны ОВ требуют ручной проверки."
            };
        }
    }
}
