using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using BimModelChecker.Models;
using BimModelChecker.Services;

namespace BimModelChecker.UI
{
    /// <summary>
    /// Modal editor that pairs each attribute of the source matrix with a Revit parameter name and
    /// writes the pairs as mapping rows. A successful save sets DialogResult to true, which closes
    /// the window.
    /// </summary>
    public class EirMappingWindow : Window
    {
        private readonly CorporateEirService _eirService = new CorporateEirService();
        private readonly CorporateEirMatrix _sourceMatrix;
        private readonly string _sectionCode;
        private readonly IList<string> _availableParameterNames;
        private readonly string _titleText;
        private readonly string _descriptionText;
        private string _mappingPath;

        public ObservableCollection<MappingEditRow> Rows { get; }
        /// <summary>
        /// Holds the path of the last successful save, or the constructor's path if nothing was
        /// saved.
        /// </summary>
        public string MappingPath { get { return _mappingPath; } }
        public IEnumerable<string> AvailableParameterNames { get { return _availableParameterNames; } }

        public EirMappingWindow(
            CorporateEirMatrix sourceMatrix,
            IEnumerable<CorporateEirMappingRow> mappingRows,
            string mappingPath,
            IEnumerable<string> availableParameterNames,
            string titleText = "Маппинг пользовательских параметров",
            string descriptionText = "Задайте, какой реальный параметр Revit соответствует каждому атрибуту пользовательской проверки. Выберите параметр из списка активной модели или допишите имя вручную.")
        {
            _sourceMatrix = sourceMatrix ?? throw new ArgumentNullException("sourceMatrix");
            // This code is used both to read the incoming mapping and as FileSelection on every
            // saved row, so loading and saving use the same section. A blank sectionCode falls
            // back to "АР".
            _sectionCode = string.IsNullOrWhiteSpace(_sourceMatrix.sectionCode) ? "АР" : _sourceMatrix.sectionCode;
            _titleText = string.IsNullOrWhiteSpace(titleText) ? "Маппинг пользовательских параметров" : titleText;
            _descriptionText = string.IsNullOrWhiteSpace(descriptionText)
                ? "Задайте, какой реальный параметр Revit соответствует каждому атрибуту."
                : descriptionText;

            // Blank names are dropped, and names that differ only by case collapse to the first
            // one met. The rest are sorted with the default string comparer. A null source gives
            // an empty list, and the combo stays editable so names can still be typed.
            _availableParameterNames = (availableParameterNames ?? Enumerable.Empty<string>())
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(p => p)
                .ToList();

            _mappingPath = mappingPath;
            Rows = new ObservableCollection<MappingEditRow>(BuildRows(mappingRows));

            Title = "Маппинг пользовательских параметров EIR";
            Width = 860;
            Height = 640;
            MinWidth = 720;
            MinHeight = 480;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = BuildContent();
        }

        private UIElement BuildContent()
        {
            var root = new DockPanel { Margin = new Thickness(14), LastChildFill = true };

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

            var buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };
            buttons.Children.Add(CreateButton("Сохранить как...", SaveAs));
            buttons.Children.Add(CreateButton("Сохранить", Save));
            buttons.Children.Add(CreateButton("Закрыть", (_, __) => Close()));
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);

