/*
 * Draws one hero avatar in a kill-log row: team colour and background are set at once, and the
 * icon sprite loads asynchronously.
 */
using CombatSystem.Core;
using deVoid.UIFramework;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.SolePvpGameplay
{
    public class KillLogHeroAvatar : MonoBehaviour
    {
        [SerializeField] private Image frame;

        [SerializeField] private Color redColor;

        [SerializeField] private Color blueColor;
        
        [SerializeField] private Image background;

        [SerializeField] private Sprite redBackground;

        [SerializeField] private Sprite blueBackground;

        [SerializeField] private Image imageAvatarCharacter;
        
        /// <summary>
        /// Returns before the icon loads; the previous sprite stays visible until the load
        /// finishes.
        /// </summary>
        public void SetData(string avatarIconPath, bool isRedTeam)
        {
            frame.color = isRedTeam ? redColor : blueColor;
            
            background.sprite = isRedTeam ? redBackground : blueBackground;
            
            ApplyAvatarIcon(avatarIconPath);
        }

        private async void ApplyAvatarIcon(string avatarIconPath)
        {
            try
            {
                Sprite sprite = await ArenaServiceLocator.GetService<IGraphicLoader>().LoadSpriteAsync(avatarIconPath);
                // A null sprite keeps the current icon instead of clearing it.
                if (sprite == null) return;
                imageAvatarCharacter.sprite = sprite;
            }
            catch (System.Exception e)
            {
                // Load failures are logged, and the icon is left unchanged.
                Debug.LogError(e);
            }
        }
    }
}
