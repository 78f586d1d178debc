using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    /// <summary>
    /// One module of the tech tree: its name, unlocked or its level and price, its Unlock and Info
    /// buttons (named after the module).
    /// </summary>
    public class TechTreeItem : MonoBehaviour
    {
        [SerializeField]
        private Text m_text;
        [SerializeField]
        private Button m_unlockButton;
        [SerializeField]
        private Button m_infoButton;

        public void Init(TechTree tree, Module m)
        {
            name = "Tech" + m.name;
            m_unlockButton.name = "Unlock" + m.name;
            m_infoButton.name = "Info" + m.name;
            bool unlocked = PlayerData.techUnlocks.Contains(m.name);
            m_text.text = Localizer.Instance.Convert(m.moduleName) + (unlocked ? " - unlocked" : " - " + Localizer.Instance.Convert("%LEVEL% ") + m.requiredPlayerLevel + " - " + m.cost);
            m_unlockButton.gameObject.SetActive(!unlocked);
            m_unlockButton.onClick.AddListener(() => tree.Unlock(m));
            m_infoButton.onClick.AddListener(() => tree.ShowInfo(m));
        }
    }
}