            // Two frozen columns keep the group and attribute visible while scrolling. Adding and
            // deleting rows is off, so the row set always matches the matrix attributes.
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
                Binding = new Binding("ParameterGroup"),
                IsReadOnly = true,
                Width = new DataGridLength(190)
            });
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = "Атрибут EIR",
                Binding = new Binding("AttributeName"),
                IsReadOnly = true,
                Width = new DataGridLength(230)
            });
            grid.Columns.Add(BuildParameterColumn());

            root.Children.Add(grid);
            return root;
        }

        private DataGridTemplateColumn BuildParameterColumn()
        {
            return new DataGridTemplateColumn
            {
                Header = "Реальный параметр Revit",
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                CellTemplate = BuildParameterComboTemplate(),
                CellEditingTemplate = BuildParameterComboTemplate()
            };
        }

        private DataTemplate BuildParameterComboTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(ComboBox));
            factory.SetValue(ComboBox.ItemsSourceProperty, _availableParameterNames);
            factory.SetValue(ComboBox.IsEditableProperty, true);
            factory.SetValue(ComboBox.IsTextSearchEnabledProperty, true);
            factory.SetValue(ComboBox.StaysOpenOnEditProperty, true);
            factory.SetValue(ComboBox.BorderThicknessProperty, new Thickness(0));
            factory.SetValue(ComboBox.PaddingProperty, new Thickness(4, 0, 4, 0));
            factory.SetValue(ComboBox.MinHeightProperty, 24d);
            factory.SetValue(ComboBox.VerticalContentAlignmentProperty, VerticalAlignment.Center);
            factory.SetValue(ComboBox.BackgroundProperty, Brushes.White);
            // TwoWay with PropertyChanged pushes every keystroke and list pick into
            // RevitParameterName. Typed names that are not in the list are kept, and nothing
            // depends on the cell's edit being committed.
            factory.SetBinding(ComboBox.TextProperty, new Binding("RevitParameterName")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            return new DataTemplate { VisualTree = factory };
        }

        private static Style BuildColumnHeaderStyle()
        {
            // ComboBox.XxxProperty fields are the dependency properties inherited from Control, so
            // these setters apply to the column header.
            return new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
            {
                Setters =
                {
                    new Setter(ComboBox.BackgroundProperty, BrushFromRgb(247, 248, 250)),
                    new Setter(ComboBox.ForegroundProperty, BrushFromRgb(31, 35, 40)),
                    new Setter(ComboBox.FontWeightProperty, FontWeights.SemiBold),
                    new Setter(ComboBox.PaddingProperty, new Thickness(6, 4, 6, 4)),
                    new Setter(ComboBox.BorderBrushProperty, BrushFromRgb(180, 184, 191)),
                    new Setter(ComboBox.BorderThicknessProperty, new Thickness(0, 0, 1, 1))
                }
            };
        }

        private static Style BuildCellStyle()
        {
            return new Style(typeof(DataGridCell))
            {
                Setters =
                {
                    new Setter(ComboBox.PaddingProperty, new Thickness(4, 0, 4, 0)),
                    new Setter(ComboBox.BorderBrushProperty, BrushFromRgb(200, 204, 210)),
                    new Setter(ComboBox.BorderThicknessProperty, new Thickness(0, 0, 1, 1)),
                    new Setter(ComboBox.VerticalContentAlignmentProperty, System.Windows.VerticalAlignment.Center)
                }
            };
        }

        private static SolidColorBrush BrushFromRgb(byte r, byte g, byte b)
        {
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }

        private IList<MappingEditRow> BuildRows(IEnumerable<CorporateEirMappingRow> mappingRows)
        {
            var map = _eirService.BuildAttributeParameterMap(mappingRows, _sectionCode, false);
            // A null attribute list gives an empty grid. Rows are ordered by sortOrder, and ties
            // are ordered by name.
            return (_sourceMatrix.attributes ?? new List<CorporateEirAttribute>())
                .OrderBy(a => a.sortOrder)
                .ThenBy(a => a.attributeName)
                .Select(a =>
                {
                    string value;
                    return new MappingEditRow
                    {
                        AttributeName = a.attributeName,
                        ParameterGroup = a.parameterGroup,
                        RevitParameterName = map.TryGetValue(a.attributeName ?? string.Empty, out value) ? value : string.Empty
                    };
                })
                .ToList();
        }

        private void Save(object sender, RoutedEventArgs e)
        {
            // With no known path, Save behaves exactly like "Save as".
            if (string.IsNullOrWhiteSpace(_mappingPath))
            {
                SaveAs(sender, e);
                return;
            }

            SaveTo(_mappingPath);
        }

        private void SaveAs(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Сохранить пользовательский маппинг EIR",
                Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*",
                FileName = BuildDefaultFileName(_mappingPath),
                InitialDirectory = GetInitialDirectory(_mappingPath)
            };

            // ShowDialog returns a nullable bool, and only an explicit confirm counts. On cancel,
            // nothing is written and the window stays open.
            if (dialog.ShowDialog(this) == true)
            {
                SaveTo(dialog.FileName);
            }
        }

        private void SaveTo(string path)
        {
            var rows = Rows
                .Select(r => new CorporateEirMappingRow
                {
                    Attribute = r.AttributeName,
                    FileSelection = _sectionCode,
                    Parameter = r.RevitParameterName,
                    ParameterGroup = r.ParameterGroup
                })
                .ToList();

            // If SaveMapping throws, the next two lines do not run, so MappingPath keeps the
            // previous path and the window stays open.
            _eirService.SaveMapping(path, rows);
            // Later saves and the initial folder of "Save as" use the path just written.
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
        /// Only the file name is kept and the extension is forced to .json. For example,
        /// "D:\maps\ar map.txt" gives "ar map.json". Invalid file-name characters become '_'.
        /// </summary>
        private static string BuildDefaultFileName(string path)
        {
            var baseName = string.IsNullOrWhiteSpace(path)
                ? "eir-custom-mapping.json"
                : System.IO.Path.GetFileNameWithoutExtension(path) + ".json";
            foreach (var invalid in System.IO.Path.GetInvalidFileNameChars())
            {
                baseName = baseName.Replace(invalid, '_');
            }
            return baseName;
        }

        /// <summary>
        /// Returns an empty string when there is no path or its folder does not exist, which leaves
        /// the dialog on its own default folder.
        /// </summary>
        private static string GetInitialDirectory(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                var dir = System.IO.Path.GetDirectoryName(path);
                if (System.IO.Directory.Exists(dir))
                {
                    return dir;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A plain row with no change notification, so code changes to a row after binding are not
        /// shown in the grid.
        /// </summary>
        public class MappingEditRow
        {
            public string ParameterGroup { get; set; }
            public string AttributeName { get; set; }
            public string RevitParameterName { get; set; }
        }
    }
}
