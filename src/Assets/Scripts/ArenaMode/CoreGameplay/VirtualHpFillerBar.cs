/*
 * Shows a segment of a bar by setting the filler's horizontal anchors to the start and end
 * fractions, each clamped to 0–1.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class VirtualHpFillerBar : FillerBar
    {
        public void SetValue(float start, float end)
        {
            RectTransform rect = (RectTransform)filler.transform;
            rect.anchorMin = new Vector2(Mathf.Clamp01(start), rect.anchorMin.y);
            rect.anchorMax = new Vector2(Mathf.Clamp01(end), rect.anchorMax.y);
        }
    }
}
