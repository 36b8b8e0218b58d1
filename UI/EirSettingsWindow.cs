/*
 * Builds a WPF window with two tabs built by the same method, one over the session's base set and
 * one over its custom set, each with a category list and an attribute list whose check boxes mark
 * the attributes required for the selected category. Buttons route their changes through Edit into
 * the session, and the session's Changed event calls Refresh. Refresh runs one refresher per tab
 * to redraw both lists, then updates the undo button and the status line. LoadSession replaces the
 * session and rebuilds every control, so both the session and the controls must be re-read after
 * it. The four paths are turned into settings on each load and save, so a mapping path changed in
 * the mapping window is used from then on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BimModelChecker.Models;
using BimModelChecker.Services;

namespace BimModelChecker.UI;

/// <summary>
/// Edits the base EIR set (AR-EIR-001) and the custom set (AR-EIR-002) in one EirEditingSession:
/// categories, attributes and the required flags, with undo, reset and an atomic save. A set's
/// parameter mapping is edited in EirMappingWindow, which writes its file at once.
/// </summary>
public class EirSettingsWindow : Window
{
    /// <summary>
    /// Passed unchanged to each mapping window as the list of parameter names to choose from.
    /// </summary>
    private readonly IList<string> _parameterNames;
    /// <summary>
    /// One redraw action per tab, added by BuildSetPanel; LoadSession clears it before rebuilding,
    /// so only the current tabs' lists are redrawn.
    /// </summary>
    private readonly List<Action> _refreshers = new();
    /// <summary>
    /// Assigned in LoadSession; every handler reads this field when it runs, so after a reload it
    /// acts on the new session.
    /// </summary>
    private EirEditingSession _session = null!;
    /// <summary>
    /// Null until the first BuildContent; LoadSession reads it beforehand to keep the open tab,
    /// falling back to tab 0.
    /// </summary>
    private TabControl? _tabs;
    private Button _undoButton = null!;
    private TextBlock _state = null!;

    public EirSettingsWindow(string matrixPath, string mappingPath, string customRequirementsPath, string customMappingPath, IEnumerable<string> availableParameterNames)
    {
        MatrixPath = matrixPath;
        MappingPath = mappingPath;
        CustomRequirementsPath = customRequirementsPath;
        CustomMappingPath = customMappingPath;
        // A null name list becomes an empty list, so the mapping window always gets a list.
        _parameterNames = (availableParameterNames ?? Enumerable.Empty<string>()).ToList();
        Title = "EIR · обязательные параметры";
        JalleFenTheme.Apply(this);
        Width = 980;
        Height = 700;
        MinWidth = 820;
        MinHeight = 520;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // Runs last because Settings reads the four paths set above.
        LoadSession();
    }

    /// <summary>True once any file was written: a saved session or a saved mapping.</summary>
    public bool HasSavedChanges { get; private set; }
    /// <summary>
    /// These four paths change only after a mapping save, where the mapping window may return a
    /// different mapping path.
    /// </summary>
    public string MatrixPath { get; private set; }
    public string MappingPath { get; private set; }
    public string CustomRequirementsPath { get; private set; }
    public string CustomMappingPath { get; private set; }

    /// <summary>
    /// A new settings object is built on every read, so loading and saving always use the current
    /// paths.
    /// </summary>
    private CorporateEirSettings Settings => new()
    {
        MatrixPath = MatrixPath,
        MappingPath = MappingPath,
        CustomRequirementsPath = CustomRequirementsPath,
        CustomMappingPath = CustomMappingPath
    };

    /// <summary>Reads the four files again and rebuilds the tabs, keeping the open tab.</summary>
    private void LoadSession()
    {
        _session = EirEditingSession.Load(Settings);
        // The handler goes on the new session; the discarded session is no longer used by the
        // window.
        _session.Changed += (_, _) => Refresh();
        // Read before BuildContent replaces _tabs, so the same tab index is selected again after
        // the rebuild.
        var tab = _tabs?.SelectedIndex ?? 0;
        // Without this, the old panels' refreshers would keep redrawing detached controls and run
        // twice as many times.
        _refreshers.Clear();
        Content = BuildContent();
        _tabs!.SelectedIndex = tab;
        // The new lists stay empty until this first Refresh, because only the refreshers fill
        // them.
        Refresh();
    }

    private UIElement BuildContent()
    {
        var root = new DockPanel { Margin = new Thickness(16), LastChildFill = true };

        var header = new StackPanel { Margin = new Thickness(0, 0, 0, 12) };
        header.Children.Add(JalleFenTheme.Label("Корпоративные требования EIR", 20, weight: FontWeights.SemiBold));
        var hint = JalleFenTheme.Label("Базовый набор проверяется правилом AR-EIR-001, пользовательский — AR-EIR-002. Выберите категорию и отметьте обязательные для неё атрибуты. Файлы меняются только кнопкой «Сохранить».", 12, JalleFenTheme.Muted);
        hint.Margin = new Thickness(0, 6, 0, 0);
        header.Children.Add(hint);
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        var footer = new DockPanel { Margin = new Thickness(0, 12, 0, 0) };
        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        // Kept in a field so Refresh can enable it only while the session can undo.
        _undoButton = JalleFenTheme.Button("Отменить действие", (_, _) => _session.Undo(), false, false);
        actions.Children.Add(_undoButton);
        actions.Children.Add(JalleFenTheme.Button("Сбросить", (_, _) => _session.Reset(), false, false));
        actions.Children.Add(JalleFenTheme.Button("Сохранить", Save, true, false));
        actions.Children.Add(JalleFenTheme.Button("Закрыть", (_, _) => Close(), false, false));
        // All four children are buttons, so the cast cannot fail; adding a control of another kind
        // here would throw.
        foreach (Button button in actions.Children) button.Margin = new Thickness(8, 0, 0, 0);
        DockPanel.SetDock(actions, Dock.Right);
        footer.Children.Add(actions);
        // Its text is set by Refresh, not here.
        _state = JalleFenTheme.Label(string.Empty, 12, JalleFenTheme.Muted);
        footer.Children.Add(_state);
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);

        // Tab 0 shows the base set and tab 1 the custom set, the same order OpenMapping and
        // BuildSetPanel use through the custom flag.
        _tabs = new TabControl();
        _tabs.Items.Add(new TabItem { Header = "Базовый EIR", Content = BuildSetPanel(false), Padding = new Thickness(12, 5, 12, 5) });
        _tabs.Items.Add(new TabItem { Header = "Пользовательский набор", Content = BuildSetPanel(true), Padding = new Thickness(12, 5, 12, 5) });
        root.Children.Add(_tabs);
        return root;
    }

    /// <summary>
    /// One set: its files, the category list on the left and, on the right, the attributes with a
    /// required box for the selected category.
    /// </summary>
    private UIElement BuildSetPanel(bool custom)
    {
        // Evaluated on each call rather than captured once, so an edit always goes to the session
        // that is current when it runs.
        EirEditingSet Set() => custom ? _session.Custom : _session.Eir;

        var grid = new Grid { Margin = new Thickness(12) };
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(280) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        // The paths are shown as they were at build time; a mapping save calls LoadSession, which
        // rebuilds this label with the new path.
        var files = JalleFenTheme.Label("Матрица: " + (custom ? CustomRequirementsPath : MatrixPath) + "\nМаппинг: " + (custom ? CustomMappingPath : MappingPath), 11, JalleFenTheme.Muted);
        files.Margin = new Thickness(0, 0, 0, 10);
        Grid.SetColumnSpan(files, 2);
        grid.Children.Add(files);

        var categories = new ListBox { Margin = new Thickness(0, 6, 0, 8) };
        var picker = new ComboBox { ItemsSource = CorporateEirService.SupportedCategoryNames, Margin = new Thickness(0, 0, 0, 6) };
        var categoryButtons = new StackPanel { Orientation = Orientation.Horizontal };
        categoryButtons.Children.Add(JalleFenTheme.Button("+ Добавить", (_, _) =>
        {
            // Null when nothing is picked; the null is still passed to AddCategory, and whether it
            // is refused depends on the set.
            var name = picker.SelectedItem as string;
            Edit(() => Set().AddCategory(name!));
            // Selects the category after the add so its attributes show; this also happens when
            // the add was refused but the name was already in the list.
            if (name != null && categories.Items.Contains(name)) categories.SelectedItem = name;
        }, false, true));
        // With no category selected, a null name is passed to DeleteCategory.
        var deleteCategory = JalleFenTheme.Button("Удалить", (_, _) => Edit(() => Set().DeleteCategory((categories.SelectedItem as string)!)), false, false);
        deleteCategory.Margin = new Thickness(6, 0, 0, 0);
        categoryButtons.Children.Add(deleteCategory);
        var categoryEditor = new StackPanel();
        categoryEditor.Children.Add(picker);
        categoryEditor.Children.Add(categoryButtons);
        var left = TitledList("Категории", categoryEditor, categories);
        left.Margin = new Thickness(0, 0, 16, 0);
        Grid.SetRow(left, 1);
        grid.Children.Add(left);

        var attributes = new ListBox { Margin = new Thickness(0, 6, 0, 8), HorizontalContentAlignment = HorizontalAlignment.Stretch };
        var nameBox = new TextBox { Padding = new Thickness(6, 4, 6, 4) };
        var groupBox = new TextBox { Padding = new Thickness(6, 4, 6, 4) };
        // Each row's Tag holds its attribute name, set in RefreshAttributes, so the selection maps
        // back to a name without keeping a separate list.
        string? SelectedAttribute() => (attributes.SelectedItem as FrameworkElement)?.Tag as string;
        attributes.SelectionChanged += (_, _) =>
        {
            // The match is exact and case-sensitive; when the list is cleared during a redraw
            // nothing matches, so the text boxes keep their contents.
            var selected = Set().Matrix.attributes.FirstOrDefault(a => a.attributeName == SelectedAttribute());
            if (selected == null) return;
            nameBox.Text = selected.attributeName;
            groupBox.Text = selected.parameterGroup;
        };
        var fields = new Grid { Margin = new Thickness(0, 0, 0, 6) };
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        fields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        var nameLabel = JalleFenTheme.Label("Атрибут", 12, JalleFenTheme.Muted);
        nameLabel.Margin = new Thickness(0, 0, 8, 0);
        var groupLabel = JalleFenTheme.Label("Группа", 12, JalleFenTheme.Muted);
        groupLabel.Margin = new Thickness(12, 0, 8, 0);
        Grid.SetColumn(nameBox, 1);
        Grid.SetColumn(groupLabel, 2);
        Grid.SetColumn(groupBox, 3);
        fields.Children.Add(nameLabel);
        fields.Children.Add(nameBox);
        fields.Children.Add(groupLabel);
        fields.Children.Add(groupBox);
        var attributeButtons = new WrapPanel();
        // A new attribute takes its name and group from the two text boxes, which still show the
        // last selected attribute until they are edited.
        attributeButtons.Children.Add(JalleFenTheme.Button("+ Добавить", (_, _) => Edit(() => Set().AddAttribute(nameBox.Text, groupBox.Text)), false, true));
        attributeButtons.Children.Add(JalleFenTheme.Button("Переименовать", (_, _) =>
        {
            // The old name comes from the list selection and the new name and group from the
            // boxes, so selecting first fills in values to edit.
            var old = SelectedAttribute();
            if (old == null) { ShowMessage("Выберите атрибут в списке."); return; }
            // The mapped parameter is kept; it is edited in the mapping window.
            Edit(() => Set().UpdateAttribute(old, nameBox.Text, groupBox.Text, Set().GetParameter(old)));
        }, false, false));
        // With nothing selected, a null name is passed to DeleteAttribute.
        attributeButtons.Children.Add(JalleFenTheme.Button("Удалить", (_, _) => Edit(() => Set().DeleteAttribute(SelectedAttribute()!)), false, false));
        attributeButtons.Children.Add(JalleFenTheme.Button("Маппинг параметров…", (_, _) => OpenMapping(custom), false, true));
        foreach (Button button in attributeButtons.Children) button.Margin = new Thickness(0, 0, 6, 0);
        var attributeEditor = new StackPanel();
        attributeEditor.Children.Add(fields);
        attributeEditor.Children.Add(attributeButtons);
        var right = TitledList("Атрибуты · галочка — обязателен для выбранной категории", attributeEditor, attributes);
        Grid.SetRow(right, 1);
        Grid.SetColumn(right, 1);
        grid.Children.Add(right);

        void RefreshAttributes()
        {
            var set = Set();
            var category = categories.SelectedItem as string;
            var selectedName = SelectedAttribute();
            attributes.Items.Clear();
            // The rows are sorted by sortOrder and then by name, so attributes that share a
            // sortOrder appear alphabetically.
            foreach (var attribute in set.Matrix.attributes.OrderBy(a => a.sortOrder).ThenBy(a => a.attributeName))
            {
                var name = attribute.attributeName;
                var box = new CheckBox
                {
                    IsChecked = category != null && set.IsRequired(category, name),
                    IsEnabled = category != null,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The category and name are captured when the row is built, and the box has
                // already toggled by the time Click runs. For example, clicking an unchecked box
                // asks for required = true; if that is refused, Edit's Refresh rebuilds the row
                // unchecked.
                box.Click += (_, _) => Edit(() => Set().SetRequired(category!, name, box.IsChecked == true));
                var parameter = set.GetParameter(name);
                var text = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
                text.Children.Add(JalleFenTheme.Label(name, 13, weight: FontWeights.SemiBold));
                // An empty parameter string is shown as "not set"; a null group shows as an empty
                // text before the separator.
                text.Children.Add(JalleFenTheme.Label((attribute.parameterGroup ?? string.Empty) + " · " + (parameter.Length == 0 ? "параметр Revit не задан" : "параметр Revit: " + parameter), 11, JalleFenTheme.Muted));
                var row = new DockPanel { Tag = name, Margin = new Thickness(0, 3, 0, 3) };
                DockPanel.SetDock(box, Dock.Left);
                row.Children.Add(box);
                row.Children.Add(text);
                attributes.Items.Add(row);
                // Restores the selection across the rebuild, ignoring case, unlike the exact match
                // used when filling the text boxes.
                if (string.Equals(name, selectedName, StringComparison.OrdinalIgnoreCase)) attributes.SelectedItem = row;
            }
        }

        categories.SelectionChanged += (_, _) => RefreshAttributes();
        _refreshers.Add(() =>
        {
            // A new list is built each time, so assigning it to ItemsSource always redraws the
            // category list.
            var names = Set().Matrix.categories.ToList();
            var selected = categories.SelectedItem as string;
            categories.ItemsSource = names;
            // Keeps the selected category, ignoring case; if it is gone, the first category is
            // selected, or none when the list is empty.
            categories.SelectedItem = names.FirstOrDefault(c => string.Equals(c, selected, StringComparison.OrdinalIgnoreCase)) ?? names.FirstOrDefault();
            // Called directly because the category selection may not change, and in that case
            // SelectionChanged would not redraw the attributes.
            RefreshAttributes();
        });
        return grid;
    }

    /// <summary>A title on top, the editor at the bottom and the list filling the rest.</summary>
    private static DockPanel TitledList(string title, UIElement editor, UIElement list)
    {
        var panel = new DockPanel();
        var heading = JalleFenTheme.Label(title, 14, weight: FontWeights.SemiBold);
        DockPanel.SetDock(heading, Dock.Top);
        panel.Children.Add(heading);
        DockPanel.SetDock(editor, Dock.Bottom);
        panel.Children.Add(editor);
        panel.Children.Add(list);
        return panel;
    }

    private void Refresh()
    {
        foreach (var refresh in _refreshers) refresh();
        _undoButton.IsEnabled = _session.CanUndo;
        // Unsaved edits take priority, and "saved" is shown only when nothing is pending.
        _state.Text = _session.IsDirty ? "Есть несохранённые изменения." : HasSavedChanges ? "Изменения сохранены." : "Изменений нет.";
    }

    /// <summary>
    /// The editing set refuses a wrong edit with a message and changes nothing; the lists are
    /// redrawn so a clicked box shows the stored state again.
    /// </summary>
    private void Edit(Action edit)
    {
        // Only ArgumentException is caught here; any other exception from the set passes on to the
        // click handler.
        try
        {
            edit();
        }
        catch (ArgumentException ex)
        {
            ShowMessage(ex.Message);
            Refresh();
        }
    }

    /// <summary>
    /// The mapping window reads the set's files and writes its mapping file itself, so it opens
    /// only when the session holds no unsaved edits, and the session is read again after it saves.
    /// </summary>
    private void OpenMapping(bool custom)
    {
        if (_session.IsDirty)
        {
            ShowMessage("Сначала сохраните или сбросьте изменения матрицы, затем откройте маппинг.");
            return;
        }

        var set = custom ? _session.Custom : _session.Eir;
        // The base set gets its own title and hint; the custom set uses the mapping window's
        // defaults for both.
        var window = custom
            ? new EirMappingWindow(set.Matrix, set.Mapping, CustomMappingPath, _parameterNames) { Owner = this }
            : new EirMappingWindow(set.Matrix, set.Mapping, MappingPath, _parameterNames, "Маппинг параметров EIR",
                "Задайте, какой реальный параметр Revit соответствует каждому атрибуту базового набора EIR. Выберите параметр из списка активной модели или допишите имя вручную.") { Owner = this };
        // Cancelling or closing the mapping window leaves the paths and the session as they were.
        if (window.ShowDialog() != true) return;

        // The window may report a different file than the one it was given; keeping that path
        // makes the label, the reload and later saves use it.
        if (custom) CustomMappingPath = window.MappingPath;
        else MappingPath = window.MappingPath;
        // Set here because the mapping window has already written its file.
        HasSavedChanges = true;
        // The reload loses no edits, because the mapping window only opens when the session has no
        // unsaved changes.
        LoadSession();
    }

    private void Save(object sender, RoutedEventArgs e)
    {
        // Read before saving, so a save with nothing pending does not set HasSavedChanges.
        var changed = _session.IsDirty;
        try
        {
            _session.Save(Settings);
        }
        catch (Exception ex)
        {
            // On failure the flags stay as they were and the session keeps its edits.
            MessageBox.Show(this, ex.Message, "Не удалось сохранить EIR-настройки", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        // OR-ing keeps true from an earlier save or mapping save.
        HasSavedChanges |= changed;
        // Refreshes the status line and the undo button after the save.
        Refresh();
    }

    private void ShowMessage(string text) => MessageBox.Show(this, text, "EIR-настройки", MessageBoxButton.OK, MessageBoxImage.Information);
}
