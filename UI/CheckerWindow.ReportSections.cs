/*
 * Builds the collapsible per-check sections of a report view. BuildCombinedSummary merges every
 * result row of one check spec into a single row. BuildReportSection turns that row into a
 * clickable header with a status badge, title, hint, value and chevron, plus a details panel that
 * is filled only the first time it is expanded. AddReportMessages renders result rows as a
 * scrollable, virtualized list of status and text items. IsElementResult separates rows tied to a
 * model element from the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Automation;
using BimModelChecker.Models;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Merges all rows for one check into one summary row. With exactly one row, that same
        /// instance is returned, so callers receive the original object rather than a merged copy.
        /// </summary>
        private static CheckResultRow BuildCombinedSummary(CheckSpec spec, IList<CheckResultRow> summaries)
        {
            // With no rows, a NotSupported placeholder is returned so the section can still be
            // drawn.
            if (summaries == null || summaries.Count == 0)
            {
                return new CheckResultRow
                {
                    CheckId = spec.Id,
                    Status = "NotSupported",
                    Message = "Результат проверки отсутствует"
                };
            }

            if (summaries.Count == 1)
                return summaries[0];

            // The issue total stays null unless at least one row has a value, and rows without one
            // count as zero. Example: counts 3, null and 2 give 5, while all-null gives null,
            // which also leaves CurrentValue null.
            int? issueCount = summaries.Any(r => r.IssueCount.HasValue)
                ? summaries.Sum(r => r.IssueCount.GetValueOrDefault())
                : (int?)null;
            int failedCount = summaries.Sum(r => r.FailedCount);
            CheckResultRow first = summaries[0];
            // The worst status across the rows decides the combined status, and its standard
            // description starts the message.
            string combinedStatus = CheckStatuses.GetMostSevere(summaries.Select(row => row.Status));
            string combinedMessage = CheckStatuses.GetDescription(combinedStatus);
            // The failed count is appended only when it is positive, so a clean merge adds no
            // count text.
            if (failedCount > 0)
                combinedMessage += $" Замечаний к модели: {failedCount}.";
            // Collects the messages of rows that are not confirmed passes, drops blank ones and
            // removes exact duplicates in their original order. Two rows with identical text
            // therefore contribute it once.
            string[] nonPassingMessages = summaries
                .Where(row => !CheckStatuses.IsConfirmedPass(row.Status))
                .Select(row => row.Message)
                .Where(text => !string.IsNullOrWhiteSpace(text))
                .Distinct()
                .ToArray();
            if (nonPassingMessages.Length > 0)
                combinedMessage = combinedMessage + " " + string.Join(" ", nonPassingMessages);

            // Group, automation and fallback severity come from the first row. Severity is raised
            // to Error whenever the combined status is Failed, and CheckedAt takes the latest time
            // among the rows.
            return new CheckResultRow
            {
                CheckId = spec.Id,
                GroupId = first.GroupId,
                CheckName = spec.ShortName,
                Severity = combinedStatus == "Failed"
                    ? "Error"
                    : first.Severity,
                Automation = first.Automation,
                Status = combinedStatus,
                CurrentValue = issueCount?.ToString(),
                FailedCount = failedCount,
                IssueCount = issueCount,
                Message = combinedMessage,
                CheckedAt = summaries.Max(row => row.CheckedAt)
            };
        }

        /// <summary>
        /// Returns a panel holding a header toggle and a details panel below it. When
        /// initiallyExpanded is true, the details are loaded and shown at once.
        /// </summary>
        private UIElement BuildReportSection(CheckSpec spec, IList<CheckResultRow> summaries, bool initiallyExpanded = false)
        {
            CheckResultRow summary = BuildCombinedSummary(spec, summaries);
            var wrapper = new StackPanel();
            // The details start collapsed and empty, and their content is built on demand by
            // setExpanded.
            var detailsPanel = new StackPanel { Visibility = Visibility.Collapsed, Background = JalleFenTheme.Surface };

            // The header grid has four columns: a fixed 124 badge, a star-sized title, a fixed 105
            // value and a fixed 28 chevron.
            var header = new Grid();
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(124) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(105) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(28) });
            VisualStatus status = GetVisualStatus(summary);
            var badge = new Border
            {
                Background = new SolidColorBrush(status.Background),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 5, 8, 5),
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = JalleFenTheme.Label(status.Label, 11, new SolidColorBrush(status.Foreground), FontWeights.SemiBold)
            };
            header.Children.Add(badge);
            var titleStack = new StackPanel
            {
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            titleStack.Children.Add(JalleFenTheme.Label(spec.ShortName ?? spec.ReportTitle ?? spec.Title, 13, JalleFenTheme.Text, FontWeights.SemiBold));
            // A confirmed pass shows the spec's report hint, or nothing if the spec has none. Any
            // other status shows the row message, falling back to the status description when the
            // message is null.
            var hint = JalleFenTheme.Label(
                CheckStatuses.IsConfirmedPass(summary.Status) ? (spec.ReportHint ?? string.Empty) : (summary.Message ?? CheckStatuses.GetDescription(summary.Status)),
                11,
                JalleFenTheme.Muted);
            hint.Margin = new Thickness(0, 3, 0, 0);
            titleStack.Children.Add(hint);
            Grid.SetColumn(titleStack, 1);
            header.Children.Add(titleStack);
            var valueText = JalleFenTheme.Label(GetSummaryValue(summary), 13, new SolidColorBrush(status.Foreground), FontWeights.SemiBold);
            valueText.VerticalAlignment = VerticalAlignment.Center;
            valueText.HorizontalAlignment = HorizontalAlignment.Right;
            valueText.Margin = new Thickness(0, 0, 12, 0);
            // The full message goes in the tooltip because the value column is narrow.
            valueText.ToolTip = summary.Message;
            Grid.SetColumn(valueText, 2);
            header.Children.Add(valueText);
            var chevron = JalleFenTheme.Label("⌄", 18, JalleFenTheme.Muted);
            chevron.VerticalAlignment = VerticalAlignment.Center;
            chevron.HorizontalAlignment = HorizontalAlignment.Center;
            Grid.SetColumn(chevron, 3);
            header.Children.Add(chevron);
            // The closure captures this flag, so FillDetailsPanel runs at most once per section,
            // on the first expand. Later toggles only switch visibility and the chevron.
            bool loaded = false;
            Action<bool> setExpanded = show =>
            {
                if (show && !loaded)
                {
                    FillDetailsPanel(detailsPanel, GetRuleIds(spec), null);
                    loaded = true;
                }
                detailsPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                chevron.Text = show ? "⌃" : "⌄";
                chevron.Foreground = show ? JalleFenTheme.Accent : JalleFenTheme.Muted;
            };
            // Each click flips the state based on the details panel's current visibility, so that
            // visibility is the only record of whether the section is open.
            var toggle = JalleFenTheme.Button(string.Empty,
                (s, e) => setExpanded(detailsPanel.Visibility != Visibility.Visible),
                false, true);
            toggle.Content = header;
            // The Tag carries the spec id behind a fixed prefix, which identifies this section's
            // toggle.
            toggle.Tag = "report-check:" + spec.Id;
            // A NaN height lets the button grow with the header content, while MinHeight keeps
            // every header at least 70 tall.
            toggle.Height = double.NaN;
            toggle.MinHeight = 70;
            toggle.Padding = new Thickness(16, 12, 12, 12);
            toggle.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            toggle.Background = Brushes.Transparent;
            toggle.BorderThickness = new Thickness(0);
            toggle.Margin = new Thickness(0);
            // The screen-reader name joins the check name, the status label and the
            // expand-or-collapse action.
            AutomationProperties.SetName(toggle, (spec.ShortName ?? spec.Title) + ". " + status.Label + ". Развернуть или свернуть подробности");

            // The header sits inside a border with only a top line, which separates consecutive
            // sections.
            wrapper.Children.Add(new Border
            {
                BorderBrush = JalleFenTheme.Line,
                BorderThickness = new Thickness(0, 1, 0, 0),
                Child = toggle
            });
            wrapper.Children.Add(detailsPanel);

            // Expanding here loads the details immediately instead of waiting for the first click.
            if (initiallyExpanded)
                setExpanded(true);
            return wrapper;
        }

        /// <summary>
        /// A row counts as element-bound when it has an ElementId or a non-blank UniqueId. A null
        /// row returns false.
        /// </summary>
        private static bool IsElementResult(CheckResultRow row)
        {
            return row != null && (row.ElementId.HasValue || !string.IsNullOrWhiteSpace(row.UniqueId));
        }

        private static void AddReportMessages(StackPanel panel, IList<CheckResultRow> messages)
        {
            // The heading shows how many messages follow.
            var title = JalleFenTheme.Label(
                $"Сообщения проверки · {messages.Count}",
                12,
                JalleFenTheme.Muted,
                FontWeights.SemiBold);
            title.Margin = new Thickness(16, 0, 16, 6);
            panel.Children.Add(title);

            // Each row is wrapped in a ReportMessageItem, whose StatusLabel, StatusBrush and Text
            // properties the template binds to. The list is capped at 180 high and scrolls past
            // that.
            var list = new ListBox
            {
                Tag = "report-messages",
                ItemsSource = messages.Select(row => new ReportMessageItem(row)).ToList(),
                MaxHeight = 180,
                Background = JalleFenTheme.Background,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(16, 0, 16, 12),
                Padding = new Thickness(4),
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            // Item-based scrolling together with recycling virtualization keeps only the visible
            // items realized. Disabling horizontal scrolling forces long messages to wrap to the
            // list width.
            ScrollViewer.SetCanContentScroll(list, true);
            ScrollViewer.SetHorizontalScrollBarVisibility(list, ScrollBarVisibility.Disabled);
            ScrollViewer.SetVerticalScrollBarVisibility(list, ScrollBarVisibility.Auto);
            VirtualizingPanel.SetIsVirtualizing(list, true);
            VirtualizingPanel.SetVirtualizationMode(list, VirtualizationMode.Recycling);

            // The container style stretches each item to full width and removes borders, so the
            // wrapped text can use the whole row.
            var itemStyle = new Style(typeof(ListBoxItem));
            itemStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            itemStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(6, 4, 6, 4)));
            itemStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            list.ItemContainerStyle = itemStyle;

            // The item template is built in code: a StackPanel with a bold status line coloured by
            // its brush, above a wrapping message line.
            var itemTemplate = new FrameworkElementFactory(typeof(StackPanel));
            var statusFactory = new FrameworkElementFactory(typeof(TextBlock));
            statusFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("StatusLabel"));
            statusFactory.SetBinding(TextBlock.ForegroundProperty, new System.Windows.Data.Binding("StatusBrush"));
            statusFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            statusFactory.SetValue(TextBlock.FontSizeProperty, 11.0);
            itemTemplate.AppendChild(statusFactory);
            var messageFactory = new FrameworkElementFactory(typeof(TextBlock));
            messageFactory.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Text"));
            messageFactory.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            messageFactory.SetValue(TextBlock.FontSizeProperty, 12.0);
            messageFactory.SetValue(TextBlock.ForegroundProperty, JalleFenTheme.Text);
            itemTemplate.AppendChild(messageFactory);
            list.ItemTemplate = new DataTemplate { VisualTree = itemTemplate };
            AutomationProperties.SetName(list, "Сообщения проверки без привязки к элементам");
            panel.Children.Add(list);
        }
    }
}
