/*
 * Checks the corporate EIR profile from end to end. A profile is a matrix of categories,
 * attributes and a required flag for each category and attribute pair, plus mapping rows that tie
 * each attribute to a Revit parameter for one section code. Tests save a profile into a temp
 * folder, build a check definition from it, run that check on an in-memory document and assert the
 * result rows and their counts. Editing-session tests change the base (Eir) and custom sets, then
 * undo, reset and save them. The last test seeds profiles from the embedded templates under
 * ApplicationData, which AppDataScope isolates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Xunit;
using static BimModelChecker.Tests.ModelBuilder;

namespace BimModelChecker.Tests;

public class CorporateEirTests
{
    /// <summary>
    /// xUnit makes a new instance of the class for each test, so no state in the service carries
    /// over between tests.
    /// </summary>
    private readonly CorporateEirService _service = new();

    /// <summary>
    /// Walls require both attributes and doors require neither, so only walls can produce issues:
    /// each wall adds 2 required values to the totals.
    /// </summary>
    private static CorporateEirMatrix Matrix() => new()
    {
        sectionCode = "АР",
        categories = { "Стены", "Двери" },
        attributes =
        {
            new() { attributeName = "Марка", parameterGroup = "Идентификация", sortOrder = 1 },
            new() { attributeName = "Огнестойкость", parameterGroup = "Идентификация", sortOrder = 2 }
        },
        requirements =
        {
            new() { categoryName = "Стены", attributeName = "Марка", required = true },
            new() { categoryName = "Стены", attributeName = "Огнестойкость", required = true },
            new() { categoryName = "Двери", attributeName = "Марка", required = false },
            new() { categoryName = "Двери", attributeName = "Огнестойкость", required = false }
        }
    };

    /// <summary>The ОВ row would contradict the АР row if the section filter let it through.</summary>
    private static List<CorporateEirMappingRow> Mapping() => new()
    {
        new() { Attribute = "Марка", ParameterGroup = "Идентификация", Parameter = "builtin:ALL_MODEL_MARK", FileSelection = "АР", Project = "" },
        new() { Attribute = "Огнестойкость", ParameterGroup = "Идентификация", Parameter = "Предел огнестойкости", FileSelection = "АР", Project = "" },
        new() { Attribute = "Марка", ParameterGroup = "Идентификация", Parameter = "ОВ_Марка", FileSelection = "ОВ", Project = "" }
    };

    /// <summary>
    /// All four paths sit under EIR/AR in the temp folder, but only the matrix and the mapping are
    /// written, so the two custom files do not exist yet; the refused-save test relies on this.
    /// </summary>
    private CorporateEirSettings SaveProfile(TempFolder folder, CorporateEirMatrix matrix, IEnumerable<CorporateEirMappingRow> mapping)
    {
        var settings = new CorporateEirSettings
        {
            MatrixPath = folder.File(Path.Combine("EIR", "AR", "eir-matrix.json")),
            MappingPath = folder.File(Path.Combine("EIR", "AR", "eir-mapping.json")),
            CustomRequirementsPath = folder.File(Path.Combine("EIR", "AR", "eir-custom-requirements.json")),
            CustomMappingPath = folder.File(Path.Combine("EIR", "AR", "eir-custom-mapping.json"))
        };
        _service.SaveMatrix(settings.MatrixPath, matrix);
        _service.SaveMapping(settings.MappingPath, mapping);
        return settings;
    }

    /// <summary>
    /// The definition is built from the matrix as read back from disk, so a test sees what was
    /// saved. adjust lets a test change the rule before the run, for example its detailLimit.
    /// </summary>
    private IList<CheckResultRow> RunEir(Document doc, CorporateEirSettings settings, Action<CheckDefinition>? adjust = null)
    {
        var check = _service.BuildEirCheckDefinition(settings, _service.LoadMatrix(settings.MatrixPath));
        adjust?.Invoke(check);
        return Run(doc, check);
    }

    /// <summary>
    /// Tagged with ALL_MODEL_MARK so the mapping row "builtin:ALL_MODEL_MARK" can find it through
    /// the built-in id and not only through its name.
    /// </summary>
    private static Parameter Mark(string value) => new("Марка", value, BuiltInParameter.ALL_MODEL_MARK);

    [Fact]
    public void MatrixAndMapping_SaveAndLoadBack()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        // A mapping file that holds JSON null is expected to load as an empty list, not as null.
        File.WriteAllText(folder.File("empty-mapping.json"), "null");

        var matrix = _service.LoadMatrix(settings.MatrixPath);
        var mapping = _service.LoadMapping(settings.MappingPath);

        Assert.Equal("АР", matrix.sectionCode);
        Assert.Equal(new[] { "Стены", "Двери" }, matrix.categories);
        Assert.Equal(new[] { ("Марка", "Идентификация", 1), ("Огнестойкость", "Идентификация", 2) }, matrix.attributes.Select(a => (a.attributeName, a.parameterGroup, a.sortOrder)));
        Assert.Equal(new[] { true, true, false, false }, matrix.requirements.Select(r => r.required));
        Assert.Equal(Mapping().Select(m => (m.Attribute, m.Parameter, m.FileSelection)), mapping.Select(m => (m.Attribute, m.Parameter, m.FileSelection)));
        // EF BB BF is the UTF-8 byte order mark, so the mapping file is expected to start with it.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, File.ReadAllBytes(settings.MappingPath).Take(3));
        Assert.Empty(_service.LoadMapping(folder.File("empty-mapping.json")));
    }

    [Fact]
    public void EirCheck_ReportsTheUnfilledRequiredAttributesOfAnElementInOneRow()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        var doc = NewDocument();
        // The first wall fills both required attributes, one through the built-in mark and one
        // through a named parameter. The second wall fills neither, and the door needs nothing.
        doc.Wall(Mark("С-1"), Text("Предел огнестойкости", "REI 60"));
        var bare = doc.Wall();
        doc.Add(BuiltInCategory.OST_Doors);

        var rows = RunEir(doc, settings);

        // Two walls with 2 required values each give a total of 4, of which 2 are filled. Only one
        // element has gaps, so there is a single row that names both missing attributes.
        var row = Assert.Single(rows);
        Assert.Equal((bare.Id(), CheckStatuses.Failed, "Марка, Огнестойкость"), (row.ElementId!.Value, row.Status, row.ParameterName));
        Assert.Equal("Не заполнены обязательные параметры EIR: Марка, Огнестойкость", row.Message);
        Assert.Equal((4, 2, 1), (row.TotalCount, row.FilledCount, row.IssueCount!.Value));
        // The summary card is built from a checkset holding a definition made from the in-memory
        // matrix. It shows 2 of 4 as 50% and one issue.
        var card = Assert.Single(new ResultSummaryService().Build(rows, Checkset(_service.BuildEirCheckDefinition(settings, Matrix()))));
        Assert.Equal("Заполнение: 50% (2 из 4). Замечаний: 1.", card.Message);
    }

    [Fact]
    public void EirCheck_ReportsUnresolvedCategoriesAndUnmappedAttributes_AsConfiguration()
    {
        using var folder = new TempFolder();
        var matrix = Matrix();
        // "Фасады" has no matching Revit category and "Материал" has no mapping row. Each is
        // expected as a configuration row, not as an issue on the wall.
        matrix.categories.Add("Фасады");
        matrix.attributes.Add(new() { attributeName = "Материал", sortOrder = 3 });
        matrix.requirements.Add(new() { categoryName = "Стены", attributeName = "Материал", required = true });
        matrix.requirements.Add(new() { categoryName = "Фасады", attributeName = "Марка", required = true });
        var settings = SaveProfile(folder, matrix, Mapping());
        var doc = NewDocument();
        doc.Wall(Mark("С-1"), Text("Предел огнестойкости", "REI 60"));

        var rows = RunEir(doc, settings);

        // Only the text before the first period is compared, so any advice that follows it in a
        // message does not matter.
        Assert.Equal(new[] { "Категория EIR не сопоставлена с категорией Revit: Фасады", "Не задан маппинг обязательного атрибута: Материал" },
            rows.Select(r => r.Message.Substring(0, r.Message.IndexOf('.'))));
        // The counts stay 2 of 2 because only the mark and the fire rating of the one wall are
        // counted. The unmapped attribute and the unresolved category add nothing to them.
        Assert.All(rows, r => Assert.Equal((CheckStatuses.ConfigurationError, (int?)null, 2, 2), (r.Status, r.IssueCount, r.TotalCount, r.FilledCount)));
    }

    [Fact]
    public void EirCheck_AsksForTheDemolitionPhaseOnlyOfDemolishedElements()
    {
        using var folder = new TempFolder();
        var matrix = Matrix();
        matrix.attributes.Add(new() { attributeName = "Стадия сноса", sortOrder = 3 });
        matrix.requirements.Add(new() { categoryName = "Стены", attributeName = "Стадия сноса", required = true });
        var mapping = Mapping();
        // The demolition-phase attribute is read through the built-in PHASE_DEMOLISHED parameter.
        mapping.Add(new() { Attribute = "Стадия сноса", Parameter = "builtin:PHASE_DEMOLISHED", FileSelection = "АР" });
        var settings = SaveProfile(folder, matrix, mapping);
        var doc = NewDocument();
        var existing = doc.Phase("Существующие");
        var demolition = doc.Phase("Демонтаж");
        doc.Wall(Mark("С-1"), Text("Предел огнестойкости", "REI 60")).CreatedPhaseId = existing.Id;
        var demolished = doc.Wall(Mark("С-2"), Text("Предел огнестойкости", "REI 60"));
        demolished.CreatedPhaseId = existing.Id;
        demolished.DemolishedPhaseId = demolition.Id;

        var rows = RunEir(doc, settings);

        var row = Assert.Single(rows);
        // Expected totals are 2 + 2 for the two walls plus 1 for the demolition phase of the
        // demolished wall only, so 5. Of these, 4 are filled, and the single row names the
        // demolition attribute on the demolished wall.
        Assert.Equal((demolished.Id(), "Стадия сноса", 5, 4), (row.ElementId!.Value, row.ParameterName, row.TotalCount, row.FilledCount));
    }

    [Fact]
    public void EirCheck_DetailLimitCapsTheRowsButNotTheCounts()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        var doc = NewDocument();
        // Each of the three walls has a fire rating but no mark, which gives 3 issues, 6 required
        // values and 3 filled.
        var walls = Enumerable.Range(0, 3).Select(_ => doc.Wall(Text("Предел огнестойкости", "REI 60"))).ToList();

        var rows = RunEir(doc, settings, check => check.rule["detailLimit"] = 2);

        // With detailLimit 2, only the first two walls get their own rows. A third row with no
        // element id reports that one row is hidden.
        Assert.Equal(new long?[] { walls[0].Id(), walls[1].Id(), null }, rows.Select(r => r.ElementId));
        Assert.StartsWith("Подробности ограничены: показано 2, скрыто 1.", rows[2].Message);
        // Every row, the summary row included, carries the full counts and not just the counts of
        // the shown rows.
        Assert.All(rows, r => Assert.Equal((CheckStatuses.Failed, 3, 6, 3), (r.Status, r.IssueCount!.Value, r.TotalCount, r.FilledCount)));
    }

    /// <summary>
    /// Each case breaks one rule. The cases are: categories that repeat once trimmed and compared
    /// without case, a blank attribute, no attributes, no required pair, a requirement naming an
    /// absent attribute, a requirement repeated in another case, and truncated JSON. The reason is
    /// matched as a substring of the message.
    /// </summary>
    [Theory]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены", " стены "], "attributes": [{ "attributeName": "Марка" }], "requirements": [{ "categoryName": "Стены", "attributeName": "Марка", "required": true }] }""", "пустые или повторяющиеся категории")]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены"], "attributes": [{ "attributeName": " " }], "requirements": [{ "categoryName": "Стены", "attributeName": "Марка", "required": true }] }""", "пустые или повторяющиеся атрибуты")]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены"], "attributes": [], "requirements": [] }""", "не содержит категорий или атрибутов")]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены"], "attributes": [{ "attributeName": "Марка" }], "requirements": [{ "categoryName": "Стены", "attributeName": "Марка", "required": false }] }""", "не выбраны обязательные параметры")]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены"], "attributes": [{ "attributeName": "Марка" }], "requirements": [{ "categoryName": "Стены", "attributeName": "Код", "required": true }] }""", "с отсутствующей категорией или атрибутом")]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены"], "attributes": [{ "attributeName": "Марка" }], "requirements": [{ "categoryName": "Стены", "attributeName": "Марка", "required": true }, { "categoryName": "стены", "attributeName": "марка", "required": false }] }""", "повторное требование")]
    [InlineData("""{ "sectionCode": "АР", "categories": ["Стены"], """, "Некорректный JSON профиля EIR")]
    public void EirCheck_WithAMatrixTheValidationRefuses_IsAConfigurationError(string matrixJson, string reason)
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        // The definition below is built from the valid in-memory matrix, while the run reads the
        // broken file. The refusal is therefore expected when the check runs, not when it is
        // built.
        File.WriteAllText(settings.MatrixPath, matrixJson);
        var doc = NewDocument();
        doc.Wall();
        var check = _service.BuildEirCheckDefinition(settings, Matrix());

        var row = Assert.Single(Run(doc, check));

        Assert.Equal(CheckStatuses.ConfigurationError, row.Status);
        Assert.Contains(reason, row.Message);
    }

    [Fact]
    public void EirCheck_WithAMissingProfileFile_IsAConfigurationError()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        // Only the mapping file is removed. The matrix still loads, yet the check is expected to
        // give one configuration row.
        File.Delete(settings.MappingPath);
        var doc = NewDocument();
        doc.Wall();

        var row = Assert.Single(Run(doc, _service.BuildEirCheckDefinition(settings, Matrix())));

        Assert.Equal((CheckStatuses.ConfigurationError, "Файл матрицы или маппинга EIR не найден. Проверьте выбранный профиль."), (row.Status, row.Message));
    }

    [Fact]
    public void EditingSession_EditsUndoesAndSavesBothSets_AndTheSavedProfileRuns()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        var session = EirEditingSession.Load(settings);
        var eir = session.Eir;

        Assert.True(eir.AddAttribute("Материал", "Материалы", "ADSK_Материал"));
        // Lower-case names are expected to match "Стены" and "Материал" regardless of case.
        Assert.True(eir.SetRequired("стены", "материал", true));
        Assert.True(eir.UpdateAttribute("Марка", "Марка изделия", "Идентификация", "ADSK_Марка"));
        Assert.True(eir.AddCategory("Окна"));
        Assert.True(eir.DeleteCategory("Двери"));
        Assert.True(eir.DeleteAttribute("Огнестойкость"));
        // Undo reverts only the last edit, so "Огнестойкость" comes back while the earlier edits
        // stay.
        Assert.True(session.Undo());
        // Custom is a separate set, so this edit does not touch the base matrix, which no longer
        // has "Двери".
        Assert.True(session.Custom.SetRequired("Двери", "Марка", true));
        session.Save(settings);

        // A save is expected to clear both the dirty flag and the undo history.
        Assert.False(session.IsDirty || session.CanUndo);
        var reloaded = EirEditingSession.Load(settings);
        Assert.Equal(new[] { "Стены", "Окна" }, reloaded.Eir.Matrix.categories);
        // The renamed attribute keeps its position and the restored one returns to its old place,
        // while "Материал" is appended.
        Assert.Equal(new[] { "Марка изделия", "Огнестойкость", "Материал" }, reloaded.Eir.Matrix.attributes.Select(a => a.attributeName));
        // "Окна" was added after SetRequired, so a new category starts with nothing required.
        Assert.Equal((true, true, false), (reloaded.Eir.IsRequired("Стены", "Марка изделия"), reloaded.Eir.IsRequired("Стены", "Материал"), reloaded.Eir.IsRequired("Окна", "Материал")));
        Assert.Equal(("ADSK_Марка", "ADSK_Материал"), (reloaded.Eir.GetParameter("Марка изделия"), reloaded.Eir.GetParameter("Материал")));
        Assert.Equal((true, false), (reloaded.Custom.IsRequired("Двери", "Марка"), reloaded.Eir.Matrix.categories.Contains("Двери")));
        Assert.True(File.Exists(settings.CustomMappingPath));
        // No file matching *.jallefen-* may be left beside the matrix after saving.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(settings.MatrixPath)!, "*.jallefen-*"));

        var doc = NewDocument();
        var wall = doc.Wall(Text("ADSK_Марка", "С-1"), Text("Предел огнестойкости", "REI 60"));
        // The saved profile now maps the mark to ADSK_Марка and requires "Материал" on walls, so
        // only that attribute is reported.
        var row = Assert.Single(RunEir(doc, settings));
        Assert.Equal((wall.Id(), "Материал"), (row.ElementId!.Value, row.ParameterName));
    }

    [Fact]
    public void EditingSession_IsDirtyOnlyWhileTheStateDiffers_AndResetDropsEveryEdit()
    {
        // The session is built straight from data with null paths, so these tests never save.
        var session = new EirEditingSession(Matrix(), Mapping(), null!, null!);

        session.Eir.AddCategory("Окна");
        session.Eir.DeleteCategory("Окна");
        // Adding and then deleting the same category restores the original state. IsDirty compares
        // state, not history, so it is false while Undo is still possible.
        Assert.Equal((false, true), (session.IsDirty, session.CanUndo));
        session.Eir.SetRequired("Двери", "Марка", true);
        Assert.True(session.IsDirty);
        // Reset is expected to drop the edits and the undo history, so Undo afterwards returns
        // false.
        session.Reset();

        Assert.Equal((false, false, false), (session.IsDirty, session.CanUndo, session.Undo()));
        Assert.False(session.Eir.IsRequired("Двери", "Марка"));
    }

    [Fact]
    public void UpdateAttributes_SwapsNamesInOneStep_AndRefusesARenameOntoAnotherAttribute()
    {
        var session = new EirEditingSession(Matrix(), Mapping(), null!, null!);
        var eir = session.Eir;

        // " огнестойкость " matches the existing attribute once trimmed and compared without case.
        // The rename is refused with an exception, and the session records no change.
        Assert.Throws<ArgumentException>(() => eir.UpdateAttribute("Марка", " огнестойкость ", "Идентификация", "Mark"));
        Assert.False(session.IsDirty || session.CanUndo);
        // Renamed one at a time, each name would hit the other, so both updates must apply as one
        // step. The test expects that step to succeed and to give one undo entry.
        Assert.True(eir.UpdateAttributes(new[]
        {
            new EirAttributeUpdate { OldName = "Марка", Name = "Огнестойкость", Group = "Идентификация", Parameter = "Предел огнестойкости" },
            new EirAttributeUpdate { OldName = "Огнестойкость", Name = "Марка", Group = "Идентификация", Parameter = "builtin:ALL_MODEL_MARK" }
        }));

        Assert.Equal(new[] { "Огнестойкость", "Марка" }, eir.Matrix.attributes.Select(a => a.attributeName));
        // Requirement rows follow the renames: the wall rows were Марка, Огнестойкость and the
        // door rows the same.
        Assert.Equal(new[] { "Огнестойкость", "Марка", "Огнестойкость", "Марка" }, eir.Matrix.requirements.Select(r => r.attributeName));
        Assert.Equal(("builtin:ALL_MODEL_MARK", "Предел огнестойкости"), (eir.GetParameter("Марка"), eir.GetParameter("Огнестойкость")));
        // The ОВ row is last and keeps its parameter: the edit changes only rows of this section.
        Assert.Equal("ОВ_Марка", eir.Mapping.Last().Parameter);
    }

    [Fact]
    public void SavingTwoSetsIntoOneFile_IsRefused_AndTheSessionKeepsItsEdits()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        // The custom requirements now point at the matrix file, so both sets would be written to
        // one file.
        settings.CustomRequirementsPath = settings.MatrixPath;
        var before = File.ReadAllBytes(settings.MatrixPath);
        var session = EirEditingSession.Load(settings);
        session.Custom.SetRequired("Двери", "Марка", true);

        Assert.Throws<InvalidOperationException>(() => session.Save(settings));

        // The refused save must leave the file byte-for-byte as before and must write no custom
        // mapping. The session also stays dirty.
        Assert.Equal(before, File.ReadAllBytes(settings.MatrixPath));
        Assert.True(session.IsDirty);
        Assert.False(File.Exists(settings.CustomMappingPath));
    }

    [Fact]
    public void Saving_WithTheCustomPathsUnset_WritesTheBaseSet()
    {
        using var folder = new TempFolder();
        var settings = SaveProfile(folder, Matrix(), Mapping());
        // With both custom paths null, edits to Eir are expected to go into the base matrix file.
        settings.CustomRequirementsPath = settings.CustomMappingPath = null!;
        var session = EirEditingSession.Load(settings);
        session.Eir.SetRequired("Двери", "Марка", true);

        session.Save(settings);

        Assert.True(_service.LoadMatrix(settings.MatrixPath).requirements.Single(r => r.categoryName == "Двери" && r.attributeName == "Марка").required);
    }

    [Fact]
    public void EmbeddedTemplates_SeedTheDisciplineFilesOnce_AndKeepTheUsersEdits()
    {
        using var appData = new AppDataScope("AR", "PT");

        // The Cyrillic code "АР" maps to the folder "AR". Later, lower-case Latin "ar" and "ПТ"
        // are expected to resolve too.
        var settings = _service.EnsureEmbeddedSettings("АР");

        Assert.Equal(Path.Combine(appData.Root, "MiriRixChecker", "EIR", "AR", "eir-matrix.json"), settings.MatrixPath);
        // On first seeding, each custom file is a byte-for-byte copy of its base file.
        Assert.Equal(File.ReadAllBytes(settings.MatrixPath), File.ReadAllBytes(settings.CustomRequirementsPath));
        Assert.Equal(File.ReadAllBytes(settings.MappingPath), File.ReadAllBytes(settings.CustomMappingPath));
        var custom = _service.LoadMatrix(settings.CustomRequirementsPath);
        custom.requirements.ForEach(r => r.required = false);
        _service.SaveMatrix(settings.CustomRequirementsPath, custom);
        var edited = File.ReadAllBytes(settings.CustomRequirementsPath);
        // A second call must return the same paths without overwriting the custom file edited
        // above.
        Assert.Equal(settings.CustomRequirementsPath, _service.EnsureEmbeddedSettings("ar").CustomRequirementsPath);
        Assert.Equal(edited, File.ReadAllBytes(settings.CustomRequirementsPath));

        var doc = NewDocument();
        var wall = doc.Wall();
        var rows = RunEir(doc, settings);
        // A bare wall is expected to fail against the embedded template, with no configuration
        // rows.
        Assert.DoesNotContain(rows, r => r.Status == CheckStatuses.ConfigurationError);
        Assert.Contains(rows, r => r.ElementId == wall.Id() && r.Status == CheckStatuses.Failed);

        var pt = _service.EnsureEmbeddedSettings("ПТ");
        Assert.Equal("ПТ", _service.LoadMatrix(pt.MatrixPath).sectionCode);
        // The ПТ template is expected to carry its own section code in the matrix and in every
        // mapping row.
        Assert.All(_service.LoadMapping(pt.MappingPath), m => Assert.Equal("ПТ", m.FileSelection));
    }

    /// <summary>
    /// EnsureEmbeddedSettings writes under ApplicationData. On Linux and macOS that folder follows
    /// XDG_CONFIG_HOME, which is pointed at a temp folder; on Windows it cannot be redirected, so the
    /// discipline folders the test writes are moved aside and put back afterwards.
    /// </summary>
    private sealed class AppDataScope : IDisposable
    {
        private readonly TempFolder _temp = new();
        /// <summary>
        /// Saved so that Dispose can restore the variable exactly. A null value makes
        /// SetEnvironmentVariable remove it.
        /// </summary>
        private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        /// <summary>
        /// Each discipline folder is paired with the path it was moved to, or null if it did not
        /// exist.
        /// </summary>
        private readonly List<(string Folder, string? Aside)> _folders = new();

        public AppDataScope(params string[] codes)
        {
            // On Linux and macOS, .NET takes ApplicationData from XDG_CONFIG_HOME, so pointing
            // that variable at the temp folder isolates the test.
            if (!OperatingSystem.IsWindows()) Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _temp.Path);
            foreach (var code in codes)
            {
                var folder = Path.Combine(Root, "MiriRixChecker", "EIR", code);
                // A Guid suffix keeps the moved-aside name from clashing with another folder.
                var aside = Directory.Exists(folder) ? folder + ".bmc-tests-" + Guid.NewGuid().ToString("N") : null;
                if (aside != null) Directory.Move(folder, aside);
                _folders.Add((folder, aside));
            }
        }

        /// <summary>
        /// Read on each use, so after the variable is set it already points into the temp folder.
        /// </summary>
        public string Root => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        public void Dispose()
        {
            foreach (var (folder, aside) in _folders)
            {
                // The test's folder is deleted before the original is moved back, since
                // Directory.Move fails when the target exists.
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
                if (aside != null) Directory.Move(aside, folder);
            }
            if (!OperatingSystem.IsWindows()) Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
            _temp.Dispose();
        }
    }
}
