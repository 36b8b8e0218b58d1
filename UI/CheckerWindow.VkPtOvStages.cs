/*
 * Builds, as fixed data, the check groups and checks for the VK and OV stages, and passes the PT
 * stage on to GetFireProtectionStageSpecs. GetVkStageSpecs covers model health, levels and
 * location, gravity sewer, water supply, equipment, network connectivity and EIR parameters.
 * GetOvStageSpecs covers model health, levels, ducts, equipment, insulation, and systems with EIR
 * parameters. Each call creates a new list and new CheckGroupSpec and CheckSpec objects, fills
 * each group's check list before assigning it to Checks, and returns the groups in the order they
 * were added. No state is shared between calls, and these methods hold only identifiers and
 * Russian display text, with no evaluation logic.
 */
namespace BimModelChecker.UI
{
    public partial class CheckerWindow : System.Windows.Window
    {
        /// <summary>
        /// Returns seven groups for the VK stage. The list is built fresh on every call, so a
        /// caller that edits the returned groups or checks does not affect later calls. The
        /// declared IList type is backed by a List in insertion order, so the group order in the
        /// code is the order the caller receives.
        /// </summary>
        private static System.Collections.Generic.IList<CheckerWindow.CheckGroupSpec> GetVkStageSpecs()
        {
            // Groups are appended one by one below. Moving a block changes its position in the
            // result, but not the "1)", "2)" numbering, which is literal text in each Title.
            System.Collections.Generic.List<CheckerWindow.CheckGroupSpec> groups = new System.Collections.Generic.List<CheckerWindow.CheckGroupSpec>();

            // Each group is built the same way: a numbered Title, a ReportTitle without the number
            // prefix, and a separate CheckSpec list that is attached to Checks only after every
            // check has been added.
            CheckerWindow.CheckGroupSpec healthGroup = new CheckerWindow.CheckGroupSpec();
            healthGroup.Title = "1) Здоровье модели (обязательный блок)";
            healthGroup.ReportTitle = "Здоровье модели";

            // This list stays local until it is assigned to healthGroup.Checks. Checks added after
            // that assignment would still appear, because the same list object is shared, not
            // copied.
            System.Collections.Generic.List<CheckerWindow.CheckSpec> healthChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // Every CheckSpec sets the same five text fields: Id, a numbered Title, a shorter
            // ReportTitle, a ShortName, a one-line ReportHint, and DescriptionLines. Only the
            // strings differ between checks.
            CheckerWindow.CheckSpec criticalWarnings = new CheckerWindow.CheckSpec();
            criticalWarnings.Id = "VK-HLT-001";
            criticalWarnings.Title = "1.1. Предупреждения Revit (Warnings)";
            criticalWarnings.ReportTitle = "Предупреждения Revit";
            criticalWarnings.ShortName = "Критичные предупреждения";
            criticalWarnings.ReportHint = "Несоединённые элементы, несовместимые соединители, ошибки фитингов и дубли";
            // DescriptionLines is a plain string array. The code here fills it with one line for
            // what is caught ("Что ловим") and one line for the pass criterion ("Критерий"), which
            // in this case is zero critical warnings.
            criticalWarnings.DescriptionLines = new string[] {
                "Что ловим: несоединённые элементы, несовместимые соединители, ошибки соединения фитингов, дубли марок/элементов.",
                "Критерий: критичных предупреждений = 0."
            };
            healthChecks.Add(criticalWarnings);

            // The Title numbering "1.2." is part of the text and is not computed. Both this
            // In-Place check and the CAD import check below carry it, and nothing renumbers them.
            CheckerWindow.CheckSpec modelsInContext = new CheckerWindow.CheckSpec();
            modelsInContext.Id = "VK-HLT-002";
            modelsInContext.Title = "1.2. Запрещённые элементы: In-Place";
            modelsInContext.ReportTitle = "Модели в контексте ВК";
            modelsInContext.ShortName = "Модели в контексте";
            modelsInContext.ReportHint = "In-Place элементы ВК требуют отдельного согласования";
            modelsInContext.DescriptionLines = new string[] {
                "Что: модели в контексте, если запрещены регламентом.",
                "Критерий: 0 in-place элементов ВК."
            };
            healthChecks.Add(modelsInContext);

            // The Id follows the stage-area-number pattern used throughout, here VK-HLT-003. Ids
            // are plain strings and nothing in this method enforces their uniqueness.
            CheckerWindow.CheckSpec cadImport = new CheckerWindow.CheckSpec();
            cadImport.Id = "VK-HLT-003";
            cadImport.Title = "1.2. Запрещённые элементы: CAD-импорты";
            cadImport.ReportTitle = "CAD-импорты";
            cadImport.ShortName = "CAD-импорты в модели";
            cadImport.ReportHint = "Импорт DWG внутрь модели вместо разрешённых подложек/ссылок";
            cadImport.DescriptionLines = new string[] {
                "Что: CAD-импорты в модели, не ссылки.",
                "Критерий: только разрешённые подложки/ссылки."
            };
            healthChecks.Add(cadImport);

            // This check and VK-HLT-005 have Titles without a number prefix. Their description
            // mentions a configured threshold and an "Внимание" status, but the spec stores only
            // that text and no threshold value.
            CheckerWindow.CheckSpec pinnedElements = new CheckerWindow.CheckSpec();
            pinnedElements.Id = "VK-HLT-004";
            pinnedElements.Title = "Закреплённые элементы";
            pinnedElements.ReportTitle = "Закреплённые элементы";
            pinnedElements.ShortName = "Закреплённые элементы";
            pinnedElements.ReportHint = "Количество закреплённых элементов в модели";
            // A single description line, unlike the two-line "what / criterion" pairs used by most
            // other checks.
            pinnedElements.DescriptionLines = new string[] {
                "Критерий: если количество выше настроенного порога, показываем статус Внимание."
            };
            healthChecks.Add(pinnedElements);

            CheckerWindow.CheckSpec viewsNotPlaced = new CheckerWindow.CheckSpec();
            viewsNotPlaced.Id = "VK-HLT-005";
            viewsNotPlaced.Title = "Виды не на листах";
            viewsNotPlaced.ReportTitle = "Виды не на листах";
            viewsNotPlaced.ShortName = "Виды не на листах";
            viewsNotPlaced.ReportHint = "Количество видов, которые не размещены на листах";
            viewsNotPlaced.DescriptionLines = new string[] {
                "Критерий: если количество выше настроенного порога, показываем статус Внимание."
            };
            healthChecks.Add(viewsNotPlaced);

            // The description states that grids and links are counted separately from the general
            // pinned-element count of VK-HLT-004. The criterion is zero unpinned grids and links.
            CheckerWindow.CheckSpec unpinnedCoordination = new CheckerWindow.CheckSpec();
            unpinnedCoordination.Id = "VK-HLT-006";
            unpinnedCoordination.Title = "Оси и связи закреплены";
            unpinnedCoordination.ReportTitle = "Оси и связи закреплены";
            unpinnedCoordination.ShortName = "Незакреплённые оси и связи";
            unpinnedCoordination.ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены";
            unpinnedCoordination.DescriptionLines = new string[] {
                "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.",
                "Критерий: 0 незакреплённых осей и связей."
            };
            healthChecks.Add(unpinnedCoordination);

            // Attaches the finished check list and adds the group. The same two-step pattern
            // closes every group in both stage methods.
            healthGroup.Checks = healthChecks;
            groups.Add(healthGroup);

            // The second group holds two checks: one for a filled level parameter and one for
            // elements placed far from the building.
            CheckerWindow.CheckGroupSpec levelsGroup = new CheckerWindow.CheckGroupSpec();
            levelsGroup.Title = "2) Уровни, привязки и расположение";
            levelsGroup.ReportTitle = "Уровни, привязки и расположение";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> levelChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The description lists the categories this check covers, namely pipes, fittings, pipe
            // accessories, equipment and plumbing fixtures, with a criterion of zero elements
            // without a level.
            CheckerWindow.CheckSpec levelParam = new CheckerWindow.CheckSpec();
            levelParam.Id = "VK-LVL-001";
            levelParam.Title = "2.1. Все элементы ВК имеют корректный уровень";
            levelParam.ReportTitle = "Корректный уровень";
            levelParam.ShortName = "Заполненность параметра уровня";
            levelParam.ReportHint = "У труб, фитингов, арматуры и оборудования должен быть уровень/опорный уровень";
            levelParam.DescriptionLines = new string[] {
                "Категории: трубы, фитинги, арматура труб, оборудование, сантехника.",
                "Критерий: 0 элементов без уровня."
            };
            levelChecks.Add(levelParam);

            // The Id switches the area code from LVL to LOC while staying in the same group, so
            // group membership comes from the list the spec is added to, not from its Id.
            CheckerWindow.CheckSpec offSite = new CheckerWindow.CheckSpec();
            offSite.Id = "VK-LOC-001";
            offSite.Title = "2.2. Элементы вне здания / на удалении";
            offSite.ReportTitle = "Элементы вне здания";
            offSite.ShortName = "Элементы вне допустимой зоны";
            offSite.ReportHint = "Отсутствуют улетевшие элементы и мусор";
            offSite.DescriptionLines = new string[] {
                "Что: случайные элементы далеко от здания.",
                "Критерий: отсутствуют улетевшие элементы."
            };
            levelChecks.Add(offSite);

            levelsGroup.Checks = levelChecks;
            groups.Add(levelsGroup);

            // The group title marks gravity sewer as critical ("критично"), but that exists only
            // as text. No field on CheckGroupSpec is set to flag severity here.
            CheckerWindow.CheckGroupSpec sewerGroup = new CheckerWindow.CheckGroupSpec();
            sewerGroup.Title = "3) Канализация самотёчная (критично)";
            sewerGroup.ReportTitle = "Канализация самотёчная";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> sewerChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The description requires that the slope parameter is present and not zero for 100%
            // of gravity pipes.
            CheckerWindow.CheckSpec sewerSlope = new CheckerWindow.CheckSpec();
            sewerSlope.Id = "VK-SAN-001";
            sewerSlope.Title = "3.1. Уклон задан для самотёчных труб";
            sewerSlope.ReportTitle = "Уклон самотёчных труб";
            sewerSlope.ShortName = "Уклон самотёчных труб";
            sewerSlope.ReportHint = "Самотёчные трубы должны иметь заданный ненулевой уклон";
            sewerSlope.DescriptionLines = new string[] {
                "Что проверяем: параметр уклона присутствует и не равен 0.",
                "Критерий: 100% самотёчных труб имеют заданный уклон."
            };
            sewerChecks.Add(sewerSlope);

            // The description says breaks are found through warnings on unconnected elements and
            // connectors, the same kind of warnings listed under VK-HLT-001.
            CheckerWindow.CheckSpec sewerBreaks = new CheckerWindow.CheckSpec();
            sewerBreaks.Id = "VK-SAN-002";
            sewerBreaks.Title = "3.2. Нет обрывов самотёка";
            sewerBreaks.ReportTitle = "Обрывы самотёка";
            sewerBreaks.ShortName = "Обрывы самотёка";
            sewerBreaks.ReportHint = "Самотёчная линия не должна иметь разрывов и неподключённых участков";
            sewerBreaks.DescriptionLines = new string[] {
                "Как ловим: warnings по несоединённым элементам и соединителям.",
                "Критерий: нет обрывов."
            };
            sewerChecks.Add(sewerBreaks);

            // The description calls this check semi-automatic and asks for manual control through
            // schedules and views. The spec itself carries no flag for that.
            CheckerWindow.CheckSpec sewerElevation = new CheckerWindow.CheckSpec();
            sewerElevation.Id = "VK-SAN-003";
            sewerElevation.Title = "3.3. Высотные отметки на выпуске/стояках корректны";
            sewerElevation.ReportTitle = "Высотные отметки";
            sewerElevation.ShortName = "Высотные отметки";
            sewerElevation.ReportHint = "Отметки и уровни стояков, выпусков и лежаков требуют контроля";
            sewerElevation.DescriptionLines = new string[] {
                "Что: отметки и уровни критичны для стояков, выпусков и лежаков.",
                "Пока проверка полуавтоматическая: нужен контроль по спецификациям/видам."
            };
            sewerChecks.Add(sewerElevation);

            sewerGroup.Checks = sewerChecks;
            groups.Add(sewerGroup);

            // The water supply group holds two checks: pipe diameter and system membership.
            CheckerWindow.CheckGroupSpec waterGroup = new CheckerWindow.CheckGroupSpec();
            waterGroup.Title = "4) Водоснабжение (ХВС/ГВС)";
            waterGroup.ReportTitle = "Водоснабжение";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> waterChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The criterion text asks that the Diameter parameter is filled and greater than zero,
            // so that no pipe is left without a diameter.
            CheckerWindow.CheckSpec waterDiameter = new CheckerWindow.CheckSpec();
            waterDiameter.Id = "VK-WAT-001";
            waterDiameter.Title = "4.1. Диаметры труб заданы";
            waterDiameter.ReportTitle = "Диаметры труб";
            waterDiameter.ShortName = "Диаметры труб";
            waterDiameter.ReportHint = "Трубы без диаметра считаются ошибкой модели";
            waterDiameter.DescriptionLines = new string[] {
                "Что: параметр Диаметр заполнен и больше 0.",
                "Критерий: нет труб без диаметра."
            };
            waterChecks.Add(waterDiameter);

            // The hint gives example system kinds: cold water, hot water and fire water supply
            // ("ХВС/ГВС/Пожарный водопровод").
            CheckerWindow.CheckSpec waterSystem = new CheckerWindow.CheckSpec();
            waterSystem.Id = "VK-WAT-002";
            waterSystem.Title = "4.2. Принадлежность системе";
            waterSystem.ReportTitle = "Система водоснабжения";
            waterSystem.ShortName = "Принадлежность системе";
            waterSystem.ReportHint = "Труба должна входить в систему: ХВС/ГВС/Пожарный водопровод и т.п.";
            waterSystem.DescriptionLines = new string[] {
                "Что: труба должна иметь имя/тип системы.",
                "Критерий: нет труб без системы."
            };
            waterChecks.Add(waterSystem);

            waterGroup.Checks = waterChecks;
            groups.Add(waterGroup);

            // The equipment and valves group holds two checks. Their texts closely match
            // OV-EQP-001 and OV-EQP-002 in GetOvStageSpecs, but they are separate objects with
            // separate Ids.
            CheckerWindow.CheckGroupSpec equipGroup = new CheckerWindow.CheckGroupSpec();
            equipGroup.Title = "5) Оборудование и арматура";
            equipGroup.ReportTitle = "Оборудование и арматура";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> equipChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            CheckerWindow.CheckSpec equipParams = new CheckerWindow.CheckSpec();
            equipParams.Id = "VK-EQP-001";
            equipParams.Title = "5.1. Оборудование имеет марку/наименование/код";
            equipParams.ReportTitle = "Параметры оборудования";
            equipParams.ShortName = "Параметры оборудования";
            equipParams.ReportHint = "Марка, наименование, код классификатора и уровень должны быть заполнены";
            equipParams.DescriptionLines = new string[] {
                "Что проверяем: марка, наименование, код классификатора, уровень.",
                "Критерий: обязательные параметры заполнены на 100%."
            };
            equipChecks.Add(equipParams);

            // The hint also mentions the type and diameter of valves, while the description and
            // criterion speak only of system membership.
            CheckerWindow.CheckSpec armatureSystem = new CheckerWindow.CheckSpec();
            armatureSystem.Id = "VK-EQP-002";
            armatureSystem.Title = "5.2. Арматура привязана к системе";
            armatureSystem.ReportTitle = "Система арматуры";
            armatureSystem.ShortName = "Система арматуры";
            armatureSystem.ReportHint = "Краны и задвижки должны принадлежать системе и иметь корректный тип/диаметр";
            armatureSystem.DescriptionLines = new string[] {
                "Что: арматура принадлежит соответствующей системе.",
                "Критерий: нет арматуры без системы."
            };
            equipChecks.Add(armatureSystem);

            equipGroup.Checks = equipChecks;
            groups.Add(equipGroup);

            // The group on system membership and network connectivity holds two checks.
            CheckerWindow.CheckGroupSpec systemGroup = new CheckerWindow.CheckGroupSpec();
            systemGroup.Title = "6) Системность и связность сетей";
            systemGroup.ReportTitle = "Системность и связность сетей";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> systemChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // Unlike VK-WAT-002, which concerns pipes only, this check lists pipes, fittings and
            // valves as all needing a system name or type.
            CheckerWindow.CheckSpec systemConnect = new CheckerWindow.CheckSpec();
            systemConnect.Id = "VK-SYS-001";
            systemConnect.Title = "6.1. Все трубопроводы и фитинги входят в систему";
            systemConnect.ReportTitle = "Элементы вне системы";
            systemConnect.ShortName = "Элементы вне системы";
            systemConnect.ReportHint = "Трубы, фитинги и арматура должны подхватываться системой";
            systemConnect.DescriptionLines = new string[] {
                "Что: у труб, фитингов и арматуры есть имя/тип системы.",
                "Критерий: нет элементов вне системы."
            };
            systemChecks.Add(systemConnect);

            // The description says detection uses warnings plus a spot check, with a criterion of
            // no connection warnings.
            CheckerWindow.CheckSpec connectionTypes = new CheckerWindow.CheckSpec();
            connectionTypes.Id = "VK-SYS-002";
            connectionTypes.Title = "6.2. Нет несогласованных типов соединений";
            connectionTypes.ReportTitle = "Типы соединений";
            connectionTypes.ShortName = "Несогласованные соединения";
            connectionTypes.ReportHint = "Переходы и фитинги должны соответствовать диаметрам и типам соединений";
            connectionTypes.DescriptionLines = new string[] {
                "Как ловим: warnings + выборочная проверка.",
                "Критерий: нет предупреждений по соединениям."
            };
            systemChecks.Add(connectionTypes);

            systemGroup.Checks = systemChecks;
            groups.Add(systemGroup);

            // The last VK group holds the two EIR checks.
            CheckerWindow.CheckGroupSpec eirGroup = new CheckerWindow.CheckGroupSpec();
            eirGroup.Title = "7) Параметры EIR (ВК)";
            eirGroup.ReportTitle = "Параметры EIR";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> eirChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // This check uses the Id AR-EIR-001, which differs from the VK prefix of its group.
            // The same Id appears again in GetOvStageSpecs with a different hint, so anything
            // keyed on Id treats both as one check.
            CheckerWindow.CheckSpec eirParams = new CheckerWindow.CheckSpec();
            eirParams.Id = "AR-EIR-001";
            eirParams.Title = "7.1. Проверка параметров по EIR";
            eirParams.ReportTitle = "Проверка параметров по EIR";
            eirParams.ShortName = "Параметры по EIR";
            eirParams.ReportHint = "Код классификатора, марка, наименование, тип системы, уровень, секция/корпус, диаметр, уклон";
            eirParams.DescriptionLines = new string[] {
                "Что: проверяются обязательные атрибуты из EIR-матрицы.",
                "Критерий: обязательные параметры заполнены."
            };
            eirChecks.Add(eirParams);

            // Also reused as AR-EIR-002 in GetOvStageSpecs, with identical texts except for the
            // "7.3." number in the Title.
            CheckerWindow.CheckSpec eirUserParams = new CheckerWindow.CheckSpec();
            eirUserParams.Id = "AR-EIR-002";
            eirUserParams.Title = "7.2. Пользовательские параметры";
            eirUserParams.ReportTitle = "Пользовательские параметры";
            eirUserParams.ShortName = "Пользовательские параметры";
            eirUserParams.ReportHint = "Проверяет пользовательский набор обязательных атрибутов";
            eirUserParams.DescriptionLines = new string[] {
                "Что: пользовательский набор обязательных параметров.",
                "Критерий: выбранные параметры заполнены."
            };
            eirChecks.Add(eirUserParams);

            // Attaches the EIR checks and adds the seventh group, which completes the VK list.
            eirGroup.Checks = eirChecks;
            groups.Add(eirGroup);

            // Returns seven groups holding fifteen checks in total.
            return groups;
        }

