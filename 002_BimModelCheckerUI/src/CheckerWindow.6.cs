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
        /// <summary>
        /// Builds the TX check catalogue as groups in the order they are displayed, each with its
        /// own checks. Every CheckSpec Id should be unique, because Ids are what identify a check
        /// apart from its display text. Checks whose criterion says "above the configured
        /// threshold" show a warning status rather than a hard failure.
        /// </summary>
        private static IList<CheckGroupSpec> GetTxStageSpecs()
        {
            var checks = new List<CheckGroupSpec>();
            // Group 1 is marked in its title as the mandatory block.
            checks.Add(new CheckGroupSpec {
                Title = "1) Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-HLT-001",
                        Title="1.1. Предупреждения Revit (Warnings)",
                        ReportTitle="Предупреждения Revit",
                        ShortName="Критичные предупреждения",
                        ReportHint="Обрывы сети, несоответствие соединителей, дубли/наложения, ошибки пространств и геометрии",
                        DescriptionLines=new string[]{
                            "Что проверяем: критичные предупреждения Revit для модели ТХ.",
                            "Типовые критичные: несоединённые элементы системы, несоответствие размеров соединителей, сбои фитингов, дубли марок/элементов, ошибки пространств и геометрии.",
                            "Критерий: критичных предупреждений = 0."
                        } },
                    new CheckSpec { Id="TX-HLT-002",
                        Title="1.2. Запрещённые элементы",
                        ReportTitle="Запрещённые элементы",
                        ShortName="Модели в контексте",
                        ReportHint="Модели в контексте и семейства с вложенными ненативными форматами требуют согласования",
                        DescriptionLines=new string[]{
                            "Что: модели в контексте семейства, если они запрещены; импорт семейств с вложенными ненативными форматами.",
                            "Критерий: 0 запрещённых элементов."
                        } },
                    new CheckSpec { Id="TX-HLT-003",
                        Title="1.3. Импорты DWG/прочие вставки",
                        ReportTitle="CAD-импорты",
                        ShortName="CAD-импорты в модели",
                        ReportHint="CAD-импорты внутри модели вместо ссылок",
                        DescriptionLines=new string[]{
                            "Что: CAD-импорты в модели, не ссылки.",
                            "Критерий: допускаются только по регламенту: ссылки, на отдельном рабочем наборе."
                        } },
                    new CheckSpec { Id="TX-HLT-004",
                        Title="Закреплённые элементы",
                        ReportTitle="Закреплённые элементы",
                        ShortName="Закреплённые элементы",
                        ReportHint="Количество закреплённых элементов в модели",
                        DescriptionLines=new string[]{
                            "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                        } },
                    new CheckSpec { Id="TX-HLT-005",
                        Title="Виды не на листах",
                        ReportTitle="Виды не на листах",
                        ShortName="Виды не на листах",
                        ReportHint="Количество видов, которые не размещены на листах",
                        DescriptionLines=new string[]{
                            "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                        } },
                    new CheckSpec { Id="TX-HLT-006",
                        Title="Оси и связи закреплены",
                        ReportTitle="Оси и связи закреплены",
                        ShortName="Незакреплённые оси и связи",
                        ReportHint="Все оси, Revit-связи и CAD-ссылки должны быть закреплены",
                        DescriptionLines=new string[]{
                            "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.",
                            "Критерий: 0 незакреплённых осей и связей."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "2) Уровни, привязки и расположение",
                ReportTitle = "Уровни, привязки и расположение",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-LVL-001",
                        Title="2.1. Все элементы ТХ на корректном уровне",
                        ReportTitle="Корректный уровень",
                        ShortName="Заполненность параметра уровня",
                        ReportHint="Оборудование, трубопроводы, фитинги, арматура, изоляция и мебель должны иметь уровень",
                        DescriptionLines=new string[]{
                            "Категории: оборудование, трубопроводы, фитинги, арматура, изоляция трубопроводов, мебель.",
                            "Что проверяем: уровень/отметка от уровня заполнены и не равны <Нет>.",
                            "Критерий: 0 элементов без уровня."
                        } },
                    new CheckSpec { Id="TX-LOC-001",
                        Title="2.2. Элементы вне здания / улетевшие",
                        ReportTitle="Элементы вне здания",
                        ShortName="Элементы вне допустимой зоны",
                        ReportHint="Улетевшие элементы ломают сводку и экспорт",
                        DescriptionLines=new string[]{
                            "Что: элементы далеко от здания.",
                            "Как контролировать: Model Checker или вручную через 3D вид → Zoom to Fit.",
                            "Критерий: нет элементов на удалении. Порог задаётся регламентом."
                        } },
                    new CheckSpec { Id="TX-ROOM-001",
                        Title="2.3. Привязка элементов к помещениям",
                        ReportTitle="Привязка к помещениям",
                        ShortName="Элементы без помещения",
                        ReportHint="Если системное помещение недоступно, используем ADSK_Помещение",
                        DescriptionLines=new string[]{
                            "Что: у элементов, где требуется EIR, заполнено системное помещение или общий параметр ADSK_Помещение.",
                            "Критерий: 100% заполнение ADSK_Помещение для элементов, где это требуется."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "3) Оборудование и арматура",
                ReportTitle = "Оборудование и арматура",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-EQP-001",
                        Title="3.1. Оборудование имеет корректные тип/марку и привязку",
                        ReportTitle="Параметры оборудования",
                        ShortName="Параметры оборудования",
                        ReportHint="Материал, система, пространство, этаж, количество, наименование, марка, код, масса, позиция и размеры",
                        DescriptionLines=new string[]{
                            "Что проверяем: параметры существуют и заполнены; оборудование не без основы, если семейство хостовое.",
                            "Критерий: обязательные параметры оборудования заполнены."
                        } },
                    new CheckSpec { Id="TX-EQP-002",
                        Title="Арматура принадлежит системе",
                        ReportTitle="Система арматуры",
                        ShortName="Арматура вне системы",
                        ReportHint="Для арматуры не должно быть участков без принадлежности системе",
                        DescriptionLines=new string[]{
                            "Что: технологическая арматура подхватывается системой.",
                            "Критерий: нет участков арматуры без системы."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "4) Трубопроводы",
                ReportTitle = "Трубопроводы",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-PIPE-001",
                        Title="4.1. Трубопроводы и фитинги имеют корректные тип/марку и привязку",
                        ReportTitle="Параметры трубопроводов",
                        ShortName="Параметры трубопроводов",
                        ReportHint="Материал, система, количество, наименование, марка, код, масса, уклон, зона и том проекта",
                        DescriptionLines=new string[]{
                            "Что проверяем: параметры трубопроводов, фитингов и арматуры существуют и заполнены.",
                            "Критерий: обязательные параметры заполнены."
                        } },
                    new CheckSpec { Id="TX-PIPE-002",
                        Title="Трубопроводы, фитинги и арматура входят в систему",
                        ReportTitle="Элементы вне системы",
                        ShortName="Элементы вне системы",
                        ReportHint="Фитинги и арматура должны подхватываться системой",
                        DescriptionLines=new string[]{
                            "Что: фитинги и арматура подхватываются системой; нет элементов вне системы.",
                            "Критерий: нет элементов технологических трубопроводов вне системы."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "5) Изоляция трубопроводов технологических",
                ReportTitle = "Изоляция трубопроводов",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-INS-001",
                        Title="5.1. Изоляция включена в расчёт габаритов",
                        ReportTitle="Изоляция трубопроводов",
                        ShortName="Изоляция трубопроводов",
                        ReportHint="Изоляция должна учитываться в координационных габаритах",
                        DescriptionLines=new string[]{
                            "Что: для технологических систем, где требуется изоляция, у трубопроводов создана изоляция.",
                            "Пока проверка полуавтоматическая: требуется перечень систем, где изоляция обязательна.",
                            "Критерий: изоляция учтена в координации."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "6) Мебель",
                ReportTitle = "Мебель",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-FRN-001",
                        Title="6.1. Мебель имеет обязательные параметры",
                        ReportTitle="Параметры мебели",
                        ShortName="Параметры мебели",
                        ReportHint="Материал, пространство, этаж, количество, наименование, марка, код, масса, позиция, зона и размеры",
                        DescriptionLines=new string[]{
                            "Что проверяем: параметры мебели существуют и заполнены; мебель не без основы, если семейство хостовое.",
                            "Критерий: обязательные параметры мебели заполнены."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "7) Пространства",
                ReportTitle = "Пространства",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="TX-SPC-001",
                        Title="7.1. Пространства имеют обязательные параметры",
                        ReportTitle="Параметры пространств",
                        ShortName="Параметры пространств",
                        ReportHint="Имя, номер, категория помещения, взрывоопасность и этаж",
                        DescriptionLines=new string[]{
                            "Что проверяем: заполнены Имя, Номер, ADSK_Категория помещения, ADSK_Категория и группа взрывоопасности по ПУЭ, Этаж.",
                            "Критерий: обязательные параметры заполнены на 100% для пространств."
                        } }
                } });
            checks.Add(new CheckGroupSpec {
                Title = "8) Системы, классификация и параметры EIR (ТХ)",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec> {
                    new CheckSpec { Id="AR-EIR-001",
                        Title="8.1. Проверка параметров по EIR",
                        ReportTitle="Проверка параметров по EIR",
                        ShortName="Параметры по EIR",
                        ReportHint="Позиция, наименование, марка, код изделия, изготовитель, единица измерения, количество, масса и примечание",
                        DescriptionLines=new string[]{
                            "Что: проверяются обязательные атрибуты из EIR-матрицы для раздела ТХ.",
                            "Критерий: обязательные параметры EIR заполнены."
                        } },
                    new CheckSpec { Id="AR-EIR-002",
                        Title="8.2. Пользовательские параметры",
                        ReportTitle="Пользовательские параметры",
                        ShortName="Пользовательские параметры",
                        ReportHint="Проверяет пользовательский набор обязательных атрибутов",
                        DescriptionLines=new string[]{
                            "Что: пользовательский набор обязательных параметров.",
                            "Критерий: выбранные параметры заполнены."
                        } }
                } });
            // A new list is built on every call, so a caller can modify the result without
            // affecting other callers.
            return checks;
        }

        private static string GetLocalHelpPath()
        {
            // The path is built from the add-in assembly's own folder, not the process's current
            // directory, because the current directory belongs to the host application. The guide
            // is expected at Help/index.html next to the assembly.
            return Path.Combine(Path.GetDirectoryName(typeof(CheckerWindow).Assembly.Location), "Help", "index.html");
        }

        private void ConfigureHelpCommand()
        {
            // F1 and the Help button share one routed command handler, so both always open the
            // same guide.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, (sender, args) =>
            {
                OpenHelp(sender, args);
                // Marking the command handled stops ApplicationCommands.Help from routing further,
                // so no other help handler also runs.
                args.Handled = true;
            }));
            // This binds F1 with no modifiers to the same command. Removing it would leave the
            // help command reachable only through the header button.
            InputBindings.Add(new KeyBinding(ApplicationCommands.Help, Key.F1, ModifierKeys.None));
        }

        private void OpenHelp(object sender, RoutedEventArgs args)
        {
            string path = GetLocalHelpPath();
            // The file's existence is checked first so that a missing guide produces a clear
            // message with the full expected path, instead of a generic shell error.
            if (!File.Exists(path))
            {
                MessageBox.Show(this,
                    "Файл справки не найден. Переустановите JalleFenManager, чтобы восстановить руководство.\n\n" + path,
                    "JalleFenManager · Справка", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // UseShellExecute is set explicitly so the operating system opens the HTML file in
                // the default browser. Without shell execution, Process.Start would try to run the
                // .html file as an executable and fail.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception)
            {
                // Any failure to launch the browser ends up here. The path is shown so the user
                // can open the file by hand, and the exception details are not shown to them.
                MessageBox.Show(this,
                    "Не удалось открыть справку в браузере. Откройте этот HTML-файл вручную:\n\n" + path,
                    "JalleFenManager · Справка", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Builds the whole window body and assigns the UI fields, including _status,
        /// _disciplinePanel, _hero, the selection view and the report scroll. Code that uses those
        /// fields depends on this method having run first.
        /// </summary>
        UIElement BuildContent()
        {
            // LastChildFill makes the last child added fill the remaining space. The header,
            // footer and status must therefore be added before the surface, and the surface must
            // stay last.
            var root = new DockPanel { LastChildFill = true };

            var header = BuildBrandHeader();
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            var footer = BuildBrandFooter();
            DockPanel.SetDock(footer, Dock.Bottom);
            root.Children.Add(footer);

            // _status is created here, so any code that writes status text must run only after
            // BuildContent has run.
            _status = JalleFenTheme.Label("Загрузите набор проверок, чтобы начать.", 11, JalleFenTheme.Muted, null);
            _status.Margin = new Thickness(22, 0, 22, 9);
            // As a polite live region, text changes to the status line are announced by screen
            // readers without interrupting the current announcement.
            AutomationProperties.SetLiveSetting(_status, AutomationLiveSetting.Polite);
            // The status is docked to the bottom after the footer, so it sits just above the
            // footer. Reversing these two additions would swap their positions.
            DockPanel.SetDock(_status, Dock.Bottom);
            root.Children.Add(_status);

            var surface = new DockPanel { LastChildFill = true, Margin = new Thickness(22, 0, 22, 12) };

            // The discipline buttons are placed in a WrapPanel so they move onto a new row when
            // the window is narrow.
            _disciplinePanel = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };
            _disciplinePanel.Children.Add(new TextBlock {
                Text = "Дисциплина",
                Foreground = JalleFenTheme.Muted,
                FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 12, 0)
            });
            // disciplines and labels are parallel arrays: index i of each describes the same
            // discipline. They must keep the same length and order, because the loop is bounded by
            // disciplines.Length and reads labels at the same index.
            string[] disciplines = { "AR", "KR", "VK", "PT", "OV", "EOM", "SS", "TX" };
            string[] labels = { "АР", "КР", "ВК", "ПТ", "ОВ", "ЭОМ", "СС", "ТХ" };
            for (int i = 0; i < disciplines.Length; i++)
                _disciplinePanel.Children.Add(CreateDisciplineButton(disciplines[i], labels[i]));
            DockPanel.SetDock(_disciplinePanel, Dock.Top);
            surface.Children.Add(_disciplinePanel);

            // BuildHero also assigns _heroTitle, _title and _heroAside, so those fields exist only
            // after this call.
            _hero = BuildHero();
            DockPanel.SetDock(_hero, Dock.Top);
            surface.Children.Add(_hero);

            // _selectionView and _scroll share the single cell of this grid and overlap. Only one
            // of them should be visible at a time.
            var stage = new Grid();

            _selectionView = new Grid();
            _selectionView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            // The action rail has a fixed width of 246, and the check list takes all the remaining
            // width.
            _selectionView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(246) });
            _selectionBody = new StackPanel();
            _selectionScroll = new ScrollViewer {
                Content = _selectionBody,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(0, 0, 8, 0)
            };
            _selectionView.Children.Add(_selectionScroll);
            var actionRail = BuildRunPanel();
            Grid.SetColumn(actionRail, 1);
            _selectionView.Children.Add(actionRail);
            stage.Children.Add(_selectionView);

            _body = new StackPanel();
            _scroll = new ScrollViewer {
                Content = _body,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
                Padding = new Thickness(0, 0, 8, 0),
                Visibility = Visibility.Collapsed
            };
            stage.Children.Add(_scroll);

            surface.Children.Add(stage);
            root.Children.Add(surface);

            return root;
        }

        /// <summary>
        /// Builds the navy header with three columns: the brand on the left, the view tabs in the
        /// centre and the action buttons on the right. It also creates and initialises _setupTab
        /// and _reportTab.
        /// </summary>
        private UIElement BuildBrandHeader()
        {
            var grid = new Grid();
            // The star, Auto, star columns keep the tab strip centred in the header, whatever the
            // widths of the brand block and the action buttons.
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
            // The setup tab calls SetViewMode(false), so false selects the check setup view.
            _setupTab = JalleFenTheme.Button("01  Проверка", (_, __) => SetViewMode(false), false, false);
            _reportTab = JalleFenTheme.Button("02  Отчёт", (_, __) => ShowReportView(), false, false);
            // The report tab stays disabled until there is a report to show, and its tooltip
            // explains why it cannot be clicked yet.
            _reportTab.IsEnabled = false;
            _reportTab.ToolTip = "Отчёт появится после запуска проверки";
            // Both tabs get the same size, margin and border so that they look like one segmented
            // control.
            for (int i = 0; i < 2; i++)
            {
                var tab = i == 0 ? _setupTab : _reportTab;
                tab.MinWidth = 112;
                tab.Margin = new Thickness(3);
                tab.BorderThickness = new Thickness(0);
                tabs.Children.Add(tab);
            }
            // This is called only after both tab fields have been assigned, and it marks the setup
            // view as current, matching the initial state of the window.
            UpdateViewTabs(false);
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
            // The Tag values are fixed string identifiers for each header button. They should be
            // kept unchanged if anything looks the buttons up by Tag.
            eirButton.Tag = "Checker.OpenEirSettings";
            eirButton.ToolTip = "Маппинг атрибутов и матрица обязательных параметров EIR";
            var rulesButton = JalleFenTheme.Button("Настройки", OpenParameterSettings, false, false);
            rulesButton.Tag = "Checker.OpenRuleSettings";
            rulesButton.ToolTip = "Параметры правил проверки и пороги допустимых значений";
            var helpButton = JalleFenTheme.Button("Справка", OpenHelp, false, false);
            helpButton.Tag = "Checker.OpenHelp";
            helpButton.ToolTip = "Руководство пользователя с иллюстрациями · F1 · доступно без интернета";
            // The button's visible text is a single word, so a fuller automation name is set for
            // screen readers.
            AutomationProperties.SetName(helpButton, "Справка JalleFenManager");
            // All three header actions get the same flat style over the dark navy background.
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

            return new Border {
                Background = JalleFenTheme.Navy,
                Padding = new Thickness(22, 15, 22, 15),
                Child = grid
            };
        }

        /// <summary>
        /// Builds the gradient banner with copy text on the left and an illustration in a fixed
        /// 185-wide column on the right.
        /// </summary>
        Border BuildHero()
        {
            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(185) });

            var copy = new StackPanel();
            copy.Children.Add(JalleFenTheme.Label("●  JALLEFENMANAGER", 11, new SolidColorBrush(Color.FromRgb(224, 217, 255)), null));
            _heroTitle = JalleFenTheme.Label("Проверьте модель\nдо координации.", 28, Brushes.White, FontWeights.SemiBold);
            _heroTitle.Margin = new Thickness(0, 7, 0, 7);
            copy.Children.Add(_heroTitle);
            // The secondary line takes its text from BuildWindowTitle when the hero is built. It
            // is kept in _title so it can be updated later.
            _title = JalleFenTheme.Label(BuildWindowTitle(), 12, new SolidColorBrush(Color.FromRgb(232, 226, 255)), null);
            copy.Children.Add(_title);
            grid.Children.Add(copy);

            // The illustration is wrapped in a ContentControl so the aside can be swapped for
            // other content without rebuilding the grid.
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
