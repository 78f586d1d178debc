// Part of the Unity engine stand-in: its inner workings (object registry, messages, frames, cloning, destroying, scenes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object o, double t)> destroyQueue = new List<(Object, double)>();
        internal static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static readonly List<Exception> errors = new List<Exception>();
        internal static string pendingLoad, loadedLevelName = "";
        internal static int frame, loadedLevel;
        internal static double time;
        internal static List<string> gui = new List<string>(), guiLast = new List<string>();
        internal static bool quit;

        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        internal static float scroll;
        internal static Vector3 mouse;

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Type[] s_plain = { typeof(UI.Text), typeof(UI.Image), typeof(UI.Button), typeof(UI.ScrollRect), typeof(Animator),
            typeof(GameObject), typeof(Transform), typeof(RectTransform), typeof(Sprite), typeof(AudioClip) };

        internal static void Fail(Exception e)
        {
            errors.Add(e);
            Debug.LogError(e);
        }

        // Calls a Unity message (any access, also declared in a base class); an IEnumerator result runs as a coroutine.
        internal static void Send(object target, string message, params object[] args)
        {
            var key = (target.GetType(), message);
            if (!s_methods.TryGetValue(key, out var m))
            {
                for (var t = target.GetType(); t != null && m == null; t = t.BaseType)
                    foreach (var mi in t.GetMethods(All))
                    {
                        int n = mi.GetParameters().Length;
                        if (mi.Name == message && (n == 0 || n == args.Length)) { m = mi; break; }
                    }
                s_methods[key] = m;
            }
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                // Any message that returns IEnumerator starts a coroutine here, including Awake or
                // Update, while Unity runs only some messages, such as Start, as coroutines.
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Fail(e.InnerException); }
        }

        internal static void Awake(MonoBehaviour mb)
        {
            mb.awoken = true;
            // Unlike Unity, which leaves unassigned references null, public or SerializeField
            // fields of the listed types that are still null get a new child object, component or
            // blank asset, named after the field, before Awake runs.
            for (var t = mb.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && Array.IndexOf(s_plain, f.FieldType) >= 0 && f.GetValue(mb) == null)
                        f.SetValue(mb, Placeholder(mb, f.FieldType, f.Name));
            Send(mb, "Awake");
        }

        static object Placeholder(MonoBehaviour mb, Type t, string name)
        {
            if (t == typeof(Sprite) || t == typeof(AudioClip)) return Object.Blank(t, name);
            var g = new GameObject(name);
            g.tr.SetParent(mb.transform, false);
            if (t == typeof(GameObject)) return g;
            if (typeof(Transform).IsAssignableFrom(t)) return g.tr;
            return g.AddComponent(t);
        }

        // g's activeInHierarchy became `on`: Awake/OnEnable or OnDisable down the active part of its hierarchy.
        internal static void Propagate(GameObject g, bool on)
        {
            var children = g.tr.children.ToArray();
            foreach (var c in g.comps.ToArray())
            {
                if (g.activeInHierarchy != on) return;
                if (!(c is MonoBehaviour mb) || mb.dead) continue;
                if (on)
                {
                    if (!mb.awoken) Awake(mb);
                    if (mb.enabled && !mb.dead && g.activeInHierarchy) Send(mb, "OnEnable");
                }
                else
                {
                    mb.StopAllCoroutines();
                    if (mb.awoken && mb.enabled) Send(mb, "OnDisable");
                }
            }
            foreach (var ch in children)
                if (ch.parent == g.tr && ch.gameObject.active && ch.gameObject.activeInHierarchy == on) Propagate(ch.gameObject, on);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.dead) return;
            if (o is GameObject g)
            {
                bool act = g.activeInHierarchy;
                foreach (var c in g.comps.ToArray()) Kill(c, act);
                foreach (var ch in g.tr.children.ToArray()) DestroyNow(ch.gameObject);
                g.dead = true;
                g.tr.Detach();
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here, while Unity logs an error
                // asking to destroy the GameObject instead.
                if (c is Transform) return;
                Kill(c, c.go.activeInHierarchy);
                c.go.comps.Remove(c);
            }
            else o.dead = true;
        }

        static void Kill(Component c, bool active)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (active && mb.enabled) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
            }
            c.dead = true;
        }

        internal static Object Clone(Object o, Transform parent, bool place, Vector3 pos, Quaternion rot)
        {
            if (!o) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = o as GameObject ?? (o as Component)?.gameObject;
            if (src == null)
            {
                var copy = o.Copy();
                copy.name = o.name + "(Clone)";
                Remap(copy, new Dictionary<object, object>());
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var v in new List<object>(map.Values)) if (v is Component c && !(c is Transform)) Remap(c, map);
            foreach (var v in map.Values) if (v is UI.Button b) b.onClick = b.onClick.Remapped(t => map.TryGetValue(t, out var r) ? r : null);
            if (parent != null) root.tr.Attach(parent);
            else if (src.tr.parent != null)
            {
                root.tr.localPosition = src.tr.position;
                root.tr.localRotation = src.tr.rotation;
                root.tr.localScale = src.tr.lossyScale;
            }
            if (place) { root.tr.position = pos; root.tr.rotation = rot; }
            if (root.activeInHierarchy) Propagate(root, true);
            return (Object)map[o];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name, false) { active = src.active };
            map[src] = g;
            foreach (var c in src.comps)
            {
                var k = (Component)c.Copy();
                k.go = g;
                k.dead = k.awoken = k.started = false;
                if (k is Transform t) { t.Unlink(); g.tr = (RectTransform)t; }
                g.comps.Add(k);
                map[c] = k;
            }
            foreach (var ch in src.tr.children) CloneTree(ch.gameObject, map).tr.Attach(g.tr);
            return g;
        }

        // Fields of the game's own classes that point into the cloned hierarchy point to the clones; arrays and
        // System.Collections.Generic collections are copied, so that clones do not share them.
        static void Remap(object c, Dictionary<object, object> map)
        {
            for (var t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    object v = f.GetValue(c);
                    var vt = v?.GetType();
                    if (v is Object && map.TryGetValue(v, out var r)) f.SetValue(c, r);
                    else if (v is Array a && a.Rank == 1) f.SetValue(c, a.Clone());
                    else if (v is IEnumerable && vt.IsClass && vt.IsGenericType && vt.Namespace == "System.Collections.Generic")
                        f.SetValue(c, Activator.CreateInstance(vt, v));
                    else continue;
                    if (f.GetValue(c) is IList list)
                        for (int i = 0; i < list.Count; i++) if (list[i] is Object e && map.TryGetValue(e, out var x)) list[i] = x;
                }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var g in all.ToArray())
                if (!g.dead && g.activeInHierarchy)
                    foreach (var c in g.comps) if (c is MonoBehaviour mb) list.Add(mb);
            return list;
        }

        static bool Ready(MonoBehaviour mb) => !mb.dead && mb.awoken && mb.enabled && mb.go.activeInHierarchy;

        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Behaviours()) if (!mb.dead && mb.go.activeInHierarchy) Send(mb, message, args);
        }

        internal static void RunFrame(float dt)
        {
            if (pendingLoad != null) Load();
            frame++;
            time += dt;
            Time.deltaTime = dt;
            var mbs = Behaviours();
            foreach (var mb in mbs) if (Ready(mb) && !mb.started) { mb.started = true; Send(mb, "Start"); }
            foreach (var mb in mbs) if (Ready(mb) && mb.started) Send(mb, "Update");
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!c.owner || !c.owner.go.activeInHierarchy) c.done = true;
                else if (c.Ready) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            mbs = Behaviours();
            foreach (var mb in mbs) if (Ready(mb) && mb.started) Send(mb, "LateUpdate");
            gui = new List<string>();
            // OnGUI runs once per frame here, while Unity calls it several times per frame, once
            // for each GUI event such as layout and repaint.
            foreach (var mb in mbs) if (Ready(mb) && mb.started) Send(mb, "OnGUI");
            guiLast = gui;
            EndOfFrame();
            if (pendingLoad != null) Load();
            keys.Clear();
            Array.Clear(down);
            Array.Clear(up);
            scroll = 0;
        }

        static void EndOfFrame()
        {
            while (true)
            {
                var due = destroyQueue.FindAll(e => e.t <= time);
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(e => e.t <= time);
                foreach (var e in due) DestroyNow(e.o);
            }
            all.RemoveAll(g => g.dead);
        }

        internal static void Load()
        {
            string name = pendingLoad;
            pendingLoad = null;
            int index = scenes.FindIndex(s => s.name == name);
            if (index < 0) { Debug.LogError("Scene '" + name + "' is not registered"); return; }
            foreach (var g in all.ToArray()) if (!g.dead && g.tr.parent == null && !g.keep && !g.prefab) DestroyNow(g);
            all.RemoveAll(g => g.dead);
            loadedLevel = index;
            loadedLevelName = name;
            scenes[index].build();
            Broadcast("OnLevelWasLoaded", index);
            EndOfFrame();
        }

        internal static void Reset()
        {
            foreach (var g in all.ToArray()) DestroyNow(g);
            all.Clear(); coroutines.Clear(); destroyQueue.Clear(); scenes.Clear(); errors.Clear(); keys.Clear();
            Array.Clear(held); Array.Clear(down); Array.Clear(up);
            pendingLoad = null; loadedLevelName = ""; loadedLevel = 0; frame = 0; time = 0; Time.deltaTime = 0;
            gui = new List<string>(); guiLast = new List<string>();
            scroll = 0; mouse = Vector3.zero; quit = false;
        }
    }
}
