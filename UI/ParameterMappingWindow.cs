/*
 * Builds a modal settings window that edits three warning thresholds and a catalog of
 * attribute-to-parameter mappings, shown both in one catalog grid and in collapsible per-check
 * cards. The constructor copies the incoming rows and groups and merges rows that share a
 * non-blank key, so one row object appears in the catalog and in every check that uses it, and an
 * edit in any grid shows everywhere. Deleting soft-deletes built-in rows and removes custom ones.
 * Every such change goes through RefreshAttributeViews, which refreshes each grid's filtered view
 * and height and rebuilds the deleted-attribute notes. Save validates the thresholds, then the
 * mappings, then invokes SaveRequested and closes with a true dialog result, after which the
 * caller reads Rows and the threshold properties.
 */
namespace BimModelChecker.UI;

using BimModelChecker.Models;
using BimModelChecker.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

/// <summary>Configures check-specific and catalog-wide Revit parameter names.</summary>
public class ParameterMappingWindow : Window
{
    /// <summary>
    /// Grid over the whole Rows catalog; its Tag "Rules.Attributes" is what ResizeAttributeGrid
    /// uses to apply the catalog's height limits and to keep it visible when empty.
    /// </summary>
    private DataGrid _catalogGrid;
    /// <summary>
    /// Shows how many catalog rows are not soft-deleted; RefreshDeletedCatalog rewrites it after
    /// every change.
    /// </summary>
    private TextBlock _catalogCount;
    /// <summary>
    /// Holds one restore row per soft-deleted catalog entry; it is cleared and rebuilt on each
    /// refresh rather than updated in place.
    /// </summary>
    private StackPanel _deletedCatalogRows;
    /// <summary>
    /// Expander around the deleted rows, collapsed out of view whenever no row is deleted.
    /// </summary>
    private Expander _deletedCatalog;
    /// <summary>
    /// Enabled only while the catalog grid has at least one selected row.
    /// </summary>
    private Button _deleteSelected;
    /// <summary>
    /// Every grid built by BuildParameterGrid, the catalog and each check card, in creation order;
    /// commit and refresh walk this list so no grid keeps a pending edit or a stale filter.
    /// </summary>
    private readonly List<DataGrid> _attributeGrids = [];
    /// <summary>
    /// One note panel per check that has parameters, listing the deleted rows that check still uses
    /// together with a restore button.
    /// </summary>
    private readonly Dictionary<ParameterMappingCheck, StackPanel> _missingAttributeNotes = [];
    /// <summary>
    /// Copied groups owned by this window; their checks' Parameters lists hold the same row objects
    /// as Rows, not separate copies.
    /// </summary>
    private readonly ObservableCollection<ParameterMappingGroup> _groups;
    /// <summary>
    /// Distinct, sorted project parameter names shared as the item source of every parameter combo
    /// box.
    /// </summary>
    private readonly IList<string> _availableParameterNames;
    /// <summary>
    /// Threshold inputs are read lazily by the public limit properties and checked by
    /// TryValidateLimits before saving.
    /// </summary>
    private readonly TextBox _pinnedLimitBox;
    private readonly TextBox _unplacedViewsLimitBox;
    private readonly TextBox _outsideDistanceBox;
    /// <summary>
    /// Display form produced by DisplayDiscipline; null or blank hides the discipline badge in the
    /// header.
    /// </summary>
    private readonly string _disciplineCode;
    /// <summary>
    /// Assigned in BuildFooter during construction, so it is null until then; RefreshAttributeViews
    /// still checks it before use.
    /// </summary>
    private TextBlock _validation = null!;

