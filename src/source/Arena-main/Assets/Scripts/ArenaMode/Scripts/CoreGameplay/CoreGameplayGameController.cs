/*
 * Base game controller that turns content controller strings into Resources prefabs and
 * instantiates them. For most kinds it also spawns them on the FishNet server before handing back
 * the requested component. One table of event handlers drives both subscribing and unsubscribing
 * on the gameplay dispatcher. Damage events are logged against the attacker and passed to the
 * target, while buff and VFX events look up content data by id, create the controller object and
 * start it. DamageLogger keeps recent hits newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class CoreGameplayGameController : AGameController
    {
        protected ArenaHero localHero;
        protected DamageLogger damageLogger = new DamageLogger();

        // Controller strings name prefabs under Resources; a spawned instance is a server network object.
        public static T CreateObject<T>(string path, Vector3 position, Quaternion rotation, bool spawn) where T : class
        {
            GameObject prefab = string.IsNullOrEmpty(path) ? null : Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                Debug.LogWarning($"No prefab at '{path}'");
                return null;
            }

            GameObject instance = Instantiate(prefab, position, rotation);
            if (spawn) InstanceFinder.NetworkManager.ServerManager.Spawn(instance);
            // If the prefab has no component of type T the result is null, yet the instance stays
            // in the scene and, when spawn is true, is already spawned.
            return instance.GetComponent<T>();
        }

        public override void AddEntityToManager(IArenaEntity arenaEntity)
        {
        }

        public override IArenaSpell CreateSpell(string spellController)
        {
            return CreateObject<IArenaSpell>(spellController, Vector3.zero, Quaternion.identity, true);
        }

        public override IArenaCharacter CreateCharacter(string characterController, Vector3 position, Quaternion rotation)
        {
            return CreateObject<IArenaCharacter>(characterController, position, rotation, true);
        }

        public override IEquipment CreateEquipment(string equipmentController, Vector3 position, Quaternion rotation)
        {
            return CreateObject<IEquipment>(equipmentController, position, rotation, true);
        }

        public override IArenaProjectile CreateProjectile(string projectileController, Vector3 position, Quaternion rotation)
        {
            return CreateObject<IArenaProjectile>(projectileController, position, rotation, true);
        }

        public override IArenaBuff CreateBuff(string buffController)
        {
            return CreateObject<IArenaBuff>(buffController, Vector3.zero, Quaternion.identity, true);
        }

        public override IDynamicMapProp CreateMapProp(string propController, Vector3 position, Quaternion rotation)
        {
            return CreateObject<IDynamicMapProp>(propController, position, rotation, true);
        }

        public override IArenaVfxHandler CreateVfx(string vfxController, bool useNetwork, Vector3 position, Quaternion rotation)
        {
            return CreateObject<IArenaVfxHandler>(vfxController, position, rotation, useNetwork);
        }

        /// <summary>
        /// Across these factories, VFX is the one kind whose network spawn the caller decides.
        /// Spell indicators are never spawned, while spells, characters, equipment, projectiles,
        /// buffs and map props always are.
        /// </summary>
        public override ISpellIndicator CreateSpellIndicator(string indicatorPath)
        {
            return CreateObject<ISpellIndicator>(indicatorPath, Vector3.zero, Quaternion.identity, false);
        }

        /// <summary>
        /// RemoveListeners builds fresh delegates from the same methods. C# delegates over the same
        /// method and instance compare equal, so a dispatcher that removes by equality matches
        /// them.
        /// </summary>
        private (CoreGameplayEventID, Action<object>)[] Listeners()
        {
            return new (CoreGameplayEventID, Action<object>)[]
            {
                (CoreGameplayEventID.CharacterDie, OnCharacterDie),
                (CoreGameplayEventID.CreatePowerUp, OnCreatePowerUp),
                (CoreGameplayEventID.EntityBushVisionChange, OnEntityBushVisionChange),
                (CoreGameplayEventID.EntityTakeDamage, OnEntityTakeDamage),
                (CoreGameplayEventID.EntityTakeBuff, OnEntityTakeBuff),
                (CoreGameplayEventID.ShowVfx, OnShowVfx),
            };
        }

        protected override void RegisterListeners()
        {
            foreach (var (id, listener) in Listeners())
            {
                CoreGamePlayEventManager.coreGameplayEventDispatcher.RegisterListener(id, listener);
            }
        }

        protected override void RemoveListeners()
        {
            foreach (var (id, listener) in Listeners())
            {
                CoreGamePlayEventManager.coreGameplayEventDispatcher.RemoveListener(id, listener);
            }
        }

        protected virtual void OnCharacterDie(object obj)
        {
        }

        protected virtual void OnCreatePowerUp(object obj)
        {
        }

        protected virtual void OnEntityBushVisionChange(object obj)
        {
        }

        protected virtual void OnEntityTakeDamage(object obj)
        {
            TakeDamageData data = (TakeDamageData)obj;
            if (!(data.target is IArenaAttackableEntity target)) return;

            // Missed hits still reach TakeDamage but are not credited to the attacker;
            // non-attackable targets drop the event with nothing logged.
            if (!data.isMissed) damageLogger.Log(data.target, data.from);
            target.TakeDamage(data);
        }

        protected virtual void OnEntityTakeBuff(object obj)
        {
            TakeBuffData data = (TakeBuffData)obj;
            IArenaBuffData buffData = string.IsNullOrEmpty(data.buffId) ? null : AContentProvider.Instance.GetBuffData(data.buffId);
            // Both the buff data and the target must be present before any buff object is created.
            if (buffData == null || data.target == null) return;

            // A missing prefab, or one without IArenaBuff, gives null and Apply is skipped.
            CreateBuff(buffData.EntityLogicController)?.Apply(buffData, data);
        }

        protected virtual void OnShowVfx(object obj)
        {
            ShowVfxData data = (ShowVfxData)obj;
            IArenaVfxData vfxData = string.IsNullOrEmpty(data.vfxId) ? null : AContentProvider.Instance.GetVfxData(data.vfxId);
            if (vfxData == null) return;

            IArenaVfxHandler vfx = CreateVfx(vfxData.EntityLogicController, vfxData.UseNetwork, data.position, data.rotation);
            if (vfx == null) return;

            vfx.Play(vfxData.LifeTime, data.owner);
            // onCreated runs after Play, and not at all when the data or the object is missing.
            data.onCreated?.Invoke(vfx);
        }
    }

    public class DamageLog
    {
        public IArenaEntity target;
        public IArenaEntity from;
        public long time;
    }

    public class DamageLogger
    {
        /// <summary>
        /// Old entries are purged only when a new hit is logged.
        /// </summary>
        private const long KeepSeconds = 10;
        private readonly List<DamageLog> logs = new List<DamageLog>();

        public void Log(IArenaEntity target, IArenaEntity from)
        {
            long now = TimeUtil.ToTimestampSeconds(DateTime.UtcNow);
            // With now = 100, an entry stamped 90 (age 10) stays and one stamped 89 (age 11) goes,
            // since only ages above KeepSeconds are removed.
            logs.RemoveAll(log => now - log.time > KeepSeconds);
            // Inserting at index 0 is what keeps the list newest first.
            logs.Insert(0, new DamageLog { target = target, from = from, time = now });
        }

        // newest first
        public IEnumerable<DamageLog> FilterLog(Func<DamageLog, bool> predicate)
        {
            // No purge happens here, so entries past ten seconds remain until the next Log; ToList
            // returns a snapshot.
            return logs.Where(predicate).ToList();
        }
    }
}
