// Stand-in for deVoid UI Framework (yankooliveira/uiframework): UIFrame, window and panel controllers, window properties.
using System.Collections.Generic;
using UnityEngine;

namespace deVoid.UIFramework
{
    public interface IWindowProperties { }

    [System.Serializable]
    public class WindowProperties : IWindowProperties { }

    public interface IWindowController
    {
        void Show(IWindowProperties properties);
        void Hide();
    }

    public interface IPanelController { }

    public abstract class AWindowController<TProps> : MonoBehaviour, IWindowController where TProps : IWindowProperties
    {
        [SerializeField] private TProps properties;

        protected TProps Properties
        {
            get => properties;
            set => properties = value;
        }

        protected virtual void Awake() => AddListeners();
        protected virtual void OnDestroy() => RemoveListeners();
        protected virtual void AddListeners() { }
        protected virtual void RemoveListeners() { }
        protected virtual void OnPropertiesSet() { }

        public void Show(IWindowProperties props)
        {
            if (props != null) Properties = (TProps)props;
            OnPropertiesSet();
            gameObject.SetActive(true);
        }

        public void Hide() => gameObject.SetActive(false);
    }

    public class UIFrame : MonoBehaviour
    {
        [SerializeField] private bool initializeOnAwake = true;
        private readonly Dictionary<string, IWindowController> windows = new();
        private readonly Dictionary<string, IPanelController> panels = new();
        private readonly Stack<IWindowController> history = new();

        public bool Initialized { get; private set; }

        private void Awake()
        {
            if (initializeOnAwake) Initialize();
        }

        /// <summary>
        /// This only sets the flag and creates no window or panel layers, unlike deVoid's UIFrame.
        /// </summary>
        public virtual void Initialize() => Initialized = true;

        public void RegisterWindow<TWindow>(string screenId, TWindow controller) where TWindow : IWindowController
        {
            if (!windows.TryAdd(screenId, controller)) Debug.LogError($"Window {screenId} is already registered.");
        }

        public void RegisterPanel<TPanel>(string screenId, TPanel controller) where TPanel : IPanelController
        {
            if (!panels.TryAdd(screenId, controller)) Debug.LogError($"Panel {screenId} is already registered.");
        }

        public void OpenWindow<T>(string screenId, T properties) where T : IWindowProperties
        {
            if (!windows.TryGetValue(screenId, out IWindowController window))
            {
                Debug.LogError($"Window {screenId} is not registered.");
                return;
            }
            if (history.Count > 0 && history.Peek() != window) history.Peek().Hide();
            history.Push(window);
            window.Show(properties);
        }

        public void CloseWindow(string screenId)
        {
            if (history.Count == 0 || !windows.TryGetValue(screenId, out IWindowController window) || history.Peek() != window)
            {
                Debug.LogError($"Window {screenId} is not the current window.");
                return;
            }
            history.Pop().Hide();
            if (history.Count > 0) history.Peek().Show(null);
        }
    }
}
