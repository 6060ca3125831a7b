/*
 * Holds one shared static dispatcher for PvP gameplay events, an enum of event ids, and the
 * payload classes sent with those events. The payloads cover opening a window by name with its
 * properties, closing a window by name, and kill log entries. ShowKillLogData only copies its
 * constructor arguments: the suspect and victim hero ids, their user names, the suspect's weapon
 * id and each side's team flag.
 */
using deVoid.UIFramework;

namespace ArenaMode.SolePvpGameplay
{
    public enum PvpGameplayEventID
    {
        OpenWindow,
        CloseWindow,
        UIShowKillLog,
        UIPetoAliveCountUpdate
    }

    public static class PvpGameplayEventManager
    {
        /// <summary>
        /// Static readonly, so every caller shares this one instance.
        /// </summary>
        public static readonly EventDispatcher pvpGameplayEventDispatcher = new EventDispatcher();
    }

    public class OpenWindowEventData
    {
        public string windowName;
        public WindowProperties properties;
    }

    public class CloseWindowEventData
    {
        public string windowName;
    }

    public class ShowKillLogData
    {
        public string heroSuspectId;
        public string heroVictimId;
        public string suspectUserName;
        public string victimUserName;
        public string heroSuspectWeaponId;
        public bool isSuspectRedTeam;
        public bool isVictimRedTeam;

        public ShowKillLogData(string heroSuspectId, string heroVictimId, string suspectUserName, string victimUserName,
            string heroSuspectWeaponId, bool isSuspectRedTeam, bool isVictimRedTeam)
        {
            this.heroSuspectId = heroSuspectId;
            this.heroVictimId = heroVictimId;
            this.suspectUserName = suspectUserName;
            this.victimUserName = victimUserName;
            this.heroSuspectWeaponId = heroSuspectWeaponId;
            this.isSuspectRedTeam = isSuspectRedTeam;
            this.isVictimRedTeam = isVictimRedTeam;
        }
    }
}