        /// <summary>
        /// The PT stage builds no specs here. The result is whatever GetFireProtectionStageSpecs
        /// returns.
        /// </summary>
        private static System.Collections.Generic.IList<CheckerWindow.CheckGroupSpec> GetPtStageSpecs()
        {
            // Passes the result through unchanged, so PT shares that method's groups and any Ids
            // it defines.
            return GetFireProtectionStageSpecs();
        }

        /// <summary>
        /// Returns six groups for the OV stage, built the same way as in GetVkStageSpecs. Group
        /// titles run "1)" to "5)" and then "7)", because the numbers are literal text and not
        /// derived from the group's position.
        /// </summary>
        private static System.Collections.Generic.IList<CheckerWindow.CheckGroupSpec> GetOvStageSpecs()
        {
            // Fresh list per call, so the caller owns the returned groups and can change them
            // without affecting later calls.
            System.Collections.Generic.List<CheckerWindow.CheckGroupSpec> groups = new System.Collections.Generic.List<CheckerWindow.CheckGroupSpec>();

            // The health group repeats the six VK health checks with an OV prefix. The texts are
            // adjusted only where the discipline differs, such as network breaks and connector
            // size mismatches.
            CheckerWindow.CheckGroupSpec healthGroup = new CheckerWindow.CheckGroupSpec();
            healthGroup.Title = "1) Здоровье модели (обязательный блок)";
            healthGroup.ReportTitle = "Здоровье модели";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> healthChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The hint and description list network breaks, connector size mismatches, fitting
            // failures and duplicates, with a criterion of zero critical warnings.
            CheckerWindow.CheckSpec criticalWarnings = new CheckerWindow.CheckSpec();
            criticalWarnings.Id = "OV-HLT-001";
            criticalWarnings.Title = "1.1. Предупреждения Revit (Warnings)";
            criticalWarnings.ReportTitle = "Предупреждения Revit";
            criticalWarnings.ShortName = "Критичные предупреждения";
            criticalWarnings.ReportHint = "Обрывы сети, несоответствие размеров соединителей, сбои фитингов, дубли";
            criticalWarnings.DescriptionLines = new string[] {
                "Что ловим: несоединённые/разорванные элементы системы, несоответствие размеров соединителей, сбой соединения фитингов, дубли марок и элементов.",
                "Критерий: критичных предупреждений = 0."
            };
            healthChecks.Add(criticalWarnings);

            CheckerWindow.CheckSpec modelsInContext = new CheckerWindow.CheckSpec();
            modelsInContext.Id = "OV-HLT-002";
            modelsInContext.Title = "1.2. Запрещённые элементы: In-Place";
            modelsInContext.ReportTitle = "Модели в контексте ОВ";
            modelsInContext.ShortName = "Модели в контексте";
            modelsInContext.ReportHint = "Модели в контексте семейств, если запрещены регламентом";
            modelsInContext.DescriptionLines = new string[] {
                "Что: In-Place элементы ОВ.",
                "Критерий: 0 моделей в контексте, если они запрещены."
            };
            healthChecks.Add(modelsInContext);

            // This check shares the "1.2." Title prefix with OV-HLT-002, as in the VK list,
            // because both numbers are typed by hand.
            CheckerWindow.CheckSpec cadImport = new CheckerWindow.CheckSpec();
            cadImport.Id = "OV-HLT-003";
            cadImport.Title = "1.2. Запрещённые элементы: CAD-импорты";
            cadImport.ReportTitle = "CAD-импорты";
            cadImport.ShortName = "CAD-импорты в модели";
            cadImport.ReportHint = "Импорт DWG внутрь модели кроме допустимых подложек";
            cadImport.DescriptionLines = new string[] {
                "Что: CAD-импорты в модели, не ссылки.",
                "Критерий: только допустимые подложки/ссылки."
            };
            healthChecks.Add(cadImport);

            // Threshold-based like VK-HLT-004. The spec carries only descriptive text and no
            // numeric limit.
            CheckerWindow.CheckSpec pinnedElements = new CheckerWindow.CheckSpec();
            pinnedElements.Id = "OV-HLT-004";
            pinnedElements.Title = "Закреплённые элементы";
            pinnedElements.ReportTitle = "Закреплённые элементы";
            pinnedElements.ShortName = "Закреплённые элементы";
            pinnedElements.ReportHint = "Количество закреплённых элементов в модели";
            pinnedElements.DescriptionLines = new string[] {
                "Критерий: если количество выше настроенного порога, показываем статус Внимание."
            };
            healthChecks.Add(pinnedElements);

            CheckerWindow.CheckSpec viewsNotPlaced = new CheckerWindow.CheckSpec();
            viewsNotPlaced.Id = "OV-HLT-005";
            viewsNotPlaced.Title = "Виды не на листах";
            viewsNotPlaced.ReportTitle = "Виды не на листах";
            viewsNotPlaced.ShortName = "Виды не на листах";
            viewsNotPlaced.ReportHint = "Количество видов, которые не размещены на листах";
            viewsNotPlaced.DescriptionLines = new string[] {
                "Критерий: если количество выше настроенного порога, показываем статус Внимание."
            };
            healthChecks.Add(viewsNotPlaced);

            // Grids and links are checked separately from the general pinned count in OV-HLT-004,
            // with a criterion of zero unpinned items.
            CheckerWindow.CheckSpec unpinnedCoordination = new CheckerWindow.CheckSpec();
            unpinnedCoordination.Id = "OV-HLT-006";
            unpinnedCoordination.Title = "Оси и связи закреплены";
            unpinnedCoordination.ReportTitle = "Оси и связи закреплены";
            unpinnedCoordination.ShortName = "Незакреплённые оси и связи";
            unpinnedCoordination.ReportHint = "Все оси, Revit-связи и CAD-ссылки должны быть закреплены";
            unpinnedCoordination.DescriptionLines = new string[] {
                "Что: проверяем закрепление осей и связей отдельно от общего счётчика закреплённых элементов.",
                "Критерий: 0 незакреплённых осей и связей."
            };
            healthChecks.Add(unpinnedCoordination);

            healthGroup.Checks = healthChecks;
            groups.Add(healthGroup);

            // The levels and location group for OV, with the same two-check structure as the VK
            // group.
            CheckerWindow.CheckGroupSpec levelsGroup = new CheckerWindow.CheckGroupSpec();
            levelsGroup.Title = "2) Уровни, привязки и расположение";
            levelsGroup.ReportTitle = "Уровни, привязки и расположение";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> levelChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The categories differ from VK: ducts, duct fittings, accessories, equipment and air
            // terminals.
            CheckerWindow.CheckSpec levelParam = new CheckerWindow.CheckSpec();
            levelParam.Id = "OV-LVL-001";
            levelParam.Title = "2.1. Все элементы ОВ на корректном уровне";
            levelParam.ReportTitle = "Корректный уровень";
            levelParam.ShortName = "Заполненность параметра уровня";
            levelParam.ReportHint = "У воздуховодов, фитингов, клапанов, оборудования и воздухораспределителей должен быть уровень";
            levelParam.DescriptionLines = new string[] {
                "Категории: воздуховоды, фасонные части, арматура, оборудование, воздухораспределители.",
                "Критерий: 0 элементов без уровня."
            };
            levelChecks.Add(levelParam);

            // The criterion speaks of an allowed radius, but no radius value is stored in the
            // spec.
            CheckerWindow.CheckSpec offSite = new CheckerWindow.CheckSpec();
            offSite.Id = "OV-LOC-001";
            offSite.Title = "2.2. Элементы вне здания / улетевшие";
            offSite.ReportTitle = "Элементы вне здания";
            offSite.ShortName = "Элементы вне допустимой зоны";
            offSite.ReportHint = "Улетевшие элементы ломают сводку и экспорт";
            offSite.DescriptionLines = new string[] {
                "Что: элементы далеко от здания.",
                "Критерий: отсутствуют элементы за пределами допустимого радиуса."
            };
            levelChecks.Add(offSite);

            levelsGroup.Checks = levelChecks;
            groups.Add(levelsGroup);

            // The duct group holds three checks: section size, network breaks and slopes.
            CheckerWindow.CheckGroupSpec ductGroup = new CheckerWindow.CheckGroupSpec();
            ductGroup.Title = "3) Воздуховоды и фасонные части";
            ductGroup.ReportTitle = "Воздуховоды и фасонные части";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> ductChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The criterion passes when a duct has either a diameter or a width and height, so
            // round and rectangular ducts are both covered by one check.
            CheckerWindow.CheckSpec ductSize = new CheckerWindow.CheckSpec();
            ductSize.Id = "OV-DCT-001";
            ductSize.Title = "3.1. Воздуховоды имеют корректные размеры и тип";
            ductSize.ReportTitle = "Размеры воздуховодов";
            ductSize.ShortName = "Размеры воздуховодов";
            ductSize.ReportHint = "У воздуховодов задано сечение: ширина/высота или диаметр";
            ductSize.DescriptionLines = new string[] {
                "Что проверяем: сечение воздуховода заполнено.",
                "Критерий: у воздуховодов есть диаметр или ширина/высота."
            };
            ductChecks.Add(ductSize);

            // Although titled as network breaks, the criterion text is about segments without a
            // system, and the description says detection uses connector and connection warnings.
            CheckerWindow.CheckSpec ductBreaks = new CheckerWindow.CheckSpec();
            ductBreaks.Id = "OV-DCT-002";
            ductBreaks.Title = "3.2. Нет обрывов сети";
            ductBreaks.ReportTitle = "Обрывы сети";
            ductBreaks.ShortName = "Обрывы сети";
            ductBreaks.ReportHint = "Воздуховоды должны быть соединены логически";
            ductBreaks.DescriptionLines = new string[] {
                "Как ловим: warnings по соединителям/соединениям.",
                "Критерий: нет участков без принадлежности системе."
            };
            ductChecks.Add(ductBreaks);

            // The description names a parameter Уклон_ОВ, to be filled only where slopes are
            // required, and calls the check semi-automatic.
            CheckerWindow.CheckSpec ductSlope = new CheckerWindow.CheckSpec();
            ductSlope.Id = "OV-DCT-003";
            ductSlope.Title = "3.3. Уклоны, если применимо";
            ductSlope.ReportTitle = "Уклоны ОВ";
            ductSlope.ShortName = "Уклоны ОВ";
            ductSlope.ReportHint = "Уклон важен для дренажа/конденсата на отдельных участках";
            ductSlope.DescriptionLines = new string[] {
                "Если есть требования, фиксируйте параметром Уклон_ОВ и проверяйте заполненность.",
                "Пока проверка полуавтоматическая."
            };
            ductChecks.Add(ductSlope);

            ductGroup.Checks = ductChecks;
            groups.Add(ductGroup);

            // The OV equipment group holds three checks: equipment parameters, system membership
            // of accessories, and air terminals.
            CheckerWindow.CheckGroupSpec equipGroup = new CheckerWindow.CheckGroupSpec();
            equipGroup.Title = "4) Оборудование и арматура";
            equipGroup.ReportTitle = "Оборудование и арматура";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> equipChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            CheckerWindow.CheckSpec equipParams = new CheckerWindow.CheckSpec();
            equipParams.Id = "OV-EQP-001";
            equipParams.Title = "4.1. Оборудование имеет тип/марку и привязку";
            equipParams.ReportTitle = "Параметры оборудования";
            equipParams.ShortName = "Параметры оборудования";
            equipParams.ReportHint = "Марка, наименование, код классификатора и уровень должны быть заполнены";
            equipParams.DescriptionLines = new string[] {
                "Что проверяем: марка, наименование, код классификатора, уровень.",
                "Критерий: обязательные параметры заполнены на 100%."
            };
            equipChecks.Add(equipParams);

            // The Title lists dampers, silencers and filters as accessories that must belong to a
            // system. The description states that otherwise schedules and calculations are wrong.
            CheckerWindow.CheckSpec armatureSystem = new CheckerWindow.CheckSpec();
            armatureSystem.Id = "OV-EQP-002";
            armatureSystem.Title = "4.2. Клапаны/шумоглушители/фильтры не без системы";
            armatureSystem.ReportTitle = "Система арматуры ОВ";
            armatureSystem.ShortName = "Система арматуры";
            armatureSystem.ReportHint = "Арматура должна принадлежать системе";
            armatureSystem.DescriptionLines = new string[] {
                "Что: арматура принадлежит системе, иначе спецификации и расчёты неверны.",
                "Критерий: нет элементов без системы."
            };
            equipChecks.Add(armatureSystem);

            // Has no VK counterpart. It checks Room/Space, flow or elevation on air terminals only
            // where those are maintained.
            CheckerWindow.CheckSpec diffuserParams = new CheckerWindow.CheckSpec();
            diffuserParams.Id = "OV-EQP-003";
            diffuserParams.Title = "4.3. Воздухораспределители";
            diffuserParams.ReportTitle = "Воздухораспределители";
            diffuserParams.ShortName = "Параметры воздухораспределителей";
            diffuserParams.ReportHint = "Помещение/зона, высотная отметка, расход/тип при необходимости";
            diffuserParams.DescriptionLines = new string[] {
                "Что проверяем: параметры Room/Space, расход или отметка, если они ведутся.",
                "Критерий: параметры контроля заполнены."
            };
            equipChecks.Add(diffuserParams);

            equipGroup.Checks = equipChecks;
            groups.Add(equipGroup);

            // The insulation group holds a single check.
            CheckerWindow.CheckGroupSpec insulationGroup = new CheckerWindow.CheckGroupSpec();
            insulationGroup.Title = "5) Изоляция";
            insulationGroup.ReportTitle = "Изоляция";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> insulationChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The criterion applies only when insulation is modelled as an object, and requires
            // its thickness to be filled. The hint gives clashes as the reason for counting
            // insulation in clearances.
            CheckerWindow.CheckSpec insulationThickness = new CheckerWindow.CheckSpec();
            insulationThickness.Id = "OV-INS-001";
            insulationThickness.Title = "5.1. Изоляция включена в расчёт габаритов";
            insulationThickness.ReportTitle = "Изоляция";
            insulationThickness.ShortName = "Толщина изоляции";
            insulationThickness.ReportHint = "Коллизии часто возникают по изоляции, для монтажных габаритов её надо учитывать";
            insulationThickness.DescriptionLines = new string[] {
                "Что проверяем: у объектов изоляции задана толщина.",
                "Критерий: нет пустой изоляции, если изоляция задана объектом."
            };
            insulationChecks.Add(insulationThickness);

            insulationGroup.Checks = insulationChecks;
            groups.Add(insulationGroup);

            // The final OV group combines system membership with the two EIR checks. Its Title
            // number "7)" is literal text.
            CheckerWindow.CheckGroupSpec eirGroup = new CheckerWindow.CheckGroupSpec();
            eirGroup.Title = "7) Системы, классификация и параметры EIR";
            eirGroup.ReportTitle = "Системы, классификация и EIR";

            System.Collections.Generic.List<CheckerWindow.CheckSpec> eirChecks = new System.Collections.Generic.List<CheckerWindow.CheckSpec>();

            // The area code SYS sits in the EIR group here, while in GetVkStageSpecs the SYS
            // checks form their own group.
            CheckerWindow.CheckSpec systemBinding = new CheckerWindow.CheckSpec();
            systemBinding.Id = "OV-SYS-001";
            systemBinding.Title = "7.1. Принадлежность системе";
            systemBinding.ReportTitle = "Принадлежность системе";
            systemBinding.ShortName = "Элементы вне системы";
            systemBinding.ReportHint = "У воздуховодов и оборудования задана система Supply/Exhaust и т.п.";
            systemBinding.DescriptionLines = new string[] {
                "Что проверяем: системное имя/тип у элементов ОВ.",
                "Критерий: нет элементов без системы."
            };
            eirChecks.Add(systemBinding);

            // Same Id as the VK EIR check, but the hint lists OV attributes such as flow and size
            // in place of diameter and slope.
            CheckerWindow.CheckSpec eirParams = new CheckerWindow.CheckSpec();
            eirParams.Id = "AR-EIR-001";
            eirParams.Title = "7.2. Проверка параметров по EIR";
            eirParams.ReportTitle = "Проверка параметров по EIR";
            eirParams.ShortName = "Параметры по EIR";
            eirParams.ReportHint = "Код классификатора, марка, наименование, система, уровень, секция/корпус, расход и габарит";
            eirParams.DescriptionLines = new string[] {
                "Что: проверяются обязательные атрибуты из EIR-матрицы.",
                "Критерий: обязательные параметры заполнены."
            };
            eirChecks.Add(eirParams);

            // Identical to the VK AR-EIR-002 spec except for the "7.3." Title number.
            CheckerWindow.CheckSpec eirUserParams = new CheckerWindow.CheckSpec();
            eirUserParams.Id = "AR-EIR-002";
            eirUserParams.Title = "7.3. Пользовательские параметры";
            eirUserParams.ReportTitle = "Пользовательские параметры";
            eirUserParams.ShortName = "Пользовательские параметры";
            eirUserParams.ReportHint = "Проверяет пользовательский набор обязательных атрибутов";
            eirUserParams.DescriptionLines = new string[] {
                "Что: пользовательский набор обязательных параметров.",
                "Критерий: выбранные параметры заполнены."
            };
            eirChecks.Add(eirUserParams);

            eirGroup.Checks = eirChecks;
            groups.Add(eirGroup);

            // Returns six groups holding sixteen checks in total.
            return groups;
        }
    }
}
