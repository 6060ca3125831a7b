/*
 * Represents one connected player on the network and forwards that player's input to the server.
 * Awake wires the input handler callbacks; on a client each input goes out through a ServerRpc,
 * and on the server the matching command is passed to Delegate together with PlayerID. The server
 * assigns PlayerID and pushes it to the owning client with a TargetRpc, so both sides tag commands
 * with the same id.
 */
using FishNet.Managing.Logging;
using FishNet.Managing.Server;
using FishNet.Object;
using System;
using UnityEngine;

namespace ArenaMode
{
    public class ArenaNetworkPlayer : NetworkBehaviour
    {
        [SerializeField] InputHandler inputHandler;
        public ArenaPlayerDelegate Delegate { get; set; }

        public int PlayerID { get; private set; }

        void OnDestroy()
        {
            inputHandler.onMoveInput = null;
        }

        public void Kick()
        {
            Owner.Kick(KickReason.Unset, LoggingType.Common, "");
        }

        public void SetPlayerId(int id)
        {
            PlayerID = id;
            // Only the server pushes the id, and the TargetRpc sends it just to this object's
            // owning connection.
            if (IsServer) ClientRpcSetId(Owner, id);
        }

        [TargetRpc]
        private void ClientRpcSetId(FishNet.Connection.NetworkConnection connection, int id)
        {
            PlayerID = id;
        }

        private void OnReceiveMoveInput(MoveInputData data)
        {
            if (IsClient) ServerRpcRequestMove(data);
        }

        /// <summary>
        /// FishNet ServerRpcs require ownership by default, so only the owning client can drive
        /// this player's commands.
        /// </summary>
        [ServerRpc]
        private void ServerRpcRequestMove(MoveInputData data)
        {
            Delegate?.CommandCharacterMove(PlayerID, data);
        }

        private void OnReceiveAttackInput(AttackInputData data)
        {
            if (IsClient) ServerRpcRequestAttack(data);
        }

        [ServerRpc]
        private void ServerRpcRequestAttack(AttackInputData data)
        {
            Delegate?.CommandCharacterAttack(PlayerID, data);
        }

        private void OnReceiveCastSpellInput(CastSpellInputData data)
        {
            if (IsClient) ServerRpcRequestCastSpell(data);
        }

        [ServerRpc]
        private void ServerRpcRequestCastSpell(CastSpellInputData data)
        {
            Delegate?.CommandCharacterCastSpell(PlayerID, data);
        }

        public override void Awake()
        {
            inputHandler.onMoveInput = OnReceiveMoveInput;
            inputHandler.onAttackInput = OnReceiveAttackInput;
            inputHandler.onCastSpellInput = OnReceiveCastSpellInput;
            base.Awake();
        }
    }
}
