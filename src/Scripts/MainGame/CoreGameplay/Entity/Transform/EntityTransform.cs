/*
 * Defines the movement and facing interface for entities as a FishNet NetworkBehaviour, plus an
 * implementation that reads and writes the Unity transform directly. Translate is the shared step:
 * it moves along a normalized direction by a distance through SetPosition. MoveDirection turns a
 * per-second speed into this frame's distance and passes it to Translate.
 */
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public abstract class AEntityTransform : NetworkBehaviour
    {
        public abstract Vector3 Position { get; }
        public abstract Quaternion Rotation { get; }
        public abstract Vector3 FaceDirection { get; }
        public abstract void AIWarpPosition(Vector3 position);
        public abstract Transform GetTransform();
        // speed in world units per second, applied over this frame
        public abstract void MoveDirection(Vector3 direction, float speed);
        public abstract void MoveToPosition(Vector3 destination, float speed);
        public abstract void RotateTo(Quaternion rotation, float speed);
        public abstract void SetPosition(Vector3 position);
        public abstract void SetRotation(Quaternion rotation);

        public void Translate(Vector3 direction, float distance)
        {
            // Normalizing means only the heading of direction matters; a zero vector normalizes to
            // zero and leaves the position unchanged.
            SetPosition(Position + direction.normalized * distance);
        }
    }

    public class EntityTransform : AEntityTransform
    {
        public override Vector3 Position => transform.position;
        public override Quaternion Rotation => transform.rotation;
        /// <summary>
        /// The object's local +Z axis in world space.
        /// </summary>
        public override Vector3 FaceDirection => transform.forward;

        public override void AIWarpPosition(Vector3 position)
        {
        }

        public override Transform GetTransform()
        {
            return transform;
        }

        public override void MoveDirection(Vector3 direction, float speed)
        {
            // At speed 6 and a 1/30 s frame, the entity moves 0.2 units.
            Translate(direction, speed * Time.deltaTime);
        }

        public override void MoveToPosition(Vector3 destination, float speed)
        {
        }

        public override void RotateTo(Quaternion rotation, float speed)
        {
        }

        public override void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public override void SetRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }
    }
}
