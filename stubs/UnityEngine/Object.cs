// Part of the Unity engine stand-in: Object (lifetime, Instantiate, Destroy) and the blank assets.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        internal bool dead;
        string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        public static implicit operator bool(Object o) => o is not null && !o.dead;
        public static bool operator ==(Object a, Object b)
        {
            if (a is null) return b is null || b.dead;
            if (b is null) return a.dead;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        internal Object Copy() => (Object)MemberwiseClone();

        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Engine.Clone(original, parent, false, default, default);
        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Engine.Clone(original, null, true, position, rotation);

        public static void Destroy(Object o) => Destroy(o, 0);
        public static void Destroy(Object o, float delay) { if (o) Engine.destroyQueue.Add((o, Engine.time + delay)); }

        public static void DontDestroyOnLoad(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.gameObject;
            if (g == null) return;
            var t = g.transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var g in Engine.all.ToArray())
                if (!g.dead && g.activeInHierarchy)
                    foreach (var c in g.comps) if (c is T t) return t;
            return null;
        }

        // A blank asset named as asked (null for scene objects, which cannot be made out of nothing).
        internal static Object Blank(Type t, string name)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t.IsAbstract) return null;
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            return o;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            Engine.Send(o, "Awake");
            Engine.Send(o, "OnEnable");
            return o;
        }
    }

    public class Sprite : Object { }
    public class Texture2D : Object { }
    public class AudioClip : Object { }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; } = "";
    }

    public class AssetBundle : Object
    {
        /// <summary>
        /// This stub gives any name a new blank asset (null for GameObject and component types),
        /// and its Unload does nothing, whereas Unity returns the bundle's asset of that name, or
        /// null if there is none.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => (T)Blank(typeof(T), name);
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
