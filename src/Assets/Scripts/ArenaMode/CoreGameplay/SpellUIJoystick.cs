/*
 * A drag joystick for a spell. On press it runs the button's own press handling and then treats
 * the press as a drag. Each drag turns the pointer's offset from the background centre into a
 * direction no longer than 1, moves the handle, aims the spell's indicator and reports the
 * direction with the spell index. Release resets both direction and handle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ArenaMode.CoreGameplay
{
    public class SpellUIJoystick : SpellUIButton, IDragHandler
    {
        [SerializeField]
        protected RectTransform handle;
        [SerializeField]
        protected float deadZone;

        public Vector2 Direction { get; protected set; }

        public override bool IsButtonSpell()
        {
            return false;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            var joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position);
            var radius = background.sizeDelta / 2;
            // Dividing by the scaled radius maps the rim to length 1. For example, radius 100,
            // scale factor 1 and offset (150,0) give (1.5,0), which NormalizeInput shortens to
            // (1,0).
            Direction = NormalizeInput((eventData.position - joystickPosition) / (radius * canvas.scaleFactor), radius, cam, deadZone);
            handle.anchoredPosition = Direction * radius * handleRange;
            if (Spell != null && Spell.GetIndicator() != null)
            {
                Spell.GetIndicator().SetDirection(Direction);
            }
            onDragging?.Invoke(Index, Direction);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!CanPressDown()) return;
            base.OnPointerDown(eventData);
            OnDrag(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);
            Direction = Vector2.zero;
            handle.anchoredPosition = Vector2.zero;
        }

        protected Vector2 NormalizeInput(Vector2 input, Vector2 radius, Camera cam, float deadZone)
        {
            if (input.magnitude <= deadZone) return Vector2.zero;
            return input.magnitude > 1f ? input.normalized : input;
        }
    }
}
