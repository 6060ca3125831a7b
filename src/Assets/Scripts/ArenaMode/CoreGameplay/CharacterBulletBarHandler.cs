/*
 * Shows or hides a character's ammo and reload bars over its head and keeps them in step with a
 * ranged spell across the network. The server calls ShowBulletBar, which stores the flag and spell
 * and broadcasts them to observers. Each client that starts later asks the server for the stored
 * pair and gets it back through a targeted RPC. DoShowBulletBar moves the event subscriptions to
 * the new spell, and from then on bullet-count and state events drive the bars.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;
using UnityEngine.UI;

namespace ArenaMode.CoreGameplay
{
    [RequireComponent(typeof(ArenaCharacter))]
    public class CharacterBulletBarHandler : NetworkBehaviour
    {
        private CharacterHeadUI headUI;
        [Space]
        private bool isShowBulletBar;
        private RangeAttackSpell rangeAttackSpell;

        /// <summary>
        /// The widget is looked up lazily among the children and cached; while none is found, each
        /// access searches again.
        /// </summary>
        private CharacterHeadUI HeadUI {
            get {
                if (headUI == null) {
                    headUI = GetComponentInChildren<CharacterHeadUI>();
                }

                return headUI;
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            // Observers RPCs sent before this client existed never reach it, so it asks the server
            // for the current state; RequireOwnership is off so any client may ask.
            ServerRpcSyncData(LocalConnection);
        }

        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcSyncData(NetworkConnection connection)
        {
            TargetRpcSyncData(connection, isShowBulletBar, rangeAttackSpell);
        }

        [TargetRpc]
        private void TargetRpcSyncData(NetworkConnection connection, bool isShowBulletBar, RangeAttackSpell rangeAttackSpell)
        {
            DoShowBulletBar(isShowBulletBar, rangeAttackSpell);
        }

        public void ShowBulletBar(bool value, RangeAttackSpell spell)
        {
            isShowBulletBar = value;
            if(IsServer) {
                ClientRpcShowBulletBar(value, spell);
            }
            // Stored on the server so that later ServerRpcSyncData requests reply with this spell.
            rangeAttackSpell = spell;
        }

        [ObserversRpc]
        private void ClientRpcShowBulletBar(bool value, RangeAttackSpell spell) {
            DoShowBulletBar(value, spell);
        }

        protected virtual void DoShowBulletBar(bool value, RangeAttackSpell spell)
        {
            isShowBulletBar = value;
            // Unsubscribing from the old spell first keeps one subscription per spell, so repeated
            // calls with the same spell do not double the callbacks.
            if (rangeAttackSpell != null) {
                rangeAttackSpell.onBulletChanged -= OnBulletChanged;
                rangeAttackSpell.onChangeState -= OnStateChanged;
            }
            
            rangeAttackSpell = spell;
            if (rangeAttackSpell != null) {
                rangeAttackSpell.onBulletChanged += OnBulletChanged;
                rangeAttackSpell.onChangeState += OnStateChanged;
            }
            
            HeadUI.bulletBar.gameObject.SetActive(value);
            HeadUI.reloadBar.gameObject.SetActive(value);
            HeadUI.bulletBarHolder.gameObject.SetActive(value);
        }

        private void OnStateChanged(int spellState) {
            if(spellState == (int)BaseSpellState.Cooldown) {
                HeadUI.reloadBar.gameObject.SetActive(true);
                HeadUI.bulletBar.gameObject.SetActive(false);
            }
            else {
                HeadUI.bulletBar.gameObject.SetActive(true);
                HeadUI.reloadBar.gameObject.SetActive(false);
            }
        }

        protected virtual void OnBulletChanged(int currentValue, int maxValue) {
            // During cooldown the count also fills the reload bar; outside cooldown only the
            // bullet bar changes.
            if (rangeAttackSpell.CurrentState == (int)BaseSpellState.Cooldown) {
                HeadUI.reloadBar.SetPercent(currentValue, maxValue);
                HeadUI.bulletBar.SetPercent(currentValue, maxValue);
            }
            else {
                HeadUI.bulletBar.SetPercent(currentValue, maxValue);
            }
            
        }
    }
}
