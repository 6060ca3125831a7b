/*
 * Plain data holders for spell code: sync data naming a spell data id and its network owner, the
 * direction, target and position chosen for an execution, and a serializable string key/value
 * pair.
 */
using System;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class BaseArenaSpellSyncData
    {
        public string spellDataId;
        public NetworkBehaviour owner;
    }

    public class SpellExecuteData
    {
        public Vector3 selectedDirection;
        public IArenaEntity selectedTarget;
        public Vector3 selectPosition;
    }
}

namespace Core.Gameplay.Spell
{
    [Serializable]
    public struct KeyValuePairData
    {
        public string key;
        public string value;
    }
}
