/*
 * Builds the CheckDefinition records for the SS, TX and OV rule sets. Each record is plain data:
 * its "target" and "rule" parts are string-keyed dictionaries with keys such as "scope",
 * "categories", "type", "name", "aliases" and "value", and each parameter entry pairs a primary
 * name with alternative names. Builders that receive a categories sequence copy it with ToArray
 * when they run, so each definition keeps the categories as they were at that moment. Manual
 * checks use the "manualReview" rule type with an "expectedResult" text, and their target carries
 * only the document scope. BuildTxParameterSetCheck and ParamRule assemble the TX parameter-set
 * checks, and BuildOvChecks puts the OV list together in a fixed order from the local builders and
 * from other CheckerWindow builders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BimModelChecker.Models;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Builds one required check with Error severity over the caller's categories. Its
        /// "allParametersNotEmpty" rule lists five parameter entries, and each entry is a
        /// dictionary holding a primary "name" and an "aliases" array of alternative parameter
        /// names, the same shape that ParamRule builds. A null categories sequence makes ToArray
        /// throw ArgumentNullException before any definition is created.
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
                    { "scope", "Document" },
                    { "categories", categories.ToArray() }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "allParametersNotEmpty" },
                    { "parameters", new[]
                        {
                            new Dictionary<string, object>
                            {
                                { "name", "Код классификатора" },
                                { "aliases", new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Mark" },
                                { "aliases", new[] { "Марка", "Обозначение" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Name" },
                                { "aliases", new[] { "Наименование" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Тип системы" },
                                { "aliases", new[] { "СС_ТипСистемы", "Система", "System Type", "ОПС/СКС/СКУД/СОТ" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Level" },
                                { "aliases", new[] { "Уровень", "Опорный уровень" } }
                            }
                        }
                    }
                },
                failureMessage = "У устройства СС не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// Optional Warning counterpart of the device parameter check, built for the same kind of
        /// category list. It tests a single parameter, so "name" and "aliases" sit directly in the
        /// rule dictionary rather than inside a "parameters" array. The conduit diameter rule below
        /// uses the same flat shape for "parameterGreaterThan".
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
                    { "scope", "Document" },
                    { "categories", categories.ToArray() }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "parameterNotEmpty" },
                    { "name", "СС_ВысотаУстановки" },
                    { "aliases", new[] { "Высота установки", "Отметка установки", "Elevation" } }
                },
                failureMessage = "У устройства СС не заполнена высота установки."
            };
        }

        /// <summary>
        /// Like the other manual checks here, the target has no "categories" entry, only the
        /// document scope, so nothing narrows it to particular elements. The rule carries the
        /// reviewer's instruction in "expectedResult", and the check is optional with Warning
        /// severity. The same pattern appears in SS-TRC-004, TX-INS-001 and OV-DCT-003.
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
                target = new Dictionary<string, object>
                {
                    { "scope", "Document" }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "manualReview" },
                    { "expectedResult", "Проверьте 3D-вид контроля размещения СС: устройства не должны висеть в воздухе, попадать внутрь конструкций или стоять не на своей поверхности." }
                },
                failureMessage = "Размещение устройств СС требует ручной проверки."
            };
        }

        /// <summary>
        /// Targets only OST_CableTray and does not include tray fittings. Its
        /// "allParametersGreaterThan" rule lists Width and Height entries, each with aliases.
        /// Unlike the conduit rule that follows, this dictionary has no "value" entry, so it holds
        /// only the type and the parameter list.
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
                    { "scope", "Document" },
                    { "categories", new[]
                        {
                            "OST_CableTray"
                        }
                    }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "allParametersGreaterThan" },
                    { "parameters", new[]
                        {
                            new Dictionary<string, object>
                            {
                                { "name", "Width" },
                                { "aliases", new[] { "Ширина", "Cable Tray Width" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Height" },
                                { "aliases", new[] { "Высота", "Cable Tray Height" } }
                            }
                        }
                    }
                },
                failureMessage = "У трассы СС не задан типоразмер."
            };
        }

        /// <summary>
        /// Uses the flat single-parameter form plus a "value" of 0. Because the dictionary is
        /// object-valued, the 0 is stored as a boxed Int32, not a double, so anything that reads
        /// the key gets an int object.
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
                    { "scope", "Document" },
                    { "categories", new[]
                        {
                            "OST_Conduit"
                        }
                    }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "parameterGreaterThan" },
                    { "name", "Diameter" },
                    { "aliases", new[] { "Диаметр", "Conduit Diameter" } },
                    { "value", 0 }
                },
                failureMessage = "У трубы СС не задан диаметр."
            };
        }

        /// <summary>
        /// Hands four categories to the shared connectivity builder: cable trays, conduits and
        /// their fittings. The last argument is null here, while the OV connectivity check passes
        /// "Hvac" in the same position.
        /// </summary>
        private CheckDefinition BuildSsRouteBreakWarningsCheck()
        {
            return BuildConnectivityCheck(
                "SS-TRC-003",
                "SS-G04_ROUTES",
                "Открытые соединители трасс СС",
                new[]
                {
                    "OST_CableTray", "OST_CableTrayFitting",
                    "OST_Conduit", "OST_ConduitFitting"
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
                target = new Dictionary<string, object>
                {
                    { "scope", "Document" }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "manualReview" },
                    { "expectedResult", "Проверьте пересечения трасс СС со стенами и плитами: отверстия, гильзы или заявки должны быть оформлены по стандарту компании." }
                },
                failureMessage = "Проходы трасс СС через конструктив требуют ручной проверки."
            };
        }

        /// <summary>
        /// Uses "anyParameterNotEmpty" with a one-element list, so the single entry holds one name
        /// and four aliases. The TX equipment rules use the same names the other way round: there
        /// "Пространство: Имя" is the primary name and "ADSK_Помещение" is an alias. The check is
        /// optional with Warning severity.
        /// </summary>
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
                    { "scope", "Document" },
                    { "categories", categories.ToArray() }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "anyParameterNotEmpty" },
                    { "parameters", new[]
                        {
                            new Dictionary<string, object>
                            {
                                { "name", "ADSK_Помещение" },
                                { "aliases", new[] { "Помещение", "Пространство: Имя", "Space", "Room" } }
                            }
                        }
                    }
                },
                failureMessage = "У элемента ТХ не заполнена привязка к помещению."
            };
        }

        /// <summary>
        /// Passes a fixed id, group and texts, plus the caller's categories and the 26-entry list
        /// from BuildTxEquipmentParameterRules, to BuildTxParameterSetCheck. It therefore inherits
        /// that builder's fixed settings: required, Error and automatic.
        /// </summary>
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
                target = new Dictionary<string, object>
                {
                    { "scope", "Document" }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "manualReview" },
                    { "expectedResult", "Проверьте технологические системы, для которых требуется изоляция: у трубопроводов должна быть создана изоляция и учтены габариты для координации." }
                },
                failureMessage = "Изоляция технологических трубопроводов требует ручной проверки."
            };
        }

        /// <summary>
        /// Follows the same route as the equipment check, but the category list is fixed to
        /// OST_Furniture and the parameter entries come from BuildTxFurnitureParameterRules.
        /// </summary>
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
        /// Common builder for TX parameter-set checks. Enabled, required, Error severity, automatic
        /// automation and the "allParametersNotEmpty" type are all fixed, so callers choose only
        /// identity, texts, categories and parameter entries. Both sequences are copied with
        /// ToArray at build time; for an array argument this yields a new outer array that still
        /// holds the same dictionary objects, so editing one of those dictionaries later changes
        /// the stored rule. A null categories or parameters argument throws ArgumentNullException.
        /// </summary>
        private CheckDefinition BuildTxParameterSetCheck(
            string id,
            string groupId,
            string name,
            string description,
            IEnumerable<string> categories,
            IEnumerable<Dictionary<string, object>> parameters,
            string failureMessage)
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
                    { "scope", "Document" },
                    { "categories", categories.ToArray() }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "allParametersNotEmpty" },
                    { "parameters", parameters.ToArray() }
                },
                failureMessage = failureMessage
            };
        }

        /// <summary>
        /// Returns a new array of 26 ParamRule entries on every call, so two checks built from it
        /// never share the outer array. Entries given no aliases, such as
        /// ParamRule("ADSK_Масса_Текст") or ParamRule("Том проекта"), come out with only a "name"
        /// key.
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
        /// Builds one parameter entry that always has "name" and gets "aliases" only when at least
        /// one alias is supplied. When called with just a name, the params array is empty (length
        /// 0), not null, so the Length test is what leaves the key out; the null test covers a
        /// caller that passes null explicitly. The aliases array is stored by reference, not
        /// copied. Example: ParamRule("ADSK_Этаж", "Этаж", "Level") yields name "ADSK_Этаж" with a
        /// two-element aliases array.
        /// </summary>
        private static Dictionary<string, object> ParamRule(string name, params string[] aliases)
        {
            var rule = new Dictionary<string, object>
            {
                { "name", name }
            };

            if (aliases != null && aliases.Length > 0)
            {
                rule["aliases"] = aliases;
            }

            return rule;
        }

        /// <summary>
        /// Returns the HVAC (OV) rule set in list order, built from the same shared health and
        /// location builders as TX. systemCategories is the same array instance as ductCategories,
        /// not a copy, so a change to one shows in the other. ovLevelCategories has the
        /// same contents but is a separate array.
        /// </summary>
        private IList<CheckDefinition> BuildOvChecks()
        {
            // ovModelCategories holds six categories, including OST_GenericModel, and feeds the
            // in-context model check and the outside-distance check. The level check instead
            // receives ovLevelCategories, which leaves OST_GenericModel out.
            var ovModelCategories = new[]
            {
                "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory",
                "OST_DuctTerminal", "OST_MechanicalEquipment", "OST_GenericModel"
            };
            var ovLevelCategories = new[]
            {
                "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory",
                "OST_DuctTerminal", "OST_MechanicalEquipment"
            };
            var ductCategories = new[]
            {
                "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory",
                "OST_DuctTerminal", "OST_MechanicalEquipment"
            };
            var systemCategories = ductCategories;
            // Only the equipment-parameters check receives this list. It holds three categories,
            // all of which also appear in ductCategories, and omits duct curves and fittings.
            var equipmentCategories = new[]
            {
                "OST_MechanicalEquipment", "OST_DuctAccessory", "OST_DuctTerminal"
            };

            // The list holds 15 definitions in the order written: six health checks, then level
            // and location, then the duct, equipment, air-terminal, insulation and system checks.
            // IDs are passed to the shared builders, while the local OV builders without
            // parameters set their own IDs and groups.
            return new List<CheckDefinition>
            {
                BuildOvWarningCheck("OV-HLT-001", "Критичные предупреждения Revit отсутствуют", "G01_MODEL_HEALTH"),
                BuildInPlaceCheck("OV-HLT-002", "Модели в контексте ОВ", ovModelCategories),
                BuildCadImportCheck("OV-HLT-003"),
                BuildPinnedElementsCheck("OV-HLT-004"),
                BuildUnplacedViewsCheck("OV-HLT-005"),
                BuildGridsAndLinksPinnedCheck("OV-HLT-006"),
                BuildLevelAssignedCheck("OV-LVL-001", ovLevelCategories),
                BuildOutsideDistanceCheck("OV-LOC-001", ovModelCategories),
                BuildOvDuctSizeCheck(),
                BuildOvDisconnectedCheck(),
                BuildOvSlopeManualCheck(),
                BuildOvEquipmentParametersCheck(equipmentCategories),
                BuildOvAirTerminalParametersCheck(),
                BuildOvInsulationCheck(),
                BuildOvSystemCheck("OV-SYS-001", "Принадлежность системе", "G07_SYSTEMS_EIR", systemCategories)
            };
        }

        /// <summary>
        /// Reuses the generic warning builder and then overwrites groupId on the returned object,
        /// so any group that builder assigned is replaced with the one passed in. The assignment
        /// must follow the call because it changes the object that call created.
        /// </summary>
        private CheckDefinition BuildOvWarningCheck(string id, string name, string groupId)
        {
            var check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

        /// <summary>
        /// The rule holds only the type "ductSizeAssigned" and names no parameters, so the
        /// dictionary itself does not say which values count as a size. The target covers only
        /// OST_DuctCurves, not duct fittings or accessories.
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
                    { "scope", "Document" },
                    { "categories", new[]
                        {
                            "OST_DuctCurves"
                        }
                    }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "ductSizeAssigned" }
                },
                failureMessage = "У воздуховода не задано сечение."
            };
        }

        /// <summary>
        /// Builds its category array inline, with the same five entries as ductCategories in
        /// BuildOvChecks but as a separate array. It passes "Hvac" as the last argument, where the
        /// SS connectivity check passes null.
        /// </summary>
        private CheckDefinition BuildOvDisconnectedCheck()
        {
            return BuildConnectivityCheck(
                "OV-DCT-002",
                "G03_DUCTS",
                "Открытые физические соединители ОВ",
                new[]
                {
                    "OST_DuctCurves", "OST_DuctFitting", "OST_DuctAccessory",
                    "OST_DuctTerminal", "OST_MechanicalEquipment"
                },
                "Hvac");
        }

        /// <summary>
        /// Manual-review check with the same shape as the other manual checks: document scope only,
        /// optional, Warning severity, and the instruction text in "expectedResult".
        /// </summary>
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
                target = new Dictionary<string, object>
                {
                    { "scope", "Document" }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "manualReview" },
                    { "expectedResult", "Если по проекту требуются уклоны ОВ, проверьте заполненность параметра Уклон_ОВ и значения по спецификации." }
                },
                failureMessage = "Уклоны ОВ требуют ручной проверки."
            };
        }

        /// <summary>
        /// Categories come from the caller; BuildOvChecks passes equipmentCategories. The four
        /// entries match the SS device check except that there is no system-type entry, and "Mark"
        /// here has only "Марка" as an alias, without "Обозначение".
        /// </summary>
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
                    { "scope", "Document" },
                    { "categories", categories.ToArray() }
                },
                rule = new Dictionary<string, object>
                {
                    { "type", "allParametersNotEmpty" },
                    { "parameters", new[]
                        {
                            new Dictionary<string, object>
                            {
                                { "name", "Mark" },
                                { "aliases", new[] { "Марка" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Name" },
                                { "aliases", new[] { "Наименование" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Код классификатора" },
                                { "aliases", new[] { "ADSK_Код по классификатору", "GGE_Код по классификатору" } }
                            },
                            new Dictionary<string, object>
                            {
                                { "name", "Level" },
                                { "aliases", new[] { "Уровень", "Опорный уровень" } }
                            }
                        }
                    }
                },
                failureMessage = "У оборудования ОВ не заполнены обязательные параметры."
            };
        }

        /// <summary>
        /// Forwards id, groupId and categories to BuildMepSystemCheck, together with a fixed label
        /// string, "Hvac" and null. It adds no fields of its own to the definition that builder
        /// returns.
        /// </summary>
        private CheckDefinition BuildOvSystemCheck(string id, string name, string groupId, IEnumerable<string> categories)
        {
            return BuildMepSystemCheck(
                id,
                groupId,
                "Реальная система элементов ОВ",
                categories,
                "Hvac",
                null);
        }
    }
}
