/*
 * Implements the checker window's navigation from result rows to model elements, opens the
 * parameter-mapping and requirement-matrix settings dialogs, collects parameter names available in
 * the open model, loads the model-health thresholds from a per-user JSON file, and builds the
 * check definitions for discipline "AR". The parts share the window's state: the Revit document
 * wrapper, the loaded check set, the parameter profile, the health and matrix settings, the
 * selected discipline and the running/pending flags. After the parameter dialog is confirmed, the
 * discipline checks are rebuilt and merged by id into the loaded check set, so they pick up the
 * new thresholds. The cached report is then invalidated and the window returns to its selection
 * view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Newtonsoft.Json;

namespace BimModelChecker.UI
{
    /// <summary>
    /// Главное окно плагина JalleFenManager.
    /// </summary>
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Resolves the row's UniqueId in the active document. A row that is null or has a blank id
        /// does nothing, and an id that no longer resolves shows an information box. Otherwise the
        /// element is either opened as a view or selected and zoomed to.
        /// </summary>
        private void ShowElementCore(CheckResultRow row)
        {
            if (row == null || string.IsNullOrWhiteSpace(row.UniqueId)) return;
            Element element = _uiDocument.Document.GetElement(row.UniqueId);
            if (element == null)
            {
                MessageBox.Show(this, "Элемент не найден в активной модели.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            View view = element as View;
            // Only an ordinary view is made active. A template or sheet falls through and is
            // handled like any other element, by selecting it.
            if (view != null && !view.IsTemplate && !(view is ViewSheet))
            {
                _uiDocument.ActiveView = view;
                return;
            }

            SelectAndShowElements(new[] { element.Id });
        }

        private void SelectAndShowElements(ICollection<ElementId> ids)
        {
            if (ids == null || ids.Count == 0) return;
            // Drops null ids, InvalidElementId, ids that no longer resolve in the document, and
            // duplicates. For example, {5, 5, invalid, deleted 9} becomes {5}. If nothing is left,
            // the method returns without touching the selection or the view.
            List<ElementId> validIds = ids
                .Where(id => id != null && id != ElementId.InvalidElementId && _uiDocument.Document.GetElement(id) != null)
                .Distinct()
                .ToList();
            if (validIds.Count == 0) return;

            // Clears the selection before any view switch. It is set again after ShowElements, so
            // the final selection is exactly validIds.
            _uiDocument.Selection.SetElementIds(new List<ElementId>());
            View view = GetSelectionView();
            // GetSelectionView returns the active view whenever it is usable. So the view only
            // changes when the active view is a template or a sheet.
            if (view != null && _uiDocument.ActiveView.Id != view.Id)
            {
                _uiDocument.ActiveView = view;
            }
            // ShowElements brings the elements into view in the now-active view. The selection and
            // the refresh follow, so the highlighted elements are the ones shown.
            _uiDocument.ShowElements(validIds);
            _uiDocument.Selection.SetElementIds(validIds);
            _uiDocument.RefreshActiveView();
        }

        /// <summary>
        /// Picks the view to show elements in. It prefers the active view, then the first
        /// non-template orthographic 3D view, then any non-template graphical view that is not a
        /// sheet; browsers, schedules and reports cannot be made active. It returns null if none
        /// exists.
        /// </summary>
        private View GetSelectionView()
        {
            View active = _uiDocument.ActiveView;
            if (active != null && !active.IsTemplate && !(active is ViewSheet)) return active;

            Document document = _uiDocument.Document;
            View3D view3d = new FilteredElementCollector(document)
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .FirstOrDefault(v => !v.IsTemplate && !v.IsPerspective);
            if (view3d != null) return view3d;

            return new FilteredElementCollector(document)
                .OfClass(typeof(View))
                .Cast<View>()
                .FirstOrDefault(v => !v.IsTemplate && !(v is ViewSheet) && new[]
                {
                    ViewType.FloorPlan, ViewType.CeilingPlan, ViewType.EngineeringPlan, ViewType.AreaPlan, ViewType.ThreeD,
                    ViewType.Section, ViewType.Elevation, ViewType.Detail, ViewType.DraftingView, ViewType.Legend
                }.Contains(v.ViewType));
        }

        /// <summary>
        /// Runs a settings dialog through RunInRevitContext and ignores the request while a check
        /// is running or another dialog is already queued. The pending flag is set before queuing.
        /// It is cleared in the finally block once the dialog returns, even if it throws, or at
        /// once when queuing fails, so a failed request does not block later ones.
        /// </summary>
        private void OpenSettingsInRevitContext(Action open)
        {
            if (_isRunning || _settingsPending) return;
            _settingsPending = true;
            bool queued = RunInRevitContext(_ =>
            {
                try
                {
                    open();
                }
                finally
                {
                    _settingsPending = false;
                }
            });
            if (!queued) _settingsPending = false;
        }

        /// <summary>
        /// Needs a loaded check set. After reconciling the profile, rows are indexed by Key without
        /// regard to case, so the profile must not hold two keys that differ only in case, or
        /// ToDictionary throws.
        /// </summary>
        private void OpenParameterSettingsCore()
        {
            if (_checkset == null)
            {
                MessageBox.Show(this, "Сначала загрузите JSON-набор проверок.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            ReconcileParameterProfile();
            Dictionary<string, ParameterMappingRow> rowByName = _parameterProfile.Rows.ToDictionary(row => row.Key, row => row, StringComparer.OrdinalIgnoreCase);
            // Building the groups can add new rows to rowByName. This is why the sorted row list
            // is taken from the dictionary afterwards and not from the profile.
            IList<ParameterMappingGroup> groups = BuildParameterMappingGroups(rowByName);
            List<ParameterMappingRow> rows = rowByName.Values.OrderBy(r => r.DisplayName).ToList();
            ParameterMappingWindow window = new ParameterMappingWindow(
                rows,
                _modelHealthSettings,
                groups,
                CollectAvailableParameterNames(),
                _selectedDiscipline) { Owner = this };
            // Lets the dialog save a draft while staying open. The follow-up work below runs only
            // when the dialog closes with a true result.
            window.SaveRequested = () => SaveParameterSettingsDraft(window);
            if (window.ShowDialog() == true)
            {
                // Rebuilding the discipline checks here carries the new thresholds from
                // _modelHealthSettings into the check definitions. The report is then invalidated
                // because its results were produced with the old rules.
                EnsureDisciplineChecks();
                InvalidateReport();
                ShowSelectionView();
                // Counts only rows not marked deleted, so rows removed in the dialog are excluded
                // from the reported attribute count.
                _status.Text = "Настройки сохранены. Атрибутов: " + _parameterProfile.Rows.Count(row => !row.IsDeleted)
                    + ". Пороги здоровья модели обновлены.";
            }
        }

        private IList<ParameterMappingGroup> BuildParameterMappingGroups(IDictionary<string, ParameterMappingRow> rowByName)
        {
            List<ParameterMappingGroup> groups = new List<ParameterMappingGroup>();
            // Makes one group per stage, holding one entry per check in that stage. A stage whose
            // checks are all skipped is left out of the result.
            foreach (CheckGroupSpec stage in GetStageSpecs())
            {
                ParameterMappingGroup group = new ParameterMappingGroup { Title = stage.Title };
                foreach (CheckSpec check in stage.Checks)
                {
                    // These two check ids are left out of the parameter mapping tree.
                    if (string.Equals(check.Id, "AR-EIR-001", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(check.Id, "AR-EIR-002", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    // Follows the check's rule ids to their definitions, skipping ids that do not
                    // resolve or have no rule. It gathers the parameter display names each rule
                    // mentions, removes blanks and case-insensitive duplicates, and sorts them. A
                    // check whose rules mention no parameters still gets an entry with an empty
                    // parameter list.
                    List<string> names = GetRuleIds(check)
                        .Select(FindCheck)
                        .Where(c => c?.rule != null)
                        .SelectMany(c => ExtractParameterDisplayNames(c.rule))
                        .Where(n => !string.IsNullOrWhiteSpace(n))
                        .Distinct(StringComparer.OrdinalIgnoreCase)
                        .OrderBy(n => n)
                        .ToList();
                    ParameterMappingCheck mappingCheck = new ParameterMappingCheck
                    {
                        Title = check.Title,
                        DescriptionLines = (check.DescriptionLines ?? Enumerable.Empty<string>()).ToList()
                    };
                    foreach (string name in names)
                    {
                        // The same row object is reused for a name that appears under several
                        // checks, so editing it in one place changes it everywhere. It is marked
                        // non-custom because a check refers to it.
                        ParameterMappingRow row = GetOrCreateMappingRow(rowByName, name);
                        row.IsCustom = false;
                        mappingCheck.Parameters.Add(row);
                    }
                    group.Checks.Add(mappingCheck);
                }
                if (group.Checks.Count > 0) groups.Add(group);
            }
            return groups;
        }

        /// <summary>
        /// Returns the existing row for a display name, matched without regard to case. If there is
        /// none, it creates one whose key, display name and Revit parameter name all equal that
        /// display name. It also stores the new row in the dictionary so later lookups share it.
        /// </summary>
        private static ParameterMappingRow GetOrCreateMappingRow(IDictionary<string, ParameterMappingRow> rowByName, string displayName)
        {
            ParameterMappingRow row;
            if (!rowByName.TryGetValue(displayName, out row))
            {
                row = new ParameterMappingRow
                {
                    Key = displayName,
                    DisplayName = displayName,
                    RevitParameterName = displayName
                };
                rowByName[displayName] = row;
            }
            return row;
        }

        private void OpenEirSettingsCore()
        {
            if (_checkset == null)
            {
                MessageBox.Show(this, "Сначала загрузите JSON-набор проверок.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            try
            {
                // Settings are reloaded before the dialog opens, so it starts from the stored
                // paths. The try block covers loading too, so a load failure is shown in the error
                // box.
                LoadEirSettings();
                EirSettingsWindow settingsWindow = new EirSettingsWindow(
                    _eirSettings.MatrixPath,
                    _eirSettings.MappingPath,
                    _eirSettings.CustomRequirementsPath,
                    _eirSettings.CustomMappingPath,
                    CollectAvailableParameterNames())
                {
                    Owner = this
                };
                settingsWindow.ShowDialog();
                // Closing the dialog without saving leaves the current settings, report and
                // mappings untouched.
                if (!settingsWindow.HasSavedChanges) return;
                _eirSettings = new CorporateEirSettings
                {
                    MatrixPath = settingsWindow.MatrixPath,
                    MappingPath = settingsWindow.MappingPath,
                    CustomRequirementsPath = settingsWindow.CustomRequirementsPath,
                    CustomMappingPath = settingsWindow.CustomMappingPath
                };
                // The order matters: the report is invalidated, the new paths are stored, and they
                // are applied with the flag true. Only then are the parameter mappings saved, so
                // the saved mappings reflect the applied matrices. If a step throws, the earlier
                // steps stay done and the error is shown in the message box.
                InvalidateReport();
                SaveEirSettings();
                ApplyEirSettings(true);
                SaveParameterMappings();
                ShowSelectionView();
                _status.Text = "Маппинг и матрицы параметров сохранены. Запустите проверку заново.";
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Ошибка EIR-настроек", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a sorted, case-insensitive list of parameter names. The sources are project
        /// parameter bindings, parameter elements, project information, every element type, and one
        /// sampled instance per key. Without an open document the list is empty.
        /// </summary>
        private IList<string> CollectAvailableParameterNames()
        {
            SortedSet<string> names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            Document document = _uiDocument?.Document;
            if (document == null) return names.ToList();

            try
            {
                // Errors while walking the binding map are swallowed, so the other sources are
                // still collected.
                DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
                iterator.Reset();
                while (iterator.MoveNext()) AddParameterName(names, iterator.Key?.Name);
            }
            catch
            {
            }

            using (FilteredElementCollector parameterCollector = new FilteredElementCollector(document).OfClass(typeof(ParameterElement)))
            {
                foreach (Element element in parameterCollector)
                {
                    ParameterElement parameter = (ParameterElement)element;
                    AddParameterName(names, parameter.GetDefinition()?.Name);
                }
            }

            AddElementParameterNames(names, document.ProjectInformation);
            using (FilteredElementCollector typeCollector = new FilteredElementCollector(document).WhereElementIsElementType())
            {
                foreach (Element type in typeCollector)
                {
                    AddElementParameterNames(names, type);
                }
            }

            HashSet<string> sampledInstances = new HashSet<string>(StringComparer.Ordinal);
            using (FilteredElementCollector instanceCollector = new FilteredElementCollector(document).WhereElementIsNotElementType())
            {
                foreach (Element element in instanceCollector)
                {
                    // An element with a type is keyed by that type id, for example "type:1234". An
                    // element whose type id resolves to -1 is keyed by category id, runtime class
                    // name and, for views, the view type. For example, a floor plan of class
                    // ViewPlan in category C gives "C:Autodesk.Revit.DB.ViewPlan:FloorPlan".
                    long typeId = RevitId.Value(element.GetTypeId(), -1L);
                    string key = typeId == -1L
                        ? RevitId.Value(element.Category?.Id, 0L).ToString() + ":"
                          + element.GetType().FullName + (element is View view ? ":" + view.ViewType : string.Empty)
                        : "type:" + typeId;
                    // Only the first element for each key is read, so the instance scan costs
                    // about one element per type and not one per instance.
                    if (!sampledInstances.Add(key)) continue;
                    AddElementParameterNames(names, element);
                }
            }

            return names.ToList();
        }

        /// <summary>
        /// A missing file or JSON that deserializes to null both give default settings. Read and
        /// parse errors are not caught here.
        /// </summary>
        private void LoadModelHealthSettings()
        {
            string path = GetModelHealthSettingsPath();
            if (!File.Exists(path))
            {
                _modelHealthSettings = new ModelHealthSettings();
                return;
            }
            _modelHealthSettings = _serializer.Deserialize<ModelHealthSettings>(File.ReadAllText(path, System.Text.Encoding.UTF8)) ?? new ModelHealthSettings();
        }

        /// <summary>
        /// The settings file sits in a fixed subfolder of the user's roaming application data, so
        /// it is shared by all models this user opens.
        /// </summary>
        private static string GetModelHealthSettingsPath()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(Path.Combine(appData, "BIMCareChecker"), "model-health-settings.json");
        }

        /// <summary>
        /// Model health checks are always ensured first. Then at most one discipline branch runs,
        /// matched without regard to case. An unknown or null discipline gets only the model health
        /// checks.
        /// </summary>
        private void EnsureDisciplineChecks()
        {
            EnsureModelHealthChecks();
            if (string.Equals(_selectedDiscipline, "AR", StringComparison.OrdinalIgnoreCase))
            {
                EnsureArChecks();
                return;
            }
            if (string.Equals(_selectedDiscipline, "KR", StringComparison.OrdinalIgnoreCase))
            {
                EnsureKrChecks();
                return;
            }
            if (string.Equals(_selectedDiscipline, "VK", StringComparison.OrdinalIgnoreCase)) { EnsureVkChecks(); return; }
            if (string.Equals(_selectedDiscipline, "PT", StringComparison.OrdinalIgnoreCase)) { EnsurePtChecks(); return; }
            if (string.Equals(_selectedDiscipline, "OV", StringComparison.OrdinalIgnoreCase)) { EnsureOvChecks(); return; }
            if (string.Equals(_selectedDiscipline, "EOM", StringComparison.OrdinalIgnoreCase)) { EnsureEomChecks(); return; }
            if (string.Equals(_selectedDiscipline, "SS", StringComparison.OrdinalIgnoreCase)) { EnsureSsChecks(); return; }
            if (string.Equals(_selectedDiscipline, "TX", StringComparison.OrdinalIgnoreCase)) EnsureTxChecks();
        }

        /// <summary>
        /// Replaces the first check with the same id, ignoring case, at its current position, or
        /// appends the check if none exists. Repeated Ensure calls therefore update checks instead
        /// of adding duplicates.
        /// </summary>
        private void UpsertCheck(CheckDefinition check)
        {
            int index = _checkset.checks.FindIndex(c => string.Equals(c.id, check.id, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) _checkset.checks[index] = check;
            else _checkset.checks.Add(check);
        }

        /// <summary>
        /// The warning limit is read from the current health settings when the definition is built.
        /// The check must therefore be rebuilt to reflect changed settings.
        /// </summary>
        private CheckDefinition BuildPinnedElementsCheck()
        {
            return new CheckDefinition
            {
                id = "AR-HLT-004",
                groupId = "G99_MODEL_STATISTICS",
                name = "Статистика закреплённых элементов",
                description = "Подсчитывает количество закреплённых элементов в модели.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "pinnedElementCount",
                    ["warningLimit"] = _modelHealthSettings.PinnedElementsWarningLimit
                },
                failureMessage = "Закреплённых элементов больше допустимого порога."
            };
        }

        /// <summary>
        /// Like the pinned-elements statistic, this reads its limit from the health settings at
        /// build time and reports it as a warning.
        /// </summary>
        private CheckDefinition BuildUnplacedViewsCheck()
        {
            return new CheckDefinition
            {
                id = "AR-HLT-005",
                groupId = "G99_MODEL_STATISTICS",
                name = "Статистика видов не на листах",
                description = "Подсчитывает количество видов, не размещённых на листах.",
                enabled = true,
                required = false,
                severity = "Warning",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "unplacedViewCount",
                    ["warningLimit"] = _modelHealthSettings.UnplacedViewsWarningLimit
                },
                failureMessage = "Видов вне листов больше допустимого порога."
            };
        }

        /// <summary>
        /// Unlike the two statistics checks, this one is required, reports an error and has no
        /// threshold, so any unpinned grid or link fails it.
        /// </summary>
        private CheckDefinition BuildGridsAndLinksPinnedCheck()
        {
            return new CheckDefinition
            {
                id = "AR-HLT-006",
                groupId = "G01_MODEL_HEALTH",
                name = "Оси и связи закреплены",
                description = "Проверяет, что все оси, Revit-связи и CAD-ссылки закреплены.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document" },
                rule = new Dictionary<string, object> { ["type"] = "gridsAndLinksPinned" },
                failureMessage = "Ось или связь не закреплена."
            };
        }

        /// <summary>
        /// Returns the definitions in a fixed order, with the category arrays shared between the
        /// checks that use them. placedCategories feeds the in-place and outside-distance checks,
        /// and levelPlaced feeds the two level checks.
        /// </summary>
        private IList<CheckDefinition> BuildArChecks()
        {
            string[] placedCategories = new[] { "OST_Walls", "OST_Floors", "OST_Roofs", "OST_Doors", "OST_Windows", "OST_Stairs", "OST_Ramps", "OST_Railings", "OST_CurtainWallPanels", "OST_CurtainWallMullions", "OST_GenericModel" };
            // This is the same as placedCategories but without OST_GenericModel, so generic models are
            // not checked for level.
            string[] levelPlaced = new[] { "OST_Walls", "OST_Floors", "OST_Roofs", "OST_Doors", "OST_Windows", "OST_Stairs", "OST_Ramps", "OST_Railings", "OST_CurtainWallPanels", "OST_CurtainWallMullions" };
            string[] doorWindow = new[] { "OST_Doors", "OST_Windows" };
            string[] wall = new[] { "OST_Walls" };
            string[] stairRamp = new[] { "OST_Stairs", "OST_Ramps" };
            // Every entry is built fresh with its own id, so upserting the list replaces same-id
            // checks from the loaded check set.
            return new List<CheckDefinition>
            {
                BuildWarningCheck("AR-HLT-001", "Критичные предупреждения Revit отсутствуют"),
                BuildInPlaceCheck("AR-HLT-002", "Модели в контексте", placedCategories),
                BuildCadImportCheck("AR-HLT-003"),
                BuildPinnedElementsCheck("AR-HLT-004"),
                BuildUnplacedViewsCheck("AR-HLT-005"),
                BuildGridsAndLinksPinnedCheck("AR-HLT-006"),
                BuildLevelAssignedCheck("AR-LVL-001", levelPlaced),
                BuildLevelNameCheck("AR-LVL-002", levelPlaced),
                BuildOutsideDistanceCheck("AR-LOC-001", placedCategories),
                BuildArRoomAreaCheck(),
                BuildArRoomLevelCheck(),
                BuildArDoorWindowMirroredCheck(doorWindow),
                BuildArDoorWindowHostCheck(doorWindow),
                BuildArDoorRoomAssignmentCheck(),
                BuildArWallLevelBindingsCheck(wall),
                BuildArWallAttachmentManualCheck(),
                BuildArStairRampLevelCheck(stairRamp),
                BuildArStairRampRequirementsCheck(stairRamp)
            };
        }

        /// <summary>
        /// Rooms pass only when Area, or its localized alias, is strictly greater than 0. A room
        /// with area exactly 0 fails.
        /// </summary>
        private CheckDefinition BuildArRoomAreaCheck()
        {
            return new CheckDefinition
            {
                id = "AR-ROM-002",
                groupId = "AR-G03_ROOMS",
                name = "Помещения с площадью 0",
                description = "Проверяет, что помещение имеет корректные границы и площадь больше 0.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object>
                {
                    ["scope"] = "Document",
                    ["categories"] = new[] { "OST_Rooms" }
                },
                rule = new Dictionary<string, object>
                {
                    ["type"] = "parameterGreaterThan",
                    ["name"] = "Area",
                    ["aliases"] = new[] { "Площадь" },
                    ["value"] = 0
                },
                failureMessage = "Помещение имеет нулевую площадь или некорректные границы."
            };
        }

        /// <summary>
        /// The rule compares the Mirrored property with the string "False", so an unmirrored door
        /// or window passes and a mirrored one fails.
        /// </summary>
        private CheckDefinition BuildArDoorWindowMirroredCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "AR-DOW-005",
                groupId = "AR-G04_DOORS_WINDOWS",
                name = "Отзеркаленные двери/окна",
                description = "Проверяет системное свойство Mirrored у дверей и окон.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
                rule = new Dictionary<string, object> { ["type"] = "propertyEquals", ["property"] = "Mirrored", ["value"] = "False" },
                failureMessage = "Дверь или окно отзеркалены."
            };
        }

        /// <summary>
        /// Fails any door or window for which the hostExists rule type finds no host.
        /// </summary>
        private CheckDefinition BuildArDoorWindowHostCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition
            {
                id = "AR-DOW-006",
                groupId = "AR-G04_DOORS_WINDOWS",
                name = "Двери/окна имеют хост",
                description = "Проверяет, что двери и окна размещены в хосте.",
                enabled = true,
                required = true,
                severity = "Error",
                automation = "automatic",
                target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() },
                rule = new Dictionary<string, object> { ["type"] = "hostExists" },
                failureMessage = "Дверь или окно не имеют корректного хоста."
            };
        }
    }
}
