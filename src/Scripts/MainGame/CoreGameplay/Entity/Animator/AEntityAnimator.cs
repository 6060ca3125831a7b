/*
 * Abstract networked wrapper over a Unity Animator. ArenaCharacter forwards trigger and float
 * calls to it, and ArenaHero hands it the Animator and controller after loading a model on
 * clients.
 */
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class AEntityAnimator : NetworkBehaviour
    {
        public abstract Animator Animator { get; protected set; }
        public abstract void ResetTriggerAnimator(string triggerName);
        public abstract void SetAnimator(Animator animator, RuntimeAnimatorController animatorController);
        public abstract void SetBoolAnimator(string boolName, bool value);
        public abstract void SetFloatAnimator(string floatName, float value);
        public abstract void SetIntAnimator(string intName, int value);
        public abstract void TriggerAnimator(string triggerName);
    }
}
