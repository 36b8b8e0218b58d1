/*
 * Builds the expandable details area for a set of check results in the checker window report.
 * FillDetailsPanel picks the stored detail rows whose check ids match. When none match, it shows a
 * status text taken from the summary rows; otherwise it adds action buttons, plain messages and a
 * category filter. Element rows are grouped by category into expanders, and each expander builds
 * its data grid only the first time it opens. The selected category decides which expanders are
 * visible and which rows the show and copy buttons act on, through a list that the filter closure
 * reassigns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BimModelChecker.Models;
using WpfControls = System.Windows.Controls;
using WpfAutomation = System.Windows.Automation;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Детали рендерятся только по раскрытию группы: дефекты семейства могут содержать
        /// сотни тысяч строк, и создание всех контролов в момент показа окна делает Revit
        /// неотзывчивым на нестабильных ПК.
        /// </summary>
        private void FillDetailsPanel(StackPanel detailsPanel, IEnumerable<string> checkIds, string categoryFilter = null)
        {
            detailsPanel.Children.Clear();
            // Check ids match regardless of letter case. A null id list gives an empty set, so no
            // detail row matches and the summary fallback below runs.
            var idSet = new HashSet<string>(checkIds ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            var details = _lastDetailRows
                .Where(row => idSet.Contains(row.CheckId))
                .ToList();
            if (details.Count == 0)
            {
                var summaryRows = _lastSummaryRows.Where(row => idSet.Contains(row.CheckId)).ToList();
                // An empty summary list does not count as a pass: the result is clean only with at
                // least one summary row and every row confirmed. For example, two rows with one
                // failing show their joined messages instead.
                bool confirmedClean = summaryRows.Count > 0 && summaryRows.All(row => CheckStatuses.IsConfirmedPass(row.Status));
                // The text is chosen in this order: the pass text; then the distinct summary
                // messages joined by spaces, using the status description where a message is null;
                // then the unconfirmed text when no summary row exists.
                var empty = JalleFenTheme.Label(
                    confirmedClean
                        ? "Проверка пройдена. Замечаний нет."
                        : summaryRows.Count > 0
                            ? string.Join(" ", summaryRows.Select(row => row.Message ?? CheckStatuses.GetDescription(row.Status)).Distinct())
                            : "Результат отсутствует; проверка не подтверждена.",
                    12, confirmedClean ? JalleFenTheme.Success : JalleFenTheme.Muted);
                empty.Margin = new Thickness(16, 0, 16, 16);
                detailsPanel.Children.Add(empty);
                return;
            }

            // IsElementResult splits the rows. Element rows feed the grids and the category
            // filter, and the other rows are rendered as plain messages by AddReportMessages.
            var elements = details.Where(IsElementResult).ToList();
            var messages = details.Where(row => !IsElementResult(row)).ToList();
            // applyCategory reassigns this variable. The show and copy handlers capture the
            // variable, not the list, so a click always acts on the rows of the current category
            // selection.
            var visibleElements = elements;
            var actions = new WpfControls.WrapPanel { Margin = new Thickness(16, 0, 8, 8) };
            WpfControls.Button show = null;
            WpfControls.Button copy = null;
            // Show and copy are created only when element rows exist. applyCategory uses them
            // without a null check, which holds because the method returns before the filter is
            // built when there are no element rows.
            if (elements.Count > 0)
            {
                show = CreateSmallActionButton("Показать в модели", (_, __) => ShowAllElements(visibleElements));
                copy = CreateSmallActionButton("Копировать ID", (_, __) => CopyElementIds(visibleElements));
                actions.Children.Add(show);
                actions.Children.Add(copy);
            }
            // Export always gets every matching detail row, element and message rows alike,
            // whatever category is selected. The list is stored in CommandParameter and cast back
            // when the button is clicked.
            var export = CreateSmallActionButton("Экспортировать всё", null);
            export.Tag = "report-export-details";
            export.CommandParameter = details;
            export.Click += (_, __) => ExportDetailRows((IList<CheckResultRow>)export.CommandParameter);
            actions.Children.Add(export);
            detailsPanel.Children.Add(actions);
            if (messages.Count > 0) AddReportMessages(detailsPanel, messages);
            if (elements.Count == 0) return;

            // Category names are deduplicated without regard to case, keeping the first spelling
            // seen, so "Walls" and "walls" give one entry. They are then sorted for the combo.
            var categories = elements
                .Select(GetReportCategory)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(category => category)
                .ToList();
            var selectedCategory = string.IsNullOrWhiteSpace(categoryFilter) ? "Все категории" : categoryFilter;
            var filterPanel = new WpfControls.WrapPanel { Margin = new Thickness(16, 0, 16, 10) };
            var filterLabel = JalleFenTheme.Label("Категория", 12, JalleFenTheme.Muted);
            filterLabel.VerticalAlignment = VerticalAlignment.Center;
            filterLabel.Margin = new Thickness(0, 0, 8, 0);
            filterPanel.Children.Add(filterLabel);
            var categoryCombo = new WpfControls.ComboBox
            {
                Tag = "report-category-filter",
                MinWidth = 200,
                MaxWidth = 320,
                Height = 30,
                FontSize = 12,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalContentAlignment = VerticalAlignment.Center
            };
            categoryCombo.Items.Add("Все категории");
            foreach (var category in categories) categoryCombo.Items.Add(category);
            // Items.Contains uses ordinary string equality. A filter that is not among the listed
            // names, including one that differs only in case, selects all categories.
            categoryCombo.SelectedItem = categoryCombo.Items.Contains(selectedCategory)
                ? selectedCategory
                : "Все категории";
            WpfAutomation.AutomationProperties.SetName(categoryCombo, "Фильтр категории элементов");
            filterPanel.Children.Add(categoryCombo);
            // Starts empty; applyCategory fills it with the visible and total row counts.
            var count = JalleFenTheme.Label(string.Empty, 12, JalleFenTheme.Muted);
            count.VerticalAlignment = VerticalAlignment.Center;
            filterPanel.Children.Add(count);
            detailsPanel.Children.Add(filterPanel);

            // The expanders are keyed by the same normalized category names as the combo items, so
            // the filter can look up each group by name.
            var groups = AddCategoryDetailGroups(detailsPanel, elements);
            Action applyCategory = () =>
            {
                // A null or non-string selection is treated as all categories.
                string category = categoryCombo.SelectedItem as string ?? "Все категории";
                bool all = category == "Все категории";
                visibleElements = all
                    ? elements
                    : elements.Where(row => string.Equals(GetReportCategory(row), category, StringComparison.OrdinalIgnoreCase)).ToList();
                foreach (var pair in groups)
                {
                    bool visible = all || string.Equals(pair.Key, category, StringComparison.OrdinalIgnoreCase);
                    pair.Value.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                    // Opening a matching group raises its Expanded handler, which builds that
                    // group's table on first opening. Going back to all categories leaves each
                    // group's expansion state unchanged.
                    if (visible && !all) pair.Value.IsExpanded = true;
                }
                // For example, picking a category that holds 12 of 40 element rows shows "12 из
                // 40".
                count.Text = $"Строк элементов: {visibleElements.Count} из {elements.Count}";
                // Each button is enabled only if some visible row has what it needs: a non-blank
                // UniqueId for show, an ElementId value for copy.
                show.IsEnabled = visibleElements.Any(row => !string.IsNullOrWhiteSpace(row.UniqueId));
                copy.IsEnabled = visibleElements.Any(row => row.ElementId.HasValue);
            };
            categoryCombo.SelectionChanged += (_, __) => applyCategory();
            // Runs once at build time, so visibility, the count text and the button states are
            // correct before the user changes the selection.
            applyCategory();
        }

        private static string GetReportCategory(CheckResultRow row)
        {
            // Blank or whitespace categories collapse into one placeholder group. Grouping, the
            // combo items and the filter all use this function, so they compare the same key.
            return string.IsNullOrWhiteSpace(row.Category) ? "Без категории" : row.Category;
        }

        private Dictionary<string, WpfControls.Expander> AddCategoryDetailGroups(
            StackPanel detailsPanel,
            IList<CheckResultRow> details)
        {
            // The keys ignore case to match the case-insensitive grouping and filter comparisons.
            var result = new Dictionary<string, WpfControls.Expander>(StringComparer.OrdinalIgnoreCase);
            var grouped = details
                .GroupBy(GetReportCategory, StringComparer.OrdinalIgnoreCase)
                .OrderBy(group => group.Key)
                .ToList();
            bool first = true;
            foreach (var group in grouped)
            {
                // Materialized per group so the lazily built table captures a fixed list of that
                // category's rows.
                IList<CheckResultRow> categoryDetails = group.ToList();
                var expander = new WpfControls.Expander
                {
                    Header = JalleFenTheme.Label($"{group.Key} · {categoryDetails.Count}", 12, JalleFenTheme.Text, FontWeights.SemiBold),
                    Margin = new Thickness(16, 0, 16, 12),
                    HorizontalContentAlignment = HorizontalAlignment.Stretch
                };
                // GroupBy uses the same comparer as the dictionary, so keys are unique and Add
                // never meets a duplicate.
                result.Add(group.Key, expander);
                expander.Expanded += (_, __) =>
                {
                    // The null check means the table is built only on the first expansion; later
                    // collapses and expansions reuse the same grid.
                    if (expander.Content == null) expander.Content = BuildDetailTable(categoryDetails);
                };
                detailsPanel.Children.Add(expander);
                // Only the alphabetically first group opens initially. Its Expanded handler is
                // already attached at this point, so its table is built right away.
                if (first) expander.IsExpanded = true;
                first = false;
            }
            return result;
        }

        private WpfControls.DataGrid BuildDetailTable(IList<CheckResultRow> details)
        {
            // Decides only the header text of the result column.
            bool parameterFillReport = IsParameterFillReport(details);
            // MaxHeight bounds the grid so that it scrolls internally. With row virtualization,
            // only the rows in view get controls, even for very large categories.
            var table = new WpfControls.DataGrid
            {
                Tag = "report-detail-table",
                AutoGenerateColumns = false,
                IsReadOnly = true,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                CanUserReorderColumns = false,
                CanUserResizeRows = false,
                EnableRowVirtualization = true,
                EnableColumnVirtualization = true,
                HeadersVisibility = WpfControls.DataGridHeadersVisibility.Column,
                GridLinesVisibility = WpfControls.DataGridGridLinesVisibility.Horizontal,
                HorizontalGridLinesBrush = JalleFenTheme.Line,
                Background = JalleFenTheme.Surface,
                RowBackground = JalleFenTheme.Surface,
                AlternatingRowBackground = JalleFenTheme.Background,
                BorderThickness = new Thickness(1),
                BorderBrush = JalleFenTheme.Line,
                Foreground = JalleFenTheme.Text,
                FontSize = 12,
                MaxHeight = 340,
                MinHeight = 78,
                Margin = new Thickness(0, 8, 0, 0),
                HorizontalScrollBarVisibility = WpfControls.ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = WpfControls.ScrollBarVisibility.Auto,
                SelectionMode = WpfControls.DataGridSelectionMode.Single,
                SelectionUnit = WpfControls.DataGridSelectionUnit.FullRow
            };
            // Rows are filtered by IsElementResult again and wrapped in ReportDetailItem, whose
            // properties the columns bind to.
            table.ItemsSource = details
                .Where(IsElementResult)
                .Select(row => new ReportDetailItem(row))
                .ToList();
            WpfControls.VirtualizingPanel.SetIsVirtualizing(table, true);
            // Recycling reuses row containers while scrolling. CanContentScroll keeps item-based
            // scrolling, which WPF virtualization requires.
            WpfControls.VirtualizingPanel.SetVirtualizationMode(table, WpfControls.VirtualizationMode.Recycling);
            WpfControls.ScrollViewer.SetCanContentScroll(table, true);
            var headerStyle = new Style(typeof(WpfControls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(Control.BackgroundProperty, JalleFenTheme.Background));
            headerStyle.Setters.Add(new Setter(Control.ForegroundProperty, JalleFenTheme.Muted));
            headerStyle.Setters.Add(new Setter(Control.FontSizeProperty, 11d));
            headerStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(8, 9, 8, 9)));
            headerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, JalleFenTheme.Line));
            headerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 1)));
            // The header template's empty Binding binds a TextBlock to the header content itself,
            // so long header texts wrap instead of being clipped.
            var headerTemplate = new FrameworkElementFactory(typeof(TextBlock));
            headerTemplate.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding());
            headerTemplate.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            headerStyle.Setters.Add(new Setter(ContentControl.ContentTemplateProperty, new DataTemplate { VisualTree = headerTemplate }));
            table.ColumnHeaderStyle = headerStyle;

            var cellStyle = new Style(typeof(WpfControls.DataGridCell));
            cellStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            cellStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));
            cellStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            // A selected cell gets the soft accent background while keeping the normal text
            // colour.
            var selected = new Trigger { Property = WpfControls.DataGridCell.IsSelectedProperty, Value = true };
            selected.Setters.Add(new Setter(Control.BackgroundProperty, JalleFenTheme.AccentSoft));
            selected.Setters.Add(new Setter(Control.ForegroundProperty, JalleFenTheme.Text));
            cellStyle.Triggers.Add(selected);
            table.CellStyle = cellStyle;

            AddDetailColumn(table, "ID", nameof(ReportDetailItem.ElementLabel), new WpfControls.DataGridLength(78), 70, JalleFenTheme.Accent);
            AddDetailColumn(table, "Статус", nameof(ReportDetailItem.StatusLabel), new WpfControls.DataGridLength(112), 90);
            // The path goes through Original to read the family and type names straight from the
            // underlying result row.
            AddDetailColumn(table, "Семейство", $"{nameof(ReportDetailItem.Original)}.FamilyName", new WpfControls.DataGridLength(1.1, WpfControls.DataGridLengthUnitType.Star), 90);
            AddDetailColumn(table, "Тип", $"{nameof(ReportDetailItem.Original)}.TypeName", new WpfControls.DataGridLength(1.2, WpfControls.DataGridLengthUnitType.Star), 100);
            // The header changes when the rows come from one of the two parameter checks listed in
            // IsParameterFillReport.
            AddDetailColumn(table, parameterFillReport ? "Незаполненные параметры" : "Результат", nameof(ReportDetailItem.Problem), new WpfControls.DataGridLength(1.6, WpfControls.DataGridLengthUnitType.Star), 145);
            AddDetailColumn(table, "Комментарий", nameof(ReportDetailItem.Comment), new WpfControls.DataGridLength(1.6, WpfControls.DataGridLengthUnitType.Star), 120);

            // Per-row button. Its Tag is bound to the original result row so ShowElementFromButton
            // can find the element, and IsEnabled follows CanShow.
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, "Выделить");
            button.SetValue(Control.PaddingProperty, new Thickness(7, 4, 7, 4));
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(3, 4, 3, 4));
            button.SetValue(Control.FontSizeProperty, 11d);
            button.SetValue(Control.ForegroundProperty, JalleFenTheme.Accent);
            button.SetValue(Control.BackgroundProperty, JalleFenTheme.AccentSoft);
            button.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            button.SetBinding(FrameworkElement.TagProperty, new System.Windows.Data.Binding(nameof(ReportDetailItem.Original)));
            button.SetBinding(UIElement.IsEnabledProperty, new System.Windows.Data.Binding(nameof(ReportDetailItem.CanShow)));
            button.SetValue(WpfAutomation.AutomationProperties.NameProperty, "Выделить элемент в Revit");
            button.AddHandler(Button.ClickEvent, new RoutedEventHandler(ShowElementFromButton));
            table.Columns.Add(new WpfControls.DataGridTemplateColumn
            {
                Header = "В модели",
                Width = new WpfControls.DataGridLength(86),
                CellTemplate = new DataTemplate { VisualTree = button }
            });

            table.MouseDoubleClick += (_, args) =>
            {
                // Walks up from the clicked element to find the DataGridRow that contains it.
                DependencyObject current = args.OriginalSource as DependencyObject;
                while (current != null && !(current is WpfControls.DataGridRow))
                {
                    // Double-clicks on the row button or on a column header are ignored here, so
                    // the button's own click stays the only action there.
                    if (current is Button || current is WpfControls.Primitives.DataGridColumnHeader) return;
                    // VisualTreeHelper.GetParent accepts only Visual and Visual3D and throws for
                    // other objects such as text content elements, so those climb through the
                    // logical tree.
                    current = current is System.Windows.Media.Visual || current is System.Windows.Media.Media3D.Visual3D
                        ? VisualTreeHelper.GetParent(current)
                        : LogicalTreeHelper.GetParent(current);
                }
                var rowContainer = current as WpfControls.DataGridRow;
                if (rowContainer == null) return;
                // Only rows whose item can be shown react. Marking the event handled stops further
                // processing of the double-click.
                if (rowContainer.Item is ReportDetailItem detail && detail.CanShow)
                {
                    ShowElement(detail.Original);
                    args.Handled = true;
                }
            };
            WpfAutomation.AutomationProperties.SetName(table, "Элементы проверки. Кнопка «Выделить» открывает элемент в Revit");
            return table;
        }

        private static void AddDetailColumn(
            WpfControls.DataGrid table,
            string header,
            string path,
            WpfControls.DataGridLength width,
            double minWidth,
            Brush foreground = null)
        {
            // Each column gets its own TextBlock style with wrapping and padding, plus a tooltip
            // bound to the same path so long values can be read in full.
            var elementStyle = new Style(typeof(TextBlock));
            elementStyle.Setters.Add(new Setter(TextBlock.TextWrappingProperty, TextWrapping.Wrap));
            elementStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(8, 8, 8, 8)));
            elementStyle.Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            elementStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, new System.Windows.Data.Binding(path)));
            if (foreground != null) elementStyle.Setters.Add(new Setter(TextBlock.ForegroundProperty, foreground));
            table.Columns.Add(new WpfControls.DataGridTextColumn
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(path),
                ElementStyle = elementStyle,
                Width = width,
                MinWidth = minWidth
            });
        }

        private static bool IsParameterFillReport(IList<CheckResultRow> details)
        {
            // A null list gives false. Any single row with either of these two check ids, compared
            // without regard to case, switches the table to the parameter header.
            return details != null && details.Any(row =>
                string.Equals(row.CheckId, "AR-EIR-001", StringComparison.OrdinalIgnoreCase)
                || string.Equals(row.CheckId, "AR-EIR-002", StringComparison.OrdinalIgnoreCase));
        }
    }
}
