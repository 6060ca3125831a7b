/*
 * Base for image-fill bars: sets the filler and background colors and maps a value over a maximum
 * to the filler's fill amount.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    public class FillerBar : MonoBehaviour
    {
        [SerializeField]
        protected Image background;
        [SerializeField]
        protected Image filler;

        public virtual void SetFillerColor (Color color)
        {
            filler.color = color;
        }

        public virtual void SetBackgroundColor (Color color) {
            background.color = color;
        }

        public virtual void SetPercent (float currentValue, float maxValue)
        {
            // Clamped to 0..1, so 150 of 100 fills fully and negative values empty the bar.
            filler.fillAmount = Mathf.Clamp01(currentValue / maxValue);
        }
    }
}
