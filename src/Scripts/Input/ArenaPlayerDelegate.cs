/*
 * Commands a character to move, attack or cast a spell for a player id, each call carrying that
 * input's data.
 */
namespace ArenaMode
{
    public interface ArenaPlayerDelegate
    {
        void CommandCharacterMove(int playerId, MoveInputData data);
        void CommandCharacterAttack(int playerId, AttackInputData data);
        void CommandCharacterCastSpell(int playerId, CastSpellInputData data);
    }
}
