/*
 * Both public calls go to Play with their clip, and Play logs the clip's name rather than sending
 * sound to an audio source.
 */
using UnityEngine;

namespace Audio
{
    /// <summary>
    /// Plays the interface sounds.
    /// </summary>
    public class UIAudio : BehaviourSingleton<UIAudio>
    {
        [SerializeField]
        private AudioClip m_button;
        [SerializeField]
        private AudioClip m_buttonInvalid;

        public void PlayButton()
        {
            Play(m_button);
        }

        public void PlayButtonInvalid()
        {
            Play(m_buttonInvalid);
        }

        private void Play(AudioClip clip)
        {
            Debug.Log("Audio: " + clip.name);
        }
    }
}
