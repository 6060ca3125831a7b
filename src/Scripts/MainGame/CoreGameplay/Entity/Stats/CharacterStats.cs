/*
 * Holds per-character numbers: CharacterStats combines stored base values with stacked flat and
 * percent modifiers into a stat total, and CharacterAttributes keeps current and virtual HP,
 * clamped at zero, raising an event on every set. It also declares the stat and team enums and two
 * status key strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ArenaMode.CoreGameplay
{
    public enum CharacterStatType
    {
        HP,
        ATK,
        AtkSpeed,
        MoveSpeed,
        SkillCdRate
    }

    public enum ArenaTeam
    {
        Free
    }

    public static class Const
    {
        public const string LOCK_MOVEMENT_STATUS = "lock_movement";
        public const string LOCK_ROTATION_STATUS = "lock_rotation";
    }

    [Serializable]
    public class CharacterStatModifier
    {
        public CharacterStatType stat;
        public float flatBonus;
        // 20 = +20 %
        public float percentBonus;
    }

    public class CharacterStats
    {
        private readonly Dictionary<CharacterStatType, float> baseValues = new Dictionary<CharacterStatType, float>();
        private readonly List<CharacterStatModifier> modifiers = new List<CharacterStatModifier>();

        public void SetBaseValues(IDictionary<CharacterStatType, float> values)
        {
            // Replaces every base value rather than merging; a null map leaves all stats at their
            // defaults.
            baseValues.Clear();
            if (values == null) return;
            foreach (var pair in values) baseValues[pair.Key] = pair.Value;
        }

        public float GetStatBaseValue(CharacterStatType stat)
        {
            if (baseValues.TryGetValue(stat, out var value)) return value;
            // Stats with no base value give 0, except AtkSpeed and SkillCdRate, which give 1.
            return stat is CharacterStatType.AtkSpeed or CharacterStatType.SkillCdRate ? 1f : 0f;
        }

        public float GetStatTotal(CharacterStatType stat)
        {
            float flat = 0f, percent = 0f;
            foreach (var modifier in modifiers)
            {
                if (modifier.stat != stat) continue;
                flat += modifier.flatBonus;
                percent += modifier.percentBonus;
            }
            // Flat bonuses are added before the summed percent applies: base 100, flats +20 and
            // +10, and percents 20 and -10 give 130 × 1.1 = 143. A percent sum below -100 makes
            // the total negative.
            return (GetStatBaseValue(stat) + flat) * (1f + percent / 100f);
        }

        public void AddModifiers(IEnumerable<CharacterStatModifier> values)
        {
            modifiers.AddRange(values);
        }

        public void RemoveModifiers(IEnumerable<CharacterStatModifier> values)
        {
            // Removal is by reference and drops one occurrence per item, so a modifier object
            // added twice has to be removed twice.
            foreach (var modifier in values) modifiers.Remove(modifier);
        }
    }

    public class CharacterAttributes
    {
        public float CurrentHP { get; private set; }
        public float CurrentVirtualHP { get; private set; }

        public event Action<float> onCurrentHpChanged;
        public event Action<float> onCurrentVirtualHpChanged;

        public void SetCurrentHp(float value)
        {
            // Negative values clamp to 0, and the event fires even when the value is unchanged.
            CurrentHP = Mathf.Max(0f, value);
            onCurrentHpChanged?.Invoke(CurrentHP);
        }

        public void SetCurrentVirtualHp(float value)
        {
            CurrentVirtualHP = Mathf.Max(0f, value);
            onCurrentVirtualHpChanged?.Invoke(CurrentVirtualHP);
        }
    }
}
