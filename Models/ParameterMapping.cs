using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace BimModelChecker.Models;

/// <summary>
/// The parameter map of a checkset; ParameterMappingProfileService writes the file itself.
/// </summary>
public class ParameterMappingProfile
{
    /// <summary>
    /// The only version ParameterMappingProfileService accepts.
    /// </summary>
    public int Version { get; set; } = 2;
    public List<ParameterMappingRow> Rows { get; set; } = new List<ParameterMappingRow>();
    public string SourcePath { get; set; }
    public byte[] SourceBytes { get; set; }
}

/// <summary>
/// One attribute of the map. One row object can stand in several grids at once, so the two edited
/// properties raise PropertyChanged and every grid shows each keystroke.
/// </summary>
public class ParameterMappingRow : INotifyPropertyChanged
{
    private string _displayName;
    private string _revitParameterName;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Key { get; set; }

    public string DisplayName
    {
        get => _displayName;
        set
        {
            if (_displayName == value) return;
            _displayName = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayName)));
        }
    }

    public string RevitParameterName
    {
        get => _revitParameterName;
        set
        {
            if (_revitParameterName == value) return;
            _revitParameterName = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RevitParameterName)));
        }
    }

    public bool IsCustom { get; set; }
    public bool IsDeleted { get; set; }
}

public class ParameterMappingGroup
{
    public string Title { get; set; }
    public ObservableCollection<ParameterMappingCheck> Checks { get; set; } = new ObservableCollection<ParameterMappingCheck>();
}

public class ParameterMappingCheck
{
    public string Title { get; set; }
    public List<string> DescriptionLines { get; set; } = new List<string>();
    public ObservableCollection<ParameterMappingRow> Parameters { get; set; } = new ObservableCollection<ParameterMappingRow>();
}
