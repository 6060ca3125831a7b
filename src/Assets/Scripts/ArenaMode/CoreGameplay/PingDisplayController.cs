/*
 * Shows the network round-trip time on a text, every half second by default, optionally minus two
 * ticks' worth of time.
 */
using FishNet;
using FishNet.Managing.Timing;
using TMPro;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class PingDisplayController : MonoBehaviour
    {
        private TimeManager timeManager;
        [SerializeField]
        private TMP_Text textPing;
        [SerializeField]
        private bool hideTickRate = true;
        [SerializeField]
        private float updateTickTime = 0.5f;
        private float updateTick;

        public TimeManager TimeManager {
            get {
                if (timeManager == null) {
                    timeManager = InstanceFinder.TimeManager;                    
                }
                return timeManager;
            }
        }

        private void Update()
        {
            updateTick = Mathf.Max(0f, updateTick - Time.deltaTime);
            // The timer starts at zero, so the first frame already updates the text.
            if(updateTick == 0f) {
                updateTick = updateTickTime;
                if(TimeManager == null) {
                    textPing.text = "0 ms";
                    return;
                }
                long ping = TimeManager.RoundTripTime;
                long subtract = 0;
                if (hideTickRate) {
                    // TickDelta is in seconds, so this removes two ticks in milliseconds. For
                    // example, an RTT of 80 at 30 ticks per second subtracts 66 and shows 14 ms.
                    subtract = (long)(TimeManager.TickDelta * 2000);                    
                }

                // The floor of 1 keeps the display from showing zero or negative values.
                ping = (long)Mathf.Max(1, ping - subtract);
                textPing.text = $"{ping} ms"; 
            }
        }
    }
}
