/*
 * Assembles the declarative check definitions for the TX discipline, plus a room-binding check for
 * SS devices, as CheckDefinition objects in the partial CheckerWindow class. BuildTxChecks
 * declares the Revit category sets once and passes them to shared builders (warnings, in-place,
 * CAD import, pins, levels, MEP systems, parameter sets) to produce the ordered TX list. Parameter
 * checks are described as data: a category target plus a list of parameter rules, each with a
 * primary name and aliases, built by ParamRule and BuildTxParameterSetCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BimModelChecker.Models;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Builds a document-scoped check over the given categories whose rule is of type
        /// "anyParameterNotEmpty". Its severity is Warning and required is false.
        /// </summary>
        private CheckDefinition BuildSsRoomBindingCheck(IEnumerable<string> categories)
        {
            // The categories are copied into an array with ToArray, so the enumerable is read once
            // here and later changes to its source do not alter the stored target.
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
                            // One parameter entry carries a primary name and a list of alternative
                            // names, Russian and English, under "aliases".
                            ["name"] = "СС_Помещение",
                            ["aliases"] = new[] { "Помещение", "Room", "Space", "Пространство", "Зона", "ADSK_Помещение" }
                        }
                    }
                },
                failureMessage = "У устройства СС не заполнено помещение или зона."
            };
        }

        /// <summary>
        /// Returns 15 checks in a fixed order: six model-health checks, then level, location, room
        /// binding, equipment, pipe, pipe-system, insulation, furniture and space checks.
        /// </summary>
        private IList<CheckDefinition> BuildTxChecks()
        {
            // Nine categories, including MEP spaces and generic models; used for the in-place and
            // outside-distance checks.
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
            // Same as txModelCategories minus OST_MEPSpaces and OST_GenericModel (7 entries); used
            // only for the level-assignment check.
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
            var txEquipmentCategories = new[] { "OST_MechanicalEquipment", "OST_PipeAccessory", "OST_Furniture" };
            // Drops OST_Furniture from the equipment set, so the equipment parameter check covers
            // two categories, while furniture has its own check.
            var txEquipmentCoreCategories = new[] { "OST_MechanicalEquipment", "OST_PipeAccessory" };
            // OST_PipeAccessory appears here and in both equipment sets, so accessories are
            // checked by the equipment, pipe-parameter and pipe-system checks alike.
            var txPipeCategories = new[] { "OST_PipeCurves", "OST_FlexPipeCurves", "OST_PipeFitting", "OST_PipeAccessory" };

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
        /// Reuses the generic warning check and then overwrites its groupId, so whatever group
        /// BuildWarningCheck assigns is replaced by the one passed in, e.g. "G01_MODEL_HEALTH" for
        /// TX-HLT-001.
        /// </summary>
        private CheckDefinition BuildTxWarningCheck(string id, string name, string groupId)
        {
            var check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

        /// <summary>
        /// Arguments to BuildTxParameterSetCheck go in the order id, group, name, description,
        /// categories, rules, failure message; the 21 rules come from BuildTxPipeParameterRules.
        /// </summary>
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

        private CheckDefinition BuildTxPipeSystemCheck(IEnumerable<string> categories)
        {
            // Passes "Piping" as the system kind and null as the final argument to the shared MEP
            // system builder.
            return BuildMepSystemCheck(
                "TX-PIPE-002",
                "TX-G04_PIPELINES",
                "Реальная система технологических трубопроводов",
                categories,
                "Piping",
                null);
        }

        /// <summary>
        /// Targets only OST_MEPSpaces with five rules; the name and number rules include English
        /// aliases "Space Name" and "Space Number", and the floor rule accepts "ADSK_Этаж" or
        /// "Level".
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
        /// Each ParamRule call takes the primary parameter name first, followed by zero or more
        /// aliases; a new array is built on every call. The list mixes built-in system parameters
        /// with ADSK_ and SSL_ shared parameters, 21 rules in total.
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
        /// Nineteen rules; unlike the pipe set it adds space, floor, position and the three
        /// ADSK_Размер dimensions, and drops the system and slope rules.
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
    }
}
