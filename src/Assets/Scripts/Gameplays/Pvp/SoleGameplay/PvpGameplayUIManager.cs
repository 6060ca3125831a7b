/*
 * Bridges the PvP event dispatcher to a deVoid UIFrame on the same object. Awake subscribes to
 * OpenWindow and CloseWindow events, then runs Initialize. Initialize registers each window or
 * panel found among the direct children of four layer holders, keyed by GameObject name, and
 * deactivates all of those children. Events then open or close windows by that name, and OnDestroy
 * drops the subscriptions.
 */
using deVoid.UIFramework;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    [RequireComponent(typeof(UIFrame))]
    public class PvpGameplayUIManager : MonoBehaviour
    {
        /// <summary>
        /// Fetched lazily from the same GameObject; RequireComponent ensures one exists.
        /// </summary>
        private UIFrame uiFrame;

        [SerializeField] private Transform windowLayerHolder;

        [SerializeField] private Transform panelLayerHolder;

        [SerializeField] private Transform priorityWindowLayerHolder;

        [SerializeField] private Transform priorityPanelLayerHolder;

        /// <summary>
        /// Can be read before Awake, because it fetches the frame itself when needed.
        /// </summary>
        public bool IsInitialized
        {
            get
            {
                if (uiFrame == null)
                {
                    uiFrame = GetComponent<UIFrame>();
                }

                return uiFrame.Initialized;
            }
        }

        private void Awake()
        {
            // Removed again in OnDestroy; both lists must match.
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RegisterListener(PvpGameplayEventID.OpenWindow, OnOpenWindow);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RegisterListener(PvpGameplayEventID.CloseWindow, OnCloseWindow);
            Initialize();
        }

        private void OnDestroy()
        {
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RemoveListener(PvpGameplayEventID.OpenWindow, OnOpenWindow);
            PvpGameplayEventManager.pvpGameplayEventDispatcher.RemoveListener(PvpGameplayEventID.CloseWindow, OnCloseWindow);
        }
        
        private void OnOpenWindow(object obj)
        {
            // The payload must be OpenWindowEventData, and its windowName must equal the child
            // GameObject name used at registration.
            OpenWindowEventData data = (OpenWindowEventData)obj;
            OpenWindow(data.windowName, data.properties);
        }

        private void OnCloseWindow(object obj)
        {
            // The payload must be CloseWindowEventData.
            CloseWindowEventData data = (CloseWindowEventData)obj;
            CloseWindow(data.windowName);
        }
        
        public void Initialize()
        {
            if (uiFrame == null)
            {
                uiFrame = GetComponent<UIFrame>();
            }

            Debug.Log("Initialize UI");
            
            // The frame is initialized before any window or panel is registered on it.
            uiFrame.Initialize();
            
            int totalWindow = windowLayerHolder.childCount;
            int totalPriorityWindow = priorityWindowLayerHolder.childCount;
            
            int totalPanel = panelLayerHolder.childCount;
            int totalPriorityPanel = priorityPanelLayerHolder.childCount;
            
            // Normal-layer windows are registered under the child's name when they carry an
            // IWindowController. Every child is deactivated, registered or not, so nothing shows
            // until it is opened.
            for (int i = 0; i < totalWindow; i++)
            {
                Transform child = windowLayerHolder.GetChild(i);

                if (child.TryGetComponent(out IWindowController windowController))
                {
                    uiFrame.RegisterWindow(child.name, windowController);
                }

                child.gameObject.SetActive(false);
            }
            
            // Priority-layer windows follow the same rule as the normal layer.
            for (int i = 0; i < totalPriorityWindow; i++)
            {
                Transform child = priorityWindowLayerHolder.GetChild(i);

                if (child.TryGetComponent(out IWindowController windowController))
                {
                    uiFrame.RegisterWindow(child.name, windowController);
                }

                child.gameObject.SetActive(false);
            }

            // Panels need an IPanelController; registration and deactivation otherwise match the
            // window loops.
            for (int i = 0; i < totalPanel; i++)
            {
                Transform child = panelLayerHolder.GetChild(i);

                if (child.TryGetComponent(out IPanelController panelController))
                {
                    uiFrame.RegisterPanel(child.name, panelController);
                }

                child.gameObject.SetActive(false);
            }
            
            for (int i = 0; i < totalPriorityPanel; i++)
            {
                Transform child = priorityPanelLayerHolder.GetChild(i);

                if (child.TryGetComponent(out IPanelController panelController))
                {
                    uiFrame.RegisterPanel(child.name, panelController);
                }

                child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Passes the name and the optional properties straight to the frame.
        /// </summary>
        public void OpenWindow(string windowName, WindowProperties properties = null)
        {
            uiFrame.OpenWindow(windowName, properties);
        }

        public void CloseWindow(string windowName)
        {
            uiFrame.CloseWindow(windowName);
        }
    }
}
