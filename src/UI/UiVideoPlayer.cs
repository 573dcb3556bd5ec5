/*
 * Plays a list of clips on the attached VideoPlayer and picks a new clip each time the current one
 * ends, either in list order or at random. Start picks the first clip and subscribes to the end
 * event.
 */
using System.Collections.Generic;
using SelviNia.Utilities;
using UnityEngine;
using UnityEngine.Video;

namespace SelviNia.UI
{
    [RequireComponent(typeof(VideoPlayer))]
    public class UiVideoPlayer : MonoBehaviour
    {
        private VideoPlayer videoPlayer;
        [SerializeField] private bool randomPlayback;
        [SerializeField] private bool randomStart;
        [SerializeField] private List<VideoClip> videoClips;
        private int clipNumber;

        private void Awake()
        {
            if (videoPlayer == null)
            {
                videoPlayer = GetComponent<VideoPlayer>();
            }
        }

        public void Start()
        {
            if (videoClips.Count > 0)
            {
                if (randomPlayback || randomStart)
                {
                    // Either flag picks a random first clip; randomStart alone then continues in
                    // list order.
                    clipNumber = Helper.RandomRange(0, videoClips.Count);
                }
                else
                {
                    clipNumber = 0;
                }
            }
            
            videoPlayer.clip = videoClips[clipNumber];
            
            videoPlayer.loopPointReached += VideoClipEndReached;
        }

        private void VideoClipEndReached(VideoPlayer vp)
        {
            if (randomPlayback)
            {
                // Picks from every index except the current one, so with two or more clips the
                // same clip never plays twice in a row; with one clip the index stays the same.
                var newClipNumbers = new List<int>();

                for (var i = 0; i < videoClips.Count; i++)
                {
                    if (i != clipNumber)
                    {
                        newClipNumbers.Add(i);
                    }
                }
                
                if (newClipNumbers.Count > 0)
                {
                    clipNumber = newClipNumbers[Helper.RandomRange(0, newClipNumbers.Count)];
                }

            }
            else
            {
                // Wraps around: with 3 clips, index 2 moves to 0.
                clipNumber = (clipNumber + 1) % videoClips.Count;
            }

            PlayVideo(clipNumber);
        }
        
        public void PlayVideo(int clipNumber)
        {
            // Null entries in the list are skipped, leaving the previous clip assigned.
            if (videoClips[clipNumber] != null)
            {
                videoPlayer.clip = videoClips[clipNumber];
            }
        }
    }
}
