using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autodesk.Revit.DB;

namespace BimModelChecker.Services;

/// <summary>
/// A cache that holds entries only between BeginRun and EndRun, and only for the document of that
/// run. Outside a run, or for another document, TryGet misses and Store keeps nothing. A stored
/// null is a value. Once capacity entries are held, new keys are not kept.
/// </summary>
internal sealed class RunScopedCache<TKey, TValue> where TKey : notnull
{
    private readonly int _capacity;
    private readonly Dictionary<TKey, TValue> _entries;
    private Document? _document;

    internal RunScopedCache(int capacity, IEqualityComparer<TKey>? comparer = null)
    {
        _capacity = capacity;
        _entries = new Dictionary<TKey, TValue>(comparer);
    }

    internal void BeginRun(Document document)
    {
        _entries.Clear();
        _document = document;
    }

    internal void EndRun()
    {
        _entries.Clear();
        _document = null;
    }

    internal bool TryGet(Document document, TKey key, [MaybeNullWhen(false)] out TValue value)
    {
        if (IsRunDocument(document)) return _entries.TryGetValue(key, out value);
        value = default;
        return false;
    }

    internal void Store(Document document, TKey key, TValue value)
    {
        if (!IsRunDocument(document) || (_entries.Count >= _capacity && !_entries.ContainsKey(key))) return;
        _entries[key] = value;
    }

    private bool IsRunDocument(Document document) => _document != null && Equals(_document, document);
}
