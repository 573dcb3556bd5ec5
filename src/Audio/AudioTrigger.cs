using UnityEngine;

namespace SelviNia.Audio
{
    /// <summary>
    /// Sits on a toggle and plays its on or off sound when the toggle changes.
    /// </summary>
    public class AudioTrigger : MonoBehaviour
    {
        [SerializeField] private AudioClip toggleOnClip;
        [SerializeField] private AudioClip toggleOffClip;
        [SerializeField] private float volume = 1f;
        [SerializeField] private AudioChannel channel = AudioChannel.UI;

        public void TriggerToggleAudio(bool isOn)
        {
            AudioClip clip = isOn ? toggleOnClip : toggleOffClip;
            if (clip != null)
            {
                AudioSystem.Spawn2DSourceOneShot(clip, volume, channel);
            }
        }
    }
}
