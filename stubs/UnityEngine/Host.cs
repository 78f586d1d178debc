// Part of the Unity engine stand-in. Host: members for the program that runs the game (scenes, frames, input,
// quitting, scene-building helpers). Unity has none of these; they are all in this file.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Scenes, by name; Application.loadedLevel is the order of registration.
        public static void RegisterScene(string name, Action builder) => Engine.scenes.Add((name, builder));

        // Loads a scene now (outside a frame), as Application.LoadLevel does at the end of a frame.
        public static void LoadFirst(string name)
        {
            Engine.pendingLoad = name;
            Engine.Load();
        }

        // One frame: a pending load, Start, Update, coroutines, LateUpdate, OnGUI, destroys, then a load asked during the frame.
        public static void RunFrame(float deltaTime) => Engine.RunFrame(deltaTime);

        // The routines of the coroutines still running.
        public static List<System.Collections.IEnumerator> Coroutines => Engine.coroutines.FindAll(c => !c.done).ConvertAll(c => c.routine);

        // The GUI.Box texts of the last frame's OnGUI.
        public static List<string> GuiBoxes => Engine.guiLast;

        // Exceptions thrown by the game's messages and coroutines (each is also printed), since the last Reset.
        public static List<Exception> Errors => Engine.errors;

        public static bool QuitRequested { get => Engine.quit; set => Engine.quit = value; }

        // Input for the next frame.
        public static void PressKey(KeyCode key) => Engine.keys.Add(key);
        public static void SetMouse(Vector3 position) => Engine.mouse = position;
        public static void SetScroll(float amount) => Engine.scroll = amount;
        public static void MouseButton(int button, bool down)
        {
            Engine.held[button] = down;
            (down ? Engine.down : Engine.up)[button] = true;
        }

        public static void SendApplicationPause(bool paused) => Engine.Broadcast("OnApplicationPause", paused);
        public static void SendApplicationQuit() => Engine.Broadcast("OnApplicationQuit");

        // Marks an object (and so its children) as a prefab: no messages, not found, kept across scene loads.
        public static GameObject Prefab(GameObject go)
        {
            go.prefab = true;
            return go;
        }

        // The live scene objects (not prefabs, not destroyed), active or not.
        public static List<GameObject> AllObjects => Engine.all.FindAll(g => !g.dead && !g.IsPrefab);

        // The prefabs and their children (not destroyed).
        public static List<GameObject> Prefabs => Engine.all.FindAll(g => !g.dead && g.IsPrefab);

        // The state an Animator last played, or null.
        public static string AnimatorState(Animator animator) => animator.state;

        // Sets or reads a field of any access, declared in the object's class or a base class.
        public static void Set(object target, string fieldName, object value) => Field(target, fieldName).SetValue(target, value);
        public static object Get(object target, string fieldName) => Field(target, fieldName).GetValue(target);

        static FieldInfo Field(object target, string name)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Fields);
                if (f != null) return f;
            }
            throw new ArgumentException("No field " + name + " in " + target.GetType().Name);
        }

        // Destroys every object now (kept and prefab ones too) and clears scenes, loads, input, GUI boxes, time and errors.
        public static void Reset() => Engine.Reset();

        // Reads PlayerPrefs again from Application.persistentDataPath (after that path changes).
        public static void ResetPrefs() => PlayerPrefs.Reload();
    }
}
