using Data;
using UnityEngine;

/// <summary>
/// A cell of a ship's grid, coloured by the module types it takes.
/// </summary>
public class ShipCell : MonoBehaviour
{
    private ModuleTypes m_flags;

    public void SetModuleFlags(ModuleTypes flags)
    {
        m_flags = flags;
        GetComponent<SpriteRenderer>().color = Blueprint.GetModuleColor(flags);
    }
}

/// <summary>
/// A cell shown while a ship is built or edited.
/// </summary>
public class ShipBuildCell : ShipCell
{
    public void ForceRenderersOn()
    {
        GetComponent<SpriteRenderer>().enabled = true;
    }
}
