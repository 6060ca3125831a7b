/*
 * Plain data classes that content JSON is deserialized into, one for each content kind. Each
 * implements the read-only interface that game code reads through. ArenaSpellData holds the values
 * common to all spells. Its subclasses add public fields for particular spells, and the loader
 * picks one by an item's Type name. Settable properties and public fields let the deserializer
 * fill them.
 */
using System.Collections.Generic;
using Core.Gameplay.Spell;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    /// <summary>
    /// ID and EntityLogicController are shared by every kind. JsonContentProvider joins the ID with
    /// the section name to build the lookup key.
    /// </summary>
    public abstract class ContentData
    {
        public string ID { get; set; }
        public string EntityLogicController { get; set; }
    }

    /// <summary>
    /// An item in the spells section is loaded as this class when it has no Type. Otherwise the
    /// subclass whose name is given in Type is created.
    /// </summary>
    public class ArenaSpellData : ContentData, IArenaSpellData
    {
        public string IconPath { get; set; }
        public string IndicatorId { get; set; }
        public int Cooldown { get; set; }
        public int CastDuration { get; set; }
        public int CastTriggerFrame { get; set; }
        public int ChannelDuration { get; set; }
        public string CastAnimation { get; set; }
        public string FinishCastAnimation { get; set; }
        public string ChannelAnimation { get; set; }
        public string FinishChannelAnimation { get; set; }
        public float CastRange { get; set; }
        public float FlatDamage { get; set; }
        public float DamageScale { get; set; }
        public bool AbleToCancelWhileExecuting { get; set; }
        public bool LockCastMovement { get; set; }
        public bool LockCastRotation { get; set; }
        public bool LockChannelMovement { get; set; }
        public bool LockChannelRotation { get; set; }
    }

    /// <summary>
    /// Newtonsoft's ToObject fills public fields as well as properties, so JSON keys must match
    /// these names; by default the match ignores case.
    /// </summary>
    public class RangeAttackSpellData : ArenaSpellData
    {
        public string projectileId;
        public Vector3 projectileOffset;
        public int maxBullet;
        public int reloadDuration;
        public float missRate;
        public float critRate;
        public float critDamageScale;
    }

    /// <summary>
    /// It is only created when a spells item's Type is exactly this class name, because the loader
    /// prefixes the name with this namespace.
    /// </summary>
    public class LySkill2Data : ArenaSpellData
    {
        public string vfxShieldId;
        public float virtualHpPercent;
    }

    public class LySkill3Data : ArenaSpellData
    {
        public float bonusAttackSpeed;
        public float bonusAttackFlatDamage;
        public float bonusAttackPercentDamage;
        public float bonusMoveSpeedPercent;
        public int maxBonusDuration;
        public int killBonusDuration;
    }

    public class BuckSkill1Data : ArenaSpellData
    {
        public string buffEffectId;
    }

    public class BufenoSkill2Data : ArenaSpellData
    {
        public string shieldBuffId;
        public string knockBackBuffId;
        public float aoeRadius;
    }

    public class BufenoSkill3Data : ArenaSpellData
    {
        public SingleLayer dashingLayer;
        public float speedAccelerate;
        public int maxSpeedScale;
        public string selfKnockbackBuffId;
    }

    public class FoxSkill1Data : ArenaSpellData
    {
        public SingleLayer dashLayer;
        public float dashSpeed;
        public int distancePerTrail;
        public string trailProjectileID;
        public int trailLifeTime;
        public string burnBuffID;
    }

    public class FoxSkill2Data : ArenaSpellData
    {
        public int playAoeFrame;
        public string aoeVfxId;
        public string bonusBuffId;
        public float aoeRadius;
        public string knockbackBuffId;
    }

    public class FoxSkill3Data : ArenaSpellData
    {
        public Vector3 bombPositionOffset;
        public string bombProjectileID;
        public float bombSpeed;
        public string bombBlowVfxId;
        public float aoeRadius;
    }

    /// <summary>
    /// Stores a layer by name and resolves its index on each read. LayerMask.NameToLayer returns -1
    /// for a name that matches no defined layer.
    /// </summary>
    public class SingleLayer
    {
        public string layerName;
        public int LayerIndex => LayerMask.NameToLayer(layerName);
    }

    public class ArenaCharacterData : ContentData, IArenaCharacterData
    {
        public string Name { get; set; }
        public string IconPath { get; set; }
        public string ModelCode { get; set; }
        public string AnimatorCode { get; set; }
        /// <summary>
        /// Read from a JSON object whose keys are CharacterStatType member names, which Newtonsoft
        /// converts to the enum.
        /// </summary>
        public Dictionary<CharacterStatType, float> BaseStats { get; set; }
        public string NormalAttackSpellId { get; set; }
        public List<string> SpellIds { get; set; }
    }

    public class EquipmentData : ContentData, IEquipmentData
    {
        public string IconPath { get; set; }
        public string GraphicCode { get; set; }
        public string OverrideAnimationSuffix { get; set; }
        public IEnumerable<KeyValuePairData> AdditionalDatas { get; set; }
    }

    public class ProjectileData : ContentData, IProjectileData
    {
        public float Speed { get; set; }
        public int LifeTime { get; set; }
        public float Radius { get; set; }
    }

    public class ArenaBuffData : ContentData, IArenaBuffData
    {
        public int Duration { get; set; }
        public float Value { get; set; }
        public List<CharacterStatModifier> StatModifiers { get; set; }
    }

    public class ArenaVfxData : ContentData, IArenaVfxData
    {
        public bool UseNetwork { get; set; }
        public int LifeTime { get; set; }
    }

    public class MapPropData : ContentData, IMapPropData
    {
        public float MaxHP { get; set; }
        public bool PreventBulletGoThrough { get; set; }
        public string PowerUpId { get; set; }
        public float Radius { get; set; }
    }

    public class PowerUpEntityData : ContentData, IPowerUpEntityData
    {
        public string PowerUpBuffID { get; set; }
    }

    /// <summary>
    /// Doesn't derive from ContentData, so it declares its own ID and has no EntityLogicController.
    /// The loader still keys it by the JSON item's ID.
    /// </summary>
    public class SpellIndicatorData : ISpellIndicatorData
    {
        public string ID { get; set; }
        public string IndicatorPath { get; set; }
    }
}
