/*
 * Shows, hides and aims a spell indicator by switching its GameObject on and off and rotating it
 * on the horizontal plane.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class SpellIndicator : MonoBehaviour, ISpellIndicator
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetDirection(Vector2 direction)
        {
            if (direction == Vector2.zero) return;
            // Input y becomes world z, so (0,1) faces +Z, and a zero input keeps the last
            // rotation.
            transform.rotation = Quaternion.LookRotation(new Vector3(direction.x, 0f, direction.y));
        }
    }
}
