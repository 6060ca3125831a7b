/*
 * Spell button that, for the third Ly skill, also drains a buff fill over the remaining buff time.
 * Each duration update cancels the running drain and restarts it.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    public class LySkill3Button : SpellUIButton
    {
        private LySkill3 skill3;
        private System.Threading.CancellationTokenSource buffDurationFillSource;

        public override void SetData(int index, IArenaSpell spell)
        {
            // Unhooking the previous skill first means only the bound skill drives the fill; other
            // spell types leave the field null.
            if(skill3 != null) {
                skill3.onSelfBuffDurationUpdate -= OnBuffDurationUpdate;
            }
            base.SetData(index, spell);
            skill3 = spell as LySkill3;
            if(skill3 != null) {
                skill3.onSelfBuffDurationUpdate += OnBuffDurationUpdate;
            }
        }

        private async void OnBuffDurationUpdate (float remainDuration, float originDuration)
        {
            if(buffDurationFillSource != null) {
                buffDurationFillSource.Cancel();
            }

            buffDurationFillSource = new System.Threading.CancellationTokenSource();
            try {
                while (remainDuration > 0f) {
                    remainDuration = Mathf.Max(0f, remainDuration - Time.deltaTime);
                    // With 5 of 10 seconds left, the fill starts at 0.5 and shrinks each frame by
                    // that frame's time over 10.
                    imageBuffFill.fillAmount = remainDuration / originDuration;
                    // A newer update cancels this token; the exception this throws is swallowed,
                    // so only the newest loop keeps writing.
                    await UniTask.Yield(buffDurationFillSource.Token);
                }
                imageBuffFill.fillAmount = 0f;
            }
            catch {

            }
        }
    }
}
