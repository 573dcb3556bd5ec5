using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using SelviNia.GameEvents;
using UnityEngine;

namespace SelviNia.Configs
{
    /// <summary>
    /// Config entry of one game event (objective or hint): its id, the object name and the prefab
    /// the event object is instantiated from.
    /// </summary>
    [Serializable]
    public class GameEventSetting
    {
        [SerializeField] protected string id = string.Empty;
        [SerializeField] protected string name = string.Empty;
        [SerializeField] protected List<PrefabComponentData> components = new List<PrefabComponentData>();

        [NonSerialized] private GameObject prefab;

        public string GetID => id;
        public string GetName => string.IsNullOrEmpty(name) ? id : name;

        /// <summary>
        /// The prefab is built from the component list on first use and kept; a destroyed template
        /// (scene change) is built again. Null when the setting lists no components.
        /// </summary>
        public GameObject GetPrefab
        {
            get
            {
                if (prefab == null && components != null && components.Count > 0)
                {
                    prefab = PrefabComponentData.Build(GetName, components);
                    GameEvent gameEvent = prefab.GetComponent<GameEvent>();
                    if (gameEvent != null && !string.IsNullOrEmpty(id))
                    {
                        gameEvent.ID = id;
                    }
                }
                return prefab;
            }
        }

        /// <summary>
        /// Asks the prefab's game event whether it may be created (its own rules and every
        /// ICanCreateGameEvent on it).
        /// </summary>
        public bool CanCreate()
        {
            GameObject template = GetPrefab;
            if (template == null)
            {
                return false;
            }

            GameEvent gameEvent = template.GetComponent<GameEvent>();
            return gameEvent != null && gameEvent.CanCreateEvent();
        }
    }

    /// <summary>
    /// One component of a prefab written as data: the component's full type name and its
    /// serialized fields as JSON (Unity field names; enums by name or number). An engine-object
    /// field takes a Resources path: an asset, or a prefab in a field named "...Prefab", is referenced;
    /// any other prefab is nested (an instance of it becomes a child of this prefab); other
    /// engine-object fields stay unset.
    /// </summary>
    [Serializable]
    public class PrefabComponentData
    {
        public string type = string.Empty;
        public string data = string.Empty;

        [ThreadStatic] static GameObject building;
        [ThreadStatic] static bool nestPrefab;

        /// <summary>
        /// Builds an inactive template object (like a prefab asset, it neither runs nor is found
        /// by scene searches); instances made from it are activated by their owner.
        /// </summary>
        public static GameObject Build(string name, List<PrefabComponentData> components)
        {
            GameObject template = new GameObject(name);
            template.SetActive(false);

            MethodInfo addComponent = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);
            building = template;
            for (int i = 0; i < components.Count; i++)
            {
                Type componentType = FindType(components[i].type);
                if (componentType == null || !typeof(Component).IsAssignableFrom(componentType))
                {
                    Debug.LogError("Prefab " + name + ": unknown component type " + components[i].type);
                    continue;
                }

                object component = addComponent.MakeGenericMethod(componentType).Invoke(template, null);
                CreateSerializedObjects(component, 0);
                if (!string.IsNullOrWhiteSpace(components[i].data))
                {
                    using (JsonDocument document = JsonDocument.Parse(components[i].data))
                    {
                        Fill(component, document.RootElement, name);
                    }
                }
            }

            building = null;
            return template;
        }

        static Type FindType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            Type found = Type.GetType(typeName);
            if (found != null)
            {
                return found;
            }

            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                found = assembly.GetType(typeName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static bool IsSerialized(FieldInfo field)
        {
            return !field.IsNotSerialized && !field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), true));
        }

        static FieldInfo FindField(Type type, string fieldName)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null && IsSerialized(field))
                {
                    return field;
                }
            }
            return null;
        }

        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field))
                    {
                        yield return field;
                    }
                }
            }
        }

        static bool IsDataClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string)
                && !typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && (type.IsSerializable || IsList(type));
        }

        static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        /// <summary>
        /// Like the engine's serializer, serialized fields of plain data classes and lists are
        /// never left null.
        /// </summary>
        static void CreateSerializedObjects(object target, int depth)
        {
            if (target == null || depth > 4)
            {
                return;
            }

            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                if (field.GetValue(target) == null && IsDataClass(field.FieldType) && field.FieldType.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
                {
                    object value = Activator.CreateInstance(field.FieldType, true);
                    field.SetValue(target, value);
                    CreateSerializedObjects(value, depth + 1);
                }
            }
        }

        static void Fill(object target, JsonElement json, string prefabName)
        {
            if (json.ValueKind != JsonValueKind.Object)
            {
                return;
            }

            foreach (JsonProperty property in json.EnumerateObject())
            {
                FieldInfo field = FindField(target.GetType(), property.Name);
                if (field == null)
                {
                    Debug.LogWarning("Prefab " + prefabName + ": " + target.GetType().Name + " has no serialized field " + property.Name);
                    continue;
                }
                // A field named like "...Prefab" refers to the prefab asset itself; any other one to a nested instance.
                nestPrefab = field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) < 0;
                field.SetValue(target, Read(property.Value, field.FieldType, field.GetValue(target), prefabName));
            }
        }

        static object Read(JsonElement value, Type type, object existing, string prefabName)
        {
            if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            {
                UnityEngine.Object asset = value.ValueKind == JsonValueKind.String ? Resources.Load(value.GetString(), type) : null;
                if (nestPrefab && (asset is GameObject || asset is Component))
                {
                    return UnityEngine.Object.Instantiate(asset, building.transform);
                }
                return asset ?? existing;
            }
            if (value.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type == typeof(string))
            {
                return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            }
            if (type == typeof(bool))
            {
                return value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.Number && value.GetDouble() != 0);
            }
            if (type.IsEnum)
            {
                return value.ValueKind == JsonValueKind.String
                    ? Enum.Parse(type, value.GetString(), true)
                    : Enum.ToObject(type, value.GetInt64());
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                double number = value.ValueKind == JsonValueKind.String
                    ? double.Parse(value.GetString(), CultureInfo.InvariantCulture)
                    : value.GetDouble();
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (type.IsArray || IsList(type))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                if (value.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in value.EnumerateArray())
                    {
                        list.Add(Read(item, elementType, null, prefabName));
                    }
                }
                if (type.IsArray)
                {
                    Array array = Array.CreateInstance(elementType, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
                return list;
            }

            object result = existing ?? Activator.CreateInstance(type, true);
            Fill(result, value, prefabName);
            return result;
        }
    }
}
