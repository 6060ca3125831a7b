/*
 * Shows the number of power-ups a unit has collected above its head. The text stays hidden until a
 * count change arrives, and whenever the count is zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    [RequireComponent(typeof(PowerUpCollector))]
    public class PowerUpCollectorUIHandler : MonoBehaviour
    {
        private CharacterHeadUI headUI;
        private PowerUpCollector powerUpCollector;

        private CharacterHeadUI HeadUI {
            get {
                if (headUI == null) {
                    headUI = GetComponentInChildren<CharacterHeadUI>();
                }
                return headUI;
            }
        }

        private void Awake()
        {
            HeadUI.textPowerUpCollected.gameObject.SetActive(false);
            powerUpCollector = GetComponent<PowerUpCollector>();
            // Subscribed in Awake and removed in OnDestroy, so the handler lasts exactly as long
            // as this object.
            powerUpCollector.onPowerUpCountChanged += OnPowerUpCountChanged;
        }

        private void OnDestroy()
        {
            powerUpCollector.onPowerUpCountChanged -= OnPowerUpCountChanged;
        }

        private void OnPowerUpCountChanged(int count)
        {
            // A count of 0 hides the text; any other count, including a negative one, shows it.
            HeadUI.textPowerUpCollected.gameObject.SetActive(count != 0);
            HeadUI.textPowerUpCollected.text = count.ToString();
        }
    }
}
