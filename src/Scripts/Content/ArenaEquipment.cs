/*
 * A scene component that implements IEquipment and adds no behaviour.
 */
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public class ArenaEquipment : MonoBehaviour, IEquipment
    {
    }
}
