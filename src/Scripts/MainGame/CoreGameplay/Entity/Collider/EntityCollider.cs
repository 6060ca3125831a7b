/*
 * Wraps an entity's physics collider so gameplay code can read its ground footprint, switch it on
 * or off, set its trigger flag and replace its shape at run time. EntityColliderController reaches
 * the collider through an EntityColliderDetector, taken from the Inspector or else found in
 * children, and forwards each change to it. The detector owns the Collider on its own GameObject
 * and rebuilds it as a sphere or a box from an IColliderSize. It also republishes Unity's trigger
 * messages as events that carry the detector itself, so listeners can call GetActor to reach the
 * ArenaEntity on or above it.
 */
using System;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class AEntityCollider : MonoBehaviour
    {
        [SerializeField] private EntityColliderDetector colliderDetector;

        /// <summary>
        /// Caches the first EntityColliderDetector found in children when none was assigned;
        /// Unity's overloaded null check means a destroyed detector is looked up again.
        /// </summary>
        public IEntityColliderDetector ColliderDetector =>
            colliderDetector != null ? colliderDetector : colliderDetector = GetComponentInChildren<EntityColliderDetector>();

        public abstract float GetBoundaryRadius();
        public abstract Rigidbody GetRigidbody();
        public abstract void SetColliderActive(bool value);
        public abstract void SetColliderIsTrigger(bool value);
        public abstract void SetColliderSize(IColliderSize colliderSize);
    }

    public class EntityColliderController : AEntityCollider
    {
        private Collider Collider => ColliderDetector?.GetCollider();

        public override float GetBoundaryRadius()
        {
            // Gives 0 when the detector or its collider is missing.
            if (Collider == null) return 0f;
            var size = Collider.bounds.size;
            // Half of the wider horizontal extent of the world-space bounds, ignoring height:
            // bounds of 2 × 5 × 4 give 2.
            return Mathf.Max(size.x, size.z) / 2f;
        }

        public override Rigidbody GetRigidbody()
        {
            return GetComponentInChildren<Rigidbody>();
        }

        public override void SetColliderActive(bool value)
        {
            if (Collider != null) Collider.enabled = value;
        }

        public override void SetColliderIsTrigger(bool value)
        {
            if (Collider != null) Collider.isTrigger = value;
        }

        public override void SetColliderSize(IColliderSize colliderSize)
        {
            // A null size is ignored; after a rebuild, Collider returns the new shape because the
            // detector updates its cached reference.
            if (colliderSize != null) ColliderDetector?.CreateCollider(colliderSize);
        }
    }

    public class EntityColliderDetector : MonoBehaviour, IEntityColliderDetector
    {
        [SerializeField] private GameObject actor;
        private Collider entityCollider;

        public event Action<Collider, IEntityColliderDetector> onTriggerEnter;
        public event Action<Collider, IEntityColliderDetector> onTriggerStay;
        public event Action<Collider, IEntityColliderDetector> onTriggerExit;

        public GameObject GetActor()
        {
            if (actor == null)
            {
                var entity = GetComponentInParent<ArenaEntity>();
                // Falls back to this detector's own GameObject when no ArenaEntity is on it or
                // above it; either result is cached in the field.
                actor = entity != null ? entity.gameObject : gameObject;
            }
            return actor;
        }

        public Collider GetCollider()
        {
            // Caches the first Collider on this GameObject; CreateCollider overwrites the cache
            // when it builds a different shape.
            return entityCollider != null ? entityCollider : entityCollider = GetComponent<Collider>();
        }

        public void CreateCollider(IColliderSize colliderSize)
        {
            var old = GetCollider();
            // The trigger flag carries over from the old collider; with no old collider, the new
            // one starts as a trigger.
            bool isTrigger = old == null || old.isTrigger;
            // A positive Radius chooses a sphere even when Size is also set; a zero or negative
            // Radius chooses a box sized by Size.
            if (colliderSize.Radius > 0f)
            {
                // A collider that already has the wanted shape is updated in place; otherwise a
                // new component is added.
                var sphere = old as SphereCollider ?? gameObject.AddComponent<SphereCollider>();
                sphere.radius = colliderSize.Radius;
                sphere.center = colliderSize.Center;
                entityCollider = sphere;
            }
            else
            {
                var box = old as BoxCollider ?? gameObject.AddComponent<BoxCollider>();
                box.size = colliderSize.Size;
                box.center = colliderSize.Center;
                entityCollider = box;
            }
            entityCollider.isTrigger = isTrigger;
            // True only when the shape changed; the old component is disabled at once, since
            // Destroy takes effect later, so two colliders are never active together.
            if (old != null && old != entityCollider)
            {
                old.enabled = false;
                Destroy(old);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(other, this);
        }

        private void OnTriggerStay(Collider other)
        {
            onTriggerStay?.Invoke(other, this);
        }

        private void OnTriggerExit(Collider other)
        {
            onTriggerExit?.Invoke(other, this);
        }
    }

    [Serializable]
    public class ColliderSize : IColliderSize
    {
        public Vector3 center;
        public float radius;
        public Vector3 size;

        public Vector3 Center => center;
        public float Radius => radius;
        public Vector3 Size => size;
    }
}
