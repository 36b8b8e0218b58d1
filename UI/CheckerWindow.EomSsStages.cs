/*
 * Supplies two fixed check catalogs for CheckerWindow, one for the EOM stage and one for the SS
 * stage, each as a list of CheckGroupSpec objects filled through object initializers. Each group
 * has a numbered on-screen title and a shorter report title. Each CheckSpec in a group has an Id,
 * an on-screen title, a report title, a short name, a report hint and description lines, all in
 * Russian. Neither method reads the Revit document or any field, so they share no state, can be
 * called in any order, and build new objects on every call. Only names and labels are declared
 * here; no check logic runs.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;


namespace BimModelChecker.UI;

public partial class CheckerWindow : Window
{
    /// <summary>
    /// Builds the EOM catalog: seven groups holding 19 checks in this order: model health (6),
    /// levels, rooms and location (3), panels and cabinets (2), lighting fixtures and electrical
    /// consumers (2), trays, ducts and conduits (2), circuits and groups (2), and EIR parameters
    /// (2). Every Id starts with EOM- except the two EIR checks, which use AR-EIR-001 and
    /// AR-EIR-002. The SS catalog uses these same two Ids, so those two checks cannot be told apart
    /// across the stages by Id alone. In the tray group, EOM-TRAY-SIZE sets RuleIds to EOM-TRAY-001
    /// and EOM-CON-001, so one displayed check carries two rule identifiers.
    /// </summary>
    private static IList<CheckGroupSpec> GetEomStageSpecs()
    {
        // The list is created locally and returned as IList<CheckGroupSpec>, so a caller can add,
        // remove or change groups. Because every call builds a new list with new CheckGroupSpec
        // and CheckSpec objects, edits made by one caller never reach the result of another call.
        // The nested Checks lists and DescriptionLines arrays are also new on each call, so
        // changing a description on one result leaves later calls unchanged.
        var groups = new List<CheckGroupSpec>
        {
            new()
            {
                // Title adds the ordinal "1)" and the note that the block is mandatory, while
                // ReportTitle keeps only the plain name. The texts of EOM-HLT-004 and EOM-HLT-005
                // say the status becomes Внимание only when a count passes a configured threshold,
                // and both have no numeric prefix in Title. EOM-HLT-006 says grids and links are
                // checked apart from the general pinned count. EOM-HLT-002 and EOM-HLT-003 both
                // begin with "1.2." because they are two checks under one numbered item.
                Title = "1) Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "EOM-HLT-001", Title = "1.1. Предупреждения Revit (Warnings)", ReportTitle = "Предупреждения Revit", ShortName = "Критичные предупреждения", ReportHint = "Обрывы трасс, ошибки соединителей, дубли марок и наложения", DescriptionLines = new[] { "Что ловим: несоединённые элементы трасс, ошибки соединителей лотков/коробов/оборудования, дубли марок и обозначений, наложения.", "Критерий: критичных предупреждений = 0." } },
                    new() { Id = "EOM-HLT-002", Title = "1.2. Запрещённые элементы: In-Place", ReportTitle = "Модели в контексте ЭОМ", ShortName = "Модели в контексте", ReportHint = "In-Place элементы ЭОМ требуют отдельного согласования", DescriptionLines = new[] { "Что: модели в контексте в рабочих категориях ЭОМ.", "Критерий: 0 in-place элементов ЭОМ, если они запрещены регламентом." } },
                    new() { Id = "EOM-HLT-003", Title = "1.2. Запрещённые элементы: CAD-импорты", ReportTitle = "CAD-импорты", ShortName = "CAD-импорты в модели", ReportHint = "Импорт DWG внутрь модели вместо разрешённых подложек/ссылок", DescriptionLines = new[] { "Что: CAD-импорты в модели, не ссылки.", "Критерий: только допустимые подложки/ссылки." } },
                    new() { Id = "EOM-HLT-004", Title = "Закреплённые элементы", ReportTitle = "Закреплённые элементы", ShortName = "Закреплённые элементы", ReportHint = "Количество закреплённых элементов в модели", DescriptionLines = new[] { "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new() { Id = "EOM-HLT-005", Title = "Виды не на листах", ReportTitle = "Виды не на листах", ShortName = "Виды не на листах", ReportHint = "Количество видов, которые не размещены на листах", DescriptionLines = new[] { "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new() { Id = "EOM-HLT-006", Title = "Оси и связи закреплены", ReportTitle = "Оси и связи закреплены", ShortName = "Незакреплённые оси и связи", ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены", DescriptionLines = new[] { "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.", "Критерий: 0 незакреплённых осей и связей." } }
                }
            },
            new()
            {
                Title = "2) Уровни, помещения и расположение",
                ReportTitle = "Уровни, помещения и расположение",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "EOM-LVL-001", Title = "2.1. Все элементы ЭОМ имеют корректный уровень", ReportTitle = "Корректный уровень", ShortName = "Заполненность параметра уровня", ReportHint = "У щитов, приборов, светильников, лотков и труб должен быть уровень/опорный уровень", DescriptionLines = new[] { "Категории: электрооборудование, электроустановочные изделия, осветительные приборы, лотки/короба, трубы.", "Критерий: 0 элементов без уровня." } },
                    new() { Id = "EOM-ROOM-001", Title = "2.2. Привязка к помещению, если требуется", ReportTitle = "Привязка к помещению", ShortName = "Приборы без помещения", ReportHint = "Светильники, розетки, выключатели и датчики должны знать помещение, если это ведётся по регламенту", DescriptionLines = new[] { "Что: Room/Помещение/ЭОМ_Помещение заполнены у приборов, если привязка к помещению нужна.", "Критерий: нет приборов без помещения при включённом требовании." } },
                    new() { Id = "EOM-LOC-001", Title = "2.3. Элементы вне здания / улетевшие", ReportTitle = "Элементы вне здания", ShortName = "Элементы вне допустимой зоны", ReportHint = "Улетевшие элементы ломают сводку и экспорт", DescriptionLines = new[] { "Что: элементы далеко от здания.", "Критерий: отсутствуют элементы за пределами допустимого радиуса." } }
                }
            },
            new()
            {
                Title = "3) Оборудование (щиты, шкафы, оборудование)",
                ReportTitle = "Оборудование",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "EOM-EQP-001", Title = "3.1. Щиты и шкафы имеют обязательные параметры", ReportTitle = "Параметры щитов и шкафов", ShortName = "Параметры щитов", ReportHint = "Марка, наименование, код классификатора и уровень должны быть заполнены", DescriptionLines = new[] { "Что проверяем: марка, наименование, код классификатора, уровень, при необходимости секция/корпус.", "Критерий: обязательные параметры заполнены на 100%." } },
                    new() { Id = "EOM-EQP-002", Title = "3.2. Щиты и шкафы размещены корректно", ReportTitle = "Размещение щитов и шкафов", ShortName = "Высота установки щитов", ReportHint = "У щитов должна быть корректная отметка/высота установки, если параметр ведётся", DescriptionLines = new[] { "Что проверяем: уровень и высоту/отметку установки.", "Критерий: высота установки задана, если она требуется для спецификаций и монтажа." } }
                }
            },
            new()
            {
                Title = "4) Осветительные приборы и электроприёмники",
                ReportTitle = "Осветительные приборы и электроприёмники",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "EOM-LGT-001", Title = "4.1. Осветительные приборы имеют обязательные параметры", ReportTitle = "Параметры светильников", ShortName = "Параметры светильников", ReportHint = "Марка, тип, мощность, код классификатора, уровень и помещение при необходимости", DescriptionLines = new[] { "Что проверяем: марка, тип/наименование, мощность, код классификатора, уровень.", "Критерий: обязательные параметры заполнены на 100%." } },
                    new() { Id = "EOM-FIX-001", Title = "4.2. Розетки, выключатели и датчики имеют обязательные параметры", ReportTitle = "Параметры электроприёмников", ShortName = "Параметры розеток/выключателей", ReportHint = "Тип/марка, высота установки, код классификатора, уровень и помещение при необходимости", DescriptionLines = new[] { "Что проверяем: тип/марка, высота установки, код классификатора, уровень.", "Критерий: обязательные параметры заполнены на 100%." } }
                }
            },
            new()
            {
                Title = "5) Кабельные лотки, короба и трубы",
                ReportTitle = "Кабельные лотки, короба и трубы",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "EOM-TRAY-SIZE", RuleIds = new[] { "EOM-TRAY-001", "EOM-CON-001" }, Title = "5.1. Лотки/короба/трубы имеют размеры и тип", ReportTitle = "Размеры лотков и труб", ShortName = "Размеры лотков/труб", ReportHint = "У лотков/коробов заданы ширина и высота, у труб задан диаметр", DescriptionLines = new[] { "Что проверяем: размеры трасс ЭОМ.", "Критерий: у лотков есть ширина/высота, у труб есть диаметр." } },
                    new() { Id = "EOM-TRAY-002", Title = "5.2. Нет обрывов трассы", ReportTitle = "Обрывы трассы", ShortName = "Обрывы трассы", ReportHint = "Лотки, короба и трубы должны быть связаны логически", DescriptionLines = new[] { "Как ловим: warnings по соединителям и обрывам трасс.", "Критерий: нет предупреждений по обрывам трассы." } }
                }
            },
            new()
            {
                Title = "6) Цепи, группы и системность",
                ReportTitle = "Цепи, группы и системность",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "EOM-CIR-001", Title = "6.1. Электроприёмники назначены цепям/группам", ReportTitle = "Цепи и группы", ShortName = "Элементы без цепи/группы", ReportHint = "Приборы должны иметь номер цепи или группу, если цепи ведутся в модели", DescriptionLines = new[] { "Что проверяем: Circuit Number / Номер цепи / ЭОМ_Группа.", "Критерий: нет элементов без цепи или группы при включённом требовании." } },
                    new() { Id = "EOM-CIR-002", Title = "6.2. У щитов есть отходящие линии/группы", ReportTitle = "Группы щитов", ShortName = "Группы щитов", ReportHint = "Проверяется по ведомости щитов и группам", DescriptionLines = new[] { "Что: у щитов должны быть назначены отходящие линии/группы, если раздел ведёт цепи в модели.", "Пока проверка полуавтоматическая." } }
                }
            },
            new()
            {
                Title = "7) Параметры EIR (ЭОМ)",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "AR-EIR-001", Title = "7.1. Проверка параметров по EIR", ReportTitle = "Проверка параметров по EIR", ShortName = "Параметры по EIR", ReportHint = "Код классификатора, марка, наименование, уровень, секция/корпус, размеры, мощность и напряжение", DescriptionLines = new[] { "Что: проверяются обязательные атрибуты из EIR-матрицы.", "Критерий: обязательные параметры заполнены." } },
                    new() { Id = "AR-EIR-002", Title = "7.2. Пользовательские параметры", ReportTitle = "Пользовательские параметры", ShortName = "Пользовательские параметры", ReportHint = "Проверяет пользовательский набор обязательных атрибутов", DescriptionLines = new[] { "Что: пользовательский набор обязательных параметров.", "Критерий: выбранные параметры заполнены." } }
                }
            }
        };

        // Groups come back in the order they are written. The group ordinals "1)" to "7)" and the
        // check prefixes such as "5.1." are literal text that nothing computes. So inserting,
        // removing or moving a group or check means editing those prefixes by hand to keep the
        // numbering continuous. For example, adding a group before the tray group means changing
        // "5)" to "6)" and "5.1." to "6.1." in that group and in every group after it.
        return groups;
    }
    
    /// <summary>
    /// Builds the SS catalog: five groups holding 17 checks in this order: model health (6),
    /// levels, rooms and location (3), SS devices (3), SS routes (3), and EIR parameters (2).
    /// Unlike the EOM list, it has no panel, lighting or circuit groups. Instead it adds a device
    /// group, and its routes group has a third check, SS-TRC-004, for passages through structure.
    /// The description lines of SS-DEV-003 and SS-TRC-004 call those checks semi-automatic, as
    /// EOM-CIR-002 is described in the EOM list. Each SS-DEV-003 description asks for review on a
    /// 3D view of device placement.
    /// </summary>
    private static IList<CheckGroupSpec> GetSsStageSpecs()
    {
        // As in the EOM builder, this method returns a new mutable list on every call. SS-TRC-SIZE
        // is the only check here that sets RuleIds, and it lists SS-TRC-001 and SS-TRC-002. The
        // Ids of the other two route checks continue from there as SS-TRC-003 and SS-TRC-004. So
        // SS-TRC-001 and SS-TRC-002 appear only inside RuleIds and never as a CheckSpec Id.
        // Renaming either one changes only that array.
        var groups = new List<CheckGroupSpec>
        {
            new()
            {
                // The health block repeats the EOM health block line for line, with SS- Ids and a
                // few wording changes. The SS-HLT-001 hint adds dangling devices, and SS-HLT-002
                // uses an SS-specific report title. The texts are written out twice, not shared,
                // so a wording change meant for both stages must be made in both methods. The
                // threshold wording of SS-HLT-004 and SS-HLT-005 matches the EOM version exactly.
                Title = "1) Здоровье модели (обязательный блок)",
                ReportTitle = "Здоровье модели",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "SS-HLT-001", Title = "1.1. Предупреждения Revit (Warnings)", ReportTitle = "Предупреждения Revit", ShortName = "Критичные предупреждения", ReportHint = "Разрывы трасс, ошибки соединителей, дубли марок и висящие устройства", DescriptionLines = new[] { "Что ловим: несоединённые элементы трасс, ошибки соединителей/фитингов, дубли марок/обозначений, висящие устройства без корректной привязки.", "Критерий: критичных предупреждений = 0." } },
                    new() { Id = "SS-HLT-002", Title = "1.2. Запрещённые элементы: In-Place", ReportTitle = "Модели в контексте СС", ShortName = "Модели в контексте", ReportHint = "In-Place элементы СС требуют отдельного согласования", DescriptionLines = new[] { "Что: модели в контексте, если они запрещены регламентом.", "Критерий: 0 моделей в контексте СС." } },
                    new() { Id = "SS-HLT-003", Title = "1.2. Запрещённые элементы: CAD-импорты", ReportTitle = "CAD-импорты", ShortName = "CAD-импорты в модели", ReportHint = "Импорт DWG внутрь модели вместо разрешённых подложек/ссылок", DescriptionLines = new[] { "Что: CAD-импорты в модели, не ссылки.", "Критерий: только допустимые подложки/ссылки." } },
                    new() { Id = "SS-HLT-004", Title = "Закреплённые элементы", ReportTitle = "Закреплённые элементы", ShortName = "Закреплённые элементы", ReportHint = "Количество закреплённых элементов в модели", DescriptionLines = new[] { "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new() { Id = "SS-HLT-005", Title = "Виды не на листах", ReportTitle = "Виды не на листах", ShortName = "Виды не на листах", ReportHint = "Количество видов, которые не размещены на листах", DescriptionLines = new[] { "Критерий: если количество выше настроенного порога, показываем статус Внимание." } },
                    new() { Id = "SS-HLT-006", Title = "Оси и связи закреплены", ReportTitle = "Оси и связи закреплены", ShortName = "Незакреплённые оси и связи", ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены", DescriptionLines = new[] { "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.", "Критерий: 0 незакреплённых осей и связей." } }
                }
            },
            new()
            {
                Title = "2) Уровни, помещения и расположение",
                ReportTitle = "Уровни, помещения и расположение",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "SS-LVL-001", Title = "2.1. Все устройства и трассы имеют корректный уровень", ReportTitle = "Корректный уровень", ShortName = "Заполненность параметра уровня", ReportHint = "У устройств, оборудования, лотков, коробов и труб должен быть уровень/опорный уровень", DescriptionLines = new[] { "Категории: устройства СС, оборудование, лотки/короба/кабельканалы/трубы.", "Критерий: 0 элементов без уровня." } },
                    new() { Id = "SS-ROOM-001", Title = "2.2. Привязка устройств к помещениям", ReportTitle = "Привязка к помещению", ShortName = "Устройства без помещения", ReportHint = "Датчики, камеры, точки доступа и считыватели должны иметь помещение/зону, если это требуется", DescriptionLines = new[] { "Что: системное помещение или общий параметр СС_Помещение заполнен у устройств.", "Критерий: 100% заполнение для устройств, где это требуется EIR." } },
                    new() { Id = "SS-LOC-001", Title = "2.3. Элементы вне здания / улетевшие", ReportTitle = "Элементы вне здания", ShortName = "Элементы вне допустимой зоны", ReportHint = "Отсутствуют улетевшие элементы и мусор за допустимым радиусом", DescriptionLines = new[] { "Что: элементы далеко от здания.", "Критерий: нет элементов за пределами допустимого радиуса." } }
                }
            },
            new()
            {
                Title = "3) Устройства СС",
                ReportTitle = "Устройства СС",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "SS-DEV-001", Title = "3.1. Устройства имеют марку/тип/классификатор", ReportTitle = "Параметры устройств", ShortName = "Параметры устройств", ReportHint = "Код классификатора, марка, наименование, тип системы, уровень и секция/корпус при необходимости", DescriptionLines = new[] { "Что проверяем: код классификатора, марка, наименование, тип системы, уровень.", "Критерий: обязательные параметры заполнены на 100%." } },
                    new() { Id = "SS-DEV-002", Title = "3.2. Высота установки заполнена, если требуется", ReportTitle = "Высота установки", ShortName = "Высота установки устройств", ReportHint = "Для датчиков, считывателей и панелей часто требуется высота установки", DescriptionLines = new[] { "Что проверяем: СС_ВысотаУстановки или аналогичный параметр.", "Критерий: параметр заполнен для устройств, где он требуется регламентом." } },
                    new() { Id = "SS-DEV-003", Title = "3.3. Корректность размещения устройств", ReportTitle = "Размещение устройств", ShortName = "Размещение устройств", ReportHint = "Устройства не должны висеть в воздухе, попадать внутрь конструкций или стоять не на своей поверхности", DescriptionLines = new[] { "Что ловим: устройства в воздухе, внутри стен/перекрытий, не на своей поверхности.", "Пока проверка полуавтоматическая: нужен контроль на 3D-виде размещения СС." } }
                }
            },
            new()
            {
                Title = "4) Трассы СС",
                ReportTitle = "Трассы СС",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "SS-TRC-SIZE", RuleIds = new[] { "SS-TRC-001", "SS-TRC-002" }, Title = "4.1. Трассы имеют типоразмер", ReportTitle = "Типоразмер трасс", ShortName = "Типоразмер трасс", ReportHint = "У лотков/коробов есть ширина и высота, у труб есть диаметр", DescriptionLines = new[] { "Что проверяем: ширина/высота или диаметр трассы.", "Критерий: нет трасс без размера." } },
                    new() { Id = "SS-TRC-003", Title = "4.2. Нет разрывов трасс", ReportTitle = "Разрывы трасс", ShortName = "Разрывы трасс", ReportHint = "Основные трассы должны быть связны", DescriptionLines = new[] { "Как ловим: warnings по соединителям и визуальный контроль 3D-вида трасс СС.", "Критерий: нет обрывов магистралей." } },
                    new() { Id = "SS-TRC-004", Title = "4.3. Проходы через конструктив оформлены", ReportTitle = "Проходы через конструктив", ShortName = "Проходы трасс", ReportHint = "При пересечении стен/плит должны быть отверстия, гильзы или заявки", DescriptionLines = new[] { "Что: лоток/короб/труба при пересечении конструкций требует оформления прохода.", "Пока проверка полуавтоматическая." } }
                }
            },
            new()
            {
                Title = "5) Параметры EIR (СС)",
                ReportTitle = "Параметры EIR",
                Checks = new List<CheckSpec>
                {
                    new() { Id = "AR-EIR-001", Title = "5.1. Проверка параметров по EIR", ReportTitle = "Проверка параметров по EIR", ShortName = "Параметры по EIR", ReportHint = "Код классификатора, марка, наименование, тип системы, уровень, секция/корпус, помещение и высота установки при необходимости", DescriptionLines = new[] { "Что: проверяются обязательные атрибуты из EIR-матрицы.", "Критерий: обязательные параметры заполнены." } },
                    new() { Id = "AR-EIR-002", Title = "5.2. Пользовательские параметры", ReportTitle = "Пользовательские параметры", ShortName = "Пользовательские параметры", ReportHint = "Проверяет пользовательский набор обязательных атрибутов", DescriptionLines = new[] { "Что: пользовательский набор обязательных параметров.", "Критерий: выбранные параметры заполнены." } }
                }
            }
        };

        // Returns the five groups in written order. The EIR group is numbered "5)" here and "7)"
        // in the EOM list, and its check titles start with "5.1." and "5.2.", not "7.1." and
        // "7.2.". So the same AR-EIR Ids show different numbered titles depending on which stage's
        // catalog is used. The ReportTitle of that group and of its checks is the same in both
        // catalogs, because it carries no number.
        return groups;
    }

}
