/*
 * Result screen for the deVoid UI framework: shows victory or defeat, the final position and a 3D
 * render of the character with its weapon. These are refilled each time properties are set. Button
 * listeners are attached in AddListeners and detached in RemoveListeners.
 */
using System;
using deVoid.UIFramework;
using Doozy.Runtime.Signals;
using Helper.Singleton;
using TMPro;
using UltimateGameKit.Content;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.SolePvpGameplay
{
    /// <summary>
    /// Payload passed on open; the fields carry the same values as ArenaEndGameWindowData.
    /// </summary>
    [System.Serializable]
    public class EndGameWindowProperties : WindowProperties
    {
        public string characterId;
        public int characterSkinId;
        public string weaponId;
        public bool isWin;
        public int position;
    }
    
    public class EndGameWindow : AWindowController<EndGameWindowProperties>
    {
        [SerializeField] private Image imageTitle;

        [SerializeField] private Sprite victorySprite;

        [SerializeField] private Sprite defeatSprite;
        
        [Space]
        [SerializeField] private TMP_Text textTop;

        [SerializeField] private TMP_Text textElo;

        [Space]
        [SerializeField] private UltimateButton buttonMenu;

        [SerializeField] private UltimateButton buttonFindMatch;
        
        [Space]
        [SerializeField] private RawImage imageCharacter;
        
        [SerializeField] private Character3DRenderer characterRenderer;

        protected override void OnPropertiesSet()
        {
            base.OnPropertiesSet();
            // isWin picks the title sprite; position shows as plain text.
            imageTitle.sprite = Properties.isWin ? victorySprite : defeatSprite;
            textTop.text = Properties.position.ToString();
            RenderCharacter();
        }

        private void RenderCharacter()
        {
            characterRenderer.ShowCharacter(Properties.characterId, Properties.characterSkinId, Properties.weaponId, 1);
            // Reads OutputTexture right after the call. This works because ShowCharacter creates
            // the texture before its first await, unless characterId is empty.
            imageCharacter.texture = characterRenderer.OutputTexture;
        }

        /// <summary>
        /// Subscribed here and removed in RemoveListeners; both methods must list the same
        /// handlers.
        /// </summary>
        protected override void AddListeners()
        {
            buttonMenu.onClick.AddListener(OnMenuClicked);
            buttonFindMatch.onClick.AddListener(OnFindMatchClicked);
        }

        protected override void RemoveListeners()
        {
            buttonMenu.onClick.RemoveListener(OnMenuClicked);
            buttonFindMatch.onClick.RemoveListener(OnFindMatchClicked);
        }

        private void OnMenuClicked()
        {
        }

        private void OnFindMatchClicked()
        {
            
        }
    }
}
