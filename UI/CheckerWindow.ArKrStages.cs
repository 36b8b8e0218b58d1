/*
 * Builds the catalogue of model checks that the checker window shows for a chosen discipline, and
 * reads loosely typed values out of string-keyed dictionaries. GetRawStageSpecs reads the window's
 * _selectedDiscipline field and hands back the list from the matching builder. It falls back to
 * the AR catalogue when the code matches none of the known ones. The AR and KR builders are static
 * and build new lists and spec objects on every call, so a caller can reorder or edit what it gets
 * back without changing the next call's result. Each CheckGroupSpec has a group title, a shorter
 * report title and an ordered list of CheckSpec entries. Each entry pairs an Id with display texts
 * and Russian description lines.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Microsoft.Win32;

namespace BimModelChecker.UI
{
    public partial class CheckerWindow : Window
    {
        /// <summary>
        /// Returns the raw object stored under key. It returns null in three cases: the dictionary
        /// is null, the key is absent, or the stored value is itself null. A caller cannot tell
        /// these cases apart from the result. A null key on a non-null dictionary makes TryGetValue
        /// throw ArgumentNullException.
        /// </summary>
        private static object GetDictionaryObject(Dictionary<string, object> source, string key)
        {
            object value;
            // The null test must come first: the short-circuit || keeps TryGetValue from being
            // called on a null dictionary.
            if (source == null || !source.TryGetValue(key, out value)) return null;
            return value;
        }

        /// <summary>
        /// Gives callers a string they never have to null-check. A missing key, a null dictionary
        /// or a stored null all become string.Empty. Any other value goes through its own ToString,
        /// so a boxed int 5 becomes "5". A double uses the current culture, so 1.5 can come out as
        /// "1,5" under a Russian locale.
        /// </summary>
        private static string GetDictionaryValue(Dictionary<string, object> source, string key)
        {
            // Goes through GetDictionaryObject so that the null-dictionary and missing-key rules
            // stay in one place.
            object value = GetDictionaryObject(source, key);
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Chooses the check catalogue for the current discipline. The result is a list of groups
        /// in display order, each holding its checks in order.
        /// </summary>
        private IList<CheckGroupSpec> GetRawStageSpecs()
        {
            // Comparisons are ordinal and case-insensitive, so "kr", "Kr" and "KR" all select the
            // KR catalogue. The static string.Equals returns false for a null field instead of
            // throwing, so a null discipline falls through every test.
            if (string.Equals(_selectedDiscipline, "KR", StringComparison.OrdinalIgnoreCase)) return GetKrStageSpecs();
            if (string.Equals(_selectedDiscipline, "VK", StringComparison.OrdinalIgnoreCase)) return GetVkStageSpecs();
            if (string.Equals(_selectedDiscipline, "PT", StringComparison.OrdinalIgnoreCase)) return GetPtStageSpecs();
            if (string.Equals(_selectedDiscipline, "OV", StringComparison.OrdinalIgnoreCase)) return GetOvStageSpecs();
            if (string.Equals(_selectedDiscipline, "EOM", StringComparison.OrdinalIgnoreCase)) return GetEomStageSpecs();
            if (string.Equals(_selectedDiscipline, "TX", StringComparison.OrdinalIgnoreCase)) return GetTxStageSpecs();
            if (string.Equals(_selectedDiscipline, "SS", StringComparison.OrdinalIgnoreCase)) return GetSsStageSpecs();
            // Any discipline not matched above, including null, an empty string or an unknown
            // code, gets the AR catalogue. AR is therefore the default view.
            return GetArStageSpecs();
        }

        /// <summary>
        /// Builds the architectural catalogue in six groups: model health, levels and location,
        /// rooms, doors and windows, geometry, and EIR parameters. Most entries use a
        /// discipline-area-number Id such as AR-HLT-001. Entries that cover several numbered rules
        /// instead carry a descriptive Id, and their numbered rule IDs go in RuleIds.
        /// </summary>
        private static IList<CheckGroupSpec> GetArStageSpecs()
        {
            var groups = new List<CheckGroupSpec>();
            // The health group has six checks, AR-HLT-001 to AR-HLT-006. They cover critical Revit
            // warnings, in-place models, CAD imports inserted rather than linked, pinned elements,
            // views not placed on sheets, and unpinned grids and links. Title and ReportTitle are
            // identical in every entry here, while ShortName gives a shorter label.
            groups.Add(new CheckGroupSpec
            {
                Title = "Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-HLT-001", Title = "Предупреждения Revit (Warnings)", ReportTitle = "Предупреждения Revit (Warnings)", ShortName = "Критичные предупреждения", ReportHint = "Предупреждения, влияющие на площади, спецификации и корректность модели", DescriptionLines = new[]
                    {
                        "Что проверяем: критичные предупреждения, влияющие на площади, спецификации и корректность модели.",
                        "Типовые критичные:",
                        "· Помещение не замкнуто",
                        "· Дублирующиеся элементы",
                        "· Нерасположенные виды",
                        "· Закрепленные элементы"
                    } },
                    new CheckSpec { Id = "AR-HLT-002", Title = "Запрещённые “модели в контексте”", ReportTitle = "Запрещённые “модели в контексте”", ShortName = "Модели в контексте", ReportHint = "Запрещены по BEP или требуют отдельного согласования", DescriptionLines = new[]
                    {
                        "Что: модели в контексте в архитектуре, особенно двери/окна/витражи/пандусы/лестницы.",
                        "Почему: тяжело сопровождать, часто без параметров EIR, ломает унификацию.",
                        "Критерий: 0 моделей в контексте."
                    } },
                    new CheckSpec { Id = "AR-HLT-003", Title = "Импорты DWG/прочие вставки", ReportTitle = "Импорты DWG/прочие вставки", ShortName = "CAD-импорты в модели", ReportHint = "Вставки DWG/DXF/DGN/SAT/SKP вместо связей", DescriptionLines = new[]
                    {
                        "Что: CAD-импорты в модели, не ссылки.",
                        "Критерий: допускаются только по регламенту, обычно ссылки на отдельном рабочем наборе."
                    } },
                    new CheckSpec { Id = "AR-HLT-004", Title = "Закреплённые элементы", ReportTitle = "Закреплённые элементы", ShortName = "Закреплённые элементы", ReportHint = "Количество закреплённых элементов в модели", DescriptionLines = new[]
                    {
                        "Что: подсчитываем элементы с включённым закреплением.",
                        "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                    } },
                    new CheckSpec { Id = "AR-HLT-005", Title = "Виды не на листах", ReportTitle = "Виды не на листах", ShortName = "Виды не на листах", ReportHint = "Количество видов, которые не размещены на листах", DescriptionLines = new[]
                    {
                        "Что: подсчитываем рабочие виды, которые не размещены на листах.",
                        "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                    } },
                    new CheckSpec { Id = "AR-HLT-006", Title = "Оси и связи закреплены", ReportTitle = "Оси и связи закреплены", ShortName = "Незакреплённые оси и связи", ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены", DescriptionLines = new[]
                    {
                        "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.",
                        "Критерий: 0 незакреплённых осей и связей."
                    } }
                }
            });

            // The levels and location group holds three checks. AR-LVL-001 requires a filled-in,
            // valid level on the listed architectural categories. AR-LVL-002 flags elements on
            // levels whose names look temporary, working, aux, temp, ref or copied. AR-LOC-001
            // flags stray elements far from the building, with the distance threshold left to the
            // project rules.
            groups.Add(new CheckGroupSpec
            {
                Title = "Уровни, координаты и расположение",
                ReportTitle = "Уровни, координаты и расположение",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-LVL-001", Title = "Все архитектурные элементы имеют корректный уровень", ReportTitle = "Корректный уровень", ShortName = "Заполненность параметра уровня", ReportHint = "Элементы должны иметь корректную привязку к уровню", DescriptionLines = new[]
                    {
                        "Категории: стены, перекрытия, кровля, лестницы/пандусы, двери/окна, перегородки/отделка.",
                        "Что проверяем:",
                        "· Уровень не пустой",
                        "· элементы не висят без привязки",
                        "· элементы не расположены на вспомогательном уровне"
                    } },
                    new CheckSpec { Id = "AR-LVL-002", Title = "Элементы не размещены на вспомогательных уровнях", ReportTitle = "Вспомогательные уровни", ShortName = "Элементы на вспомогательных уровнях", ReportHint = "Уровень не должен быть временным, рабочим, aux, temp, ref или копией", DescriptionLines = new[]
                    {
                        "Что проверяем: имя уровня не похоже на временный, рабочий, aux, temp, ref или копию.",
                        "Критерий: нет элементов на вспомогательных уровнях."
                    } },
                    new CheckSpec { Id = "AR-LOC-001", Title = "2.2. Элементы “вне здания” / на удалении", ReportTitle = "Элементы “вне здания” / на удалении", ShortName = "Элементы вне допустимой зоны", ReportHint = "Случайные элементы далеко от здания ломают границы модели, сводку и экспорт", DescriptionLines = new[]
                    {
                        "Что: случайные элементы далеко от здания, которые ломают границы модели, сводку и экспорт.",
                        "Как контролировать:",
                        "· Model Checker, если правило есть",
                        "· вручную: 3D вид -> Zoom to Fit, если модель улетает — значит есть мусор",
                        "Критерий: нет элементов на удалении. Порог задаётся регламентом."
                    } }
                }
            });

            // The rooms group holds two checks. AR-ROM-002 treats a room as unclosed when Revit
            // warns about it or its area is 0, which is why its ShortName speaks of zero-area
            // rooms. AR-ROM-003 requires each room to sit on the correct level and not on the
            // "<Нет>" (none) level.
            groups.Add(new CheckGroupSpec
            {
                Title = "3) Помещения (Rooms)",
                ReportTitle = "Помещения",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-ROM-002", Title = "3.1. Помещения замкнуты", ReportTitle = "Помещения замкнуты", ShortName = "Помещения с площадью 0", ReportHint = "Помещение должно иметь корректные границы и площадь больше 0", DescriptionLines = new[]
                    {
                        "Что: помещение имеет корректные границы, стены или разделители.",
                        "Как ловим:",
                        "· Warnings: помещение не замкнуто",
                        "· наличие площади = 0",
                        "Критерии: площадь помещения > 0; нет незамкнутых помещений."
                    } },
                    new CheckSpec { Id = "AR-ROM-003", Title = "3.2. Помещения на корректном уровне", ReportTitle = "Уровень помещений", ShortName = "Помещения без корректного уровня", ReportHint = "Уровень помещения должен соответствовать этажу", DescriptionLines = new[]
                    {
                        "Что: уровень помещения соответствует этажу.",
                        "Критерий: нет помещений с неправильным Level и нет помещений на уровне <Нет>."
                    } }
                }
            });

            // The doors and windows group holds two entries. AR-DOW-005 passes only when the
            // Mirrored property is False on every door and window. AR-DOW-PLACEMENT bundles rules
            // AR-DOW-006 and AR-DOW-007 through RuleIds. Together they require a host wall or
            // curtain wall and, for interior doors, filled From Room / To Room values.
            groups.Add(new CheckGroupSpec
            {
                Title = "4) Двери и окна",
                ReportTitle = "Двери и окна",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-DOW-005", Title = "4.1. Двери/окна не отзеркалены", ReportTitle = "Отзеркаливание дверей и окон", ShortName = "Отзеркаленные двери/окна", ReportHint = "Проверяет системное свойство Mirrored: двери и окна не должны быть отзеркалены", DescriptionLines = new[]
                    {
                        "Что проверяем:",
                        "· двери и окна не должны быть отзеркалены средствами Mirror/Flip, если это нарушает стандарт семейств",
                        "· отзеркаливание может ломать маркировку, сторону открывания, условные обозначения и спецификации",
                        "Критерий: свойство Mirrored = False у всех дверей и окон."
                    } },
                    new CheckSpec { Id = "AR-DOW-PLACEMENT", RuleIds = new[] { "AR-DOW-006", "AR-DOW-007" }, Title = "4.2. Двери/окна корректно размещены", ReportTitle = "Размещение дверей и окон", ShortName = "Хост и помещения дверей/окон", ReportHint = "Хост нужен для корректной связи со стеной/витражом, помещения - для ведомостей, направлений и связей Из помещения / В помещение", DescriptionLines = new[]
                    {
                        "Что проверяем:",
                        "· двери/окна имеют корректный хост: стена или витраж по стандарту",
                        "· по возможности Из помещения / В помещение заполнены для внутренних дверей",
                        "Зачем нужен хост: без хоста дверь/окно может потерять связь со стеной, некорректно прорезать проём, исчезать из логики стены и давать ошибки в координации.",
                        "Зачем нужны помещения: FromRoom/ToRoom используются для ведомостей дверей, направления открывания, принадлежности к помещению и проверки внутренних/наружных дверей.",
                        "Критерий: нет дверей/окон без хоста; нет потерянных дверей."
                    } }
                }
            });

            // The geometry group holds three entries. AR-GEO-002 looks for duplicated or
            // overlapping walls, floors and roofs. AR-GEO-WALLS bundles AR-GEO-003 and AR-GEO-004
            // for per-storey splitting and base/top constraints of walls. AR-GEO-STAIRS bundles
            // AR-GEO-005 and AR-GEO-006 for level binding and filled mark, type and level on
            // stairs and ramps.
            groups.Add(new CheckGroupSpec
            {
                Title = "5) АР-геометрия",
                ReportTitle = "АР-геометрия",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-GEO-002", Title = "5.2. Дубли стен/перекрытий/кровли", ReportTitle = "Дубли и наложения", ShortName = "Дубли и наложения стен/перекрытий/кровли", ReportHint = "Наложения и дубли дают ошибки площадей, объёмов и спецификаций", DescriptionLines = new[]
                    {
                        "Что: наложения и дубли дают ошибки площадей/объёмов.",
                        "Как ловим:",
                        "· Warnings, частично",
                        "· визуально на обязательных видах контроля",
                        "Критерий: дублей нет."
                    } },
                    new CheckSpec { Id = "AR-GEO-WALLS", RuleIds = new[] { "AR-GEO-003", "AR-GEO-004" }, Title = "5.1. Стены/перегородки", ReportTitle = "Стены и перегородки", ShortName = "Привязки стен и перегородок", ReportHint = "Стены должны быть разделены по этажам, иметь корректные основание и верх", DescriptionLines = new[]
                    {
                        "Что: стены/перегородки разделены по этажам.",
                        "Проверяем корректные привязки Основание/Верх.",
                        "Проверяем, что Привязать к верху отключено там, где это запрещено правилами разделения.",
                        "Как ловим: значение параметров геометрии семейства.",
                        "Критерий: привязка корректна."
                    } },
                    new CheckSpec { Id = "AR-GEO-STAIRS", RuleIds = new[] { "AR-GEO-005", "AR-GEO-006" }, Title = "5.2. Лестницы/пандусы", ReportTitle = "Лестницы и пандусы", ShortName = "Лестницы и пандусы", ReportHint = "Лестницы и пандусы должны быть привязаны к уровням, не сломаны, с заполненными маркой и типом", DescriptionLines = new[]
                    {
                        "Что проверяем:",
                        "· лестницы привязаны к уровням",
                        "· нет сломанных лестниц",
                        "· параметры заполнены: марка, тип, уровень",
                        "Критерий: лестницы и пандусы корректны, без критичных предупреждений."
                    } }
                }
            });

            // The EIR group splits required parameters into two sources. AR-EIR-001 uses the
            // corporate EIR matrix, and AR-EIR-002 uses a user-defined set saved as a separate
            // JSON. Both descriptions say that each attribute is matched to a real Revit parameter
            // through the corporate mapping JSON.
            groups.Add(new CheckGroupSpec
            {
                Title = "6) Параметры EIR",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-EIR-001", Title = "6.1. Проверка параметров по EIR", ReportTitle = "Проверка параметров по EIR", ShortName = "Параметры по EIR", ReportHint = "Проверяет обязательные атрибуты из корпоративной EIR-матрицы и маппинг на реальные параметры Revit", DescriptionLines = new[]
                    {
                        "Что: для каждой категории проверяются обязательные атрибуты из корпоративной EIR-матрицы.",
                        "Как: атрибут из EIR сопоставляется с реальным параметром модели через корпоративный mapping JSON.",
                        "Критерий: все обязательные параметры EIR заполнены у элементов выбранных категорий."
                    } },
                    new CheckSpec { Id = "AR-EIR-002", Title = "6.2. Пользовательские параметры", ReportTitle = "Пользовательские параметры", ShortName = "Пользовательские параметры", ReportHint = "Проверяет пользовательский набор обязательных атрибутов, сохранённый отдельным JSON", DescriptionLines = new[]
                    {
                        "Что: для каждой категории проверяются пользовательские обязательные атрибуты.",
                        "Как: атрибут из EIR сопоставляется с реальным параметром модели через корпоративный mapping JSON.",
                        "Критерий: все выбранные пользовательские параметры заполнены у элементов выбранных категорий."
                    } }
                }
            });

            // The groups come back in the order they were added, and List keeps insertion order.
            // That order is the display and report order.
            return groups;
        }

        /// <summary>
        /// Builds the structural catalogue in four groups: model health, levels and location,
        /// materials and layers, and EIR parameters. The health and level checks mirror the AR ones
        /// under KR-prefixed IDs, with descriptions reworded for structural categories.
        /// </summary>
        private static IList<CheckGroupSpec> GetKrStageSpecs()
        {
            var groups = new List<CheckGroupSpec>();
            // KR-HLT-001 to KR-HLT-006 parallel AR-HLT-001 to AR-HLT-006 one for one. KR-HLT-004
            // and KR-HLT-005 use the same rule: a count above the configured threshold gives the
            // attention status.
            groups.Add(new CheckGroupSpec
            {
                Title = "1) Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "KR-HLT-001", Title = "Предупреждения Revit (Warnings)", ReportTitle = "Предупреждения Revit (Warnings)", ShortName = "Критичные предупреждения", ReportHint = "Предупреждения, влияющие на спецификации, объёмы и корректность модели", DescriptionLines = new[]
                    {
                        "Что проверяем: критичные предупреждения, влияющие на спецификации, объёмы и корректность модели.",
                        "Типовые критичные: наложения, дубли, некорректные соединения геометрии."
                    } },
                    new CheckSpec { Id = "KR-HLT-002", Title = "Модели в контексте КР", ReportTitle = "Модели в контексте КР", ShortName = "Модели в контексте", ReportHint = "Конструктивные элементы не должны моделироваться in-place без согласования", DescriptionLines = new[]
                    {
                        "Что: модели в контексте в конструктивных категориях.",
                        "Критерий: 0 моделей в контексте, если иное не согласовано."
                    } },
                    new CheckSpec { Id = "KR-HLT-003", Title = "Импорты DWG/прочие вставки", ReportTitle = "Импорты DWG/прочие вставки", ShortName = "CAD-импорты в модели", ReportHint = "Вставки DWG/DXF/DGN/SAT/SKP вместо связей", DescriptionLines = new[]
                    {
                        "Что: CAD-импорты в модели, не ссылки.",
                        "Критерий: допускаются только по регламенту."
                    } },
                    new CheckSpec { Id = "KR-HLT-004", Title = "Закреплённые элементы", ReportTitle = "Закреплённые элементы", ShortName = "Закреплённые элементы", ReportHint = "Количество закреплённых элементов в модели", DescriptionLines = new[]
                    {
                        "Что: подсчитываем элементы с включённым закреплением.",
                        "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                    } },
                    new CheckSpec { Id = "KR-HLT-005", Title = "Виды не на листах", ReportTitle = "Виды не на листах", ShortName = "Виды не на листах", ReportHint = "Количество видов, которые не размещены на листах", DescriptionLines = new[]
                    {
                        "Что: подсчитываем рабочие виды, которые не размещены на листах.",
                        "Критерий: если количество выше настроенного порога, показываем статус Внимание."
                    } },
                    new CheckSpec { Id = "KR-HLT-006", Title = "Оси и связи закреплены", ReportTitle = "Оси и связи закреплены", ShortName = "Незакреплённые оси и связи", ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены", DescriptionLines = new[]
                    {
                        "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.",
                        "Критерий: 0 незакреплённых осей и связей."
                    } }
                }
            });

            // KR-LVL-001 lists columns, beams, foundations, slabs, walls and stairs/ramps as the
            // categories that need a level. KR-LVL-002 and KR-LOC-001 use the same criteria as
            // their AR counterparts.
            groups.Add(new CheckGroupSpec
            {
                Title = "2) Уровни, координаты и расположение",
                ReportTitle = "Уровни, координаты и расположение",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "KR-LVL-001", Title = "Конструктивные элементы имеют корректный уровень", ReportTitle = "Корректный уровень", ShortName = "Заполненность параметра уровня", ReportHint = "Конструктивные элементы должны иметь корректную привязку к уровню", DescriptionLines = new[]
                    {
                        "Категории: колонны, балки, фундаменты, плиты, стены, лестницы/пандусы.",
                        "Критерий: уровень не пустой и элемент не висит без привязки."
                    } },
                    new CheckSpec { Id = "KR-LVL-002", Title = "Элементы не размещены на вспомогательных уровнях", ReportTitle = "Вспомогательные уровни", ShortName = "Элементы на вспомогательных уровнях", ReportHint = "Уровень не должен быть временным, рабочим, aux, temp, ref или копией", DescriptionLines = new[]
                    {
                        "Что проверяем: имя уровня не похоже на временный, рабочий, aux, temp, ref или копию.",
                        "Критерий: нет элементов на вспомогательных уровнях."
                    } },
                    new CheckSpec { Id = "KR-LOC-001", Title = "Элементы “вне здания” / на удалении", ReportTitle = "Элементы “вне здания” / на удалении", ShortName = "Элементы вне допустимой зоны", ReportHint = "Случайные элементы далеко от здания ломают границы модели, сводку и экспорт", DescriptionLines = new[]
                    {
                        "Что: случайные элементы далеко от здания.",
                        "Критерий: нет элементов на удалении. Порог задаётся регламентом."
                    } }
                }
            });

            // The materials group exists only in the KR catalogue. KR-MAT-001 requires a
            // structural material on columns, beams and foundations, and materials in the layers
            // or type of slabs and walls. KR-MAT-002 compares construction types with a type
            // library, and its own description calls it semi-automatic until a corporate library
            // of allowed types exists.
            groups.Add(new CheckGroupSpec
            {
                Title = "3) Материалы и слои (монолит/ЖБ)",
                ReportTitle = "Материалы и слои",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "KR-MAT-001", Title = "3.1. Материалы назначены у несущих элементов", ReportTitle = "Материалы несущих элементов", ShortName = "Материалы несущих элементов", ReportHint = "Материалы влияют на спецификации, ведомости объёмов, классификацию и аналитику", DescriptionLines = new[]
                    {
                        "Что проверяем:",
                        "· у колонн/балок/фундаментов назначен конструктивный материал",
                        "· у плит/стен есть материалы в слоях или типе",
                        "Критерий: материал назначен."
                    } },
                    new CheckSpec { Id = "KR-MAT-002", Title = "3.2. Конструкции соответствуют библиотеке типов", ReportTitle = "Библиотека типов конструкций", ShortName = "Соответствие библиотеке типов", ReportHint = "Новые типы плит/стен должны быть согласованы, иначе возможны расхождения в сметах и ПТО", DescriptionLines = new[]
                    {
                        "Практическое правило: не рисовать новый тип плиты или стены без согласования.",
                        "Критерий: типы конструкций соответствуют библиотеке типов.",
                        "Пока проверка полуавтоматическая: нужна корпоративная библиотека допустимых типов."
                    } }
                }
            });

            // This group reuses the IDs AR-EIR-001 and AR-EIR-002 instead of KR-prefixed ones. Any
            // lookup keyed by check Id therefore sees the same identifiers in both the AR and KR
            // catalogues. Only the numbering in the titles and the shorter descriptions differ.
            groups.Add(new CheckGroupSpec
            {
                Title = "4) Параметры EIR",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec>
                {
                    new CheckSpec { Id = "AR-EIR-001", Title = "4.1. Проверка параметров по EIR", ReportTitle = "Проверка параметров по EIR", ShortName = "Параметры по EIR", ReportHint = "Проверяет обязательные атрибуты из корпоративной EIR-матрицы и маппинг на реальные параметры Revit", DescriptionLines = new[]
                    {
                        "Что: для каждой категории проверяются обязательные атрибуты из корпоративной EIR-матрицы.",
                        "Критерий: все обязательные параметры EIR заполнены у элементов выбранных категорий."
                    } },
                    new CheckSpec { Id = "AR-EIR-002", Title = "4.2. Пользовательские параметры", ReportTitle = "Пользовательские параметры", ShortName = "Пользовательские параметры", ReportHint = "Проверяет пользовательский набор обязательных атрибутов, сохранённый отдельным JSON", DescriptionLines = new[]
                    {
                        "Что: для каждой категории проверяются пользовательские обязательные атрибуты.",
                        "Критерий: все выбранные пользовательские параметры заполнены."
                    } }
                }
            });

            // Returns the four KR groups in insertion order, just as the AR builder does, so the
            // KR screen and report follow the same group and check ordering.
            return groups;
        }
    }
}
