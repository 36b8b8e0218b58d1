using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Microsoft.Win32;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        private readonly JsonChecksetService _jsonService = new JsonChecksetService();
        private readonly RuleEngine _ruleEngine = new RuleEngine();
        private readonly CsvExporter _csvExporter = new CsvExporter();
        private readonly ResultSummaryService _summaryService = new ResultSummaryService();
        private readonly CorporateEirService _eirService = new CorporateEirService();
        private readonly RevitExternalEventHandler _externalEventHandler = new RevitExternalEventHandler();
        private readonly JsonDataSerializer _serializer = new JsonDataSerializer { MaxJsonLength = int.MaxValue };
        private readonly ObservableCollection<CheckResultRow> _rows = new ObservableCollection<CheckResultRow>();
        private readonly Dictionary<string, string> _parameterMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ParameterMappingProfileService _parameterProfileService = new ParameterMappingProfileService();
        private readonly Dictionary<string, CheckBox> _checkBoxes = new Dictionary<string, CheckBox>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IList<string>> _checkBoxRuleIds = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Button> _disciplineButtons = new Dictionary<string, Button>(StringComparer.OrdinalIgnoreCase);
        private IList<CheckResultRow> _lastDetailRows = new List<CheckResultRow>();
        private IList<CheckResultRow> _lastSummaryRows = new List<CheckResultRow>();
        private string _reportFilter = "All";
        private string _selectedDiscipline = "AR";
        private CorporateEirSettings _eirSettings = new CorporateEirSettings();
        private ModelHealthSettings _modelHealthSettings = new ModelHealthSettings();
        private readonly List<long> _selectedPhaseIds = new List<long>();
        private readonly Dictionary<string, bool> _selectionState = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<CheckGroupSpec, CheckBox> _groupCheckBoxes = new Dictionary<CheckGroupSpec, CheckBox>();
        private readonly Dictionary<CheckGroupSpec, TextBlock> _groupCounts = new Dictionary<CheckGroupSpec, TextBlock>();

        internal CheckerWindow()
        {
            Title = "JalleFenManager";
            JalleFenTheme.Apply(this);
            Width = 1100;
            Height = 900;
            MinWidth = 900;
            MinHeight = 700;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = BuildContent();
            ConfigureHelpCommand();

            Closed += delegate
            {
                _externalEvent?.Dispose();
            };
        }

        /// <summary>
        /// Turning the phase filter on with nothing selected opens the phase dialog at once; if the
        /// user cancels or picks nothing, the checkbox is unchecked again.
        /// </summary>
        private void UsePhasesChecked(object sender, RoutedEventArgs e)
        {
            if (_selectedPhaseIds.Count == 0 && !OpenPhaseSelectionDialog())
            {
                _usePhasesCheckBox.IsChecked = false;
                return;
            }

            UpdatePhaseFilterState();
        }

        private bool OpenPhaseSelectionDialog()
        {
            var rows = BuildPhaseSelectionRows();
            if (rows.Count == 0)
            {
                MessageBox.Show(this, "В активном документе не найдены стадии проекта.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            var dialog = new PhaseSelectionWindow(rows) { Owner = this };
            // Cancel and an empty selection are treated alike: the previous _selectedPhaseIds are
            // kept and only the summary text is refreshed.
            if (dialog.ShowDialog() != true || dialog.SelectedPhaseIds.Count == 0)
            {
                UpdatePhaseFilterState();
                return false;
            }

            _selectedPhaseIds.Clear();
            _selectedPhaseIds.AddRange(dialog.SelectedPhaseIds);
            UpdatePhaseFilterState();
            return true;
        }

        private IList<PhaseSelectionRow> BuildPhaseSelectionRows()
        {
            var document = _uiDocument?.Document;
            if (document == null)
            {
                return new List<PhaseSelectionRow>();
            }

            var selected = new HashSet<long>(_selectedPhaseIds);
            var rows = new List<PhaseSelectionRow>();
            foreach (Phase phase in document.Phases)
            {
                // -1 is used when the phase id cannot be read; the same fallback is used in
                // BuildSelectedPhaseSummary so lookups stay consistent.
                var id = RevitId.Value(phase.Id, -1L);
                rows.Add(new PhaseSelectionRow
                {
                    Id = id,
                    Name = phase.Name,
                    IsSelected = selected.Count == 0 || selected.Contains(id)
                });
            }

            return rows;
        }

        private void UpdatePhaseFilterState()
        {
            var enabled = _usePhasesCheckBox?.IsChecked == true;
            if (_selectPhasesButton != null)
            {
                _selectPhasesButton.IsEnabled = enabled;
            }

            if (_phaseSummary == null)
            {
                return;
            }

            if (!enabled)
            {
                _phaseSummary.Text = "Стадии не учитываются";
                return;
            }

            var selectedPhases = BuildSelectedPhaseSummary();
            _phaseSummary.Text = string.IsNullOrWhiteSpace(selectedPhases)
                ? "Стадии не выбраны"
                : "Выбрано: " + selectedPhases;
        }

        private string BuildSelectedPhaseSummary()
        {
            var document = _uiDocument?.Document;
            if (document == null || _selectedPhaseIds.Count == 0)
            {
                return string.Empty;
            }

            var selected = new HashSet<long>(_selectedPhaseIds);
            return string.Join(
                ", ",
                document.Phases
                    .Cast<Phase>()
                    .Where(p => selected.Contains(RevitId.Value(p.Id, -1L)))
                    .Select(p => p.Name));
        }

        /// <summary>
        /// Re-selecting the current discipline does nothing, so the report and settings are not
        /// reset needlessly.
        /// </summary>
        private void SelectDiscipline(string discipline)
        {
            if (string.IsNullOrWhiteSpace(discipline) ||
                string.Equals(_selectedDiscipline, discipline, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _selectedDiscipline = discipline;
            // The report is invalidated before checks and EIR settings are reloaded, so no results
            // from the previous discipline stay visible.
            InvalidateReport();
            EnsureDisciplineChecks();
            LoadEirSettings();
            ApplyEirSettings(false);
            ApplyDisciplineButtonStates();
            ShowSelectionView();
            _title.Text = BuildWindowTitle();
            _status.Text = string.Format(
                "Выбран раздел {0}. Доступно разделов: {1}, пунктов проверок: {2}.",
                _selectedDiscipline,
                GetStageSpecs().Count,
                GetStageSpecs().SelectMany(g => g.Checks).Count());
        }

        private void ApplyDisciplineButtonStates()
        {
            foreach (var item in _disciplineButtons)
            {
                UpdateDisciplineButton(item.Value, string.Equals(item.Key, _selectedDiscipline, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static void UpdateDisciplineButton(Button button, bool selected)
        {
            button.Background = selected ? JalleFenTheme.Accent : Brushes.Transparent;
            button.Foreground = selected ? JalleFenTheme.OnAccent : JalleFenTheme.Muted;
            button.BorderBrush = Brushes.Transparent;
            button.FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal;
        }

        /// <summary>
        /// Revit API calls are only allowed inside a Revit API context, so the action is queued on
        /// the external event handler and run when Revit raises the event. Returns true only when
        /// Revit accepted the request or already had one pending; the queued action then runs
        /// later, not before this method returns.
        /// </summary>
        private bool RunInRevitContext(Action<UIApplication> action)
        {
            var queued = _externalEventHandler.Enqueue(app =>
            {
                try
                {
                    action(app);
                }
                catch (Exception ex)
                {
                    _status.Text = "Не удалось выполнить действие в Revit.";
                    MessageBox.Show(this, ex.Message, "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            });
            try
            {
                var result = _externalEvent.Raise();
                if (result == ExternalEventRequest.Accepted || result == ExternalEventRequest.Pending)
                {
                    return true;
                }

                throw new InvalidOperationException(result == ExternalEventRequest.TimedOut
                    ? "Revit временно не принял запрос. Повторите действие."
                    : "Revit отклонил запрос. Завершите текущую команду и повторите действие.");
            }
            catch (Exception ex)
            {
                // When Raise fails the queued action is withdrawn, so a later successful Raise
                // does not also run this stale request. Callers see false and must undo their own
                // state.
                _externalEventHandler.Cancel(queued);
                _status.Text = "Не удалось выполнить действие в Revit.";
                MessageBox.Show(this, ex.Message, "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// The built-in checkset file is rewritten from code on every load and then read back
        /// through the normal JSON path, so local edits to that file do not survive.
        /// </summary>
        private void TryLoadDefaultCheckset()
        {
            try
            {
                LoadModelHealthSettings();
                var path = GetBundledChecksetPath();
                SaveBundledCheckset(path);
                LoadCheckset(path);
            }
            catch (Exception ex)
            {
                ShowEmptyView();
                MessageBox.Show(this, ex.Message, "Ошибка встроенного набора проверок", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private string GetBundledChecksetPath()
        {
            var directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "BIMCareChecker");
            return Path.Combine(directory, "BIMCareChecker_Checkset.json");
        }

        private void SaveBundledCheckset(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // UTF8Encoding(true) writes a byte order mark, which helps editors detect the Cyrillic
            // text correctly.
            File.WriteAllText(path, _jsonService.ToJson(BuildBundledCheckset()), new UTF8Encoding(true));
        }

        private Checkset BuildBundledCheckset()
        {
            var checkset = new Checkset
            {
                schemaVersion = "1.0",
                checksetId = "BIMCareChecker.Revit2022",
                checksetName = "BIMCareChecker встроенный набор проверок",
                discipline = "ALL",
                description = "Встроенный пользовательский набор проверок BIMCareChecker. Файл пересоздается из кода при загрузке плагина.",
                language = "ru-RU",
                globalParameters = BuildDefaultGlobalParameters(),
                categorySets = new Dictionary<string, object>(),
                checks = new List<CheckDefinition>()
            };

            AddChecks(checkset, BuildArChecks());
            AddChecks(checkset, BuildKrChecks());
            AddChecks(checkset, BuildVkChecks());
            AddChecks(checkset, BuildPtChecks());
            AddChecks(checkset, BuildOvChecks());
            AddChecks(checkset, BuildEomChecks());
            AddChecks(checkset, BuildSsChecks());
            AddChecks(checkset, BuildTxChecks());
            return checkset;
        }

        private static Dictionary<string, object> BuildDefaultGlobalParameters()
        {
            var values = new Dictionary<string, object>();
            values["emptyValues"] = new[] { "<Нет>", "<None>", "Нет", "None", "Не задано", "N/A", "-" };
            values["forbiddenAuxiliaryLevelNameRegex"] = "(?i).*(врем|рабоч|aux|temp|ref|коп|копия|ось|разбив).*";
            values["allowedGenericModelTypeNameRegex"] = "(?i).*(задание|контроль|координац|отверст|проем|проём|зона|условн).*";
            return values;
        }

        /// <summary>
        /// Checks are merged by id, ignoring case. A later check with the same id replaces the
        /// earlier one in place and keeps its position. For example, if an "AR" builder and a "KR"
        /// builder both define "X1", the KR version wins.
        /// </summary>
        private static void AddChecks(Checkset checkset, IEnumerable<CheckDefinition> checks)
        {
            foreach (var check in checks)
            {
                var index = checkset.checks.FindIndex(c => string.Equals(c.id, check.id, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    checkset.checks[index] = check;
                }
                else
                {
                    checkset.checks.Add(check);
                }
            }
        }

        private void LoadJson(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Открыть JSON-набор проверок",
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            LoadCheckset(dialog.FileName);
        }

        /// <summary>
        /// Loading happens in a fixed order. Defaults fill any missing collections first, then
        /// selection and report state are reset, then health settings, discipline checks, parameter
        /// mappings and EIR settings are loaded before the view is built.
        /// </summary>
        private void LoadCheckset(string path)
        {
            try
            {
                _checkset = _jsonService.Load(path);

                if (_checkset.checks == null)
                {
                    _checkset.checks = new List<CheckDefinition>();
                }

                if (_checkset.globalParameters == null)
                {
                    _checkset.globalParameters = BuildDefaultGlobalParameters();
                }
                else
                {
                    // Only global keys missing from the file are added. Values the file already
                    // has are never overwritten by the defaults.
                    foreach (var defaultGlobal in BuildDefaultGlobalParameters())
                    {
                        if (!_checkset.globalParameters.ContainsKey(defaultGlobal.Key))
                        {
                            _checkset.globalParameters[defaultGlobal.Key] = defaultGlobal.Value;
                        }
                    }
                }

                if (_checkset.categorySets == null)
                {
                    _checkset.categorySets = new Dictionary<string, object>();
                }

                _checksetPath = path;
                _selectionState.Clear();
                InvalidateReport();
                LoadModelHealthSettings();
                EnsureDisciplineChecks();
                InitializeParameterMappings();
                LoadEirSettings();
                ApplyEirSettings(false);
                LoadParameterMappings();
                ShowSelectionView();
                _title.Text = BuildWindowTitle();
                _status.Text = string.Format(
                    "Загружен набор проверок. Доступно разделов: {0}, пунктов проверок: {1}.",
                    GetStageSpecs().Count,
                    GetStageSpecs().SelectMany(g => g.Checks).Count());
            }
            catch (Exception ex)
            {
                _checkset = null;
                _checksetPath = null;
                _parameterProfile = null;
                _parameterMappings.Clear();
                _selectionState.Clear();
                InvalidateReport();

                ShowSelectionView();
                UpdateSelectionStats();
                _title.Text = "Набор проверок не загружен";
                _status.Text = "Не удалось прочитать набор или его настройки. Проверьте файлы и откройте набор заново.";
                MessageBox.Show(this, ex.Message, "Ошибка чтения JSON", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// _isRunning guards against a second run while the first is queued or running. It is
        /// cleared on every path: in the finally inside the queued action, when queuing returns
        /// false, or when queuing throws.
        /// </summary>
        private void RunChecks(object sender, RoutedEventArgs e)
        {
            if (_isRunning)
            {
                return;
            }

            _isRunning = true;
            UpdateSelectionStats();
            _status.Text = "Выполняется проверка модели…";
            try
            {
                var queued = RunInRevitContext(_ =>
                {
                    try
                    {
                        RunChecksCore();
                    }
                    finally
                    {
                        _isRunning = false;
                        UpdateSelectionStats();
                    }
                });
                if (!queued)
                {
                    _isRunning = false;
                    UpdateSelectionStats();
                    _status.Text = "Не удалось запустить проверку. Повторите запуск.";
                }
            }
            catch (Exception ex)
            {
                _isRunning = false;
                UpdateSelectionStats();
                _status.Text = "Не удалось запустить проверку.";
                MessageBox.Show(this, ex.Message, "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RunChecksCore()
        {
            if (_checkset == null)
            {
                _status.Text = "Проверка не выполнена: загрузите набор проверок.";
                MessageBox.Show(this, "Сначала загрузите JSON-набор проверок.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var document = _uiDocument?.Document;
            if (document == null)
            {
                _status.Text = "Проверка не выполнена: активный документ Revit не найден.";
                MessageBox.Show(this, "Активный документ Revit не найден.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var selectedCheckIds = GetSelectedCheckIds();
            if (selectedCheckIds.Count == 0)
            {
                _status.Text = "Проверка не выполнена: выберите хотя бы одну проверку.";
                MessageBox.Show(this, "Выберите хотя бы одну проверку галочкой.", "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // With the phase filter off, an empty list is passed, so the rule engine gets no
                // phase ids.
                var phaseIds = _usePhasesCheckBox?.IsChecked == true
                    ? _selectedPhaseIds.ToList()
                    : new List<long>();
                // The filter can be checked with no phases remembered. The dialog is offered once
                // more and the run is cancelled if the user still selects nothing.
                if (_usePhasesCheckBox?.IsChecked == true && phaseIds.Count == 0)
                {
                    if (!OpenPhaseSelectionDialog())
                    {
                        _status.Text = "Проверка отменена: стадии не выбраны.";
                        return;
                    }

                    phaseIds = _selectedPhaseIds.ToList();
                }

                // The old report is dropped before the new run, so a failure below never leaves
                // the previous results on screen.
                InvalidateReport();
                CaptureReportSelection(selectedCheckIds);
                var ruleWatch = System.Diagnostics.Stopwatch.StartNew();
                _lastDetailRows = _ruleEngine.Run(
                    document,
                    _checkset,
                    selectedCheckIds,
                    _parameterMappings,
                    phaseIds);
                ruleWatch.Stop();
                var summaryWatch = System.Diagnostics.Stopwatch.StartNew();
                _lastSummaryRows = _summaryService.Build(_lastDetailRows, _checkset);

                _rows.Clear();
                foreach (var row in _lastSummaryRows)
                {
                    _rows.Add(row);
                }

                _lastRunAt = DateTime.Now;
                // The report opens on the most severe view present: errors if any summary row
                // failed, otherwise attention statuses, otherwise everything.
                _reportFilter = _lastSummaryRows.Any(r => r.Status == "Failed")
                    ? "Errors"
                    : _lastSummaryRows.Any(r => CheckStatuses.IsAttention(r.Status))
                        ? "Attention"
                        : "All";
                ShowReportView();
                // The summary timing also covers filling _rows and building the report view, not
                // just the summary service.
                summaryWatch.Stop();
                RunDiagnostics.Save(
                    _ruleEngine.LastRunTimings,
                    ruleWatch.Elapsed.TotalMilliseconds,
                    summaryWatch.Elapsed.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                // On failure the report is cleared again, so results partly set above are not
                // shown.
                InvalidateReport();
                ShowSelectionView();
                _status.Text = "Проверка завершилась с ошибкой. Повторите запуск после исправления причины.";
                MessageBox.Show(this, ex.ToString(), "Ошибка проверки", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A checkbox can stand for several rule ids through _checkBoxRuleIds; otherwise its own
        /// key is the rule id. Ids that FindCheck cannot resolve are dropped, and duplicates
        /// collapse case-insensitively.
        /// </summary>
        private ISet<string> GetSelectedCheckIds()
        {
            return _checkBoxes
                .Where(kv => kv.Value.IsChecked == true)
                .SelectMany(kv => _checkBoxRuleIds.TryGetValue(kv.Key, out var ids)
                    ? ids
                    : new[] { kv.Key })
                .Where(id => FindCheck(id) != null)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        private void ShowAllElements(IEnumerable<CheckResultRow> details)
        {
            // The rows are copied to a list now, because the Revit-side action runs later and the
            // source collection may change before then.
            var snapshot = details?.ToList() ?? new List<CheckResultRow>();
            RunInRevitContext(_ => ShowAllElementsCore(snapshot));
        }

        private void ShowAllElementsCore(IEnumerable<CheckResultRow> details)
        {
            // Elements are found by UniqueId; rows whose element no longer exists in the document
            // are skipped without a message.
            var ids = details
                .Where(r => !string.IsNullOrWhiteSpace(r.UniqueId))
                .Select(r => _uiDocument.Document.GetElement(r.UniqueId))
                .Where(e => e != null)
                .Select(e => e.Id)
                .ToList();

            if (ids.Count == 0)
            {
                return;
            }

            SelectAndShowElements(ids);
        }

        /// <summary>
        /// Each element id is copied once, one per line. The clipboard is left unchanged when no
        /// row has an element id.
        /// </summary>
        private static void CopyElementIds(IEnumerable<CheckResultRow> details)
        {
            var values = string.Join(Environment.NewLine,
                details.Where(r => r.ElementId.HasValue)
                    .Select(r => r.ElementId.Value.ToString())
                    .Distinct());
            if (!string.IsNullOrWhiteSpace(values))
            {
                Clipboard.SetText(values);
            }
        }

        /// <summary>
        /// The suggested file name comes from the first row's CheckId, so an empty list is rejected
        /// before the dialog opens.
        /// </summary>
        private void ExportDetailRows(IList<CheckResultRow> details)
        {
            if (details == null || details.Count == 0)
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                Title = "Экспортировать подробности",
                Filter = "CSV files (*.csv)|*.csv",
                FileName = details[0].CheckId + "_details.csv"
            };
            if (dialog.ShowDialog(this) == true)
            {
                _csvExporter.Export(dialog.FileName, details);
            }
        }

        /// <summary>
        /// Any status not listed, including null, is shown as a check failure.
        /// </summary>
        private static VisualStatus GetVisualStatus(CheckResultRow summary)
        {
            switch (summary?.Status)
            {
                case "Passed":
                    return new VisualStatus("✓ Пройдено", "#E9F7F0", "#18775C", "#E9F7F0");
                case "Failed":
                    return new VisualStatus("× Ошибки модели", "#FFF0F4", "#BE315A", "#FFF0F4");
                case "Warning":
                    return new VisualStatus("! Предупреждение", "#FFF5DF", "#926012", "#FFF5DF");
                case "Manual":
                    return new VisualStatus("! Вручную", "#FFF5DF", "#926012", "#FFF5DF");
                case "NotApplicable":
                    return new VisualStatus("— Не применимо", "#F1F1F6", "#727189", "#E6E4F1");
                case "ConfigurationError":
                    return new VisualStatus("! Настройка", "#FFF5DF", "#926012", "#FFF5DF");
                case "NotSupported":
                    return new VisualStatus("— Недоступно", "#F1F1F6", "#727189", "#E6E4F1");
                default:
                    return new VisualStatus("× Сбой проверки", "#FFF0F4", "#BE315A", "#FFF0F4");
            }
        }

        private void ShowElementFromButton(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && button.Tag is CheckResultRow row)
            {
                ShowElement(row);
            }
        }

        private void ShowElement(CheckResultRow row)
        {
            RunInRevitContext(_ => ShowElementCore(row));
        }
    }
}
