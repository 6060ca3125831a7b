/*
 * Spell button that, for the fire fox second skill, also drains a buff fill over the remaining
 * buff time. Each duration update cancels the running drain and starts a new one.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    public class FoxSkill2Button : SpellUIButton
    {
        private FireFoxSkill2 skill2;
        private System.Threading.CancellationTokenSource buffDurationFillSource;

        public override void SetData(int index, IArenaSpell spell)
        {
            // Unhooking the previous skill first means only the bound skill drives the fill; other
            // spell types leave the field null.
            if(skill2 != null) {
                skill2.onSelfBuffDurationUpdate -= OnBuffDurationUpdate;
            }
            base.SetData(index, spell);
            skill2 = spell as FireFoxSkill2;
            if(skill2 != null) {
                skill2.onSelfBuffDurationUpdate += OnBuffDurationUpdate;
            }
        }

        private async void OnBuffDurationUpdate (float remainDuration, float originDuration)
        {
            if(buffDurationFillSource != null) {
                buffDurationFillSource.Cancel();
            }

            buffDurationFillSource = new System.Threading.CancellationTokenSource();
            try {
                while(remainDuration > 0f) {
                    remainDuration = Mathf.Max(0f, remainDuration - Time.deltaTime);
                    // With 3 of 6 seconds left, the fill starts at 0.5 and shrinks each frame by
                    // that frame's time over 6.
                    imageBuffFill.fillAmount = remainDuration / originDuration;
                    // Cancellation from a newer update throws here and is swallowed, leaving the
                    // newer loop in control.
                    await UniTask.Yield(buffDurationFillSource.Token);
                }

                imageBuffFill.fillAmount = 0f;
            }
            catch {

            }
        }
    }
}
