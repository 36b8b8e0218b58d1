using System.Collections.Generic;

namespace BimModelChecker.Models;

/// <summary>
/// The corporate EIR matrix of one section: which attribute each category must fill. The whole
/// state sits in these read/write properties, because the editor clones and compares it as JSON.
/// </summary>
public class CorporateEirMatrix
{
    public string sectionCode { get; set; }
    public List<string> categories { get; set; } = new List<string>();
    public List<CorporateEirAttribute> attributes { get; set; } = new List<CorporateEirAttribute>();
    public List<CorporateEirRequirement> requirements { get; set; } = new List<CorporateEirRequirement>();
}

public class CorporateEirAttribute
{
    public string attributeName { get; set; }
    public string parameterGroup { get; set; }
    public int sortOrder { get; set; }
}

public class CorporateEirRequirement
{
    public string categoryName { get; set; }
    public string attributeName { get; set; }
    public bool required { get; set; }
}

/// <summary>
/// One row of the EIR mapping file: the Revit parameter that carries an attribute. A blank
/// FileSelection applies to every section.
/// </summary>
public class CorporateEirMappingRow
{
    public string Attribute { get; set; }
    public string ParameterGroup { get; set; }
    public string Parameter { get; set; }
    public string FileSelection { get; set; }
    public string Project { get; set; }
}

/// <summary>
/// One category/attribute cell of the requirement editor.
/// </summary>
public class CorporateEirRequirementEditRow
{
    public string CategoryName { get; set; }
    public string AttributeName { get; set; }
    public string ParameterGroup { get; set; }
    public int SortOrder { get; set; }
    public bool Required { get; set; }
}

/// <summary>
/// The files of the EIR profile in use; all null means no settings.
/// </summary>
public class CorporateEirSettings
{
    public string MatrixPath { get; set; }
    public string MappingPath { get; set; }
    public string CustomRequirementsPath { get; set; }
    public string CustomMappingPath { get; set; }
}
