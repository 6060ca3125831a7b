/*
 * Base class for on-screen spell controls. It holds the press, release and drag callbacks that an
 * input filter assigns, and follows one spell's state changes through SetData.
 */
using System;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class BaseSpellUIVirtualController : MonoBehaviour
    {
        public Action<int> onPressDown;
        public Action<int, bool> onPressUp;
        public Action<int, Vector2> onDragging;

        private IArenaSpell spell;

        public virtual bool IsButtonSpell()
        {
            return false;
        }

        public virtual void SetData(int index, IArenaSpell spell)
        {
            // Unsubscribes from the previous spell first, so a reused control never reacts to a
            // spell it no longer shows.
            if (this.spell != null)
            {
                this.spell.onChangeState -= OnSpellStateChange;
            }
            this.spell = spell;
            if (spell != null)
            {
                spell.onChangeState += OnSpellStateChange;
            }
        }

        protected virtual void OnSpellStateChange(int spellState)
        {
        }
    }
}
