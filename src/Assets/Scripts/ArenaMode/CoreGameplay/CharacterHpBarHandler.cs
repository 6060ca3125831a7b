/*
 * Draws a character's health bar with real and virtual HP together, and tints the bar by team. It
 * redraws from the character's attributes whenever either value changes.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    [RequireComponent(typeof(ArenaCharacter))]
    public class CharacterHpBarHandler : MonoBehaviour
    {
        private ArenaCharacter character;
        private CharacterHeadUI headUI;

        [SerializeField]
        private Color blueTeamColor;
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
            character = GetComponent<ArenaCharacter>();
            // Both events share one handler, which ignores the value passed in and rereads both
            // totals.
            character.Attributes.onCurrentHpChanged += OnCurrentHpChanged;
            character.Attributes.onCurrentVirtualHpChanged += OnCurrentHpChanged;
        }

        private void OnDestroy ()
        {
            character.Attributes.onCurrentHpChanged -= OnCurrentHpChanged;
            character.Attributes.onCurrentVirtualHpChanged -= OnCurrentHpChanged;
        }

        private void OnCurrentHpChanged (float value)
        {
            var hp = character.Attributes.CurrentHP;
            var virtualHp = character.Attributes.CurrentVirtualHP;
            var totalHp = hp + virtualHp;
            var maxHp = character.Stats.GetStatTotal(CharacterStatType.HP);
            // When real plus virtual HP exceeds max, the bar scales to the total. For example, hp
            // 80, virtual 40 and max 100 give an HP fill of 0.67 and a virtual bar from 0.67 to 1.
            if (totalHp > maxHp) {
                HeadUI.hpBar.SetPercent(hp, totalHp);
                HeadUI.virtualHpBar.SetValue(1 - virtualHp / totalHp, 1);
            }
            else {
                // Otherwise both scale to max. For example, hp 50, virtual 30 and max 100 give an
                // HP fill of 0.5 and a virtual span from 0.5 to 0.8.
                HeadUI.hpBar.SetPercent(hp, maxHp);
                var hpPercent = hp / maxHp;
                var virtualHpPercent = hpPercent + virtualHp / maxHp;
                HeadUI.virtualHpBar.SetValue(hpPercent, virtualHpPercent);
            }
            
            // The sprite tag marks active virtual HP; HP is rounded up, so 49.2 shows as 50.
            HeadUI.textHp.text = (virtualHp > 0 ?  $"<sprite=5>" : "") + Mathf.CeilToInt(hp);
        }

        public void SetColor (bool isRedTeam)
        {
            HeadUI.hpBar.SetFillerColor(isRedTeam ? redTeamColor : blueTeamColor);
        }
    }
}
