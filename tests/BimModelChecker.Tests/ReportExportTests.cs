/*
 * Tests the report path. A small equipment model runs through RuleEngine, and ResultSummaryService
 * folds the per-element rows into one summary card per check. CsvExporter writes one check's
 * detail rows, and JsonChecksetService serializes the cards. The last test checks that
 * JsonChecksetService.Load rejects malformed checkset text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using BimModelChecker.Models;
using BimModelChecker.Services;
using Xunit;
using static BimModelChecker.Tests.ModelBuilder;

namespace BimModelChecker.Tests;

public class ReportExportTests
{
    /// <summary>
    /// "Марка" is an alias of Mark, so the first element's "Марка" value counts as a filled Mark
    /// and the required values come to 2 of 4.
    /// </summary>
    private static readonly Dictionary<string, object>[] EquipmentParameters =
    {
        new() { ["name"] = "Mark", ["aliases"] = new[] { "Марка" } },
        new() { ["name"] = "Наименование" }
    };

    /// <summary>A fill check with one element missing both parameters, a count check over its limit and a passed check.</summary>
    private static (IList<CheckResultRow> Rows, Checkset Checkset, Element Bare) RunReportModel()
    {
        var doc = NewDocument();
        doc.Add(BuiltInCategory.OST_MechanicalEquipment, Text("Марка", "Н-1"), Text("Наименование", "Насос"));
        var bare = doc.Add(BuiltInCategory.OST_MechanicalEquipment);
        // With the limit set to 0, the pinned count check reports 1 and ends as a warning. The
        // pinned grid lets gridsAndLinksPinned pass.
        bare.Pinned = true;
        doc.Add(new Grid { Name = "А", Pinned = true });
        var checkset = Checkset(
            Check("OV-EQP-001", Rule("allParametersNotEmpty", ("parameters", EquipmentParameters)), new[] { "OST_MechanicalEquipment" }),
            Check("AR-HLT-004", Rule("pinnedElementCount", ("warningLimit", 0)), severity: "Warning"),
            Check("AR-HLT-006", Rule("gridsAndLinksPinned")));
        checkset.checks[0].groupId = "G05_EQUIPMENT";
        // A semicolon and quotation marks in the message exercise the CSV quoting checked in the
        // export test.
        checkset.checks[0].failureMessage = "Не заполнено; см. \"паспорт\"";
        return (Run(doc, checkset), checkset, bare);
    }

    [Fact]
    public void Summary_GivesOneCardPerCheck_WithFillPercentAndIssueCount()
    {
        var (rows, checkset, _) = RunReportModel();

        var summary = new ResultSummaryService().Build(rows, checkset);

        // The cards come back sorted by check id, not in checkset order, so the fill check is the
        // last card.
        Assert.Equal(new[] { "AR-HLT-004", "AR-HLT-006", "OV-EQP-001" }, summary.Select(s => s.CheckId));
        Assert.All(summary, s => Assert.True(s.IsSummary));
        var fill = summary[2];
        // Two rows of one element are one issue; 2 of 4 required values are filled.
        Assert.Equal((CheckStatuses.Failed, 50.0, 1, "2/4", "50%", "allParametersNotEmpty"),
            (fill.Status, fill.FilledPercent!.Value, fill.IssueCount!.Value, fill.CurrentValue, fill.ExpectedValue, fill.ParameterName));
        // 2 filled of 4 required gives 50%, and both missing values belong to one element, giving
        // one issue.
        Assert.Equal("Заполнение: 50% (2 из 4). Замечаний: 1.", fill.Message);
        Assert.True(fill.HasDetails);
    }

    [Fact]
    public void Summary_OfAWarningCountCheck_KeepsTheCountAndAppendsTheModelIssues()
    {
        var (rows, checkset, _) = RunReportModel();

        var summary = new ResultSummaryService().Build(rows, checkset);

        var pinned = summary[0];
        // ExpectedValue "<= 0" comes from warningLimit 0; a count check has no fill percent.
        Assert.Equal((CheckStatuses.Warning, "1", "<= 0", 1, (double?)null), (pinned.Status, pinned.CurrentValue, pinned.ExpectedValue, pinned.IssueCount!.Value, pinned.FilledPercent));
        Assert.Equal("Количество выше настроенного порога: 1. Найдены предупреждения, требуется внимание. Замечаний к модели: 1.", pinned.Message);
        var passed = summary[1];
        // A passed check reports zero issues and has no detail rows.
        Assert.Equal((CheckStatuses.Passed, 0, "0", "Проверка пройдена.", false), (passed.Status, passed.IssueCount!.Value, passed.CurrentValue, passed.Message, passed.HasDetails));
    }

    [Fact]
    public void Summary_OfAnUnconfirmedCheck_HasNoIssueCountOrPercent()
    {
        var doc = NewDocument();
        doc.Add(BuiltInCategory.OST_MechanicalEquipment);
        // The first check names a built-in parameter that does not exist, giving a configuration
        // error. The second targets rooms, and the model has none.
        var checkset = Checkset(
            Check("OV-EQP-001", Rule("parameterNotEmpty", ("name", "builtin:NO_SUCH_PARAMETER")), new[] { "OST_MechanicalEquipment" }),
            Check("OV-EQP-002", Rule("parameterNotEmpty", ("name", "Mark")), new[] { "OST_Rooms" }));

        var summary = new ResultSummaryService().Build(Run(doc, checkset), checkset);

        Assert.Equal(new[] { CheckStatuses.ConfigurationError, CheckStatuses.NotApplicable }, summary.Select(s => s.Status));
        Assert.All(summary, s => Assert.Equal(((int?)null, (double?)null), (s.IssueCount, s.FilledPercent)));
        Assert.EndsWith("Ошибка настройки проверки, результат не подтверждён.", summary[0].Message);
        Assert.Equal("Нет применимых объектов для проверки.", summary[1].Message);
    }

    [Fact]
    public void CsvExport_WritesABomHeaderAndOneQuotedLinePerRow()
    {
        var (rows, _, bare) = RunReportModel();
        using var folder = new TempFolder();
        var path = folder.File("OV-EQP-001_details.csv");
        var details = rows.Of("OV-EQP-001");

        new CsvExporter().Export(path, details);

        var bytes = File.ReadAllBytes(path);
        // The file starts with the UTF-8 byte order mark EF BB BF.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3));
        var lines = File.ReadAllLines(path, Encoding.UTF8);
        // One header line, plus one line for each of the bare element's two missing parameters.
        Assert.Equal(3, lines.Length);
        Assert.Equal("GroupId;CheckId;CheckName;Severity;Status;Automation;Category;ElementId;UniqueId;FamilyName;TypeName;Level;ParameterName;CurrentValue;ExpectedValue;Message;DocumentTitle;CheckedAt;CheckIssueCount", lines[0]);
        Assert.StartsWith("G05_EQUIPMENT;OV-EQP-001;Проверка OV-EQP-001;Error;Failed;automatic;OST_MechanicalEquipment;" + bare.Id() + ";", lines[1]);
        // CurrentValue is empty and ExpectedValue is "Заполнено". The message is wrapped in quotes
        // and its inner quotes are doubled because it contains the ';' separator.
        Assert.Contains(";Mark;;Заполнено;\"Не заполнено; см. \"\"паспорт\"\"\";Тестовая модель;", lines[1]);
        // The last column, CheckIssueCount, is 1 because both lines belong to one element.
        Assert.EndsWith(";1", lines[1]);
    }

    [Fact]
    public void JsonExport_WritesTheSummaryRowsAsAnArray()
    {
        var (rows, checkset, _) = RunReportModel();
        var summary = new ResultSummaryService().Build(rows, checkset);

        var json = new JsonChecksetService().ToJson(summary.ToList());

        // A top-level JSON array deserializes to object[], and each card becomes a dictionary.
        var parsed = Assert.IsType<object[]>(new JsonDataSerializer().DeserializeObject(json));
        var cards = parsed.Cast<Dictionary<string, object>>().ToList();
        Assert.Equal(summary.Select(s => s.CheckId), cards.Select(c => (string)c["CheckId"]));
        Assert.Equal("Заполнение: 50% (2 из 4). Замечаний: 1.", cards[2]["Message"]);
        Assert.Equal(1, cards[2]["IssueCount"]);
        // The count check's missing fill percent is written as an explicit null, not left out.
        Assert.Null(cards[0]["FilledPercent"]);
    }

    /// <summary>
    /// Rejected cases are an unclosed document with a trailing comma, two top-level values,
    /// whitespace only, and a number beyond the double range.
    /// </summary>
    [Theory]
    [InlineData("""{ "checksetId": "AR", "checks": [ { "id": "AR-1", } """)]
    [InlineData("""{ "checksetId": "AR", "checks": [] } { "checksetId": "KR" }""")]
    [InlineData("   ")]
    [InlineData("""{ "checksetId": "AR", "checks": [ { "id": "AR-1", "rule": { "type": "warningCount", "value": 1e999 } } ] }""")]
    public void LoadingAMalformedCheckset_FailsWithInvalidJson(string text)
    {
        using var folder = new TempFolder();
        File.WriteAllText(folder.File("broken.json"), text);

        Assert.Throws<ArgumentException>(() => new JsonChecksetService().Load(folder.File("broken.json")));
    }
}
