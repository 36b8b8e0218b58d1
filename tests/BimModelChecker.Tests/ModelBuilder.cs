/*
 * Test helpers that build in-memory Revit documents, attach text parameters to elements, and
 * assemble check definitions and checksets. They run these through RuleEngine, then filter the
 * resulting rows per check or fold them to one status. Each element helper passes the element
 * through With before Document.Add, so parameters are attached before the element joins the
 * document. TempFolder gives each test its own directory under the system temp path; the
 * constructor creates it and Dispose deletes it with everything inside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using BimModelChecker.Models;
using BimModelChecker.Services;

namespace BimModelChecker.Tests;

/// <summary>
/// Builds small models in the Revit stand-in and checks the way the window builds them.
/// </summary>
internal static class ModelBuilder
{
    public static Document NewDocument() => new() { Title = "Тестовая модель" };

    /// <summary>
    /// Returns the same instance typed as T so calls can chain. Parameters are appended in argument
    /// order with no check for repeated names.
    /// </summary>
    public static T With<T>(this T element, params Parameter[] parameters) where T : Element
    {
        foreach (var parameter in parameters) element.Parameters.Add(parameter);
        return element;
    }

    /// <summary>Adds an instance of the category; a category name is taken from the enum.</summary>
    public static Element Add(this Document doc, BuiltInCategory category, params Parameter[] parameters)
        => doc.Add(new Element { Name = category.ToString(), Category = new Category(category, category.ToString()) }.With(parameters));

    public static Element Wall(this Document doc, params Parameter[] parameters) => doc.Add(BuiltInCategory.OST_Walls, parameters);

    public static Level Level(this Document doc, string name) => doc.Add(new Level { Name = name });

    public static Phase Phase(this Document doc, string name) => doc.Add(new Phase { Name = name });

    public static Parameter Text(string name, string value) => new(name, value);

    public static Dictionary<string, object> Rule(string type, params (string Key, object Value)[] values)
    {
        var rule = new Dictionary<string, object> { ["type"] = type };
        // A later pair overwrites an earlier one with the same key, and a "type" pair would
        // replace the rule type set above.
        foreach (var (key, value) in values) rule[key] = value;
        return rule;
    }

    /// <summary>
    /// Every definition is enabled, required, automatic and in group G01. Tests change groupId or
    /// failureMessage on the result when they need other values.
    /// </summary>
    public static CheckDefinition Check(string id, Dictionary<string, object> rule, string[]? categories = null, string severity = "Error")
    {
        var target = new Dictionary<string, object> { ["scope"] = "Document" };
        // The "categories" key is left out entirely when none are given rather than stored as
        // null.
        if (categories != null) target["categories"] = categories;
        return new CheckDefinition
        {
            id = id,
            groupId = "G01",
            name = "Проверка " + id,
            enabled = true,
            required = true,
            severity = severity,
            automation = "automatic",
            target = target,
            rule = rule,
            failureMessage = "Замечание " + id + ": {count}."
        };
    }

    public static Checkset Checkset(params CheckDefinition[] checks) => new() { checksetId = "test", checks = checks.ToList() };

    /// <summary>
    /// Passes null as the third engine argument, and also for mappings or phases the caller omits.
    /// </summary>
    public static IList<CheckResultRow> Run(Document doc, Checkset checkset, IDictionary<string, string>? mappings = null, IEnumerable<long>? phases = null)
        => new RuleEngine().Run(doc, checkset, null!, mappings!, phases!);

    public static IList<CheckResultRow> Run(Document doc, params CheckDefinition[] checks) => Run(doc, Checkset(checks));

    public static List<CheckResultRow> Of(this IEnumerable<CheckResultRow> rows, string checkId)
        => rows.Where(r => r.CheckId == checkId).ToList();

    /// <summary>
    /// Folds every status of one check's rows into a single status through
    /// CheckStatuses.GetMostSevere.
    /// </summary>
    public static string Only(this IEnumerable<CheckResultRow> rows, string checkId)
        => CheckStatuses.GetMostSevere(rows.Of(checkId).Select(r => r.Status));

    public static long Id(this Element element) => element.Id.Value;
}

/// <summary>A fresh folder per test, removed afterwards.</summary>
internal sealed class TempFolder : IDisposable
{
    public TempFolder() => Directory.CreateDirectory(Path);

    /// <summary>
    /// The property initializer runs before the constructor body, so the directory is created at
    /// this GUID path. Format "N" gives 32 hex digits without hyphens.
    /// </summary>
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "bmc-tests-" + Guid.NewGuid().ToString("N"));

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
        // The Exists guard keeps a second Dispose from throwing; the recursive delete also removes
        // subfolders that tests created.
        if (Directory.Exists(Path)) Directory.Delete(Path, true);
    }
}
