/*
 * Declares the core gameplay event IDs, one static EventDispatcher shared by everything that posts
 * or listens to them, and the payload classes sent with them, plus small time and math helpers.
 * Each payload is a plain holder whose constructor copies its arguments into public fields. The
 * event ID tells a listener which payload to expect, as when crates post CreatePowerUp with a
 * CreatePowerUpEventData.
 */
using System;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public enum CoreGameplayEventID
    {
        CharacterDie,
        CreatePowerUp,
        EntityTakeBuff,
        EntityTakeDamage,
        ShowVfx,
        EntityBushVisionChange
    }

    public static class CoreGamePlayEventManager
    {
        /// <summary>
        /// A single instance for the whole process; being static, it outlives any scene or object.
        /// </summary>
        public static readonly EventDispatcher coreGameplayEventDispatcher = new EventDispatcher();
    }

    public class TakeDamageData
    {
        public IArenaEntity from;
        public IArenaEntity target;
        public float damage;
        public bool isCritical;
        public bool isMissed;

        public TakeDamageData(IArenaEntity from, IArenaEntity target, float damage, bool isCritical, bool isMissed)
        {
            this.from = from;
            this.target = target;
            this.damage = damage;
            this.isCritical = isCritical;
            this.isMissed = isMissed;
        }
    }

    public class TakeBuffData
    {
        public IArenaEntity source;
        public IArenaEntity target;
        public string buffId;
        /// <summary>
        /// Null when the buff carries no direction, which is the constructor's default.
        /// </summary>
        public Vector3? direction;

        public TakeBuffData(IArenaEntity source, IArenaEntity target, string buffId, Vector3? direction = null)
        {
            this.source = source;
            this.target = target;
            this.buffId = buffId;
            this.direction = direction;
        }
    }

    public class ShowVfxData
    {
        public string vfxId;
        public Vector3 position;
        public Quaternion rotation;
        public IArenaEntity owner;
        public Action<IArenaVfxHandler> onCreated;

        public ShowVfxData(string vfxId, Vector3 position, Quaternion rotation, IArenaEntity owner = null,
            Action<IArenaVfxHandler> onCreated = null)
        {
            this.vfxId = vfxId;
            this.position = position;
            this.rotation = rotation;
            this.owner = owner;
            this.onCreated = onCreated;
        }
    }

    public class CharacterDieData
    {
        public IArenaEntity suspect;
        public IArenaEntity victim;

        public CharacterDieData(IArenaEntity suspect, IArenaEntity victim)
        {
            this.suspect = suspect;
            this.victim = victim;
        }
    }

    public class CreatePowerUpEventData
    {
        public string powerUpId;
        public Vector3 position;

        public CreatePowerUpEventData(string powerUpId, Vector3 position)
        {
            this.powerUpId = powerUpId;
            this.position = position;
        }
    }

    public delegate void OnPowerUpCountChanged(int count);

    public static class TimeUtil
    {
        public static long ToTimestampSeconds(DateTime time)
        {
            // Converting to UTC first makes local and UTC DateTimes of the same instant give the
            // same seconds; a DateTime of Unspecified kind is treated as local by ToUniversalTime.
            return new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();
        }
    }
}

namespace Helper.Math
{
    public static class MathHelper
    {
        public static UnityEngine.Quaternion ConvertDirectionToQuaternionOXZ(UnityEngine.Vector3 direction)
        {
            // A direction with no horizontal part, such as straight up or zero, has no yaw, so
            // identity is returned.
            if (direction.x == 0f && direction.z == 0f) return UnityEngine.Quaternion.identity;
            // Yaw is measured from +Z toward +X, and y is ignored: (1,0,0) gives 90° and (0,0,-1)
            // gives 180°.
            return UnityEngine.Quaternion.Euler(0f, UnityEngine.Mathf.Atan2(direction.x, direction.z) * UnityEngine.Mathf.Rad2Deg, 0f);
        }

        public static float Random(float min, float max)
        {
            // Unity's float Range, which includes both ends.
            return UnityEngine.Random.Range(min, max);
        }

        // Whether the position lies within the area's bounds seen from above (height ignored).
        public static bool IsInsideOXZ(UnityEngine.Bounds area, UnityEngine.Vector3 position)
        {
            // Points exactly on an edge count as inside.
            return position.x >= area.min.x && position.x <= area.max.x && position.z >= area.min.z && position.z <= area.max.z;
        }
    }
}
