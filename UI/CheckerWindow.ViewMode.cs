/*
 * Switches the checker window between its setup view and its report view, and keeps report state
 * and parameter settings in step with that switch. SetViewMode toggles which panels are visible
 * and refuses the report view until a run time or summary rows exist. InvalidateReport clears
 * those same fields and disables the report tab, so the report stays closed until new results are
 * stored. ShowReportView builds the report body from stage specs and summary rows, filters it per
 * card and writes the totals to the status bar. Parameter mappings go from _parameterMappings into
 * _parameterProfile through the profile service and come back through ApplyParameterProfile.
 */
using System.Linq;

namespace BimModelChecker.UI;

public partial class CheckerWindow : System.Windows.Window
{
    /// <summary>
    /// Exactly one tab is styled as selected: the report tab when report is true, otherwise the
    /// setup tab. The other tab gets a transparent background, a fixed muted foreground and normal
    /// weight.
    /// </summary>
    private void UpdateViewTabs(bool report)
    {
        foreach (var tab in new[] { _setupTab, _reportTab })
        {
            var selected = tab == (report ? _reportTab : _setupTab);
            tab.Background = selected ? JalleFenTheme.Surface : System.Windows.Media.Brushes.Transparent;
            tab.Foreground = selected ? JalleFenTheme.Accent : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(198, 190, 223));
            tab.FontWeight = selected ? System.Windows.FontWeights.SemiBold : System.Windows.FontWeights.Normal;
        }
    }

    private void SetViewMode(bool report)
    {
        // The report is reachable once a run time is recorded or any summary rows remain. After
        // InvalidateReport both are empty, so a report request returns here and leaves the current
        // view and tabs unchanged.
        var canShowReport = _lastRunAt.HasValue || _lastSummaryRows.Count > 0;
        if (report && !canShowReport)
        {
            return;
        }

        _isReportView = report;
        _selectionView.Visibility = report ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        _scroll.Visibility = report ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        _disciplinePanel.Visibility = report ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        // Enablement is refreshed on every switch, including the switch back to setup, so it
        // follows canShowReport rather than the current view.
        _reportTab.IsEnabled = canShowReport;
        _reportTab.ToolTip = _reportTab.IsEnabled ? "Результаты последней проверки" : "Отчёт появится после запуска проверки";
        _heroTitle.Text = report ? "Отчёт о проверке" : "Проверьте модель\nдо координации.";
        _title.Text = BuildWindowTitle();
        _hero.Padding = report ? new System.Windows.Thickness(24, 16, 24, 16) : new System.Windows.Thickness(24, 20, 24, 20);
        // The aside shows the last run time as HH:mm, or a dash when summary rows exist but no run
        // time is recorded.
        if (report)
        {
            var runState = new System.Windows.Controls.StackPanel();
            runState.Children.Add(JalleFenTheme.Label("Последний запуск", 11, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(232, 226, 255))));
            runState.Children.Add(JalleFenTheme.Label(_lastRunAt?.ToString("HH:mm") ?? "—", 20, System.Windows.Media.Brushes.White, System.Windows.FontWeights.SemiBold));
            _heroAside.Content = runState;
        }
        else
        {
            _heroAside.Content = BuildModelIllustration();
            UpdateSelectionStats();
        }
        // Tabs are restyled last, once the flag and the panels are set.
        UpdateViewTabs(report);
    }

    /// <summary>
    /// Clears every stored result and the captured rule selection, so SetViewMode refuses the
    /// report until new results are stored. The tab and body are touched only when they are not
    /// null.
    /// </summary>
    private void InvalidateReport()
    {
        _lastDetailRows.Clear();
        _lastSummaryRows.Clear();
        _rows.Clear();
        _lastRunAt = null;
        ClearReportSelection();
        if (_reportTab != null)
        {
            _reportTab.IsEnabled = false;
        }

        if (_body != null)
        {
            _body.Children.Clear();
        }
    }

    private void ReconcileParameterProfile()
    {
        // The copy uses case-insensitive keys, so a display name that differs from an existing key
        // only in case keeps that key's mapping instead of adding a second entry.
        var mappings = new System.Collections.Generic.Dictionary<string, string>(_parameterMappings, System.StringComparer.OrdinalIgnoreCase);
        foreach (var name in ExtractParameterDisplayNames(_checkset).Where(name => !string.IsNullOrWhiteSpace(name)))
        {
            if (!mappings.ContainsKey(name))
            {
                // New names map to themselves and existing mappings are never overwritten. For
                // example, {"Mark":"X"} with the names "mark" and "Level" gives
                // {"Mark":"X","Level":"Level"}.
                mappings[name] = name;
            }
        }

        // The reconciled profile replaces the field, and ApplyParameterProfile then rebuilds
        // _parameterMappings from it.
        _parameterProfile = _parameterProfileService.Reconcile(_parameterProfile, mappings);
        ApplyParameterProfile();
    }

    private void ApplyParameterProfile()
    {
        var engineMappings = _parameterProfileService.BuildEngineMappings(_parameterProfile);
        // The existing dictionary is cleared and refilled rather than replaced, so its instance
        // and key comparer are kept.
        _parameterMappings.Clear();
        foreach (var mapping in engineMappings)
        {
            _parameterMappings[mapping.Key] = mapping.Value;
        }
    }

    private void SaveParameterSettingsDraft(ParameterMappingWindow window)
    {
        // This throws before any write when no settings path is found.
        var path = GetParameterMappingPath();
        if (string.IsNullOrWhiteSpace(path))
        {
            throw new System.InvalidOperationException("Не определён файл настроек текущего набора проверок.");
        }

        var profile = _parameterProfileService.ReplaceRows(_parameterProfile, window.Rows);
        var modelHealthSettings = new BimModelChecker.Models.ModelHealthSettings
        {
            PinnedElementsWarningLimit = window.PinnedElementsWarningLimit,
            UnplacedViewsWarningLimit = window.UnplacedViewsWarningLimit,
            OutsideBuildingMaxDistanceMeters = window.OutsideBuildingMaxDistanceMeters
        };
        // The extra entry, keyed by the health settings path, carries the serialized health
        // settings along with the profile. Save runs before the fields are assigned, so if it
        // throws, the in-memory profile and health settings stay as they were.
        _parameterProfileService.Save(
            path,
            profile,
            new System.Collections.Generic.Dictionary<string, string>
            {
                [GetModelHealthSettingsPath()] = _serializer.Serialize(modelHealthSettings)
            });
        _parameterProfile = profile;
        _modelHealthSettings = modelHealthSettings;
        ApplyParameterProfile();
    }

    private void CaptureReportSelection(System.Collections.Generic.IEnumerable<string> selectedIds)
    {
        // A null selection becomes an empty case-insensitive set, which differs from the null that
        // ClearReportSelection leaves.
        _lastSelectedRuleIds = new System.Collections.Generic.HashSet<string>(
            selectedIds ?? System.Linq.Enumerable.Empty<string>(),
            System.StringComparer.OrdinalIgnoreCase);
        // Counts distinct rule ids across all stage checks, ignoring case, but only ids whose
        // FindCheck result exists and is enabled. For example, the ids "A", "a" and "B", with B
        // disabled, give 1.
        _lastAvailableRuleCount = GetStageSpecs()
            .SelectMany(group => group.Checks)
            .SelectMany(GetRuleIds)
            .Distinct(System.StringComparer.OrdinalIgnoreCase)
            .Count(id => FindCheck(id)?.enabled == true);
    }

    private void ClearReportSelection()
    {
        _lastSelectedRuleIds = null;
        _lastAvailableRuleCount = 0;
    }

    private void ShowReportView()
    {
        // SetViewMode can refuse the switch, and the body below is rebuilt anyway.
        SetViewMode(true);
        _body.Children.Clear();
        // Only checks with at least one summary row are kept, and groups left with no checks are
        // dropped.
        var groups = GetStageSpecs()
            .Select(group => new ReportGroup
            {
                Spec = group,
                Checks = group.Checks.Select(spec => new ReportCheck
                {
                    Spec = spec,
                    Summaries = GetSummaryRows(spec).ToList()
                }).Where(check => check.Summaries.Count > 0).ToList()
            })
            .Where(group => group.Checks.Count > 0)
            .ToList();

        foreach (var check in groups.SelectMany(group => group.Checks))
        {
            check.Summary = BuildCombinedSummary(check.Spec, check.Summaries);
        }

        var allSummaries = groups.SelectMany(group => group.Checks).Select(check => check.Summary).ToList();
        // The header receives every combined summary before filtering, while the cards below show
        // only those that pass the current filter.
        AddReportSummaryHeader(allSummaries);

        var expanded = false;
        var shown = 0;
        foreach (var group in groups)
        {
            var checks = group.Checks.Where(check => PassesCurrentFilter(check.Summary)).ToList();
            if (checks.Count == 0) continue;
            shown += checks.Count;
            var stack = new System.Windows.Controls.StackPanel();
            var groupHeader = new System.Windows.Controls.DockPanel { Margin = new System.Windows.Thickness(16, 14, 16, 12), LastChildFill = true };
            var groupCount = new System.Windows.Controls.Border
            {
                Child = JalleFenTheme.Label(checks.Count.ToString(), 12, JalleFenTheme.Accent, System.Windows.FontWeights.SemiBold),
                Background = JalleFenTheme.AccentSoft,
                CornerRadius = new System.Windows.CornerRadius(6),
                Padding = new System.Windows.Thickness(8, 3, 8, 3),
                Margin = new System.Windows.Thickness(12, 0, 0, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            System.Windows.Controls.DockPanel.SetDock(groupCount, System.Windows.Controls.Dock.Right);
            groupHeader.Children.Add(groupCount);
            groupHeader.Children.Add(JalleFenTheme.Label(group.Spec.ReportTitle ?? group.Spec.Title, 16, JalleFenTheme.Text, System.Windows.FontWeights.SemiBold));
            stack.Children.Add(groupHeader);
            foreach (var entry in checks)
            {
                // Only the first non-Passed check across all groups opens expanded, because
                // expanded latches true after it. For example, the statuses Passed, Failed, Failed
                // expand only the second card.
                var defaultExpanded = !expanded && entry.Summary.Status != "Passed";
                expanded |= defaultExpanded;
                stack.Children.Add(BuildReportSection(entry.Spec, entry.Summaries, defaultExpanded));
            }
            var panel = JalleFenTheme.Card(stack, 0, 12);
            panel.Margin = new System.Windows.Thickness(0, 0, 0, 16);
            _body.Children.Add(panel);
        }

        // The message separates having no results at all from a filter that hides every card.
        if (shown == 0)
        {
            var empty = new System.Windows.Controls.StackPanel { Margin = new System.Windows.Thickness(10, 16, 10, 16) };
            empty.Children.Add(JalleFenTheme.Label(allSummaries.Count == 0 ? "Результатов пока нет" : "В этой категории нет проверок",
                17, JalleFenTheme.Text, System.Windows.FontWeights.SemiBold));
            var emptyCaption = JalleFenTheme.Label(allSummaries.Count == 0
                ? "Выберите проверки и запустите анализ модели."
                : "Выберите другую карточку выше, чтобы посмотреть остальные результаты.", 13, JalleFenTheme.Muted);
            emptyCaption.Margin = new System.Windows.Thickness(0, 6, 0, 0);
            empty.Children.Add(emptyCaption);
            _body.Children.Add(JalleFenTheme.Card(empty, 16, 12));
        }

        // The status counts use all summaries, not only the filtered ones, and each count comes
        // from its own status predicate.
        var ok = allSummaries.Count(row => BimModelChecker.Models.CheckStatuses.IsConfirmedPass(row.Status));
        var errors = allSummaries.Count(row => BimModelChecker.Models.CheckStatuses.IsModelFailure(row.Status));
        var warnings = allSummaries.Count(IsAttentionStatus);
        var runNote = _lastRunAt.HasValue ? $" · Последний запуск: {_lastRunAt.Value:HH:mm}" : string.Empty;
        _status.Text = $"Карточек: {allSummaries.Count} · Пройдено: {ok} · Ошибки модели: {errors} · Внимание: {warnings}{runNote}";
    }
}
