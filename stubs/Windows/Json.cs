// Stand-in for the Windows Runtime's JSON (Windows.Data.Json), written for this project: no Windows runtime
// exists on Linux. Only what the project calls; the parsing is System.Text.Json's, as strict as Windows'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.Json;
using Windows.Data.Json;

namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        JsonObject GetObject();
    }

    // A string, number, boolean, null or array
    public sealed class JsonValue : IJsonValue
    {
        internal readonly object Value;

        internal JsonValue(object value)
        {
            Value = value;
        }

        public static JsonValue CreateStringValue(string input)
        {
            return new JsonValue(input);
        }

        public JsonObject GetObject()
        {
            throw new InvalidOperationException("A method was called at an unexpected time.");
        }
    }

    public sealed class JsonObject : IJsonValue, IDictionary<string, IJsonValue>
    {
        private readonly Dictionary<string, IJsonValue> values = new Dictionary<string, IJsonValue>();

        /// <summary>
        /// The constructor is private in this stub, unlike Windows, where new JsonObject() makes an
        /// empty object; here objects come only from Parse and from the objects nested in its
        /// input.
        /// </summary>
        private JsonObject()
        {
        }

        public IJsonValue this[string key]
        {
            get => values[key];
            set => values[key] = value;
        }

        public static JsonObject Parse(string input)
        {
            JsonElement root;
            try
            {
                using JsonDocument document = JsonDocument.Parse(input);
                root = document.RootElement.Clone();
            }
            catch (JsonException)
            {
                throw new COMException("Invalid JSON string. (0x83750007)", unchecked((int)0x83750007));
            }
            if (root.ValueKind != JsonValueKind.Object)
                throw new COMException("Invalid JSON string. (0x83750007)", unchecked((int)0x83750007));
            return From(root);
        }

        public JsonObject GetObject()
        {
            return this;
        }

        public JsonObject GetNamedObject(string name)
        {
            return Named(name).GetObject();
        }

        public string GetNamedString(string name)
        {
            return Named(name) is JsonValue { Value: string text } ? text : throw new InvalidOperationException("A method was called at an unexpected time.");
        }

        public string GetNamedString(string name, string defaultValue)
        {
            return values.ContainsKey(name) ? GetNamedString(name) : defaultValue;
        }

        public IEnumerator<KeyValuePair<string, IJsonValue>> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        private IJsonValue Named(string name)
        {
            return values.TryGetValue(name, out IJsonValue value) ? value : throw new COMException("JSON value not found. (0x83750009)", unchecked((int)0x83750009));
        }

        private static JsonObject From(JsonElement element)
        {
            var result = new JsonObject();
            foreach (JsonProperty property in element.EnumerateObject())
            {
                JsonElement value = property.Value;
                // An array is kept as a JsonValue wrapping the raw JsonElement, unlike Windows,
                // which gives a JsonArray, so GetObject on it throws as on any JsonValue.
                result.values[property.Name] = value.ValueKind switch
                {
                    JsonValueKind.Object => From(value),
                    JsonValueKind.String => new JsonValue(value.GetString()),
                    JsonValueKind.Number => new JsonValue(value.GetDouble()),
                    JsonValueKind.True => new JsonValue(true),
                    JsonValueKind.False => new JsonValue(false),
                    JsonValueKind.Null => new JsonValue(null),
                    _ => new JsonValue(value)
                };
            }
            return result;
        }

        ICollection<string> IDictionary<string, IJsonValue>.Keys => values.Keys;
        ICollection<IJsonValue> IDictionary<string, IJsonValue>.Values => values.Values;
        int ICollection<KeyValuePair<string, IJsonValue>>.Count => values.Count;
        bool ICollection<KeyValuePair<string, IJsonValue>>.IsReadOnly => false;
        void IDictionary<string, IJsonValue>.Add(string key, IJsonValue value) => values.Add(key, value);
        bool IDictionary<string, IJsonValue>.ContainsKey(string key) => values.ContainsKey(key);
        bool IDictionary<string, IJsonValue>.Remove(string key) => values.Remove(key);
        bool IDictionary<string, IJsonValue>.TryGetValue(string key, out IJsonValue value) => values.TryGetValue(key, out value);
        void ICollection<KeyValuePair<string, IJsonValue>>.Add(KeyValuePair<string, IJsonValue> item) => values.Add(item.Key, item.Value);
        void ICollection<KeyValuePair<string, IJsonValue>>.Clear() => values.Clear();
        bool ICollection<KeyValuePair<string, IJsonValue>>.Contains(KeyValuePair<string, IJsonValue> item) => ((ICollection<KeyValuePair<string, IJsonValue>>)values).Contains(item);
        void ICollection<KeyValuePair<string, IJsonValue>>.CopyTo(KeyValuePair<string, IJsonValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, IJsonValue>>)values).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, IJsonValue>>.Remove(KeyValuePair<string, IJsonValue> item) => ((ICollection<KeyValuePair<string, IJsonValue>>)values).Remove(item);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
