// Stand-in for UnityEngine.Object (Unity engine): identity, Unity's null semantics for destroyed
// objects, Instantiate (deep clone with reference remapping), Destroy and FindObjectOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        private static int nextInstanceId = 1;
        private readonly int instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
        private string objectName;
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID() { return instanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        /// <summary>
        /// Equality here is by reference alone, so a destroyed object does not Equals null, unlike
        /// Unity, whose Equals treats a destroyed object as null just as == does.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return instanceId; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            World.QueueDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            World.DestroyNow(obj);
        }

        public static Object FindObjectOfType(Type type) { return FindObjectOfType(type, false); }

        public static Object FindObjectOfType(Type type, bool includeInactive)
        {
            return World.FindComponents(type, includeInactive).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return World.FindComponents(typeof(T), false).Cast<T>().ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Object clone = Instantiate(original, parent, false, position, rotation);
            return clone;
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, true, Vector3.zero, Quaternion.identity);
        }

        private static Object Instantiate(Object original, Transform parent, bool keepLocal, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                Object copy = (Object)Cloner.CloneValue(original, new Dictionary<object, object>(), true);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject cloneGo = Cloner.CloneHierarchy(sourceGo, parent, keepLocal, position, rotation);
            if (original is GameObject) return cloneGo;
            return Cloner.Counterpart(original);
        }
    }

    /// <summary>Deep copy of GameObject hierarchies as Unity's Instantiate does it.</summary>
    internal static class Cloner
    {
        [ThreadStatic] private static Dictionary<object, object> currentMap;

        internal static Object Counterpart(Object original)
        {
            return currentMap != null && currentMap.TryGetValue(original, out object o) ? (Object)o : null;
        }

        internal static GameObject CloneHierarchy(GameObject source, Transform parent, bool keepLocal, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var created = new List<GameObject>();
            GameObject root = CreateShells(source, map, created);
            root.name = source.name + "(Clone)";
            foreach (GameObject src in Walk(source))
            {
                foreach (Component c in src.components)
                {
                    if (c is Transform) continue;
                    CopyFields(c, (Component)map[c], map);
                }
            }
            if (parent != null) root.transform.SetParentInternal(parent);
            if (!keepLocal)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            currentMap = map;
            foreach (GameObject go in created) go.inScene = true;
            World.Register(root);
            root.RunActivation();
            return root;
        }

        private static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in Walk(child.gameObject)) yield return g;
        }

        private static GameObject CreateShells(GameObject src, Dictionary<object, object> map, List<GameObject> created)
        {
            var go = new GameObject(src.name, false);
            created.Add(go);
            go.activeSelfField = src.activeSelfField;
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy).enabledField = b.enabledField;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CreateShells(child.gameObject, map, created);
                childCopy.transform.SetParentInternal(go.transform);
            }
            return go;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            bool stub = type.Assembly == typeof(Object).Assembly;
            for (Type t = type; t != null && t != typeof(object) && t.Assembly != null; t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject))
                    yield break;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized && !stub) continue;
                    if (stub || f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) yield return f;
                }
            }
        }

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, false));
        }

        internal static object CloneValue(object value, Dictionary<object, object> map, bool top)
        {
            if (value == null) return null;
            if (map.TryGetValue(value, out object mapped)) return mapped;
            Type type = value.GetType();
            if (value is Object uo && !top)
            {
                return uo; // references outside the cloned hierarchy stay as they are
            }
            // A delegate is passed over by reference, so a public or [SerializeField] delegate
            // field of a cloned component points at the same delegate as the source; Unity does
            // not serialize plain delegate fields, so its clone leaves them null.
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, false), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CloneValue(item, map, false));
                return copy;
            }
            if (type.IsValueType && type.Namespace == "UnityEngine") return value;
            if (top || type.IsValueType || type.GetCustomAttribute<SerializableAttribute>() != null)
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                if (!type.IsValueType) map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
