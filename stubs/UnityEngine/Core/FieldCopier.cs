// Stand-in for UnityEngine (engine core): the serialized-field rules and the field copy behind Instantiate. Not the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class FieldCopier
    {
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, List<FieldInfo>> s_Fields = new Dictionary<Type, List<FieldInfo>>();
        static readonly HashSet<Type> s_EngineBases = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(ScriptableObject), typeof(Transform), typeof(ValueType)
        };

        internal static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        // Unity's rule for a serialized field of a game type.
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            bool byRef = f.IsDefined(typeof(SerializeReference), false);
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !byRef) return false;
            return byRef || IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            // Unity's serializer does not support decimal, but this stub treats it as
            // serializable, so decimal fields are copied by Instantiate here and would not be in
            // Unity.
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract && !IsEngineType(t)) return false;
            if (IsEngineType(t)) return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsArray) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return IsSerializableType(t);
        }

        // Fields to copy for an object of this type: every field of engine stand-in types, the serialized ones of game types.
        internal static List<FieldInfo> FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out List<FieldInfo> list)) return list;
                list = new List<FieldInfo>();
                for (Type t = type; t != null && !s_EngineBases.Contains(t); t = t.BaseType)
                {
                    bool engine = IsEngineType(t);
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral) continue;
                        if (engine ? typeof(Delegate).IsAssignableFrom(f.FieldType) : !IsSerializedField(f)) continue;
                        list.Add(f);
                    }
                }
                s_Fields[type] = list;
                return list;
            }
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return c != null ? c.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                object v = f.GetValue(src);
                f.SetValue(dst, CloneValue(v, map, IsEngineType(f.DeclaringType)));
            }
        }

        static object CloneValue(object v, Dictionary<object, object> map, bool engineOwner)
        {
            // A null field holding a [Serializable] class stays null in the copy. Unity's
            // serializer would give the clone a fresh default instance unless the field is
            // [SerializeReference].
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object copy) ? copy : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Type) return v;
            if (v is Delegate) return null;
            if (t.IsValueType)
            {
                if (FieldsOf(t).Count == 0 || IsPlain(t)) return v;
                object box = NewInstance(t);
                CopyFields(v, box, map);
                return box;
            }
            // The map makes two fields that point at the same serializable instance share one
            // clone, and it keeps cycles intact. Unity keeps such sharing only for
            // [SerializeReference] fields and otherwise copies each occurrence separately.
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array arr)
            {
                Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CloneValue(arr.GetValue(i), map, engineOwner), i);
                return na;
            }
            if (v is IDictionary dict)
            {
                IDictionary nd = (IDictionary)NewInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CloneValue(e.Key, map, engineOwner)] = CloneValue(e.Value, map, engineOwner);
                return nd;
            }
            if (v is IList list && t.IsGenericType)
            {
                IList nl = (IList)NewInstance(t);
                map[v] = nl;
                foreach (object e in list)
                    if (!(e is Delegate)) nl.Add(CloneValue(e, map, engineOwner));
                return nl;
            }
            if (v is IEnumerable en && t.Namespace != null && t.Namespace.StartsWith("System"))
            {
                MethodInfo add = t.GetMethod("Add", BindingFlags.Instance | BindingFlags.Public);
                if (add == null || add.GetParameters().Length != 1) return v;
                object nc = NewInstance(t);
                map[v] = nc;
                foreach (object e in en) add.Invoke(nc, new[] { CloneValue(e, map, engineOwner) });
                return nc;
            }
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            // Only serializable classes are copied; other objects (services, registries) stay shared.
            if (!t.IsDefined(typeof(SerializableAttribute), false)) return v;
            object n = NewInstance(t);
            map[v] = n;
            CopyFields(v, n, map);
            return n;
        }

        static readonly Dictionary<Type, bool> s_Plain = new Dictionary<Type, bool>();

        // A struct with only primitive/enum/plain-struct fields copies by value.
        static bool IsPlain(Type t)
        {
            lock (s_Plain)
            {
                if (s_Plain.TryGetValue(t, out bool p)) return p;
                s_Plain[t] = true;
                p = true;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type ft = f.FieldType;
                    if (ft.IsPrimitive || ft.IsEnum || ft == typeof(string)) continue;
                    if (ft.IsValueType && IsPlain(ft)) continue;
                    p = false;
                    break;
                }
                s_Plain[t] = p;
                return p;
            }
        }
    }
}
