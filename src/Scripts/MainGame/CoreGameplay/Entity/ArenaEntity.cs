/*
 * Base for networked arena entities. Awake fills any unset transform, collider and animator
 * references from the same GameObject before the base NetworkBehaviour Awake. Initialize places
 * the entity, and Refresh and LateRefresh are empty hooks for subclasses. Remove clears the
 * activated flag, calls the OnRemove hook, then despawns through the server manager or destroys
 * the object locally.
 */
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class ArenaEntity : NetworkBehaviour, IArenaEntity
    {
        [SerializeField] protected AEntityTransform entityTransform;
        [SerializeField] protected AEntityCollider entityCollider;
        [SerializeField] protected AEntityAnimator entityAnimator;
        [SerializeField] protected GameObject graphic;

        public AEntityTransform Transform => entityTransform;
        public AEntityCollider EntityCollider => entityCollider;
        public bool IsActivated { get; protected set; }
        public bool ShouldRemoved { get; protected set; }
        public bool IsRemoved { get; protected set; }

        public override void Awake()
        {
            if (entityTransform == null) entityTransform = GetComponent<AEntityTransform>();
            if (entityCollider == null) entityCollider = GetComponent<AEntityCollider>();
            if (entityAnimator == null) entityAnimator = GetComponent<AEntityAnimator>();
            base.Awake();
        }

        public virtual void SetActivated(bool value)
        {
            IsActivated = value;
        }

        public virtual void Initialize(Vector3 position, Quaternion rotation)
        {
            entityTransform.SetPosition(position);
            entityTransform.SetRotation(rotation);
        }

        public virtual void Refresh(float deltaTime)
        {
        }

        public virtual void LateRefresh(float deltaTime)
        {
        }

        public void Remove()
        {
            // Repeat calls return here, so OnRemove and the despawn happen once.
            if (IsRemoved) return;
            IsRemoved = true;
            IsActivated = false;
            OnRemove();
            // On the server, despawning goes through FishNet's ServerManager; elsewhere the object
            // is only destroyed.
            if (IsServer) NetworkManager.ServerManager.Despawn(gameObject);
            else Destroy(gameObject);
        }

        protected virtual void OnRemove()
        {
        }

        public void ShowBushGraphic(bool canVisibleMyself)
        {
            // Shows or hides the graphic by the flag, whereas HideBushGraphic below turns it back
            // on.
            if (graphic != null) graphic.SetActive(canVisibleMyself);
        }

        public void HideBushGraphic()
        {
            if (graphic != null) graphic.SetActive(true);
        }
    }
}
