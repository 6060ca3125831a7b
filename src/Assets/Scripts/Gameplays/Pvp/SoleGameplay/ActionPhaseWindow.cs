/*
 * Shows the action-phase HUD inside the deVoid UI framework: a Peto alive count, a kill feed and a
 * screen flash when the controlled hero takes damage. Properties arrive through OnPropertiesSet,
 * which fills the count and moves the damage subscription to the new hero. AddListeners and
 * RemoveListeners bracket the dispatcher subscriptions for count updates and kill logs.
 * RemoveListeners also drops the hero subscription, so no handler outlives the window's listening
 * period.
 */
using deVoid.UIFramework;
using TMPro;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    /// <summary>
    /// Payload passed when the window opens; with a null controllingHero, no damage flash or spell
    /// input is wired for this opening.
    /// </summary>
    [System.Serializable]
    public class ActionPhaseWindowProperties : WindowProperties
    {
        public int petoAlive;
        public IArenaHero controllingHero;
    }

    public class ActionPhaseWindow : AWindowController<ActionPhaseWindowProperties>
    {
        [SerializeField] private TMP_Text textPetoAlive;

        [SerializeField] private TakeDamageScreenVfx takeDamageScreenVfx;

        [SerializeField] private KillLogPanel killLogPanel;
        
        [SerializeField] private LocalUIVirtualInputFilter virtualInputFilter;

        private IArenaHero controllingHero;

        private string petoAliveFormat = "Peto alive: {0}";

        protected override void OnPropertiesSet()
        {
            base.OnPropertiesSet();
            UpdateTextPetoAlive(Properties.petoAlive);

            // Unsubscribe the previous hero first; without this, reopening with a new hero would
            // leave the old hero's damage events still flashing this screen.
            if (controllingHero != null)
            {
                controllingHero.onUnitTakeDamage -= OnControllingHeroTakeDamage;
            }
            
            // With a null hero the old one stays in the field but is already unsubscribed, so
            // removing it again in RemoveListeners does nothing.
            if (Properties.controllingHero != null)
            {
                controllingHero = Properties.controllingHero;
                virtualInputFilter.RegisterSpellController(Properties.controllingHero);
                controllingHero.onUnitTakeDamage += OnControllingHeroTakeDamage;
            }
        }

        protected override void AddListeners()
        {
            base.AddListeners();
            
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RegisterListener(PvpGameplayEventID.UIPetoAliveCountUpdate, OnPetoAliveUpdate);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RegisterListener(PvpGameplayEventID.UIShowKillLog, OnShowKillLog);
        }

        protected override void RemoveListeners()
        {
            base.RemoveListeners();
            
            if (controllingHero != null)
            {
                controllingHero.onUnitTakeDamage -= OnControllingHeroTakeDamage;
            }
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RemoveListener(PvpGameplayEventID.UIPetoAliveCountUpdate, OnPetoAliveUpdate);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RemoveListener(PvpGameplayEventID.UIShowKillLog, OnShowKillLog);
        }

        /// <summary>
        /// The payload must be a boxed int; any other type throws InvalidCastException at the
        /// unbox.
        /// </summary>
        private void OnPetoAliveUpdate(object obj)
        {
            int count = (int)obj;
            UpdateTextPetoAlive(count);
        }

        private void UpdateTextPetoAlive(int count)
        {
            Debug.Log($"update peto alive: {count}");
            // With this format string, a count of 3 renders as "Peto alive: 3".
            textPetoAlive.text = string.Format(petoAliveFormat, count);
        }

        private void OnShowKillLog(object obj)
        {
            ShowKillLogData data = (ShowKillLogData)obj;
            killLogPanel.ShowKillLog(data);
        }

        /// <summary>
        /// The entity and damage amount are ignored; every hit restarts the same flash.
        /// </summary>
        private void OnControllingHeroTakeDamage(IArenaAttackableEntity entity, float damage)
        {
            takeDamageScreenVfx.Trigger();
        }
    }
}
