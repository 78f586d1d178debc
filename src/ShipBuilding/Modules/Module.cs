/*
 * Holds one module's data: category, display stats, numbers, costs and grid size. The runtime
 * fields ship, cell and health are set per instance by Ship.AddModule. GetStats serializes a fixed
 * subset of the numbers to JSON.
 */
using Data;
using Newtonsoft.Json;
using UnityEngine;

namespace ShipBuilding.Modules
{
    /// <summary>
    /// A part placed on a ship's grid. The prefabs live in ModuleDatabase; ConfigLoader sets their
    /// numbers, and a ship's modules are instantiated from them.
    /// </summary>
    public class Module : MonoBehaviour
    {
        public ModuleCategories category;
        public string moduleName;
        public string description;

        public ModuleGeneralStats durabilityStat;
        public ModuleGeneralStats damageStat;
        public ModuleGeneralStats powerUseStat;
        public ModuleGeneralStats powerGenStat;

        public ModuleStats weaponArmorStat;
        public ModuleStats weaponShieldStat;
        public ModuleStats defenseBallisticStat;
        public ModuleStats defenseMissileStat;
        public ModuleStats defenseEnergyStat;

        public float maxHealth;
        public float powerUsage;
        public float powerGeneration;
        public float mass;
        public float explosionRadius;
        public float explosionDamage;
        public float reflect;
        public float armor;

        public int requiredPlayerLevel;
        public int techTreeIndex;
        public int cost;
        public int hardCost;

        /// <summary>
        /// Modules are 1 by 1 unless their prefab says otherwise.
        /// </summary>
        public IntVector2 size = new IntVector2(1, 1);

        /// <summary>
        /// These fields are not serialized, so prefabs never store them; each instance gets its own
        /// values when Ship adds it.
        /// </summary>
        [System.NonSerialized]
        public Ship ship;
        [System.NonSerialized]
        public IntVector2 cell;
        [System.NonSerialized]
        public float health;

        public IntVector2 GetSize()
        {
            return size;
        }

        /// <summary>
        /// The module's numbers as JSON, for ServerManager.GetModuleStats.
        /// </summary>
        public string GetStats()
        {
            // The JSON keys come from the member names, such as "maxHealth", with the category as
            // its enum name. Size, description and the stat fields are not included.
            return JsonConvert.SerializeObject(new
            {
                name = moduleName, category = category.ToString(), maxHealth, armor, reflect, powerUsage, powerGeneration,
                mass, explosionRadius, explosionDamage, cost, hardCost, requiredPlayerLevel
            });
        }
    }
}