    /// <summary>
    /// Builds the catalog card: a title with the live count, "delete selected" and "add" commands,
    /// the catalog grid over Rows, and the expander of soft-deleted rows.
    /// </summary>
    private UIElement BuildAttributeCatalog()
    {
        StackPanel panel = new StackPanel();
        Grid headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
        headerGrid.ColumnDefinitions.Add(
            new ColumnDefinition { Width = GridLength.Auto });
        StackPanel titleHost = new StackPanel {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center };
        titleHost.Children.Add(
            JalleFenTheme.Label(
                "Каталог атрибутов",
                17,
                null,
                FontWeights.SemiBold));
        _catalogCount = JalleFenTheme.Label(
            "",
            12,
            JalleFenTheme.Accent);
        _catalogCount.Margin = new Thickness(10, 0, 0, 0);
        titleHost.Children.Add(_catalogCount);
        headerGrid.Children.Add(titleHost);
        StackPanel commands = new StackPanel {
            Orientation = Orientation.Horizontal
        };
        // SelectedItems is copied with ToList before deleting, because removing custom rows from
        // Rows changes the grid's selection while the loop runs.
        _deleteSelected = JalleFenTheme.Button(
            "Удалить выбранные",
            (_, _) => DeleteAttributes(_catalogGrid.SelectedItems
                .Cast<ParameterMappingRow>()
                .ToList()));
        _deleteSelected.Tag = "Rules.DeleteSelected";
        // Starts disabled because nothing is selected yet; the SelectionChanged handler below
        // toggles it from the selection count.
        _deleteSelected.IsEnabled = false;
        commands.Children.Add(_deleteSelected);
        Button addButton = JalleFenTheme.Button(
            "+  Добавить атрибут",
            (_, _) => AddAttribute(),
            true);
        addButton.Tag = "Rules.AddAttribute";
        addButton.Margin = new Thickness(8, 0, 0, 0);
        commands.Children.Add(addButton);
        Grid.SetColumn(commands, 1);
        headerGrid.Children.Add(commands);
        panel.Children.Add(headerGrid);
        TextBlock explanation = JalleFenTheme.Label(
            "Изменяйте названия и сопоставления здесь или в карточках проверок ниже. " +
            "Изменение действует во всех карточках.",
            12,
            JalleFenTheme.Muted);
        explanation.Margin = new Thickness(0, 8, 0, 3);
        panel.Children.Add(explanation);
        // The catalog grid views Rows itself, so rows added or removed there show up after the
        // next refresh of its filtered view.
        _catalogGrid = BuildParameterGrid(this.Rows, catalog: true);
        _catalogGrid.SelectionChanged += (_, _) =>
            _deleteSelected.IsEnabled = _catalogGrid.SelectedItems.Count > 0;
        panel.Children.Add(_catalogGrid);
        TextBlock liveReference = JalleFenTheme.Label(
            "В списке справа — параметры текущего проекта. " +
            "Сохранённое имя, которого сейчас нет в проекте, остаётся доступным для редактирования.",
            11.5,
            JalleFenTheme.Muted);
        liveReference.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(liveReference);
        _deletedCatalogRows = new StackPanel();
        _deletedCatalog = new Expander {
            Tag = "Rules.DeletedAttributes",
            Content = _deletedCatalogRows,
            Margin = new Thickness(0, 10, 0, 0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        panel.Children.Add(_deletedCatalog);
        // Initial fill so the count and the deleted list cover rows that arrived already flagged
        // as deleted.
        RefreshDeletedCatalog();
        Border catalogCard = JalleFenTheme.Card(panel, 16, 11);
        catalogCard.Margin = new Thickness(0, 0, 0, 16);
        return catalogCard;
    }

    /// <summary>
    /// Appends a new custom row from ParameterMappingProfileService, shows and selects it in the
    /// catalog, and then moves keyboard focus into its name box so the user can type right away.
    /// </summary>
    private ParameterMappingRow AddAttribute()
    {
        // Ends pending edits first so the refresh below never runs while a grid is still in an
        // edit transaction.
        CommitAttributeEdits();
        ParameterMappingRow row = ParameterMappingProfileService.CreateCustomRow();
        this.Rows.Add(row);
        // The refresh re-runs the filter so the new row appears, grows the catalog height by one
        // row up to its cap, and raises the count.
        RefreshAttributeViews();
        _catalogGrid.SelectedItem = row;
        _catalogGrid.ScrollIntoView(row);
        _catalogGrid.BringIntoView();
        // Focus is deferred to Loaded priority because the catalog virtualizes its rows: the new
        // row's container may only exist after ScrollIntoView and a layout pass. If
        // ContainerFromItem still returns null, FindAttributeInput gets null, returns null and
        // focus is skipped.
        Dispatcher.BeginInvoke((Action)(() => {
            _catalogGrid.UpdateLayout();
            var container = _catalogGrid.ItemContainerGenerator
                .ContainerFromItem(row) as DataGridRow;
            var nameInput = FindAttributeInput(container);
            if (nameInput is not null) {
                nameInput.Focus();
                nameInput.SelectAll();
            }
        }), System.Windows.Threading.DispatcherPriority.Loaded);
        return row;
    }

    /// <summary>
    /// Deletes the given rows: custom rows leave the catalog and every check, while built-in rows
    /// are only flagged IsDeleted so they can be restored. Both the catalog buttons and the per-row
    /// buttons in check cards call it, so deleting from a card affects the whole catalog.
    /// </summary>
    private void DeleteAttributes(
        IEnumerable<ParameterMappingRow> attributes)
    {
        CommitAttributeEdits();
        // Null input counts as empty. Nulls, rows not in Rows and rows already deleted are
        // skipped, and Distinct drops repeats, so passing the same row twice deletes it once.
        // ToList takes a snapshot because Rows and the check lists change inside the loop.
        foreach (ParameterMappingRow attribute in (attributes ?? Enumerable.Empty<ParameterMappingRow>())
            .Where(row => row is not null
                && this.Rows.Contains(row)
                && !row.IsDeleted)
            .Distinct()
            .ToList()) {
            // A removed custom row leaves no restore entry. A built-in row stays in Rows and in
            // its checks, where the grid filter hides it and the note panels list it with a
            // restore button.
            if (attribute.IsCustom) {
                this.Rows.Remove(attribute);
                foreach (ParameterMappingGroup group in _groups)
                    foreach (ParameterMappingCheck check in group.Checks)
                        check.Parameters.Remove(attribute);
            } else {
                attribute.IsDeleted = true;
            }
        }
        RefreshAttributeViews();
    }

    /// <summary>
    /// Clears the deleted flag so the row passes every grid filter again after the refresh; rows
    /// that are null or no longer in Rows, such as removed custom rows, are ignored.
    /// </summary>
    private void RestoreAttribute(ParameterMappingRow row)
    {
        if (row is null || !this.Rows.Contains(row))
            return;
        row.IsDeleted = false;
        RefreshAttributeViews();
    }

    /// <summary>
    /// Commits pending edits, then lets ParameterMappingProfileService.ValidateRows judge the whole
    /// catalog, including deleted rows. Its ArgumentException or InvalidOperationException becomes
    /// the error text; any other exception propagates to the caller.
    /// </summary>
    private bool TryValidateMappings(out string? error)
    {
        CommitAttributeEdits();
        try {
            ParameterMappingProfileService.ValidateRows(this.Rows);
        } catch (ArgumentException ex) {
            error = ex.Message;
            return false;
        } catch (InvalidOperationException ex) {
            error = ex.Message;
            return false;
        }
        error = null;
        return true;
    }

    /// <summary>
    /// Commits the current cell and then the row in each grid, so a value still being edited
    /// reaches its row before validation, deletion or a view refresh.
    /// </summary>
    private void CommitAttributeEdits()
    {
        foreach (DataGrid grid in _attributeGrids) {
            grid.CommitEdit(DataGridEditingUnit.Cell, true);
            grid.CommitEdit(DataGridEditingUnit.Row, true);
        }
    }

    /// <summary>
    /// Brings every dependent view in line with the rows after an add, delete or restore: each grid
    /// commits, refilters and resizes, then every check's note panel and the deleted catalog are
    /// rebuilt.
    /// </summary>
    private void RefreshAttributeViews()
    {
        foreach (DataGrid grid in _attributeGrids) {
            grid.CommitEdit(DataGridEditingUnit.Cell, true);
            grid.CommitEdit(DataGridEditingUnit.Row, true);
            ((ListCollectionView)grid.ItemsSource).Refresh();
            ResizeAttributeGrid(grid);
        }
        foreach (var pair in _missingAttributeNotes)
            RefreshMissingAttributes(pair.Key, pair.Value);
        RefreshDeletedCatalog();
        // Hides any earlier error, since it described state that has now changed.
        if (_validation is not null)
            _validation.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Sizes a grid from its visible row count: 36 per row, the RowHeight, plus 34, which matches
    /// the 32-pixel header and a 1-pixel border above and below. The catalog is clamped to 70..260
    /// and scrolls beyond that: 0 rows give 70, 3 give 142, and 7 would give 286, so they get 260.
    /// </summary>
    private static void ResizeAttributeGrid(DataGrid grid)
    {
        int count = grid.Items.Count;
        bool catalog = string.Equals(
            grid.Tag as string,
            "Rules.Attributes",
            StringComparison.Ordinal);
        grid.Height = catalog
            ? Math.Min(260, Math.Max(70, 34 + 36 * count))
            : 34 + 36 * count;
        // Check grids have no scrollbar and are sized to fit every row, so 2 rows give 106. A
        // check grid whose rows are all deleted collapses, while the catalog stays visible even
        // when empty.
        grid.Visibility = !catalog && count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    /// <summary>
    /// Updates the live count and rebuilds the deleted expander from the rows flagged IsDeleted; it
    /// returns early if the catalog panel has not been created.
    /// </summary>
    private void RefreshDeletedCatalog()
    {
        if (_catalogCount is not null)
            _catalogCount.Text = this.Rows.Count(row => !row.IsDeleted).ToString();
        if (_deletedCatalogRows is null)
            return;
        _deletedCatalogRows.Children.Clear();
        var deleted = this.Rows.Where(row => row.IsDeleted).ToList();
        _deletedCatalog.Header = "Удалённые атрибуты · " + deleted.Count;
        _deletedCatalog.Visibility = deleted.Count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;
        foreach (var row in deleted)
            _deletedCatalogRows.Children.Add(BuildMissingAttributeRow(row, false));
    }

    /// <summary>
    /// Rebuilds one check's note panel from its own deleted parameters and hides the panel when
    /// none remain. Because rows are shared, deleting in the catalog makes the note appear in every
    /// check that uses that row.
    /// </summary>
    private void RefreshMissingAttributes(
        ParameterMappingCheck check,
        StackPanel panel)
    {
        panel.Children.Clear();
        foreach (var row in check.Parameters.Where(row => row.IsDeleted))
            panel.Children.Add(BuildMissingAttributeRow(row, true));
        panel.Visibility = panel.Children.Count == 0
            ? Visibility.Collapsed
            : Visibility.Visible;
    }

    /// <summary>
    /// Builds one red notice with a restore button for a deleted row. With usedByCheck the text
    /// warns that the check will report a setup error until the row is restored; otherwise it only
    /// states that the attribute was deleted.
    /// </summary>
    private UIElement BuildMissingAttributeRow(
        ParameterMappingRow row,
        bool usedByCheck)
    {
        var missingRow = new Grid {
            Margin = new Thickness(0, 4, 0, 4),
            ColumnDefinitions = { new ColumnDefinition() }
        };
        missingRow.ColumnDefinitions.Add(
            new ColumnDefinition { Width = GridLength.Auto });
        var message = JalleFenTheme.Label(
            "",
            12,
            JalleFenTheme.Error);
        message.Tag = "Rules.MissingAttribute";
        message.Margin = new Thickness(0, 0, 12, 0);
        // The message binds to DisplayName through StringFormat instead of copying the text, so it
        // shows the row's current name.
        message.SetBinding(
            TextBlock.TextProperty,
            new Binding(nameof(ParameterMappingRow.DisplayName))
            {
                Source = row,
                StringFormat = usedByCheck
                    ? "Атрибут «{0}» удалён. Эта проверка сообщит об ошибке настройки, " +
                      "пока атрибут не восстановлен."
                    : "Удалён атрибут «{0}»."
            });
        missingRow.Children.Add(message);
        var restore = JalleFenTheme.Button(
            "Восстановить",
            (_, _) => RestoreAttribute(row));
        restore.Tag = "Rules.RestoreAttribute";
        restore.DataContext = row;
        // The accessible name uses the name at build time; these rows are recreated on every
        // refresh.
        AutomationProperties.SetName(
            restore,
            "Восстановить атрибут " + row.DisplayName);
        Grid.SetColumn(restore, 1);
        missingRow.Children.Add(restore);
        return missingRow;
    }

    /// <summary>
    /// Depth-first search of the visual tree for the first TextBox tagged "Rules.AttributeName",
    /// the name editor from the catalog cell template; a null start or no match gives null.
    /// </summary>
    private static TextBox? FindAttributeInput(
        DependencyObject? parent)
    {
        if (parent is null)
            return null;
        if (parent is TextBox textBox
            && Equals(textBox.Tag, "Rules.AttributeName")) {
            return textBox;
        }
        for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++) {
            var child = FindAttributeInput(
                System.Windows.Media.VisualTreeHelper.GetChild(parent, i));
            if (child is not null)
                return child;
        }
        return null;
    }

    /// <summary>
    /// Working copies edited by the window: catalog rows first, then rows found only in checks.
    /// Soft-deleted rows stay here with IsDeleted set; deleted custom rows are gone.
    /// </summary>
    public ObservableCollection<ParameterMappingRow> Rows { get; }

    /// <summary>
    /// Invoked by Save only after both validations pass; if it throws, the message is shown and the
    /// window stays open.
    /// </summary>
    public Action? SaveRequested { get; set; }

    /// <summary>
    /// Parsed on each read; text that is not a non-negative integer yields 100, so "-5" or "abc"
    /// read as 100.
    /// </summary>
    public int PinnedElementsWarningLimit =>
        ParseLimit(_pinnedLimitBox.Text, 100);

    public int UnplacedViewsWarningLimit =>
        ParseLimit(_unplacedViewsLimitBox.Text, 100);

    /// <summary>
    /// Parsed on each read with TryDistance; unusable text yields 1000 metres.
    /// </summary>
    public double OutsideBuildingMaxDistanceMeters =>
        TryDistance(_outsideDistanceBox.Text, out var value) ? value : 1_000;

    /// <summary>
    /// Copies rows and groups so that edits never touch the caller's objects, prepares the
    /// parameter name list, discipline label and threshold boxes, and then builds the window
    /// content.
    /// </summary>
    public ParameterMappingWindow(
        IEnumerable<ParameterMappingRow> rows,
        ModelHealthSettings healthSettings,
        IEnumerable<ParameterMappingGroup>? groups = null,
        IEnumerable<string>? availableParameterNames = null,
        string? disciplineCode = null)
    {
        // Maps each source row to its copy, so a source object met twice, in the catalog and in a
        // check or in two checks, resolves to one shared copy.
        Dictionary<ParameterMappingRow, ParameterMappingRow> copies = [];
        this.Rows = [];
        // Catalog rows are copied first, so their order leads Rows; a null entry makes CopyRow
        // return null without adding anything.
        foreach (ParameterMappingRow? row in rows ?? [])
            CopyRow(row, copies);
        _groups = [];
        // Null groups and null checks are skipped, and a null Checks or Parameters list counts as
        // empty; null parameters never reach CopyRow.
        foreach (ParameterMappingGroup? group in groups ?? [])
        {
            if (group is null)
                continue;
            ParameterMappingGroup copiedGroup = new() { Title = group.Title };
            foreach (ParameterMappingCheck? check in group.Checks
                ?? new ObservableCollection<ParameterMappingCheck>())
            {
                if (check is null)
                    continue;
                ParameterMappingCheck copiedCheck = new() {
                    Title = check.Title,
                    DescriptionLines = [..check.DescriptionLines ?? []]
                };
                foreach (ParameterMappingRow? parameter in check.Parameters
                    ?? new ObservableCollection<ParameterMappingRow>())
                {
                    if (parameter is not null)
                        copiedCheck.Parameters.Add(CopyRow(parameter, copies));
                }
                copiedGroup.Checks.Add(copiedCheck);
            }
            _groups.Add(copiedGroup);
        }
        // Drops blank names, removes duplicates ignoring case while keeping the first spelling
        // met, and sorts, so "Mark" and "MARK" appear once.
        _availableParameterNames = [..(availableParameterNames ?? [])
            .Where(p => !string.IsNullOrWhiteSpace(p))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(p => p)];
        _disciplineCode = DisplayDiscipline(disciplineCode);
        // A null settings object is replaced by a new default one, so the boxes below always get a
        // value.
        healthSettings ??= new ModelHealthSettings();
        // Values are written in the current culture, matching the culture ParseLimit and
        // TryDistance try first. The "R" format keeps the distance at full precision so an
        // unedited value parses back to the same number.
        _pinnedLimitBox = LimitInput(
            healthSettings.PinnedElementsWarningLimit.ToString(
                System.Globalization.CultureInfo.CurrentCulture),
            "Rules.PinnedLimit",
            "Порог закреплённых элементов");
        _unplacedViewsLimitBox = LimitInput(
            healthSettings.UnplacedViewsWarningLimit.ToString(
                System.Globalization.CultureInfo.CurrentCulture),
            "Rules.UnplacedViewsLimit",
            "Порог видов не на листах");
        _outsideDistanceBox = LimitInput(
            healthSettings.OutsideBuildingMaxDistanceMeters.ToString(
                "R",
                System.Globalization.CultureInfo.CurrentCulture),
            "Rules.OutsideDistance",
            "Расстояние от начала проекта, метры");
        Title = "JalleFenManager · Настройки";
        Width = 1_100;
        Height = 900;
        MinWidth = 900;
        MinHeight = 700;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        JalleFenTheme.Apply(this);
        // Built last, because the content reads the copied groups, the name list and the threshold
        // boxes set above.
        Content = BuildContent();
    }

    /// <summary>
    /// Returns the shared copy for a source row. A row already seen returns its mapped copy;
    /// otherwise a row in Rows with the same non-blank key, ignoring case, is reused, else a new
    /// copy is made and appended to Rows. Example: catalog key "Mark" and a check parameter keyed
    /// "MARK" become one object; two distinct rows with blank keys become two copies.
    /// </summary>
    private ParameterMappingRow CopyRow(
        ParameterMappingRow row,
        IDictionary<ParameterMappingRow, ParameterMappingRow> copies)
    {
        if (row is null)
            return null!;
        if (!copies.TryGetValue(row, out var copy)) {
            string key = row.Key;
            copy = this.Rows.FirstOrDefault(existing =>
                !string.IsNullOrWhiteSpace(key)
                && string.Equals(existing.Key, key, StringComparison.OrdinalIgnoreCase))!;
            if (copy is null) {
                copy = new ParameterMappingRow {
                    Key = key,
                    DisplayName = row.DisplayName,
                    RevitParameterName = row.RevitParameterName,
                    IsDeleted = row.IsDeleted,
                    IsCustom = row.IsCustom
                };
                this.Rows.Add(copy);
            }
            copies.Add(row, copy);
        }
        return copy;
    }

    /// <summary>
    /// Docks the header on top and the footer at the bottom, then puts the scrollable body of
    /// threshold cards, catalog and check groups in the remaining space.
    /// </summary>
    private UIElement BuildContent()
    {
        var dock = new DockPanel { LastChildFill = true };
        var header = BuildHeader();
        DockPanel.SetDock(header, Dock.Top);
        // The footer is built here, before the body, which also assigns _validation before any
        // refresh can touch it.
        dock.Children.Add(header);
        var footer = BuildFooter();
        DockPanel.SetDock(footer, Dock.Bottom);
        dock.Children.Add(footer);
        var body = new StackPanel { Margin = new Thickness(24, 18, 18, 18) };
        body.Children.Add(JalleFenTheme.Label("Правила и допуски", 28, null, FontWeights.SemiBold));
        var description = JalleFenTheme.Label(
            "Настройте пороги предупреждений и параметры общих проверок.",
            13,
            JalleFenTheme.Muted);
        description.Margin = new Thickness(0, 6, 0, 18);
        body.Children.Add(description);
        body.Children.Add(BuildHealthPanel());
        body.Children.Add(BuildAttributeCatalog());
        foreach (var group in _groups)
            body.Children.Add(BuildGroup(group));
        // The scroll viewer is added last because DockPanel's LastChildFill gives only the final
        // child the remaining space. CanContentScroll false scrolls by pixels instead of by whole
        // child elements.
        dock.Children.Add(new ScrollViewer {
            Tag = "Rules.Scroll",
            Content = body,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            CanContentScroll = false
        });
        return dock;
    }

    /// <summary>
    /// Builds the dark title bar with the brand block on the left and, in the right column, a badge
    /// with the discipline code.
    /// </summary>
    private UIElement BuildHeader()
    {
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        StackPanel brand = new StackPanel {
            Orientation = Orientation.Horizontal };
        brand.Children.Add(new Border {
            Width = 40,
            Height = 40,
            Background = JalleFenTheme.Mint,
            CornerRadius = new CornerRadius(10),
            Child = new TextBlock {
                Text = "B",
                Foreground = JalleFenTheme.Navy,
                FontSize = 25,
                FontWeight = FontWeights.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        });
        StackPanel titles = new StackPanel {
            Margin = new Thickness(12, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        titles.Children.Add(JalleFenTheme.Label(
            "JalleFenManager",
            20,
            Brushes.White,
            FontWeights.SemiBold));
        titles.Children.Add(JalleFenTheme.Label(
            "НАСТРОЙКИ ПРОВЕРОК",
            10,
            Brushes.Lavender));
        brand.Children.Add(titles);
        brand.Children.Add(new Border {
            BorderBrush = Brushes.SlateGray,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(7, 4, 7, 4),
            VerticalAlignment = VerticalAlignment.Center,
            Child = JalleFenTheme.Label("FREE", 10, JalleFenTheme.Mint)
        });
        grid.Children.Add(brand);
        // The badge is added only for a non-blank display code, so no discipline leaves the right
        // column empty.
        if (!string.IsNullOrWhiteSpace(_disciplineCode)) {
            Border discipline = new Border {
                Tag = "Rules.Discipline",
                Background = new SolidColorBrush(Color.FromRgb(69, 54, 130)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(126, 99, 217)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(15, 8, 15, 8),
                VerticalAlignment = VerticalAlignment.Center,
                Child = JalleFenTheme.Label(
                    _disciplineCode,
                    13,
                    Brushes.White,
                    FontWeights.SemiBold)
            };
            Grid.SetColumn(discipline, 1);
            grid.Children.Add(discipline);
        }
        return new Border {
            Background = JalleFenTheme.Navy,
            Padding = new Thickness(24, 14, 24, 14),
            Child = grid
        };
    }

    /// <summary>
    /// Builds the footer: a hidden validation line above a hint and the Cancel and Save buttons.
    /// </summary>
    private UIElement BuildFooter()
    {
        var outer = new StackPanel();
        _validation = JalleFenTheme.Label(
            "",
            12,
            JalleFenTheme.Error);
        _validation.Tag = "Rules.Validation";
        _validation.Visibility = Visibility.Collapsed;
        _validation.Margin = new Thickness(0, 0, 0, 8);
        outer.Children.Add(_validation);
        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var hint = JalleFenTheme.Label(
            "Изменения применятся после сохранения",
            12,
            JalleFenTheme.Muted);
        hint.Margin = new Thickness(0, 0, 12, 0);
        grid.Children.Add(hint);
        StackPanel actions = new StackPanel {
            Orientation = Orientation.Horizontal };
        // Cancel closes with a false dialog result; IsCancel also lets the Escape key trigger it.
        var cancel = JalleFenTheme.Button(
            "Отмена",
            (_, _) => {
                DialogResult = false;
                Close();
            });
        cancel.Tag = "Rules.Cancel";
        cancel.IsCancel = true;
        cancel.MinWidth = 108;
        actions.Children.Add(cancel);
        // Save runs the full validate-then-invoke sequence; the window closes only if it succeeds.
        var save = JalleFenTheme.Button(
            "✓  Сохранить",
            (_, _) => Save(),
            primary: true);
        save.Tag = "Rules.Save";
        save.MinWidth = 138;
        save.Margin = new Thickness(9, 0, 0, 0);
        actions.Children.Add(save);
        Grid.SetColumn(actions, 1);
        grid.Children.Add(actions);
        outer.Children.Add(grid);
        return new Border {
            Background = JalleFenTheme.Surface,
            BorderBrush = JalleFenTheme.Line,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(24, 13, 24, 13),
            Child = outer
        };
    }

    /// <summary>
    /// Lays out the three threshold cards in three equal columns under a section title.
    /// </summary>
    private UIElement BuildHealthPanel()
    {
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 16) };
        var title = JalleFenTheme.Label(
            "Пороги проверок",
            17,
            null,
            FontWeights.SemiBold);
        title.Margin = new Thickness(0, 0, 0, 9);
        panel.Children.Add(title);
        Grid summary = new Grid();
        for (int i = 0; i < 3; i++)
            summary.ColumnDefinitions.Add(new ColumnDefinition());
        var cards = new[] {
            LimitCard(
                "Закреплённые элементы",
                "Предупреждение, если больше",
                "\uE71B", _pinnedLimitBox, "шт."),
            LimitCard(
                "Виды не на листах",
                "Предупреждение, если больше",
                "\uE8A5", _unplacedViewsLimitBox, "шт."),
            LimitCard(
                "Элементы вне здания",
                "Расстояние от начала проекта",
                "\uE7B8", _outsideDistanceBox, "м")
        };
        for (int i = 0; i < cards.Length; i++)
        {
            // Outer cards get no outer margin and inner edges get 5 each, so every gap is 10: card
            // 0 gets (0,0,5,0), card 1 gets (5,0,5,0), card 2 gets (5,0,0,0).
            cards[i].Margin = new Thickness(i == 0 ? 0 : 5, 0, i == 2 ? 0 : 5, 0);
            Grid.SetColumn(cards[i], i);
            summary.Children.Add(cards[i]);
        }
        panel.Children.Add(summary);
        return panel;
    }

    /// <summary>
    /// Builds one threshold card: an icon glyph in a fixed 42-wide column, then title, explanation,
    /// and the given input box followed by its unit label.
    /// </summary>
    private static Border LimitCard(
        string title,
        string description,
        string icon,
        TextBox input,
        string unit)
    {
        var grid = new Grid { MinHeight = 104 };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42) });
        grid.ColumnDefinitions.Add(new ColumnDefinition());
        var iconWell = new Border {
            Background = JalleFenTheme.AccentSoft,
            CornerRadius = new CornerRadius(8),
            Width = 34,
            Height = 36,
            VerticalAlignment = VerticalAlignment.Top,
            HorizontalAlignment = HorizontalAlignment.Left,
            Child = new TextBlock {
                Text = icon,
                FontFamily = new System.Windows.Media.FontFamily(
                    "Segoe MDL2 Assets"),
                FontSize = 20,
                Foreground = JalleFenTheme.Accent,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        };
        grid.Children.Add(iconWell);
        var text = new StackPanel();
        text.Children.Add(JalleFenTheme.Label(
            title,
            14,
            null,
            FontWeights.SemiBold));
        var explanation = JalleFenTheme.Label(
            description,
            11.5,
            JalleFenTheme.Muted);
        explanation.Margin = new Thickness(0, 4, 0, 10);
        text.Children.Add(explanation);
        var controls = new StackPanel {
            Orientation = Orientation.Horizontal };
        controls.Children.Add(input);
        var unitText = JalleFenTheme.Label(
            unit,
            12,
            JalleFenTheme.Muted);
        unitText.Margin = new Thickness(9, 0, 0, 0);
        controls.Children.Add(unitText);
        text.Children.Add(controls);
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);
        return JalleFenTheme.Card(grid, 14, 11);
    }

    /// <summary>
    /// Wraps a group's check cards in an expander that starts open; a null title falls back to a
    /// default label for both the header and the accessible name.
    /// </summary>
    private UIElement BuildGroup(ParameterMappingGroup group)
    {
        var content = new StackPanel();
        foreach (ParameterMappingCheck check in group.Checks)
            content.Children.Add(BuildCheckCard(check));
        var headerText = JalleFenTheme.Label(
            group.Title ?? "Группа проверок",
            17,
            null,
            FontWeights.SemiBold);
        var expander = new Expander {
            Tag = "Rules.Group",
            Header = headerText,
            IsExpanded = true,
            Template = DisclosureTemplate(group: true),
            Content = content,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetName(
            expander,
            group.Title ?? "Группа проверок");
        var card = JalleFenTheme.Card(expander, 0, 11);
        card.Margin = new Thickness(0, 0, 0, 12);
        return card;
    }

    /// <summary>
    /// Builds the collapsible card of one check: a header with title and first description line,
    /// then all description lines and either the check's mapping grid with its deleted-attribute
    /// notes or a note that no mapping is needed.
    /// </summary>
    private UIElement BuildCheckCard(
        ParameterMappingCheck check)
    {
        // Deleted rows still count, so a check whose rows are all deleted keeps its grid, which
        // collapses, and shows only its notes.
        bool hasParameters = check.Parameters is not null
            && check.Parameters.Count > 0;
        var headerGrid = new Grid();
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var text = new StackPanel();
        text.Children.Add(JalleFenTheme.Label(
            check.Title ?? "Проверка",
            13,
            null,
            FontWeights.SemiBold));
        // The header shows only the first non-blank line on one line, trimmed with an ellipsis;
        // the body below lists every non-blank line.
        string? firstText = (check.DescriptionLines ?? [])
            .FirstOrDefault(line => !string.IsNullOrWhiteSpace(line));
        if (!string.IsNullOrWhiteSpace(firstText))
            text.Children.Add(new TextBlock {
                Text = firstText,
                FontSize = 11.5,
                Foreground = JalleFenTheme.Muted,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                Margin = new Thickness(0, 3, 12, 0)
            });
        headerGrid.Children.Add(text);
        if (!hasParameters) {
            var empty = new Border {
                Background = JalleFenTheme.AccentSoft,
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(9, 5, 9, 5),
                Margin = new Thickness(8, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = JalleFenTheme.Label(
                    "Без сопоставлений",
                    11,
                    JalleFenTheme.Muted)
            };
            Grid.SetColumn(empty, 1);
            headerGrid.Children.Add(empty);
        }
        var content = new StackPanel {
            Margin = new Thickness(44, 0, 16, 12)
        };
        foreach (string line in check.DescriptionLines ?? [])
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;
            var lineText = JalleFenTheme.Label(
                line,
                12,
                JalleFenTheme.Muted);
            lineText.Margin = new Thickness(0, 0, 0, 4);
            content.Children.Add(lineText);
        }
        if (hasParameters)
        {
            content.Children.Add(BuildParameterGrid(check.Parameters, false));
            var missing = new StackPanel {
                Tag = "Rules.MissingAttributes",
                Margin = new Thickness(0, 7, 0, 0)
            };
            // Registering the panel lets RefreshAttributeViews rebuild this check's notes after
            // later deletes and restores.
            _missingAttributeNotes.Add(check, missing);
            content.Children.Add(missing);
            RefreshMissingAttributes(check, missing);
        }
        else
        {
            content.Children.Add(JalleFenTheme.Label(
                "Для этой проверки не требуется сопоставлять параметры.",
                12,
                JalleFenTheme.Muted));
        }
        // Cards start open only when there is something to map.
        var expander = new Expander {
            Tag = "Rules.Check",
            Header = headerGrid,
            IsExpanded = hasParameters,
            Template = DisclosureTemplate(group: false),
            Content = content,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        };
        AutomationProperties.SetName(
            expander,
            check.Title ?? "Проверка");
        return new Border {
            BorderBrush = JalleFenTheme.Line,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Child = expander
        };
    }

    /// <summary>
    /// Creates a grid with attribute name, parameter name and delete columns over a filtered view
    /// that hides deleted rows, then registers and sizes it. The catalog variant virtualizes and
    /// scrolls; check variants show every row.
    /// </summary>
    private DataGrid BuildParameterGrid(
        ObservableCollection<ParameterMappingRow> parameters,
        bool catalog = false)
    {
        // Each grid gets its own view over the shared collection, so filtering here never changes
        // the collection that Rows or the other grids use.
        var visibleView = new ListCollectionView(parameters)
        {
            Filter = item => item is ParameterMappingRow row && !row.IsDeleted
        };
        var grid = new DataGrid {
            Tag = catalog ? "Rules.Attributes" : "Rules.ParameterGrid",
            AutoGenerateColumns = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            CanUserReorderColumns = false,
            CanUserSortColumns = false,
            CanUserResizeRows = false,
            ItemsSource = visibleView,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            HorizontalGridLinesBrush = JalleFenTheme.Line,
            VerticalGridLinesBrush = JalleFenTheme.Line,
            BorderBrush = JalleFenTheme.Line,
            BorderThickness = new Thickness(1),
            Background = JalleFenTheme.Surface,
            RowHeaderWidth = 0,
            RowHeight = 36,
            ColumnHeaderHeight = 32,
            Margin = new Thickness(0, 7, 0, 0),
            ColumnHeaderStyle = BuildColumnHeaderStyle(),
            CellStyle = BuildCellStyle(),
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            VerticalScrollBarVisibility = catalog
                ? ScrollBarVisibility.Auto
                : ScrollBarVisibility.Disabled,
            SelectionMode = DataGridSelectionMode.Extended,
            SelectionUnit = DataGridSelectionUnit.FullRow,
            FontSize = 12,
            EnableRowVirtualization = catalog
        };
        var attributeInput = new FrameworkElementFactory(typeof(TextBox));
        attributeInput.SetValue(FrameworkElement.TagProperty, "Rules.AttributeName");
        attributeInput.SetValue(FrameworkElement.MarginProperty, new Thickness(7, 3, 7, 3));
        attributeInput.SetValue(Control.PaddingProperty, new Thickness(6, 2, 6, 2));
        attributeInput.SetValue(Control.BorderBrushProperty, JalleFenTheme.Line);
        attributeInput.SetValue(Control.BackgroundProperty, JalleFenTheme.Surface);
        attributeInput.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
        attributeInput.SetValue(AutomationProperties.NameProperty, "Название атрибута");
        // Two-way binding with PropertyChanged writes DisplayName on every keystroke, so the same
        // row shown in the catalog and in check cards updates in all of them.
        attributeInput.SetBinding(TextBox.TextProperty, new Binding(nameof(ParameterMappingRow.DisplayName)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        grid.Columns.Add(new DataGridTemplateColumn {
            Header = "Атрибут",
            Width = new DataGridLength(1.0, DataGridLengthUnitType.Star),
            CellTemplate = new DataTemplate { VisualTree = attributeInput }
        });
        var parameterInput = new FrameworkElementFactory(typeof(ComboBox));
        parameterInput.SetValue(FrameworkElement.TagProperty, "Rules.RevitParameter");
        parameterInput.SetValue(ItemsControl.ItemsSourceProperty, _availableParameterNames);
        // Editable with free text, so a saved name that is not in the project's list stays and can
        // be edited instead of being cleared.
        parameterInput.SetValue(ComboBox.IsEditableProperty, true);
        parameterInput.SetValue(ItemsControl.IsTextSearchEnabledProperty, true);
        parameterInput.SetValue(ComboBox.StaysOpenOnEditProperty, true);
        parameterInput.SetValue(Control.BorderBrushProperty, JalleFenTheme.Line);
        parameterInput.SetValue(Control.BorderThicknessProperty, new Thickness(1));
        parameterInput.SetValue(Control.PaddingProperty, new Thickness(5, 1, 5, 1));
        parameterInput.SetValue(FrameworkElement.MinHeightProperty, 28.0);
        parameterInput.SetValue(FrameworkElement.MarginProperty, new Thickness(7, 3, 7, 3));
        parameterInput.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
        parameterInput.SetValue(Control.BackgroundProperty, JalleFenTheme.Surface);
        // The accessible name binds to DisplayName so a screen reader names the row the combo box
        // belongs to.
        parameterInput.SetBinding(AutomationProperties.NameProperty, new Binding(nameof(ParameterMappingRow.DisplayName)) { StringFormat = "Параметр Revit для «{0}»" });
        parameterInput.SetBinding(ComboBox.TextProperty, new Binding(nameof(ParameterMappingRow.RevitParameterName)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        grid.Columns.Add(new DataGridTemplateColumn {
            Header = "Параметр Revit",
            Width = new DataGridLength(1.15, DataGridLengthUnitType.Star),
            CellTemplate = new DataTemplate { VisualTree = parameterInput }
        });
        var deleteButton = new FrameworkElementFactory(typeof(Button));
        deleteButton.SetValue(FrameworkElement.TagProperty, "Rules.DeleteAttribute");
        deleteButton.SetValue(ContentControl.ContentProperty, "×");
        deleteButton.SetValue(FrameworkElement.ToolTipProperty, "Удалить атрибут из каталога");
        deleteButton.SetValue(AutomationProperties.NameProperty, "Удалить атрибут");
        deleteButton.SetValue(Control.ForegroundProperty, JalleFenTheme.Error);
        deleteButton.SetValue(Control.BackgroundProperty, Brushes.Transparent);
        deleteButton.SetValue(Control.BorderThicknessProperty, new Thickness(0));
        deleteButton.SetValue(Control.FontSizeProperty, 18.0);
        deleteButton.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
        deleteButton.SetValue(Control.PaddingProperty, new Thickness(0));
        deleteButton.SetValue(FrameworkElement.MinWidthProperty, 0.0);
        deleteButton.SetValue(FrameworkElement.MinHeightProperty, 0.0);
        deleteButton.SetValue(FrameworkElement.WidthProperty, 28.0);
        deleteButton.SetValue(FrameworkElement.HeightProperty, 28.0);
        deleteButton.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        deleteButton.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        deleteButton.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
        deleteButton.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
        // The row comes from the button's DataContext, the grid item; DeleteAttributes then
        // applies the soft-delete or removal rules to the whole catalog.
        deleteButton.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler((sender, args) => {
            if (((FrameworkElement)sender).DataContext is ParameterMappingRow row)
                DeleteAttributes([row]);
        }));
        grid.Columns.Add(new DataGridTemplateColumn {
            Header = "",
            Width = new DataGridLength(34),
            CellTemplate = new DataTemplate { VisualTree = deleteButton }
        });
        // Registration lets commit and refresh reach this grid; the initial resize sets its height
        // from the rows visible now.
        _attributeGrids.Add(grid);
        ResizeAttributeGrid(grid);
        return grid;
    }

    /// <summary>
    /// Validates thresholds, then mappings, showing the first problem found in the footer; only
    /// then invokes SaveRequested, and on success hides the message and closes with a true dialog
    /// result.
    /// </summary>
    private void Save()
    {
        if (!TryValidateLimits(out var invalidInput, out string? error)) {
            _validation.Text = error;
            _validation.Visibility = Visibility.Visible;
            // Scrolls to the offending box and selects its text so the user can retype it
            // directly.
            invalidInput?.BringIntoView();
            invalidInput?.Focus();
            invalidInput?.SelectAll();
            return;
        }
        if (!TryValidateMappings(out error)) {
            _validation.Text = error;
            _validation.Visibility = Visibility.Visible;
            // Mapping errors refer to the catalog, so the catalog grid is brought into view.
            _catalogGrid.BringIntoView();
            return;
        }
        try
        {
            // A failure in the save callback is shown with its message and keeps the window open
            // with the user's edits intact.
            SaveRequested?.Invoke();
        }
        catch (Exception ex)
        {
            _validation.Text = "Не удалось сохранить настройки: " + ex.Message;
            _validation.Visibility = Visibility.Visible;
            return;
        }
        _validation.Visibility = Visibility.Collapsed;
        DialogResult = true;
        Close();
    }

    /// <summary>
    /// Checks the three boxes in display order and reports only the first failure, together with
    /// the box to focus. Integers must parse in the current culture and be at least 0; a value
    /// beyond int.MaxValue fails to parse and gets the same error.
    /// </summary>
    private bool TryValidateLimits(
        out TextBox? invalidInput,
        out string? error)
    {
        if (!int.TryParse(
                _pinnedLimitBox.Text,
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.CurrentCulture,
                out var pinned) || pinned < 0) {
            invalidInput = _pinnedLimitBox;
            error = "Закреплённые элементы: укажите целое число от 0 до " +
                int.MaxValue + ".";
            return false;
        }
        if (!int.TryParse(
                _unplacedViewsLimitBox.Text,
                System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.CurrentCulture,
                out var unplacedViews) || unplacedViews < 0) {
            invalidInput = _unplacedViewsLimitBox;
            error = "Виды не на листах: укажите целое число от 0 до " +
                int.MaxValue + ".";
            return false;
        }
        if (!TryDistance(_outsideDistanceBox.Text, out _)) {
            invalidInput = _outsideDistanceBox;
            error = "Расстояние от начала проекта: укажите конечное число " +
                "не меньше 0 метров.";
            return false;
        }
        invalidInput = null;
        error = null;
        return true;
    }

    /// <summary>
    /// Creates a fixed-size themed text box with the given initial text, tag and accessible name.
    /// </summary>
    private static TextBox LimitInput(
        string text,
        string tag,
        string label)
    {
        var input = new TextBox
        {
            Tag = tag,
            Width = 106,
            Height = 32,
            Text = text,
            Padding = new Thickness(8, 3, 8, 3),
            FontSize = 14,
            VerticalContentAlignment = VerticalAlignment.Center,
            BorderBrush = JalleFenTheme.Line,
            BorderThickness = new Thickness(1),
            Background = JalleFenTheme.Surface
        };
        AutomationProperties.SetName(input, label);
        return input;
    }

    /// <summary>
    /// Integer style allows surrounding spaces and a leading sign, so " 42 " reads 42 while "-3" or
    /// "12.5" return the fallback.
    /// </summary>
    private static int ParseLimit(string? text, int fallback) =>
        int.TryParse(
            text,
            System.Globalization.NumberStyles.Integer,
            System.Globalization.CultureInfo.CurrentCulture,
            out int value) && value >= 0
            ? value
            : fallback;

    /// <summary>
    /// Tries the current culture first, then the invariant one: where the decimal separator is a
    /// comma, "1,5" passes the first parse and "1.5" the second, both giving 1.5. NaN, infinite and
    /// negative results are rejected, so "-2" fails.
    /// </summary>
    private static bool TryDistance(string? text, out double value) =>
        (double.TryParse(
            text,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.CurrentCulture,
            out value)
            || double.TryParse(
                text,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture,
                out value))
        && !double.IsNaN(value)
        && !double.IsInfinity(value)
        && value >= 0;

    /// <summary>
    /// Trims the code and matches it case-insensitively against the known Latin codes, returning
    /// the Cyrillic form: " eom " becomes "ЭОМ". Any other code is returned trimmed in its own
    /// case, and blank input gives null.
    /// </summary>
    private static string? DisplayDiscipline(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        return value.Trim().ToUpperInvariant() switch {
            "AR" => "АР",
            "KR" => "КР",
            "VK" => "ВК",
            "PT" => "ПТ",
            "OV" => "ОВ",
            "EOM" => "ЭОМ",
            "SS" => "СС",
            "TX" => "ТХ",
            _ => value.Trim()
        };
    }

    /// <summary>
    /// Header style: muted semibold text on the background brush, with right and bottom lines that
    /// join the grid lines.
    /// </summary>
    private static Style BuildColumnHeaderStyle()
    {
        return new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader)) {
            Setters = {
                new Setter(Control.BackgroundProperty, JalleFenTheme.Background),
                new Setter(Control.ForegroundProperty, JalleFenTheme.Muted),
                new Setter(Control.FontWeightProperty, FontWeights.SemiBold),
                new Setter(Control.PaddingProperty, new Thickness(10, 4, 10, 4)),
                new Setter(Control.BorderBrushProperty, JalleFenTheme.Line),
                new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1))
            }
        };
    }

    /// <summary>
    /// Cell style: cells stretch so the template's text box and combo box fill them, and the
    /// selected row takes the soft accent background.
    /// </summary>
    private static Style BuildCellStyle()
    {
        Style style = new Style(typeof(DataGridCell)) {
            Setters = {
                new Setter(Control.BorderThicknessProperty, new Thickness(0)),
                new Setter(Control.ForegroundProperty, JalleFenTheme.Text),
                new Setter(Control.BackgroundProperty, JalleFenTheme.Surface),
                new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch),
                new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch)
            }
        };
        Trigger selected = new Trigger { Property = DataGridCell.IsSelectedProperty, Value = true };
        selected.Setters.Add(new Setter(Control.BackgroundProperty, JalleFenTheme.AccentSoft));
        style.Triggers.Add(selected);
        return style;
    }

