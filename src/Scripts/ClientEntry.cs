/*
 * Connects the game client to the arena room given by the API data and retries when the connection
 * stops before it ever started. Each attempt subscribes to the client connection state; Started
 * marks success, and Stopped unsubscribes and, unless the game has ended or the connection had
 * succeeded, spends one retry. Once retries run out, a confirm popup sends the player back to the
 * main menu.
 */
using CombatSystem.Content;
using FishNet.Transporting;
using UnityEngine;

namespace ArenaMode
{
    public class ClientEntry : MonoBehaviour
    {
        [SerializeField] ArenaRoomController roomController;
        [SerializeField] string token;
        [SerializeField] string host;
        [SerializeField] int port;
        private bool isConnectSuccessful = false;

        void Awake()
        {
            InitializeAsClient();
        }

        protected virtual void InitializeAsClient()
        {
            isConnectSuccessful = false;
            ConnectToRoom();
        }

        private void ConnectToRoom()
        {
            var roomConnectData = APIManager.Data.ArenaViewModel.roomConnectData;
            string accessToken = APIManager.Data.tokenData.access_token;
            roomController.ConnectToRoom(accessToken, roomConnectData.host, (ushort)roomConnectData.port);
            // Subscribing after each attempt pairs with the unsubscribe on Stopped, so each retry
            // re-attaches the handler the previous Stopped removed.
            roomController.GetNetworkManager().ClientManager.OnClientConnectionState += OnConnectionStateChange;
        }

        private void RetryConnection()
        {
            // With the initial value of 3 there are four attempts in all, the first and three
            // retries, and the fourth Stopped shows the popup instead.
            if (retryConnectRemain == 0)
            {
                Game.UI.ControllerPopup.ShowConfirm("Failed To Connect Server!", () =>
                {
                    Doozy.Runtime.Signals.Signal.Send(Doozy.Runtime.Signals.StreamId.Window.PopupMessage, "");
                    Game.UI.ControllerPopup.HideLoadingProcessBar();
                    Helper.Singleton.Singleton<GameSceneManager>.Instance.LoadScene(new SceneLoadParameters()
                    {
                        SceneType = SceneNameType.MainMenu,
                        ShowLoadingScreen = true,
                        AutoHideLoadingScreen = true,
                    });
                });
                return;
            }
            isConnectSuccessful = false;
            retryConnectRemain--;
            ConnectToRoom();
            Debug.Log($"retry attempt remain: {retryConnectRemain}");
        }

        private void OnConnectionStateChange(ClientConnectionStateArgs args)
        {
            switch (args.ConnectionState)
            {
                case LocalConnectionState.Stopped:
                    roomController.GetNetworkManager().ClientManager.OnClientConnectionState -= OnConnectionStateChange;
                    // A drop after a successful start, or after the match has ended, is not
                    // retried.
                    if (!AGameController.Instance.IsEnd && !isConnectSuccessful)
                        RetryConnection();
                    break;
                case LocalConnectionState.Started:
                    isConnectSuccessful = true;
                    break;

            }
        }

        private int retryConnectRemain = 3;
    }
}
