/*
 * Static popup state: a pending confirmation message with its callback, and the loading-bar flag
 * that GameSceneManager sets around scene loads. Showing a confirm only stores and logs it.
 */
using System;
using UnityEngine;

namespace Game.UI
{
    public static class ControllerPopup
    {
        private static Action onConfirm;

        public static string Message { get; private set; }
        public static bool IsLoadingProcessBarShown { get; private set; }

        public static void ShowConfirm(string message, Action onConfirm)
        {
            Message = message;
            ControllerPopup.onConfirm = onConfirm;
            Debug.LogWarning(message);
        }

        public static void Confirm()
        {
            // State is cleared before invoking, so a callback that shows a new confirm keeps it.
            Action confirm = onConfirm;
            onConfirm = null;
            Message = null;
            confirm?.Invoke();
        }

        public static void ShowLoadingProcessBar()
        {
            IsLoadingProcessBarShown = true;
        }

        public static void HideLoadingProcessBar()
        {
            IsLoadingProcessBarShown = false;
        }
    }
}
