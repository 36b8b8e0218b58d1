/*
 * Wraps Newtonsoft.Json with fixed culture-invariant settings plus size and depth limits, and
 * turns every JsonException into an ArgumentException. Serialize escapes HTML-sensitive characters
 * and rejects output longer than MaxJsonLength. Deserialize rejects null, oversized or blank input
 * before parsing, and refuses any non-comment token after the root value. While deserializing, a
 * nested converter handles every target of type object by building dictionaries, arrays and
 * numbers itself. For numbers it maps the reader's line and position back into the original text,
 * so each value is parsed from its exact digits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace BimModelChecker.Services;

public sealed class JsonDataSerializer
{
    /// <summary>
    /// Counted in characters of the JSON string; checked on input before parsing and on output once
    /// the string is written.
    /// </summary>
    public int MaxJsonLength { get; set; } = 2097152;
    /// <summary>
    /// Applied both as the reader's MaxDepth and as the serializer's MaxDepth.
    /// </summary>
    public int RecursionLimit { get; set; } = 100;

    public string Serialize(object value)
    {
        ValidateLimits();

        try
        {
            using var stringWriter = new StringWriter(CultureInfo.InvariantCulture);
            using var writer = new JsonTextWriter(stringWriter)
            {
                StringEscapeHandling = StringEscapeHandling.EscapeHtml
            };

            CreateSerializer(null).Serialize(writer, value);
            var result = stringWriter.ToString();
            // The limit is enforced on the finished string, so oversized output is built in full
            // before being refused.
            if (result.Length > MaxJsonLength)
                throw new ArgumentException("JSON exceeds MaxJsonLength.");

            return result;
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("Cannot serialize JSON data.", ex);
        }
    }

    /// <summary>
    /// Yields nested Dictionary&lt;string, object&gt;, object[] and boxed primitives, because the
    /// converter handles the object target.
    /// </summary>
    public object DeserializeObject(string input)
    {
        return Deserialize<object>(input);
    }

    public T Deserialize<T>(string input)
    {
        if (input == null)
            throw new ArgumentNullException(nameof(input));

        ValidateLimits();
        // Length is checked before blankness, so an oversized all-whitespace input reports the
        // length error.
        if (input.Length > MaxJsonLength)
            throw new ArgumentException("JSON exceeds MaxJsonLength.", nameof(input));
        if (string.IsNullOrWhiteSpace(input))
            throw new ArgumentException("JSON input is empty.", nameof(input));

        try
        {
            using var stringReader = new StringReader(input);
            using var reader = new JsonTextReader(stringReader)
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Double,
                MaxDepth = RecursionLimit
            };

            var result = CreateSerializer(input).Deserialize<T>(reader);
            // Only comments may follow the root value; input such as {"a":1}{} is rejected instead
            // of having its tail ignored.
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                    throw new JsonSerializationException("Unexpected data after the JSON value.");
            }

            return result;
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("Invalid JSON data.", nameof(input), ex);
        }
    }

    /// <summary>
    /// Serialize passes null, which leaves out the converter, since the converter needs the source
    /// text for line mapping and cannot write.
    /// </summary>
    private JsonSerializer CreateSerializer(string input)
    {
        // With type names off and metadata ignored, properties such as $type are read as ordinary
        // data; reference loops throw instead of recursing.
        var settings = new JsonSerializerSettings
        {
            Culture = CultureInfo.InvariantCulture,
            MaxDepth = RecursionLimit,
            DateParseHandling = DateParseHandling.None,
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat,
            TypeNameHandling = TypeNameHandling.None,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            StringEscapeHandling = StringEscapeHandling.EscapeHtml,
            ReferenceLoopHandling = ReferenceLoopHandling.Error
        };

        if (input != null)
            settings.Converters.Add(new UntypedValueConverter(input));

        return JsonSerializer.Create(settings);
    }

    private void ValidateLimits()
    {
        // Checked on every call because both limits are settable properties.
        if (MaxJsonLength < 1 || RecursionLimit < 1)
            throw new ArgumentOutOfRangeException("JSON limits must be positive.");
    }

    /// <summary>
    /// Built per deserialization call because it precomputes line starts for that one input.
    /// </summary>
    private sealed class UntypedValueConverter : JsonConverter
    {
        private readonly string _input;
        private readonly List<int> _lineStarts = new() { 0 };

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(object);
        }

        public override bool CanWrite => false;

        internal UntypedValueConverter(string input)
        {
            _input = input;
            for (var i = 0; i < input.Length; i++)
            {
                // A \r\n pair counts as one break: for "a\r\nb" the list becomes {0, 3}, the
                // offset of b.
                if (input[i] == '\r')
                {
                    if (i + 1 < input.Length && input[i + 1] == '\n')
                        i++;
                    _lineStarts.Add(i + 1);
                }
                else if (input[i] == '\n')
                {
                    _lineStarts.Add(i + 1);
                }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                {
                    var result = new Dictionary<string, object>(StringComparer.Ordinal);
                    string propertyName;
                    // Comments between properties are skipped; if Read runs out before EndObject,
                    // the check after the loop reports it.
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        if (reader.TokenType != JsonToken.Comment)
                        {
                            if (reader.TokenType != JsonToken.PropertyName)
                                throw new JsonSerializationException("Expected a JSON property.");

                            propertyName = (string)reader.Value;
                            if (!ReadContent(reader))
                                throw new JsonSerializationException("Missing JSON property value.");
                            // A duplicate property name keeps its last value, because the indexer
                            // overwrites.
                            result[propertyName] = ReadJson(reader, typeof(object), null, serializer);
                        }
                    }

                    if (reader.TokenType != JsonToken.EndObject)
                        throw new JsonSerializationException("Unclosed JSON object.");

                    return result;
                }
                case JsonToken.StartArray:
                {
                    var result = new List<object>();
                    while (ReadContent(reader) && reader.TokenType != JsonToken.EndArray)
                        result.Add(ReadJson(reader, typeof(object), null, serializer));

                    if (reader.TokenType != JsonToken.EndArray)
                        throw new JsonSerializationException("Unclosed JSON array.");

                    // Arrays are returned as object[] rather than as a list.
                    return result.ToArray();
                }
                case JsonToken.Integer:
                case JsonToken.Float:
                    return ReadNumber(reader);
                case JsonToken.Null:
                    return null;
                case JsonToken.String:
                case JsonToken.Boolean:
                    // Strings and booleans are returned as the reader's own values; any other
                    // token kind is rejected below.
                    return reader.Value;
                default:
                    throw new JsonSerializationException("Unsupported JSON value: " + reader.TokenType);
            }
        }

        private object ReadNumber(JsonReader reader)
        {
            // The reader sits just past the number's last character, so end is its absolute
            // offset. In [12, 3.5] on one line, after 12 the position is 3, end is 0 + 3, and the
            // backward scan stops at '[' with text "12".
            var info = (IJsonLineInfo)reader;
            var end = _lineStarts[info.LineNumber - 1] + info.LinePosition;
            var start = end;
            while (start > 0 && IsNumberCharacter(_input[start - 1]))
                start--;

            var text = _input.Substring(start, end - start);
            // Tried narrowest first: "12" gives int, "3000000000" overflows int and gives long,
            // "3.5" gives decimal 3.5, and "1e5" skips decimal and gives double 100000.
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer))
                return integer;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var longInteger))
                return longInteger;
            if (text.IndexOf('e') < 0 && text.IndexOf('E') < 0 && decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var decimalValue))
                return decimalValue;
            // A value such as 1e400 parses to infinity and falls through to the exception.
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var doubleValue))
            {
                if (!double.IsNaN(doubleValue) && !double.IsInfinity(doubleValue))
                    return doubleValue;
            }

            throw new JsonSerializationException("JSON number is outside the supported range.");
        }

        private static bool IsNumberCharacter(char value)
        {
            // Covers every character a JSON number can contain, so the backward scan stops at a
            // delimiter such as a comma, bracket, colon or whitespace.
            return value >= '0' && value <= '9' || value == '-' || value == '+' || value == '.' || value == 'e' || value == 'E';
        }

        /// <summary>
        /// Skips comments and reports whether a content token was reached; false means the input
        /// ended.
        /// </summary>
        private static bool ReadContent(JsonReader reader)
        {
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                    return true;
            }

            return false;
        }
    }
}
