/*
 * Defines the input payloads that clients send to the server for moving, attacking and casting
 * spells, plus a loose wrapper pairing an input type with a boxed payload.
 */
using UnityEngine;

namespace ArenaMode
{
    public class UserInputData
    {
        public UserInputType inputType;
        /// <summary>
        /// The payload is boxed as object, so its type is known only from inputType.
        /// </summary>
        public object inputData;

    }

    public struct MoveInputData
    {
        public bool isPressing;
        public Vector2 inputDirection;
        public MoveInputData(Vector2 inputDirection, bool isPressing)
        {
            this.isPressing = isPressing;
            this.inputDirection = inputDirection;
        }
    }

    public struct AttackInputData
    {
        /// <summary>
        /// Holding is 1 and release follows as 2; status stores these as a plain int.
        /// </summary>
        public enum AttackInputStatus
        {
            holding = 1,
            release
        }

        public int status;
        public Vector2 inputDirection;

        public AttackInputData(Vector2 inputDirection, int status)
        {
            this.status = status;
            this.inputDirection = inputDirection;
        }
    }

    public struct CastSpellInputData
    {
        public int spellIndex;
        public Vector2 inputDirection;

        public CastSpellInputData(int spellIndex, Vector2 inputDirection)
        {
            this.spellIndex = spellIndex;
            this.inputDirection = inputDirection;
        }
    }
}
