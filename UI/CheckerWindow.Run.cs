/*
 * Loads a JSON checkset, keeps the discipline and phase filter in step, and runs the selected
 * checks inside Revit, then shows the results. A run goes from RunChecks through
 * RunInRevitContext, which queues a delegate on the external event handler and raises the Revit
 * external event. The queued delegate calls RunChecksCore, which passes the checkset, selected
 * check ids, parameter mappings and phase ids to the rule engine and builds summary rows for the
 * report view. The _checkset field is set by LoadCheckset, and RunChecksCore refuses to run while
 * it is null. The _isRunning flag stops a second run from being queued while one is still pending.
 */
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
        /// <summary>
        /// The phase dialog opens only when no phases are remembered. If it returns false, the
        /// checkbox is cleared so the filter is never left on with an empty selection.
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

        /// <summary>
        /// Joins the names of the active document's phases whose ids are in _selectedPhaseIds, in
        /// the document's phase order. Remembered ids that match no phase are dropped. The result
        /// is empty when there is no document or no selection.
        /// </summary>
        private string BuildSelectedPhaseSummary()
        {
            var document = _uiDocument?.Document;
            if (document == null || _selectedPhaseIds.Count == 0)
            {
                return string.Empty;
            }

            // Ids are read through RevitId.Value with -1 as the fallback and compared against this
            // set.
            var selected = new HashSet<long>(_selectedPhaseIds);
            return string.Join(
                ", ",
                document.Phases
                    .Cast<Phase>()
                    .Where(p => selected.Contains(RevitId.Value(p.Id, -1L)))
                    .Select(p => p.Name));
        }

        /// <summary>
        /// Blank names are ignored, and so is a repeat of the current discipline, compared
        /// case-insensitively. Choosing "AR" while "ar" is selected does not rebuild anything.
        /// </summary>
        private void SelectDiscipline(string discipline)
        {
            if (string.IsNullOrWhiteSpace(discipline) ||
                string.Equals(_selectedDiscipline, discipline, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            _selectedDiscipline = discipline;
            // The report is invalidated before the checks are rebuilt, so results from the
            // previous discipline never stay on screen. EIR settings are loaded and applied only
            // after EnsureDisciplineChecks has run.
            InvalidateReport();
            EnsureDisciplineChecks();
            LoadEirSettings();
            ApplyEirSettings(false);
            ApplyDisciplineButtonStates();
            ShowSelectionView();
            _title.Text = BuildWindowTitle();
            // GetStageSpecs is called twice. The first count is the number of groups, and the
            // second is the total number of checks across all groups.
            _status.Text = string.Format(
                "Выбран раздел {0}. Доступно разделов: {1}, пунктов проверок: {2}.",
                _selectedDiscipline,
                GetStageSpecs().Count,
                GetStageSpecs().SelectMany(g => g.Checks).Count());
        }

        /// <summary>
        /// A selected button gets the accent background, accent text and semi-bold weight. An
        /// unselected one is transparent with muted text. The border is always transparent.
        /// </summary>
        private static void UpdateDisciplineButton(Button button, bool selected)
        {
            button.Background = selected ? JalleFenTheme.Accent : Brushes.Transparent;
            button.Foreground = selected ? JalleFenTheme.OnAccent : JalleFenTheme.Muted;
            button.BorderBrush = Brushes.Transparent;
            button.FontWeight = selected ? FontWeights.SemiBold : FontWeights.Normal;
        }

        /// <summary>
        /// Returns true when Revit accepted the request or already has one pending. That means the
        /// action is queued to run later in Revit's context, not that it has finished.
        /// </summary>
        private bool RunInRevitContext(Action<UIApplication> action)
        {
            var queued = _externalEventHandler.Enqueue(app =>
            {
                // Exceptions from the action are caught inside the queued delegate and reported in
                // the window, so they do not propagate out of the delegate.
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

                // A timeout and any other rejection get different messages. Throwing sends both
                // into the same catch below.
                throw new InvalidOperationException(result == ExternalEventRequest.TimedOut
                    ? "Revit временно не принял запрос. Повторите действие."
                    : "Revit отклонил запрос. Завершите текущую команду и повторите действие.");
            }
            catch (Exception ex)
            {
                // Cancel receives the value Enqueue returned for this action. The caller then gets
                // false and handles the failed launch itself.
                _externalEventHandler.Cancel(queued);
                _status.Text = "Не удалось выполнить действие в Revit.";
                MessageBox.Show(this, ex.Message, "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// The file is BIMCareChecker_Checkset.json in a BIMCareChecker folder under the roaming
        /// application-data folder. No instance state is used.
        /// </summary>
        private string GetBundledChecksetPath()
        {
            var directory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "BIMCareChecker");
            return Path.Combine(directory, "BIMCareChecker_Checkset.json");
        }

        /// <summary>
        /// A new dictionary and new arrays are built on each call, so changing one checkset's
        /// globals never affects another's defaults.
        /// </summary>
        private static Dictionary<string, object> BuildDefaultGlobalParameters()
        {
            var values = new Dictionary<string, object>();
            // The values counted as empty, followed by two case-insensitive patterns: one for
            // auxiliary level names and one for the generic model type names that are allowed.
            values["emptyValues"] = new[] { "<Нет>", "<None>", "Нет", "None", "Не задано", "N/A", "-" };
            values["forbiddenAuxiliaryLevelNameRegex"] = "(?i).*(врем|рабоч|aux|temp|ref|коп|копия|ось|разбив).*";
            values["allowedGenericModelTypeNameRegex"] = "(?i).*(задание|контроль|координац|отверст|проем|проём|зона|условн).*";
            return values;
        }

        private void LoadJson(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Открыть JSON-набор проверок",
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*"
            };

            // ShowDialog returns a bool?, so a cancelled or closed dialog (false or null) loads
            // nothing.
            if (dialog.ShowDialog(this) != true)
            {
                return;
            }

            LoadCheckset(dialog.FileName);
        }

        /// <summary>
        /// Normalises the loaded checkset. Null checks and null categorySets become empty
        /// collections. Missing global parameters are filled in from the defaults key by key. For
        /// example, a file that defines only emptyValues keeps its own list and gains the two regex
        /// entries.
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

                // The path is recorded only after loading and normalisation succeed. Discipline
                // checks and parameter-mapping initialisation come before the EIR settings and the
                // saved mappings are loaded on top of them.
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
                // A failure here or in any later setup step clears all checkset-related state, so
                // the window is not left with a half-loaded set.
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
        /// The _isRunning flag is cleared in three places: in the queued delegate's finally, when
        /// queuing returns false, and when an exception escapes here. Each of these also refreshes
        /// the selection stats.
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
                // RunChecksCore runs later, from the queued delegate, not during this call.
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

        /// <summary>
        /// Each missing precondition (no checkset, no active document, no checks selected) sets a
        /// status line, shows a message and returns without touching the report.
        /// </summary>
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
                // Phase ids are copied only when the checkbox is ticked. If it is ticked with an
                // empty selection, the dialog is offered, and a false result cancels the run.
                var phaseIds = _usePhasesCheckBox?.IsChecked == true
                    ? _selectedPhaseIds.ToList()
                    : new List<long>();
                if (_usePhasesCheckBox?.IsChecked == true && phaseIds.Count == 0)
                {
                    if (!OpenPhaseSelectionDialog())
                    {
                        _status.Text = "Проверка отменена: стадии не выбраны.";
                        return;
                    }

                    phaseIds = _selectedPhaseIds.ToList();
                }

                InvalidateReport();
                CaptureReportSelection(selectedCheckIds);
                // ruleWatch times only the rule engine. summaryWatch covers building the summary,
                // refilling the rows and showing the report, and it is stopped only after
                // ShowReportView.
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

                // The rows are cleared and then refilled from the summary rows.
                _rows.Clear();
                foreach (var row in _lastSummaryRows)
                {
                    _rows.Add(row);
                }

                _lastRunAt = DateTime.Now;
                // The report opens on the most severe status found. Any "Failed" row selects
                // "Errors"; otherwise any row that CheckStatuses.IsAttention accepts selects
                // "Attention"; otherwise "All". For example, summaries of Passed and Failed open
                // on "Errors".
                _reportFilter = _lastSummaryRows.Any(r => r.Status == "Failed")
                    ? "Errors"
                    : _lastSummaryRows.Any(r => CheckStatuses.IsAttention(r.Status))
                        ? "Attention"
                        : "All";
                ShowReportView();
                summaryWatch.Stop();
                RunDiagnostics.Save(
                    _ruleEngine.LastRunTimings,
                    ruleWatch.Elapsed.TotalMilliseconds,
                    summaryWatch.Elapsed.TotalMilliseconds);
            }
            catch (Exception ex)
            {
                InvalidateReport();
                ShowSelectionView();
                _status.Text = "Проверка завершилась с ошибкой. Повторите запуск после исправления причины.";
                // ex.ToString() is shown here instead of Message, so the full exception text
                // reaches the user.
                MessageBox.Show(this, ex.ToString(), "Ошибка проверки", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rows without an element id are skipped, and duplicate ids are written only once, one per
        /// line. The clipboard is left unchanged when there is nothing to copy.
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
        /// Null or empty input does nothing. The suggested file name comes from the first row's
        /// CheckId.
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
        /// Maps a status string to a label and three hex colours. Warning, Manual and
        /// ConfigurationError share the amber colours. NotApplicable and NotSupported share the
        /// grey colours. A null summary or any unknown status falls through to the red "Сбой
        /// проверки" style.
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

        /// <summary>
        /// The clicked button's Tag carries the row. Other senders, or tags of another type, are
        /// ignored.
        /// </summary>
        private void ShowElementFromButton(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button != null && button.Tag is CheckResultRow row)
            {
                ShowElement(row);
            }
        }
    }
}
