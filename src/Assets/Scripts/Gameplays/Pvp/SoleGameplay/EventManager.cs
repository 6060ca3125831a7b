/*
 * Keeps the latest data emitted for each enum key, replacing earlier data. GetData returns it cast
 * to T, or default when nothing was emitted.
 */
using System;
using System.Collections.Generic;

namespace ArenaMode.SolePvpGameplay
{
    public enum ArenaActionPhase
    {
        StartGameData,
        ActionPhaseData,
        EndGameData
    }

    public static class EventManager
    {
        private static readonly Dictionary<Enum, object> datas = new Dictionary<Enum, object>();

        public static void EmitEvent(Enum key, object data)
        {
            datas[key] = data;
        }

        public static T GetData<T>(Enum key)
        {
            // A stored value of another type makes this cast throw.
            return datas.TryGetValue(key, out var data) ? (T)data : default;
        }
    }
}
