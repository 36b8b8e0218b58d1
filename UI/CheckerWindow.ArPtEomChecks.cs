/*
 * Builds the check definitions for the AR, PT, EOM and SS sections of this window. Some methods
 * fill a CheckDefinition directly with id, group, severity, target categories and a rule
 * dictionary. Others take a definition from a shared helper and overwrite only its group or text
 * fields.
 */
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
        /// This check is optional with Warning severity. It targets every door in the document and
        /// uses the fromRoomToRoomAssigned rule.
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

        private CheckDefinition BuildArStairRampLevelCheck(IEnumerable<string> categories)
        {
            // The helper receives this id and the caller's categories unchanged. Only the group
            // and the three text fields are replaced afterwards, so severity and rule come from
            // the helper.
            CheckDefinition check = BuildLevelAssignedCheck("AR-GEO-005", categories);
            check.groupId = "AR-G05_GEOMETRY";
            check.name = "Лестницам и пандусам назначен уровень";
            check.description = "Проверяет наличие назначенного уровня. Геометрия лестницы или пандуса и соответствие этажу не проверяются.";
            check.failureMessage = "У лестницы или пандуса не найден назначенный уровень.";
            return check;
        }

        private IList<CheckDefinition> BuildPtChecks()
        {
            // The fire protection list is returned as is, without copying or filtering.
            return BuildFireProtectionChecks();
        }

        private CheckDefinition BuildEomWarningCheck(string id, string name, string groupId)
        {
            // The definition from BuildWarningCheck is kept, and only its group is reassigned to
            // place it under an EOM section.
            CheckDefinition check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }

        private CheckDefinition BuildEomConduitSizeCheck()
        {
            // This check is required with Error severity. The rule compares the Diameter
            // parameter, or one of its listed aliases, against the stored value 0.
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

        private CheckDefinition BuildSsWarningCheck(string id, string name, string groupId)
        {
            // This body is the same as BuildEomWarningCheck. Only the group passed in decides
            // which section the check lands in.
            CheckDefinition check = BuildWarningCheck(id, name);
            check.groupId = groupId;
            return check;
        }
    }
}
