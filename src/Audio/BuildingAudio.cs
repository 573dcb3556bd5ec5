using UnityEngine;

namespace SelviNia.Audio
{
    /// <summary>
    /// Sounds of a placed building: effects play in the world at the building, interface sounds
    /// play flat.
    /// </summary>
    public class BuildingAudio : MonoBehaviour
    {
        public void PlayOneShotSfx(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null)
            {
                AudioSystem.Spawn3DSourceOneShot(transform.position, clip, volumeScale, AudioChannel.Sfx);
            }
        }

        public void PlayOneShotUi(AudioClip clip, float volumeScale = 1f, float pitch = 1f)
        {
            if (clip != null)
            {
                AudioSystem.Spawn2DSourceOneShot(clip, volumeScale, AudioChannel.UI, pitch);
            }
        }
    }
}
