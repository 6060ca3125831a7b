/*
 * Shows a window when a signal arrives on the Window stream named after its GameObject, and hides
 * it on the shared CLOSE stream. A static list tracks shown windows. Showing one hides every other
 * shown window first, and OnEnabled and OnDisabled run after each show and before each hide.
 */
using System.Collections.Generic;
using Doozy.Runtime.Signals;
using UnityEngine;

namespace Game.UI
{
    public abstract class UIWindow : MonoBehaviour
    {
        private const string Category = nameof(StreamId.Window);
        private const string CloseStream = nameof(StreamId.Window.CLOSE);
        private static readonly List<UIWindow> shownWindows = new List<UIWindow>();
        private string streamName;

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        private void Awake()
        {
            streamName = name;
            SignalsService.Connect(Category, streamName, OnShowSignal);
            SignalsService.Connect(Category, CloseStream, OnCloseSignal);
            // The signal connections are made before deactivating, so a hidden window still
            // receives show signals.
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            SignalsService.Disconnect(Category, streamName, OnShowSignal);
            SignalsService.Disconnect(Category, CloseStream, OnCloseSignal);
            if (shownWindows.Remove(this)) OnDisabled();
        }

        private void OnShowSignal(string message)
        {
            if (shownWindows.Contains(this)) return;
            // Iterates a copy because Hide removes entries from the list.
            foreach (UIWindow window in shownWindows.ToArray())
            {
                window.Hide();
            }
            shownWindows.Add(this);
            gameObject.SetActive(true);
            OnEnabled();
        }

        private void OnCloseSignal(string message)
        {
            if (shownWindows.Contains(this)) Hide();
        }

        private void Hide()
        {
            shownWindows.Remove(this);
            OnDisabled();
            gameObject.SetActive(false);
        }
    }
}
