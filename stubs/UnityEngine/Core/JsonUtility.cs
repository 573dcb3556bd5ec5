// Stand-in for UnityEngine (engine core): JsonUtility with the engine's field rules, handed on to Newtonsoft.Json. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Writes and reads objects through Newtonsoft.Json using shared settings. A custom contract
    /// resolver chooses the fields FieldCopier accepts, base class first. A converter reads
    /// engine-object fields from Resources paths through PrefabData, and a value provider writes
    /// empty strings and collections for null fields. Parse failures are rethrown as
    /// ArgumentException.
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new EngineContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
            MaxDepth = 64
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsEnum) return "{}";
            JsonSerializer s = JsonSerializer.Create(s_Settings);
            StringWriter sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter w = new JsonTextWriter(sw))
            {
                w.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                w.Indentation = 4;
                s.Serialize(w, obj);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (type.IsPrimitive || type == typeof(string) || type.IsArray || type.IsEnum)
                throw new ArgumentException("JSON must represent an object type.");
            try
            {
                return JsonConvert.DeserializeObject(json, type, s_Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            try
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // Public and [SerializeField] fields of serializable types, base class first; no properties, no dictionaries.
        sealed class EngineContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<Type> chain = new List<Type>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                List<MemberInfo> r = new List<MemberInfo>();
                foreach (Type t in chain)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (FieldCopier.IsSerializedField(f))
                        {
                            r.RemoveAll(m => m.Name == f.Name);
                            r.Add(f);
                        }
                return r;
            }

            static bool IsObjectRef(Type t)
            {
                if (t.IsArray) t = t.GetElementType();
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
                return typeof(Object).IsAssignableFrom(t);
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                p.PropertyName = member.Name;
                FieldInfo f = (FieldInfo)member;
                p.ValueProvider = new EmptyForNullProvider(f);
                p.TypeNameHandling = TypeNameHandling.None;
                // Unity's JsonUtility writes an engine-object field as an object holding its
                // instance ID; this stub leaves such fields out of the output and, when reading,
                // resolves only path strings.
                if (IsObjectRef(f.FieldType))
                {
                    // Engine objects are not written; in data they are named by their Resources path.
                    p.ShouldSerialize = _ => false;
                    p.Converter = new ObjectPathConverter();
                }
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                c.CreatorParameters.Clear();
                c.OverrideCreator = args => FieldCopier.NewInstance(objectType);
                return c;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (!objectType.IsPrimitive && !objectType.IsEnum && objectType != typeof(string) && !objectType.IsArray
                    && !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(List<>))
                    && !(objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    && (objectType.IsClass || objectType.IsValueType) && objectType != typeof(decimal))
                    return CreateObjectContract(objectType);
                return base.CreateContract(objectType);
            }
        }

        // Reads an engine-object field (or a list or array of them) from Resources paths; anything else keeps the field.
        sealed class ObjectPathConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => true;

            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteNull();

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Newtonsoft.Json.Linq.JToken token = Newtonsoft.Json.Linq.JToken.Load(reader);
                Type element = objectType.IsArray ? objectType.GetElementType()
                    : objectType.IsGenericType ? objectType.GetGenericArguments()[0] : objectType;
                if (token.Type == Newtonsoft.Json.Linq.JTokenType.String)
                    return objectType == element ? PrefabData.Resolve((string)token, element) : existingValue;
                if (token.Type != Newtonsoft.Json.Linq.JTokenType.Array || objectType == element) return existingValue;
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (Newtonsoft.Json.Linq.JToken item in token)
                    list.Add(item.Type == Newtonsoft.Json.Linq.JTokenType.String ? PrefabData.Resolve((string)item, element) : null);
                if (!objectType.IsArray) return list;
                Array array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
        }

        // Writes what the engine writes for empty fields: "" for strings, [] for arrays and lists.
        sealed class EmptyForNullProvider : IValueProvider
        {
            readonly FieldInfo m_Field;

            public EmptyForNullProvider(FieldInfo f) { m_Field = f; }

            public void SetValue(object target, object value)
            {
                if (value == null && m_Field.FieldType.IsValueType) return;
                m_Field.SetValue(target, value);
            }

            public object GetValue(object target)
            {
                object v = m_Field.GetValue(target);
                if (v != null) return v;
                Type t = m_Field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
                // A null field of any other type, such as a serializable class, is written as null
                // here, whereas Unity writes that field as an instance with default values.
                return null;
            }
        }
    }
}
