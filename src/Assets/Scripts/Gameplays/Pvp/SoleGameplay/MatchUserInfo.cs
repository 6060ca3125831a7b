/*
 * One player card on the start screen: a team background, the user and character names, and a
 * character icon loaded asynchronously.
 */
using CombatSystem.Core;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ArenaMode.SolePvpGameplay
{
    public class MatchUserInfo : MonoBehaviour
    {
        [SerializeField] private Image imageBackground;
        
        [SerializeField] private Sprite redTeamBackground;
        
        [SerializeField] private Sprite blueTeamBackground;

        [SerializeField] private Image imageCharacterIcon;

        [SerializeField] private TMP_Text textUsername;
        
        [SerializeField] private TMP_Text textCharacterName;

        public void SetData(bool isRedTeam, string characterIconPath, string userName, string characterName)
        {
            imageBackground.sprite = isRedTeam ? redTeamBackground : blueTeamBackground;

            textUsername.text = userName;
            textCharacterName.text = characterName;
            
            // Text and background update now; the icon follows when loading ends.
            ApplyCharacterAvatar(characterIconPath);
        }

        private async void ApplyCharacterAvatar(string characterIconPath)
        {
            try
            {
                // The icon is hidden while loading and shown only once a non-null sprite arrives,
                // so a failed or empty load leaves it hidden.
                imageCharacterIcon.gameObject.SetActive(false);
                Sprite sprite = await ArenaServiceLocator.GetService<IGraphicLoader>().LoadSpriteAsync(characterIconPath);
                if (sprite == null) return;
                imageCharacterIcon.sprite = sprite;
                imageCharacterIcon.gameObject.SetActive(true);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }
    }
}
