/*
 * Authenticates room connections with an access token over FishNet broadcasts. When the client
 * connection starts, the client sends its stored token; the server hands it to TokenValidator,
 * replies with a pass or fail response, then raises OnAuthenticationResult, which FishNet uses to
 * accept or reject the connection, and OnUserAuthenticated with the resolved user id. The client
 * side only logs the response.
 */
using FishNet.Authenticating;
using FishNet.Broadcast;
using FishNet.Connection;
using FishNet.Managing;
using UnityEngine;
using FishNet.Transporting;
using System;

namespace ArenaMode
{
    public class DefaultRoomAuthenticator : Authenticator
    {
        public ITokenValidator TokenValidator { get; set; }
        private string accessToken = string.Empty;
        public override event Action<NetworkConnection, bool> OnAuthenticationResult;
        public event Action<NetworkConnection, bool, int> OnUserAuthenticated;

        public virtual void SetAuthToken(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public override void InitializeOnce(NetworkManager networkManager)
        {
            base.InitializeOnce(networkManager);
            base.NetworkManager.ClientManager.OnClientConnectionState += ClientManager_OnClientConnectionState;
            // The token broadcast is accepted without prior authentication, since it is the
            // message that authenticates.
            base.NetworkManager.ServerManager.RegisterBroadcast<TokenBroadcast>(OnAccessTokenBroadcast, false);
            base.NetworkManager.ClientManager.RegisterBroadcast<ResponseBroadcast>(OnResponseBroadcast);
        }

        private async void OnAccessTokenBroadcast(NetworkConnection connection, TokenBroadcast broadcast)
        {
            // A connection that sends a token after already passing is disconnected rather than
            // validated again.
            if (connection.Authenticated)
            {
                connection.Disconnect(true);
                return;
            }

            AuthenticatorExecuteResult validateResult = await TokenValidator.ValidateToken(broadcast.token);
            // The response is queued before the events fire, ahead of the player spawn that
            // OnUserAuthenticated triggers in the room.
            SendAuthenticationResponse(connection, validateResult);
            OnAuthenticationResult?.Invoke(connection, validateResult.result);
            OnUserAuthenticated?.Invoke(connection, validateResult.result, validateResult.userId);
        }

        private void ClientManager_OnClientConnectionState(ClientConnectionStateArgs args)
        {
            // Only the transition to Started sends the token, so each connection attempt sends it
            // once.
            if (args.ConnectionState != LocalConnectionState.Started)
                return;

            TokenBroadcast broadcast = new TokenBroadcast()
            {
                token = accessToken
            };
            Debug.Log("broadcast token");
            base.NetworkManager.ClientManager.Broadcast(broadcast);
        }


        private void SendAuthenticationResponse(NetworkConnection conn, AuthenticatorExecuteResult result)
        {
            ResponseBroadcast responseMessage = new ResponseBroadcast()
            {
                Passed = result.result,
            };
            base.NetworkManager.ServerManager.Broadcast(conn, responseMessage, false);
        }

        private void OnResponseBroadcast(ResponseBroadcast broadcast)
        {
            string result = broadcast.Passed ? "Authentication complete." : "Authenitcation failed.";
            base.NetworkManager.Log(result + $"is server: {base.NetworkManager.IsServer}");
        }
    }
}
