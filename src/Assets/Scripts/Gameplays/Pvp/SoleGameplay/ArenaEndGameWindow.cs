/*
 * Shows the result screen after an arena match: a victory or defeat title, the final position and
 * a 3D render of the player's character holding its weapon. On enable it reads
 * ArenaEndGameWindowData from EventManager, fills the view and hooks the two buttons; on disable
 * it unhooks them. The menu button closes windows through a Doozy signal and then loads the lobby
 * scene.
 */
using Doozy.Runtime.Signals;
using Helper.Singleton;
using UltimateGameKit.Content;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.SolePvpGameplay
{
    public class ArenaEndGameWindowData
    {
        public string characterId;
        public int characterSkinId;
        public string weaponId;
        public bool isWin;
        public int position;
    }
    
    public class ArenaEndGameWindow : Game.UI.UIWindow
    {
        [SerializeField] private Image imageTitle;

        [SerializeField] private Sprite victorySprite;

        [SerializeField] private Sprite defeatSprite;

        [Space]
        [SerializeField] private TMPro.TMP_Text textTop;

        [SerializeField] private TMPro.TMP_Text textElo;

        [Space]
        [SerializeField] private UltimateButton buttonMenu;

        [SerializeField] private UltimateButton buttonFindMatch;
        
        [Space]
        [SerializeField] private RawImage imageCharacter;
        
        [SerializeField] private Character3DRenderer characterRenderer;

        /// <summary>
        /// Cached on enable so RenderCharacter reads the same data.
        /// </summary>
        private ArenaEndGameWindowData properties;

        protected override void OnEnabled()
        {
            base.OnEnabled();
            
            properties = EventManager.GetData<ArenaEndGameWindowData>(ArenaActionPhase.EndGameData);
            imageTitle.sprite = properties.isWin ? victorySprite : defeatSprite;
            // Position is shown as a bare number, e.g. 2 becomes "2".
            textTop.text = properties.position.ToString();
            RenderCharacter();
            
            // Added on every enable and removed on disable; keeping the pair symmetric stops a
            // click firing twice after the window reopens.
            buttonMenu.onClick.AddListener(OnMenuClicked);
            buttonFindMatch.onClick.AddListener(OnFindMatchClicked);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            buttonMenu.onClick.RemoveListener(OnMenuClicked);
            buttonFindMatch.onClick.RemoveListener(OnFindMatchClicked);
        }

        private void RenderCharacter()
        {
            characterRenderer.ShowCharacter(properties.characterId, properties.characterSkinId, properties.weaponId, 1);
            // ShowCharacter creates the render texture before its first await, so OutputTexture is
            // already set here even though the model loads later. With an empty characterId it
            // returns before that, and the texture can still be null.
            imageCharacter.texture = characterRenderer.OutputTexture;
        }
        
        private void OnMenuClicked()
        {
            // Windows are closed first, then the lobby loads with a loading screen that hides
            // itself.
            Signal.Send(StreamId.Window.CLOSE, "");
            GameSceneManager.Instance.LoadScene(new CombatSystem.Content.SceneLoadParameters()
            {
                SceneType = SceneNameType.Lobby,
                ShowLoadingScreen = true,
                AutoHideLoadingScreen = true
            });
        }

        private void OnFindMatchClicked()
        {
        }
    }
}
