/*
 * Holds the bars and texts shown above a unit's head, and places that widget at a given position
 * plus a serialized offset.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    public class CharacterHeadUI : MonoBehaviour
    {
        public TMP_Text textUserName;
        public VirtualHpFillerBar virtualHpBar;
        public FillerBar hpBar;
        public TMP_Text textHp;
        public GameObject bulletBarHolder;
        public FillerBar bulletBar;
        public FillerBar reloadBar;
        public TMP_Text textPowerUpCollected;
        [SerializeField]
        private Vector3 offset;

        public void SetPosition (Vector3 position)
        {
            transform.position = position + offset;
        }

        private void LateUpdate ()
        {
            // This runs after movement each frame, so the widget keeps a fixed world rotation
            // instead of turning with its parent.
            transform.rotation = Quaternion.identity;
        }

        public void Active (bool value)
        {
            gameObject.SetActive(value);
        }
    }
}
