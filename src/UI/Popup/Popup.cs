using UnityEngine;

namespace UI.Popup
{
    /// <summary>
    /// A popup made from a prefab by PopupManager. Close removes it and lets the manager show the
    /// next queued one.
    /// </summary>
    public class Popup : MonoBehaviour
    {
        [SerializeField]
        protected bool m_closable = true;

        public bool closable
        {
            get { return m_closable; }
        }

        public virtual void Close()
        {
            Destroy(gameObject);
            PopupManager.Instance.PopupClosed(this);
        }
    }
}
