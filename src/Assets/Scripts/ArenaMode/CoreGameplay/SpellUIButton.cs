/*
 * Binds an on-screen button to one arena spell. It loads the spell's icon, shows a cooldown cover
 * whose fill and seconds count down each frame, shows the aim indicator on press, and reports
 * press and release through the base controller's callbacks. SetData must run before the pointer
 * handlers, since they read Index and Spell. The spell gives cooldown values in milliseconds,
 * which are turned into seconds for the countdown. Subclasses override the state, cooldown and
 * press checks.
 */
using System;
using CombatSystem.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    public class SpellUIButton : BaseSpellUIVirtualController, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private Image spellIcon;
        [SerializeField]
        protected RectTransform background;
        [SerializeField]
        protected Image cooldownCover;
        [SerializeField]
        protected TMPro.TMP_Text textCooldown;
        [SerializeField]
        protected float handleRange = 1;
        [SerializeField]
        protected Image imageBuffFill;
        protected Canvas canvas;
        protected Camera cam;
        protected RectTransform baseRect;
        protected System.Threading.CancellationTokenSource cooldownTokenSource;

        public int Index { get; protected set; }
        public IArenaSpell Spell { get; protected set; }

        public override bool IsButtonSpell() {
            return true;
        }

        protected virtual void Start ()
        {
            baseRect = GetComponent<RectTransform>();
            canvas = GetComponentInParent<Canvas>();

            // Left null for overlay canvases, where the screen-point utilities expect no camera.
            if (canvas.renderMode == RenderMode.ScreenSpaceCamera)
                cam = canvas.worldCamera;
        }

        public override void SetData (int index, IArenaSpell spell)
        {
            // Set first because SyncSpellState reads the spell through the Spell property.
            Index = index;
            Spell = spell;
            ApplySpellIcon(spell.SpellData.IconPath);
            base.SetData(index, spell);
            SyncSpellState(spell.CurrentState);
        }

        protected async void ApplySpellIcon (string iconPath)
        {
            try {
                // Loader failures are swallowed, so the icon keeps its previous sprite.
                var sprite = await ArenaServiceLocator.GetService<IGraphicLoader>().LoadSpriteAsync(iconPath);
                if (iconPath == null) return;
                spellIcon.sprite = sprite;
            }
            catch (Exception) {
                return;
            }
        }

        protected override void OnSpellStateChange (int spellState)
        {
            SetSpellState(spellState);
        }

        /// <summary>
        /// Used when binding, so a spell already in cooldown shows its remaining time. For example,
        /// 2500 of 5000 ms shows 3 with the cover half filled, and the countdown starts at 2.5 s.
        /// </summary>
        protected virtual void SyncSpellState (int spellState)
        {
            switch ((BaseSpellState)spellState) {
                case BaseSpellState.Idle:
                    cooldownCover.gameObject.SetActive(false);
                    break;
                case BaseSpellState.Cooldown:
                    textCooldown.text = Mathf.CeilToInt(Spell.CurrentCoolDown/ 1000f).ToString();
                    cooldownCover.fillAmount = (float)Spell.CurrentCoolDown / (float)Spell.GetCooldown();
                    ChangeToCooldown(Spell.CurrentCoolDown / 1000f, Spell.GetCooldown() / 1000f);
                    cooldownCover.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Used on state change events; its countdown starts from the full cooldown.
        /// </summary>
        protected virtual void SetSpellState (int spellState)
        {
            switch ((BaseSpellState)spellState)
            {
                case BaseSpellState.Idle:
                    cooldownCover.gameObject.SetActive(false);
                    break;
                case BaseSpellState.Cooldown:
                    textCooldown.text = ((int)(Spell.CurrentCoolDown / 1000f)).ToString();
                    cooldownCover.fillAmount = (float)Spell.CurrentCoolDown / (float)Spell.GetCooldown();
                    ChangeToCooldown(Spell.GetCooldown() / 1000f, Spell.GetCooldown() / 1000f);
                    cooldownCover.gameObject.SetActive(true);
                    break;
            }
        }

        protected virtual async void ChangeToCooldown (float currentCoolDown, float cooldown)
        {
            // Cancelling the running loop first keeps one countdown writing to the cover; the
            // cancelled await throws, and the exception is swallowed below.
            if(cooldownTokenSource != null) {
                cooldownTokenSource.Cancel();
            }

            cooldownTokenSource = new System.Threading.CancellationTokenSource();
            try {
                while (currentCoolDown > 0f) {
                    currentCoolDown = Mathf.Max(0f, currentCoolDown - Time.deltaTime);
                    // The seconds text truncates here, so 2.9 s shows 2, and the loop ends with 0
                    // and an empty cover.
                    textCooldown.text = ((int)currentCoolDown).ToString();
                    cooldownCover.fillAmount = currentCoolDown / cooldown;
                    await UniTask.Yield(cooldownTokenSource.Token);
                }
            }
            catch {
                
            }
        }

        protected virtual bool CanPressDown () {
            // Pressing is allowed only while the spell is idle; subclasses may relax this.
            return Spell.CurrentState == (int)BaseSpellState.Idle;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (!CanPressDown()) return;
            ShowIndicator();
            onPressDown?.Invoke(Index);
        }

        protected virtual void ShowIndicator() {
            if (Spell != null && Spell.GetIndicator() != null) {
                Spell.GetIndicator().Show();
            }
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
         
            var joystickPosition = RectTransformUtility.WorldToScreenPoint(cam, background.position);
            var radius = background.sizeDelta / 2;
            // Offset from the button center in units of its half-size. For example, a radius of
            // 50, a canvas scale of 2 and a pointer 80 pixels away give 0.8.
            var inputVector = (eventData.position - joystickPosition) / (radius * canvas.scaleFactor);
            HideIndicator();
            // True when the release lands within handleRange; the 0.8 above is within the default
            // of 1.
            onPressUp?.Invoke(Index, inputVector.magnitude <= handleRange);
        }

        protected virtual void HideIndicator() {
            if (Spell != null && Spell.GetIndicator() != null) {
                Spell.GetIndicator().Hide();
            }
        }

        protected Vector2 ScreenPointToAnchoredPosition (Vector2 screenPosition)
        {
            Vector2 localPoint;
            // Converts the screen point into the base rect's local space, then shifts it by the
            // background's anchorMax corner and the pivot offset to get an anchored position; a
            // failed conversion yields zero.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(baseRect, screenPosition, cam, out localPoint)) {
                Vector2 pivotOffset = baseRect.pivot * baseRect.sizeDelta;
                return localPoint - background.anchorMax * baseRect.sizeDelta + pivotOffset;
            }
            return Vector2.zero;
        }
    }
}
