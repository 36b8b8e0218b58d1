using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using BimModelChecker.Core.Checks;
using BimModelChecker.Core.Export;
using BimModelChecker.Core.Profile;
using BimModelChecker.Exports;
using WpfAction = global::System.Action;
using WpfApplication = global::System.Windows.Application;
using WpfBrush = global::System.Windows.Media.Brush;
using WpfCheckBox = global::System.Windows.Controls.CheckBox;
using WpfColor = global::System.Windows.Media.Color;
using WpfColorConverter = global::System.Windows.Media.ColorConverter;
using WpfDragEventArgs = global::System.Windows.DragEventArgs;
using WpfDragDrop = global::System.Windows.DragDrop;
using WpfDataFormats = global::System.Windows.DataFormats;
using WpfDragDropEffects = global::System.Windows.DragDropEffects;
using WpfGrid = global::System.Windows.Controls.Grid;
using WpfListBox = global::System.Windows.Controls.ListBox;
using WpfListBoxItem = global::System.Windows.Controls.ListBoxItem;
using WpfMessageBox = global::System.Windows.MessageBox;
using WpfMessageBoxButton = global::System.Windows.MessageBoxButton;
using WpfMessageBoxImage = global::System.Windows.MessageBoxImage;
using WpfRoutedEventHandler = global::System.Windows.RoutedEventHandler;
using WpfSaveFileDialog = global::Microsoft.Win32.SaveFileDialog;
using WpfOpenFileDialog = global::Microsoft.Win32.OpenFileDialog;
using WpfTextBox = global::System.Windows.Controls.TextBox;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Builds the check catalogue for the architectural (AR) stage. Each call creates a new
        /// list and new spec objects, so a caller can reorder or trim the result without affecting
        /// later calls. Nothing here reads a Revit document, so the catalogue exists before any
        /// model is inspected.
        /// </summary>
        private static IList<CheckGroupSpec> GetArStageSpecs()
        {
            // Groups come back in the order they are added below. Callers receive that order, not
            // one derived from the numeric prefixes inside the Title strings.
            var stage = new List<CheckGroupSpec>();

            // Health group. Title is the text shown in the window, and ReportTitle is the text
            // used in the report. AR-HLT-004 counts all pinned elements against a threshold.
            // AR-HLT-006 checks grids and links on their own, so an unpinned grid is reported
            // there even when the general pinned count is fine.
            stage.Add(new CheckGroupSpec
            {
                Title = "Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-HLT-001", Title = "Предупреждения Revit (Warnings)", ReportTitle = "Предупреждения Revit (Warnings)", ShortName = "Критичные предупреждения", ReportHint = "Предупреждения, влияющие на площади, спецификации и корректность модели", DescriptionLines = new String[] { "Что проверяем: критичные предупреждения, влияющие на площади, спецификации и корректность модели.", "Типовые критичные:", "· Помещение не замкнуто", "· Дублирующиеся элементы", "· Нерасположенные виды", "· Закрепленные элементы" } },
                    new CheckSpec { Id = "AR-HLT-002", Title = "Запрещённые “модели в контексте”", ReportTitle = "Запрещённые “модели в контексте”", ShortName = "Модели в контексте", ReportHint = "Запрещены по BEP или требуют отдельного согласования", DescriptionLines = new String[] { "Что: модели в контексте в архитектуре, особенно двери/окна/витражи/пандусы/лестницы.", "Почему: тяжело сопровождать, часто без параметров EIR, ломает унификацию.", "Критерий: 0 моделей в контексте." } },
                    new CheckSpec { Id = "AR-HLT-003", Title = "Импорты DWG/прочие вставки", ReportTitle = "Импорты DWG/прочие вставки", ShortName = "CAD-импорты в модели", ReportHint = "Вставки DWG/DXF/DGN/SAT/SKP вместо связей", DescriptionLines = new String[] { "Что: CAD-импорты в модели, не ссылки.", "Критерий: допускаются только по регламенту, обычно ссылки на отдельном рабочем наборе." } },
                    new CheckSpec { Id = "AR-HLT-004", Title = "Закреплённые элементы", ReportTitle = "Закреплённые элементы", ShortName = "Закреплённые элементы", ReportHint = "Количество закреплённых элементов в модели", DescriptionLines = new String[] { "Что: подсчитываем элементы с включённым закреплением.", "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new CheckSpec { Id = "AR-HLT-005", Title = "Виды не на листах", ReportTitle = "Виды не на листах", ShortName = "Виды не на листах", ReportHint = "Количество видов, которые не размещены на листах", DescriptionLines = new String[] { "Что: подсчитываем рабочие виды, которые не размещены на листах.", "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new CheckSpec { Id = "AR-HLT-006", Title = "Оси и связи закреплены", ReportTitle = "Оси и связи закреплены", ShortName = "Незакреплённые оси и связи", ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены", DescriptionLines = new String[] { "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.", "Критерий: 0 незакреплённых осей и связей." } }
                }
            });

            // Levels and location. AR-LVL-002 judges a level by its name, and its description
            // lists the name patterns it treats as auxiliary. No distance threshold for AR-LOC-001
            // is set here; its description says the limit comes from the regulation.
            stage.Add(new CheckGroupSpec
            {
                Title = "Уровни, координаты и расположение",
                ReportTitle = "Уровни, координаты и расположение",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-LVL-001", Title = "Все архитектурные элементы имеют корректный уровень", ReportTitle = "Корректный уровень", ShortName = "Заполненность параметра уровня", ReportHint = "Элементы должны иметь корректную привязку к уровню", DescriptionLines = new String[] { "Категории: стены, перекрытия, кровля, лестницы/пандусы, двери/окна, перегородки/отделка.", "Что проверяем:", "· Уровень не пустой", "· элементы не висят без привязки", "· элементы не расположены на вспомогательном уровне" } },
                    new CheckSpec { Id = "AR-LVL-002", Title = "Элементы не размещены на вспомогательных уровнях", ReportTitle = "Вспомогательные уровни", ShortName = "Элементы на вспомогательных уровнях", ReportHint = "Уровень не должен быть временным, рабочим, aux, temp, ref или копией", DescriptionLines = new String[] { "Что проверяем: имя уровня не похоже на временный, рабочий, aux, temp, ref или копию.", "Критерий: нет элементов на вспомогательных уровнях." } },
                    new CheckSpec { Id = "AR-LOC-001", Title = "2.2. Элементы “вне здания” / на удалении", ReportTitle = "Элементы “вне здания” / на удалении", ShortName = "Элементы вне допустимой зоны", ReportHint = "Случайные элементы далеко от здания ломают границы модели, сводку и экспорт", DescriptionLines = new String[] { "Что: случайные элементы далеко от здания, которые ломают границы модели, сводку и экспорт.", "Как контролировать:", "· Model Checker, если правило есть", "· вручную: 3D вид -> Zoom to Fit, если модель улетает — значит есть мусор", "Критерий: нет элементов на удалении. Порог задаётся регламентом." } }
                }
            });

            // Rooms. ShortName names what is counted as a finding ("rooms with area 0"), not the
            // passing condition. Most entries follow the same pattern, for example "Mirrored
            // doors/windows".
            stage.Add(new CheckGroupSpec
            {
                Title = "3) Помещения (Rooms)",
                ReportTitle = "Помещения",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-ROM-002", Title = "3.1. Помещения замкнуты", ReportTitle = "Помещения замкнуты", ShortName = "Помещения с площадью 0", ReportHint = "Помещение должно иметь корректные границы и площадь больше 0", DescriptionLines = new String[] { "Что: помещение имеет корректные границы, стены или разделители.", "Как ловим:", "· Warnings: помещение не замкнуто", "· наличие площади = 0", "Критерии: площадь помещения > 0; нет незамкнутых помещений." } },
                    new CheckSpec { Id = "AR-ROM-003", Title = "3.2. Помещения на корректном уровне", ReportTitle = "Уровень помещений", ShortName = "Помещения без корректного уровня", ReportHint = "Уровень помещения должен соответствовать этажу", DescriptionLines = new String[] { "Что: уровень помещения соответствует этажу.", "Критерий: нет помещений с неправильным Level и нет помещений на уровне <Нет>." } }
                }
            });

            // AR-DOW-PLACEMENT is not a rule id. Its RuleIds lists the two rules it stands for
            // (AR-DOW-006 and AR-DOW-007), and its Id matches neither of them. Entries without
            // RuleIds carry their single rule in Id.
            stage.Add(new CheckGroupSpec
            {
                Title = "4) Двери и окна",
                ReportTitle = "Двери и окна",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-DOW-005", Title = "4.1. Двери/окна не отзеркалены", ReportTitle = "Отзеркаливание дверей и окон", ShortName = "Отзеркаленные двери/окна", ReportHint = "Проверяет системное свойство Mirrored: двери и окна не должны быть отзеркалены", DescriptionLines = new String[] { "Что проверяем:", "· двери и окна не должны быть отзеркалены средствами Mirror/Flip, если это нарушает стандарт семейств", "· отзеркаливание может ломать маркировку, сторону открывания, условные обозначения и спецификации", "Критерий: свойство Mirrored = False у всех дверей и окон." } },
                    new CheckSpec { Id = "AR-DOW-PLACEMENT", RuleIds = new String[] { "AR-DOW-006", "AR-DOW-007" }, Title = "4.2. Двери/окна корректно размещены", ReportTitle = "Размещение дверей и окон", ShortName = "Хост и помещения дверей/окон", ReportHint = "Хост нужен для корректной связи со стеной/витражом, помещения - для ведомостей, направлений и связей Из помещения / В помещение", DescriptionLines = new String[] { "Что проверяем:", "· двери/окна имеют корректный хост: стена или витраж по стандарту", "· по возможности Из помещения / В помещение заполнены для внутренних дверей", "Зачем нужен хост: без хоста дверь/окно может потерять связь со стеной, некорректно прорезать проём, исчезать из логики стены и давать ошибки в координации.", "Зачем нужны помещения: FromRoom/ToRoom используются для ведомостей дверей, направления открывания, принадлежности к помещению и проверки внутренних/наружных дверей.", "Критерий: нет дверей/окон без хоста; нет потерянных дверей." } }
                }
            });

            // AR-GEO-WALLS and AR-GEO-STAIRS each combine two rules through RuleIds, while
            // AR-GEO-002 is a single rule. The entries are listed in the order shown, which does
            // not follow the numbering in their titles.
            stage.Add(new CheckGroupSpec
            {
                Title = "5) АР-геометрия",
                ReportTitle = "АР-геометрия",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-GEO-002", Title = "5.2. Дубли стен/перекрытий/кровли", ReportTitle = "Дубли и наложения", ShortName = "Дубли и наложения стен/перекрытий/кровли", ReportHint = "Наложения и дубли дают ошибки площадей, объёмов и спецификаций", DescriptionLines = new String[] { "Что: наложения и дубли дают ошибки площадей/объёмов.", "Как ловим:", "· Warnings, частично", "· визуально на обязательных видах контроля", "Критерий: дублей нет." } },
                    new CheckSpec { Id = "AR-GEO-WALLS", RuleIds = new String[] { "AR-GEO-003", "AR-GEO-004" }, Title = "5.1. Стены/перегородки", ReportTitle = "Стены и перегородки", ShortName = "Привязки стен и перегородок", ReportHint = "Стены должны быть разделены по этажам, иметь корректные основание и верх", DescriptionLines = new String[] { "Что: стены/перегородки разделены по этажам.", "Проверяем корректные привязки Основание/Верх.", "Проверяем, что Привязать к верху отключено там, где это запрещено правилами разделения.", "Как ловим: значение параметров геометрии семейства.", "Критерий: привязка корректна." } },
                    new CheckSpec { Id = "AR-GEO-STAIRS", RuleIds = new String[] { "AR-GEO-005", "AR-GEO-006" }, Title = "5.2. Лестницы/пандусы", ReportTitle = "Лестницы и пандусы", ShortName = "Лестницы и пандусы", ReportHint = "Лестницы и пандусы должны быть привязаны к уровням, не сломаны, с заполненными маркой и типом", DescriptionLines = new String[] { "Что проверяем:", "· лестницы привязаны к уровням", "· нет сломанных лестниц", "· параметры заполнены: марка, тип, уровень", "Критерий: лестницы и пандусы корректны, без критичных предупреждений." } }
                }
            });

            // EIR parameters. AR-EIR-001 checks attributes from the corporate EIR matrix, mapped
            // to model parameters through the mapping JSON. AR-EIR-002 checks a user-chosen
            // attribute set kept in a separate JSON. The same two Ids also appear in the
            // structural stage.
            stage.Add(new CheckGroupSpec
            {
                Title = "6) Параметры EIR",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-EIR-001", Title = "6.1. Проверка параметров по EIR", ReportTitle = "Проверка параметров по EIR", ShortName = "Параметры по EIR", ReportHint = "Проверяет обязательные атрибуты из корпоративной EIR-матрицы и маппинг на реальные параметры Revit", DescriptionLines = new String[] { "Что: для каждой категории проверяются обязательные атрибуты из корпоративной EIR-матрицы.", "Как: атрибут из EIR сопоставляется с реальным параметром модели через корпоративный mapping JSON.", "Критерий: все обязательные параметры EIR заполнены у элементов выбранных категорий." } },
                    new CheckSpec { Id = "AR-EIR-002", Title = "6.2. Пользовательские параметры", ReportTitle = "Пользовательские параметры", ShortName = "Пользовательские параметры", ReportHint = "Проверяет пользовательский набор обязательных атрибутов, сохранённый отдельным JSON", DescriptionLines = new String[] { "Что: для каждой категории проверяются пользовательские обязательные атрибуты.", "Как: атрибут из EIR сопоставляется с реальным параметром модели через корпоративный mapping JSON.", "Критерий: все выбранные пользовательские параметры заполнены у элементов выбранных категорий." } }
                }
            });

            // The declared type is IList, but the object is a List, so the caller gets a list it
            // can change.
            return stage;
        }

        /// <summary>
        /// Builds the check catalogue for the structural (KR) stage. It has the same shape as the
        /// AR catalogue, and each call again creates new objects that share nothing with the AR
        /// catalogue.
        /// </summary>
        private static IList<CheckGroupSpec> GetKrStageSpecs()
        {
            // As in the AR stage, list order is the order the groups are returned.
            var stage = new List<CheckGroupSpec>();

            // The structural health block matches the AR one, with KR- Ids. Its descriptions refer
            // to volumes and geometry joins rather than room areas. KR-HLT-004 and KR-HLT-006
            // split pinned elements the same way AR-HLT-004 and AR-HLT-006 do.
            stage.Add(new CheckGroupSpec
            {
                Title = "1) Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "KR-HLT-001", Title = "Предупреждения Revit (Warnings)", ReportTitle = "Предупреждения Revit (Warnings)", ShortName = "Критичные предупреждения", ReportHint = "Предупреждения, влияющие на спецификации, объёмы и корректность модели", DescriptionLines = new String[] { "Что проверяем: критичные предупреждения, влияющие на спецификации, объёмы и корректность модели.", "Типовые критичные: наложения, дубли, некорректные соединения геометрии." } },
                    new CheckSpec { Id = "KR-HLT-002", Title = "Модели в контексте КР", ReportTitle = "Модели в контексте КР", ShortName = "Модели в контексте", ReportHint = "Конструктивные элементы не должны моделироваться in-place без согласования", DescriptionLines = new String[] { "Что: модели в контексте в конструктивных категориях.", "Критерий: 0 моделей в контексте, если иное не согласовано." } },
                    new CheckSpec { Id = "KR-HLT-003", Title = "Импорты DWG/прочие вставки", ReportTitle = "Импорты DWG/прочие вставки", ShortName = "CAD-импорты в модели", ReportHint = "Вставки DWG/DXF/DGN/SAT/SKP вместо связей", DescriptionLines = new String[] { "Что: CAD-импорты в модели, не ссылки.", "Критерий: допускаются только по регламенту." } },
                    new CheckSpec { Id = "KR-HLT-004", Title = "Закреплённые элементы", ReportTitle = "Закреплённые элементы", ShortName = "Закреплённые элементы", ReportHint = "Количество закреплённых элементов в модели", DescriptionLines = new String[] { "Что: подсчитываем элементы с включённым закреплением.", "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new CheckSpec { Id = "KR-HLT-005", Title = "Виды не на листах", ReportTitle = "Виды не на листах", ShortName = "Виды не на листах", ReportHint = "Количество видов, которые не размещены на листах", DescriptionLines = new String[] { "Что: подсчитываем рабочие виды, которые не размещены на листах.", "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new CheckSpec { Id = "KR-HLT-006", Title = "Оси и связи закреплены", ReportTitle = "Оси и связи закреплены", ShortName = "Незакреплённые оси и связи", ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены", DescriptionLines = new String[] { "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.", "Критерий: 0 незакреплённых осей и связей." } }
                }
            });

            // Structural levels. KR-LVL-001 covers columns, beams, foundations, slabs, walls and
            // stairs/ramps, not the architectural category set. KR-LVL-002 uses the same
            // name-based auxiliary-level description as AR-LVL-002.
            stage.Add(new CheckGroupSpec
            {
                Title = "2) Уровни, координаты и расположение",
                ReportTitle = "Уровни, координаты и расположение",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "KR-LVL-001", Title = "Конструктивные элементы имеют корректный уровень", ReportTitle = "Корректный уровень", ShortName = "Заполненность параметра уровня", ReportHint = "Конструктивные элементы должны иметь корректную привязку к уровню", DescriptionLines = new String[] { "Категории: колонны, балки, фундаменты, плиты, стены, лестницы/пандусы.", "Критерий: уровень не пустой и элемент не висит без привязки." } },
                    new CheckSpec { Id = "KR-LVL-002", Title = "Элементы не размещены на вспомогательных уровнях", ReportTitle = "Вспомогательные уровни", ShortName = "Элементы на вспомогательных уровнях", ReportHint = "Уровень не должен быть временным, рабочим, aux, temp, ref или копией", DescriptionLines = new String[] { "Что проверяем: имя уровня не похоже на временный, рабочий, aux, temp, ref или копию.", "Критерий: нет элементов на вспомогательных уровнях." } },
                    new CheckSpec { Id = "KR-LOC-001", Title = "Элементы “вне здания” / на удалении", ReportTitle = "Элементы “вне здания” / на удалении", ShortName = "Элементы вне допустимой зоны", ReportHint = "Случайные элементы далеко от здания ломают границы модели, сводку и экспорт", DescriptionLines = new String[] { "Что: случайные элементы далеко от здания.", "Критерий: нет элементов на удалении. Порог задаётся регламентом." } }
                }
            });

            // Materials group, present only in the structural stage. The KR-MAT-002 description
            // states that the check is semi-automatic and depends on a corporate library of
            // allowed types.
            stage.Add(new CheckGroupSpec
            {
                Title = "3) Материалы и слои (монолит/ЖБ)",
                ReportTitle = "Материалы и слои",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "KR-MAT-001", Title = "3.1. Материалы назначены у несущих элементов", ReportTitle = "Материалы несущих элементов", ShortName = "Материалы несущих элементов", ReportHint = "Материалы влияют на спецификации, ведомости объёмов, классификацию и аналитику", DescriptionLines = new String[] { "Что проверяем:", "· у колонн/балок/фундаментов назначен конструктивный материал", "· у плит/стен есть материалы в слоях или типе", "Критерий: материал назначен." } },
                    new CheckSpec { Id = "KR-MAT-002", Title = "3.2. Конструкции соответствуют библиотеке типов", ReportTitle = "Библиотека типов конструкций", ShortName = "Соответствие библиотеке типов", ReportHint = "Новые типы плит/стен должны быть согласованы, иначе возможны расхождения в сметах и ПТО", DescriptionLines = new String[] { "Практическое правило: не рисовать новый тип плиты или стены без согласования.", "Критерий: типы конструкций соответствуют библиотеке типов.", "Пока проверка полуавтоматическая: нужна корпоративная библиотека допустимых типов." } }
                }
            });

            // These entries keep the AR-prefixed Ids AR-EIR-001 and AR-EIR-002, the same keys as
            // in the AR stage. Only the title numbering (4.x here, 6.x there) and the shorter
            // descriptions differ. Both stages stay in step by Id only if the two places are
            // changed together.
            stage.Add(new CheckGroupSpec
            {
                Title = "4) Параметры EIR",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-EIR-001", Title = "4.1. Проверка параметров по EIR", ReportTitle = "Проверка параметров по EIR", ShortName = "Параметры по EIR", ReportHint = "Проверяет обязательные атрибуты из корпоративной EIR-матрицы и маппинг на реальные параметры Revit", DescriptionLines = new String[] { "Что: для каждой категории проверяются обязательные атрибуты из корпоративной EIR-матрицы.", "Критерий: все обязательные параметры EIR заполнены у элементов выбранных категорий." } },
                    new CheckSpec { Id = "AR-EIR-002", Title = "4.2. Пользовательские параметры", ReportTitle = "Пользовательские параметры", ShortName = "Пользовательские параметры", ReportHint = "Проверяет пользовательский набор обязательных атрибутов, сохранённый отдельным JSON", DescriptionLines = new String[] { "Что: для каждой категории проверяются пользовательские обязательные атрибуты.", "Критерий: все выбранные пользовательские параметры заполнены." } }
                }
            });

            // Returns a new list on every call, the same as the AR stage.
            return stage;
        }
    }
}
