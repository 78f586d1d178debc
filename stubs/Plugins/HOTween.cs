// Stand-in for the HOTween tweening library (Holoville.HOTween): a small replacement that really tweens a float,
// Vector2, Vector3 or Color field or property of a target, frame by frame, driven by a hidden runner object.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public enum EaseType { Linear, EaseInQuad, EaseOutQuad, EaseInOutQuad }

    public static class HOTween
    {
        private class Tween
        {
            public object target;
            public FieldInfo field;
            public PropertyInfo prop;
            public Type type;
            public float duration, delay, elapsed;
            public object end, start;
            public bool relative, started;
            public EaseType ease;
        }

        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static TweenRunner s_runner;

        /// <summary>Tweens target.property to endValue over duration seconds, linearly.</summary>
        public static void To(object target, float duration, string property, object endValue)
        {
            To(target, duration, property, endValue, false, EaseType.Linear, 0f);
        }

        /// <summary>As To above; isRelative makes endValue an offset from the value the tween starts at, and
        /// the tween starts after delay seconds.</summary>
        public static void To(object target, float duration, string property, object endValue, bool isRelative, EaseType ease, float delay)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            Type t = target.GetType();
            var tw = new Tween { target = target, duration = duration, delay = delay, end = endValue, relative = isRelative, ease = ease };
            tw.prop = t.GetProperty(property, flags);
            if (tw.prop == null) tw.field = t.GetField(property, flags);
            tw.type = tw.prop != null ? tw.prop.PropertyType : tw.field != null ? tw.field.FieldType : throw new ArgumentException("HOTween: " + t.Name + " has no member " + property);
            if (s_runner == null) // first use, or the runner was destroyed (its tweens went with it)
            {
                s_tweens.Clear();
                var go = new GameObject("HOTween");
                s_runner = go.AddComponent<TweenRunner>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            s_tweens.Add(tw);
        }

        /// <summary>Stops every tween of target where it stands.</summary>
        public static void Kill(object target)
        {
            s_tweens.RemoveAll(tw => ReferenceEquals(tw.target, target));
        }

        internal static void Step(float dt)
        {
            foreach (Tween tw in s_tweens.ToArray())
            {
                tw.elapsed += dt;
                if (tw.elapsed < tw.delay) continue;
                if (!tw.started)
                {
                    tw.started = true;
                    tw.start = tw.prop != null ? tw.prop.GetValue(tw.target) : tw.field.GetValue(tw.target);
                    if (tw.relative) tw.end = Mix(tw.type, tw.start, tw.end, 1f, true);
                }
                float k = tw.duration <= 0f ? 1f : Math.Min(1f, (tw.elapsed - tw.delay) / tw.duration);
                float e = tw.ease == EaseType.EaseInQuad ? k * k
                        : tw.ease == EaseType.EaseOutQuad ? k * (2f - k)
                        : tw.ease == EaseType.EaseInOutQuad ? (k < 0.5f ? 2f * k * k : 1f - 2f * (1f - k) * (1f - k))
                        : k;
                object v = k >= 1f ? Mix(tw.type, tw.end, tw.end, 0f, false) : Mix(tw.type, tw.start, tw.end, e, false);
                if (tw.prop != null) tw.prop.SetValue(tw.target, v); else tw.field.SetValue(tw.target, v);
                if (k >= 1f) s_tweens.Remove(tw);
            }
        }

        // a + (b - a) * t, or a + b when add is set, component by component, as a value of type type.
        private static object Mix(Type type, object a, object b, float t, bool add)
        {
            float[] p = Parts(a), q = Parts(b);
            for (int i = 0; i < p.Length; i++) p[i] = add ? p[i] + q[i] : p[i] + (q[i] - p[i]) * t;
            if (type == typeof(Vector2)) return new Vector2(p[0], p[1]);
            if (type == typeof(Vector3)) return new Vector3(p[0], p[1], p[2]);
            if (type == typeof(Color)) return new Color(p[0], p[1], p[2], p[3]);
            return p[0];
        }

        private static float[] Parts(object o)
        {
            switch (o)
            {
                case Vector2 v: return new[] { v.x, v.y };
                case Vector3 v: return new[] { v.x, v.y, v.z };
                case Color c: return new[] { c.r, c.g, c.b, c.a };
                default: return new[] { Convert.ToSingle(o) };
            }
        }
    }

    /// <summary>Hidden runner: steps every tween once per frame.</summary>
    internal class TweenRunner : MonoBehaviour
    {
        private void Update()
        {
            HOTween.Step(Time.deltaTime);
        }
    }
}
