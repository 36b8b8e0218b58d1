/*
 * Builds the rail, the discipline buttons, the footer and a decorative drawing for the checker
 * window. The rail's controls are kept in window fields, so UpdateSelectionStats and
 * UpdatePhaseFilterState can refresh them later. Each discipline button is stored in
 * _disciplineButtons under its code, which is how its highlight is switched later. The footer link
 * opens the site through the system shell. If that fails, it shows the address in a message box
 * instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BimModelChecker.UI;

public partial class CheckerWindow : Window
{
    /// <summary>
    /// The rail beside the check list: profile, selection counter, run button and phase filter.
    /// UpdateSelectionStats and UpdatePhaseFilterState fill the controls created here.
    /// </summary>
    private UIElement BuildRunPanel()
    {
        var panel = new StackPanel();
        panel.Children.Add(JalleFenTheme.Label("ПРОФИЛЬ ПРОВЕРКИ", 10.5, JalleFenTheme.Muted, FontWeights.SemiBold));
        _profileName = JalleFenTheme.Label(string.Empty, 15, weight: FontWeights.SemiBold);
        _profileName.Margin = new Thickness(0, 4, 0, 14);
        panel.Children.Add(_profileName);
        // The big counter starts at "0" and the line under it asks for a checkset, until
        // UpdateSelectionStats rewrites both.
        _selectedCount = JalleFenTheme.Label("0", 34, JalleFenTheme.Accent, FontWeights.SemiBold);
        panel.Children.Add(_selectedCount);
        _selectionTotal = JalleFenTheme.Label("Загрузите набор проверок", 12, JalleFenTheme.Muted);
        _selectionTotal.Margin = new Thickness(0, 0, 0, 16);
        panel.Children.Add(_selectionTotal);
        // The button stays disabled until UpdateSelectionStats sees a loaded set and a ticked check.
        _runButton = JalleFenTheme.Button("▶  Проверить модель", RunChecks, true, false);
        _runButton.IsEnabled = false;
        _runButton.Padding = new Thickness(12, 10, 12, 10);
        panel.Children.Add(_runButton);

        panel.Children.Add(new Border { Height = 1, Background = JalleFenTheme.Line, Margin = new Thickness(0, 18, 0, 14) });
        panel.Children.Add(JalleFenTheme.Label("СТАДИИ", 10.5, JalleFenTheme.Muted, FontWeights.SemiBold));
        _usePhasesCheckBox = new CheckBox { Content = "Учитывать стадии проекта", Margin = new Thickness(0, 8, 0, 8) };
        _usePhasesCheckBox.Checked += UsePhasesChecked;
        // Unticking only turns the filter off; the chosen phases are kept for the next time.
        _usePhasesCheckBox.Unchecked += (_, _) => UpdatePhaseFilterState();
        panel.Children.Add(_usePhasesCheckBox);
        _selectPhasesButton = JalleFenTheme.Button("Выбрать стадии…", (_, _) => OpenPhaseSelectionDialog(), false, true);
        panel.Children.Add(_selectPhasesButton);
        _phaseSummary = JalleFenTheme.Label(string.Empty, 11.5, JalleFenTheme.Muted);
        _phaseSummary.Margin = new Thickness(0, 8, 0, 0);
        panel.Children.Add(_phaseSummary);
        // This runs once here, after the checkbox, the phase button and the summary label all
        // exist, to give them their starting state.
        UpdatePhaseFilterState();

        var rail = JalleFenTheme.Card(panel, 18, 12);
        rail.Margin = new Thickness(14, 0, 0, 0);
        rail.VerticalAlignment = VerticalAlignment.Top;
        return rail;
    }

    /// <summary>
    /// The button is registered under its code, where ApplyDisciplineButtonStates and
    /// UpdateSelectionStats look it up, and starts styled for the current discipline.
    /// </summary>
    private Button CreateDisciplineButton(string code, string label)
    {
        var button = JalleFenTheme.Button(label, (_, _) => SelectDiscipline(code), false, false);
        button.MinWidth = 54;
        button.Margin = new Thickness(0, 0, 6, 0);
        button.ToolTip = "Раздел " + label;
        // Assigning by indexer means a repeated code replaces the earlier button, so only the last
        // button made for a code gets later state updates.
        _disciplineButtons[code] = button;
        // The match ignores case, so a button coded "ar" starts highlighted when "AR" is the
        // selected discipline.
        UpdateDisciplineButton(button, string.Equals(code, _selectedDiscipline, StringComparison.OrdinalIgnoreCase));
        return button;
    }

    private UIElement BuildBrandFooter()
    {
        var link = new Hyperlink(new Run("Сайт разработчика")) { NavigateUri = new Uri(MiririxWebsite) };
        // A WPF Hyperlink outside a navigation host does not open its address by itself, so this
        // handler starts it.
        link.RequestNavigate += (_, args) =>
        {
            try
            {
                // UseShellExecute hands the URL to the shell, which opens it in the default
                // browser rather than treating it as a program path.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(args.Uri.AbsoluteUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // If no browser can be started, the address is shown in a message box so the user
                // can still reach it by hand.
                MessageBox.Show(this, "Не удалось открыть браузер. Адрес сайта:\n\n" + MiririxWebsite,
                    "JalleFenManager", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        };
        var footer = new DockPanel();
        var site = new TextBlock(link) { FontSize = 11, VerticalAlignment = VerticalAlignment.Center };
        // The site link is docked right and added first, so the label added after it fills the
        // rest of the row.
        DockPanel.SetDock(site, Dock.Right);
        footer.Children.Add(site);
        footer.Children.Add(JalleFenTheme.Label("JalleFenManager · бесплатная проверка модели Revit перед координацией", 11, JalleFenTheme.Muted));
        return new Border
        {
            Background = JalleFenTheme.Surface,
            BorderBrush = JalleFenTheme.Line,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(22, 8, 22, 8),
            Child = footer
        };
    }

    /// <summary>
    /// Three stacked floor slabs in the hero's white tints, with a mint check badge.
    /// </summary>
    private UIElement BuildModelIllustration()
    {
        var canvas = new Canvas { Width = 160, Height = 112 };
        // Each higher slab is 16 narrower, 8 further right, 30 higher and more opaque. Floor 0 is
        // 112 wide at left 8, top 80, alpha 70. Floor 2 is 80 wide at left 24, top 20, alpha 160.
        for (var floor = 0; floor < 3; floor++)
        {
            var slab = new Border
            {
                Width = 112 - floor * 16,
                Height = 24,
                CornerRadius = new CornerRadius(5),
                Background = new SolidColorBrush(Color.FromArgb((byte)(70 + floor * 45), 255, 255, 255))
            };
            Canvas.SetLeft(slab, 8 + floor * 8);
            Canvas.SetTop(slab, 80 - floor * 30);
            canvas.Children.Add(slab);
        }
        var tick = JalleFenTheme.Label("✓", 22, JalleFenTheme.Navy, FontWeights.Bold);
        tick.HorizontalAlignment = HorizontalAlignment.Center;
        var badge = new Border { Width = 44, Height = 44, CornerRadius = new CornerRadius(22), Background = JalleFenTheme.Mint, Child = tick };
        // The badge spans x 112 to 156 and y 6 to 50, so it stays inside the 160 by 112 canvas,
        // above and to the right of the top slab.
        Canvas.SetLeft(badge, 112);
        Canvas.SetTop(badge, 6);
        canvas.Children.Add(badge);
        return canvas;
    }
}
