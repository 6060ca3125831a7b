/*
 * Wires the on-screen attack and spell controls to the local hero. Their press, drag and release
 * callbacks become user input for the local player's InputHandler. RegisterSpellController must
 * run first: it binds the normal-attack control, picks a controller set and shows one control per
 * hero spell. Directions are kept from drag to release, so a release sends the last direction
 * aimed.
 */
using System;
using System.Collections.Generic;
using ArenaMode.CoreGameplay;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class LocalUIVirtualInputFilter : MonoBehaviour
    {
        [Serializable]
        public class SpellControllerSet
        {
            public string characterId;
            public BaseSpellUIVirtualController[] spellControllers;
        }

        [SerializeField] private BaseSpellUIVirtualController normalAttackController;

        // the controlling hero's set by its character id; the set with no id serves the other heroes
        [SerializeField] private SpellControllerSet[] spellControllerSets;

        private BaseSpellUIVirtualController[] spellControllers;

        private IArenaHero hero;
        private Vector2 attackDirection;
        /// <summary>
        /// Directions of the spell controls currently held, keyed by spell index. An entry exists
        /// only between press-down and press-up.
        /// </summary>
        private readonly Dictionary<int, Vector2> pressedSpellDirections = new Dictionary<int, Vector2>();

        public void RegisterSpellController(IArenaHero hero)
        {
            this.hero = hero;
            attackDirection = Vector2.zero;
            pressedSpellDirections.Clear();

            // Index -1 marks the normal attack, which is not in hero.Spells.
            normalAttackController.SetData(-1, hero.GetNormalAttackSpell());
            normalAttackController.onPressDown = index => attackDirection = Vector2.zero;
            normalAttackController.onDragging = OnAttackDragging;
            normalAttackController.onPressUp = OnAttackPressUp;

            foreach (SpellControllerSet set in spellControllerSets)
            {
                // Hides every control in every set first, so controls left from a previously
                // registered hero don't stay visible.
                foreach (BaseSpellUIVirtualController controller in set.spellControllers) controller.gameObject.SetActive(false);
            }
            // An exact character id match wins; otherwise the set with a null or empty id is used.
            // If neither exists, Find returns null and reading spellControllers throws.
            spellControllers = (Array.Find(spellControllerSets, set => set.characterId == hero.CharacterId)
                ?? Array.Find(spellControllerSets, set => string.IsNullOrEmpty(set.characterId))).spellControllers;
            for (int i = 0; i < spellControllers.Length; i++)
            {
                BaseSpellUIVirtualController controller = spellControllers[i];
                // For example, a hero with 2 spells and 3 controls shows and binds controls 0 and
                // 1, and leaves control 2 hidden and unbound.
                controller.gameObject.SetActive(i < hero.Spells.Count);
                if (i >= hero.Spells.Count) continue;
                controller.SetData(i, hero.Spells[i]);
                controller.onPressDown = index => pressedSpellDirections[index] = Vector2.zero;
                controller.onDragging = (index, direction) => pressedSpellDirections[index] = direction;
                controller.onPressUp = OnSpellPressUp;
            }
        }

        private void OnAttackDragging(int index, Vector2 direction)
        {
            attackDirection = direction;
            SendInput(UserInputType.Attack, new AttackInputData(direction, (int)AttackInputData.AttackInputStatus.holding));
        }

        private void OnAttackPressUp(int index, bool isInRange)
        {
            SendInput(UserInputType.Attack, new AttackInputData(attackDirection, (int)AttackInputData.AttackInputStatus.release));
            attackDirection = Vector2.zero;
        }

        private void OnSpellPressUp(int index, bool isInRange)
        {
            // Ignores a release with no matching press, and removes the entry so one press casts
            // at most once.
            if (!pressedSpellDirections.Remove(index, out Vector2 direction)) return;
            // A control whose IsButtonSpell is false casts whatever isInRange is.
            if (!isInRange && spellControllers[index].IsButtonSpell()) return;
            SendInput(UserInputType.CastSpell, new CastSpellInputData(index, direction));
        }

        private void SendInput(UserInputType inputType, object inputData)
        {
            // Input is dropped while no hero is registered, the hero is dead or no game controller
            // exists.
            if (hero == null || hero.IsDead() || AGameController.Instance == null) return;
            ArenaNetworkPlayer localPlayer = AGameController.Instance.LocalPlayer;
            InputHandler inputHandler = localPlayer != null ? localPlayer.GetComponentInChildren<InputHandler>() : null;
            if (inputHandler != null)
            {
                inputHandler.HandleInput(new UserInputData { inputType = inputType, inputData = inputData });
            }
        }
    }
}
