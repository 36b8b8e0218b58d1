using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Newtonsoft.Json;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        private static readonly HashSet<string> RetiredDuplicateChecks = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "AR-GEO-002", "KR-CAT-002",
            "VK-SAN-002", "VK-WAT-002", "VK-EQP-002", "OV-EQP-002", "TX-EQP-002"
        };

        private Border BuildCheckCard(CheckSpec spec)
        {
            // Rule Ids not found in the loaded check set are dropped; the first one found acts as
            // the primary rule and decides whether the card is enabled.
            var rules = GetRuleIds(spec).Select(FindCheck).Where(c => c != null).ToList();
            var primary = rules.FirstOrDefault();
            // Selection is remembered per discipline, so the same spec Id can hold different
            // choices when the user switches discipline.
            string stateKey = _selectedDiscipline + ":" + spec.Id;
            // A saved choice for this discipline and check wins; otherwise the box starts checked
            // only when the rule is enabled in the loaded set and the spec is selected by default.
            // With no matching rule it is always unchecked.
            bool defaultChecked = primary != null && (_selectionState.TryGetValue(stateKey, out bool saved) ? saved : primary.enabled && spec.DefaultSelected);
            var body = new StackPanel();
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var label = new StackPanel();
            // ShortName takes priority as the visible and accessible title; Title is the fallback.
            string title = string.IsNullOrWhiteSpace(spec.ShortName) ? spec.Title : spec.ShortName;
            label.Children.Add(JalleFenTheme.Label(title, 13, null, FontWeights.SemiBold));
            if (!string.IsNullOrWhiteSpace(spec.ReportHint))
            {
                var subtitle = JalleFenTheme.Label(spec.ReportHint, 11.5, JalleFenTheme.Muted);
                subtitle.Margin = new Thickness(0, 3, 0, 0);
                label.Children.Add(subtitle);
            }
            var checkBox = new CheckBox
            {
                Content = label,
                IsChecked = defaultChecked,
                IsEnabled = primary != null,
                VerticalAlignment = VerticalAlignment.Center
            };
            AutomationProperties.SetName(checkBox, title);
            _checkBoxes[spec.Id] = checkBox;
            // Every declared rule Id is stored, including ones that were not found, keyed by spec
            // Id; a later card with the same Id replaces the earlier entry.
            _checkBoxRuleIds[spec.Id] = GetRuleIds(spec).ToList();
            // Rule: group toggles and UpdateSelectionStats set _updatingGroupSelection, so per-box
            // events then only record state; the caller refreshes the counts once after the batch
            // instead of once per box.
            RoutedEventHandler changed = (_, __) => { _selectionState[stateKey] = checkBox.IsChecked == true; if (!_updatingGroupSelection) UpdateSelectionStats(); };
            checkBox.Checked += changed;
            checkBox.Unchecked += changed;
            header.Children.Add(checkBox);

            var details = new StackPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(25, 10, 22, 1) };
            foreach (string text in spec.DescriptionLines ?? Enumerable.Empty<string>())
            {
                var line = JalleFenTheme.Label(text, 12, JalleFenTheme.Muted);
                line.Margin = new Thickness(0, 0, 0, 5);
                details.Children.Add(line);
            }
            // When no listed rule is found, the missing rule Ids are shown and the details start
            // expanded, so the reason the box is disabled is visible at once.
            if (primary == null)
            {
                details.Children.Add(JalleFenTheme.Label("Правило отсутствует в загруженном наборе: " + string.Join(", ", GetRuleIds(spec)), 12, JalleFenTheme.Error));
                details.Visibility = Visibility.Visible;
            }
            // Declared before assignment so the click delegate can capture the button and change
            // its glyph and background.
            Button toggle = null;
            // The starting glyph follows the starting visibility: up when the details are already
            // shown, down when they are collapsed.
            toggle = JalleFenTheme.Button(details.Visibility == Visibility.Visible ? "⌃" : "⌄", delegate
            {
                bool show = details.Visibility != Visibility.Visible;
                details.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                toggle.Content = show ? "⌃" : "⌄"; toggle.Background = show ? JalleFenTheme.AccentSoft : Brushes.Transparent;
            }, false, false);
            toggle.Width = 28; toggle.MinHeight = 28; toggle.Padding = new Thickness(4); toggle.Margin = new Thickness(8, 0, 0, 0);
            toggle.BorderThickness = new Thickness(0); toggle.Background = Brushes.Transparent; toggle.Foreground = JalleFenTheme.Accent;
            AutomationProperties.SetName(toggle, "Пояснение: " + title); toggle.ToolTip = "Критерии и пояснения проверки";
            Grid.SetColumn(toggle, 1);
            header.Children.Add(toggle);
            body.Children.Add(header);
            body.Children.Add(details);
            return new Border { Child = body, Padding = new Thickness(15, 12, 15, 12), BorderBrush = JalleFenTheme.Line, BorderThickness = new Thickness(0, 0, 0, 1) };
        }

        private void SetGroupChecked(CheckGroupSpec group, bool value)
        {
            _updatingGroupSelection = true;
            try
            {
                foreach (CheckSpec check in group.Checks)
                {
                    // Disabled boxes are skipped so a group toggle never selects a check with no
                    // rule behind it.
                    if (_checkBoxes.TryGetValue(check.Id, out CheckBox checkBox) && checkBox.IsEnabled)
                        checkBox.IsChecked = value;
                }
            }
            finally { _updatingGroupSelection = false; }
            UpdateSelectionStats();
        }

        private void UpdateSelectionStats()
        {
            // Available and selected both ignore disabled boxes, so the Run button needs at least
            // one real, enabled check.
            int available = _checkBoxes.Values.Count(c => c.IsEnabled);
            int selected = _checkBoxes.Values.Count(c => c.IsEnabled && c.IsChecked == true);
            if (_selectedCount != null) _selectedCount.Text = selected.ToString();
            if (_selectionTotal != null) _selectionTotal.Text = _checkset == null ? "Загрузите набор проверок" : $"из {available} доступных проверок · {GetStageSpecs().Count} разделов";
            if (_profileName != null)
            {
                string disciplineName = _disciplineButtons.TryGetValue(_selectedDiscipline, out Button disciplineButton) ? disciplineButton.Content?.ToString() : _selectedDiscipline;
                _profileName.Text = disciplineName + " · Самоконтроль";
            }
            if (_runButton != null)
            {
                _runButton.IsEnabled = _checkset != null && selected > 0 && !_isRunning;
                _runButton.Content = _isRunning ? "Проверка…" : "▶  Проверить модель";
            }
            // Setting group IsChecked below would fire the group handlers; the flag keeps those
            // changes from being fed back as user selections.
            _updatingGroupSelection = true;
            try
            {
                foreach (var entry in _groupCheckBoxes)
                {
                    // Only enabled boxes count, so checks whose rule is missing from the loaded
                    // set never block a group from reading as fully selected. A group with no such
                    // checks is disabled.
                    var checks = entry.Key.Checks.Where(c => _checkBoxes.ContainsKey(c.Id)).Select(c => _checkBoxes[c.Id]).Where(c => c.IsEnabled).ToList();
                    int groupSelected = checks.Count(c => c.IsChecked == true);
                    entry.Value.IsEnabled = checks.Count > 0;
                    // Three-state result: none selected gives false, all selected gives true, a
                    // mix gives null, the indeterminate state. For example, 2 of 5 selected shows
                    // the group box as indeterminate with "2 / 5".
                    entry.Value.IsChecked = groupSelected == 0 ? false : groupSelected == checks.Count ? true : (bool?)null;
                    _groupCounts[entry.Key].Text = groupSelected + " / " + checks.Count;
                }
            }
            finally { _updatingGroupSelection = false; }
        }

        private sealed class CheckGroupSpec
        {
            public string Title { get; set; }
            public string ReportTitle { get; set; }
            public List<CheckSpec> Checks { get; set; }
        }

        private sealed class CheckSpec
        {
            public string Id { get; set; }
            public IEnumerable<string> RuleIds { get; set; }
            public string Title { get; set; }
            public string ReportTitle { get; set; }
            public string ShortName { get; set; }
            public string ReportHint { get; set; }
            public IEnumerable<string> DescriptionLines { get; set; }
            public bool DefaultSelected { get; set; } = true;

        }

        private class VisualStatus
        {
            public VisualStatus(string label, string background, string foreground, string border)
            {
                Label = label;
                // ConvertFromString accepts colour strings such as "#RRGGBB" and throws on text it
                // cannot parse, so a bad colour fails when the status is created.
                Background = (Color)ColorConverter.ConvertFromString(background);
                Foreground = (Color)ColorConverter.ConvertFromString(foreground);
                Border = (Color)ColorConverter.ConvertFromString(border);
            }

            public string Label { get; }
            public Color Background { get; }
            public Color Foreground { get; }
            public Color Border { get; }
        }

        private sealed class ReportGroup
        {
            public CheckGroupSpec Spec { get; set; }
            public List<ReportCheck> Checks { get; set; }
        }

        private sealed class ReportCheck
        {
            public CheckSpec Spec { get; set; }
            public List<CheckResultRow> Summaries { get; set; }
            public CheckResultRow Summary { get; set; }
        }

        private sealed class ReportDetailItem
        {
            public ReportDetailItem(CheckResultRow original) { Original = original; }
            public CheckResultRow Original { get; }
            /// <summary>
            /// Falls back from ElementId to UniqueId to an empty string, so the column never shows
            /// null.
            /// </summary>
            public string ElementLabel { get { return (Original.ElementId?.ToString()) ?? (Original.UniqueId ?? string.Empty); } }
            public string StatusLabel { get { return CheckStatuses.GetLabel(Original.Status); } }
            public string Problem { get { return GetProblemText(Original); } }
            public string Comment { get { return GetCommentText(Original); } }
            /// <summary>
            /// Only rows with a UniqueId can be shown in the model.
            /// </summary>
            public bool CanShow { get { return !string.IsNullOrWhiteSpace(Original.UniqueId); } }
        }

        private sealed class ReportMessageItem
        {
            public ReportMessageItem(CheckResultRow original) { Original = original; }
            public CheckResultRow Original { get; }
            public string StatusLabel { get { return CheckStatuses.GetLabel(Original.Status); } }
            public Brush StatusBrush { get { return new SolidColorBrush(GetVisualStatus(Original).Foreground); } }
            public string Text
            {
                get
                {
                    string text = string.IsNullOrWhiteSpace(Original.ParameterName) ? string.Empty : Original.ParameterName + ": ";
                    // An explicit Message takes priority; otherwise the generic description for
                    // the status is used. Value and expectation are appended only when they are
                    // present.
                    text += Original.Message ?? CheckStatuses.GetDescription(Original.Status);
                    if (!string.IsNullOrWhiteSpace(Original.CurrentValue)) text += " Значение: " + Original.CurrentValue + ".";
                    if (!string.IsNullOrWhiteSpace(Original.ExpectedValue)) text += " Ожидается: " + Original.ExpectedValue + ".";
                    return text;
                }
            }
        }
    }
}
