/*
 * Places the level's configured map props at level start and hands out player spawn points in
 * rotation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ArenaMode.SolePvpGameplay
{
    public class ArenaPvpMapController : MonoBehaviour
    {
        [Serializable]
        public class MapPropSpawn
        {
            public string propId;
            public Transform point;
        }

        [SerializeField] private List<Transform> spawnPoints = new List<Transform>();
        [SerializeField] private List<MapPropSpawn> mapProps = new List<MapPropSpawn>();
        private int nextSpawnPoint;

        public void InitializeLevel()
        {
            // Resetting here makes spawn points start again from the first after each level start.
            nextSpawnPoint = 0;
            foreach (MapPropSpawn spawn in mapProps)
            {
                IMapPropData data = AContentProvider.Instance.GetMapPropData(spawn.propId);
                // Props whose id has no content data, or whose prefab fails to create, are skipped
                // silently.
                if (data == null) continue;

                IDynamicMapProp prop = AGameController.Instance.CreateMapProp(data.EntityLogicController,
                    spawn.point.position, spawn.point.rotation);
                if (prop == null) continue;

                prop.LoadMapPropData(data);
                prop.Initialize(spawn.point.position, spawn.point.rotation);
                AGameController.Instance.AddEntityToManager(prop);
            }
        }

        public Transform GetSpawnPoint()
        {
            // The modulo wraps: with three points, the fourth call gets index 3 % 3 = 0. At least
            // one spawn point is needed, since the modulo throws on an empty list.
            Transform point = spawnPoints[nextSpawnPoint % spawnPoints.Count];
            nextSpawnPoint++;
            return point;
        }
    }
}
