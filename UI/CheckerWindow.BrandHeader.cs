/*
 * Builds the WPF header bar and hero banner of the checker window in code. BuildBrandHeader lays
 * out a three-column grid with the brand mark on the left, two view tabs in the centre and action
 * buttons on the right. The tab buttons are stored in fields, and their click handlers call
 * SetViewMode and ShowReportView to switch views. BuildHero builds the banner and keeps its title,
 * subtitle and illustration host in fields. GetLocalHelpPath points to a help page shipped beside
 * the assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        private static string GetLocalHelpPath()
        {
            // Location is the path of the loaded assembly file, so the page is looked up in a Help
            // folder beside it, for example <install dir>\Help\index.html.
            return Path.Combine(Path.GetDirectoryName(typeof(CheckerWindow).Assembly.Location), "Help", "index.html");
        }

        private UIElement BuildBrandHeader()
        {
            var grid = new Grid();
            // Two equal star columns around an Auto column keep the tabs centred in the bar,
            // whatever the widths of the brand block and the action buttons.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var brand = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            brand.Children.Add(new Border {
                Background = JalleFenTheme.Mint,
                CornerRadius = new CornerRadius(9),
                Width = 36,
                Height = 36,
                Child = new TextBlock {
                    Text = "B",
                    FontSize = 23,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = JalleFenTheme.Navy,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            });
            var text = new StackPanel { Margin = new Thickness(10, 0, 11, 0), VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(JalleFenTheme.Label("JalleFenManager", 17, Brushes.White, FontWeights.SemiBold));
            text.Children.Add(JalleFenTheme.Label("ПРОВЕРКА МОДЕЛЕЙ", 9.5, new SolidColorBrush(Color.FromRgb(196, 189, 220)), null));
            brand.Children.Add(text);
            brand.Children.Add(new Border {
                BorderBrush = new SolidColorBrush(Color.FromRgb(129, 116, 159)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(6, 3, 6, 3),
                VerticalAlignment = VerticalAlignment.Center,
                Child = JalleFenTheme.Label("FREE", 10.5, JalleFenTheme.Mint, FontWeights.SemiBold)
            });
            grid.Children.Add(brand);

            var tabs = new StackPanel { Orientation = Orientation.Horizontal };
            // Both tabs are kept in fields. The setup tab calls SetViewMode(false) and the report
            // tab goes through ShowReportView.
            _setupTab = JalleFenTheme.Button("01  Проверка", (_, __) => SetViewMode(false), false, false);
            _reportTab = JalleFenTheme.Button("02  Отчёт", (_, __) => ShowReportView(), false, false);
            // The report tab starts disabled, and its tooltip says the report appears after a
            // check is run.
            _reportTab.IsEnabled = false;
            _reportTab.ToolTip = "Отчёт появится после запуска проверки";
            // This loop styles both tabs the same way. Index 0 adds the setup tab and index 1 the
            // report tab, so they appear in that order.
            for (int i = 0; i < 2; i++)
            {
                var tab = i == 0 ? _setupTab : _reportTab;
                tab.MinWidth = 112;
                tab.Margin = new Thickness(3);
                tab.BorderThickness = new Thickness(0);
                tabs.Children.Add(tab);
            }
            // This runs only after both tab fields are assigned and added. It passes false, the
            // same value the setup tab's handler sends to SetViewMode.
            UpdateViewTabs(false);
            // An alpha of 18 out of 255 gives a faint white pill, about 7% opaque, behind the
            // tabs.
            var tabsBorder = new Border {
                Background = new SolidColorBrush(Color.FromArgb(18, 255, 255, 255)),
                CornerRadius = new CornerRadius(9),
                Child = tabs
            };
            Grid.SetColumn(tabsBorder, 1);
            grid.Children.Add(tabsBorder);

            var actions = new StackPanel {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Center
            };
            var eirButton = JalleFenTheme.Button("EIR", OpenEirSettings, false, false);
            // Each action button carries a string key in Tag. The key has no effect on layout or
            // behaviour within this method.
            eirButton.Tag = "Checker.OpenEirSettings";
            eirButton.ToolTip = "Маппинг атрибутов и матрица обязательных параметров EIR";
            var rulesButton = JalleFenTheme.Button("Настройки", OpenParameterSettings, false, false);
            rulesButton.Tag = "Checker.OpenRuleSettings";
            rulesButton.ToolTip = "Параметры правил проверки и пороги допустимых значений";
            var helpButton = JalleFenTheme.Button("Справка", OpenHelp, false, false);
            helpButton.Tag = "Checker.OpenHelp";
            helpButton.ToolTip = "Руководство пользователя с иллюстрациями · F1 · доступно без интернета";
            // The automation name gives assistive tools a fuller name than the visible word on the
            // button.
            AutomationProperties.SetName(helpButton, "Справка JalleFenManager");
            // These settings run after JalleFenTheme.Button has built each button. They override
            // its background, foreground, border, padding and font size with one transparent,
            // borderless look.
            foreach (var button in new[] { eirButton, rulesButton, helpButton })
            {
                button.Background = Brushes.Transparent;
                button.Foreground = Brushes.White;
                button.BorderThickness = new Thickness(0);
                button.Padding = new Thickness(9, 7, 9, 7);
                button.FontSize = 12;
                actions.Children.Add(button);
            }
            Grid.SetColumn(actions, 2);
            grid.Children.Add(actions);

            // The navy border with padding wraps the whole grid, so all three columns share one
            // background.
            return new Border {
                Background = JalleFenTheme.Navy,
                Padding = new Thickness(22, 15, 22, 15),
                Child = grid
            };
        }

        Border BuildHero()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The illustration gets a fixed 185-unit column, and the text block takes all the
            // remaining width.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(185) });

            var copy = new StackPanel();
            copy.Children.Add(JalleFenTheme.Label("●  JALLEFENMANAGER", 11, new SolidColorBrush(Color.FromRgb(224, 217, 255)), null));
            // The embedded newline splits the title into two lines. The field keeps a reference so
            // the text can be changed later.
            _heroTitle = JalleFenTheme.Label("Проверьте модель\nдо координации.", 28, Brushes.White, FontWeights.SemiBold);
            _heroTitle.Margin = new Thickness(0, 7, 0, 7);
            copy.Children.Add(_heroTitle);
            // The subtitle shows the BuildWindowTitle result as it was when the hero was built.
            _title = JalleFenTheme.Label(BuildWindowTitle(), 12, new SolidColorBrush(Color.FromRgb(232, 226, 255)), null);
            copy.Children.Add(_title);
            grid.Children.Add(copy);

            // Because the illustration sits in a ContentControl held in a field, it can be
            // replaced by assigning Content without rebuilding the grid.
            _heroAside = new ContentControl {
                Content = BuildModelIllustration(),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(_heroAside, 1);
            grid.Children.Add(_heroAside);

            return new Border {
                Background = JalleFenTheme.HeroGradient,
                CornerRadius = new CornerRadius(13),
                Padding = new Thickness(24, 20, 24, 20),
                Margin = new Thickness(0, 16, 0, 18),
                Child = grid
            };
        }
    }
}
