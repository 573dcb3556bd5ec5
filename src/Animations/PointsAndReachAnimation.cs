using System;
using System.Collections;
using SelviNia.Map;
using UnityEngine;

namespace SelviNia.Animations
{
    /// <summary>
    /// The range wave of a placed building: it runs out ring by ring to the range, comes back to
    /// the building (onReached with the range), lingers and ends (onComplete), then removes
    /// itself.
    /// </summary>
    public class PointsAndReachAnimation : MonoBehaviour
    {
        [SerializeField] private float ringDuration = 0.1f;
        [SerializeField] private float lingerDuration = 0.3f;

        public void StartAnimation(HexCell hexCell, int range, Action<HexCell, int> onReached, Action<HexCell> onComplete)
        {
            gameObject.SetActive(true);
            StartCoroutine(Play(hexCell, range, onReached, onComplete));
        }

        private IEnumerator Play(HexCell hexCell, int range, Action<HexCell, int> onReached, Action<HexCell> onComplete)
        {
            // Out to the last ring and back to the building.
            yield return new WaitForSeconds(ringDuration * Mathf.Max(0, range) * 2f);
            onReached?.Invoke(hexCell, range);

            yield return new WaitForSeconds(lingerDuration);
            onComplete?.Invoke(hexCell);

            Destroy(gameObject);
        }
    }
}