    /// <summary>
    /// Replaces the Expander look with a header toggle docked on top and a content presenter below
    /// that is shown only while IsExpanded is true; group headers get more padding and height than
    /// check headers.
    /// </summary>
    private static ControlTemplate DisclosureTemplate(bool group)
    {
        var panel = new FrameworkElementFactory(typeof(DockPanel));
        panel.SetValue(DockPanel.LastChildFillProperty, true);
        var toggle = new FrameworkElementFactory(
            typeof(System.Windows.Controls.Primitives.ToggleButton));
        toggle.SetValue(DockPanel.DockProperty, Dock.Top);
        toggle.SetValue(Control.TemplateProperty, DisclosureHeaderTemplate(group));
        toggle.SetValue(Control.PaddingProperty, new Thickness(14, group ? 12d : 9d, 14, group ? 12d : 9d));
        toggle.SetValue(FrameworkElement.MinHeightProperty, group ? 52.0 : 48.0);
        toggle.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
        // The toggle shows the Expander's Header, and its two-way IsChecked binding to IsExpanded
        // makes a click open or close the card.
        toggle.SetBinding(ContentControl.ContentProperty, new Binding("Header") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
        toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("IsExpanded") { Mode = BindingMode.TwoWay, RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
        panel.AppendChild(toggle);
        var expanded = new FrameworkElementFactory(typeof(ContentPresenter), "ExpandedContent");
        // The content starts collapsed; the trigger below makes "ExpandedContent" visible when the
        // expander is open.
        expanded.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
        expanded.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
        expanded.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentControl.ContentTemplateProperty));
        panel.AppendChild(expanded);
        var template = new ControlTemplate(typeof(Expander)) { VisualTree = panel };
        var trigger = new Trigger { Property = Expander.IsExpandedProperty, Value = true };
        trigger.Setters.Add(new Setter(UIElement.VisibilityProperty, Visibility.Visible, "ExpandedContent"));
        template.Triggers.Add(trigger);
        return template;
    }

