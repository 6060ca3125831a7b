using FishNet;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class PowerUpCreator : MonoBehaviour
    {
        // Server only; the caller's InitializePowerUpEntity adds it to the managed entities.
        public PowerUpEntity CreatePowerUpEntity(string powerUpController, Vector3 position, Quaternion rotation)
        {
            if (InstanceFinder.NetworkManager?.IsServer != true) return null;
            return CoreGameplayGameController.CreateObject<PowerUpEntity>(powerUpController, position, rotation, true);
        }
    }
}
