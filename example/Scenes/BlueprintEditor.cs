// BlueprintEditor: the blueprint editor tool on a new 1x1 blueprint; when the start ends, the edited (trimmed)
// blueprint is printed in the data file's shape.
using System;
using Data;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>
    /// The blueprint given to the handler as its edit grid is kept here so PrintEditedBlueprint can
    /// read it when the start ends.
    /// </summary>
    private static Blueprint ms_editedBlueprint;

    private static void BlueprintEditor()
    {
        Make<Camera>("Main Camera", null).transform.position = new Vector3(0f, 0f, -10f);
        Make<BuildLightRotator>("Directional Light", null);
        ShipBuildCell buildCell = Prefab<ShipBuildCell>("ShipBuildCell");
        buildCell.gameObject.AddComponent<SpriteRenderer>();
        buildCell.gameObject.AddComponent<BoxCollider2D>();
        // The editor cell prefab gets the build cell prefab as its m_shipCellPrefab. Both prefabs
        // get a SpriteRenderer and a BoxCollider2D added.
        EditorCell shell = Prefab<EditorCell>("EditorCell", "m_shipCellPrefab", buildCell);
        shell.gameObject.AddComponent<SpriteRenderer>();
        shell.gameObject.AddComponent<BoxCollider2D>();
        ms_editedBlueprint = ScriptableObject.CreateInstance<Blueprint>();
        ms_editedBlueprint.name = "NewBlueprint";
        Make<BlueprintUIHandler>("BlueprintUIHandler", null, "m_emptyShell", shell, "m_editGrid", ms_editedBlueprint);
        // Removing before adding keeps exactly one subscription if this scene is built again;
        // removing a handler that is not subscribed does nothing.
        Quitting -= PrintEditedBlueprint;
        Quitting += PrintEditedBlueprint;
    }

    private static void PrintEditedBlueprint()
    {
        Blueprint bp = ms_editedBlueprint;
        Console.WriteLine("Blueprint " + bp.name + ": \"width\": " + bp.width + ", \"height\": " + bp.height + ", \"grid\" (rows from the front):");
        for (int y = 0; y < bp.height; y++)
        {
            // Row y prints bp.width entries starting at index y * bp.width, so a 3-wide grid
            // prints entries 0 to 2 and then 3 to 5, each module type as its integer value.
            Console.WriteLine("  " + string.Join(", ", Array.ConvertAll(bp.grid, t => ((int)t).ToString()), y * bp.width, bp.width));
        }
    }
}
