/*
 * Supplies the ТХ discipline's checklist as a fixed list of check groups, binds the Help command
 * and F1 to opening a local HTML guide, and builds the window's root layout. BuildContent creates
 * the shared fields _status, _disciplinePanel, _hero, _selectionView, _selectionBody,
 * _selectionScroll, _body and _scroll, so any member that reads them depends on BuildContent
 * having run first. The layout stacks a header, a discipline button row, a hero block, and a
 * workspace over a status line and a footer. The workspace holds two views in the same grid cell,
 * the check selection with its run panel and a results scroll that starts collapsed, and their
 * Visibility decides which one is shown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BimModelChecker.UI;

public partial class CheckerWindow : Window
{
    /// <summary>
    /// Builds a new list on every call because the member is expression-bodied, so a caller can
    /// change the returned groups or checks without affecting later calls. It holds eight groups
    /// with eighteen checks in all, in the order of the numbered titles 1) to 8). The list carries
    /// only identifiers and display text; any threshold mentioned in a description, such as the one
    /// for pinned elements, is not stored here.
    /// </summary>
    private static IList<CheckGroupSpec> GetTxStageSpecs() => new List<CheckGroupSpec>
    {
                new CheckGroupSpec
                {
                    // Title is the on-screen heading and keeps the "1)" number and the
                    // mandatory-block note, while ReportTitle is the bare name without either.
                    Title = "1) Здоровье модели (обязательный блок)",
                    ReportTitle = "Здоровье модели",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // Every CheckSpec here fills the same six members: Id as the
                            // identifier, Title for the checklist row, ReportTitle and ReportHint
                            // for report text, ShortName as a compact label, and DescriptionLines
                            // as the explanation, which ends with a "Критерий" line stating the
                            // pass condition. For this entry the condition is zero critical Revit
                            // warnings.
                            Id = "TX-HLT-001",
                            Title = "1.1. Предупреждения Revit (Warnings)",
                            ReportTitle = "Предупреждения Revit",
                            ShortName = "Критичные предупреждения",
                            ReportHint = "Обрывы сети, несоответствие соединителей, дубли/наложения, ошибки пространств и геометрии",
                            DescriptionLines =
                            [
                                "Что проверяем: критичные предупреждения Revit для модели ТХ.",
                                "Типовые критичные: несоединённые элементы системы, несоответствие размеров соединителей, сбои фитингов, дубли марок/элементов, ошибки пространств и геометрии.",
                                "Критерий: критичных предупреждений = 0."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-HLT-002",
                            Title = "1.2. Запрещённые элементы",
                            ReportTitle = "Запрещённые элементы",
                            ShortName = "Модели в контексте",
                            ReportHint = "Модели в контексте и семейства с вложенными ненативными форматами требуют согласования",
                            DescriptionLines =
                            [
                                "Что: модели в контексте семейства, если они запрещены; импорт семейств с вложенными ненативными форматами.",
                                "Критерий: 0 запрещённых элементов."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-HLT-003",
                            Title = "1.3. Импорты DWG/прочие вставки",
                            ReportTitle = "CAD-импорты",
                            ShortName = "CAD-импорты в модели",
                            ReportHint = "CAD-импорты внутри модели вместо ссылок",
                            DescriptionLines =
                            [
                                "Что: CAD-импорты в модели, не ссылки.",
                                "Критерий: допускаются только по регламенту: ссылки, на отдельном рабочем наборе."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-HLT-004",
                            Title = "Закреплённые элементы",
                            ReportTitle = "Закреплённые элементы",
                            ShortName = "Закреплённые элементы",
                            ReportHint = "Количество закреплённых элементов в модели",
                            DescriptionLines =
                            [
                                "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-HLT-005",
                            Title = "Виды не на листах",
                            ReportTitle = "Виды не на листах",
                            ShortName = "Виды не на листах",
                            ReportHint = "Количество видов, которые не размещены на листах",
                            DescriptionLines =
                            [
                                "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-HLT-006",
                            Title = "Оси и связи закреплены",
                            ReportTitle = "Оси и связи закреплены",
                            ShortName = "Незакреплённые оси и связи",
                            ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены",
                            DescriptionLines =
                            [
                                "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.",
                                "Критерий: 0 незакреплённых осей и связей."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "2) Уровни, привязки и расположение",
                    ReportTitle = "Уровни, привязки и расположение",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // The description names the categories covered (equipment, pipes,
                            // fittings, accessories, pipe insulation, furniture) and counts as
                            // failures elements whose level is empty or set to <Нет>; the pass
                            // condition is zero such elements.
                            Id = "TX-LVL-001",
                            Title = "2.1. Все элементы ТХ на корректном уровне",
                            ReportTitle = "Корректный уровень",
                            ShortName = "Заполненность параметра уровня",
                            ReportHint = "Оборудование, трубопроводы, фитинги, арматура, изоляция и мебель должны иметь уровень",
                            DescriptionLines =
                            [
                                "Категории: оборудование, трубопроводы, фитинги, арматура, изоляция трубопроводов, мебель.",
                                "Что проверяем: уровень/отметка от уровня заполнены и не равны <Нет>.",
                                "Критерий: 0 элементов без уровня."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-LOC-001",
                            Title = "2.2. Элементы вне здания / улетевшие",
                            ReportTitle = "Элементы вне здания",
                            ShortName = "Элементы вне допустимой зоны",
                            ReportHint = "Улетевшие элементы ломают сводку и экспорт",
                            DescriptionLines =
                            [
                                "Что: элементы далеко от здания.",
                                "Как контролировать: Model Checker или вручную через 3D вид → Zoom to Fit.",
                                "Критерий: нет элементов на удалении. Порог задаётся регламентом."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-ROOM-001",
                            Title = "2.3. Привязка элементов к помещениям",
                            ReportTitle = "Привязка к помещениям",
                            ShortName = "Элементы без помещения",
                            ReportHint = "Если системное помещение недоступно, используем ADSK_Помещение",
                            DescriptionLines =
                            [
                                "Что: у элементов, где требуется EIR, заполнено системное помещение или общий параметр ADSK_Помещение.",
                                "Критерий: 100% заполнение ADSK_Помещение для элементов, где это требуется."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "3) Оборудование и арматура",
                    ReportTitle = "Оборудование и арматура",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // The hint lists the equipment parameters to check. The description
                            // adds that a hosted equipment family must not be left without a host,
                            // and the check passes when the required parameters are filled.
                            Id = "TX-EQP-001",
                            Title = "3.1. Оборудование имеет корректные тип/марку и привязку",
                            ReportTitle = "Параметры оборудования",
                            ShortName = "Параметры оборудования",
                            ReportHint = "Материал, система, пространство, этаж, количество, наименование, марка, код, масса, позиция и размеры",
                            DescriptionLines =
                            [
                                "Что проверяем: параметры существуют и заполнены; оборудование не без основы, если семейство хостовое.",
                                "Критерий: обязательные параметры оборудования заполнены."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-EQP-002",
                            Title = "Арматура принадлежит системе",
                            ReportTitle = "Система арматуры",
                            ShortName = "Арматура вне системы",
                            ReportHint = "Для арматуры не должно быть участков без принадлежности системе",
                            DescriptionLines =
                            [
                                "Что: технологическая арматура подхватывается системой.",
                                "Критерий: нет участков арматуры без системы."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "4) Трубопроводы",
                    ReportTitle = "Трубопроводы",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // Covers pipes, fittings and accessories together. The hint adds
                            // slope, zone and project volume to the shared material, system,
                            // quantity, name, mark, code and mass parameters.
                            Id = "TX-PIPE-001",
                            Title = "4.1. Трубопроводы и фитинги имеют корректные тип/марку и привязку",
                            ReportTitle = "Параметры трубопроводов",
                            ShortName = "Параметры трубопроводов",
                            ReportHint = "Материал, система, количество, наименование, марка, код, масса, уклон, зона и том проекта",
                            DescriptionLines =
                            [
                                "Что проверяем: параметры трубопроводов, фитингов и арматуры существуют и заполнены.",
                                "Критерий: обязательные параметры заполнены."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "TX-PIPE-002",
                            Title = "Трубопроводы, фитинги и арматура входят в систему",
                            ReportTitle = "Элементы вне системы",
                            ShortName = "Элементы вне системы",
                            ReportHint = "Фитинги и арматура должны подхватываться системой",
                            DescriptionLines =
                            [
                                "Что: фитинги и арматура подхватываются системой; нет элементов вне системы.",
                                "Критерий: нет элементов технологических трубопроводов вне системы."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "5) Изоляция трубопроводов технологических",
                    ReportTitle = "Изоляция трубопроводов",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // This is the only check whose description says it is semi-automatic,
                            // because it needs a list of the systems where insulation is
                            // mandatory.
                            Id = "TX-INS-001",
                            Title = "5.1. Изоляция включена в расчёт габаритов",
                            ReportTitle = "Изоляция трубопроводов",
                            ShortName = "Изоляция трубопроводов",
                            ReportHint = "Изоляция должна учитываться в координационных габаритах",
                            DescriptionLines =
                            [
                                "Что: для технологических систем, где требуется изоляция, у трубопроводов создана изоляция.",
                                "Пока проверка полуавтоматическая: требуется перечень систем, где изоляция обязательна.",
                                "Критерий: изоляция учтена в координации."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "6) Мебель",
                    ReportTitle = "Мебель",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // Mirrors the equipment parameter check in TX-EQP-001, including the
                            // rule about hosted families, but its parameter list adds zone and
                            // drops system.
                            Id = "TX-FRN-001",
                            Title = "6.1. Мебель имеет обязательные параметры",
                            ReportTitle = "Параметры мебели",
                            ShortName = "Параметры мебели",
                            ReportHint = "Материал, пространство, этаж, количество, наименование, марка, код, масса, позиция, зона и размеры",
                            DescriptionLines =
                            [
                                "Что проверяем: параметры мебели существуют и заполнены; мебель не без основы, если семейство хостовое.",
                                "Критерий: обязательные параметры мебели заполнены."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "7) Пространства",
                    ReportTitle = "Пространства",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // Its pass condition is the only one here phrased as 100% fill for
                            // spaces. The required fields are name, number, the ADSK room
                            // category, the ADSK explosion category and group, and floor.
                            Id = "TX-SPC-001",
                            Title = "7.1. Пространства имеют обязательные параметры",
                            ReportTitle = "Параметры пространств",
                            ShortName = "Параметры пространств",
                            ReportHint = "Имя, номер, категория помещения, взрывоопасность и этаж",
                            DescriptionLines =
                            [
                                "Что проверяем: заполнены Имя, Номер, ADSK_Категория помещения, ADSK_Категория и группа взрывоопасности по ПУЭ, Этаж.",
                                "Критерий: обязательные параметры заполнены на 100% для пространств."
                            ]
                        }
                    }
                },
                new CheckGroupSpec
                {
                    Title = "8) Системы, классификация и параметры EIR (ТХ)",
                    ReportTitle = "Параметры EIR",
                    Checks = new List<CheckSpec>
                    {
                        new CheckSpec
                        {
                            // Group 8 holds two checks: a fixed set of EIR attributes for the ТХ
                            // section, and a second check whose attribute set is user-selected.
                            Id = "AR-EIR-001",
                            Title = "8.1. Проверка параметров по EIR",
                            ReportTitle = "Проверка параметров по EIR",
                            ShortName = "Параметры по EIR",
                            ReportHint = "Позиция, наименование, марка, код изделия, изготовитель, единица измерения, количество, масса и примечание",
                            DescriptionLines =
                            [
                                "Что: проверяются обязательные атрибуты из EIR-матрицы для раздела ТХ.",
                                "Критерий: обязательные параметры EIR заполнены."
                            ]
                        },
                        new CheckSpec
                        {
                            Id = "AR-EIR-002",
                            Title = "8.2. Пользовательские параметры",
                            ReportTitle = "Пользовательские параметры",
                            ShortName = "Пользовательские параметры",
                            ReportHint = "Проверяет пользовательский набор обязательных атрибутов",
                            DescriptionLines =
                            [
                                "Что: пользовательский набор обязательных параметров.",
                                "Критерий: выбранные параметры заполнены."
                            ]
                        }
                    }
                }
    };

    /// <summary>
    /// Registers the window-level handler for ApplicationCommands.Help and the F1 key that raises
    /// it; both are added to the window's collections, so Help routed from any focused element
    /// inside the window reaches this handler.
    /// </summary>
    private void ConfigureHelpCommand()
    {
        // The lambda adapts the ExecutedRoutedEventHandler signature to OpenHelp, which takes a
        // plain RoutedEventArgs.
        CommandBindings.Add(new CommandBinding(ApplicationCommands.Help, (sender, args) =>
        {
            OpenHelp(sender, args);
            // Marking the command handled stops it from routing any further once the guide has
            // been opened or a message has been shown.
            args.Handled = true;
        }));
        // F1 with no modifier raises the same Help command, so the key and any other source of the
        // command share one path through the binding above.
        InputBindings.Add(new KeyBinding(ApplicationCommands.Help, Key.F1, ModifierKeys.None));
    }

    /// <summary>
    /// Opens the help file returned by GetLocalHelpPath. Neither sender nor args is read, and both
    /// failure paths show an information box that includes the full path, then return without
    /// throwing.
    /// </summary>
    private void OpenHelp(object? sender, RoutedEventArgs args)
    {
        var path = GetLocalHelpPath();
        // Checking for the file first gives a missing guide its own message telling the user to
        // reinstall, instead of falling through to the generic failure below.
        if (!File.Exists(path))
        {
            MessageBox.Show(this, "Файл справки не найден. Переустановите JalleFenManager, чтобы восстановить руководство.\n\n" + path,
                "JalleFenManager · Справка", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            // UseShellExecute = true hands the path to the operating shell, which opens the HTML
            // file with its associated program; without it, Process.Start would try to run the
            // file itself as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (Exception)
        {
            // Any exception from the shell launch ends here, including a file removed after the
            // existence check, and the message gives the path so the user can open it by hand.
            MessageBox.Show(this, "Не удалось открыть справку в браузере. Откройте этот HTML-файл вручную:\n\n" + path,
                "JalleFenManager · Справка", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Builds and returns the root element. DockPanel docks children in the order they are added,
    /// and with LastChildFill the last child takes all remaining space, so the order of the
    /// Children.Add calls below fixes the layout.
    /// </summary>
    private UIElement BuildContent()
    {
        var root = new DockPanel { LastChildFill = true };

        var header = BuildBrandHeader();
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        // The footer is added before the status line, so the footer takes the very bottom edge and
        // the status line docks directly above it.
        var footer = BuildBrandFooter();
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);

        // _status starts with a prompt to load a check set; other members can later replace the
        // text to report progress.
        _status = JalleFenTheme.Label("Загрузите набор проверок, чтобы начать.",
            11, JalleFenTheme.Muted);
        _status.Margin = new Thickness(22, 0, 22, 9);
        // A Polite live setting lets screen readers announce changes to the status text without
        // interrupting what they are currently reading.
        System.Windows.Automation.AutomationProperties.SetLiveSetting(_status, System.Windows.Automation.AutomationLiveSetting.Polite);
        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(_status);

        // main is added to root last, so it fills the area between the header and the status line;
        // its 22-unit side margins match those of the status line.
        var main = new DockPanel { LastChildFill = true };
        main.Margin = new Thickness(22, 0, 22, 12);

        // A WrapPanel lets the discipline buttons flow onto a new row when the window is too
        // narrow to fit all of them on one line.
        _disciplinePanel = new WrapPanel { Margin = new Thickness(0, 14, 0, 0) };
        _disciplinePanel.Children.Add(new TextBlock
        {
            Text = "Дисциплина",
            Foreground = JalleFenTheme.Muted,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 12, 0)
        });
        // codes and names are parallel arrays read with the same index, and the loop is bounded by
        // codes.Length, so names must be at least as long. For example, index 7 produces a button
        // for "TX" labelled "ТХ".
        var codes = new[] { "AR", "KR", "VK", "PT", "OV", "EOM", "SS", "TX" };
        var names = new[] { "АР", "КР", "ВК", "ПТ", "ОВ", "ЭОМ", "СС", "ТХ" };
        for (var index = 0; index < codes.Length; index++)
            _disciplinePanel.Children.Add(CreateDisciplineButton(codes[index], names[index]));

        DockPanel.SetDock(_disciplinePanel, Dock.Top);
        main.Children.Add(_disciplinePanel);

        // _hero docks at the top after the discipline row, so it sits directly below the buttons.
        _hero = BuildHero();
        DockPanel.SetDock(_hero, Dock.Top);
        main.Children.Add(_hero);

        // The workspace grid has no row or column definitions, so both views added to it share its
        // single cell and overlap; only their Visibility decides which one appears.
        var workspace = new Grid();

        // The selection view gives the check list all remaining width (1*) and reserves a fixed
        // 246 device-independent units for the run panel in the second column.
        _selectionView = new Grid();
        _selectionView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _selectionView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(246) });
        _selectionBody = new StackPanel();
        // Disabling horizontal scrolling makes the check list wrap to the column width, and the
        // 8-unit right padding keeps content clear of the vertical scroll bar.
        _selectionScroll = new ScrollViewer
        {
            Content = _selectionBody,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(0, 0, 8, 0)
        };
        // The selection scroll sets no column, so it stays in column 0, beside the run panel
        // placed in column 1 below.
        _selectionView.Children.Add(_selectionScroll);

        var runPanel = BuildRunPanel();
        Grid.SetColumn(runPanel, 1);
        _selectionView.Children.Add(runPanel);
        workspace.Children.Add(_selectionView);

        // _body holds the results content inside _scroll, the second view in the workspace.
        _body = new StackPanel();
        // Starting as Collapsed means the selection view is what shows first. The results view
        // takes no layout space until some other member makes it visible.
        _scroll = new ScrollViewer
        {
            Content = _body,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Padding = new Thickness(0, 0, 8, 0),
            Visibility = Visibility.Collapsed
        };
        workspace.Children.Add(_scroll);

        // The workspace is main's last child, so it fills the space left below the discipline row
        // and the hero.
        main.Children.Add(workspace);
        // Adding main after the header, footer and status line makes it root's fill child.
        root.Children.Add(main);

        return root;
    }
}
