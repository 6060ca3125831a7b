namespace ArenaMode.CoreGameplay.Character
{
    public class LyAttackSpell : GunAttackSpell
    {
        private bool isEnhanced;

        public void SetEnhanced(bool value)
        {
            isEnhanced = value;
        }

        protected override void ConsumeBullet()
        {
            // While enhanced, firing costs no bullet.
            if (!isEnhanced) base.ConsumeBullet();
        }

        protected override void ApplyEffect(IArenaEntity entity, IArenaProjectile projectile)
        {
            // Alive state is read before the hit, so only the hit that kills fires the kill
            // callback, not hits on an already dead character.
            bool wasAlive = entity is ArenaCharacter character && !character.IsDead();
            base.ApplyEffect(entity, projectile);
            if (wasAlive && ((ArenaCharacter)entity).IsDead())
            {
                (SpellOwner as LyHero)?.onNormalAttackSpellKill?.Invoke();
            }
        }
    }
}
