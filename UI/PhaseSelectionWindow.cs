/*
 * A dialog built entirely in code that lists project phases with one checkbox per row and yields
 * the Ids of the checked rows. The caller supplies the rows, shows the window and reads
 * SelectedPhaseIds after OK. The grid's checkbox column and the two bulk buttons all change the
 * same IsSelected flag on each PhaseSelectionRow, and its change notification keeps the grid's
 * checkboxes in step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace BimModelChecker.UI
{
    public class PhaseSelectionWindow : Window
    {
        public ObservableCollection<PhaseSelectionRow> Rows { get; }
        /// <summary>
        /// Rebuilt on each read from the current flags, in row order, so it reflects the checkboxes
        /// at the moment it is read.
        /// </summary>
        public IList<long> SelectedPhaseIds =>
            Rows.Where(r => r.IsSelected).Select(r => r.Id).ToList();

        public PhaseSelectionWindow(IEnumerable<PhaseSelectionRow> rows)
        {
            // A null argument gives an empty grid instead of an exception.
            Rows = new ObservableCollection<PhaseSelectionRow>(
                rows ?? Enumerable.Empty<PhaseSelectionRow>());

            Title = "Выбор стадий проекта";
            Width = 460;
            Height = 420;
            MinWidth = 360;
            MinHeight = 300;
            // Centering applies relative to the Owner window, which the caller sets.
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = BuildContent();
        }

        private UIElement BuildContent()
        {
            // The info text and the footer are docked first, and the grid is added last so that
            // LastChildFill gives it all remaining space.
            var root = new DockPanel { Margin = new Thickness(12), LastChildFill = true };
            var info = new TextBlock
            {
                Text = "Выберите одну или несколько стадий. Проверки будут учитывать элементы, существующие на выбранных стадиях.",
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 10)
            };
            DockPanel.SetDock(info, Dock.Top);
            root.Children.Add(info);

            var footer = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Margin = new Thickness(0, 10, 0, 0)
            };
            footer.Children.Add(CreateButton("Выбрать все", SelectAll));
            footer.Children.Add(CreateButton("Снять все", ClearAll));
            // DialogResult tells the caller whether OK or Cancel closed the window; the selection
            // itself is left in the rows either way.
            footer.Children.Add(CreateButton("OK", (_, __) => { DialogResult = true; Close(); }));
            footer.Children.Add(CreateButton("Отмена", (_, __) => { DialogResult = false; Close(); }));
            DockPanel.SetDock(footer, Dock.Bottom);
            root.Children.Add(footer);

            var grid = new DataGrid
            {
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                CanUserDeleteRows = false,
                ItemsSource = Rows,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                RowHeaderWidth = 0
            };
            // The PropertyChanged trigger writes each click to the row at once instead of waiting
            // for the cell edit to end, so SelectedPhaseIds is current even if OK is pressed
            // during an edit.
            grid.Columns.Add(new DataGridCheckBoxColumn
            {
                Header = "",
                Binding = new Binding("IsSelected")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                },
                Width = new DataGridLength(44)
            });
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = "Стадия",
                Binding = new Binding("Name"),
                IsReadOnly = true,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });
            root.Children.Add(grid);

            return root;
        }

        /// <summary>
        /// The change event raised for each row updates the visible checkboxes without rebinding
        /// the grid.
        /// </summary>
        private void SelectAll(object sender, RoutedEventArgs e)
        {
            foreach (var row in Rows)
                row.IsSelected = true;
        }

        private void ClearAll(object sender, RoutedEventArgs e)
        {
            foreach (var row in Rows)
                row.IsSelected = false;
        }

        private static Button CreateButton(string text, RoutedEventHandler handler)
        {
            var button = new Button
            {
                Content = text,
                MinWidth = 86,
                Height = 30,
                Margin = new Thickness(6, 0, 0, 0)
            };
            button.Click += handler;
            return button;
        }
    }

    public class PhaseSelectionRow : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;
        public long Id { get; set; }
        public string Name { get; set; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The equality check skips notifications when the value does not change, for
                // example when Select All hits rows that are already checked.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
