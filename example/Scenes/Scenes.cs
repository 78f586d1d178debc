// The scenes, built as the scene files would: each object with its serialized fields set before its
// Awake, prefabs kept aside, and the databases' data read from src/Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// Where the game's server stand-in answers; BundleLoadTest downloads its bundle there too.
    /// </summary>
    public static string serverUrl = "http://localhost:8888";

    /// <summary>
    /// Called when the start ends, after the game got OnApplicationQuit.
    /// </summary>
    public static event Action Quitting;

    public static void Register()
    {
        RegisterScene("LoadAssets", LoadAssets);
        RegisterScene("LoadShipyard", LoadShipyard);
        RegisterScene("IntroScene", IntroScene);
        RegisterScene("PlayerMenu", PlayerMenu);
        RegisterScene("RerollScene", RerollScene);
        RegisterScene("BattleScene", BattleScene);
        RegisterScene("BlueprintEditor", BlueprintEditor);
    }

    /// <summary>
    /// Registers a scene whose builder is followed by one pass that gives every Button of the
    /// scene and of its prefabs the click sound (AudioEventTrigger), unless it has one.
    /// </summary>
    private static void RegisterScene(string name, Action builder)
    {
        Host.RegisterScene(name, () =>
        {
            builder();
            foreach (GameObject go in Host.AllObjects.Concat(Host.Prefabs))
            {
                if (go.GetComponent<UnityEngine.UI.Button>() != null && go.GetComponent<Audio.AudioEventTrigger>() == null)
                {
                    go.AddComponent<Audio.AudioEventTrigger>();
                }
            }
        });
    }

    public static void OnQuit()
    {
        if (Quitting != null)
        {
            Quitting();
        }
    }

    /// <summary>
    /// Makes an object with a component; the fields (name, value pairs) are set before its Awake.
    /// </summary>
    public static T Make<T>(string name, Transform parent, params object[] fields) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        T component = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.Set(component, (string)fields[i], fields[i + 1]);
        }
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// Makes a prefab: an object kept aside that Instantiate copies.
    /// </summary>
    public static T Prefab<T>(string name, params object[] fields) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        T component = go.AddComponent<T>();
        Host.Prefab(go);
        for (int i = 0; i < fields.Length; i += 2)
        {
            Host.Set(component, (string)fields[i], fields[i + 1]);
        }
        go.SetActive(true);
        return component;
    }

    /// <summary>
    /// A child object holding a component, standing for a part of a layout.
    /// </summary>
    public static T Child<T>(Component parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }
}
