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
using BimModelChecker.Plugin;
using BimModelChecker.Services;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        private static VisualStatus GetVisualStatus(CheckResultRow summary)
        {
            switch (summary?.Status)
            {
                case "Passed": return new VisualStatus("✓ Пройдено", "#E9F7F0", "#18775C", "#E9F7F0");
                case "Failed": return new VisualStatus("× Ошибки модели", "#FFF0F4", "#BE315A", "#FFF0F4");
                case "Warning": return new VisualStatus("! Предупреждение", "#FFF5DF", "#926012", "#FFF5DF");
                case "Manual": return new VisualStatus("! Вручную", "#FFF5DF", "#926012", "#FFF5DF");
                case "NotApplicable": return new VisualStatus("— Не применимо", "#F1F1F6", "#727189", "#E6E4F1");
                case "ConfigurationError": return new VisualStatus("! Настройка", "#FFF5DF", "#926012", "#FFF5DF");
                case "NotSupported": return new VisualStatus("— Недоступно", "#F1F1F6", "#727189", "#E6E4F1");
                default: return new VisualStatus("× Сбой проверки", "#FFF0F4", "#BE315A", "#FFF0F4");
            }
        }

        private void ShowElementFromButton(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.Tag is CheckResultRow row) ShowElement(row);
        }

        private void ShowElement(CheckResultRow row)
        {
            // Selection and view changes go through the Revit context rather than straight from
            // the WPF click handler, because the Revit API accepts them only there.
            RunInRevitContext(_ => ShowElementCore(row));
        }

        private void ShowElementCore(CheckResultRow row)
        {
            if (row == null || string.IsNullOrWhiteSpace(row.UniqueId)) return;
            var element = _uiDocument.Document.GetElement(row.UniqueId);
            if (element == null)
            {
                MessageBox.Show(this, "Элемент не найден в активной модели.", "AlreDex", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // A non-template view that is not a sheet is opened directly instead of being
            // selected; templates and sheets fall through and are selected like ordinary elements.
            if (element is View view && !view.IsTemplate && !(view is ViewSheet))
            {
                _uiDocument.ActiveView = view;
                return;
            }
            SelectAndShowElements(new[] { element.Id });
        }

        private void SelectAndShowElements(ICollection<ElementId> ids)
        {
            if (ids == null || ids.Count == 0) return;
            // Null, invalid and deleted ids are dropped and duplicates removed, so ShowElements
            // receives only elements present in the document; if none remain, nothing changes.
            var validIds = ids.Where(id => id != null && id != ElementId.InvalidElementId && _uiDocument.Document.GetElement(id) != null).Distinct().ToList();
            if (validIds.Count == 0) return;
            // The selection is cleared before any view switch so the old selection is not carried
            // into the new view; the new ids are set only after ShowElements has zoomed to them.
            _uiDocument.Selection.SetElementIds(new List<ElementId>());
            var view = GetSelectionView();
            // The view is switched only when it differs from the active one, to avoid reactivating
            // the current view.
            if (view != null && _uiDocument.ActiveView.Id != view.Id) _uiDocument.ActiveView = view;
            _uiDocument.ShowElements(validIds);
            _uiDocument.Selection.SetElementIds(validIds);
            _uiDocument.RefreshActiveView();
        }

        private View GetSelectionView()
        {
            var active = _uiDocument.ActiveView;
            // The active view is kept when it can show model elements; otherwise the first
            // non-perspective 3D view is preferred, then any non-template, non-sheet view. The
            // result can be null in a document with no such view.
            if (active != null && !active.IsTemplate && !(active is ViewSheet)) return active;
            var document = _uiDocument.Document;
            var view3d = new FilteredElementCollector(document).OfClass(typeof(View3D)).Cast<View3D>()
                .FirstOrDefault(v => !v.IsTemplate && !v.IsPerspective);
            return view3d ?? new FilteredElementCollector(document).OfClass(typeof(View)).Cast<View>()
                .FirstOrDefault(v => !v.IsTemplate && !(v is ViewSheet));
        }

        private void OpenParameterSettings(object sender, RoutedEventArgs e)
        {
            OpenSettingsInRevitContext(OpenParameterSettingsCore);
        }

        private void OpenSettingsInRevitContext(Action open)
        {
            // Ignored while a check run is in progress or another settings dialog is already
            // queued, so repeated clicks cannot open two dialogs or change the checkset during a
            // run.
            if (_isRunning || _settingsPending) return;
            _settingsPending = true;
            // The flag is cleared in the finally once the deferred action runs; if
            // RunInRevitContext returns false the action was never queued, so it is cleared here
            // instead, otherwise both settings buttons would stay blocked for the rest of the
            // session.
            if (!RunInRevitContext(_ => { try { open(); } finally { _settingsPending = false; } }))
                _settingsPending = false;
        }

        private void OpenParameterSettingsCore()
        {
            if (_checkset == null)
            {
                MessageBox.Show(this, "Сначала загрузите JSON-набор проверок.", "AlreDex", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            ReconcileParameterProfile();
            // Keys are matched case-insensitively, so rows whose keys differ only by case would
            // make ToDictionary throw.
            var rowByName = _parameterProfile.Rows.ToDictionary(row => row.Key, row => row, StringComparer.OrdinalIgnoreCase);
            var attributeGroups = BuildParameterMappingGroups(rowByName);
            var referencedRows = rowByName.Values.OrderBy(r => r.DisplayName).ToList();
            var window = new ParameterMappingWindow(referencedRows, _modelHealthSettings, attributeGroups, CollectAvailableParameterNames(), _selectedDiscipline){ Owner = this };
            // The dialog saves drafts through this callback while it is still open; the report and
            // checks are rebuilt only after it closes with true.
            window.SaveRequested = () => SaveParameterSettingsDraft(window);
            if (window.ShowDialog() == true)
            {
                // Rebuilding the built-in checks after saving pulls the new model-health
                // thresholds into the rule dictionaries, since each check copies the limit at
                // build time.
                EnsureDisciplineChecks();
                InvalidateReport();
                ShowSelectionView();
                _status.Text = $"Настройки сохранены. Атрибутов: {_parameterProfile.Rows.Count(row => !row.IsDeleted)}. Пороги здоровья модели обновлены.";
            }
        }

        private IList<ParameterMappingGroup> BuildParameterMappingGroups(IDictionary<string, ParameterMappingRow> rowByName)
        {
            var groups = new List<ParameterMappingGroup>();
            foreach (var stage in GetStageSpecs())
            {
                var group = new ParameterMappingGroup{ Title = stage.Title };
                // AR-EIR-001 and AR-EIR-002 are skipped here; their parameters are configured
                // through the EIR settings window rather than this mapping.
                foreach (var check in stage.Checks.Where(c => !string.Equals(c.Id, "AR-EIR-001", StringComparison.OrdinalIgnoreCase) && !string.Equals(c.Id, "AR-EIR-002", StringComparison.OrdinalIgnoreCase)))
                {
                    // Each stage check can point at several rules; their parameter names are
                    // merged case-insensitively and sorted, and ids with no matching rule are
                    // skipped.
                    var names = GetRuleIds(check).Select(FindCheck).Where(c => c?.rule != null).SelectMany(c => ExtractParameterDisplayNames(c.rule)).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(n => n).ToList();
                    var mappingCheck = new ParameterMappingCheck{ Title = check.Title, DescriptionLines = check.DescriptionLines?.ToList() ?? new List<string>() };
                    foreach (var name in names)
                    {
                        var row = GetOrCreateMappingRow(rowByName, name);
                        // A row referenced by a built-in rule is never marked custom, even if it
                        // was created earlier as a custom row.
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
        /// A missing row is created with the display name as both key and Revit parameter name, and
        /// is added to the shared dictionary so later checks reuse the same instance.
        /// </summary>
        private static ParameterMappingRow GetOrCreateMappingRow(IDictionary<string, ParameterMappingRow> rowByName, string displayName)
        {
            if (!rowByName.TryGetValue(displayName, out var row))
            {
                row = new ParameterMappingRow { Key = displayName, DisplayName = displayName, RevitParameterName = displayName };
                rowByName[displayName] = row;
            }
            return row;
        }

        private void OpenEirSettings(object sender, RoutedEventArgs e)
        {
            OpenSettingsInRevitContext(OpenEirSettingsCore);
        }

        private void OpenEirSettingsCore()
        {
            if (_checkset == null)
            {
                MessageBox.Show(this, "Сначала загрузите JSON-набор проверок.", "AlreDex", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                LoadEirSettings();
                var window = new EirSettingsWindow(_eirSettings.MatrixPath, _eirSettings.MappingPath, _eirSettings.CustomRequirementsPath, _eirSettings.CustomMappingPath, CollectAvailableParameterNames()) { Owner = this };
                window.ShowDialog();
                // Closing the dialog without saving leaves the current settings and report as they
                // were.
                if (!window.HasSavedChanges) return;

                _eirSettings = new CorporateEirSettings
                {
                    MatrixPath = window.MatrixPath,
                    MappingPath = window.MappingPath,
                    CustomRequirementsPath = window.CustomRequirementsPath,
                    CustomMappingPath = window.CustomMappingPath
                };
                // The report is invalidated before the new settings are saved and applied, so a
                // failure part way through still leaves no stale results. Any exception is shown
                // in the error box.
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

        private IList<string> CollectAvailableParameterNames()
        {
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            var document = _uiDocument?.Document;
            if (document == null) return names.ToList();

            try
            {
                var iterator = document.ParameterBindings.ForwardIterator();
                iterator.Reset();
                while (iterator.MoveNext())
                    AddParameterName(names, iterator.Key?.Name);
            }
            catch
            {
            }

            // Include project parameters that exist as definitions.
            using (var collector = new FilteredElementCollector(document).OfClass(typeof(ParameterElement)))
            foreach (ParameterElement parameter in collector)
                AddParameterName(names, parameter.GetDefinition()?.Name);

            AddElementParameterNames(names, document.ProjectInformation);
            using (var collector = new FilteredElementCollector(document).WhereElementIsElementType())
            foreach (var element in collector)
                AddElementParameterNames(names, element);

            // Only one instance per type is read, because instances of the same type share
            // parameter names. Elements without a type are grouped by category id, .NET class and,
            // for views, view type. For example, two walls of type 123 share the key "type:123".
            var observedTypes = new HashSet<string>(StringComparer.Ordinal);
            using (var collector = new FilteredElementCollector(document).WhereElementIsNotElementType())
            foreach (var element in collector)
            {
                // A null or missing type id maps to -1, which selects the typeless grouping key.
                long typeId = RevitId.Value(element.GetTypeId(), -1L);
                string key = typeId == -1L
                    ? RevitId.Value(element.Category?.Id, 0L).ToString() + ":" + element.GetType().FullName + (element is View view ? ":" + view.ViewType : string.Empty)
                    : "type:" + typeId.ToString();
                if (!observedTypes.Add(key)) continue;
                AddElementParameterNames(names, element);
            }

            return names.ToList();
        }

        private static void AddElementParameterNames(ISet<string> names, Element element)
        {
            if (element == null) return;
            // Errors while reading one element's parameters are ignored so a single bad element
            // does not stop the collection.
            try { foreach (Parameter parameter in element.Parameters) AddParameterName(names, parameter?.Definition?.Name); }
            catch { }
        }

        private static void AddParameterName(ISet<string> names, string name)
        {
            // Names are trimmed, and the set compares them case-insensitively, so " Mark" and
            // "mark" give a single entry.
            if (!string.IsNullOrWhiteSpace(name)) names.Add(name.Trim());
        }

        private void LoadEirSettings()
        {
            _eirSettings = _eirService.EnsureEmbeddedSettings(_selectedDiscipline);
        }

        private void SaveEirSettings()
        {
            _eirService.SaveSettings(GetEirSettingsPath(), _eirSettings);
        }

        private void LoadModelHealthSettings()
        {
            var path = GetModelHealthSettingsPath();
            // A missing file, or JSON that deserializes to null, falls back to default thresholds.
            if (!File.Exists(path)) { _modelHealthSettings = new ModelHealthSettings(); return; }
            _modelHealthSettings = _serializer.Deserialize<ModelHealthSettings>(File.ReadAllText(path, Encoding.UTF8)) ?? new ModelHealthSettings();
        }

        private void SaveModelHealthSettings()
        {
            var path = GetModelHealthSettingsPath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The file is written as UTF-8 with a byte-order mark, and the folder is created first
            // if it is absent.
            File.WriteAllText(path, _serializer.Serialize(_modelHealthSettings), new UTF8Encoding(true));
        }

        private static string GetModelHealthSettingsPath()
        {
            return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EldaRio"), "model-health-settings.json");
        }

        private void EnsureModelHealthChecks()
        {
            // With no checkset loaded this does nothing, and the same holds for every discipline
            // method below.
            if (_checkset?.checks == null) return;
            UpsertCheck(BuildPinnedElementsCheck());
            UpsertCheck(BuildUnplacedViewsCheck());
            UpsertCheck(BuildGridsAndLinksPinnedCheck());
        }

        private void EnsureDisciplineChecks()
        {
            // The model-health checks are upserted for every discipline; an unrecognised
            // discipline code gets only these.
            EnsureModelHealthChecks();
            if (string.Equals(_selectedDiscipline, "AR", StringComparison.OrdinalIgnoreCase)) EnsureArChecks();
            else if (string.Equals(_selectedDiscipline, "KR", StringComparison.OrdinalIgnoreCase)) EnsureKrChecks();
            else if (string.Equals(_selectedDiscipline, "VK", StringComparison.OrdinalIgnoreCase)) EnsureVkChecks();
            else if (string.Equals(_selectedDiscipline, "PT", StringComparison.OrdinalIgnoreCase)) EnsurePtChecks();
            else if (string.Equals(_selectedDiscipline, "OV", StringComparison.OrdinalIgnoreCase)) EnsureOvChecks();
            else if (string.Equals(_selectedDiscipline, "EOM", StringComparison.OrdinalIgnoreCase)) EnsureEomChecks();
            else if (string.Equals(_selectedDiscipline, "SS", StringComparison.OrdinalIgnoreCase)) EnsureSsChecks();
            else if (string.Equals(_selectedDiscipline, "TX", StringComparison.OrdinalIgnoreCase)) EnsureTxChecks();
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
        private void UpsertCheck(CheckDefinition check)
        {
            // Ids match case-insensitively and only the first match is replaced, so an existing
            // definition with the same id is overwritten rather than duplicated, and order is
            // kept.
            var index = _checkset.checks.FindIndex(c => string.Equals(c.id, check.id, StringComparison.OrdinalIgnoreCase));
            if (index >= 0) _checkset.checks[index] = check; else _checkset.checks.Add(check);
        }

        private CheckDefinition BuildPinnedElementsCheck()
        {
            // The warning limit is copied from the current settings, so a threshold change has no
            // effect until this check is rebuilt.
            return new CheckDefinition { id = "AR-HLT-004", groupId = "G99_MODEL_STATISTICS", name = "Статистика закреплённых элементов", description = "Подсчитывает количество закреплённых элементов в модели.", enabled = true, required = false, severity = "Warning", automation = "automatic", target = new Dictionary<string, object> { ["scope"] = "Document" }, rule = new Dictionary<string, object> { ["type"] = "pinnedElementCount", ["warningLimit"] = _modelHealthSettings.PinnedElementsWarningLimit }, failureMessage = "Закреплённых элементов больше допустимого порога." };
        }

        private CheckDefinition BuildUnplacedViewsCheck()
        {
            return new CheckDefinition { id = "AR-HLT-005", groupId = "G99_MODEL_STATISTICS", name = "Статистика видов не на листах", description = "Подсчитывает количество видов, не размещённых на листах.", enabled = true, required = false, severity = "Warning", automation = "automatic", target = new Dictionary<string, object> { ["scope"] = "Document" }, rule = new Dictionary<string, object> { ["type"] = "unplacedViewCount", ["warningLimit"] = _modelHealthSettings.UnplacedViewsWarningLimit }, failureMessage = "Видов вне листов больше допустимого порога." };
        }

        private CheckDefinition BuildGridsAndLinksPinnedCheck()
        {
            return new CheckDefinition { id = "AR-HLT-006", groupId = "G01_MODEL_HEALTH", name = "Оси и связи закреплены", description = "Проверяет, что все оси, Revit-связи и CAD-ссылки закреплены.", enabled = true, required = true, severity = "Error", automation = "automatic", target = new Dictionary<string, object> { ["scope"] = "Document" }, rule = new Dictionary<string, object> { ["type"] = "gridsAndLinksPinned" }, failureMessage = "Ось или связь не закреплена." };
        }

        private IList<CheckDefinition> BuildArChecks()
        {
            // The level checks use the same categories without OST_GenericModel.
            var categories = new[] { "OST_Walls","OST_Floors","OST_Roofs","OST_Doors","OST_Windows","OST_Stairs","OST_Ramps","OST_Railings","OST_CurtainWallPanels","OST_CurtainWallMullions","OST_GenericModel" };
            var levelCategories = new[] { "OST_Walls","OST_Floors","OST_Roofs","OST_Doors","OST_Windows","OST_Stairs","OST_Ramps","OST_Railings","OST_CurtainWallPanels","OST_CurtainWallMullions" };
            var doorWindow = new[] { "OST_Doors","OST_Windows" };
            var walls = new[] { "OST_Walls" };
            var stairsRamps = new[] { "OST_Stairs","OST_Ramps" };
            return new List<CheckDefinition>
            {
                BuildWarningCheck("AR-HLT-001", "Критичные предупреждения Revit отсутствуют"),
                BuildInPlaceCheck("AR-HLT-002", "Модели в контексте", categories),
                BuildCadImportCheck("AR-HLT-003"),
                BuildPinnedElementsCheck("AR-HLT-004"),
                BuildUnplacedViewsCheck("AR-HLT-005"),
                BuildGridsAndLinksPinnedCheck("AR-HLT-006"),
                BuildLevelAssignedCheck("AR-LVL-001", levelCategories),
                BuildLevelNameCheck("AR-LVL-002", levelCategories),
                BuildOutsideDistanceCheck("AR-LOC-001", categories),
                BuildArRoomAreaCheck(), BuildArRoomLevelCheck(), BuildArDoorWindowMirroredCheck(doorWindow), BuildArDoorWindowHostCheck(doorWindow), BuildArDoorRoomAssignmentCheck(), BuildArWallLevelBindingsCheck(walls), BuildArWallAttachmentManualCheck(), BuildArStairRampLevelCheck(stairsRamps), BuildArStairRampRequirementsCheck(stairsRamps)
            };
        }

        private CheckDefinition BuildArRoomAreaCheck()
        {
            // The "Площадь" alias lets the rule find the area parameter under its localized name
            // as well.
            return new CheckDefinition { id = "AR-ROM-002", groupId = "AR-G03_ROOMS", name = "Помещения с площадью 0", description = "Проверяет, что помещение имеет корректные границы и площадь больше 0.", enabled = true, required = true, severity = "Error", automation = "automatic", target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = new[] { "OST_Rooms" } }, rule = new Dictionary<string, object> { ["type"] = "parameterGreaterThan", ["name"] = "Area", ["aliases"] = new[] { "Площадь" }, ["value"] = 0 }, failureMessage = "Помещение имеет нулевую площадь или некорректные границы." };
        }

        private CheckDefinition BuildArRoomLevelCheck()
        {
            // The level-assigned rule is reused and only its group, texts and id are changed to
            // apply to rooms.
            var check = BuildLevelAssignedCheck("AR-ROM-003", new[] { "OST_Rooms" });
            check.groupId = "AR-G03_ROOMS";
            check.name = "Помещениям назначен уровень";
            check.description = "Проверяет наличие назначенного уровня. Соответствие этажу и фактическое положение помещения не проверяются.";
            check.failureMessage = "У помещения не найден назначенный уровень.";
            return check;
        }

        private CheckDefinition BuildArDoorWindowMirroredCheck(IEnumerable<string> categories)
        {
            // The rule compares against the string "False", so it passes only for non-mirrored
            // instances.
            return new CheckDefinition { id = "AR-DOW-005", groupId = "AR-G04_DOORS_WINDOWS", name = "Отзеркаленные двери/окна", description = "Проверяет системное свойство Mirrored у дверей и окон.", enabled = true, required = true, severity = "Error", automation = "automatic", target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() }, rule = new Dictionary<string, object> { ["type"] = "propertyEquals", ["property"] = "Mirrored", ["value"] = "False" }, failureMessage = "Дверь или окно отзеркалены." };
        }

        private CheckDefinition BuildArDoorWindowHostCheck(IEnumerable<string> categories)
        {
            return new CheckDefinition { id = "AR-DOW-006", groupId = "AR-G04_DOORS_WINDOWS", name = "Двери/окна имеют хост", description = "Проверяет, что двери и окна размещены в хосте.", enabled = true, required = true, severity = "Error", automation = "automatic", target = new Dictionary<string, object> { ["scope"] = "Document", ["categories"] = categories.ToArray() }, rule = new Dictionary<string, object> { ["type"] = "hostExists" }, failureMessage = "Дверь или окно не имеют корректного хоста." };
        }
    }
}
