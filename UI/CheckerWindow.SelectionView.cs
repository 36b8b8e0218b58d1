/*
 * Builds the check-selection side of the window. With no checkset it shows a prompt card;
 * otherwise it shows one card per group, each with a group checkbox, a count badge and one row per
 * check. The builders register controls in shared dictionaries keyed by spec id and group, which
 * ShowSelectionView clears before each rebuild. UpdateSelectionStats then reads those dictionaries
 * to refresh the counters, the run button and the group checkbox states. The
 * _updatingGroupSelection flag stops group and per-check handlers from re-triggering each other
 * while the code changes checkboxes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BimModelChecker.Models;
using Microsoft.Win32;

namespace BimModelChecker.UI
{
    /// <summary>
    /// Основное окно стадии самоконтроля.
    ///
    /// • «Проверки» — список предложенных проверок с чекбоксами.
    /// </summary>
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Makes a compact form of the theme's non-primary button: 31 high, font 12, and an 8 right
        /// margin so buttons placed in a row stay apart.
        /// </summary>
        private Button CreateSmallActionButton(string text, RoutedEventHandler handler)
        {
            var button = JalleFenTheme.Button(text, handler, false, false);
            button.Height = 31;
            button.FontSize = 12;
            button.Margin = new Thickness(0, 0, 8, 4);
            button.Padding = new Thickness(10, 0, 10, 0);
            return button;
        }

        /// <summary>
        /// Picks the first match: a confirmed pass wins over a parameter name. For example, a
        /// failed row with ParameterName "Mark" shows "Mark", and a failed row without one shows
        /// its status label.
        /// </summary>
        private static string GetProblemText(CheckResultRow detail)
        {
            if (CheckStatuses.IsConfirmedPass(detail.Status)) return "Проверка пройдена";
            if (!string.IsNullOrWhiteSpace(detail.ParameterName)) return detail.ParameterName;
            return CheckStatuses.GetLabel(detail.Status);
        }

        /// <summary>
        /// Only the exact status string "Passed" gets the fallback text when Message is null; any
        /// other status returns Message unchanged, which may be null.
        /// </summary>
        private static string GetCommentText(CheckResultRow detail)
        {
            return detail.Status == "Passed"
                ? detail.Message ?? "Проверка пройдена"
                : detail.Message;
        }

        /// <summary>
        /// Replaces the whole body with a single card whose button opens LoadJson, so no check rows
        /// or stats stay on screen.
        /// </summary>
        private void ShowEmptyView()
        {
            _selectionBody.Children.Clear();
            var empty = new StackPanel();
            empty.Children.Add(JalleFenTheme.Label("Начните с набора проверок", 19, null, FontWeights.SemiBold));
            var text = JalleFenTheme.Label("Откройте JSON-набор. Его разделы появятся здесь, и вы сможете выбрать проверки для своей модели.", 13, JalleFenTheme.Muted);
            text.Margin = new Thickness(0, 9, 0, 16);
            empty.Children.Add(text);
            var load = JalleFenTheme.Button("Открыть JSON", LoadJson, true, false);
            load.HorizontalAlignment = HorizontalAlignment.Left;
            empty.Children.Add(load);
            _selectionBody.Children.Add(JalleFenTheme.Card(empty, 24, 12));
            SetViewMode(false);
        }

        /// <summary>
        /// The lookup dictionaries are cleared because every build registers its controls again,
        /// and stale entries would keep counting removed checkboxes. _selectionState is not cleared
        /// here, so remembered choices survive a rebuild.
        /// </summary>
        private void ShowSelectionView()
        {
            _selectionBody.Children.Clear();
            _checkBoxes.Clear();
            _checkBoxRuleIds.Clear();
            _groupCheckBoxes.Clear();
            _groupCounts.Clear();
            if (_checkset == null)
            {
                ShowEmptyView();
                return;
            }

            // Stats are refreshed only once all cards exist, so each group's state and count are
            // computed from its complete set of rows.
            foreach (var group in GetStageSpecs()) _selectionBody.Children.Add(BuildGroupCard(group));

            UpdateSelectionStats();
            SetViewMode(false);
        }

        /// <summary>
        /// Builds one group card: a header with a stretching title column and an auto-width column
        /// for the badge, followed by the check rows.
        /// </summary>
        private Border BuildGroupCard(CheckGroupSpec group)
        {
            var panel = new StackPanel();
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var title = new StackPanel();
            title.Children.Add(JalleFenTheme.Label(group.ReportTitle ?? group.Title, 15, null, FontWeights.SemiBold));
            // A null Title counts as empty; the subtitle appears when Title contains that word in
            // any letter case, even if ReportTitle is what is displayed.
            if ((group.Title ?? string.Empty).IndexOf("обязательный", StringComparison.OrdinalIgnoreCase) >= 0)
                title.Children.Add(JalleFenTheme.Label("Обязательный блок", 11, JalleFenTheme.Muted));

            var groupCheck = new CheckBox { Content = title, VerticalAlignment = VerticalAlignment.Center };
            AutomationProperties.SetName(groupCheck, "Все проверки раздела «" + (group.ReportTitle ?? group.Title) + "»");
            // Registered so UpdateSelectionStats can later set this box's state and enabled flag.
            _groupCheckBoxes[group] = groupCheck;
            // Ignored while the flag is set, because UpdateSelectionStats assigns IsChecked on
            // group boxes; without the guard that assignment would push the value onto every check
            // in the group.
            groupCheck.Checked += (_, __) => { if (!_updatingGroupSelection) SetGroupChecked(group, true); };
            groupCheck.Unchecked += (_, __) => { if (!_updatingGroupSelection) SetGroupChecked(group, false); };
            header.Children.Add(groupCheck);

            // Starts empty; UpdateSelectionStats fills it as "selected / enabled", for example "2
            // / 5".
            var count = JalleFenTheme.Label(string.Empty, 12, JalleFenTheme.Accent, FontWeights.SemiBold);
            _groupCounts[group] = count;
            var badge = new Border
            {
                Background = JalleFenTheme.AccentSoft,
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(7, 3, 7, 3),
                Child = count,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(badge, 1);
            header.Children.Add(badge);
            panel.Children.Add(new Border { Padding = new Thickness(15), BorderBrush = JalleFenTheme.Line, BorderThickness = new Thickness(0, 0, 0, 1), Child = header });

            foreach (var item in group.Checks) panel.Children.Add(BuildCheckCard(item));
            var card = JalleFenTheme.Card(panel, 0, 12);
            card.Margin = new Thickness(0, 0, 0, 14);
            return card;
        }

        private Border BuildCheckCard(CheckSpec spec)
        {
            // Takes the first of the spec's rule ids that FindCheck resolves; null means none of
            // them is in the loaded set.
            var definition = GetRuleIds(spec).Select(FindCheck).Where(c => c != null).FirstOrDefault();
            // Discipline is part of the key, so the same spec id keeps a separate remembered
            // choice in each discipline.
            var selectionKey = _selectedDiscipline + ":" + spec.Id;
            // Without a definition the row is unchecked. A remembered value wins: false fails the
            // first clause, and true passes both. With nothing remembered, an enabled definition
            // and DefaultSelected true give checked.
            var selected = definition != null && (!_selectionState.TryGetValue(selectionKey, out var remembered) || remembered)
                && (_selectionState.TryGetValue(selectionKey, out remembered) ? remembered : definition.enabled && spec.DefaultSelected);
            var content = new StackPanel();
            var row = new Grid();
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var text = new StackPanel();
            var title = string.IsNullOrWhiteSpace(spec.ShortName) ? spec.Title : spec.ShortName;
            text.Children.Add(JalleFenTheme.Label(title, 13, null, FontWeights.SemiBold));
            if (!string.IsNullOrWhiteSpace(spec.ReportHint))
            {
                var subtitle = JalleFenTheme.Label(spec.ReportHint, 11.5, JalleFenTheme.Muted);
                subtitle.Margin = new Thickness(0, 3, 0, 0);
                text.Children.Add(subtitle);
            }
            // IsChecked is set here, before the handlers are attached, so building the row writes
            // nothing into _selectionState. Rows without a definition are disabled and so drop out
            // of all counts and group toggling.
            var check = new CheckBox
            {
                Content = text,
                IsChecked = selected,
                IsEnabled = definition != null,
                VerticalAlignment = VerticalAlignment.Center
            };
            AutomationProperties.SetName(check, title);
            // With the indexer, a second spec with the same Id replaces the earlier entry.
            _checkBoxes[spec.Id] = check;
            _checkBoxRuleIds[spec.Id] = GetRuleIds(spec).ToList();
            // Each change is remembered, including changes made by SetGroupChecked. Recounting is
            // skipped during group updates because SetGroupChecked recounts once at the end.
            RoutedEventHandler handler = (_, __) =>
            {
                _selectionState[selectionKey] = check.IsChecked == true;
                if (!_updatingGroupSelection) UpdateSelectionStats();
            };
            check.Checked += handler;
            check.Unchecked += handler;
            row.Children.Add(check);

            // Collapsed by default and indented 25 so the text lines up under the checkbox
            // content.
            var explanation = new StackPanel { Visibility = Visibility.Collapsed, Margin = new Thickness(25, 10, 22, 1) };
            foreach (var line in spec.DescriptionLines ?? Enumerable.Empty<string>())
            {
                var item = JalleFenTheme.Label(line, 12, JalleFenTheme.Muted);
                item.Margin = new Thickness(0, 0, 0, 5);
                explanation.Children.Add(item);
            }
            // A row whose rules are missing lists every rule id it tried and opens its explanation
            // at once.
            if (definition == null)
            {
                explanation.Children.Add(JalleFenTheme.Label("Правило отсутствует в загруженном наборе: " + string.Join(", ", GetRuleIds(spec)), 12, JalleFenTheme.Error));
                explanation.Visibility = Visibility.Visible;
            }

            // Declared before assignment so the click lambda can change the button's own glyph and
            // background.
            Button toggle = null;
            // The starting glyph follows the panel: "⌃" when it is already open because a rule is
            // missing.
            toggle = JalleFenTheme.Button(explanation.Visibility == Visibility.Visible ? "⌃" : "⌄", (_, __) =>
            {
                bool show = explanation.Visibility != Visibility.Visible;
                explanation.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                toggle.Content = show ? "⌃" : "⌄";
                toggle.Background = show ? JalleFenTheme.AccentSoft : Brushes.Transparent;
            }, false, false);
            toggle.Width = 28;
            toggle.MinHeight = 28;
            toggle.Padding = new Thickness(4);
            toggle.Margin = new Thickness(8, 0, 0, 0);
            toggle.BorderThickness = new Thickness(0);
            toggle.Background = Brushes.Transparent;
            toggle.Foreground = JalleFenTheme.Accent;
            AutomationProperties.SetName(toggle, "Пояснение: " + title);
            toggle.ToolTip = "Критерии и пояснения проверки";
            Grid.SetColumn(toggle, 1);
            row.Children.Add(toggle);
            content.Children.Add(row);
            content.Children.Add(explanation);
            return new Border
            {
                Child = content,
                Padding = new Thickness(15, 12, 15, 12),
                BorderBrush = JalleFenTheme.Line,
                BorderThickness = new Thickness(0, 0, 0, 1)
            };
        }

        /// <summary>
        /// The flag keeps each child's handler from recounting and stops group handlers from
        /// reacting. Only enabled boxes with a registered id change, and finally clears the flag
        /// even on an exception before the single recount.
        /// </summary>
        private void SetGroupChecked(CheckGroupSpec group, bool value)
        {
            _updatingGroupSelection = true;
            try
            {
                foreach (var item in group.Checks)
                {
                    if (_checkBoxes.TryGetValue(item.Id, out var box) && box.IsEnabled) box.IsChecked = value;
                }
            }
            finally { _updatingGroupSelection = false; }
            UpdateSelectionStats();
        }

        /// <summary>
        /// Counts only enabled boxes, so checks whose rules are missing count neither toward the
        /// total nor toward the selection. Each target control is null-checked and skipped when
        /// absent.
        /// </summary>
        private void UpdateSelectionStats()
        {
            var total = _checkBoxes.Values.Count(c => c.IsEnabled);
            var selected = _checkBoxes.Values.Count(c => c.IsEnabled && c.IsChecked == true);
            if (_selectedCount != null) _selectedCount.Text = selected.ToString();
            if (_selectionTotal != null) _selectionTotal.Text = _checkset == null
                ? "Загрузите набор проверок"
                : string.Format("из {0} доступных проверок · {1} разделов", total, GetStageSpecs().Count);
            if (_profileName != null)
            {
                // Uses the discipline button's caption when one is registered for the key,
                // otherwise the raw key.
                var disciplineTitle = _disciplineButtons.TryGetValue(_selectedDiscipline, out var button) ? button.Content?.ToString() : _selectedDiscipline;
                _profileName.Text = disciplineTitle + " · Самоконтроль";
            }
            // The run button needs a loaded checkset, at least one selected check and no run in
            // progress.
            if (_runButton != null) { _runButton.IsEnabled = _checkset != null && selected > 0 && !_isRunning; _runButton.Content = _isRunning ? "Проверка…" : "▶  Проверить модель"; }
            // Setting IsChecked on group boxes below raises their Checked and Unchecked events;
            // the flag keeps those events from overwriting the child rows.
            _updatingGroupSelection = true;
            try
            {
                foreach (var pair in _groupCheckBoxes)
                {
                    var enabled = pair.Key.Checks.Where(c => _checkBoxes.ContainsKey(c.Id)).Select(c => _checkBoxes[c.Id]).Where(c => c.IsEnabled).ToList();
                    var selectedInGroup = enabled.Count(c => c.IsChecked == true);
                    pair.Value.IsEnabled = enabled.Count > 0;
                    // Example with 3 enabled: 0 selected gives false, 3 gives true, 1 gives null
                    // (indeterminate). A group with no enabled checks gets false and is disabled.
                    pair.Value.IsChecked = selectedInGroup == 0 ? false : selectedInGroup == enabled.Count ? true : (bool?)null;
                    _groupCounts[pair.Key].Text = selectedInGroup + " / " + enabled.Count;
                }
            }
            finally { _updatingGroupSelection = false; }
        }

        /// <summary>
        /// One selectable check. Id keys the checkbox dictionaries and the remembered selection;
        /// DefaultSelected applies only when nothing is remembered.
        /// </summary>
        private class CheckSpec
        {
            public string Id { get; set; }
            public IEnumerable<string> RuleIds { get; set; }
            public string Title { get; set; }
            public string ReportTitle { get; set; }
            public string ShortName { get; set; }
            public bool DefaultSelected { get; set; } = true;
            public string ReportHint { get; set; }
            public IEnumerable<string> DescriptionLines { get; set; }
        }

        /// <summary>
        /// Read-only display wrapper over a result row; each property is computed from Original
        /// when it is read.
        /// </summary>
        private sealed class ReportDetailItem
        {
            public ReportDetailItem(CheckResultRow original)
            {
                Original = original;
            }

            public CheckResultRow Original { get; }
            /// <summary>
            /// Prefers ElementId, then UniqueId, then an empty string.
            /// </summary>
            public string ElementLabel => Original.ElementId?.ToString() ?? Original.UniqueId ?? string.Empty;
            public string StatusLabel => CheckStatuses.GetLabel(Original.Status);
            public string Problem => GetProblemText(Original);
            public string Comment => GetCommentText(Original);
            /// <summary>
            /// True only when the row has a non-blank UniqueId.
            /// </summary>
            public bool CanShow => !string.IsNullOrWhiteSpace(Original.UniqueId);
        }
    }
}
