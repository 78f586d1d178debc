/*
 * Keeps the scene's list of module prefabs and answers questions about them: lookup by name,
 * filtering by category flags, the blueprint cell type a category fits, and each category's icon
 * and localized name. Awake builds a name-to-prefab dictionary from the serialized list, so name
 * lookups and moduleCount only work after it has run. The raw list is served by values and also
 * feeds the category and tech queries. HasNewTechAvailable reads PlayerData's level and unlock
 * list, and ConfigLoader overwrites the stored prefabs' fields through GetModulePrefab.
 */
using System.Collections.Generic;
using UnityEngine;
using ShipBuilding.Modules;

namespace Data
{
    public class ModuleDatabase : BehaviourSingleton<ModuleDatabase>
    {
        [SerializeField]
        private Sprite m_iconWeapons;
        [SerializeField]
        private Sprite m_iconDefense;
        [SerializeField]
        private Sprite m_iconSystem;
        [SerializeField]
        private Sprite m_iconBallistic;
        [SerializeField]
        private Sprite m_iconEnergy;
        [SerializeField]
        private Sprite m_iconMissile;
        [SerializeField]
        private Sprite m_iconArmor;
        [SerializeField]
        private Sprite m_iconShield;
        [SerializeField]
        private Sprite m_iconDefenseSystem;
        [SerializeField]
        private Sprite m_iconEngine;
        [SerializeField]
        private Sprite m_iconPower;
        [SerializeField]
        private Sprite m_iconUtility;
        [SerializeField]
        private Sprite m_iconSupport;

        /// <summary>
        /// The serialized source list. Each prefab's name becomes its lookup key.
        /// </summary>
        [SerializeField]
        private List<Module> m_values = new List<Module>();

        /// <summary>
        /// Name index over m_values. It is filled once in Awake and never updated afterwards.
        /// </summary>
        private readonly Dictionary<string, Module> m_modulePrefabs = new Dictionary<string, Module>();


        protected override void Awake()
        {
            base.Awake();
            for (int i = 0; i < m_values.Count; i++)
            {
                // Dictionary.Add throws on a duplicate name. Two prefabs with the same name
                // therefore end Awake at the second one, and every later prefab stays unindexed.
                m_modulePrefabs.Add(m_values[i].name, m_values[i]);
            }
        }
        #region Access Methods

        /// <summary>
        /// Returns the stored prefab itself, not a copy. An unknown id logs a warning and returns
        /// null. A null id makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public Module GetModulePrefab(string id)
        {
            if (m_modulePrefabs.ContainsKey(id))
                return m_modulePrefabs[id];

            Debug.LogWarning("No such module in database! ID: " + id);
            return null;
        }
        /// <summary>
        /// Returns the serialized list itself. Adding to it doesn't update the name index, so
        /// GetModulePrefab and moduleCount won't see the additions.
        /// </summary>
        public List<Module> values { get { return m_values; } }


        /// <summary>
        /// Returns whether the player has a new tech notification
        /// </summary>
        /// <returns>True if there is a new tech count > 0</returns>
        public bool HasNewTechAvailable()
        {
            List<string> techUnlocks = PlayerData.techUnlocks;
            foreach (Module m in m_values)
            {
                // Stops at the first module whose required level the player has reached but whose
                // name is missing from techUnlocks. For example, at level 5 a module requiring
                // level 3 that isn't unlocked gives true. An empty module list gives false.
                // playerLevel may be FirstTimeFlow's fake level.
                if (m.requiredPlayerLevel <= PlayerData.playerLevel && !techUnlocks.Contains(m.name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new list of the modules that share any flag with category. Passing several
        /// flags gives the union of their modules, and passing zero gives an empty list.
        /// </summary>
        public List<Module> GetModulesOfCategory(ModuleCategories category)
        {
            List<Module> moduleList = new List<Module>();
            foreach (Module m in this.m_values)
            {
                if ((m.category & category) > 0)
                {
                    moduleList.Add(m);
                }
            }
            return moduleList;
        }
        /// <summary>
        /// Counts the name index, not the list, so it is 0 before Awake and leaves out any module
        /// that Awake didn't reach.
        /// </summary>
        public int moduleCount
        {
            get { return m_modulePrefabs.Count; }
        }

        /// <summary>
        /// The blueprint cell type a module of the category goes on: engines on engine cells,
        /// weapons and armor on external cells, every other module inside.
        /// </summary>
        public static ModuleTypes GetCellType(ModuleCategories category)
        {
            // Engine is tested first, so a category carrying both the Engine and Weapon flags maps
            // to an engine cell.
            if ((category & ModuleCategories.Engine) > 0)
            {
                return ModuleTypes.Engine;
            }
            return (category & (ModuleCategories.Weapon | ModuleCategories.Armor)) > 0 ? ModuleTypes.External : ModuleTypes.Internal;
        }

        #endregion

        #region Category Management
        internal Sprite GetCategorySprite(ModuleCategories category)
        {
            // This is an exact-value switch. A combined flag value or any unlisted category falls
            // to default and gets the armor icon.
            switch (category)
            {
                case ModuleCategories.Armor:
                    return this.m_iconArmor;
                case ModuleCategories.Ballistic:
                    return this.m_iconBallistic;
                case ModuleCategories.Defense:
                    return this.m_iconDefense;
                case ModuleCategories.Energy:
                    return this.m_iconEnergy;
                case ModuleCategories.Engine:
                    return this.m_iconEngine;
                case ModuleCategories.Missile:
                    return this.m_iconMissile;
                case ModuleCategories.Power:
                    return this.m_iconPower;
                case ModuleCategories.Shield:
                    return this.m_iconShield;
                case ModuleCategories.Support:
                    return this.m_iconSupport;
                case ModuleCategories.System:
                    return this.m_iconSystem;
                case ModuleCategories.Utility:
                    return this.m_iconUtility;
                case ModuleCategories.Weapons:
                    return this.m_iconWeapons;
                default:
                    return this.m_iconArmor;
            }
        }
        internal string GetCategoryName(ModuleCategories category)
        {
            // Returns a localization key using the same matching as GetCategorySprite, so combined
            // or unlisted values give the armor key.
            switch (category)
            {
                case ModuleCategories.Armor:
                    return "%CATEGORY_ARMOR%";
                case ModuleCategories.Ballistic:
                    return "%CATEGORY_BALLISTIC%";
                case ModuleCategories.Defense:
                    return "%CATEGORY_DEFENSE%";
                case ModuleCategories.Energy:
                    return "%CATEGORY_ENERGY%";
                case ModuleCategories.Engine:
                    return "%CATEGORY_ENGINE%";
                case ModuleCategories.Missile:
                    return "%CATEGORY_MISSILE%";
                case ModuleCategories.Power:
                    return "%CATEGORY_POWER%";
                case ModuleCategories.Shield:
                    return "%CATEGORY_SHIELD%";
                case ModuleCategories.Support:
                    return "%CATEGORY_SUPPORT%";
                case ModuleCategories.System:
                    return "%CATEGORY_SYSTEM%";
                case ModuleCategories.Utility:
                    return "%CATEGORY_UTILITY%";
                case ModuleCategories.Weapons:
                    return "%CATEGORY_WEAPONS%";
                default:
                    return "%CATEGORY_ARMOR%";
            }
        }
        internal string GetLocalizedCategoryName(ModuleCategories category)
        {
            // Passes the key from GetCategoryName to Localizer for conversion.
            return Utils.Localizer.Instance.Convert(GetCategoryName(category));
        }
        #endregion
    }
}
