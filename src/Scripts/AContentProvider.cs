/*
 * Serves as the scene-wide lookup for game content definitions: subclasses resolve spells,
 * characters, equipment, projectiles, buffs, props, effects, power-ups and indicators from a
 * string id, and the first provider to wake becomes Instance.
 */
using UnityEngine;

namespace ArenaMode
{
    public abstract class AContentProvider : MonoBehaviour
    {
        public abstract IArenaSpellData GetSpellData(string id);
        public abstract IArenaCharacterData GetCharacterData(string id);
        public abstract IEquipmentData GetEquipmentData(string id);
        public abstract IProjectileData GetProjectileData(string id);
        public abstract IArenaBuffData GetBuffData(string id);
        public abstract IMapPropData GetMapPropData(string id);

        public abstract IArenaVfxData GetVfxData(string vfxId);
        public abstract IPowerUpEntityData GetPowerUpEntityData(string id);
        public abstract ISpellIndicatorData GetIndicatorData(string id);

        public static AContentProvider Instance { get; protected set; }

        protected virtual void Awake()
        {
            // A second provider destroys its own GameObject, so the first one to wake stays as
            // Instance until it is itself destroyed.
            if (Instance == null) Instance = this;
            else Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
