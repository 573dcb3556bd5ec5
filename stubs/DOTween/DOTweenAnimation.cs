// Stand-in for DOTween's DOTweenAnimation component: a scene-set animation holder. Not the real package.
using UnityEngine;
using UnityEngine.Events;

namespace DG.Tweening
{
    // Holds the timing that the scene would set; no property of the target is animated (nothing is drawn), but the
    // animation takes delay + duration of play time and raises onComplete when it has played forward to its end.
    public class DOTweenAnimation : MonoBehaviour
    {
        public float delay;
        public float duration = 1f;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType = LoopType.Restart;
        public bool isIndependentUpdate;
        public bool autoPlay = true;
        public UnityEvent onComplete = new UnityEvent();

        private Tween tween;
        private float progress;

        private void Start()
        {
            if (autoPlay)
            {
                DOPlay();
            }
        }

        private void OnDestroy()
        {
            tween.Kill();
        }

        // The tween is kept (not killed on completion), so the animation can be played again.
        private Tween GetTween()
        {
            if (!tween.IsActive())
            {
                progress = 0f;
                tween = DOTween.To(() => progress, v => progress = v, 1f, duration)
                    .SetDelay(delay)
                    .SetEase(easeType)
                    .SetLoops(loops, loopType)
                    .SetUpdate(isIndependentUpdate)
                    .SetAutoKill(false)
                    .SetTarget(this)
                    .OnComplete(() => onComplete?.Invoke());
                tween.Pause();
            }
            return tween;
        }

        public void DOPlay()
        {
            GetTween().Play();
        }

        public void DOPlayBackwards()
        {
            GetTween().PlayBackwards();
        }

        public void DORestart()
        {
            GetTween().Restart();
        }

        public void DORewind()
        {
            GetTween().Rewind();
        }
    }
}
