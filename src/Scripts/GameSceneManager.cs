/*
 * Loads a scene by the enum member's name, optionally raising and lowering ControllerPopup's
 * loading-bar flag around the load. The parameters class carries the scene and both flags.
 */
using ArenaMode;
using Game.UI;
using Helper.Singleton;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ArenaMode
{
    public enum SceneNameType
    {
        MainMenu,
        Lobby
    }

    public class GameSceneManager : Singleton<GameSceneManager>
    {
        public void LoadScene(CombatSystem.Content.SceneLoadParameters parameters)
        {
            Debug.Log($"Load scene {parameters.SceneType}");
            if (parameters.ShowLoadingScreen) ControllerPopup.ShowLoadingProcessBar();
            SceneManager.LoadScene(parameters.SceneType.ToString());
            // SceneManager.LoadScene finishes on the next frame, so an auto hide clears the flag
            // before the new scene is loaded.
            if (parameters.AutoHideLoadingScreen) ControllerPopup.HideLoadingProcessBar();
        }
    }
}

namespace CombatSystem.Content
{
    public class SceneLoadParameters
    {
        public SceneNameType SceneType { get; set; }
        public bool ShowLoadingScreen { get; set; }
        public bool AutoHideLoadingScreen { get; set; }
    }
}
