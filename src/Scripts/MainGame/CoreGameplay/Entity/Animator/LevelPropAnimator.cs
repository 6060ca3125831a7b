/*
 * Relays a level prop's animator parameter changes from the server to every observing client. Each
 * public setter acts only on the server instance, where it sends an observers RPC. Each client
 * then applies the value to the Animator it got through SetAnimator, or skips it if none is set.
 * Calls made on a client alone therefore change nothing on screen.
 */
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class LevelPropAnimator : AEntityAnimator
    {
        public override Animator Animator { get; protected set; }

        public override void ResetTriggerAnimator(string triggerName)
        {
            
        }

        /// <summary>
        /// The animator is stored even when null. The RPC handlers then skip every value until a
        /// non-null animator is assigned.
        /// </summary>
        public override void SetAnimator(Animator animator, RuntimeAnimatorController animatorController)
        {
            Animator = animator;
            if (Animator != null)
            {
                // Swaps the controller on the given animator, so parameters set later refer to
                // this controller's parameters.
                Animator.runtimeAnimatorController = animatorController;
            }
        }
        

        public override void SetBoolAnimator(string boolName, bool value)
        {
            // Client-side calls are dropped, not forwarded, so only server code can change a
            // prop's animation state.
            if (IsServer)
            {
                ClientRpcSetBoolAnimator(boolName, value);
            }
        }

        /// <summary>
        /// Runs on each observing client, which applies the bool to its local Animator.
        /// </summary>
        [ObserversRpc]
        private void ClientRpcSetBoolAnimator(string boolName, bool value)
        {
            if (Animator != null)
            {
                Animator.SetBool(boolName, value);
            }
        }

        public override void SetFloatAnimator(string floatName, float value)
        {
            if (IsServer)
            {
                ClientRpcSetFloat(floatName, value);
            }
        }

        [ObserversRpc]
        private void ClientRpcSetFloat(string floatName, float value)
        {
            if (Animator != null)
            {
                Animator.SetFloat(floatName, value);
            }
        }

        public override void SetIntAnimator(string intName, int value)
        {
            if (IsServer)
            {
                ClientRpcSetInt(intName, value);
            }
        }

        [ObserversRpc]
        private void ClientRpcSetInt(string intName, int value)
        {
            if (Animator != null)
            {
                Animator.SetInteger(intName, value);
            }
        }

        public override void TriggerAnimator(string triggerName)
        {
            if (IsServer)
            {
                ClientRpcTriggerAnimator(triggerName);
            }
        }

        [ObserversRpc]
        private void ClientRpcTriggerAnimator(string triggerName)
        {
            if (Animator != null)
            {
                Animator.SetTrigger(triggerName);
            }
        }

        
    }
}