    /// <summary>
    /// Toggle template: a rounded, initially transparent border around a chevron and the header
    /// content. Group headers get a larger chevron inside a circular accent ring.
    /// </summary>
    private static ControlTemplate DisclosureHeaderTemplate(bool group)
    {
        var chrome = new FrameworkElementFactory(typeof(Border), "HeaderChrome");
        chrome.SetValue(Border.BackgroundProperty, Brushes.Transparent);
        chrome.SetValue(Border.BorderBrushProperty, Brushes.Transparent);
        chrome.SetValue(Border.BorderThicknessProperty, new Thickness(1));
        chrome.SetValue(Border.CornerRadiusProperty, new CornerRadius(group ? 10 : 5));
        chrome.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
        var dock = new FrameworkElementFactory(typeof(DockPanel));
        dock.SetValue(DockPanel.LastChildFillProperty, true);
        var chevron = new FrameworkElementFactory(typeof(Border));
        chevron.SetValue(DockPanel.DockProperty, Dock.Left);
        chevron.SetValue(FrameworkElement.WidthProperty, group ? 25.0 : 18.0);
        chevron.SetValue(FrameworkElement.HeightProperty, group ? 25.0 : 20.0);
        chevron.SetValue(FrameworkElement.MarginProperty, new Thickness(group ? 0 : 3, 0, group ? 12 : 11, 0));
        chevron.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        if (group) {
            chevron.SetValue(Border.CornerRadiusProperty, new CornerRadius(14));
            chevron.SetValue(Border.BorderBrushProperty, JalleFenTheme.Accent);
            chevron.SetValue(Border.BorderThicknessProperty, new Thickness(1.5));
        }
        var arrow = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path), "Chevron");
        // A downward-pointing V, 10 wide and 5 tall.
        arrow.SetValue(System.Windows.Shapes.Path.DataProperty, Geometry.Parse("M 0 0 L 5 5 L 10 0"));
        arrow.SetValue(System.Windows.Shapes.Shape.StrokeProperty, JalleFenTheme.Accent);
        arrow.SetValue(System.Windows.Shapes.Shape.StrokeThicknessProperty, 1.8);
        arrow.SetValue(System.Windows.Shapes.Shape.StrokeStartLineCapProperty, PenLineCap.Round);
        arrow.SetValue(System.Windows.Shapes.Shape.StrokeEndLineCapProperty, PenLineCap.Round);
        arrow.SetValue(FrameworkElement.WidthProperty, 10.0);
        arrow.SetValue(FrameworkElement.HeightProperty, 6.0);
        arrow.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        arrow.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        // Turned -90 degrees about its centre so it points right while collapsed; the checked
        // trigger resets the angle to 0 so it points down when open.
        arrow.SetValue(UIElement.RenderTransformProperty, new RotateTransform(-90, 5, 3));
        chevron.AppendChild(arrow);
        dock.AppendChild(chevron);
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentControl.ContentProperty));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        dock.AppendChild(content);
        chrome.AppendChild(dock);
        var template = new ControlTemplate(typeof(System.Windows.Controls.Primitives.ToggleButton))
        {
            VisualTree = chrome
        };
        var expanded = new Trigger
        {
            Property = System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,
            Value = true
        };
        expanded.Setters.Add(new Setter(UIElement.RenderTransformProperty,
            new RotateTransform(0, 5, 3), "Chevron"));
        template.Triggers.Add(expanded);
        // Hover fills the header with the background brush, and keyboard focus gives it an accent
        // border.
        var hover = new Trigger
        {
            Property = UIElement.IsMouseOverProperty,
            Value = true
        };
        hover.Setters.Add(new Setter(Border.BackgroundProperty,
            JalleFenTheme.Background, "HeaderChrome"));
        template.Triggers.Add(hover);
        var focused = new Trigger
        {
            Property = UIElement.IsKeyboardFocusedProperty,
            Value = true
        };
        focused.Setters.Add(new Setter(Border.BorderBrushProperty,
            JalleFenTheme.Accent, "HeaderChrome"));
        template.Triggers.Add(focused);
        return template;
    }
}
