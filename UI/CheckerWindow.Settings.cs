/*
 * Handles element display, the settings dialogs and the check set for the checker window. Showing
 * an element and opening the two settings dialogs all go through Revit-context runners rather than
 * being called directly. The EIR and model health settings are loaded from or written to their own
 * files. The Ensure*Checks methods build the model health checks and the per-discipline check
 * definitions and pass each one to UpsertCheck, but only when a check set with a checks list is
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        private void ShowElement(CheckResultRow row)
        {
            // The lambda captures row and ignores the argument the runner passes to it.
            RunInRevitContext(_ => ShowElementCore(row));
        }

        private void OpenParameterSettings(object sender, RoutedEventArgs e)
        {
            OpenSettingsInRevitContext(OpenParameterSettingsCore);
        }

        private void OpenEirSettings(object sender, RoutedEventArgs e)
        {
            OpenSettingsInRevitContext(OpenEirSettingsCore);
        }

        private static void AddElementParameterNames(ISet<string> names, Element element)
        {
            if (element == null) return;
            // A null parameter or definition yields a null name, which AddParameterName drops. Any
            // exception during enumeration is swallowed, so names added before the failure stay in
            // the set.
            try { foreach (Parameter parameter in element.Parameters) AddParameterName(names, parameter?.Definition?.Name); }
            catch { }
        }

        private static void AddParameterName(ISet<string> names, string name)
        {
            // Blank or whitespace-only names are skipped, and the rest are stored trimmed, so "
            // Mark " is added as "Mark".
            if (!string.IsNullOrWhiteSpace(name)) names.Add(name.Trim());
        }

        private void LoadEirSettings()
        {
            // Replaces the whole settings object with the one returned for the discipline selected
            // at the time of the call.
            _eirSettings = _eirService.EnsureEmbeddedSettings(_selectedDiscipline);
        }

        private void SaveEirSettings()
        {
            _eirService.SaveSettings(GetEirSettingsPath(), _eirSettings);
        }

        private void SaveModelHealthSettings()
        {
            var path = GetModelHealthSettingsPath();
            // Creates the target folder first so the first save into a new location does not fail,
            // and it does nothing if the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The UTF8Encoding(true) instance makes WriteAllText emit a byte order mark at the
            // start of the file.
            File.WriteAllText(path, _serializer.Serialize(_modelHealthSettings), new UTF8Encoding(true));
        }

        private void EnsureModelHealthChecks()
        {
            // With no check set or checks list there is nothing to merge into, so none of the
            // three checks is built.
            if (_checkset?.checks == null) return;
            UpsertCheck(BuildPinnedElementsCheck());
            UpsertCheck(BuildUnplacedViewsCheck());
            UpsertCheck(BuildGridsAndLinksPinnedCheck());
        }

        private void EnsureArChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildArChecks()) UpsertCheck(check);
        }
        private void EnsureKrChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildKrChecks()) UpsertCheck(check);
        }
        private void EnsureVkChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildVkChecks()) UpsertCheck(check);
        }
        private void EnsurePtChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildPtChecks()) UpsertCheck(check);
        }
        private void EnsureOvChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildOvChecks()) UpsertCheck(check);
        }
        private void EnsureEomChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildEomChecks()) UpsertCheck(check);
        }
        private void EnsureSsChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildSsChecks()) UpsertCheck(check);
        }
        private void EnsureTxChecks()
        {
            if (_checkset?.checks == null) return;
            foreach (var check in BuildTxChecks()) UpsertCheck(check);
        }

        private CheckDefinition BuildArRoomLevelCheck()
        {
            // Starts from the generic level-assigned check for OST_Rooms and then overrides the
            // group, name and texts, so the ID passed here is the one the check keeps.
            var check = BuildLevelAssignedCheck("AR-ROM-003", new[] { "OST_Rooms" });
            check.groupId = "AR-G03_ROOMS";
            check.name = "Помещениям назначен уровень";
            check.description = "Проверяет наличие назначенного уровня. Соответствие этажу и фактическое положение помещения не проверяются.";
            check.failureMessage = "У помещения не найден назначенный уровень.";
            return check;
        }
    }
}
