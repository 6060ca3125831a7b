/*
 * Joystick for the normal attack: it aims the spell indicator while dragging and reports the
 * direction. It shows no cooldown and allows pressing down in any spell state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    public class NormalAttackUIJoystick : SpellUIJoystick
    {
        private bool isTriggerZeroDragging;

        public override void OnDrag(PointerEventData eventData)
        {
            var joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position); 
            var radius = background.sizeDelta / 2; 
            // The pointer offset from the joystick center is divided by half the background size
            // times the canvas scale, so the edge of the background maps to length 1 before
            // normalizing.
            Direction = NormalizeInput((eventData.position - joystickPosition) / (radius * canvas.scaleFactor), radius, cam, deadZone);
            handle.anchoredPosition = Direction * radius * handleRange;
            if(Spell !=null && Spell.GetIndicator() != null) {
                Spell.GetIndicator().SetDirection(Direction);
            }

            if (Direction != Vector2.zero)
            {
                ShowIndicator();
                isTriggerZeroDragging = false;
                onDragging?.Invoke(Index, Direction);
            }
            else
            {
                HideIndicator();
                // A zero direction is reported once per stretch of centered input, while non-zero
                // directions are reported on every drag event.
                if (!isTriggerZeroDragging) {
                    onDragging?.Invoke(Index, Direction);
                    isTriggerZeroDragging = true;
                }
                
            }
        }
        protected override void SyncSpellState(int spellState)
        {
        }

        protected override void SetSpellState(int spellState)
        {
        }

        protected override void ChangeToCooldown(float currentCoolDown, float cooldown)
        {
        }

        protected override bool CanPressDown()
        {
            return true;
        }
    }
}
