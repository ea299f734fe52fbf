// Stand-in for Unity's Instantiate (Unity 4 API), headless: copies serialized state by reflection and remaps references into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 8;

        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> copiedFields = new Dictionary<Type, FieldInfo[]>();

        public static Object Clone(Object original)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component == null)
            {
                return CloneAsset(original);
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = go ?? component.gameObject;
            GameObject root = CloneStructure(source, map);
            root.name = source.name + "(Clone)";
            Transform rootTransform = root.transform;
            rootTransform.localPosition = source.transform.position;
            rootTransform.localRotation = source.transform.rotation;
            rootTransform.localScale = source.transform.localScale;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }
            root.isAsset = false;
            root.UpdateLiveness(false);
            return map[original];
        }

        static GameObject CloneStructure(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = GameObject.NewAsset(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.m_active = source.m_active;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.isStatic = source.isStatic;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component cc = copy.CreateComponent(c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)cc).enabledSelf = b.enabledSelf;
                }
                map[c] = cc;
            }
            Transform st = source.transform;
            for (int i = 0; i < st.childCount; i++)
            {
                Transform child = st.GetChild(i);
                GameObject childCopy = CloneStructure(child.gameObject, map);
                childCopy.transform.Attach(copy.transform);
                childCopy.isAsset = false;
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            return copy;
        }

        static Object CloneAsset(Object original)
        {
            Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            copy.NewIdentity();
            CopyFields(original, copy, null, 0);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal static bool IsEngineType(Type type)
        {
            return type.Assembly == engineAssembly;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsLiteral && !f.IsNotSerialized
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
        }

        static bool IsSerializableClass(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract
                && t.Namespace != "System" && (t.Namespace == null || !t.Namespace.StartsWith("System.", StringComparison.Ordinal));
        }

        static bool IsSerializableType(Type t, bool element)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (!element && t.IsArray && t.GetArrayRank() == 1)
            {
                return IsSerializableType(t.GetElementType(), true);
            }
            if (!element && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableType(t.GetGenericArguments()[0], true);
            }
            if (t.IsValueType)
            {
                return IsEngineType(t) || IsSerializableClass(t);
            }
            return !t.IsGenericType && IsSerializableClass(t);
        }

        static FieldInfo[] FieldsToCopy(Type type)
        {
            FieldInfo[] fields;
            lock (copiedFields)
            {
                if (copiedFields.TryGetValue(type, out fields))
                {
                    return fields;
                }
            }
            var list = new List<FieldInfo>();
            bool script = typeof(MonoBehaviour).IsAssignableFrom(type);
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                bool native = IsEngineType(t) && !script;
                foreach (FieldInfo f in t.GetFields(DeclaredFields))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsNotSerialized)
                    {
                        continue;
                    }
                    if (native || (IsSerializedField(f) && !f.IsInitOnly && IsSerializableType(f.FieldType, false)))
                    {
                        list.Add(f);
                    }
                }
            }
            fields = list.ToArray();
            lock (copiedFields)
            {
                copiedFields[type] = fields;
            }
            return fields;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsToCopy(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || value is string || value is Delegate)
            {
                return value;
            }
            Object obj = value as Object;
            if ((object)obj != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            // Copies keep the value's runtime type, where Unity's serializer rebuilds a custom
            // class by the field's declared type and drops a subclass's extra fields.
            Type type = value.GetType();
            if (type.IsValueType || depth >= MaxDepth)
            {
                return value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Type element = type.GetElementType();
                if (element.IsValueType || element == typeof(string) || array.Rank != 1)
                {
                    return array.Clone();
                }
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth + 1));
                }
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dict = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    dict[CopyValue(entry.Key, map, depth + 1)] = CopyValue(entry.Value, map, depth + 1);
                }
                return dict;
            }
            if (IsSerializableClass(type))
            {
                object copy = type.GetConstructor(DeclaredFields, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }
    }
}
