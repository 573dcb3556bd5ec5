// Stand-in for UnityEngine (engine core): the object registry, component life cycle, Instantiate and Destroy. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectSystem
    {
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        internal static int s_DeferActivation;

        internal static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return Array.FindAll(e.Types, t => t != null); }
        }

        // A type by its full name, in any loaded assembly.
        internal static Type FindType(string fullName)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = asm.GetType(fullName, false);
                if (t != null) return t;
            }
            return null;
        }

        internal static void RegisterGameObject(GameObject go) => s_GameObjects.Add(go);

        // Destroyed entries are dropped lazily (every walker skips destroyed ones) so mass destruction stays linear.
        static int s_DeadObjects, s_DeadBehaviours;

        static void Compact()
        {
            if (s_DeadObjects > 256 && s_DeadObjects > s_GameObjects.Count / 4)
            {
                s_GameObjects.RemoveAll(g => g.m_Destroyed);
                s_DeadObjects = 0;
            }
            if (s_DeadBehaviours > 256 && s_DeadBehaviours > s_Behaviours.Count / 4)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_DeadBehaviours = 0;
            }
        }

        internal static void RegisterScriptableObject(ScriptableObject so) => s_ScriptableObjects.Add(so);

        internal static List<GameObject> AllGameObjects() => s_GameObjects.FindAll(g => !g.m_Destroyed);

        internal static int RootSiblingIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in s_GameObjects)
            {
                if (go.m_Transform.m_Parent != null || go.m_Destroyed) continue;
                if (go.m_Transform == t) return i;
                i++;
            }
            return -1;
        }

        // ---------------------------------------------------------------- components

        internal static Component AddComponent(GameObject go, Type type, bool activate)
        {
            if (go == null) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent: type is not a Component: " + type);
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) MakeRectTransform(go);
                return go.m_Transform;
            }
            if (type.IsAbstract)
            {
                Debug.LogError("Cannot add component of abstract type " + type.Name);
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req == null || go.GetComponent(req) != null) continue;
                    Type concrete = req.IsAbstract ? FindConcrete(req) : req;
                    if (concrete != null) AddComponent(go, concrete, activate);
                }
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' to " + go.name + " because such a component is already added to the game object!");
                return null;
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (activate && s_DeferActivation == 0 && go.activeInHierarchy) ActivateComponent(c);
            return c;
        }

        static Type FindConcrete(Type abstractType)
        {
            foreach (Type t in SafeTypes(abstractType.Assembly))
                if (!t.IsAbstract && abstractType.IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    return t;
            return null;
        }

        internal static void Attach(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        static void MakeRectTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            rt.m_LocalPosition = old.m_LocalPosition;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = rt;
            }
            foreach (Transform c in old.m_Children)
            {
                c.m_Parent = rt;
                rt.m_Children.Add(c);
            }
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
        }

        static void Call(MonoBehaviour mb, string method)
        {
            MethodInfo m = PlayerLoopMethods.Get(mb.GetType(), method);
            if (m == null) return;
            PlayerLoopMethods.Invoke(mb, m);
        }

        internal static void ActivateComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (!mb.m_Destroyed && mb.m_Enabled && !mb.m_Running && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_Running = true;
                Call(mb, "OnEnable");
            }
        }

        static void DeactivateComponent(Component c)
        {
            if (!(c is MonoBehaviour mb) || !mb.m_Running) return;
            mb.m_Running = false;
            Call(mb, "OnDisable");
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return;
            go.m_ActivatedOnce = true;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                ActivateComponent(c);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) ActivateTree(child.m_GameObject);
        }

        static void DeactivateTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                DeactivateComponent(c);
                if (c is MonoBehaviour mb) { CoroutineRunner.StopAll(mb); }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) DeactivateTree(child.m_GameObject);
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool isActive)
        {
            if (s_DeferActivation > 0) return;
            if (isActive) ActivateTree(go);
            else DeactivateTree(go);
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed || mb.m_GameObject == null) return;
            if (!mb.m_GameObject.activeInHierarchy || s_DeferActivation > 0) return;
            if (mb.m_Enabled) ActivateComponent(mb);
            else DeactivateComponent(mb);
        }

        // ---------------------------------------------------------------- scriptable objects

        internal static ScriptableObject CreateScriptableObject(Type type) => CreateScriptableObject(type, null);

        internal static ScriptableObject CreateScriptableObject(Type type, Action<ScriptableObject> fill)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            fill?.Invoke(so);
            MethodInfo m = PlayerLoopMethods.Get(type, "Awake");
            if (m != null) PlayerLoopMethods.Invoke(so, m);
            m = PlayerLoopMethods.Get(type, "OnEnable");
            if (m != null) PlayerLoopMethods.Invoke(so, m);
            return so;
        }

        // ---------------------------------------------------------------- destroy

        internal static void Destroy(Object obj, float t)
        {
            if (Object.IsNull(obj)) return;
            if (t <= 0f)
            {
                if (obj.m_DestroyQueued) return;
                obj.m_DestroyQueued = true;
            }
            s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, t)));
        }

        internal static void ProcessDestroyQueue(bool all)
        {
            if (s_DestroyQueue.Count == 0) return;
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = 0; i < s_DestroyQueue.Count; i++)
            {
                if (all || s_DestroyQueue[i].Value <= Time.time)
                {
                    due.Add(s_DestroyQueue[i]);
                    s_DestroyQueue.RemoveAt(i);
                    i--;
                }
            }
            foreach (var kv in due) DestroyImmediate(kv.Key);
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform tr)
            {
                if (tr.m_GameObject != null && !tr.m_GameObject.m_Destroyed && tr.m_GameObject.m_Transform == tr)
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                else tr.m_Destroyed = true;
            }
            else if (obj is Component c) DestroyComponent(c);
            else if (obj is ScriptableObject so)
            {
                MethodInfo m = PlayerLoopMethods.Get(so.GetType(), "OnDisable");
                if (m != null) PlayerLoopMethods.Invoke(so, m);
                m = PlayerLoopMethods.Get(so.GetType(), "OnDestroy");
                if (m != null) PlayerLoopMethods.Invoke(so, m);
                so.m_Destroyed = true;
                s_ScriptableObjects.Remove(so);
            }
            else obj.m_Destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                DeactivateComponent(mb);
                CoroutineRunner.StopAll(mb);
                InvokeRunner.Cancel(mb, null);
                if (mb.m_Awoken) Call(mb, "OnDestroy");
                s_DeadBehaviours++;
            }
            c.m_Destroyed = true;
            c.m_GameObject?.m_Components.Remove(c);
            Compact();
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            if (go.activeInHierarchy && go.m_ActivatedOnce) DeactivateTree(go);
            DestroyTree(go);
            Compact();
            Transform t = go.m_Transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
        }

        static void DestroyTree(GameObject go)
        {
            if (go.m_Destroyed) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.m_Running = false;
                    CoroutineRunner.StopAll(mb);
                    InvokeRunner.Cancel(mb, null);
                    if (mb.m_Awoken) Call(mb, "OnDestroy");
                    s_DeadBehaviours++;
                }
                c.m_Destroyed = true;
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                DestroyTree(child.m_GameObject);
            go.m_Destroyed = true;
            s_DeadObjects++;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            Transform root = go.m_Transform.root;
            if (root != go.m_Transform && go.m_FilledChild)
            {
                go.m_Transform.SetParent(null, true);
                root = go.m_Transform;
            }
            if (root != go.m_Transform)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            MarkDontDestroy(root.m_GameObject);
        }

        static void MarkDontDestroy(GameObject go)
        {
            go.m_DontDestroyOnLoad = true;
            go.m_SceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
            foreach (Transform c in go.m_Transform.m_Children) MarkDontDestroy(c.m_GameObject);
        }

        // ---------------------------------------------------------------- find

        internal static GameObject FindGameObjectWithTagAny(string tag)
        {
            foreach (GameObject go in s_GameObjects)
                if (!go.m_Destroyed && go.CompareTag(tag)) return go;
            return null;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in s_GameObjects.ToArray())
                {
                    if (go.m_Destroyed || go.m_Transform.m_Parent != null || go.name != rootName) continue;
                    Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal static Object FindObjectOfType(Type type, bool includeInactive)
        {
            foreach (Object o in Enumerate(type, includeInactive)) return o;
            return null;
        }

        internal static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return new List<Object>(Enumerate(type, includeInactive)).ToArray();
        }

        internal static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> r = new List<T>();
            foreach (Object o in Enumerate(typeof(T), includeInactive)) r.Add((T)o);
            return r.ToArray();
        }

        static IEnumerable<Object> Enumerate(Type type, bool includeInactive)
        {
            if (typeof(GameObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (GameObject go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && (go.activeInHierarchy || includeInactive && !go.IsPrefabPart)) yield return go;
            }
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(Object) || type.IsInterface)
            {
                // Type test first (cheap), the hierarchy walk only for a match; no copies of the lists.
                int count = s_GameObjects.Count;
                for (int i = 0; i < count && i < s_GameObjects.Count; i++)
                {
                    GameObject go = s_GameObjects[i];
                    if (go.m_Destroyed) continue;
                    List<Component> comps = go.m_Components;
                    for (int j = 0; j < comps.Count; j++)
                    {
                        Component c = comps[j];
                        if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                        if (!(go.activeInHierarchy || includeInactive && !go.IsPrefabPart)) break;
                        yield return c;
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object) || type.IsInterface)
            {
                foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
                    if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
            }
        }

        // ---------------------------------------------------------------- instantiate

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                GameObject srcRoot = original as GameObject ?? ((Component)original).m_GameObject;
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                s_DeferActivation++;
                GameObject copy;
                try
                {
                    copy = CloneGameObject(srcRoot, null, map);
                    foreach (var kv in new List<KeyValuePair<object, object>>(map))
                        if (kv.Key is Component sc && !(sc is Transform)) FieldCopier.CopyFields(sc, (Component)kv.Value, map);
                    copy.name = srcRoot.name + "(Clone)";
                    Transform ct = copy.m_Transform;
                    if (parent != null)
                    {
                        ct.m_Parent = parent;
                        parent.m_Children.Add(ct);
                        copy.m_SceneHandle = parent.m_GameObject.m_SceneHandle;
                        SetSceneHandle(copy, copy.m_SceneHandle);
                    }
                    if (position.HasValue)
                    {
                        ct.position = position.Value;
                        ct.rotation = rotation.Value;
                    }
                    else if (parent == null && srcRoot.m_Transform.m_Parent != null || parent != null && worldPositionStays)
                    {
                        ct.rotation = srcRoot.m_Transform.rotation;
                        ct.position = srcRoot.m_Transform.position;
                    }
                }
                finally
                {
                    s_DeferActivation--;
                }
                if (s_DeferActivation == 0) ActivateTree(copy);
                return original is GameObject ? copy : (Object)map[original];
            }
            if (original is ScriptableObject so)
            {
                ScriptableObject c = CreateScriptableObject(so.GetType(), x => FieldCopier.CopyFields(so, x, new Dictionary<object, object>(ReferenceEqualityComparer.Instance)));
                c.name = so.name + "(Clone)";
                return c;
            }
            Object other = (Object)FieldCopier.NewInstance(original.GetType());
            FieldCopier.CopyFields(original, other, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            other.name = original.name + "(Clone)";
            return other;
        }

        internal static void SetSceneHandle(GameObject go, int handle)
        {
            go.m_SceneHandle = handle;
            go.m_DontDestroyOnLoad = handle == SceneManagement.SceneManager.DontDestroyOnLoadHandle;
            foreach (Transform c in go.m_Transform.m_Children) SetSceneHandle(c.m_GameObject, handle);
        }

        static GameObject CloneGameObject(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(src.name, src.m_Transform is RectTransform);
            map[src] = go;
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            Transform st = src.m_Transform, dt = go.m_Transform;
            map[st] = dt;
            FieldCopier.CopyFields(st, dt, map);
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (parent != null)
            {
                dt.m_Parent = parent;
                parent.m_Children.Add(dt);
                go.m_SceneHandle = parent.m_GameObject.m_SceneHandle;
            }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                Attach(go, nc);
                if (c is Behaviour b) ((Behaviour)nc).m_Enabled = b.m_Enabled;
                map[c] = nc;
            }
            foreach (Transform child in st.m_Children)
                CloneGameObject(child.m_GameObject, dt, map);
            return go;
        }

        // ---------------------------------------------------------------- reset

        internal static void ResetAll()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyImmediate(go);
            foreach (GameObject go in s_GameObjects.ToArray()) go.m_Destroyed = true;
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            foreach (ScriptableObject so in s_ScriptableObjects) so.m_Destroyed = true;
            s_ScriptableObjects.Clear();
            s_DestroyQueue.Clear();
            s_DeferActivation = 0;
            s_DeadObjects = 0;
            s_DeadBehaviours = 0;
        }
    }
}
