/*
 * Builds the check window, manages project phase filtering, and produces the built-in checkset.
 * The checkset is generated in code, written to disk, then loaded back from that file. Phase ids
 * chosen in a dialog are kept in window state and reflected in a summary label. The ticked check
 * boxes are turned into a set of rule ids. Result rows are mapped back to Revit elements, which
 * are selected inside a Revit context.
 */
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
        /// <summary>
        /// Keys match case-insensitively, as do the check box, rule-id and discipline button maps
        /// below, so "ar" and "AR" share one entry.
        /// </summary>
        private readonly Dictionary<string, string> _parameterMappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ParameterMappingProfileService _parameterProfileService = new ParameterMappingProfileService();
        private readonly Dictionary<string, WpfCheckBox> _checkBoxes = new Dictionary<string, WpfCheckBox>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps a check box key to the rule ids it stands for; a key with no entry here is treated
        /// as a rule id itself.
        /// </summary>
        private readonly Dictionary<string, IList<string>> _checkBoxRuleIds = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, WpfButton> _disciplineButtons = new Dictionary<string, WpfButton>(StringComparer.OrdinalIgnoreCase);
        private readonly JsonChecksetService _jsonService = new JsonChecksetService();
        /// <summary>
        /// Raises the serializer's JSON length cap to the largest int, so large checksets are not
        /// limited by size.
        /// </summary>
        private readonly JsonDataSerializer _serializer = new JsonDataSerializer { MaxJsonLength = int.MaxValue };
        private IList<CheckResultRow> _lastDetailRows = new List<CheckResultRow>();
        private IList<CheckResultRow> _lastSummaryRows = new List<CheckResultRow>();
        private string _reportFilter = "All";
        private string _selectedDiscipline = "AR";
        private CorporateEirSettings _eirSettings = new CorporateEirSettings();
        private ModelHealthSettings _modelHealthSettings = new ModelHealthSettings();
        /// <summary>
        /// An empty list means no stored phase choice, in which case the dialog preselects every
        /// phase.
        /// </summary>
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
            // Disposes the external event when the window closes, so it does not outlive the
            // window.
            Closed += (_, _) => _externalEvent?.Dispose();
        }

        /// <summary>
        /// Returns true only when the user confirms a non-empty selection; a cancel or an empty
        /// confirm keeps the previous phase ids but still refreshes the summary.
        /// </summary>
        private bool OpenPhaseSelectionDialog()
        {
            var rows = BuildPhaseSelectionRows();
            if (rows.Count == 0)
            {
                System.Windows.MessageBox.Show(this, "В активном документе не найдены стадии проекта.", "JalleFenManager", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                return false;
            }

            var dialog = new PhaseSelectionWindow(rows) { Owner = this };
            if (dialog.ShowDialog() != true || dialog.SelectedPhaseIds.Count == 0)
            {
                UpdatePhaseFilterState();
                return false;
            }

            // Clearing before adding replaces the old selection rather than merging with it.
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

            // The id comes from RevitId.Value, with -1 as its second argument; every row starts
            // selected.
            var rows = document.Phases.Cast<Phase>()
                .Select(phase => new PhaseSelectionRow
                {
                    Id = RevitId.Value(phase.Id, -1),
                    Name = phase.Name,
                    IsSelected = true
                })
                .ToList();

            if (_selectedPhaseIds.Count == 0)
            {
                return rows;
            }

            // Phases whose ids are not stored become unselected, and stored ids for phases no
            // longer in the document are simply ignored.
            var selected = _selectedPhaseIds.ToHashSet();
            foreach (var row in rows)
            {
                row.IsSelected = selected.Contains(row.Id);
            }

            return rows;
        }

        private void UpdatePhaseFilterState()
        {
            // Only an explicit true enables filtering; an unchecked or indeterminate box, or a
            // missing box, counts as off.
            var enabled = _usePhasesCheckBox?.IsChecked == true;
            if (_selectPhasesButton != null)
            {
                _selectPhasesButton.IsEnabled = enabled;
            }

            // The label can be null, so the method updates whatever controls exist and returns
            // early otherwise.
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

        private void ApplyDisciplineButtonStates()
        {
            foreach (var item in _disciplineButtons)
            {
                // Exactly the button whose key matches the current discipline is drawn as active;
                // all others are drawn inactive.
                UpdateDisciplineButton(item.Value, string.Equals(item.Key, _selectedDiscipline, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// The order matters: model health settings load first, then the generated checkset
        /// overwrites the bundled file, then that same file is loaded. Any failure along the way
        /// shows the empty view and an error message instead.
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

        private void SaveBundledCheckset(string path)
        {
            // CreateDirectory does nothing if the folder already exists; the file is rewritten
            // each time, as UTF-8 with a byte-order mark.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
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

            // The discipline lists are merged in this order, so a later list replaces an earlier
            // check that has the same id.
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

        private static void AddChecks(Checkset checkset, IEnumerable<CheckDefinition> checks)
        {
            foreach (var check in checks)
            {
                // Ids are compared case-insensitively. For example, if AR adds "Wall-01" and KR
                // later adds "WALL-01", the KR definition takes the AR entry's slot, and the list
                // keeps its original order.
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

        private ISet<string> GetSelectedCheckIds()
        {
            // Each ticked box adds its mapped rule ids, or its own key if it has no mapping. Ids
            // unknown to FindCheck are dropped, and the case-insensitive set removes duplicates.
            // For example, box "AR" mapped to ["A1","A2"] plus unmapped box "A1" yields {A1, A2}.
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
            // The rows are copied into a list before the deferred call, so later changes to the
            // caller's collection do not affect it; a null input becomes an empty list.
            var snapshot = details?.ToList() ?? new List<CheckResultRow>();
            RunInRevitContext(_ => ShowAllElementsCore(snapshot));
        }

        private void ShowAllElementsCore(IEnumerable<CheckResultRow> details)
        {
            // Rows without a UniqueId are skipped, and so are ids that GetElement cannot resolve
            // in the current document, such as deleted elements.
            var elementIds = details
                .Where(r => !string.IsNullOrWhiteSpace(r.UniqueId))
                .Select(r => _uiDocument.Document.GetElement(r.UniqueId!))
                .Where(e => e != null)
                .Select(e => e!.Id)
                .ToList();

            // If no rows resolve to elements, nothing is selected and the current selection is
            // left as it was.
            if (elementIds.Count == 0)
            {
                return;
            }

            SelectAndShowElements(elementIds);
        }
    }
}
