/*
 * Holds a ship's modules and runs its part of a battle. LoadData reads the ship JSON, resolves the
 * blueprint and module prefabs through the databases, and instantiates modules as children;
 * GetData writes the current modules back in the same shape. StartBattle seeds each gun's cooldown
 * and the shield pool. Update then moves toward the nearest enemy and fires at it. TakeHit damages
 * the front module, removes destroyed modules and explodes the ship when none remain, and Explode
 * reports to BattleManager only once.
 */
using System.Collections;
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
    /// <summary>
    /// This stays true until StartBattle clears it.
    /// </summary>
    public bool isBeingBuilt = true;

    private Blueprint m_blueprint;
    private string m_originalData;
    private readonly List<Module> m_modules = new List<Module>();
    /// <summary>
    /// SetEnemies replaces this list with a copy, so later changes to the caller's list do not
    /// reach it.
    /// </summary>
    private List<Ship> m_enemies = new List<Ship>();
    /// <summary>
    /// Maps each gun to the seconds left until its next shot. The keys are also the guns Update
    /// fires, so only guns present at StartBattle ever shoot.
    /// </summary>
    private readonly Dictionary<Gun, float> m_cooldowns = new Dictionary<Gun, float>();
    /// <summary>
    /// The shared shield pool is the sum of the shields' absorbAmount. Hits drain it, and only
    /// StartBattle resets it.
    /// </summary>
    private float m_shield;
    private bool m_isStopped;
    /// <summary>
    /// This flag ensures BattleManager hears of the destruction once, even if the delayed explosion
    /// and the loss of the last module both happen.
    /// </summary>
    private bool m_isDestroyed;

    /// <summary>
    /// Seconds between ImminentExplode and the explosion.
    /// </summary>
    private const float EXPLODE_DELAY = 1.5f;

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
        // The raw text is kept as given, for GetOriginalData.
        m_originalData = data;
        ShipData shipData = JsonConvert.DeserializeObject<ShipData>(data);
        m_blueprint = BlueprintDatabase.Instance.GetBlueprint(shipData.blueprint);
        foreach (PlacedModule placed in shipData.modules)
        {
            Module prefab = ModuleDatabase.Instance.GetModulePrefab(placed.module);
            // Module names unknown to ModuleDatabase are skipped, so GetData then lists fewer
            // modules than were loaded.
            if (prefab == null)
            {
                continue;
            }
            AddModule(prefab, placed.x, placed.y);
        }
        LoadGraphics(showGraphics, isEnemy);
    }

    /// <summary>
    /// Instantiates the module prefab as a child on that cell.
    /// </summary>
    public void AddModule(Module prefab, int x, int y)
    {
        Module module = Instantiate(prefab);
        // The instance takes the prefab's name, which GetData writes back, so a save names the
        // prefab again.
        module.name = prefab.name;
        module.ship = this;
        module.cell = new IntVector2(x, y);
        module.health = module.maxHealth;
        module.transform.SetParent(transform);
        // The local position equals the cell coordinates, one unit per cell; a module at cell (2,
        // 1) sits at (2, 1, 0).
        module.transform.localPosition = new Vector3(x, y, 0);
        m_modules.Add(module);
    }

    public void RemoveModule(Module module)
    {
        m_modules.Remove(module);
        Destroy(module.gameObject);
    }

    /// <summary>
    /// The ship JSON of the modules placed now (GetOriginalData is the one loaded).
    /// </summary>
    public string GetData()
    {
        var data = new ShipData { blueprint = m_blueprint.name };
        foreach (Module m in m_modules)
        {
            data.modules.Add(new PlacedModule { module = m.name, x = m.cell.x, y = m.cell.y });
        }
        return JsonConvert.SerializeObject(data);
    }

    public string GetOriginalData()
    {
        return m_originalData;
    }

    public List<Module> modules
    {
        get { return m_modules; }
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
        // Every category starts at 0, so categories with no modules still appear in the result.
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
                // Damage times missile count over attackSpeed: damage 10, 3 missiles and
                // attackSpeed 2 give 15. Guns with attackSpeed 0 are skipped, so there is no
                // division by zero.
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
        // The float sum is cast to long, which drops the fraction, so 12.9 becomes 12.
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
        // The mass is the truncated GetMass value. Base 1, power 50 and mass 25 give 3; with mass
        // 0, the engines add nothing.
        return m_blueprint.baseMovementSpeed + (mass > 0 ? power / mass : 0f);
    }

    public void SetEnemies(List<Ship> enemies)
    {
        m_enemies = new List<Ship>(enemies);
    }

    /// <summary>
    /// Each gun's first shot comes at a random part of its interval; the shields' absorbAmount
    /// makes one pool that takes damage first.
    /// </summary>
    public void StartBattle(int side)
    {
        this.side = side;
        isBeingBuilt = false;
        isGameOver = false;
        // The pool restarts from zero each battle before the shields are summed.
        m_shield = 0f;
        foreach (Module m in m_modules)
        {
            Gun gun = m as Gun;
            if (gun != null)
            {
                // A random first delay between 0 and attackSpeed keeps guns from all firing on the
                // same frame.
                m_cooldowns[gun] = Random.Range(0f, gun.attackSpeed);
            }
            ShieldModule shield = m as ShieldModule;
            if (shield != null)
            {
                m_shield += shield.absorbAmount;
            }
        }
    }

    public void ImminentExplode()
    {
        StartCoroutine(ExplodeLater());
    }

    public void StopShip()
    {
        m_isStopped = true;
    }

    public void RestartShip()
    {
        m_isStopped = false;
    }

    /// <summary>
    /// Moves toward the nearest enemy until the shortest gun reaches it; each gun fires at the
    /// nearest enemy in its range when its interval has passed there.
    /// </summary>
    private void Update()
    {
        Ship nearest = NearestEnemy();
        // Nothing moves or fires once the game is over, the ship is stopped, or no enemy is left.
        if (isGameOver || m_isStopped || nearest == null)
        {
            return;
        }
        // Looping over a copy of the keys lets the loop change cooldown values in the dictionary
        // while iterating.
        List<Gun> guns = new List<Gun>(m_cooldowns.Keys);
        // With guns, reach is the shortest gun range; with none, it is 10.
        float reach = guns.Count > 0 ? float.MaxValue : 10f;
        foreach (Gun gun in guns)
        {
            reach = Mathf.Min(reach, gun.range);
        }
        Vector3 toEnemy = nearest.transform.position - transform.position;
        toEnemy.z = 0f;
        // The ship stops at 80% of reach: with reach 5 it moves only while farther than 4 units.
        if (toEnemy.magnitude > reach * 0.8f)
        {
            transform.position += toEnemy.normalized * (GetSpeed() * Time.deltaTime);
        }
        foreach (Gun gun in guns)
        {
            // The target is looked up again for each gun, since an earlier shot this frame may
            // have destroyed the nearest enemy.
            Ship target = NearestEnemy();
            // isGameOver is checked again because a shot can end the battle mid-loop. A gun out of
            // range does not count down.
            if (isGameOver || !m_cooldowns.ContainsKey(gun) || target == null || Distance(target) > gun.range)
            {
                continue;
            }
            m_cooldowns[gun] -= Time.deltaTime;
            if (m_cooldowns[gun] > 0f)
            {
                continue;
            }
            // Adding rather than resetting keeps the overshoot: a cooldown of -0.01 with
            // attackSpeed 2 becomes 1.99.
            m_cooldowns[gun] += gun.attackSpeed;
            Missile missile = gun as Missile;
            // A missile gun lands missileCount hits per shot; any other gun lands one.
            for (int i = 0; i < (missile != null ? missile.missileCount : 1); i++)
            {
                target.TakeHit(gun);
            }
        }
    }

    private Ship NearestEnemy()
    {
        Ship nearest = null;
        foreach (Ship enemy in m_enemies)
        {
            // Destroyed enemies compare equal to null and are skipped.
            if (enemy != null && (nearest == null || Distance(enemy) < Distance(nearest)))
            {
                nearest = enemy;
            }
        }
        return nearest;
    }

    private float Distance(Ship other)
    {
        Vector3 d = other.transform.position - transform.position;
        // Only x and y count, so any depth difference is ignored.
        return new Vector2(d.x, d.y).magnitude;
    }

    /// <summary>
    /// One shot lands on the front-most module (the lowest row): the damage times the battle's
    /// multiplier, less the module's armor (at least 1), less what the shields still absorb.
    /// </summary>
    private void TakeHit(Gun gun)
    {
        if (m_modules.Count == 0)
        {
            return;
        }
        // The module with the lowest cell.y is hit, and a tie goes to the earliest in the list.
        Module module = m_modules[0];
        foreach (Module m in m_modules)
        {
            if (m.cell.y < module.cell.y)
            {
                module = m;
            }
        }
        // Damage 20, multiplier 1.5 and armor 5 give 25. A shield pool of 10 absorbs 10, leaving
        // 15 for the module. The minimum of 1 applies before the shield, so a fully absorbed hit
        // deals 0.
        float dmg = Mathf.Max(1f, gun.damage * BattleManager.Instance.dmgMultiplier - module.armor);
        float absorbed = Mathf.Min(m_shield, dmg);
        m_shield -= absorbed;
        dmg -= absorbed;
        module.health -= dmg;
        // The damage shown is what remains after the shield.
        DamageCounter.Instance.ShowDamageAt(module.transform.position, dmg);
        BattleManager.Instance.LastDamageDone(gun);
        if (module.health > 0f)
        {
            return;
        }
        EventManager.Send(new UI.ModuleDestroyedEvent { module = module });
        // The module leaves the list before it is destroyed, so later hits this frame pick a
        // different front module.
        m_modules.Remove(module);
        Destroy(module.gameObject);
        Gun lostGun = module as Gun;
        if (lostGun != null)
        {
            // Dropping the cooldown stops Update from firing the lost gun. BattleManager hears
            // GunsDestroyed when the last gun is gone.
            m_cooldowns.Remove(lostGun);
            if (!HasGuns())
            {
                BattleManager.Instance.GunsDestroyed(this);
            }
        }
        // Losing the last module explodes the ship at once, without the EXPLODE_DELAY wait.
        if (m_modules.Count == 0)
        {
            Explode();
        }
    }

    private IEnumerator ExplodeLater()
    {
        yield return new WaitForSeconds(EXPLODE_DELAY);
        Explode();
    }

    private void Explode()
    {
        if (!m_isDestroyed)
        {
            m_isDestroyed = true;
            BattleManager.Instance.ShipDestroyed(this);
            Destroy(gameObject);
        }
    }

    public void HideGrid(bool hide)
    {
    }

    public void LoadGraphics(bool showModules, bool isEnemy)
    {
    }
}
