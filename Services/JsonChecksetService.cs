/*
 * Loads a Checkset from a UTF-8 JSON file and serializes objects back to JSON, sharing one
 * serializer whose length limit is raised to int.MaxValue and nesting depth to 256.
 */
using System.IO;
using BimModelChecker.Models;

namespace BimModelChecker.Services;

public class JsonChecksetService
{
    private readonly JsonDataSerializer _serializer = new()
    {
        MaxJsonLength = int.MaxValue,
        RecursionLimit = 256
    };

    public Checkset Load(string path)
    {
        var json = File.ReadAllText(path, System.Text.Encoding.UTF8);
        return _serializer.Deserialize<Checkset>(json);
    }

    public string ToJson(object value)
    {
        return _serializer.Serialize(value);
    }
}
