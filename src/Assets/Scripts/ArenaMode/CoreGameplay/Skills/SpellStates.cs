/*
 * Spell state codes as ints. Ready and ChannelingEnd are aliases sharing the values of Idle and
 * Cooldown, and ActiveSpellState re-exposes three of them as int constants.
 */
namespace ArenaMode.CoreGameplay
{
    public enum BaseSpellState
    {
        Idle = 101,
        Ready = Idle,
        Casting = 102,
        Cooldown = 104,
        Channeling = 105,
        ChannelingEnd = Cooldown
    }

    public static class ActiveSpellState
    {
        public const int Casting = (int)BaseSpellState.Casting;
        public const int Channeling = (int)BaseSpellState.Channeling;
        public const int Finishing = (int)BaseSpellState.Cooldown;
    }
}
