using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WpfBrush = System.Windows.Media.Brush;
using WpfBrushes = System.Windows.Media.Brushes;
using WpfColor = System.Windows.Media.Color;
using WpfControl = System.Windows.Controls.Control;
using WpfCheckBox = System.Windows.Controls.CheckBox;
using WpfGrid = System.Windows.Controls.Grid;
using WpfStackPanel = System.Windows.Controls.StackPanel;
using WpfTextBlock = System.Windows.Controls.TextBlock;
using WpfButton = System.Windows.Controls.Button;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : System.Windows.Window
    {
        private readonly RuleEngine _ruleEngine = new RuleEngine();
        private readonly CsvExporter _csvExporter = new CsvExporter();
        private readonly ResultSummaryService _summaryService = new ResultSummaryService();
        private readonly CorporateEirService _eirService = new CorporateEirService();
        private readonly RevitExternalEventHandler _externalEventHandler = new RevitExternalEventHandler();
        private readonly ObservableCollection<CheckResultRow> _rows = new ObservableCollection<CheckResultRow>();
        private readonly Dictionary<string, string> _parameterMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ParameterMappingProfileService _parameterProfileService = new ParameterMappingProfileService();
        private readonly Dictionary<string, WpfCheckBox> _checkBoxes = new Dictionary<string, WpfCheckBox>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IList<string>> _checkBoxRuleIds = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, WpfButton> _disciplineButtons = new Dictionary<string, WpfButton>(StringComparer.OrdinalIgnoreCase);
        private readonly JsonChecksetService _jsonService = new JsonChecksetService();
        /// <summary>
        /// The length limit is raised to int.MaxValue so large checksets and reports are not
        /// rejected for their size.
        /// </summary>
        private readonly JsonDataSerializer _serializer = new JsonDataSerializer { MaxJsonLength = int.MaxValue };
        private IList<CheckResultRow> _lastDetailRows = new List<CheckResultRow>();
        private IList<CheckResultRow> _lastSummaryRows = new List<CheckResultRow>();
        private string _reportFilter = "All";
        private string _selectedDiscipline = "AR";
        private CorporateEirSettings _eirSettings = new CorporateEirSettings();
        private ModelHealthSettings _modelHealthSettings = new ModelHealthSettings();
        private readonly List<long> _selectedPhaseIds = new List<long>();
        private readonly Dictionary<string, bool> _selectionState = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<CheckGroupSpec, WpfCheckBox> _groupCheckBoxes = new Dictionary<CheckGroupSpec, WpfCheckBox>();
        private readonly Dictionary<CheckGroupSpec, WpfTextBlock> _groupCounts = new Dictionary<CheckGroupSpec, WpfTextBlock>();

        internal CheckerWindow()
        {
            Title = "JalleFenManager";
            JalleFenTheme.Apply(this);
            Width = 1100;
            Height = 900;
            MinWidth = 900;
            MinHeight = 700;
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            Content = BuildContent();
            ConfigureHelpCommand();
            // The external event is released when the window closes so Revit does not keep a
            // handler that points at a closed window.
            Closed += (_, _) => _externalEvent?.Dispose();
        }
        private void UsePhasesChecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no saved phases the dialog opens first; cancelling it or choosing nothing
            // unticks the box, so the filter is never left on with an empty phase list.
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
                System.Windows.MessageBox.Show(this, "В активном документе не найдены стадии проекта.", "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }

            var dialog = new PhaseSelectionWindow(rows) { Owner = this };
            // A confirmed dialog with zero phases counts as a cancel, and the previous selection
            // in _selectedPhaseIds is kept.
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

            var rows = document.Phases.Cast<Phase>()
                .Select(phase => new PhaseSelectionRow
                {
                    Id = RevitId.Value(phase.Id, -1),
                    Name = phase.Name,
                    IsSelected = true
                })
                .ToList();

            // On first open every phase starts ticked; after that only the phases saved earlier
            // are ticked.
            if (_selectedPhaseIds.Count == 0)
            {
                return rows;
            }

            var selected = _selectedPhaseIds.ToHashSet();
            foreach (var row in rows)
            {
                row.IsSelected = selected.Contains(row.Id);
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

            var summary = BuildSelectedPhaseSummary();
            _phaseSummary.Text = string.IsNullOrWhiteSpace(summary)
                ? "Стадии не выбраны"
                : "Выбрано: " + summary;
        }

        private string BuildSelectedPhaseSummary()
        {
            var document = _uiDocument?.Document;
            if (document == null || _selectedPhaseIds.Count == 0)
            {
                return string.Empty;
            }

            var selected = _selectedPhaseIds.ToHashSet();
            return string.Join(", ", document.Phases.Cast<Phase>()
                .Where(p => selected.Contains(RevitId.Value(p.Id, -1)))
                .Select(p => p.Name));
        }

        /// <summary>
        /// Choosing the discipline that is already active, or an empty one, does nothing, so the
        /// current report and selection are kept.
        /// </summary>
        private void SelectDiscipline(string discipline)
        {
            if (string.IsNullOrWhiteSpace(discipline) ||
                string.Equals(_selectedDiscipline, discipline, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _selectedDiscipline = discipline;
            // Results from another discipline are dropped before that discipline's checks and EIR
            // settings are loaded.
            InvalidateReport();
            EnsureDisciplineChecks();
            LoadEirSettings();
            ApplyEirSettings(false);
            ApplyDisciplineButtonStates();
            ShowSelectionView();
            _title.Text = BuildWindowTitle();
            _status.Text = $"Выбран раздел {_selectedDiscipline}. Доступно разделов: {GetStageSpecs().Count}, пунктов проверок: {GetStageSpecs().SelectMany(g => g.Checks).Count()}.";
        }

        private void ApplyDisciplineButtonStates()
        {
            foreach (var item in _disciplineButtons)
            {
                UpdateDisciplineButton(item.Value, string.Equals(item.Key, _selectedDiscipline, StringComparison.OrdinalIgnoreCase));
            }
        }

        private static void UpdateDisciplineButton(WpfButton button, bool selected)
        {
            button.Background = selected ? JalleFenTheme.Accent : WpfBrushes.Transparent;
            button.Foreground = selected ? JalleFenTheme.OnAccent : JalleFenTheme.Muted;
            button.BorderBrush = WpfBrushes.Transparent;
            button.FontWeight = selected ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal;
        }

        private bool RunInRevitContext(Action<UIApplication> action)
        {
            // The action is wrapped so an exception thrown inside Revit's event callback is
            // reported in the window instead of escaping into the external event handler.
            LinkedListNode<Action<UIApplication>> request = _externalEventHandler.Enqueue(app =>
            {
                try
                {
                    action(app);
                }
                catch (Exception exception)
                {
                    _status.Text = "Не удалось выполнить действие в Revit.";
                    System.Windows.MessageBox.Show(this, exception.Message, "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            });

            try
            {
                // Accepted and Pending both leave the queued action to run later; any other result
                // throws into the catch below, which removes the queued action so it never runs
                // after the user has been told it failed.
                ExternalEventRequest result = _externalEvent.Raise();
                if (result is ExternalEventRequest.Accepted or ExternalEventRequest.Pending)
                {
                    return true;
                }

                throw new InvalidOperationException(result == ExternalEventRequest.TimedOut
                    ? "Revit временно не принял запрос. Повторите действие."
                    : "Revit отклонил запрос. Завершите текущую команду и повторите действие.");
            }
            catch (Exception exception)
            {
                // Cancel must take the same node Enqueue returned, otherwise a refused request
                // would stay queued and run on a later Raise.
                _externalEventHandler.Cancel(request);
                _status.Text = "Не удалось выполнить действие в Revit.";
                System.Windows.MessageBox.Show(this, exception.Message, "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return false;
            }
        }


        /// <summary>
        /// The built-in checkset file is rewritten from code on every load, so edits made to it on
        /// disk are overwritten.
        /// </summary>
        private void TryLoadDefaultCheckset()
        {
            try
            {
                LoadModelHealthSettings();
                var bundledPath = GetBundledChecksetPath();
                SaveBundledCheckset(bundledPath);
                LoadCheckset(bundledPath);
            }
            catch (Exception exception)
            {
                ShowEmptyView();
                System.Windows.MessageBox.Show(this, exception.Message, "Ошибка встроенного набора проверок", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }


        private string GetBundledChecksetPath()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var dir = Path.Combine(appData, "BIMCareChecker");
            return Path.Combine(dir, "BIMCareChecker_Checkset.json");
        }

        private void SaveBundledCheckset(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Written as UTF-8 with a byte-order mark, because the Cyrillic names and regexes must
            // be read back correctly.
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
            return new Dictionary<string, object>
            {
                ["emptyValues"] = new[] { "<Нет>", "<None>", "Нет", "None", "Не задано", "N/A", "-" },
                ["forbiddenAuxiliaryLevelNameRegex"] = "(?i).*(врем|рабоч|aux|temp|ref|коп|копия|ось|разбив).*",
                ["allowedGenericModelTypeNameRegex"] = "(?i).*(задание|контроль|координац|отверст|проем|проём|зона|условн).*"
            };
        }

        /// <summary>
        /// Checks are matched by id regardless of case; a later builder's check replaces an earlier
        /// one with the same id in place and keeps its position, so the list holds no duplicate
        /// ids.
        /// </summary>
        private static void AddChecks(Checkset checkset, IEnumerable<CheckDefinition> checks)
        {
            foreach (var check in checks)
            {
                var existingIndex = checkset.checks.FindIndex(c => string.Equals(c.id, check.id, StringComparison.OrdinalIgnoreCase));
                if (existingIndex >= 0)
                {
                    checkset.checks[existingIndex] = check;
                }
                else
                {
                    checkset.checks.Add(check);
                }
            }
        }

        private void LoadJson(object sender, System.Windows.RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Открыть JSON-набор проверок",
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*"
            };

            if (dialog.ShowDialog(this) == true)
            {
                LoadCheckset(dialog.FileName);
            }
        }

        /// <summary>
        /// The order below matters: mappings are initialised before the EIR settings are applied
        /// and loaded after them, and the title and status are set once the view exists.
        /// </summary>
        private void LoadCheckset(string path)
        {
            try
            {
                _checkset = _jsonService.Load(path);
                _checkset.checks ??= new List<CheckDefinition>();
                if (_checkset.globalParameters == null)
                {
                    _checkset.globalParameters = BuildDefaultGlobalParameters();
                }
                else
                {
                    // Defaults are added only for keys the file lacks; values from the file always
                    // win.
                    foreach (var item in BuildDefaultGlobalParameters())
                    {
                        if (!_checkset.globalParameters.ContainsKey(item.Key))
                        {
                            _checkset.globalParameters[item.Key] = item.Value;
                        }
                    }
                }
                _checkset.categorySets ??= new Dictionary<string, object>();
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
                _status.Text = $"Загружен набор проверок. Доступно разделов: {GetStageSpecs().Count}, пунктов проверок: {GetStageSpecs().SelectMany(g => g.Checks).Count()}.";
            }
            catch (Exception exception)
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
                System.Windows.MessageBox.Show(this, exception.Message, "Ошибка чтения JSON", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void RunChecks(object sender, System.Windows.RoutedEventArgs e)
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
                // The callback runs later on the Revit API thread, so _isRunning is cleared in its
                // finally block rather than after RunInRevitContext returns; clearing it here
                // would let a second run start while the first is still queued.
                if (!RunInRevitContext(_ =>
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
                }))
                {
                    _isRunning = false;
                    UpdateSelectionStats();
                    _status.Text = "Не удалось запустить проверку. Повторите запуск.";
                }
            }
            catch (Exception exception)
            {
                _isRunning = false;
                UpdateSelectionStats();
                _status.Text = "Не удалось запустить проверку.";
                System.Windows.MessageBox.Show(this, exception.Message, "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        private void RunChecksCore()
        {
            if (_checkset == null)
            {
                _status.Text = "Проверка не выполнена: загрузите набор проверок.";
                System.Windows.MessageBox.Show(this, "Сначала загрузите JSON-набор проверок.", "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            var document = _uiDocument?.Document;
            if (document == null)
            {
                _status.Text = "Проверка не выполнена: активный документ Revit не найден.";
                System.Windows.MessageBox.Show(this, "Активный документ Revit не найден.", "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            var selectedCheckIds = GetSelectedCheckIds();
            if (selectedCheckIds.Count == 0)
            {
                _status.Text = "Проверка не выполнена: выберите хотя бы одну проверку.";
                System.Windows.MessageBox.Show(this, "Выберите хотя бы одну проверку галочкой.", "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return;
            }

            try
            {
                // An empty phase list is passed when the filter is off.
                var phaseIds = _usePhasesCheckBox.IsChecked == true
                    ? _selectedPhaseIds.ToList()
                    : new List<long>();
                // The filter box can be ticked while the saved list is empty, so the dialog is
                // opened again here; cancelling it stops the run before any report is cleared.
                if (_usePhasesCheckBox.IsChecked == true && phaseIds.Count == 0)
                {
                    if (!OpenPhaseSelectionDialog())
                    {
                        _status.Text = "Проверка отменена: стадии не выбраны.";
                        return;
                    }

                    phaseIds = _selectedPhaseIds.ToList();
                }
                // The old report is cleared only after every precondition has passed, so an
                // aborted start leaves the previous results on screen.
                InvalidateReport();
                CaptureReportSelection(selectedCheckIds);
                var sw = Stopwatch.StartNew();
                _lastDetailRows = _ruleEngine.Run(document, _checkset, selectedCheckIds, _parameterMappings, phaseIds);
                sw.Stop();
                var summaryWatch = Stopwatch.StartNew();
                _lastSummaryRows = _summaryService.Build(_lastDetailRows, _checkset);
                _rows.Clear();
                foreach (var row in _lastSummaryRows)
                {
                    _rows.Add(row);
                }
                _lastRunAt = DateTime.Now;
                // The initial report tab follows the worst status found: Errors if any row is
                // "Failed", otherwise Attention if any row needs attention, otherwise All.
                _reportFilter = _lastSummaryRows.Any(r => r.Status == "Failed")
                    ? "Errors"
                    : _lastSummaryRows.Any(r => CheckStatuses.IsAttention(r.Status))
                        ? "Attention"
                        : "All";
                ShowReportView();
                // The summary time covers building the summary, refilling the grid and switching
                // to the report view, not the rule engine itself.
                summaryWatch.Stop();
                RunDiagnostics.Save(_ruleEngine.LastRunTimings, sw.Elapsed.TotalMilliseconds, summaryWatch.Elapsed.TotalMilliseconds);
            }
            catch (Exception exception)
            {
                InvalidateReport();
                ShowSelectionView();
                _status.Text = "Проверка завершилась с ошибкой. Повторите запуск после исправления причины.";
                System.Windows.MessageBox.Show(this, exception.ToString(), "Ошибка проверки", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// A checkbox may stand for a group of rule ids; an unmapped box uses its own key as the
        /// id. Ids missing from the loaded checkset are dropped, and duplicates from overlapping
        /// groups are merged case-insensitively.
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
            // The rows are copied now because the selection runs later on the Revit thread, and
            // the source list may be replaced by another run before then.
            var snapshot = details?.ToList() ?? new List<CheckResultRow>();
            RunInRevitContext(_ => ShowAllElementsCore(snapshot));
        }

        private void ShowAllElementsCore(IEnumerable<CheckResultRow> details)
        {
            // Elements are resolved by UniqueId against the current document; rows whose element
            // has since been deleted are skipped, and nothing is selected when none remain.
            var elementIds = details
                .Where(r => !string.IsNullOrWhiteSpace(r.UniqueId))
                .Select(r => _uiDocument.Document.GetElement(r.UniqueId!))
                .Where(e => e != null)
                .Select(e => e!.Id)
                .ToList();

            if (elementIds.Count == 0)
            {
                return;
            }

            SelectAndShowElements(elementIds);
        }

        private static void CopyElementIds(IEnumerable<CheckResultRow> details)
        {
            // Element ids are taken without duplicates, one per line; the clipboard is left
            // unchanged when no row has an id.
            var text = string.Join(Environment.NewLine, details.Where(r => r.ElementId.HasValue).Select(r => r.ElementId!.Value.ToString()).Distinct());
            if (!string.IsNullOrWhiteSpace(text))
            {
                System.Windows.Clipboard.SetText(text);
            }
        }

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
    }
}
