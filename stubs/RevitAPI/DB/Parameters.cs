// Stand-in for Revit's API (RevitAPI.dll): Revit is the host and is not rebuilt.
// A parameter holds one value of its storage type; the As* readers return the empty value of their
// kind (null, 0, InvalidElementId) when the parameter stores another kind or nothing.
#nullable disable // like Revit's own assembly, the API carries no nullable annotations
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class Definition
    {
        public Definition(string name, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            Name = name;
            BuiltInParameter = builtInParameter;
        }

        public string Name { get; }

        /// <summary>The built-in parameter this definition stands for, or INVALID.</summary>
        public BuiltInParameter BuiltInParameter { get; }
    }

    public class Parameter
    {
        private readonly object _value;

        /// <summary>A parameter of the given storage type that holds no value.</summary>
        public Parameter(string name, StorageType storageType, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            Definition = new Definition(name, builtInParameter);
            StorageType = storageType;
        }

        public Parameter(string name, string value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
            : this(name, StorageType.String, builtInParameter) => _value = value;

        public Parameter(string name, int value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
            : this(name, StorageType.Integer, builtInParameter) => _value = value;

        public Parameter(string name, double value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
            : this(name, StorageType.Double, builtInParameter) => _value = value;

        public Parameter(string name, ElementId value, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
            : this(name, StorageType.ElementId, builtInParameter) => _value = value;

        public Definition Definition { get; }
        public StorageType StorageType { get; }

        /// <summary>The shared-parameter GUID; Guid.Empty for a parameter that is not shared.</summary>
        public Guid GUID { get; set; }

        /// <summary>The element that holds the parameter.</summary>
        public Element Element { get; internal set; }

        public bool HasValue => _value != null;

        public string AsString() => _value as string;
        public int AsInteger() => _value is int value ? value : 0;
        public double AsDouble() => _value is double value ? value : 0.0;
        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>
        /// The value as text: strings as held, numbers in invariant culture (the stand-in has no
        /// display units), element ids as the name of the element they point to.
        /// </summary>
        public string AsValueString()
        {
            switch (_value)
            {
                case string text: return text;
                case int number: return number.ToString(CultureInfo.InvariantCulture);
                case double number: return number.ToString(CultureInfo.InvariantCulture);
                case ElementId id: return Element?.Document?.GetElement(id)?.Name;
                default: return null;
            }
        }
    }

    /// <summary>The parameters of one element; adding a parameter makes the element its owner.</summary>
    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _parameters = new();
        private readonly Element _owner;

        internal ParameterSet(Element owner) => _owner = owner;

        public void Add(Parameter parameter)
        {
            parameter.Element = _owner;
            _parameters.Add(parameter);
        }

        public IEnumerator<Parameter> GetEnumerator() => _parameters.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A project or shared parameter element; its definition carries the element's Name.</summary>
    public class ParameterElement : Element
    {
        public Definition GetDefinition() => new(Name);
    }

    /// <summary>The definitions bound to categories in the document (Document.ParameterBindings).</summary>
    public class BindingMap
    {
        private readonly List<Definition> _definitions = new();

        public bool Insert(Definition key)
        {
            if (_definitions.Contains(key)) return false;
            _definitions.Add(key);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new(_definitions);
    }

    public class DefinitionBindingMapIterator
    {
        private readonly IList<Definition> _definitions;
        private int _index = -1;

        internal DefinitionBindingMapIterator(IList<Definition> definitions) => _definitions = definitions;

        public Definition Key => _index >= 0 && _index < _definitions.Count ? _definitions[_index] : null;

        public void Reset() => _index = -1;

        public bool MoveNext()
        {
            if (_index < _definitions.Count) _index++;
            return _index < _definitions.Count;
        }
    }
}
