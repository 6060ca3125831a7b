/*
 * Read-only views of content data for game code. The classes in ContentData implement them, and
 * JsonContentProvider returns items through them.
 */
using System.Collections.Generic;
using ArenaMode.CoreGameplay;
using Core.Gameplay.Spell;

namespace ArenaMode
{
    // Durations in ms, distances and speeds in world units (per second) unless a field says otherwise.
    public interface IArenaSpellData
    {
        /// <summary>
        /// JsonContentProvider indexes the item under this ID within its section.
        /// </summary>
        string ID { get; }
        /// <summary>
        /// Per the IArenaSpell note, this string is passed to CreateSpell to make the spell's
        /// logic.
        /// </summary>
        string EntityLogicController { get; }
        string IconPath { get; }
        string IndicatorId { get; }
        int Cooldown { get; }
        int CastDuration { get; }
        int CastTriggerFrame { get; }
        int ChannelDuration { get; }
        string CastAnimation { get; }
        string FinishCastAnimation { get; }
        string ChannelAnimation { get; }
        string FinishChannelAnimation { get; }
        float CastRange { get; }
        float FlatDamage { get; }
        float DamageScale { get; }
        bool AbleToCancelWhileExecuting { get; }
        bool LockCastMovement { get; }
        bool LockCastRotation { get; }
        bool LockChannelMovement { get; }
        bool LockChannelRotation { get; }
    }

    /// <summary>
    /// Exposes no ID; a lookup uses the indicators section key built from the JSON item's ID.
    /// </summary>
    public interface ISpellIndicatorData
    {
        string IndicatorPath { get; }
    }

    public interface IArenaCharacterData
    {
        string ID { get; }
        string EntityLogicController { get; }
        string Name { get; }
        string IconPath { get; }
        string ModelCode { get; }
        string AnimatorCode { get; }
        /// <summary>
        /// Null when the JSON item has no such key, since the deserializer leaves missing
        /// properties at their default.
        /// </summary>
        Dictionary<CharacterStatType, float> BaseStats { get; }
        string NormalAttackSpellId { get; }
        List<string> SpellIds { get; }
    }

    public interface IEquipmentData
    {
        string ID { get; }
        string IconPath { get; }
        string GraphicCode { get; }
        string OverrideAnimationSuffix { get; }
        /// <summary>
        /// Per the IArenaSpell note, passed to the normal attack spell through LoadAdditionalData.
        /// </summary>
        IEnumerable<KeyValuePairData> AdditionalDatas { get; }
    }

    /// <summary>
    /// Has no members; ArenaEquipment implements it only as a marker.
    /// </summary>
    public interface IEquipment
    {
    }

    /// <summary>
    /// Has no ID member, so a projectile is found by passing its ID to GetProjectileData.
    /// </summary>
    public interface IProjectileData
    {
        string EntityLogicController { get; }
        float Speed { get; }
        int LifeTime { get; }
        float Radius { get; }
    }

    // Value: ShieldBuff = virtual HP in % of max HP, KnockbackBuff = push distance over Duration,
    // BurnBuff = damage per second; StatBonusBuff (also power-ups) applies StatModifiers. Duration -1 = until removed.
    public interface IArenaBuffData
    {
        string ID { get; }
        string EntityLogicController { get; }
        int Duration { get; }
        float Value { get; }
        List<CharacterStatModifier> StatModifiers { get; }
    }

    public interface IArenaVfxData
    {
        string EntityLogicController { get; }
        bool UseNetwork { get; }
        int LifeTime { get; }
    }

    public interface IMapPropData
    {
        string EntityLogicController { get; }
        float MaxHP { get; }
        bool PreventBulletGoThrough { get; }
        string PowerUpId { get; }
        float Radius { get; }
    }

    public interface IPowerUpEntityData
    {
        string ID { get; }
        string EntityLogicController { get; }
        string PowerUpBuffID { get; }
    }
}
