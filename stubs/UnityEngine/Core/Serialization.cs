// Stand-in for Unity's scene serialization, where it shows to scripts: AddComponent fills null serialized fields whose
// type is [Serializable], an array, a List or a string with empty instances, and Instantiate copies serialized fields,
// pointing references inside the copied hierarchy at their copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialization
    {
        static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            bool engineType = type.Assembly == typeof(Object).Assembly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (engineType || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) yield return f;
                }
            }
        }

        static bool IsSerializableClass(Type t)
        {
            if (t.IsArray || t.IsInterface || t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (!t.IsClass) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return true;
            if (t.Assembly == typeof(Object).Assembly && t.GetConstructor(Type.EmptyTypes) != null && t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) return true;
            // Dictionary types carry [Serializable] and a parameterless constructor, so here they
            // count as serializable and a null one is filled with an empty instance, where Unity
            // does not serialize dictionaries at all.
            return t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        internal static void FillDefaults(object target)
        {
            Fill(target, 0);
        }

        static void Fill(object target, int depth)
        {
            // Nesting stops after seven levels here, where Unity's serializer allows ten.
            if (depth > 6) return;
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray && t.GetArrayRank() == 1) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsSerializableClass(t))
                {
                    value = Activator.CreateInstance(t, true);
                    if (!(value is IList)) Fill(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        // Copies the serialized state of source onto target, mapping references through map.
        internal static void Copy(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || depth > 6) return value;
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in src) dst.Add(CopyValue(item, map, depth + 1));
                return dst;
            }
            if (t.IsValueType) return value;
            if (IsSerializableClass(t))
            {
                // The copy takes the runtime type of the value, so a derived class held in a field
                // of base type stays derived. Unity serializes by the field's declared type and
                // drops the derived part unless the field is marked [SerializeReference].
                object copy = Activator.CreateInstance(t, true);
                Copy(value, copy, map);
                return copy;
            }
            return value;
        }
    }

    internal static class ObjectCloner
    {
        internal static GameObject CloneGameObject(GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneNode(source, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
                if (!(p.Key is Transform)) Serialization.Copy(p.Key, p.Value, map);
            if (parent != null)
            {
                clone.transform.SetParent(parent, false);
                if (!position.HasValue && worldSpace)
                {
                    clone.transform.position = source.transform.position;
                    clone.transform.rotation = source.transform.rotation;
                }
            }
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation.Value;
            }
            clone.sceneValue = parent != null ? parent.gameObject.sceneValue : SceneManagement.SceneManager.GetActiveScene();
            if (clone.activeInHierarchy) Engine.PropagateActive(clone, true, false);
            else
            {
                foreach (KeyValuePair<Component, Component> p in pairs)
                    if (p.Value is MonoBehaviour) Engine.Track((MonoBehaviour)p.Value);
            }
            return clone;
        }

        static GameObject CloneNode(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject clone = new GameObject(source.name, source.transform is RectTransform);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.activeSelfValue = source.activeSelfValue;
            map[source] = clone;
            Transform st = source.transform, ct = clone.transform;
            ct.localPositionValue = st.localPositionValue;
            ct.localRotationValue = st.localRotationValue;
            ct.localScaleValue = st.localScaleValue;
            map[st] = ct;
            pairs.Add(new KeyValuePair<Component, Component>(st, ct));
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.AttachTo(clone);
                clone.components.Add(copy);
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)copy).enabledValue = b.enabledValue;
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneNode(child.gameObject, map, pairs);
                cc.transform.parentValue = ct;
                ct.children.Add(cc.transform);
            }
            return clone;
        }
    }
}
