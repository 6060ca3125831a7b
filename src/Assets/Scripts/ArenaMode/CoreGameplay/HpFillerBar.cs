/*
 * Health bar type whose fill logic is the base bar's, passing values straight through.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class HpFillerBar : FillerBar
    {
        public override void SetPercent(float currentValue, float maxValue)
        {
            base.SetPercent(currentValue, maxValue);
        }
    }
}
