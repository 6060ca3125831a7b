/*
 * Lazily finds a component of type T in the scene, or creates a GameObject that has one, and
 * caches it.
 */
using UnityEngine;

namespace Helper.Singleton
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                // Unity's == null is also true for a destroyed object, so a destroyed instance is
                // looked up again.
                if (instance == null)
                {
                    T[] instances = FindObjectsOfType<T>();
                    instance = instances.Length > 0 ? instances[0] : new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }
}
