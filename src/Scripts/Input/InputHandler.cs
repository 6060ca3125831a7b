/*
 * Routes a user input to the callback for its type, after casting the untyped data to that type's
 * input class. LocalUIVirtualInputFilter sends attack and spell input through it.
 */
using System;
using UnityEngine;

namespace ArenaMode
{
    public enum UserInputType
    {
        Move,
        Attack,
        CastSpell
    }

    public class InputHandler : MonoBehaviour
    {
        public Action<MoveInputData> onMoveInput;
        public Action<AttackInputData> onAttackInput;
        public Action<CastSpellInputData> onCastSpellInput;

        public void HandleInput(UserInputData input)
        {
            // Data of the wrong class makes the cast throw, and input whose callback is unset is
            // dropped.
            switch (input.inputType)
            {
                case UserInputType.Move:
                    onMoveInput?.Invoke((MoveInputData)input.inputData);
                    break;
                case UserInputType.Attack:
                    onAttackInput?.Invoke((AttackInputData)input.inputData);
                    break;
                case UserInputType.CastSpell:
                    onCastSpellInput?.Invoke((CastSpellInputData)input.inputData);
                    break;
            }
        }
    }
}
