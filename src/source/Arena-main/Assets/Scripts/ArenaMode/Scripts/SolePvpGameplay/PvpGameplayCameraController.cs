/*
 * Holds the camera at a fixed world offset from its target in LateUpdate, and FocusTarget snaps it
 * there at once.
 */
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class PvpGameplayCameraController : MonoBehaviour
    {
        [SerializeField] private Vector3 offset = new Vector3(0f, 12f, -8f);
        private Transform target;

        public void FocusTarget(Transform target)
        {
            this.target = target;
            LateUpdate();
        }

        private void LateUpdate()
        {
            if (target != null) transform.position = target.position + offset;
        }
    }
}
