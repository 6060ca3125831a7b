/*
 * Hero built on ArenaCharacter. InitializeHero sets stats and full HP, builds the normal attack
 * and the listed spells on the server, then asks clients to load the model and animator. Input
 * calls Attack or CastSpell, which share TryCast to check readiness and to interrupt a cancellable
 * spell already casting. Each Refresh ticks the base character, the facing timer and every spell.
 * Die stops the cast and deactivates the spells before the shared death steps.
 */
using System;
using System.Collections.Generic;
using CombatSystem.Core;
using Core.Gameplay.Spell;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class ArenaHero : ArenaCharacter, IArenaHero
    {
        private readonly List<IArenaSpell> spells = new List<IArenaSpell>();
        private IArenaSpell normalAttackSpell;
        private IArenaEntity faceTarget;
        private Vector3 faceDirection;
        private float faceTime;
        private bool isAttacking;
        private Vector3 attackDirection;

        public IReadOnlyList<IArenaSpell> Spells => spells;
        public string CharacterId { get; private set; }

        public IArenaSpell GetNormalAttackSpell()
        {
            return normalAttackSpell;
        }

        public void InitializeHero(IEquipmentData weapon, IArenaCharacterData characterData, int skinId)
        {
            CharacterId = characterData.ID;
            Stats.SetBaseValues(characterData.BaseStats);
            Attributes.SetCurrentHp(Stats.GetStatTotal(CharacterStatType.HP));
            // A missing weapon passes null additional data to the normal attack.
            normalAttackSpell = CreateSpell(characterData.NormalAttackSpellId, weapon?.AdditionalDatas);
            foreach (var spellId in characterData.SpellIds)
            {
                var spell = CreateSpell(spellId, null);
                // Spells that fail to build are skipped, so Spells indexes only the ones created,
                // which shifts later indices.
                if (spell != null) spells.Add(spell);
            }
            // Only ids are sent, and each client looks the data up itself.
            ClientRpcLoadGraphic(characterData.ID, weapon?.ID, skinId);
        }

        [ObserversRpc]
        private async void ClientRpcLoadGraphic(string characterId, string weaponId, int skinId)
        {
            var loader = ArenaServiceLocator.GetService<IGraphicLoader>();
            var characterData = AContentProvider.Instance.GetCharacterData(characterId);
            if (loader == null || characterData == null || graphic == null) return;
            // The model key is the model code, an underscore and the skin id padded to two digits,
            // so skin 3 gives "_03".
            var model = await loader.LoadCharacterModelAsync($"{characterData.ModelCode}_{skinId:00}");
            if (model == null) return;
            model = Instantiate(model, graphic.transform);
            // With no weapon data the suffix is null, and the plain animator code is used.
            var animatorCode = characterData.AnimatorCode + AContentProvider.Instance.GetEquipmentData(weaponId)?.OverrideAnimationSuffix;
            var animatorController = await loader.LoadAnimatorAsync(animatorCode);
            if (entityAnimator == null || model == null) return;
            // Adds an Animator when the loaded model lacks one.
            if (!model.TryGetComponent(out Animator animator)) animator = model.AddComponent<Animator>();
            entityAnimator.SetAnimator(animator, animatorController);
        }

        private IArenaSpell CreateSpell(string spellId, IEnumerable<KeyValuePairData> additionalData)
        {
            var data = AContentProvider.Instance.GetSpellData(spellId);
            var spell = data == null ? null : AGameController.Instance.CreateSpell(data.EntityLogicController);
            if (spell == null)
            {
                Debug.LogWarning($"Cannot create spell {spellId}");
                return null;
            }
            // Spells that are components move under the hero, keeping their local transform.
            if (spell is Component component) component.transform.SetParent(transform, false);
            spell.SetSpellOwner(this);
            spell.LoadSpellData(data);
            spell.LoadAdditionalData(additionalData);
            spell.SetActive(true);
            return spell;
        }

        public void SetAttacking(Vector3 direction)
        {
            isAttacking = true;
            attackDirection = direction;
        }

        public void SetStopAttacking()
        {
            isAttacking = false;
        }

        public void Attack(Vector3 direction, bool autoAim)
        {
            // Auto-aim sends a zero direction instead of the input, and no target is given.
            TryCast(normalAttackSpell, autoAim ? Vector3.zero : direction);
        }

        public void CastSpell(int spellIndex, Vector3 direction, bool autoAim)
        {
            // Out-of-range indices are ignored.
            if (spellIndex >= 0 && spellIndex < spells.Count) TryCast(spells[spellIndex], autoAim ? Vector3.zero : direction);
        }

        private void TryCast(IArenaSpell spell, Vector3 direction)
        {
            if (spell == null || IsDead() || !spell.CanCast()) return;
            // A different spell that is already casting must allow cancelling, or the new cast is
            // dropped. Recasting the same spell skips this check.
            if (castingSpell != null && castingSpell != spell)
            {
                if (!castingSpell.CanCancel()) return;
                castingSpell.Interrupt();
                SetCastingSpell(null);
            }
            spell.Execute(direction);
        }

        public void FaceToEntityForAWhile(IArenaEntity target, float seconds)
        {
            faceTarget = target;
            faceTime = seconds;
        }

        public void FaceToDirectionForAWhile(Vector3 direction, float seconds)
        {
            faceTarget = null;
            faceDirection = direction;
            faceTime = seconds;
        }

        protected override Vector3? GetFaceDirection()
        {
            if (faceTime > 0f)
            {
                // A null or removed target falls back to the stored faceDirection, which only
                // FaceToDirectionForAWhile sets.
                return faceTarget != null && !faceTarget.IsRemoved ? faceTarget.Transform.Position - Transform.Position : faceDirection;
            }
            // Once the timer runs out, the attack direction takes priority over the movement
            // direction.
            return isAttacking ? attackDirection : base.GetFaceDirection();
        }

        public override void Refresh(float deltaTime)
        {
            base.Refresh(deltaTime);
            if (IsDead()) return;
            // The timer is decremented after the base refresh has already turned the hero, so the
            // last frame still faces. The value can go negative, which the > 0 check treats as
            // expired.
            faceTime -= deltaTime;
            normalAttackSpell?.Refresh(deltaTime);
            foreach (var spell in spells) spell.Refresh(deltaTime);
        }

        public override void LateRefresh(float deltaTime)
        {
            // Runs without the death check that Refresh uses.
            normalAttackSpell?.LateRefresh(deltaTime);
            foreach (var spell in spells) spell.LateRefresh(deltaTime);
        }

        protected override void Die(IArenaEntity suspect)
        {
            // Checked first so that a second death skips interrupting and deactivating again.
            if (IsDead()) return;
            castingSpell?.Interrupt();
            SetCastingSpell(null);
            normalAttackSpell?.SetActive(false);
            foreach (var spell in spells) spell.SetActive(false);
            base.Die(suspect);
        }
    }
}

namespace ArenaMode.CoreGameplay.Character
{
    public class LyHero : ArenaHero
    {
        public Action onNormalAttackSpellKill;
    }
}
