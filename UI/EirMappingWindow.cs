/*
 * Builds, entirely in code, a modal WPF editor that maps each attribute of a corporate EIR matrix
 * to a Revit parameter name. The constructor normalises its inputs and turns the existing mapping
 * rows into one editable row per matrix attribute, and only then builds the visual tree, because
 * the grid and its combo boxes bind to Rows and to the cleaned parameter list. Edits flow from an
 * editable combo box straight into each row. Saving converts every row back into mapping rows
 * stamped with the section code, writes them through the EIR service and closes the dialog with a
 * positive result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using Microsoft.Win32;
using BimModelChecker.Models;
using BimModelChecker.Services;

namespace BimModelChecker.UI
{
    public partial class EirMappingWindow : Window
    {
        private readonly CorporateEirMatrix _sourceMatrix;
        private readonly CorporateEirService _eirService = new CorporateEirService();
        /// <summary>
        /// Section code used both to look up existing mappings and as the FileSelection of every
        /// saved row, so loading and saving refer to the same section.
        /// </summary>
        private readonly string _sectionCode;
        private readonly IList<string> _availableParameterNames;
        private readonly string _titleText;
        private readonly string _descriptionText;
        /// <summary>
        /// Not readonly: a successful save replaces it, so a later Save writes to the same file
        /// again.
        /// </summary>
        private string _mappingPath;

        public EirMappingWindow(
            CorporateEirMatrix sourceMatrix,
            IEnumerable<CorporateEirMappingRow> mappingRows,
            string mappingPath,
            IEnumerable<string> availableParameterNames,
            string titleText = "Маппинг пользовательских параметров",
            string descriptionText = "Задайте, какой реальный параметр Revit соответствует каждому атрибуту пользовательской проверки. Выберите параметр из списка активной модели или допишите имя вручную.")
        {
            _sourceMatrix = sourceMatrix ?? throw new ArgumentNullException(nameof(sourceMatrix));
            // A blank section code on the matrix falls back to a fixed default.
            _sectionCode = string.IsNullOrWhiteSpace(_sourceMatrix.sectionCode) ? "АР" : _sourceMatrix.sectionCode;
            _titleText = string.IsNullOrWhiteSpace(titleText) ? "Маппинг пользовательских параметров" : titleText;
            _descriptionText = string.IsNullOrWhiteSpace(descriptionText)
                ? "Задайте, какой реальный параметр Revit соответствует каждому атрибуту."
                : descriptionText;
            // Blank names are dropped and case-insensitive duplicates collapse to the first
            // occurrence, so "Mark" and "MARK" show as one entry; the result is sorted with the
            // default string comparer.
            _availableParameterNames = (availableParameterNames ?? Enumerable.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(p => p)
                .ToList();
            _mappingPath = mappingPath;
            // Must run before BuildContent, which binds the grid to Rows.
            Rows = new ObservableCollection<MappingEditRow>(BuildRows(mappingRows));

            Title = "Маппинг пользовательских параметров EIR";
            Width = 860;
            Height = 640;
            MinWidth = 720;
            MinHeight = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = BuildContent();
        }

        public ObservableCollection<MappingEditRow> Rows { get; }

        public IEnumerable<string> AvailableParameterNames
        {
            get { return _availableParameterNames; }
        }

        /// <summary>
        /// The two docked panels are added before the grid because LastChildFill makes only the
        /// last child fill the remaining space.
        /// </summary>
        private UIElement BuildContent()
        {
            var root = new DockPanel { Margin = new Thickness(14) };
            root.LastChildFill = true;

            var header = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
            header.Children.Add(new TextBlock
            {
                Text = _titleText,
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            header.Children.Add(new TextBlock
            {
                Text = _descriptionText,
                TextWrapping = TextWrapping.Wrap,
                Foreground = Brushes.DimGray
            });
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };
            actions.Children.Add(CreateButton("Сохранить как...", SaveAs));
            actions.Children.Add(CreateButton("Сохранить", Save));
            actions.Children.Add(CreateButton("Закрыть", (_, __) => Close()));
            DockPanel.SetDock(actions, Dock.Bottom);
            root.Children.Add(actions);

            // Two frozen columns keep the group and attribute visible while the parameter column
            // scrolls horizontally.
            var grid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                IsReadOnly = false,
                ItemsSource = Rows,
                Background = Brushes.White,
                BorderBrush = BrushFromRgb(180, 184, 191),
                BorderThickness = new Thickness(1),
                ColumnHeaderHeight = 34,
                RowHeight = 28,
                RowHeaderWidth = 0,
                CanUserResizeRows = false,
                FrozenColumnCount = 2,
                FontSize = 12,
                GridLinesVisibility = DataGridGridLinesVisibility.All,
                HorizontalGridLinesBrush = BrushFromRgb(200, 204, 210),
                VerticalGridLinesBrush = BrushFromRgb(200, 204, 210),
                HeadersVisibility = DataGridHeadersVisibility.Column,
                ColumnHeaderStyle = BuildColumnHeaderStyle(),
                CellStyle = BuildCellStyle()
            };
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = "Группа",
                Binding = new Binding(nameof(MappingEditRow.ParameterGroup)),
                IsReadOnly = true,
                Width = new DataGridLength(190)
            });
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = "Атрибут EIR",
                Binding = new Binding(nameof(MappingEditRow.AttributeName)),
                IsReadOnly = true,
                Width = new DataGridLength(230)
            });
            grid.Columns.Add(BuildParameterColumn());
            root.Children.Add(grid);

            return root;
        }

        /// <summary>
        /// The same combo template is used for display and editing, so every row always shows an
        /// editable combo box rather than switching from text to a combo on click.
        /// </summary>
        private DataGridTemplateColumn BuildParameterColumn()
        {
            var column = new DataGridTemplateColumn
            {
                Header = "Реальный параметр Revit",
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            };
            column.CellTemplate = BuildParameterComboTemplate();
            column.CellEditingTemplate = BuildParameterComboTemplate();
            return column;
        }

        /// <summary>
        /// All combo boxes share one ItemsSource list. IsEditable allows names that are not in the
        /// list, and the PropertyChanged trigger writes each keystroke into the row, so Save sees
        /// typed text even when the cell edit was never committed.
        /// </summary>
        private DataTemplate BuildParameterComboTemplate()
        {
            var comboFactory = new FrameworkElementFactory(typeof(ComboBox));
            comboFactory.SetValue(ItemsControl.ItemsSourceProperty, _availableParameterNames);
            comboFactory.SetValue(ComboBox.IsEditableProperty, true);
            comboFactory.SetValue(ItemsControl.IsTextSearchEnabledProperty, true);
            comboFactory.SetValue(ComboBox.StaysOpenOnEditProperty, true);
            comboFactory.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            comboFactory.SetValue(Control.PaddingProperty, new Thickness(4, 0, 4, 0));
            comboFactory.SetValue(FrameworkElement.MinHeightProperty, 24d);
            comboFactory.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            comboFactory.SetValue(Control.BackgroundProperty, Brushes.White);
            comboFactory.SetBinding(ComboBox.TextProperty, new Binding(nameof(MappingEditRow.RevitParameterName))
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            return new DataTemplate { VisualTree = comboFactory };
        }

        private static SolidColorBrush BrushFromRgb(byte r, byte g, byte b)
        {
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        /// <summary>
        /// Attributes are ordered by sortOrder and then by name, so attributes "B" and "A" that
        /// share sortOrder 1 appear as A, B. Each row takes its mapped parameter from the service's
        /// attribute-to-parameter map; attributes with no entry get an empty string, and a null
        /// attribute name is looked up as the empty key. A null attribute list yields no rows.
        /// </summary>
        private IList<MappingEditRow> BuildRows(IEnumerable<CorporateEirMappingRow> mappingRows)
        {
            var map = _eirService.BuildAttributeParameterMap(mappingRows, _sectionCode, false);
            return (_sourceMatrix.attributes ?? new List<CorporateEirAttribute>())
                .OrderBy(a => a.sortOrder)
                .ThenBy(a => a.attributeName)
                .Select(a =>
                {
                    string mapped;
                    return new MappingEditRow
                    {
                        AttributeName = a.attributeName,
                        ParameterGroup = a.parameterGroup,
                        RevitParameterName = map.TryGetValue(a.attributeName ?? string.Empty, out mapped) ? mapped : string.Empty
                    };
                })
                .ToList();
        }

        /// <summary>
        /// With no known path, saving falls back to the Save As handler instead of writing
        /// anywhere.
        /// </summary>
        private void Save(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_mappingPath))
            {
                SaveAs(sender, e);
                return;
            }

            SaveTo(_mappingPath);
        }

        /// <summary>
        /// Every row is written, including rows whose parameter is still empty. The path and dialog
        /// result change only after SaveMapping returns, so an exception leaves both untouched.
        /// Setting DialogResult closes the window, and WPF allows this only for windows opened with
        /// ShowDialog.
        /// </summary>
        private void SaveTo(string path)
        {
            var rows = Rows.Select(r => new CorporateEirMappingRow
            {
                Attribute = r.AttributeName,
                FileSelection = _sectionCode,
                Parameter = r.RevitParameterName,
                ParameterGroup = r.ParameterGroup
            }).ToList();

            _eirService.SaveMapping(path, rows);
            _mappingPath = path;
            DialogResult = true;
        }

        private static Button CreateButton(string text, RoutedEventHandler handler)
        {
            var button = new Button
            {
                Content = text,
                Width = 120,
                Height = 32,
                Margin = new Thickness(8, 0, 0, 0)
            };
            button.Click += handler;
            return button;
        }

        /// <summary>
        /// Returns the folder of a previous file when it still exists, for example "C:\maps" for
        /// "C:\maps\ar.csv"; otherwise it returns an empty string.
        /// </summary>
        private static string GetInitialDirectory(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                var dir = Path.GetDirectoryName(path);
                if (Directory.Exists(dir))
                {
                    return dir;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Plain bindable row with no change notification: the grid reads its values when binding,
        /// and the combo box writes RevitParameterName back.
        /// </summary>
        public class MappingEditRow
        {
            public string ParameterGroup { get; set; }
            public string AttributeName { get; set; }
            public string RevitParameterName { get; set; }
        }
    }
}
