// Stand-in for UnityEngine (engine core): fills a loaded asset's (ScriptableObject's) empty engine-object fields the way the asset file would. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // An asset can only point at other assets: a null GameObject/component field gets a prefab template (the data
    // prefab Resources/Prefabs/<Type>.json when one exists, never active, in no scene), a ScriptableObject field the
    // asset of that type in Resources (else a new one), a sprite/texture/audio/... field a blank one. Walks through
    // [Serializable] classes and structs, and the elements of their lists and arrays.
    internal static class AssetFiller
    {
        /// <summary>
        /// Unity leaves an unassigned reference field of a loaded asset null, while this stub fills
        /// it. GameObject and component fields get a prefab-marked template that sits outside any
        /// scene and is cached per concrete type, so every asset shares it until Reset.
        /// ScriptableObject fields get the Resources asset loaded by the type's name, or else a new
        /// instance. Other engine objects get a blank instance named after the field, but only when
        /// the type has a parameterless constructor.
        /// </summary>
        internal static void Fill(ScriptableObject asset)
        {
            SceneFiller filler = new SceneFiller(SceneManager.FillDepth);
            Walk(asset, filler, 0);
            filler.Run();
        }

        static void Walk(object target, SceneFiller filler, int nesting)
        {
            if (target == null || nesting > 8) return;
            for (Type t = target.GetType(); t != null && t != typeof(object) && !FieldCopier.IsEngineType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!FieldCopier.IsSerializedField(f)) continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(target);
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if (v is Object o && o) continue;
                        Object r = Resolve(ft, f.Name, filler);
                        if (r != null) f.SetValue(target, r);
                    }
                    else if (v is IList list)
                    {
                        Type element = ft.IsArray ? ft.GetElementType() : ft.GetGenericArguments()[0];
                        for (int i = 0; i < list.Count; i++)
                        {
                            object e = list[i];
                            if (typeof(Object).IsAssignableFrom(element))
                            {
                                if (!(e is Object eo && eo)) list[i] = Resolve(element, f.Name, filler);
                            }
                            else if (IsWalkable(element) && e != null)
                            {
                                Walk(e, filler, nesting + 1);
                                if (element.IsValueType) list[i] = e;
                            }
                        }
                    }
                    else if (v != null && IsWalkable(ft))
                    {
                        Walk(v, filler, nesting + 1);
                        if (ft.IsValueType) f.SetValue(target, v);
                    }
                }
            }
        }

        static bool IsWalkable(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !FieldCopier.IsEngineType(t)
            && t.IsDefined(typeof(SerializableAttribute), false);

        static readonly Dictionary<Type, GameObject> s_Templates = new Dictionary<Type, GameObject>();

        static Object Resolve(Type ft, string fieldName, SceneFiller filler)
        {
            // Fields declared as these base types stay null, as they would in Unity.
            if (ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour) || ft == typeof(Object)) return null;
            if (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft))
            {
                Type concrete = ft == typeof(GameObject) || !ft.IsAbstract ? ft : ConcreteOf(ft);
                if (concrete == null) return null;
                if (!s_Templates.TryGetValue(concrete, out GameObject template) || !template)
                {
                    template = new GameObject(ft == typeof(GameObject) ? Name(fieldName) : concrete.Name,
                        concrete != typeof(GameObject) && SceneManager.RequiresRectTransform(concrete));
                    template.m_IsPrefab = true;
                    template.m_SceneHandle = 0; // an asset: in no scene, so no scene unload destroys it
                    if (concrete != typeof(GameObject))
                    {
                        ObjectSystem.AddComponent(template, concrete, false);
                        Newtonsoft.Json.Linq.JObject description = FieldCopier.IsEngineType(concrete) ? null : PrefabData.DescriptionOf(concrete);
                        if (description != null) PrefabData.Apply(template, description, filler, 0, true);
                    }
                    filler.Enqueue(template, 0, true);
                    s_Templates[concrete] = template;
                }
                if (concrete == typeof(GameObject)) return template;
                return typeof(Transform).IsAssignableFrom(ft) ? template.m_Transform : template.GetComponent(concrete);
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                Object loaded = Resources.Load(ft.Name, ft);
                if (loaded != null) return loaded;
                return ft.IsAbstract ? null : ScriptableObject.CreateInstance(ft);
            }
            if (ft.IsAbstract) return null;
            if (ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            Object blank = (Object)FieldCopier.NewInstance(ft);
            blank.name = Name(fieldName);
            return blank;
        }

        static Type ConcreteOf(Type abstractType)
        {
            foreach (Type t in ObjectSystem.SafeTypes(abstractType.Assembly))
                if (!t.IsAbstract && !t.IsGenericTypeDefinition && abstractType.IsAssignableFrom(t)) return t;
            return null;
        }

        static string Name(string fieldName)
        {
            string n = fieldName.TrimStart('_');
            if (n.StartsWith("m_")) n = n.Substring(2);
            return n.Length > 0 ? char.ToUpperInvariant(n[0]) + n.Substring(1) : fieldName;
        }

        internal static void Reset() => s_Templates.Clear();
    }
}
