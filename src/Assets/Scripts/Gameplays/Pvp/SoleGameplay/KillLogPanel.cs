/*
 * Shows a short-lived kill feed: each ShowKillLog call spawns a row at the end of the holder and
 * destroys it two seconds later.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class KillLogPanel : MonoBehaviour
    {
        [SerializeField] private RectTransform killLogHolder;

        [SerializeField] private KillLogItem prefab;

        public void ShowKillLog(ShowKillLogData data)
        {
            KillLogItem item = Instantiate(prefab, killLogHolder);
            // Making it the last sibling puts the newest entry at the end of the layout.
            item.transform.SetAsLastSibling();
            item.SetData(data.suspectUserName, data.heroSuspectId, data.isSuspectRedTeam, data.heroSuspectWeaponId, data.victimUserName, data.heroVictimId, data.isVictimRedTeam);
            HideLogItem(item, 2000);
        }

        private async void HideLogItem(KillLogItem item, int delay)
        {
            try
            {
                // Waits 2000 ms; any exception during the wait or the destroy is dropped silently.
                await UniTask.Delay(delay);
                Destroy(item.gameObject);
            }
            catch (Exception)
            {
            }
        }
    }
}
