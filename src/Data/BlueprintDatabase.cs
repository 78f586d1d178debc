/*
 * At Awake, registers every Blueprint listed in m_values under its asset name, then serves lookups
 * by that name along with the localized label and icon for each ship category. Lookups see only
 * the blueprints present when Awake ran, because the dictionary is never rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;
using Utils;

namespace Data
{
    public class BlueprintDatabase : BehaviourSingleton<BlueprintDatabase>
    {
        [SerializeField] Sprite m_categorySpriteFighter;
        [SerializeField] Sprite m_categorySpriteCorvette;
        [SerializeField] Sprite m_categorySpriteFrigate;
        [SerializeField] Sprite m_categorySpriteCruiser;
        [SerializeField] Sprite m_categorySpriteBattleship;
        [SerializeField] Sprite m_categorySpriteCarrier;
        [SerializeField] Sprite m_categorySpriteSupercarrier;

        [SerializeField]
        private List<Blueprint> m_values = new List<Blueprint>();

        private readonly Dictionary<string, Blueprint> m_blueprintPrefabs = new Dictionary<string, Blueprint>();

        protected override void Awake()
        {
            base.Awake();

            for (var i = 0; i < m_values.Count; i++)
            {
                // Dictionary.Add throws if two blueprints share a name, so names must be unique.
                m_blueprintPrefabs.Add(m_values[i].name, m_values[i]);
            }
        }

        public Blueprint GetBlueprint(string id)
        {
            if (m_blueprintPrefabs.ContainsKey(id))
            {
                return m_blueprintPrefabs[id];
            }
            // An unknown id throws instead of returning null.
            throw new System.Exception("No such blueprint in database! " + id);
        }

        public List<Blueprint> values
        {
            // Returns the serialized list itself, not a copy; changes made through it do not reach
            // the name lookup.
            get { return m_values;}
        }

        internal string LocalizedCategoryName(Blueprint.ShipCategory shipCategory)
        {
            switch (shipCategory)
            {
                case Blueprint.ShipCategory.Fighter:
                    return Localizer.Instance.Convert("%CLASS_FIGHTER%");
                case Blueprint.ShipCategory.Corvette:
                    return Localizer.Instance.Convert("%CLASS_CORVETTE%");
                case Blueprint.ShipCategory.Cruiser:
                    return Localizer.Instance.Convert("%CLASS_CRUISER%");
                case Blueprint.ShipCategory.Frigate:
                    return Localizer.Instance.Convert("%CLASS_FRIGATE%");
                case Blueprint.ShipCategory.Battleship:
                    return Localizer.Instance.Convert("%CLASS_BATTLESHIP%");
                case Blueprint.ShipCategory.Carrier:
                    return Localizer.Instance.Convert("%CLASS_CARRIER%");
                case Blueprint.ShipCategory.Supercarrier:
                    return Localizer.Instance.Convert("%CLASS_SUPERCARRIER%");
                // Hidden has no key and falls through here, producing the enum name with a leading
                // "!", such as "!Hidden".
                default:
                    return "!" + shipCategory;
            }
        }

        internal Sprite CategoryIcon(Blueprint.ShipCategory category)
        {
            switch (category)
            {
                case Blueprint.ShipCategory.Fighter:
                    return m_categorySpriteFighter;
                case Blueprint.ShipCategory.Corvette:
                    return m_categorySpriteCorvette;
                case Blueprint.ShipCategory.Cruiser:
                    return m_categorySpriteCruiser;
                case Blueprint.ShipCategory.Frigate:
                    return m_categorySpriteFrigate;
                case Blueprint.ShipCategory.Battleship:
                    return m_categorySpriteBattleship;
                case Blueprint.ShipCategory.Carrier:
                    return m_categorySpriteCarrier;
                case Blueprint.ShipCategory.Supercarrier:
                    return m_categorySpriteSupercarrier;
                // Hidden, or any other unlisted value, has no icon and gets null.
                default:
                    return null;
            }
        }
    }
}
