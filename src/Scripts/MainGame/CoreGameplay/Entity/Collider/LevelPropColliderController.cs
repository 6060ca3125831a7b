/*
 * Keeps a prop's own collider in step with the one its ColliderDetector builds. SetColliderSize
 * asks the detector for a collider of the given size. CloneCollider then replaces PropCollider
 * with a new component of the same runtime type on this GameObject and copies the collider
 * settings across. The enable and trigger toggles and the boundary radius act on the detector's
 * collider, not on the copy.
 */
using System.Linq;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class LevelPropColliderController : AEntityCollider
    {
        
        public Collider PropCollider { get; protected set; }

        public override float GetBoundaryRadius()
        {
            if (ColliderDetector.GetCollider() == null)
                return 0;
            // Half the bounds diagonal. For example, a bounds size of (2, 2, 1) has magnitude 3,
            // which gives a radius of 1.5.
            return ColliderDetector.GetCollider().bounds.size.magnitude / 2;
        }

        public override Rigidbody GetRigidbody()
        {
            return null;
        }

        public override void SetColliderActive(bool value)
        {
            if (ColliderDetector != null && ColliderDetector.GetCollider() != null)
                ColliderDetector.GetCollider().enabled = value;
        }

        public override void SetColliderIsTrigger(bool value)
        {
            if (ColliderDetector != null && ColliderDetector.GetCollider() != null)
                ColliderDetector.GetCollider().isTrigger = value;
        }

        public override void SetColliderSize(IColliderSize colliderSize)
        {
            if (colliderSize == null)
            {
                Debug.LogWarning("Collider size is null");
                return;
            }

            if (ColliderDetector != null)
                ColliderDetector.CreateCollider(colliderSize);
            
            // Runs even when the detector is null. The old copy is then destroyed and no new one
            // is made.
            CloneCollider();
        }

        protected virtual void CloneCollider()
        {
            var collider = ColliderDetector != null ? ColliderDetector.GetCollider() : null;
            if (PropCollider != null)
            {
                // Unity's Destroy removes the component at the end of the frame, so the old and
                // new copies coexist until then.
                Destroy(PropCollider);
            }

            if (collider == null) return;

            var type = collider.GetType();
                
            PropCollider = (gameObject.AddComponent(type) as Collider);

            // Keeps writable properties declared on Collider or its subclasses, such as a box's
            // size and center. Properties inherited from Component and Object, such as name and
            // tag, are left out.
            var copy = type.GetProperties().Where(property => property.CanWrite && typeof(Collider).IsAssignableFrom(property.DeclaringType));
            
            foreach (var property in copy)
            {
                property.SetValue(PropCollider, property.GetValue(collider));
            }
        }
    }
}
