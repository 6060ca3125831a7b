/*
 * Mirrors a crate's HP on its head widget. It fixes the filler to the red team color and redraws
 * the fill and the number on each HP change event.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    [RequireComponent(typeof(LevelCrateProp))]
    public class CrateHpBarHandler : MonoBehaviour
    {
        private LevelCrateProp crateProp;
        private CharacterHeadUI headUI;

        [SerializeField]
        private Color redTeamColor;

        private CharacterHeadUI HeadUI {
            get {
                if (headUI == null) {
                    headUI = GetComponentInChildren<CharacterHeadUI>();
                }

                return headUI;
            }
        }

        private void Awake ()
        {
            crateProp = GetComponent<LevelCrateProp>();
            // Without the crate component nothing is subscribed, and the bar keeps its default
            // color.
            if (crateProp == null) return;
            crateProp.onHpChange += OnHpChanged;
            HeadUI.hpBar.SetFillerColor(redTeamColor);
        }

        private void OnDestroy ()
        {
            if (crateProp == null) return;
            crateProp.onHpChange -= OnHpChanged;
        }

        private async void OnHpChanged()
        {
            if (crateProp == null) {
                // Defers the redraw until the crate reference exists, instead of reading a missing
                // object.
                await UniTask.WaitUntil(() => crateProp != null);
            }
            HeadUI.hpBar.SetPercent(crateProp.CurrentHP, crateProp.MaxHP);
            // HP is rounded up, so 0.3 remaining still reads 1.
            HeadUI.textHp.text = Mathf.CeilToInt(crateProp.CurrentHP).ToString();
        }
    }
}
