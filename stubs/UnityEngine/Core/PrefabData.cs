// Stand-in for UnityEngine (engine core): prefab assets kept as data, Resources/Prefabs/<name>.json: the components of an object with their serialized fields, and its children. Not the real engine.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // { "name": "...", "active": false (optional), "layer": 6 (optional), "components": [ { "type": "Full.Type.Name", "data": { field: value, ... } } ], "children": [ { ...same... } ] }
    // A field that holds an engine object takes a Resources path ("Prefabs/Keep") in the data.
    internal static class PrefabData
    {
        internal const string Folder = "Prefabs/";

        static readonly Dictionary<Type, GameObject> s_Templates = new Dictionary<Type, GameObject>();
        static readonly Dictionary<Type, JObject> s_Descriptions = new Dictionary<Type, JObject>();

        // The object whose component data is being read: "./Child/Name" in the data names a component on its child.
        [ThreadStatic] static GameObject s_Owner;

        internal static void Reset()
        {
            s_Templates.Clear();
            s_Descriptions.Clear();
        }

        internal static Object Resolve(string path, Type type)
        {
            if (!path.StartsWith("./") && !path.StartsWith("../")) return Resources.Load(path, type);
            if (s_Owner == null) return null;
            // "../Name" is an object beside the owner: a prefab may reference any object inside it.
            Transform child = path.StartsWith("../") ? s_Owner.m_Transform.m_Parent?.Find(path.Substring(3)) : s_Owner.m_Transform.Find(path.Substring(2));
            if (child == null) return null;
            if (type == typeof(GameObject)) return child.m_GameObject;
            return typeof(Transform).IsAssignableFrom(type) ? child : child.m_GameObject.GetComponent(type);
        }

        // The description of the prefab carrying this component type, if one exists; read once per type.
        internal static JObject DescriptionOf(Type componentType)
        {
            if (!s_Descriptions.TryGetValue(componentType, out JObject description))
            {
                string file = Resources.FindFile(Folder + componentType.Name, true);
                description = file == null ? null : JObject.Parse(File.ReadAllText(file));
                s_Descriptions[componentType] = description;
            }
            return description;
        }

        // One template per component type stands in for that type's prefab asset.
        internal static GameObject TemplateOf(Type componentType, Func<GameObject> create)
        {
            if (s_Templates.TryGetValue(componentType, out GameObject template) && template) return template;
            template = create();
            s_Templates[componentType] = template;
            return template;
        }

        // Builds a template (never active, never found) from a description, and fills what it leaves empty.
        internal static GameObject BuildTemplate(string json, string name)
        {
            GameObject go = new GameObject(name);
            go.m_IsPrefab = true;
            go.m_SceneHandle = 0; // an asset: in no scene, so no scene unload destroys it
            SceneFiller filler = new SceneFiller(SceneManager.FillDepth);
            Apply(go, JObject.Parse(json), filler, 0, true);
            filler.Run();
            return go;
        }

        // Adds the described components (and what they require), sets their fields and builds the children.
        internal static void Apply(GameObject go, JObject node, SceneFiller filler, int depth, bool inPrefab)
        {
            if (node["name"] != null) go.name = (string)node["name"];
            if (node["active"] != null) go.m_ActiveSelf = (bool)node["active"];
            if (node["layer"] != null) go.layer = (int)node["layer"];
            if (node["children"] is JArray children)
            {
                foreach (JObject childNode in children)
                {
                    GameObject child = new GameObject("Child", go.m_Transform is RectTransform);
                    child.m_SceneHandle = go.m_SceneHandle;
                    child.m_Transform.m_Parent = go.m_Transform;
                    go.m_Transform.m_Children.Add(child.m_Transform);
                    Apply(child, childNode, filler, depth + 1, inPrefab);
                }
            }
            if (node["components"] is JArray components)
            {
                foreach (JObject entry in components)
                {
                    Type type = ObjectSystem.FindType((string)entry["type"]);
                    if (type == null)
                    {
                        Debug.LogError("Prefab data: unknown component type " + entry["type"]);
                        continue;
                    }
                    Component c = go.GetComponent(type) ?? ObjectSystem.AddComponent(go, type, false);
                    if (c == null || !(entry["data"] is JObject data)) continue;
                    GameObject previous = s_Owner;
                    s_Owner = go;
                    try { JsonUtility.FromJsonOverwrite(data.ToString(), c); }
                    finally { s_Owner = previous; }
                }
            }
            filler.Enqueue(go, depth, inPrefab);
        }
    }
}
