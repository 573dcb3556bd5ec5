// Stand-in for UnityEngine.SceneManagement: fills a loaded scene's null engine-object fields the way a scene file would. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.SceneManagement
{
    // Scene-file stand-in: each null serialized field of a game component that holds an engine object gets the loaded
    // object of that type where one exists (game components, cameras, event systems), else a new child object carrying
    // that component, filled the same way down to maxDepth. Strings, arrays, lists and serializable classes get
    // their empty values, as deserialisation gives them.
    internal sealed class SceneFiller
    {
        readonly int m_MaxDepth;
        readonly Queue<(GameObject go, int depth, bool inPrefab)> m_Queue = new Queue<(GameObject, int, bool)>();
        readonly HashSet<Component> m_Filled = new HashSet<Component>();

        static readonly HashSet<string> s_SharedEngineTypes = new HashSet<string> { "Camera", "EventSystem", "Light", "AudioListener" };

        internal SceneFiller(int maxDepth) { m_MaxDepth = maxDepth; }

        internal void Enqueue(GameObject go, int depth) => m_Queue.Enqueue((go, depth, false));

        internal void Enqueue(GameObject go, int depth, bool inPrefab) => m_Queue.Enqueue((go, depth, inPrefab));

        internal void Run()
        {
            while (m_Queue.Count > 0)
            {
                var item = m_Queue.Dequeue();
                foreach (Component c in item.go.m_Components.ToArray())
                {
                    if (c is Transform || !m_Filled.Add(c)) continue;
                    FillObject(c, item.go, item.depth, item.inPrefab, 0);
                }
            }
        }

        void FillObject(object target, GameObject owner, int depth, bool inPrefab, int nesting)
        {
            if (nesting > 4) return;
            for (Type t = target.GetType(); t != null && t != typeof(object) && !FieldCopier.IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!FieldCopier.IsSerializedField(f)) continue;
                    object v = f.GetValue(target);
                    Type ft = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if (v is Object o && o) continue;
                        Object r = Resolve(ft, f.Name, owner, depth, inPrefab);
                        if (r != null) f.SetValue(target, r);
                    }
                    else if (v == null)
                    {
                        object empty = EmptyValue(ft);
                        if (empty == null) continue;
                        f.SetValue(target, empty);
                        if (!(empty is string) && !(empty is IEnumerable)) FillObject(empty, owner, depth, inPrefab, nesting + 1);
                    }
                    else if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && !FieldCopier.IsEngineType(ft) && ft.IsDefined(typeof(SerializableAttribute), false))
                    {
                        FillObject(v, owner, depth, inPrefab, nesting + 1);
                        f.SetValue(target, v);
                    }
                }
            }
        }

        // A scene holds one of a root component or of a component that keeps its own instance in a static;
        // any other component (a text, a bar, an icon) is each field's own.
        static bool IsShared(Type type)
        {
            if (SceneManager.IsRootType(type)) return true;
            for (Type t = type; t != null && !FieldCopier.IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType.IsAssignableFrom(type) && f.FieldType != typeof(object)) return true;
            }
            return false;
        }

        static object EmptyValue(Type ft)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(ft)
                && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return FieldCopier.NewInstance(ft);
            return null;
        }

        // Fields named like "...Prefab" get a template object (a prefab stand-in: never active, never found).
        static bool IsPrefabField(string fieldName) => fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;

        Object Resolve(Type ft, string fieldName, GameObject owner, int depth, bool inPrefab)
        {
            string childName = ChildName(fieldName);
            bool canCreate = depth + 1 <= m_MaxDepth;
            bool prefab = IsPrefabField(fieldName) && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft));
            if (ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return null;
            if (ft == typeof(GameObject))
                return canCreate ? NewChild(owner, childName, depth, false, prefab, inPrefab) : null;
            if (typeof(Transform).IsAssignableFrom(ft))
            {
                if (!canCreate) return null;
                GameObject child = NewChild(owner, childName, depth, ft == typeof(RectTransform), prefab, inPrefab);
                return child.m_Transform;
            }
            if (typeof(Component).IsAssignableFrom(ft))
            {
                // A scene's root object is referenced only from within a loaded scene that holds it; a prefab asset or
                // another scene cannot point at it, so such a field stays empty.
                if (!prefab && !FieldCopier.IsEngineType(ft) && SceneManager.IsRootType(ft) && (inPrefab || ObjectSystem.FindObjectOfType(ft, true) == null)) return null;
                if (!prefab && !inPrefab && (FieldCopier.IsEngineType(ft) ? s_SharedEngineTypes.Contains(ft.Name) : IsShared(ft)))
                {
                    Object existing = ObjectSystem.FindObjectOfType(ft, true);
                    if (existing != null) return existing;
                }
                Type concrete = ft.IsAbstract ? ConcreteOf(ft) : ft;
                if (concrete == null) return null;
                Newtonsoft.Json.Linq.JObject description = FieldCopier.IsEngineType(concrete) ? null : PrefabData.DescriptionOf(concrete);
                // A prefab field gets the one template of its type, filled from its own root, as a prefab asset is.
                if (prefab && !FieldCopier.IsEngineType(concrete))
                    return PrefabData.TemplateOf(concrete, () =>
                    {
                        GameObject template = NewChild(owner, concrete.Name, -1, SceneManager.RequiresRectTransform(concrete), true, true);
                        Component tc = ObjectSystem.AddComponent(template, concrete, false);
                        if (description != null) PrefabData.Apply(template, description, this, 0, true);
                        return template;
                    }).GetComponent(concrete);
                if (!canCreate) return null;
                GameObject child = NewChild(owner, childName, depth, SceneManager.RequiresRectTransform(concrete), prefab, inPrefab);
                Component c = ObjectSystem.AddComponent(child, concrete, false);
                if (description != null) PrefabData.Apply(child, description, this, depth + 1, prefab || inPrefab);
                if (!prefab && !inPrefab && concrete.Name == "Camera" && ObjectSystem.FindGameObjectWithTagAny("MainCamera") == null) child.tag = "MainCamera";
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                Object loaded = Resources.Load(ft.Name, ft);
                if (loaded != null) return loaded;
                return ft.IsAbstract ? null : ScriptableObject.CreateInstance(ft);
            }
            if (ft.IsAbstract || ft == typeof(Object)) return null;
            if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            Object blank = (Object)FieldCopier.NewInstance(ft);
            blank.name = childName;
            return blank;
        }

        GameObject NewChild(GameObject owner, string name, int depth, bool rect, bool prefab, bool inPrefab)
        {
            GameObject child = new GameObject(name, rect || owner.m_Transform is RectTransform);
            child.m_SceneHandle = owner.m_SceneHandle;
            if (prefab) child.m_IsPrefab = true;
            else
            {
                child.m_FilledChild = true;
                child.m_Transform.m_Parent = owner.m_Transform;
                owner.m_Transform.m_Children.Add(child.m_Transform);
            }
            m_Queue.Enqueue((child, depth + 1, prefab || inPrefab));
            return child;
        }

        static Type ConcreteOf(Type abstractType)
        {
            foreach (Type t in ObjectSystem.SafeTypes(abstractType.Assembly))
                if (!t.IsAbstract && !t.IsGenericTypeDefinition && abstractType.IsAssignableFrom(t)) return t;
            return null;
        }

        static string ChildName(string fieldName)
        {
            string n = fieldName.TrimStart('_');
            if (n.StartsWith("m_")) n = n.Substring(2);
            if (n.StartsWith("<") && n.Contains(">")) n = n.Substring(1, n.IndexOf('>') - 1);
            return n.Length > 0 ? char.ToUpperInvariant(n[0]) + n.Substring(1) : fieldName;
        }
    }
}
