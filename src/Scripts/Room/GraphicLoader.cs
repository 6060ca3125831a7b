/*
 * Defines an asset-loading contract and a registry of services keyed by type, and implements the
 * contract with Resources.Load. Each load finishes synchronously and comes back as an
 * already-completed Task. A null or empty key, or one that Resources cannot find, yields a blank
 * asset that is built on first need and reused for later misses. The component keeps the first
 * instance that wakes in a static Instance, and clears it on destroy only if it still points at
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CombatSystem.Core;
using UnityEngine;

namespace CombatSystem.Core
{
    public interface IGraphicLoader
    {
        Task<Sprite> LoadSpriteAsync(string path);
        Task<GameObject> LoadCharacterModelAsync(string key);
        Task<RuntimeAnimatorController> LoadAnimatorAsync(string key);
        Task<GameObject> LoadEquipmentModelAsync(string key);
    }

    public static class ArenaServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void Register<T>(T service)
        {
            // The key is the type argument T, not the object's runtime type, so a service
            // registered as its concrete class is not found by asking for an interface.
            // Registering the same T again replaces the earlier service.
            services[typeof(T)] = service;
        }

        public static T GetService<T>()
        {
            // An unregistered type gives default(T), which is null for classes and interfaces.
            return services.TryGetValue(typeof(T), out object service) ? (T)service : default;
        }
    }
}

namespace CombatSystem.GamePlay
{
    // Loads art from Resources; missing art becomes a blank placeholder.
    public class GraphicLoader : MonoBehaviour, IGraphicLoader
    {
        private Sprite blankSprite;
        private GameObject blankModel;
        private RuntimeAnimatorController blankAnimator;

        public static GraphicLoader Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null) Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public Task<Sprite> LoadSpriteAsync(string path)
        {
            return Load(path, () => blankSprite ??= new Sprite());
        }

        public Task<GameObject> LoadCharacterModelAsync(string key)
        {
            return Load(key, BlankModel);
        }

        public Task<RuntimeAnimatorController> LoadAnimatorAsync(string key)
        {
            return Load(key, () => blankAnimator ??= new RuntimeAnimatorController());
        }

        public Task<GameObject> LoadEquipmentModelAsync(string key)
        {
            return Load(key, BlankModel);
        }

        private static Task<T> Load<T>(string path, Func<T> blank) where T : UnityEngine.Object
        {
            T asset = string.IsNullOrEmpty(path) ? null : Resources.Load<T>(path);
            return Task.FromResult(asset != null ? asset : blank());
        }

        private GameObject BlankModel()
        {
            if (blankModel == null)
            {
                // Character and equipment misses share this one blank GameObject, parented under
                // the loader, so both loaders hand out the same instance.
                blankModel = new GameObject("BlankModel");
                blankModel.transform.SetParent(transform);
                blankModel.AddComponent<BaseBoneManager>();
            }
            return blankModel;
        }
    }
}
