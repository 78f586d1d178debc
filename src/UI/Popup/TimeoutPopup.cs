using UnityEngine;

namespace UI.Popup
{
    /// <summary>
    /// A popup that closes itself after its time.
    /// </summary>
    public class TimeoutPopup : Popup
    {
        [SerializeField]
        private float m_timeout = 3f;

        private void Update()
        {
            m_timeout -= Time.deltaTime;
            if (m_timeout <= 0f)
            {
                m_timeout = float.MaxValue;
                Close();
            }
        }
    }
}
