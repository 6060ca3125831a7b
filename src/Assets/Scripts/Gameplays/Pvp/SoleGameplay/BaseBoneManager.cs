/*
 * Finds a descendant Transform by its exact name.
 */
using UnityEngine;

namespace CombatSystem.GamePlay
{
    public class BaseBoneManager : MonoBehaviour
    {
        public Transform GetBone(string boneName)
        {
            // The search includes inactive children and the object itself. The first match found
            // is returned, and null comes back when no name matches.
            foreach (Transform bone in GetComponentsInChildren<Transform>(true))
            {
                if (bone.name == boneName)
                {
                    return bone;
                }
            }
            return null;
        }
    }
}
