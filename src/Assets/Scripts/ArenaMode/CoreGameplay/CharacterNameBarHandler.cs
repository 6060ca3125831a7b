/*
 * Sets the name text above a character's head and colors it by team, finding the head widget among
 * its children on first use.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class CharacterNameBarHandler : MonoBehaviour
    {
        private CharacterHeadUI headUI;
        [SerializeField]
        private Color colorRed;
        [SerializeField]
        private Color colorBlue;

        /// <summary>
        /// Cached after the first successful lookup; while none is found, each access searches the
        /// children again.
        /// </summary>
        private CharacterHeadUI HeadUI {
            get {
                if (headUI == null) {
                    headUI = GetComponentInChildren<CharacterHeadUI>();
                }

                return headUI;
            }
        }

        public void SetName(string name)
        {
            HeadUI.textUserName.text = name;
        }

        public void SetColor (bool isRedTeam) {
            HeadUI.textUserName.color = isRedTeam ? colorRed : colorBlue;
        }
    }
}
