using System.Collections.Generic;
using Data;
using Newtonsoft.Json;
using ShipBuilding.Modules;
using UnityEngine;

/// <summary>
/// A ship built from a blueprint and the modules placed on its grid. The data is JSON:
/// {"blueprint": name, "modules": [{"module": prefab name, "x": cell x, "y": cell y}]}.
/// </summary>
public class Ship : MonoBehaviour
{
    public int side;
    public bool isSupport;
    public bool isMainPlayer;
    public bool isGameOver;
    public bool isBeingBuilt = true;

    private Blueprint m_blueprint;
    private string m_originalData;
    private readonly List<Module> m_modules = new List<Module>();
    private List<Ship> m_enemies = new List<Ship>();

    private class ShipData
    {
        public string blueprint;
        public List<PlacedModule> modules = new List<PlacedModule>();
    }

    private class PlacedModule
    {
        public string module;
        public int x;
        public int y;
    }

    public void LoadData(string data)
    {
        LoadData(data, false, false);
    }

    /// <summary>
    /// Reads the ship JSON and instantiates its modules from ModuleDatabase as children.
    /// </summary>
    public void LoadData(string data, bool isEnemy, bool showGraphics)
    {
        m_originalData = data;
        ShipData shipData = JsonConvert.DeserializeObject<ShipData>(data);
        m_blueprint = BlueprintDatabase.Instance.GetBlueprint(shipData.blueprint);
        foreach (PlacedModule placed in shipData.modules)
        {
            Module prefab = ModuleDatabase.Instance.GetModulePrefab(placed.module);
            if (prefab == null)
            {
                continue;
            }
            Module module = Instantiate(prefab);
            module.name = prefab.name;
            module.ship = this;
            module.cell = new IntVector2(placed.x, placed.y);
            module.health = module.maxHealth;
            module.transform.SetParent(transform);
            module.transform.localPosition = new Vector3(placed.x, placed.y, 0);
            m_modules.Add(module);
        }
        LoadGraphics(showGraphics, isEnemy);
    }

    public string GetOriginalData()
    {
        return m_originalData;
    }

    public List<Module> modules
    {
        get { return m_modules; }
    }

    public Blueprint blueprint
    {
        get { return m_blueprint; }
    }

    public string blueprintId
    {
        get { return m_blueprint.name; }
    }

    public int requiredLevel
    {
        get { return m_blueprint.requiredLevel; }
    }

    public IntVector2 gridSize
    {
        get { return new IntVector2(m_blueprint.width, m_blueprint.height); }
    }

    /// <summary>
    /// The blueprint's usable cells.
    /// </summary>
    public int GetRealCellCount
    {
        get { return m_blueprint.size; }
    }

    public string GetName()
    {
        return m_blueprint.bpName;
    }

    public string GetClassName()
    {
        return BlueprintDatabase.Instance.LocalizedCategoryName(m_blueprint.category);
    }

    public string GetDescription()
    {
        return m_blueprint.bpDescription;
    }

    public Dictionary<ModuleCategories, int> GetModuleDistributionData()
    {
        var distribution = new Dictionary<ModuleCategories, int>();
        foreach (ModuleCategories category in System.Enum.GetValues(typeof(ModuleCategories)))
        {
            distribution[category] = 0;
        }
        foreach (Module m in m_modules)
        {
            distribution[m.category]++;
        }
        return distribution;
    }

    public bool HasGuns()
    {
        return m_modules.Exists(m => m is Gun);
    }

    public float GetDPS()
    {
        float dps = 0f;
        foreach (Module m in m_modules)
        {
            Gun gun = m as Gun;
            if (gun != null && gun.attackSpeed > 0f)
            {
                Missile missile = gun as Missile;
                dps += gun.damage * (missile != null ? missile.missileCount : 1) / gun.attackSpeed;
            }
        }
        return dps;
    }

    public long GetMass()
    {
        float mass = 0f;
        foreach (Module m in m_modules)
        {
            mass += m.mass;
        }
        return (long)mass;
    }

    public long GetHP()
    {
        float hp = 0f;
        foreach (Module m in m_modules)
        {
            hp += m.health;
        }
        return (long)hp;
    }

    /// <summary>
    /// The blueprint's base speed plus the engines' power over the mass.
    /// </summary>
    public float GetSpeed()
    {
        float power = 0f;
        foreach (Module m in m_modules)
        {
            Engine engine = m as Engine;
            if (engine != null)
            {
                power += engine.enginePower;
            }
        }
        long mass = GetMass();
        return m_blueprint.baseMovementSpeed + (mass > 0 ? power / mass : 0f);
    }

    public void SetEnemies(List<Ship> enemies)
    {
        m_enemies = new List<Ship>(enemies);
    }

    public void StartBattle(int side)
    {
        this.side = side;
        isBeingBuilt = false;
        isGameOver = false;
    }

    public void ImminentExplode()
    {
    }

    public void StopShip()
    {
    }

    public void RestartShip()
    {
    }

    public void HideGrid(bool hide)
    {
    }

    public void LoadGraphics(bool showModules, bool isEnemy)
    {
    }
}
