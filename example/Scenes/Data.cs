// The databases' scene data: blueprints and module prefabs made from src/Resources/GameData.json.
using System;
using System.Collections.Generic;
using Data;
using Newtonsoft.Json.Linq;
using ShipBuilding.Modules;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// These are caches, rebuilt when null or when any element compares equal to null, as a
    /// destroyed Unity object does.
    /// </summary>
    private static List<Blueprint> ms_blueprints;
    private static List<Module> ms_modules;

    /// <summary>
    /// The blueprints of the data file, made once (ConfigLoader changes them as Unity changes assets).
    /// </summary>
    public static List<Blueprint> Blueprints()
    {
        if (ms_blueprints == null || ms_blueprints.Exists(b => b == null))
        {
            ms_blueprints = new List<Blueprint>();
            // Each rebuild parses the GameData text asset again.
            JObject data = JObject.Parse(Resources.Load<TextAsset>("GameData").text);
            foreach (JObject entry in data["blueprints"])
            {
                Blueprint bp = ScriptableObject.CreateInstance<Blueprint>();
                bp.name = (string)entry["name"];
                bp.bpName = (string)entry["bpName"];
                bp.bpDescription = (string)entry["bpDescription"];
                // The category must match a ShipCategory name exactly, since this Enum.Parse is
                // case-sensitive.
                bp.category = (Blueprint.ShipCategory)Enum.Parse(typeof(Blueprint.ShipCategory), (string)entry["category"]);
                bp.width = (int)entry["width"];
                bp.height = (int)entry["height"];
                bp.grid = entry["grid"].ToObject<ModuleTypes[]>();
                // The icon is loaded from Ships/ by the blueprint's name; with no such sprite it
                // stays null.
                bp.icon = Resources.Load<Sprite>("Ships/" + bp.name);
                ms_blueprints.Add(bp);
            }
            // A second pass is needed because supportShip may name a blueprint that comes later in
            // the list, so every blueprint must exist before any link is set. A name that is not
            // found links to null.
            foreach (JObject entry in data["blueprints"])
            {
                if (entry["supportShip"] != null)
                {
                    ms_blueprints.Find(b => b.name == (string)entry["name"]).supportShip = ms_blueprints.Find(b => b.name == (string)entry["supportShip"]);
                }
            }
        }
        return ms_blueprints;
    }

    /// <summary>
    /// The module prefabs of the data file, each of the class it names.
    /// </summary>
    public static List<Module> Modules()
    {
        // The same rebuild rule as Blueprints applies: the list is rebuilt when null or when any
        // prefab has been destroyed.
        if (ms_modules == null || ms_modules.Exists(m => m == null))
        {
            ms_modules = new List<Module>();
            JObject data = JObject.Parse(Resources.Load<TextAsset>("GameData").text);
            foreach (JObject entry in data["modules"])
            {
                // The class name is looked up in the ShipBuilding.Modules namespace within
                // Module's assembly.
                Type type = typeof(Module).Assembly.GetType("ShipBuilding.Modules." + (string)entry["class"]);
                var go = new GameObject((string)entry["name"]);
                Host.Prefab(go);
                var module = (Module)go.AddComponent(type);
                // Every key except name and class is treated as a public field found on the Module
                // type. Its JSON value is converted to that field's type before being set.
                foreach (KeyValuePair<string, JToken> field in entry)
                {
                    if (field.Key != "name" && field.Key != "class")
                    {
                        System.Reflection.FieldInfo info = typeof(Module).GetField(field.Key);
                        info.SetValue(module, field.Value.ToObject(info.FieldType));
                    }
                }
                // moduleName is set after the field loop, so any moduleName key in the data is
                // overwritten by the object's name.
                module.moduleName = go.name;
                ms_modules.Add(module);
            }
        }
        return ms_modules;
    }
}
