/*
 * Keeps a spawned effect on its owner's position every LateUpdate and removes it when its
 * lifetime, in milliseconds, runs out or Hide is called. On the server it despawns through
 * FishNet; elsewhere it destroys the object locally.
 */
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class ArenaVfxHandler : NetworkBehaviour, IArenaVfxHandler
    {
        private IArenaEntity owner;
        private bool isPlaying;

        public float CurrentLifeTime { get; private set; }

        public void Play(float lifeTime, IArenaEntity owner)
        {
            this.owner = owner;
            // A zero or negative lifetime plays until Hide is called.
            CurrentLifeTime = lifeTime > 0f ? lifeTime : float.PositiveInfinity;
            isPlaying = true;
            Follow();
        }

        private void LateUpdate()
        {
            if (!isPlaying) return;
            Follow();
            CurrentLifeTime -= Time.deltaTime * 1000f;
            if (CurrentLifeTime <= 0f) Hide();
        }

        private void Follow()
        {
            // Stops following once the owner is removed, leaving the effect where it was.
            if (owner != null && !owner.IsRemoved) transform.position = owner.Transform.Position;
        }

        public void Hide()
        {
            // Repeated Hide calls do nothing.
            if (!isPlaying) return;
            isPlaying = false;
            CurrentLifeTime = 0f;
            if (IsServer) NetworkManager.ServerManager.Despawn(gameObject);
            else Destroy(gameObject);
        }
    }
}
