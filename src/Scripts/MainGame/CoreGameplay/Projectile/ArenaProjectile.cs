/*
 * Moves projectiles on each refresh. ArenaProjectile flies straight along its facing at a set
 * speed and counts down a lifetime in milliseconds, removing itself when that runs out, and its
 * remove hook raises onDie. ParabolaProjectile replaces the motion with an arc from the position
 * where SetTargetPosition was called to the target, and removes itself on arrival.
 */
using System;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class ArenaProjectile : ArenaEntity, IArenaProjectile
    {
        /// <summary>
        /// A negative value means no time limit; values are in milliseconds, which is why Refresh
        /// scales deltaTime by 1000.
        /// </summary>
        protected float lifeTime = -1f;
        protected float speed;

        public event Action<IArenaProjectile> onDie;

        public virtual void LoadProjectileData(IProjectileData data)
        {
            speed = data.Speed;
            lifeTime = data.LifeTime;
            // Only a positive radius replaces the collider, with a sphere.
            if (data.Radius > 0f && entityCollider != null) entityCollider.SetColliderSize(new ColliderSize { radius = data.Radius });
        }

        public void SetCurrentLifeTime(float value)
        {
            lifeTime = value;
        }

        public void SetCurrentSpeed(float value)
        {
            speed = value;
        }

        public override void Refresh(float deltaTime)
        {
            Move(deltaTime);
            // Move runs before this check, so it runs on every refresh whatever the lifetime.
            if (lifeTime < 0f || IsRemoved) return;
            // deltaTime is in seconds: a 1/30 s frame takes about 33.3 ms off.
            lifeTime -= deltaTime * 1000f;
            if (lifeTime <= 0f) Remove();
        }

        protected virtual void Move(float deltaTime)
        {
            if (speed > 0f) Transform.Translate(Transform.FaceDirection, speed * deltaTime);
        }

        protected override void OnRemove()
        {
            onDie?.Invoke(this);
        }
    }

    public class ParabolaProjectile : ArenaProjectile
    {
        [SerializeField] private float arcHeight = 2f;
        private Vector3 startPosition;
        private Vector3 targetPosition;
        private float travelled;

        public void SetTargetPosition(Vector3 position)
        {
            startPosition = Transform.Position;
            targetPosition = position;
            travelled = 0f;
        }

        protected override void Move(float deltaTime)
        {
            float distance = Vector3.Distance(startPosition, targetPosition);
            // Progress is tracked as ground distance and clamped to the total, so speed sets how
            // fast the projectile covers the straight line.
            travelled = Mathf.Min(travelled + speed * deltaTime, distance);
            // A zero distance gives t = 1, so the projectile lands and is removed on its first
            // move.
            float t = distance > 0f ? travelled / distance : 1f;
            var position = Vector3.Lerp(startPosition, targetPosition, t);
            // 4t(1−t) is 0 at both ends and peaks at 1 when t is 0.5, so the arc's top is
            // arcHeight above the midpoint of the line.
            position.y += arcHeight * 4f * t * (1f - t);
            Transform.SetPosition(position);
            if (t >= 1f) Remove();
        }
    }
}
