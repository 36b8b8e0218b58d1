/*
 * Tests that build Revit-style documents with the statically imported builder helpers, run checks
 * through the engine, and assert on the rows that come back. Each test arranges elements, phases,
 * levels, warnings or MEP connectors, then describes checks as rule dictionaries with target
 * categories, or as the JSON checkset text below. It calls Run once and picks rows by check id,
 * comparing status, element id, counts, current and expected values and message. Tests share no
 * state except the JSON constant. The culture test changes the process-wide CurrentCulture and
 * restores it in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Xunit;
using static BimModelChecker.Tests.ModelBuilder;

namespace BimModelChecker.Tests;

public class RuleEngineTests
{
    /// <summary>
    /// Five checks: a parameter rule whose target uses the "$walls" category set, a level rule, a
    /// manual review, a pinned-element statistic with a limit of 100, and a disabled check that
    /// must produce no row. emptyValues lists placeholder strings to treat as blank.
    /// </summary>
    private const string ChecksetJson = """
        {
          "schemaVersion": "1.0",
          "checksetId": "AR-TEST",
          "checksetName": "АР: проверка",
          "discipline": "АР",
          "globalParameters": { "emptyValues": ["<Нет>", "-"] },
          "categorySets": { "walls": ["OST_Walls"] },
          "checks": [
            { "id": "AR-PAR-001", "groupId": "G03_PARAMETERS", "name": "Марка заполнена", "enabled": true, "required": true,
              "severity": "Error", "automation": "automatic",
              "target": { "scope": "Document", "categories": ["$walls"] },
              "rule": { "type": "parameterNotEmpty", "name": "Mark", "aliases": ["Марка"] },
              "failureMessage": "Не заполнена марка." },
            { "id": "AR-LVL-001", "groupId": "G02_LEVELS_COORDINATES", "name": "Элементам назначен уровень", "enabled": true,
              "severity": "Error", "target": { "scope": "Document", "categories": ["OST_Walls"] },
              "rule": { "type": "levelAssigned" }, "failureMessage": "У элемента не найден назначенный уровень." },
            { "id": "AR-MAN-001", "groupId": "G09_MANUAL", "name": "Отметки", "enabled": true, "severity": "Warning",
              "automation": "manual", "rule": { "type": "manualReview", "expectedResult": "Проверьте отметки вручную." } },
            { "id": "AR-HLT-004", "groupId": "G99_MODEL_STATISTICS", "name": "Статистика закреплённых элементов", "enabled": true,
              "severity": "Warning", "rule": { "type": "pinnedElementCount", "warningLimit": 100 } },
            { "id": "AR-OFF-001", "groupId": "G09_MANUAL", "name": "Выключена", "enabled": false,
              "rule": { "type": "levelAssigned" } }
          ]
        }
        """;

    /// <summary>
    /// Runs the full path from a file on disk through a parameter mapping and a phase filter. With
    /// mapping and filter applied, only the wall named bad should fail the parameter and level
    /// checks.
    /// </summary>
    [Fact]
    public void Run_LoadedCheckset_WithMappingsAndPhaseFilter_GivesTheStatusesTheRulesDecide()
    {
        // The using declaration disposes the temporary folder when the test ends.
        using var folder = new TempFolder();
        // Saved on Windows: CRLF line ends and a byte order mark.
        File.WriteAllText(folder.File("ar.json"), ChecksetJson.Replace("\n", "\r\n"), new System.Text.UTF8Encoding(true));
        // The asserts below hold only if Load reads the byte order mark and CRLF text written just
        // above.
        var checkset = new JsonChecksetService().Load(folder.File("ar.json"));
        var doc = NewDocument();
        var existing = doc.Phase("Существующие");
        var newPhase = doc.Phase("Новая конструкция");
        var level = doc.Level("Этаж 1");
        // Passes every check: the mapped ADSK_Марка parameter is filled, it has a level, and it
        // sits in the filtered phase.
        var good = doc.Wall(Text("ADSK_Марка", "С-1"));
        good.LevelId = level.Id;
        good.CreatedPhaseId = existing.Id;
        // Mark is filled, but the mapping sends the rule to ADSK_Марка, which is missing.
        var bad = doc.Wall(Text("Mark", "С-2"));
        // It has no LevelId, so it also fails AR-LVL-001.
        bad.CreatedPhaseId = existing.Id;
        // Created in the other phase, so the filter leaves it out: no rows, and it does not count
        // toward the totals asserted below.
        var later = doc.Wall();
        later.CreatedPhaseId = newPhase.Id;

        // The mapping renames Mark to ADSK_Марка for the engine, and only the existing phase is
        // kept.
        var rows = Run(doc, checkset, new Dictionary<string, string> { ["Mark"] = "ADSK_Марка" }, new[] { existing.Id() });

        var mark = Assert.Single(rows.Of("AR-PAR-001"));
        // TotalCount 2 is good plus bad once later is filtered out; FilledCount 1 is good alone.
        Assert.Equal((CheckStatuses.Failed, bad.Id(), 2, 1), (mark.Status, mark.ElementId!.Value, mark.TotalCount, mark.FilledCount));
        Assert.Equal("Не заполнена марка.", mark.Message);
        var levelRow = Assert.Single(rows.Of("AR-LVL-001"));
        Assert.Equal((CheckStatuses.Failed, bad.Id()), (levelRow.Status, levelRow.ElementId!.Value));
        var manual = Assert.Single(rows.Of("AR-MAN-001"));
        Assert.Equal((CheckStatuses.Manual, "Проверьте отметки вручную."), (manual.Status, manual.Message));
        var pinned = Assert.Single(rows.Of("AR-HLT-004"));
        // No element is pinned in this test, so the count is within the limit; ExpectedValue shows
        // warningLimit 100 as "<= 100".
        Assert.Equal((CheckStatuses.Passed, "<= 100"), (pinned.Status, pinned.ExpectedValue));
        Assert.Empty(rows.Of("AR-OFF-001"));
        // Every row carries the title of the document that NewDocument creates.
        Assert.All(rows, r => Assert.Equal("Тестовая модель", r.DocumentTitle));
    }

    /// <summary>
    /// Five walls, each filling Mark a different way: directly, with an empty placeholder, through
    /// the alias Марка, through the type's parameter, and not at all.
    /// </summary>
    [Fact]
    public void FillRule_CountsEmptyValuesAsUnfilled_AndFindsAliasesAndTypeParameters()
    {
        var doc = NewDocument();
        // The type carries Mark; the wall given this TypeId below has no parameters of its own, so
        // its value must come from the type.
        var type = doc.Add(new ElementType { Name = "Стена 200" }.With(Text("Mark", "М-4")));
        doc.Wall(Text("Mark", "М-1"));
        var placeholder = doc.Wall(Text("Mark", "<Нет>"));
        doc.Wall(Text("Марка", "М-3"));
        doc.Wall().TypeId = type.Id;
        var missing = doc.Wall();
        var checkset = Checkset(Check("AR-PAR-001", Rule("parameterNotEmpty", ("name", "Mark"), ("aliases", new[] { "Марка" })), new[] { "OST_Walls" }));
        // Replaces the empty values for this checkset, so only "<Нет>" counts as blank.
        checkset.globalParameters["emptyValues"] = new[] { "<Нет>" };

        var rows = Run(doc, checkset);

        // Only the placeholder wall and the wall with no Mark fail, in the order the walls were
        // added.
        Assert.Equal(new[] { placeholder.Id(), missing.Id() }, rows.Select(r => r.ElementId!.Value));
        // Every row carries the check totals: 3 of 5 walls filled gives 60.0 percent, and 2 walls
        // are issues.
        Assert.All(rows, r => Assert.Equal((CheckStatuses.Failed, 5, 3, 60.0, 2), (r.Status, r.TotalCount, r.FilledCount, r.FilledPercent!.Value, r.IssueCount!.Value)));
        // The placeholder is reported as its raw text, and an absent parameter as an empty string.
        Assert.Equal(new[] { "<Нет>", "" }, rows.Select(r => r.CurrentValue));
    }

    /// <summary>
    /// A mapping deleted from the profile must make the check report a configuration problem, not
    /// blame every wall for an empty Mark.
    /// </summary>
    [Fact]
    public void DeletedMappingOfAnAttribute_IsAConfigurationError_NotAnUnfilledParameter()
    {
        var service = new ParameterMappingProfileService();
        // The profile starts with both mappings, Mark to ADSK_Марка and Name to Name.
        var profile = service.Reconcile(null!, new Dictionary<string, string> { ["Mark"] = "ADSK_Марка", ["Name"] = "Name" });
        // Drops the Mark row, so the engine mappings built next have no entry for Mark.
        var edited = service.ReplaceRows(profile, profile.Rows.Where(r => r.Key != "Mark"));
        var mappings = service.BuildEngineMappings(edited);
        var doc = NewDocument();
        // Both parameters are filled on the wall, so any failure of AR-PAR-001 comes from the
        // mapping, not the data.
        doc.Wall(Text("ADSK_Марка", "С-1"), Text("Name", "Стена"));
        var checkset = Checkset(
            Check("AR-PAR-001", Rule("parameterNotEmpty", ("name", "Mark")), new[] { "OST_Walls" }),
            Check("AR-PAR-002", Rule("parameterNotEmpty", ("name", "Name")), new[] { "OST_Walls" }));

        var rows = Run(doc, checkset, mappings);

        var mark = Assert.Single(rows.Of("AR-PAR-001"));
        // One row per check, with no element id and no issue count.
        Assert.Equal((CheckStatuses.ConfigurationError, (long?)null, (int?)null), (mark.Status, mark.ElementId, mark.IssueCount));
        Assert.Equal(CheckStatuses.Passed, rows.Only("AR-PAR-002"));
    }

    /// <summary>
    /// A value equal to the threshold must fail: 0.05 fails against 0.05, while 0.1 under the alias
    /// and the text "0.2" pass.
    /// </summary>
    [Fact]
    public void GreaterThanRules_PassOnlyValuesStrictlyAboveTheThreshold()
    {
        var doc = NewDocument();
        var atLimit = doc.Add(BuiltInCategory.OST_DuctInsulations, new Parameter("Thickness", 0.05));
        doc.Add(BuiltInCategory.OST_DuctInsulations, new Parameter("Толщина", 0.1));
        doc.Add(BuiltInCategory.OST_DuctInsulations, Text("Thickness", "0.2"));
        // Has no thickness at all, so it fails the same way as the value at the limit.
        var missing = doc.Add(BuiltInCategory.OST_DuctInsulations);
        // Width is set through its built-in parameter and named by the alias Ширина, and height by
        // the alias Высота.
        doc.Add(BuiltInCategory.OST_CableTray, new Parameter("Ширина", 0.3, BuiltInParameter.RBS_CURVE_WIDTH_PARAM), new Parameter("Высота", 0.1));
        // No threshold is given to allParametersGreaterThan, and this tray's 0.0 height is the
        // only size the asserts expect to fail.
        var flat = doc.Add(BuiltInCategory.OST_CableTray, new Parameter("Ширина", 0.3, BuiltInParameter.RBS_CURVE_WIDTH_PARAM), new Parameter("Высота", 0.0));
        // Each entry names one size and its aliases; the row reports the failing size by this
        // name, not by the alias found.
        var sizes = new[]
        {
            new Dictionary<string, object> { ["name"] = "Width", ["aliases"] = new[] { "Ширина", "Cable Tray Width" } },
            new Dictionary<string, object> { ["name"] = "Height", ["aliases"] = new[] { "Высота", "Cable Tray Height" } }
        };

        var rows = Run(doc,
            Check("OV-INS-001", Rule("parameterGreaterThan", ("name", "Thickness"), ("aliases", new[] { "Толщина" }), ("value", 0.05)), new[] { "OST_DuctInsulations" }),
            Check("EOM-TRAY-001", Rule("allParametersGreaterThan", ("parameters", sizes)), new[] { "OST_CableTray" }));

        var thickness = rows.Of("OV-INS-001");
        // Among the four insulation elements, only the value at the limit and the missing
        // parameter fail.
        Assert.Equal(new[] { atLimit.Id(), missing.Id() }, thickness.Select(r => r.ElementId!.Value));
        // 4 insulation elements, 2 of them above 0.05.
        Assert.All(thickness, r => Assert.Equal((4, 2), (r.TotalCount, r.FilledCount)));
        var tray = Assert.Single(rows.Of("EOM-TRAY-001"));
        // Counts are 4 and 3, which fits counting each of the two sizes on each of the two trays,
        // with one zero height.
        Assert.Equal((flat.Id(), "Height", 4, 3), (tray.ElementId!.Value, tray.ParameterName, tray.TotalCount, tray.FilledCount));
    }

    /// <summary>
    /// The global is stored as a double and referenced as "$minThickness". Under ru-RU the decimal
    /// separator is a comma, so reading 0.05 as culture-sensitive text would give another
    /// threshold.
    /// </summary>
    [Fact]
    public void NumericGlobal_IsReadTheSameWhateverTheMachineCulture()
    {
        var doc = NewDocument();
        // Below the 0.05 threshold, so it must be the single failing row; 0.1 passes.
        var thin = doc.Add(BuiltInCategory.OST_DuctInsulations, new Parameter("Thickness", 0.04));
        doc.Add(BuiltInCategory.OST_DuctInsulations, new Parameter("Thickness", 0.1));
        var checkset = Checkset(Check("OV-INS-001", Rule("parameterGreaterThan", ("name", "Thickness"), ("value", "$minThickness")), new[] { "OST_DuctInsulations" }));
        checkset.globalParameters["minThickness"] = 0.05;
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // Set inside try so the finally block always puts the machine culture back for the
            // other tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
            var row = Assert.Single(Run(doc, checkset));
            Assert.Equal((thin.Id(), CheckStatuses.Failed), (row.ElementId!.Value, row.Status));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>
    /// Filters chosen by failure definition name must count matching warnings, and a keyword filter
    /// only yields a manual review.
    /// </summary>
    [Fact]
    public void WarningCount_ExactFilterCountsWarnings_KeywordFilterOnlyAsksForReview()
    {
        var doc = NewDocument();
        var w1 = doc.Wall();
        var w2 = doc.Wall();
        var room = doc.Add(BuiltInCategory.OST_Rooms);
        doc.PostFailure(new FailureMessage(BuiltInFailures.OverlapFailures.WallsOverlap, "Стены перекрываются.", new[] { w1.Id, w2.Id }));
        doc.PostFailure(new FailureMessage(BuiltInFailures.RoomFailures.RoomNotEnclosedRooms, "Помещение не замкнуто.", new[] { room.Id }));
        // Names are written as class and member of BuiltInFailures. DuplicateInstances is listed
        // but never posted here, so only the wall overlap matches.
        var byName = new Dictionary<string, object> { ["failureDefinitions"] = new[] { "OverlapFailures.DuplicateInstances", "OverlapFailures.WallsOverlap" } };
        var byText = new Dictionary<string, object> { ["keywords"] = new[] { "не замкнуто" } };
        // FloorsOverlap is never posted, so this filter matches nothing.
        var byGuid = new[] { BuiltInFailures.OverlapFailures.FloorsOverlap.Guid.ToString() };

        // With no severity, the keyword check still asks for review, and the GUID check passes
        // with zero issues.
        var rows = Run(doc,
            Check("AR-HLT-001", Rule("warningCount", ("value", 0), ("filter", byName)), severity: "Warning"),
            Check("AR-HLT-007", Rule("warningCount", ("value", 0), ("filter", byText))),
            Check("AR-HLT-008", Rule("warningCount", ("value", 0), ("failureDefinitionIds", byGuid))));

        var overlap = rows.Of("AR-HLT-001");
        // The single overlap warning produces a row for each of its two walls.
        Assert.Equal(new[] { w1.Id(), w2.Id() }, overlap.Select(r => r.ElementId!.Value));
        // One warning on two walls is one issue.
        Assert.All(overlap, r => Assert.Equal((CheckStatuses.Warning, 1, "1"), (r.Status, r.IssueCount!.Value, r.CurrentValue)));
        var keyword = Assert.Single(rows.Of("AR-HLT-007"));
        // The row points at the room named in the matching warning.
        Assert.Equal((CheckStatuses.Manual, room.Id()), (keyword.Status, keyword.ElementId!.Value));
        var floors = Assert.Single(rows.Of("AR-HLT-008"));
        Assert.Equal((CheckStatuses.Passed, 0), (floors.Status, floors.IssueCount!.Value));
    }

    /// <summary>
    /// Only the phase named first is kept. The warning on the later wall is dropped, while the
    /// duplicates warning names no element and so is still counted.
    /// </summary>
    [Fact]
    public void WarningCount_WithPhases_DropsWarningsOfOtherPhases_KeepsWarningsWithoutElements()
    {
        var doc = NewDocument();
        var first = doc.Phase("Стадия 1");
        var second = doc.Phase("Стадия 2");
        var later = doc.Wall();
        later.CreatedPhaseId = second.Id;
        doc.PostFailure(new FailureMessage(BuiltInFailures.OverlapFailures.WallsOverlap, "Стены перекрываются.", new[] { later.Id }));
        // An empty element list means no phase can be found for this warning.
        doc.PostFailure(new FailureMessage(BuiltInFailures.OverlapFailures.DuplicateInstances, "Дубликаты.", new ElementId[0]));
        var filter = new Dictionary<string, object> { ["failureDefinitions"] = new[] { "OverlapFailures.DuplicateInstances", "OverlapFailures.WallsOverlap" } };

        var rows = Run(doc, Checkset(Check("AR-HLT-001", Rule("warningCount", ("value", 0), ("filter", filter)))), null, new[] { first.Id() });

        var row = Assert.Single(rows);
        // One counted warning against the limit of 0 gives Failed, with no element id to report.
        Assert.Equal((CheckStatuses.Failed, "1", (long?)null), (row.Status, row.CurrentValue, row.ElementId));
        // The message notes that the phase could not be determined.
        Assert.Contains("Стадия не определима", row.Message);
    }

    /// <summary>
    /// Only the wall and door count as pinned: 2 &gt; 1 warns on each of them, while 2 &lt;= 2
    /// passes, so the limit is inclusive.
    /// </summary>
    [Fact]
    public void PinnedElementCount_LimitIsInclusive_AndGridsLinksAndViewsAreNotCounted()
    {
        var doc = NewDocument();
        // The objects that must not be counted get a model category, so only their kind can leave
        // them out.
        var category = new Category(BuiltInCategory.OST_GenericModel, "Прочее");
        var wall = doc.Wall();
        var door = doc.Add(BuiltInCategory.OST_Doors);
        // Sets both flags in one chained assignment.
        wall.Pinned = door.Pinned = true;
        // An unpinned wall, which must not be counted.
        doc.Wall();
        doc.Add(new Grid { Category = category, Pinned = true });
        doc.Add(new RevitLinkInstance { Category = category, Pinned = true });
        doc.Add(new ImportInstance { Category = category, Pinned = true, IsLinked = true });
        doc.Add(new View { Category = category, Pinned = true, ViewType = ViewType.FloorPlan });

        var rows = Run(doc,
            Check("AR-HLT-004", Rule("pinnedElementCount", ("warningLimit", 1)), severity: "Warning"),
            Check("KR-HLT-004", Rule("pinnedElementCount", ("warningLimit", 2)), severity: "Warning"));

        var over = rows.Of("AR-HLT-004");
        Assert.Equal(new[] { wall.Id(), door.Id() }, over.Select(r => r.ElementId!.Value));
        // Each row repeats the total of 2 and shows the limit as "<= 1".
        Assert.All(over, r => Assert.Equal((CheckStatuses.Warning, 2, "2", "<= 1"), (r.Status, r.IssueCount!.Value, r.CurrentValue, r.ExpectedValue)));
        var within = Assert.Single(rows.Of("KR-HLT-004"));
        Assert.Equal((CheckStatuses.Passed, 0), (within.Status, within.IssueCount!.Value));
    }

    /// <summary>
    /// Of six views and sheets, only the unplaced floor plan and the section are reported; 2 is
    /// over the limit of 1, so both rows warn.
    /// </summary>
    [Fact]
    public void UnplacedViewCount_SkipsViewsOnSheetsTemplatesSheetsAndSchedules()
    {
        var doc = NewDocument();
        var onSheet = doc.Add(new View { Name = "План 1", ViewType = ViewType.FloorPlan });
        var schedule = doc.Add(new View { Name = "Спецификация", ViewType = ViewType.Schedule });
        var loose = doc.Add(new View { Name = "План 2", ViewType = ViewType.FloorPlan });
        var section = doc.Add(new View { Name = "Разрез 1", ViewType = ViewType.Section });
        doc.Add(new View { Name = "Шаблон", ViewType = ViewType.FloorPlan, IsTemplate = true });
        doc.Add(new ViewSheet { Name = "Лист 1" });
        // Placing the plan on a sheet through a viewport takes it out of the count.
        doc.Add(new Viewport { ViewId = onSheet.Id });
        // The schedule is placed on a sheet as well.
        doc.Add(new ScheduleSheetInstance { ScheduleId = schedule.Id });

        var rows = Run(doc, Check("AR-HLT-005", Rule("unplacedViewCount", ("warningLimit", 1)), severity: "Warning"));

        Assert.Equal(new[] { loose.Id(), section.Id() }, rows.Select(r => r.ElementId!.Value));
        // Category is the display name of the view's type, and TypeName is the view's own name, as
        // the next assert shows.
        Assert.Equal(new[] { "Планы этажей", "Разрезы" }, rows.Select(r => r.Category));
        Assert.Equal(new[] { "План 2", "Разрез 1" }, rows.Select(r => r.TypeName));
        Assert.All(rows, r => Assert.Equal((CheckStatuses.Warning, "2"), (r.Status, r.CurrentValue)));
    }

    [Fact]
    public void CountRules_ReportUnpinnedGridsAndLinks_ImportsAndInPlaceFamilies()
    {
        var doc = NewDocument();
        // Run before anything is added: with no grids or links the check is NotApplicable.
        Assert.Equal(CheckStatuses.NotApplicable, Run(doc, Check("AR-HLT-006", Rule("gridsAndLinksPinned"))).Only("AR-HLT-006"));
        // A pinned grid, which produces no row.
        doc.Add(new Grid { Name = "А", Pinned = true });
        var grid = doc.Add(new Grid { Name = "Б" });
        var link = doc.Add(new RevitLinkInstance { Name = "КР.rvt" });
        // A linked CAD import is reported by the pinning check but is left out of cadImportCount
        // with onlyNotLinked.
        var cadLink = doc.Add(new ImportInstance { Name = "Подоснова.dwg", IsLinked = true });
        var cadImport = doc.Add(new ImportInstance { Name = "Узел.dwg" });
        var inPlace = doc.Add(new Family { Name = "Стена по месту", IsInPlace = true });
        var loadable = doc.Add(new Family { Name = "Шкаф" });
        var inPlaceType = doc.Add(new FamilySymbol { Name = "Стена по месту", Family = inPlace });
        var loadableType = doc.Add(new FamilySymbol { Name = "Шкаф 600", Family = loadable });
        // Two instances use the in-place type and one uses the loadable type; only this wall falls
        // in the included categories and comes from an in-place family.
        var wall = doc.Add(new FamilyInstance { Category = new Category(BuiltInCategory.OST_Walls, "Стены"), Symbol = inPlaceType });
        doc.Add(new FamilyInstance { Category = new Category(BuiltInCategory.OST_Furniture, "Мебель"), Symbol = inPlaceType });
        doc.Add(new FamilyInstance { Category = new Category(BuiltInCategory.OST_Walls, "Стены"), Symbol = loadableType });

        var rows = Run(doc,
            Check("AR-HLT-006", Rule("gridsAndLinksPinned")),
            Check("AR-HLT-003", Rule("cadImportCount", ("onlyNotLinked", true))),
            Check("AR-HLT-002", Rule("inPlaceFamilyCount", ("includeCategories", new[] { "OST_Walls", "OST_Floors" }))));

        Assert.Equal(new[] { grid.Id(), link.Id(), cadLink.Id() }, rows.Of("AR-HLT-006").Select(r => r.ElementId!.Value));
        Assert.All(rows.Of("AR-HLT-006"), r => Assert.Equal(CheckStatuses.Failed, r.Status));
        var import = Assert.Single(rows.Of("AR-HLT-003"));
        // The message gives the check id and the issue count.
        Assert.Equal((cadImport.Id(), CheckStatuses.Failed, 1, "Замечание AR-HLT-003: 1."), (import.ElementId!.Value, import.Status, import.IssueCount!.Value, import.Message));
        var family = Assert.Single(rows.Of("AR-HLT-002"));
        // Both family and type name come from the in-place family and its symbol.
        Assert.Equal((wall.Id(), "Стена по месту", "Стена по месту"), (family.ElementId!.Value, family.FamilyName, family.TypeName));
    }

    /// <summary>
    /// Each way an element can reference a level is tried, and the regex check flags only the level
    /// whose name contains копия.
    /// </summary>
    [Fact]
    public void LevelRules_AcceptOnlyReferencesToLevels_AndRejectAuxiliaryLevelNames()
    {
        var doc = NewDocument();
        var floor = doc.Level("Этаж 1");
        var copy = doc.Level("Этаж 1 - копия");
        var direct = doc.Wall();
        direct.LevelId = floor.Id;
        // Hosted directly on a level through the free host parameter, this door counts as
        // assigned.
        doc.Add(BuiltInCategory.OST_Doors, new Parameter("Основа", floor.Id, BuiltInParameter.INSTANCE_FREE_HOST_PARAM));
        // Points at the copy level through a parameter named Уровень, so it passes AR-LVL-001 and
        // is caught by AR-LVL-002.
        var byName = doc.Add(BuiltInCategory.OST_Doors, new Parameter("Уровень", copy.Id));
        // Hosted on a wall rather than on a level, so it has no level of its own and is the one
        // unassigned element.
        var onWall = doc.Add(BuiltInCategory.OST_Doors, new Parameter("Основа", direct.Id, BuiltInParameter.INSTANCE_FREE_HOST_PARAM));
        var categories = new[] { "OST_Walls", "OST_Doors" };
        var checkset = Checkset(
            Check("AR-LVL-001", Rule("levelAssigned"), categories),
            Check("AR-LVL-002", Rule("levelNameDoesNotMatch", ("value", "$forbiddenAuxiliaryLevelNameRegex")), categories, "Warning"));
        // Case-insensitive pattern; "Этаж 1 - копия" matches on копия.
        checkset.globalParameters["forbiddenAuxiliaryLevelNameRegex"] = "(?i)(копия|временн|рабоч)";

        var rows = Run(doc, checkset);

        var unassigned = Assert.Single(rows.Of("AR-LVL-001"));
        // 4 elements are checked (the wall and three doors), and 3 have a level.
        Assert.Equal((onWall.Id(), CheckStatuses.Failed, 4, 3), (unassigned.ElementId!.Value, unassigned.Status, unassigned.TotalCount, unassigned.FilledCount));
        var auxiliary = Assert.Single(rows.Of("AR-LVL-002"));
        // The Level column carries the name that matched the pattern.
        Assert.Equal((byName.Id(), CheckStatuses.Warning, "Этаж 1 - копия"), (auxiliary.ElementId!.Value, auxiliary.Status, auxiliary.Level));
    }

    [Fact]
    public void DistanceFromOrigin_MeasuresTheFarthestTransformedCornerInMeters()
    {
        // Only the wall whose transformed box reaches past 1.5 m fails, and the wall with no box
        // is NotApplicable.
        var doc = NewDocument();
        // Its Max corner (3, 3, 0) ft lies about 4.24 ft, about 1.29 m, from the origin, under the
        // limit, so it gets no row.
        doc.Wall().Extents = new BoundingBoxXYZ { Max = new XYZ(3, 3, 0) };
        var far = doc.Wall();
        // The transform's origin (2, 3, 0) shifts the corner (1, 1, 0) to (3, 4, 0).
        far.Extents = new BoundingBoxXYZ { Max = new XYZ(1, 1, 0), Transform = new Transform { Origin = new XYZ(2, 3, 0) } };
        var noBox = doc.Wall();

        var rows = Run(doc, Check("AR-LOC-001", Rule("boundingBoxDistanceFromProjectOrigin", ("valueMeters", 1.5)), new[] { "OST_Walls" }));

        Assert.Equal(new[] { CheckStatuses.Failed, CheckStatuses.NotApplicable }, rows.Select(r => r.Status));
        Assert.Equal(new long?[] { far.Id(), noBox.Id() }, rows.Select(r => r.ElementId));
        // The corner (3, 4, 0) ft is 5 ft = 1.524 m away.
        Assert.Equal(1.524, double.Parse(rows[0].CurrentValue), 6);
        // The wall with no box is left out of the total of 2, and 1 wall passes.
        Assert.All(rows, r => Assert.Equal((2, 1), (r.TotalCount, r.FilledCount)));
    }

    /// <summary>
    /// Only elements actually in a system whose type has an allowed classification pass; a
    /// connector's declared PipeSystemType alone is not enough.
    /// </summary>
    [Fact]
    public void SystemAssigned_AcceptsOnlyRealSystemsOfTheAllowedClassification()
    {
        var doc = NewDocument();
        var sprinkler = doc.Add(new MEPSystemType { Name = "Спринклерная", SystemClassification = MEPSystemClassification.FireProtectWet });
        var water = doc.Add(new MEPSystemType { Name = "В1", SystemClassification = MEPSystemClassification.DomesticColdWater });
        var fireSystem = doc.Add(new PipingSystem { Name = "АПТ 1", TypeId = sprinkler.Id });
        var waterSystem = doc.Add(new PipingSystem { Name = "В1 1", TypeId = water.Id });
        var inFire = Valve(doc, fireSystem, PipeSystemType.FireProtectWet);
        var inWater = Valve(doc, waterSystem, PipeSystemType.DomesticColdWater);
        // Declares a fire protection type but belongs to no system, and is expected to fail.
        var unassigned = Valve(doc, null, PipeSystemType.FireProtectWet);
        // Has no MEP model and no connectors, so the check cannot decide and asks for manual
        // review.
        var noConnectors = doc.Add(new FamilyInstance { Category = new Category(BuiltInCategory.OST_PipeAccessory, "Арматура") });
        var allowed = new[] { "FireProtectWet", "FireProtectDry", "FireProtectPreaction", "FireProtectOther" };

        var rows = Run(doc, Check("PT-SYS-001", Rule("systemAssigned", ("domains", new[] { "Piping" }), ("allowedSystemClassifications", allowed)), new[] { "OST_PipeAccessory" }));

        Assert.DoesNotContain(rows, r => r.ElementId == inFire.Id());
        Assert.Equal(
            new[] { (inWater.Id(), CheckStatuses.Failed), (unassigned.Id(), CheckStatuses.Failed), (noConnectors.Id(), CheckStatuses.Manual) },
            rows.Select(r => (r.ElementId!.Value, r.Status)));
        // The current value names the system the valve actually belongs to.
        Assert.Contains("В1 1", rows[0].CurrentValue);
        // 4 accessories are checked, and only the valve in the sprinkler system passes.
        Assert.All(rows, r => Assert.Equal((4, 1), (r.TotalCount, r.FilledCount)));
    }

    /// <summary>
    /// With no domains given, the pipe is asked for a system and the cable tray is not.
    /// </summary>
    [Fact]
    public void SystemAssigned_AsksPipesForASystem_ButNotCableTrays()
    {
        var doc = NewDocument();
        // One unconnected piping connector and no system set, so the pipe fails.
        var pipe = Pipe(doc, false);
        var tray = doc.Add(new MEPCurve { Category = new Category(BuiltInCategory.OST_CableTray, "Кабельные лотки") });
        tray.ConnectorManager.Connectors.Add(new Connector { Id = 1, Domain = Domain.DomainCableTrayConduit, ConnectorType = ConnectorType.End });

        var rows = Run(doc, Check("VK-SYS-001", Rule("systemAssigned"), new[] { "OST_PipeCurves", "OST_CableTray" }));

        var row = Assert.Single(rows, r => r.Status != CheckStatuses.NotApplicable);
        Assert.Equal((pipe.Id(), CheckStatuses.Failed), (row.ElementId!.Value, row.Status));
        // The tray may appear only as NotApplicable.
        Assert.DoesNotContain(rows, r => r.ElementId == tray.Id() && r.Status != CheckStatuses.NotApplicable);
    }

    /// <summary>
    /// Only the pipe with an open connector warns; the accessory with just an electrical connector
    /// is counted as out of scope.
    /// </summary>
    [Fact]
    public void MepConnectivity_WarnsAboutOpenConnectors_AndLeavesOtherDomainsOut()
    {
        var doc = NewDocument();
        var open = Pipe(doc, true, false);
        Pipe(doc, true, true);
        var cable = doc.Add(new FamilyInstance { Category = new Category(BuiltInCategory.OST_PipeAccessory, "Арматура"), MEPModel = new MEPModel { ConnectorManager = new ConnectorManager() } });
        cable.MEPModel.ConnectorManager.Connectors.Add(new Connector { Id = 1, Domain = Domain.DomainElectrical, ConnectorType = ConnectorType.End });

        var rows = Run(doc, Check("VK-SYS-002", Rule("mepConnectivity", ("domains", new[] { "Piping" })), new[] { "OST_PipeCurves", "OST_PipeAccessory" }, "Warning"));

        var row = Assert.Single(rows);
        // "1 из 2" means one of the pipe's two connectors is connected; 2 pipes are in scope and 1
        // is fully connected.
        Assert.Equal((open.Id(), CheckStatuses.Warning, "1 из 2", 2, 1), (row.ElementId!.Value, row.Status, row.CurrentValue, row.TotalCount, row.FilledCount));
        // The closing text counts the accessory whose only connector is outside the Piping domain.
        Assert.EndsWith("Вне области этой проверки: 1 элементов.", row.Message);
    }

    /// <summary>
    /// The summary checks are listed before the checks they reference, yet they see those results,
    /// so dependencies run first.
    /// </summary>
    [Fact]
    public void ReferencedChecks_RunAfterTheirDependencies_AndDoNotAcceptUnconfirmedResults()
    {
        var doc = NewDocument();
        // The unpinned grid fails AR-HLT-006 and the wall with no level fails AR-LVL-001, so the
        // summary lists both.
        doc.Add(new Grid { Name = "А" });
        doc.Wall();
        var summary = Rule("referencedChecksPassed", ("checkIds", new[] { "AR-HLT-006", "AR-LVL-001" }), ("allowedStatuses", new[] { "Passed" }));
        // A Manual result is in neither allowed status, so the summary cannot confirm it and asks
        // for review.
        var withManual = Rule("referencedChecksPassed", ("checkIds", new[] { "AR-MAN-001" }), ("allowedStatuses", new[] { "Passed", "Failed" }));
        // Refers to a check id that is not in the run.
        var missing = Rule("referencedChecksPassed", ("checkIds", new[] { "AR-NOT-RUN" }), ("allowedStatuses", new[] { "Passed" }));

        var rows = Run(doc,
            Check("AR-SUM-001", summary),
            Check("AR-SUM-002", withManual),
            Check("AR-SUM-003", missing),
            Check("AR-HLT-006", Rule("gridsAndLinksPinned")),
            Check("AR-LVL-001", Rule("levelAssigned"), new[] { "OST_Walls" }),
            Check("AR-MAN-001", Rule("manualReview", ("expectedResult", "Вручную."))));

        var blocked = Assert.Single(rows.Of("AR-SUM-001"));
        Assert.Equal((CheckStatuses.Failed, "Не пройдены обязательные проверки: AR-HLT-006, AR-LVL-001"), (blocked.Status, blocked.Message));
        Assert.Equal(CheckStatuses.Manual, rows.Only("AR-SUM-002"));
        Assert.Equal(CheckStatuses.ConfigurationError, rows.Only("AR-SUM-003"));
    }

    /// <summary>
    /// A rule type the engine does not know gets NotSupported, and the run goes on with the next
    /// check.
    /// </summary>
    [Fact]
    public void UnknownRuleType_IsNotSupported_WhileTheOtherChecksStillRun()
    {
        var doc = NewDocument();
        doc.Wall().LevelId = doc.Level("Этаж 1").Id;

        var rows = Run(doc, Check("AR-NEW-001", Rule("roomAreaPositive"), new[] { "OST_Rooms" }), Check("AR-LVL-001", Rule("levelAssigned"), new[] { "OST_Walls" }));

        var row = Assert.Single(rows.Of("AR-NEW-001"));
        Assert.Equal((CheckStatuses.NotSupported, (int?)null), (row.Status, row.IssueCount));
        // The message names the unknown type.
        Assert.Contains("roomAreaPositive", row.Message);
        Assert.Equal(CheckStatuses.Passed, rows.Only("AR-LVL-001"));
    }

    /// <summary>
    /// Each case breaks a single setting: a rule with no type, an unknown category or category set,
    /// a global reference with no value set in this test, an unbalanced regex, a limit given as
    /// text or below zero, an empty values list, an unknown built-in parameter, parameters given as
    /// a string, failure filters given without a class prefix, as an unknown name, as an id, or
    /// left empty, an unknown domain, and a property rule. Each must yield one configuration error
    /// and leave AR-LVL-001 alone.
    /// </summary>
    [Theory]
    [InlineData("""{ }""", """{ "categories": ["OST_Walls"] }""")]
    [InlineData("""{ "type": "levelAssigned" }""", """{ "categories": ["OST_Nope"] }""")]
    [InlineData("""{ "type": "levelAssigned" }""", """{ "categories": ["$noSuchSet"] }""")]
    [InlineData("""{ "type": "levelNameDoesNotMatch", "value": "$forbiddenAuxiliaryLevelNameRegex" }""", """{ "categories": ["OST_Walls"] }""")]
    [InlineData("""{ "type": "levelNameDoesNotMatch", "value": "(Этаж" }""", """{ "categories": ["OST_Walls"] }""")]
    [InlineData("""{ "type": "pinnedElementCount", "warningLimit": "100" }""", """{ }""")]
    [InlineData("""{ "type": "pinnedElementCount", "warningLimit": -1 }""", """{ }""")]
    [InlineData("""{ "type": "parameterInList", "name": "Статус", "values": [] }""", """{ "categories": ["OST_Walls"] }""")]
    [InlineData("""{ "type": "parameterNotEmpty", "name": "builtin:NO_SUCH_PARAMETER" }""", """{ "categories": ["OST_Walls"] }""")]
    [InlineData("""{ "type": "allParametersNotEmpty", "parameters": "Mark" }""", """{ "categories": ["OST_Walls"] }""")]
    [InlineData("""{ "type": "warningCount", "value": 0, "filter": { "failureDefinitions": ["WallsOverlap"] } }""", """{ }""")]
    [InlineData("""{ "type": "warningCount", "value": 0, "filter": { "failureDefinitions": ["OverlapFailures.NoSuchFailure"] } }""", """{ }""")]
    [InlineData("""{ "type": "warningCount", "value": 0, "failureDefinitionIds": ["11111111-2222-3333-4444-555555555555"] }""", """{ }""")]
    [InlineData("""{ "type": "warningCount", "value": 0, "filter": { } }""", """{ }""")]
    [InlineData("""{ "type": "systemAssigned", "domains": ["Gas"] }""", """{ "categories": ["OST_PipeAccessory"] }""")]
    [InlineData("""{ "type": "propertyEquals", "property": "Visible", "value": true }""", """{ "categories": ["OST_Walls"] }""")]
    public void BadConfiguration_IsAConfigurationErrorOfThatCheckOnly(string ruleJson, string targetJson)
    {
        var serializer = new JsonDataSerializer();
        // Rule and target come from JSON text, so wrong kinds such as "100" as text reach the
        // engine unchanged.
        var bad = Check("AR-BAD-001", serializer.Deserialize<Dictionary<string, object>>(ruleJson));
        // Replaces the whole target, so cases with "{ }" have no categories at all.
        bad.target = serializer.Deserialize<Dictionary<string, object>>(targetJson);
        var doc = NewDocument();
        // A wall with a level gives AR-LVL-001 something to pass.
        doc.Wall().LevelId = doc.Level("Этаж 1").Id;

        var rows = Run(doc, bad, Check("AR-LVL-001", Rule("levelAssigned"), new[] { "OST_Walls" }));

        var row = Assert.Single(rows.Of("AR-BAD-001"));
        Assert.Equal((CheckStatuses.ConfigurationError, (long?)null, (int?)null), (row.Status, row.ElementId, row.IssueCount));
        Assert.Equal(CheckStatuses.Passed, rows.Only("AR-LVL-001"));
    }

    /// <summary>
    /// Adds a pipe accessory with one piping end connector that carries both a system, or null, and
    /// a declared pipe system type, so tests can set them apart.
    /// </summary>
    private static FamilyInstance Valve(Document doc, MEPSystem? system, PipeSystemType declared)
    {
        var valve = doc.Add(new FamilyInstance { Category = new Category(BuiltInCategory.OST_PipeAccessory, "Арматура"), MEPModel = new MEPModel { ConnectorManager = new ConnectorManager() } });
        valve.MEPModel.ConnectorManager.Connectors.Add(new Connector { Id = 1, Domain = Domain.DomainPiping, ConnectorType = ConnectorType.End, MEPSystem = system, PipeSystemType = declared });
        return valve;
    }

    /// <summary>
    /// Adds a pipe with one piping end connector per flag, numbered from 1, each connected or not
    /// as its flag says; no system is set on any connector.
    /// </summary>
    private static Pipe Pipe(Document doc, params bool[] connected)
    {
        var pipe = doc.Add(new Pipe { Category = new Category(BuiltInCategory.OST_PipeCurves, "Трубы") });
        for (var i = 0; i < connected.Length; i++)
            pipe.ConnectorManager.Connectors.Add(new Connector { Id = i + 1, Domain = Domain.DomainPiping, ConnectorType = ConnectorType.End, IsConnected = connected[i] });
        return pipe;
    }
}
