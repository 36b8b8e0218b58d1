/*
 * Tests for ParameterMappingProfileService. Load reads a mapping file into a profile of rows;
 * tests edit copies of those rows and hand them to ReplaceRows; Save writes them;
 * BuildEngineMappings turns a profile back into the name-to-parameter dictionary passed to the
 * rule engine. Save can also take extra files to write in the same call. The tests show that it
 * refuses when the mapping file changed after Load, and that it checks every target before writing
 * any. Reconcile merges default mappings into a profile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Xunit;

namespace BimModelChecker.Tests;

public class ParameterProfileTests
{
    /// <summary>
    /// Built-in keys. Load adds a row for each key the file lacks; for example, Name appears after
    /// loading a legacy file that only names Mark.
    /// </summary>
    private static readonly Dictionary<string, string> Defaults = new() { ["Mark"] = "Mark", ["Name"] = "Name" };
    private readonly ParameterMappingProfileService _service = new();

    /// <summary>The settings window's save: new rows and the model-health thresholds in one write.</summary>
    private void SaveDraft(string mapPath, string healthPath, ParameterMappingProfile profile, IEnumerable<ParameterMappingRow> rows, ModelHealthSettings health)
        => _service.Save(mapPath, _service.ReplaceRows(profile, rows), new Dictionary<string, string> { [healthPath] = new JsonDataSerializer().Serialize(health) });

    /// <summary>
    /// Builds new row objects, so edits never touch the rows held by the loaded profile;
    /// ReplaceRows then compares the edited list against that untouched profile.
    /// </summary>
    private static List<ParameterMappingRow> Copy(ParameterMappingProfile profile) => profile.Rows.Select(r => new ParameterMappingRow
    {
        Key = r.Key, DisplayName = r.DisplayName, RevitParameterName = r.RevitParameterName, IsCustom = r.IsCustom, IsDeleted = r.IsDeleted
    }).ToList();

    [Fact]
    public void Profile_LoadEditAndSave_KeepsMappingsAndHealthSettingsAcrossSessions()
    {
        using var folder = new TempFolder();
        var mapPath = folder.File("ar.json.parameter-map.json");
        var healthPath = folder.File(Path.Combine("BIMCareChecker", "model-health-settings.json"));
        // The file does not exist yet, so the profile is built from Defaults alone, giving rows
        // for Mark and Name.
        var profile = _service.Load(mapPath, Defaults);
        var rows = Copy(profile);
        rows.Single(r => r.Key == "Mark").RevitParameterName = "ADSK_Марка";
        // The key is trimmed, so " Код " is reloaded as "Код".
        rows.Add(ParameterMappingProfileService.CreateCustomRow(" Код ", "ADSK_Код"));

        var updated = _service.ReplaceRows(profile, rows);
        // Only PinnedElementsWarningLimit is set; the assertion on the reloaded file shows the
        // other thresholds keep their defaults of 100 and 1000.0.
        _service.Save(mapPath, updated, new Dictionary<string, string> { [healthPath] = new JsonDataSerializer().Serialize(new ModelHealthSettings { PinnedElementsWarningLimit = 0 }) });
        // A second save in the same session starts from what the first one wrote.
        var second = Copy(updated);
        second.Single(r => r.Key == "Name").RevitParameterName = "ADSK_Наименование";
        // Without the extra-file argument only the mapping file is rewritten, and the health file
        // from the first save stays as it was.
        _service.Save(mapPath, _service.ReplaceRows(updated, second));

        var reloaded = _service.BuildEngineMappings(_service.Load(mapPath, Defaults));
        Assert.Equal(new Dictionary<string, string> { ["Mark"] = "ADSK_Марка", ["Name"] = "ADSK_Наименование", ["Код"] = "ADSK_Код" }, reloaded);
        // The saved file uses the row format with a "key" field, not the flat legacy map.
        Assert.Contains("\"key\":\"Mark\"", File.ReadAllText(mapPath));
        var health = new JsonDataSerializer().Deserialize<ModelHealthSettings>(File.ReadAllText(healthPath, Encoding.UTF8));
        Assert.Equal((0, 100, 1000.0), (health.PinnedElementsWarningLimit, health.UnplacedViewsWarningLimit, health.OutsideBuildingMaxDistanceMeters));
        // GetFiles is not recursive: the health file lives in a subfolder that Save created, and
        // nothing else is left beside the mapping file.
        Assert.Equal(new[] { "ar.json.parameter-map.json" }, Directory.GetFiles(folder.Path).Select(Path.GetFileName));
    }

    [Fact]
    public void Save_RefusesWhenTheFileChangedSinceLoading_AndWritesNothing()
    {
        using var folder = new TempFolder();
        var mapPath = folder.File("ar.json.parameter-map.json");
        var healthPath = folder.File("model-health-settings.json");
        // Writing the file first means the later Load records it as an existing file rather than
        // as a new one.
        _service.Save(mapPath, _service.Load(mapPath, Defaults));
        var profile = _service.Load(mapPath, Defaults);
        // Overwriting after Load stands for another process changing the file between loading and
        // saving.
        File.WriteAllText(mapPath, "{\"Mark\":\"Марка другого пользователя\"}");

        var error = Assert.Throws<IOException>(() => SaveDraft(mapPath, healthPath, profile, Copy(profile), new ModelHealthSettings()));

        Assert.Contains("изменён другим процессом", error.Message);
        // Neither file is touched: the other writer's text survives and the health file is never
        // created.
        Assert.Equal("{\"Mark\":\"Марка другого пользователя\"}", File.ReadAllText(mapPath));
        Assert.False(File.Exists(healthPath));
    }

    [Fact]
    public void Save_ChecksEveryTargetBeforeWriting_SoABadHealthPathLeavesTheMappingUntouched()
    {
        using var folder = new TempFolder();
        var mapPath = folder.File("ar.json.parameter-map.json");
        _service.Save(mapPath, _service.Load(mapPath, Defaults));
        var before = File.ReadAllBytes(mapPath);
        var profile = _service.Load(mapPath, Defaults);
        var rows = Copy(profile);
        rows[0].RevitParameterName = "ADSK_Марка";
        // A plain file named "blocker" makes the health file's folder impossible to create.
        File.WriteAllText(folder.File("blocker"), "a file where the folder should be");

        // ThrowsAny accepts any IOException subtype the failed path produces.
        Assert.ThrowsAny<IOException>(() => SaveDraft(mapPath, folder.File(Path.Combine("blocker", "model-health-settings.json")), profile, rows, new ModelHealthSettings()));
        // Passing the mapping path again as the extra target is rejected as an argument error.
        Assert.Throws<ArgumentException>(() => SaveDraft(mapPath, mapPath, profile, rows, new ModelHealthSettings()));

        // A byte-for-byte comparison proves the mapping was not rewritten, even though the rows
        // passed in were changed.
        Assert.Equal(before, File.ReadAllBytes(mapPath));
        Assert.Equal(new[] { "ar.json.parameter-map.json", "blocker" }, Directory.GetFiles(folder.Path).Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void Load_ReadsTheLegacyNameToParameterMap()
    {
        using var folder = new TempFolder();
        var mapPath = folder.File("ar.json.parameter-map.json");
        File.WriteAllText(mapPath, "\uFEFF{\"Mark\":\"ADSK_Марка\",\"Комментарий\":\"ADSK_Примечание\"}");

        var profile = _service.Load(mapPath, Defaults);

        // "Комментарий" is kept although Defaults lack it, and Name is filled in from Defaults.
        Assert.Equal(new Dictionary<string, string> { ["Mark"] = "ADSK_Марка", ["Комментарий"] = "ADSK_Примечание", ["Name"] = "Name" }, _service.BuildEngineMappings(profile));
        // Entries from the legacy map become built-in rows, neither custom nor deleted.
        Assert.All(profile.Rows, r => Assert.False(r.IsCustom || r.IsDeleted));
    }

    /// <summary>
    /// Rejected cases are version 3, rows given as an object, a row without isDeleted, a blank key,
    /// a non-string legacy value, a top-level array and truncated JSON.
    /// </summary>
    [Theory]
    [InlineData("{\"version\":3,\"rows\":[]}")]
    [InlineData("{\"version\":2,\"rows\":{}}")]
    [InlineData("{\"version\":2,\"rows\":[{\"key\":\"Mark\",\"displayName\":\"Mark\",\"revitParameterName\":\"Mark\",\"isCustom\":false}]}")]
    [InlineData("{\"version\":2,\"rows\":[{\"key\":\" \",\"displayName\":\"Mark\",\"revitParameterName\":\"Mark\",\"isCustom\":false,\"isDeleted\":false}]}")]
    [InlineData("{\"Mark\":5}")]
    [InlineData("[\"Mark\"]")]
    [InlineData("{\"Mark\":")]
    public void Load_RefusesAMalformedMappingFile(string json)
    {
        using var folder = new TempFolder();
        File.WriteAllText(folder.File("map.json"), json);

        Assert.Throws<InvalidDataException>(() => _service.Load(folder.File("map.json"), Defaults));
    }

    [Fact]
    public void Reconcile_NeverRestoresADeletedAttribute_AndNumbersAClashingName()
    {
        var profile = new ParameterMappingProfile
        {
            Rows =
            {
                new ParameterMappingRow { Key = "Mark", DisplayName = "Mark", RevitParameterName = "", IsDeleted = true },
                new ParameterMappingRow { Key = "Code", DisplayName = "Марка", RevitParameterName = "ADSK_Код", IsCustom = true }
            }
        };

        // Mark stays deleted with an empty parameter even though Defaults supply it. The default
        // "Марка" clashes with the custom row's display name, so its new row keeps key "Марка" but
        // is shown as "Марка (2)".
        var result = _service.Reconcile(profile, new Dictionary<string, string> { ["Mark"] = "Mark", ["Марка"] = "ADSK_Марка" });

        Assert.Equal(new[] { ("Mark", "Mark", true), ("Code", "Марка", false), ("Марка", "Марка (2)", false) },
            result.Rows.Select(r => (r.Key, r.DisplayName, r.IsDeleted)));
        // A deleted row still reaches the engine mappings, with an empty parameter name.
        Assert.Equal("", _service.BuildEngineMappings(result)["Mark"]);
    }

    [Fact]
    public void ReplaceRows_KeepsRemovedBuiltInRowsAsDeleted_DropsDeletedCustomRows_AndRefusesDuplicates()
    {
        // Reconcile adds the default Mark and Name rows to the profile that starts with the custom
        // "Код" row.
        var profile = _service.Reconcile(new ParameterMappingProfile { Rows = { ParameterMappingProfileService.CreateCustomRow("Код", "ADSK_Код") } }, Defaults);
        var rows = Copy(profile).Where(r => r.Key != "Name").ToList();
        // Setting IsCustom on a built-in row does not stick; the result reports Mark as not
        // custom.
        rows.Single(r => r.Key == "Mark").IsCustom = true;
        rows.Single(r => r.Key == "Код").IsDeleted = true;
        rows.Add(ParameterMappingProfileService.CreateCustomRow("Сертификат", "ADSK_Сертификат"));

        // Worked through: Mark stays built-in; "Код" is custom and marked deleted, so it is
        // dropped; "Сертификат" is added; and Name, left out of the list, returns at the end as
        // deleted.
        var result = _service.ReplaceRows(profile, rows);

        Assert.Equal(new[] { ("Mark", false, false), ("Сертификат", true, false), ("Name", false, true) },
            result.Rows.Select(r => (r.Key, r.IsCustom, r.IsDeleted)));
        // " mark " clashes with "Mark" once trimmed and compared without case.
        var sameName = Copy(result).Append(new ParameterMappingRow { Key = "Mark2", DisplayName = " mark ", IsCustom = true });
        Assert.Contains("уже используется", Assert.Throws<ArgumentException>(() => _service.ReplaceRows(result, sameName)).Message);
        // A custom row may not reuse the key of a built-in row that is deleted.
        var revived = Copy(result).Append(ParameterMappingProfileService.CreateCustomRow("Name", "Name"));
        Assert.Contains("уже удалён", Assert.Throws<ArgumentException>(() => _service.ReplaceRows(result, revived)).Message);
    }
}
