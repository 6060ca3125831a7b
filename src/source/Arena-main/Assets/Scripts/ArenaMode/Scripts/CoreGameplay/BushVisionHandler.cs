/*
 * Each frame tests the entity's position against the top-down bounds of the bush colliders found
 * at start. Whenever the bush it stands in changes, it posts a vision-change event for itself. It
 * then posts again for every other enabled handler that is in a bush, so listeners can recheck
 * sight for those entities too. The static list holds the enabled handlers for that fan-out.
 */
using System.Collections.Generic;
using System.Linq;
using Helper.Math;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    // Tracks whether its entity stands in a bush (a collider on layer "Bush") and posts EntityBushVisionChange.
    public class BushVisionHandler : MonoBehaviour
    {
        private static readonly List<BushVisionHandler> handlers = new List<BushVisionHandler>();
        private List<Collider> bushes;
        private Collider currentBush;

        public bool IsInBush => currentBush != null;
        public ArenaEntity Entity { get; private set; }

        private void Awake()
        {
            Entity = GetComponentInParent<ArenaEntity>();
        }

        private void OnEnable()
        {
            handlers.Add(this);
        }

        private void OnDisable()
        {
            handlers.Remove(this);
        }

        private void Start()
        {
            int bushLayer = LayerMask.NameToLayer("Bush");
            // Bushes are collected once, so colliders moved onto the Bush layer or created after
            // Start are never tested.
            bushes = FindObjectsOfType<Collider>().Where(c => c.gameObject.layer == bushLayer).ToList();
        }

        private void Update()
        {
            Vector3 position = transform.position;
            // Where bushes overlap, the first in list order wins; the null test skips colliders
            // destroyed since Start.
            Collider bush = bushes.FirstOrDefault(b => b != null && MathHelper.IsInsideOXZ(b.bounds, position));
            if (bush == currentBush) return;

            currentBush = bush;
            Post(this);
            // whoever shares or leaves a bush with this entity sees the others differently now
            foreach (BushVisionHandler other in handlers.ToArray())
            {
                if (other != this && other.IsInBush) Post(other);
            }
        }

        // A viewer in the same bush sees this entity.
        public bool CanSeeMe(ArenaHero viewer)
        {
            if (viewer == null || currentBush == null) return false;
            BushVisionHandler viewerHandler = viewer.GetComponentInChildren<BushVisionHandler>();
            return viewerHandler != null && viewerHandler.currentBush == currentBush;
        }

        private static void Post(BushVisionHandler handler)
        {
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityBushVisionChange, handler);
        }
    }
}
