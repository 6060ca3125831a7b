/*
 * Flashes a hit image over the screen: it fades in over 0.05 seconds, then out over visibleTime.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.SolePvpGameplay
{
    public class TakeDamageScreenVfx : MonoBehaviour
    {
        [SerializeField] private Image imageHit;
        
        [SerializeField] private float visibleTime = 0.5f;

        private Sequence tweenShow;

        public void Trigger()
        {
            // Killing the running sequence lets rapid hits restart the flash from the current
            // alpha instead of stacking tweens.
            tweenShow?.Kill();
            tweenShow = DOTween.Sequence();
            tweenShow.Append(imageHit.DOFade(1f, 0.05f));
            tweenShow.Append(imageHit.DOFade(0f, visibleTime));
            // Forces alpha to exactly zero when the fade ends.
            tweenShow.onComplete = () =>
            {
                Color color = imageHit.color;
                color.a = 0f;
                imageHit.color = color;
            };
        }
    }
}
