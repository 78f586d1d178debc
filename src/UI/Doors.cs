using System;
using System.Collections;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The doors that close over the screen while a scene changes. They stay closed after the
    /// change until the next screen opens them.
    /// </summary>
    public class Doors : BehaviourSingleton<Doors>
    {
        public class SceneChangedEvent : EventManager.IEvent
        {
            public string scene;
        }

        [SerializeField]
        private Animator m_animator;
        [SerializeField]
        private float m_closeTime = 0.5f;

        private bool m_isOpen = true;
        private string m_loadingScene;
        private int m_slotToOpen = -1;

        public bool IsOpen()
        {
            return m_isOpen;
        }

        public void Open()
        {
            m_isOpen = true;
            m_animator.Play("Open");
        }

        public void CloseWithCallback(Action callback)
        {
            StartCoroutine(Close(callback));
        }

        public void CloseAndChangeScene(string scene)
        {
            CloseChangeAndOpenSlot(scene, -1);
        }

        /// <summary>
        /// Changes the scene behind the doors; the shipyard then shows the given slot.
        /// </summary>
        public void CloseChangeAndOpenSlot(string scene, int slot)
        {
            m_slotToOpen = slot;
            StartCoroutine(Close(() =>
            {
                m_loadingScene = scene;
                Application.LoadLevel(scene);
            }));
        }

        /// <summary>
        /// The slot the last scene change asked the shipyard to show, or -1.
        /// </summary>
        public int slotToOpen
        {
            get { return m_slotToOpen; }
        }

        private IEnumerator Close(Action callback)
        {
            m_isOpen = false;
            m_animator.Play("Close");
            yield return new WaitForSeconds(m_closeTime);
            callback();
        }

        private void OnLevelWasLoaded(int level)
        {
            if (m_loadingScene != null)
            {
                string scene = m_loadingScene;
                m_loadingScene = null;
                EventManager.Send(new SceneChangedEvent { scene = scene });
            }
        }
    }
}
