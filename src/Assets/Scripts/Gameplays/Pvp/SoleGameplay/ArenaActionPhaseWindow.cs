/*
 * Same action-phase HUD as the deVoid window, but built on the game's own UIWindow. Instead of
 * receiving properties, it pulls its data from EventManager under the
 * ArenaActionPhase.ActionPhaseData key each time it is enabled. Enabling fills the Peto count and
 * hooks the hero's damage event plus the dispatcher's count and kill-log events. Disabling undoes
 * all three, so updates reach the window only while it is active.
 */
using Game.UI;
using TMPro;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    /// <summary>
    /// Data stored for this window before it is enabled; it is read once per enable.
    /// </summary>
    public class ArenaActionPhaseWindowData
    {
        public int petoAlive;
        public IArenaHero controllingHero;
    }
    
    public class ArenaActionPhaseWindow : UIWindow
    {
        [SerializeField] private TMP_Text textPetoAlive;

        [SerializeField] private TakeDamageScreenVfx takeDamageScreenVfx;

        [SerializeField] private KillLogPanel killLogPanel;

        [SerializeField] private LocalUIVirtualInputFilter virtualInputFilter;

        private IArenaHero controllingHero;

        private string petoAliveFormat = "Peto alive: {0}";
        
        protected override void OnEnabled()
        {
            base.OnEnabled();
            
            ArenaActionPhaseWindowData properties = EventManager.GetData<ArenaActionPhaseWindowData>(ArenaActionPhase.ActionPhaseData);
            UpdateTextPetoAlive(properties.petoAlive);

            // On a re-enable with a different hero, the old subscription is removed before the
            // field is replaced, so only one hero can trigger the flash.
            if (controllingHero != null)
            {
                controllingHero.onUnitTakeDamage -= OnControllingHeroTakeDamage;
            }
            
            if (properties.controllingHero != null)
            {
                controllingHero = properties.controllingHero;
                virtualInputFilter.RegisterSpellController(controllingHero);
                properties.controllingHero.onUnitTakeDamage += OnControllingHeroTakeDamage;
            }
            
            // Registered on every enable and removed on every disable; the two lists must stay
            // symmetric or handlers would pile up across reopenings.
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RegisterListener(PvpGameplayEventID.UIPetoAliveCountUpdate, OnPetoAliveUpdate);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RegisterListener(PvpGameplayEventID.UIShowKillLog, OnShowKillLog);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            
            if (controllingHero != null)
            {
                controllingHero.onUnitTakeDamage -= OnControllingHeroTakeDamage;
            }
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RemoveListener(PvpGameplayEventID.UIPetoAliveCountUpdate, OnPetoAliveUpdate);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RemoveListener(PvpGameplayEventID.UIShowKillLog, OnShowKillLog);
        }

        private void UpdateTextPetoAlive(int count)
        {
            Debug.Log($"update peto alive: {count}");
            textPetoAlive.text = string.Format(petoAliveFormat, count);
        }

        private void OnShowKillLog(object obj)
        {
            ShowKillLogData data = (ShowKillLogData)obj;
            killLogPanel.ShowKillLog(data);
        }

        private void OnControllingHeroTakeDamage(IArenaAttackableEntity entity, float damage)
        {
            takeDamageScreenVfx.Trigger();
        }
        
        /// <summary>
        /// The count arrives boxed as object; it must be an int or the unbox throws.
        /// </summary>
        private void OnPetoAliveUpdate(object obj)
        {
            int count = (int)obj;
            UpdateTextPetoAlive(count);
        }
    }
}
