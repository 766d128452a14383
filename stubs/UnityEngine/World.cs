// Stand-in for Unity's scene and player loop (Unity engine): the objects of the scene and the
// messages Unity sends them (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class World
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return objects.Where(g => !g.destroyed).ToList();
        }

        internal static IEnumerable<Component> FindComponents(Type type, bool includeInactive)
        {
            foreach (GameObject go in SceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList())
                    if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        internal static void Register(GameObject root)
        {
            if (!objects.Contains(root)) objects.Add(root);
            foreach (Transform child in root.transform.children) { child.gameObject.inScene = true; Register(child.gameObject); }
        }

        internal static void Adopt(GameObject go)
        {
            go.inScene = true;
            Register(go);
        }

        internal static MethodInfo Message(Type type, string name)
        {
            lock (messageCache)
            {
                if (!messageCache.TryGetValue((type, name), out MethodInfo m))
                {
                    for (Type t = type; t != null && m == null; t = t.BaseType)
                        m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(x => x.Name == name);
                    messageCache[(type, name)] = m;
                }
                return m;
            }
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            MethodInfo m = Message(c.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(c, m.GetParameters().Length == 0 ? null : args);
                if (result is System.Collections.IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static bool IsEnabled(Component c) { return !(c is Behaviour b) || b.enabledField; }

        internal static void Awaken(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.destroyed && IsEnabled(c) && c.gameObject.activeInHierarchy) Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c.enableSent) return;
            c.enableSent = true;
            Send(c, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (!c.enableSent) return;
            c.enableSent = false;
            Send(c, "OnDisable");
        }

        private static IEnumerable<GameObject> Subtree(GameObject go, bool activeOnly)
        {
            if (activeOnly && !go.activeSelfField) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in Subtree(child.gameObject, activeOnly)) yield return g;
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in Subtree(go, true).ToList())
                foreach (Component c in g.components.ToList())
                    if (!c.destroyed && g.activeInHierarchy) Awaken(c);
        }

        internal static void Deactivate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (GameObject g in Subtree(go, true).ToList())
            {
                foreach (Component c in g.components.ToList())
                {
                    Disable(c);
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
        }

        internal static void QueueDestroy(Object obj, float at)
        {
            lock (destroyQueue) destroyQueue.Add((obj, at));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in Subtree(go, false).ToList())
                    foreach (Component c in g.components.ToList()) Disable(c);
                foreach (GameObject g in Subtree(go, false).ToList())
                {
                    foreach (Component c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.SetParentInternal(null);
            }
            else if (obj is Component c)
            {
                if (c is Transform) throw new InvalidOperationException("Destroying the transform component is not permitted.");
                Disable(c);
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                // Any other object, such as a texture, is only marked destroyed and keeps its
                // data; Unity releases the asset's resources.
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (c.awoken) Send(c, "OnDestroy");
            c.destroyed = true;
        }

        internal static void RunDestroyQueue()
        {
            List<(Object obj, float at)> due;
            lock (destroyQueue)
            {
                due = destroyQueue.Where(d => d.at <= Time.time).ToList();
                destroyQueue.RemoveAll(d => d.at <= Time.time);
            }
            foreach (var d in due) DestroyNow(d.obj);
        }

        internal static List<Component> LiveComponents()
        {
            var list = new List<Component>();
            foreach (GameObject go in objects.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToList())
                    if (!c.destroyed && IsEnabled(c)) list.Add(c);
            }
            return list;
        }

        internal static void Clear()
        {
            foreach (GameObject go in objects.Where(g => g.transform.parent == null).ToList())
            {
                try { DestroyNow(go); } catch (Exception e) { Debug.LogException(e); }
            }
            objects.Clear();
            lock (destroyQueue) destroyQueue.Clear();
        }
    }

    public partial class Component
    {
        internal bool awoken;
        internal bool enableSent;
        internal bool started;
    }
}
