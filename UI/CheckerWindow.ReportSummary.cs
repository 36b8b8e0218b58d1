/*
 * Builds the header of the report view: four clickable tiles that count result rows by status, a
 * coverage line, and a toolbar with export buttons and a title that follows the active filter. A
 * tile click stores its filter string in _reportFilter and rebuilds the view through
 * ShowReportView. PassesCurrentFilter then applies the same CheckStatuses tests that the tiles
 * count with. GetReportCoverageText and GetSummaryRows both compare _lastSummaryRows with
 * _lastSelectedRuleIds, and GetSummaryRows adds placeholder rows for selected rules that returned
 * nothing. GetSummaryValue turns one row into its short display value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BimModelChecker.Models;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Appends three elements to _body in this order: the tile grid, the coverage label and the
        /// toolbar. Counts are taken over the given summaries as passed in.
        /// </summary>
        private void AddReportSummaryHeader(IList<CheckResultRow> summaries)
        {
            var grid = new Grid { Margin = new Thickness(0, 0, 0, 18) };
            // Four equal star columns, one per tile. AddReportStat trims the outer margin of
            // columns 0 and 3 only.
            for (int i = 0; i < 4; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // The "All" tile counts every row. Its filter string matches none of the tests in
            // PassesCurrentFilter, so every row passes when it is active.
            AddReportStat(
                grid,
                0,
                "Все результаты",
                "All",
                summaries.Count,
                "карточек результатов",
                JalleFenTheme.Accent,
                JalleFenTheme.AccentSoft);
            AddReportStat(
                grid,
                1,
                "Пройдено",
                "Ok",
                summaries.Count(row => CheckStatuses.IsConfirmedPass(row.Status)),
                "проверки подтверждены",
                JalleFenTheme.Success,
                JalleFenTheme.SuccessSoft);
            AddReportStat(
                grid,
                2,
                "Ошибки модели",
                "Errors",
                summaries.Count(row => CheckStatuses.IsModelFailure(row.Status)),
                "требуют исправления",
                JalleFenTheme.Error,
                JalleFenTheme.ErrorSoft);
            AddReportStat(
                grid,
                3,
                "Внимание",
                "Attention",
                summaries.Count(IsAttentionStatus),
                "требуют рассмотрения",
                JalleFenTheme.Warning,
                JalleFenTheme.WarningSoft);
            _body.Children.Add(grid);

            var coverage = JalleFenTheme.Label(
                GetReportCoverageText(),
                12,
                JalleFenTheme.Muted);
            coverage.Tag = "report-coverage";
            // The negative top margin pulls the coverage text up into the grid's 18-unit bottom
            // gap.
            coverage.Margin = new Thickness(2, -6, 2, 14);
            _body.Children.Add(coverage);

            var toolbar = new DockPanel
            {
                LastChildFill = true,
                Margin = new Thickness(0, 0, 0, 14)
            };
            var exports = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right };
            exports.Children.Add(CreateSmallActionButton("Экспорт CSV", ExportCsv));
            exports.Children.Add(CreateSmallActionButton("Экспорт JSON", ExportJson));
            // The exports are docked right and added before the title block, so LastChildFill
            // gives the title block the remaining width.
            DockPanel.SetDock(exports, Dock.Right);
            toolbar.Children.Add(exports);
            // Any filter other than Errors, Ok or Attention, including "All", gets the generic
            // title.
            string title = _reportFilter == "Errors"
                ? "Проверки с ошибками"
                : _reportFilter == "Ok"
                    ? "Подтвержденные проверки"
                    : _reportFilter == "Attention"
                        ? "Проверки, требующие внимания"
                        : "Все результаты";
            var titleBlock = new StackPanel { Margin = new Thickness(0, 0, 12, 0) };
            titleBlock.Children.Add(JalleFenTheme.Label(
                title,
                19,
                JalleFenTheme.Text,
                FontWeights.SemiBold));
            var hint = JalleFenTheme.Label(
                "Раскройте проверку, чтобы перейти к элементам и деталям.",
                12,
                JalleFenTheme.Muted);
            hint.Margin = new Thickness(0, 4, 0, 0);
            titleBlock.Children.Add(hint);
            toolbar.Children.Add(titleBlock);
            _body.Children.Add(toolbar);
        }

        /// <summary>
        /// A null _lastSelectedRuleIds means the rule selection of the run is unknown, so a fixed
        /// note is returned. Otherwise rows of selected rules are grouped by CheckId, ignoring
        /// case.
        /// </summary>
        private string GetReportCoverageText()
        {
            if (_lastSelectedRuleIds == null)
            {
                return "Показаны полученные результаты. Состав выбранных правил этого запуска недоступен.";
            }

            var resultGroups = _lastSummaryRows
                .Where(row => _lastSelectedRuleIds.Contains(row.CheckId))
                .GroupBy(row => row.CheckId, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // A rule counts as automated only when every one of its rows is exactly Passed, Failed
            // or Warning. Statuses are compared raw here, not normalized. A rule with any
            // NotApplicable row is counted as not applicable instead.
            int automated = resultGroups.Count(group => group.All(row =>
                row.Status == "Passed" ||
                row.Status == "Failed" ||
                row.Status == "Warning"));
            int notApplicable = resultGroups.Count(group =>
                group.Any(row => row.Status == "NotApplicable"));
            // Selected rules with no row at all. For example, 10 selected and 7 groups found gives
            // 3.
            int missing = _lastSelectedRuleIds.Count - resultGroups.Count;
            // Example: 5 automated, 10 selected and 40 available yields "5 из 10 … Доступно: 40".
            string text = $"Автоматически проверено: {automated} из {_lastSelectedRuleIds.Count} выбранных правил · Доступно: {_lastAvailableRuleCount}.";
            if (notApplicable > 0)
            {
                text += $" Не применимо: {notApplicable}.";
            }

            if (missing > 0)
            {
                text += $" Не получен результат: {missing}.";
            }

            return text + " Ручные проверки и неподтвержденные результаты требуют рассмотрения.";
        }

        /// <summary>
        /// Builds one tile: a small title, a large count and a caption inside a button that
        /// switches _reportFilter to this tile's filter.
        /// </summary>
        private void AddReportStat(
            Grid grid,
            int column,
            string title,
            string filter,
            int count,
            string caption,
            System.Windows.Media.Brush color,
            System.Windows.Media.Brush softColor)
        {
            // The active tile shows its title in its colour and gets a 2-unit border in that
            // colour. Inactive tiles use muted text and a 1-unit line border.
            bool active = _reportFilter == filter;
            var content = new StackPanel();
            content.Children.Add(JalleFenTheme.Label(
                title,
                12,
                active ? color : JalleFenTheme.Muted,
                FontWeights.SemiBold));
            var value = JalleFenTheme.Label(
                count.ToString(),
                30,
                color,
                FontWeights.SemiBold);
            value.Margin = new Thickness(0, 5, 0, 3);
            content.Children.Add(value);
            content.Children.Add(JalleFenTheme.Label(
                caption,
                11,
                JalleFenTheme.Muted));

            var button = JalleFenTheme.Button(
                string.Empty,
                (_, __) =>
                {
                    // Clicking the already active tile does nothing, so the view is not rebuilt
                    // and the scroll position is kept.
                    if (_reportFilter == filter)
                        return;

                    _reportFilter = filter;
                    ShowReportView();
                    // After the rebuild the view scrolls to the top, so the header and the new
                    // filter are in view.
                    _scroll.ScrollToTop();
                },
                false,
                false);
            button.Content = content;
            button.Tag = "report-filter:" + filter;
            // A NaN height lets the button size to its content, with MinHeight as a floor.
            button.Height = double.NaN;
            button.MinHeight = 108;
            button.Padding = new Thickness(16, 12, 12, 12);
            // Inner edges get 6 each, giving a 12-unit gap between tiles, while the outer edges
            // stay flush with the grid.
            button.Margin = new Thickness(column == 0 ? 0 : 6, 0, column == 3 ? 0 : 6, 0);
            button.Background = softColor;
            button.BorderBrush = active
                ? color
                : JalleFenTheme.Line;
            button.BorderThickness = new Thickness(active ? 2 : 1);
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // The button has empty text, so the accessible name is set explicitly from the title
            // and count.
            System.Windows.Automation.AutomationProperties.SetName(
                button,
                $"{title}: {count}. Показать результаты");
            Grid.SetColumn(button, column);
            grid.Children.Add(button);
        }

        private bool PassesCurrentFilter(CheckResultRow row)
        {
            if (_reportFilter == "Errors")
            {
                return CheckStatuses.IsModelFailure(row.Status);
            }

            if (_reportFilter == "Ok")
            {
                return CheckStatuses.IsConfirmedPass(row.Status);
            }

            // With no recognised filter, every row passes; with Attention, only rows that
            // CheckStatuses.IsAttention accepts pass.
            return _reportFilter != "Attention" || IsAttentionStatus(row);
        }

        private static bool IsAttentionStatus(CheckResultRow row)
        {
            return CheckStatuses.IsAttention(row.Status);
        }

        /// <summary>
        /// Collects rows whose CheckId is one of the spec's rule ids, ignoring case. When the
        /// selection is known, it adds a synthetic ExecutionError row for each selected id that has
        /// no row. For example, with ids A and B both selected and only A returned, a placeholder
        /// row is added for B. Ids that were not selected get no placeholder.
        /// </summary>
        private IEnumerable<CheckResultRow> GetSummaryRows(CheckSpec spec)
        {
            var ids = new HashSet<string>(GetRuleIds(spec), StringComparer.OrdinalIgnoreCase);
            var results = _lastSummaryRows.Where(row => ids.Contains(row.CheckId)).ToList();
            if (_lastSelectedRuleIds != null)
            {
                foreach (var id in ids.Where(id =>
                    _lastSelectedRuleIds.Contains(id) &&
                    !results.Any(row => string.Equals(row.CheckId, id, StringComparison.OrdinalIgnoreCase))))
                {
                    results.Add(new CheckResultRow
                    {
                        CheckId = id,
                        Status = "ExecutionError",
                        Message = "Для выбранного правила не получен результат; повторите проверку."
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// A non-empty RuleIds list wins. Otherwise a non-blank spec Id is used alone, and a null
        /// spec or blank Id yields no ids.
        /// </summary>
        private static IEnumerable<string> GetRuleIds(CheckSpec spec)
        {
            if (spec?.RuleIds != null && spec.RuleIds.Any())
                return spec.RuleIds;

            return string.IsNullOrWhiteSpace(spec?.Id)
                ? Enumerable.Empty<string>()
                : new[] { spec.Id };
        }

        private static string GetSummaryValue(CheckResultRow summary)
        {
            if (summary == null)
            {
                return string.Empty;
            }

            // Unlike the coverage text, the status is normalized before it is compared.
            string status = CheckStatuses.Normalize(summary.Status);
            if (status == "NotApplicable")
            {
                return "—";
            }

            // Statuses that confirm nothing show a fixed "not confirmed" text instead of a number.
            if (status == "Manual" ||
                status == "NotSupported" ||
                status == "ConfigurationError" ||
                status == "ExecutionError")
            {
                return "Не подтверждено";
            }

            // These two parameters display their current value directly, or a dash when it is
            // null.
            if (summary.ParameterName == "pinnedElementCount" ||
                summary.ParameterName == "unplacedViewCount")
            {
                return summary.CurrentValue ?? "—";
            }

            // When FilledPercent has a value, the expected value is shown. Otherwise the issue
            // count is shown, then the current value, then a dash.
            return summary.FilledPercent.HasValue
                ? summary.ExpectedValue
                : summary.IssueCount?.ToString() ?? summary.CurrentValue ?? "—";
        }
    }
}
