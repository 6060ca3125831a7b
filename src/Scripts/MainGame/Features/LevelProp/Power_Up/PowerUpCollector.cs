/*
 * Tracks the power-ups a character picks up, applies each one's buff, and scatters some of them
 * when the character dies. CollectPowerUp marks and removes the pickup and posts an EntityTakeBuff
 * event with the character as both source and target. It then records the power-up ID and, on the
 * server, broadcasts the new count. Clients that start later request the count and receive it
 * through a target RPC. Both paths end in onPowerUpCountChanged. When the character's onUnitDie
 * fires, CreatePowerUp events are posted at random points around the character.
 */
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Object;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    [RequireComponent(typeof(ArenaCharacter))]
    public class PowerUpCollector: NetworkBehaviour
    {
        private ArenaCharacter character;
        
        private List<string> collectedPowerUps = new List<string>();
        private int maxCollectCount = 10;
        private float dropRange = 3f;

        public event OnPowerUpCountChanged onPowerUpCountChanged;

        public override void Awake()
        {
            // The null guard keeps the die handler from being subscribed twice if Awake runs
            // again.
            if (character == null)
            {
                character = GetComponent<ArenaCharacter>();
                character.onUnitDie += OnUnitDie;
            }
        }

        public override void OnStartClient()
        {
            base.OnStartClient();
            
            ServerRpcRequestSyncCollectedPowerUps(LocalConnection);
        }

        
        [ServerRpc(RequireOwnership = false)]
        private void ServerRpcRequestSyncCollectedPowerUps(NetworkConnection connection)
        {
            TargetRpcSyncCollectedPowerUps(connection, collectedPowerUps.Count);
        }
        
        [TargetRpc]
        private void TargetRpcSyncCollectedPowerUps(NetworkConnection connection, int count)
        {
            DoShowCollectedPowerUp(count);
        }

        public void CollectPowerUp(PowerUpEntity powerUpEntity)
        {
            // At ten stored IDs the pickup is ignored and stays in the world, untouched.
            if (collectedPowerUps.Count == maxCollectCount)
            {
                return;
            }
            
            powerUpEntity.SetCollected();
            
            powerUpEntity.Remove();
            
            ApplyPowerUp(powerUpEntity.PowerUpData.PowerUpBuffID);    
            
            // Stores the power-up's data ID, not its buff ID. The same ID can appear more than
            // once.
            collectedPowerUps.Add(powerUpEntity.PowerUpData.ID);

            // The collection itself happens wherever this is called. Only the server pushes the
            // new count to observers.
            if (IsServer)
            {
                ClientRpcUpdateCollectedPowerUp(collectedPowerUps.Count);
            }
        }

        private void ApplyPowerUp(string powerUpBuffID)
        {
            TakeBuffData takeBuffData = new TakeBuffData(character, character, powerUpBuffID);
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(
                CoreGameplayEventID.EntityTakeBuff, takeBuffData);
        }

        [ObserversRpc]
        private void ClientRpcUpdateCollectedPowerUp(int count)
        {
            DoShowCollectedPowerUp(count);
        }
        
        private void DoShowCollectedPowerUp(int count)
        {
            Debug.Log("do show collected power up");
            onPowerUpCountChanged?.Invoke(count);
        }

        private void OnUnitDie(IArenaEntity suspect, IArenaEntity victim)
        {
            DropPowerUps(collectedPowerUps);
        }

        private void DropPowerUps(List<string> collectedPowerUps)
        {
            // A character with no power-ups drops nothing.
            if (collectedPowerUps.Count == 0)
                 return;
            
            // Half the count rounded down, but at least one. For example, 5 stored gives 2 drops
            // and 1 stored gives 1. Drops take the first entries in collection order.
            int dropCount = Mathf.Max(1, (int)(collectedPowerUps.Count / 2f));
            for (int i = 0; i < dropCount; i++)
            {
                var randomDropPosition = GetRandomDropPosition();
                CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(
                    CoreGameplayEventID.CreatePowerUp, new CreatePowerUpEventData(collectedPowerUps[i], randomDropPosition));
            }
        }


        private Vector3 GetRandomDropPosition()
        {
            var range = dropRange;
            // X and Z are each picked from -3 to 3, a 6 by 6 square centred on the character, with
            // Y kept at the character's height.
            float randomX = UnityEngine.Random.Range(-range, range);
            float randomZ = UnityEngine.Random.Range(-range, range);

            Vector3 randomPosition = transform.position + new Vector3(randomX, 0f, randomZ);
            
            Debug.Log($"random position {randomPosition}");
            
            return randomPosition;
        }
    }
}
