/*
 * Reads a prop's pose straight from its Unity transform and brings newly started clients into line
 * with the server. When a client starts, it asks the server for the current position and rotation.
 * The server answers only that connection with a target RPC that overwrites the client's
 * transform. SetPosition and SetRotation write the transform locally with no networking.
 */
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class LevelPropTransform: AEntityTransform
    {
        public override Vector3 Position => transform.position;
        public override Quaternion Rotation => transform.rotation;
        public override Vector3 FaceDirection => transform.forward;
        

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            // LocalConnection is passed so the server knows which client to send the reply to.
            ServerRpcRequestSyncData(LocalConnection);
        }

        /// <summary>
        /// Turning ownership off lets any client, not only the prop's owner, ask for the pose.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcRequestSyncData(NetworkConnection connection)
        {
            // The reply carries the server's transform at the moment the request arrives, not a
            // cached value.
            TargetRpcSyncData(connection, new LevelPropTransformSyncData()
            {
                position = transform.position,
                rotation = transform.rotation
            });
        }
        
        [TargetRpc]
        private void TargetRpcSyncData(NetworkConnection connection, LevelPropTransformSyncData data)
        {
            transform.position = data.position;
            transform.rotation = data.rotation;
        }
        
        public override void AIWarpPosition(Vector3 position)
        {
           
        }

        public override Transform GetTransform()
        {
            return transform;
        }

        public override void MoveDirection(Vector3 direction, float speed)
        {
            
        }

        public override void MoveToPosition(Vector3 destination, float speed)
        {
            
        }

        public override void RotateTo(Quaternion rotation, float speed)
        {
            
        }

        public override void SetPosition(Vector3 position)
        {
            transform.position = position;
        }

        public override void SetRotation(Quaternion rotation)
        {
            transform.rotation = rotation;
        }
    }

    /// <summary>
    /// Payload for the one-off pose reply to a requesting client.
    /// </summary>
    public class LevelPropTransformSyncData
    {
        public Vector3 position;
        public Quaternion rotation;
    }
}
