/*
 * Plays out each hero's normal attack and three spells, crates and level props, and the damage
 * rules. Each test starts a fresh match through the base class, presses the on-screen controls,
 * and steps the engine loop a set number of frames. It then checks spell states, hit points,
 * stats, positions and the live objects. Play sets up the match and scene, Track, Vfx and All
 * observe what the game produces, and Wait turns milliseconds into frames. Hits are checked with
 * AssertHit, which accepts either of two amounts.
 */
using System.Collections.Generic;
using System.Linq;
using ArenaExample;
using ArenaMode;
using ArenaMode.CoreGameplay;
using ArenaMode.SolePvpGameplay;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Arena.Tests
{
    // Combat as a player meets it: user 1 plays the first hero through the UI controls, bots stand still.
    public class CombatTests : ArenaTest
    {
        /// <summary>
        /// Ground-plane point: y is always 0, so a hero or crate stands at (x, z).
        /// </summary>
        private static Vector3 V(float x, float z) => new Vector3(x, 0, z);

        /// <summary>
        /// Unity's FindObjectsOfType returns active objects only, so a despawned or deactivated
        /// projectile, buff or crate drops out of the result.
        /// </summary>
        private static T[] All<T>() where T : Object => Object.FindObjectsOfType<T>();

        /// <summary>
        /// Prefix match, so a handler whose name carries a suffix after the id still counts.
        /// </summary>
        private static int Vfx(string id) => All<ArenaVfxHandler>().Count(v => v.name.StartsWith(id));

        /// <summary>
        /// Turns milliseconds into frames at 30 per second with integer division: Wait(500) steps
        /// 15 frames, Wait(100) 3 and Wait(4700) 141.
        /// </summary>
        private static void Wait(int ms) => EngineLoop.Step(ms * 30 / 1000);

        // Heroes of users 1, 2, ... at the first points; the points left over hold crates.
        private ArenaHero Play(string heroes, params Vector3[] points)
        {
            // Names are space separated. The first is the human user 1 and each later one is a bot
            // with id i + 1, so "FireFox Ly Buck" gives "1:FireFox", "2:Ly:bot" and "3:Buck:bot".
            var names = heroes.Split(' ');
            Match(names.Select((h, i) => i == 0 ? "1:" + h : $"{i + 1}:{h}:bot").ToArray());
            // With "Buck Ly" and three points, the first two become spawn points and the third,
            // V(0, 2.5), becomes the only crate.
            StartPlaying(options: new ArenaSceneOptions { SpawnPoints = points.Take(names.Length).ToArray(), Crates = points.Skip(names.Length).ToArray() });
            return Hero(1);
        }

        // Distinct spell states in the order they came.
        private static List<int> Track(IArenaSpell spell)
        {
            var states = new List<int>();
            // Consecutive repeats are dropped, so the list holds transitions rather than every
            // event.
            spell.onChangeState += s => { if (states.LastOrDefault() != s) states.Add(s); };
            return states;
        }

        // A touch on the control dragged (x, y) of its radius away, then released: an aimed attack or cast.
        private void Aim(SpellUIButton control, float x, float y)
        {
            // The screen position is the control's own position plus the offset scaled by 80, so
            // (0, 1) lands 80 units straight above it. Down and up use the same event, with no
            // drag between them.
            var touch = new PointerEventData { position = (Vector2)control.transform.position + new Vector2(x, y) * 80 };
            control.OnPointerDown(touch);
            control.OnPointerUp(touch);
        }

        private static float Hp(ArenaHero hero) => hero.Attributes.CurrentHP;

        private static float Stat(ArenaHero hero, CharacterStatType stat) => hero.Stats.GetStatTotal(stat);

        /// <summary>
        /// Passes when the lost amount equals the damage or exactly 1.5 times it; any other value
        /// fails.
        /// </summary>
        private static void AssertHit(float lost, float damage) => Assert.Contains(lost, new[] { damage, damage * 1.5f });

        [Fact]
        public void NormalAttackAimsAtNearestTargetPacedByAttackSpeed()
        {
            // FireFox at the origin has Ly 3 units away on +x and Buck 5 away on -z. The attack
            // must go to Ly, leave Buck at full HP and turn FireFox to face +x.
            var fox = Play("FireFox Ly Buck", V(0, 0), V(3, 0), V(0, -5));
            var attack = fox.GetNormalAttackSpell();
            var states = Track(attack);
            scene.Tap(scene.AttackControl);
            StepUntil(() => attack.CurrentState == (int)BaseSpellState.Cooldown, 30);
            Assert.Equal(454, attack.CurrentCoolDown);
            // This tap lands during the cooldown, and the recorded states show it starts no second
            // cast.
            scene.Tap(scene.AttackControl);
            StepUntil(() => attack.CurrentState == (int)BaseSpellState.Idle, 20);
            Assert.Equal(new[] { (int)BaseSpellState.Casting, (int)BaseSpellState.Cooldown, (int)BaseSpellState.Idle }, states);
            AssertHit(3000 - Hp(Hero(2)), 280);
            Assert.Equal(3600, Hp(Hero(3)));
            Assert.Equal(1f, fox.Transform.FaceDirection.x, 3);
        }

        [Fact]
        public void CrateStopsBulletsWithHitVfxAndBulletsReload()
        {
            // Buck aims at Ly along +z with the crate halfway, at z 2.5, so a shot aimed up meets
            // the crate first.
            var buck = Play("Buck Ly", V(0, 0), V(0, 5), V(0, 2.5f));
            var gun = (RangeAttackSpell)buck.GetNormalAttackSpell();
            Aim(scene.AttackControl, 0, 1);
            // One shot spends a bullet, from three down to two; the reload back to three is timed
            // from here.
            StepUntil(() => gun.currentBullet == 2, 10);
            float shot = Time.time;
            StepUntil(() => Vfx("BulletHit") == 1, 20);
            Wait(500);
            Assert.Empty(All<ArenaProjectile>());
            AssertHit(1200 - All<LevelCrateProp>().Single().CurrentHP, 240);
            // Ly keeps full HP because the crate took the bullet.
            Assert.Equal(3000, Hp(Hero(2)));
            StepUntil(() => gun.currentBullet == 3, 40);
            Assert.Equal(1.5f, Time.time - shot, 3);
        }

        [Fact]
        public void ActiveSpellCastsLockingMovementThenCoolsDownBySkillCdRate()
        {
            var ly = Play("Ly FireFox", V(0, 0), V(6, 6));
            // A flat SkillCdRate bonus of 1 is in place before casting, and the cooldown read
            // below is taken with it.
            ly.AddStatModifiers(new[] { new CharacterStatModifier { stat = CharacterStatType.SkillCdRate, flatBonus = 1 } });
            var skill = ly.Spells[0];
            var states = Track(skill);
            scene.Tap(scene.SpellControls[0]);
            scene.Move(new Vector2(1, 0));
            // Wait(300) is 9 frames; the held move input must leave x at 0 while the cast locks
            // movement.
            Wait(300);
            Assert.Equal(0, ly.Transform.Position.x);
            StepUntil(() => skill.CurrentState == (int)BaseSpellState.Cooldown, 10);
            Assert.Equal(3000, skill.CurrentCoolDown);
            Wait(200);
            // After the cast, the same held input moves Ly more than 0.5 along x within 6 frames.
            Assert.True(ly.Transform.Position.x > 0.5f);
            scene.Move(Vector2.zero);
            // A tap during cooldown must not start a cast: the state list ends Casting, Cooldown,
            // Ready with no second Casting.
            scene.Tap(scene.SpellControls[0]);
            Wait(2700);
            StepUntil(() => skill.CanCast(), 15);
            Assert.Equal(new[] { (int)BaseSpellState.Casting, (int)BaseSpellState.Cooldown, (int)BaseSpellState.Ready }, states);
        }

        [Fact]
        public void LySkill2ShieldLastsForItsChannel()
        {
            var ly = Play("Ly FireFox", V(0, 0), V(3, 0));
            var states = Track(ly.Spells[1]);
            scene.Tap(scene.SpellControls[1]);
            EngineLoop.Step(2);
            // The posted 100 damage arrives while the shield is up and leaves 750 of it.
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeDamage, new TakeDamageData(Hero(2), ly, 100, false, false));
            Wait(200);
            Assert.Equal(750, ly.Attributes.CurrentVirtualHP);
            Assert.Equal(1, Vfx("LyShield"));
            // The channel may run up to 150 frames; once Cooldown arrives, the shield's virtual HP
            // is back to 0.
            StepUntil(() => states.Count == 3, 150);
            Assert.Equal(new[] { (int)BaseSpellState.Casting, (int)BaseSpellState.Channeling, (int)BaseSpellState.Cooldown }, states);
            Assert.Equal(0, ly.Attributes.CurrentVirtualHP);
        }

        [Fact]
        public void LySkill3BoostsAndEnhancesAttacksAndKillsShortenIt()
        {
            // FireFox, 3 away, is the nearest target; Buck at 7 is out of the way.
            var ly = Play("Ly FireFox Buck", V(0, 0), V(3, 0), V(-7, 0));
            var skill = (LySkill3)ly.Spells[2];
            var gun = (RangeAttackSpell)ly.GetNormalAttackSpell();
            scene.Tap(scene.SpellControls[2]);
            Wait(2000);
            // After 60 frames of the skill, attack speed, ATK and move speed carry the boost. The
            // same stats fall back to 1 and 260 once the skill cools down.
            Assert.Equal((1.5f, 360f), (Stat(ly, CharacterStatType.AtkSpeed), Stat(ly, CharacterStatType.ATK)));
            Assert.Equal(4.5f * 1.15f, Stat(ly, CharacterStatType.MoveSpeed), 4);
            // With one hit point left, the next attack is a kill, so the kill's effect on the
            // channel can be measured.
            Hero(2).Attributes.SetCurrentHp(1);
            int channelled = skill.CurrentChannelTime;
            scene.Tap(scene.AttackControl);
            StepUntil(() => Hero(2).IsDead(), 20);
            // The kill cut at least 1000 from the channel time that remained just before the
            // attack.
            Assert.InRange(skill.CurrentChannelTime, 0, channelled - 1000);
            Assert.Equal(4, gun.currentBullet);
            StepUntil(() => skill.CurrentState == (int)BaseSpellState.Cooldown, 200);
            Assert.Equal((1f, 260f), (Stat(ly, CharacterStatType.AtkSpeed), Stat(ly, CharacterStatType.ATK)));
            scene.Tap(scene.AttackControl);
            Wait(200);
            // Outside the skill one attack leaves three bullets, compared with four after the
            // boosted kill.
            Assert.Equal(3, gun.currentBullet);
        }

        [Fact]
        public void BuckSkill1RagesForFiveSeconds()
        {
            var buck = Play("Buck Ly", V(0, 0), V(6, 6));
            scene.Tap(scene.SpellControls[0]);
            // At 141 frames, before five seconds, the boosted stats and a single StatBonusBuff are
            // present. At 15 frames later, past five seconds, both are gone.
            Wait(4700);
            Assert.Equal((1.4f, 4.8f), (Stat(buck, CharacterStatType.AtkSpeed), Stat(buck, CharacterStatType.MoveSpeed)));
            Assert.Single(All<StatBonusBuff>());
            Wait(500);
            Assert.Equal((1f, 4f), (Stat(buck, CharacterStatType.AtkSpeed), Stat(buck, CharacterStatType.MoveSpeed)));
            Assert.Empty(All<StatBonusBuff>());
        }

        [Fact]
        public void BufenoSkill2ShieldsSelfAndKnocksBackNearbyEnemies()
        {
            // Ly at distance 2 is in reach and Buck at distance 4 is not; the fourth point puts a
            // crate at (0, 2).
            var bufeno = Play("Bufeno Ly Buck", V(0, 0), V(2, 0), V(-4, 0), V(0, 2));
            scene.Tap(scene.SpellControls[1]);
            Wait(600);
            Assert.Equal(1260, bufeno.Attributes.CurrentVirtualHP, 2);
            // Ly is pushed from x 2 to x 5 while Buck stays at -4.
            Assert.Equal(5, Hero(2).Transform.Position.x, 3);
            Assert.Equal(-4, Hero(3).Transform.Position.x);
            Wait(3000);
            Assert.Equal(0, bufeno.Attributes.CurrentVirtualHP);
        }

        [Fact]
        public void BufenoSkill3ChargesThroughEnemiesAndStopsAtCrate()
        {
            // Ly stands in the path at z 2.5 and the crate at z 5.
            var bufeno = Play("Bufeno Ly", V(0, 0), V(0, 2.5f), V(0, 5));
            var states = Track(bufeno.Spells[2]);
            scene.Tap(scene.SpellControls[2]);
            StepUntil(() => states.Count == 2, 10);
            // While charging, Bufeno is on the Dash layer; it returns to Character once the charge
            // is over.
            Assert.Equal(LayerMask.NameToLayer("Dash"), bufeno.gameObject.layer);
            StepUntil(() => states.Count == 3, 20);
            // Ly lost 426 as the charge passed through it. The charge stopped with Bufeno between
            // z 3.5 and 4.3, short of the crate at 5.
            Assert.Equal(3000 - 426, Hp(Hero(2)));
            Assert.InRange(bufeno.Transform.Position.z, 3.5f, 4.3f);
            Wait(300);
            // Nine frames later Bufeno is between z 2 and 2.7, and the crate still has its full
            // 1200.
            Assert.InRange(bufeno.Transform.Position.z, 2f, 2.7f);
            Assert.Equal(1200, All<LevelCrateProp>().Single().CurrentHP);
            Assert.Equal(LayerMask.NameToLayer("Character"), bufeno.gameObject.layer);
        }

        [Fact]
        public void FireFoxSkill1DashesShortOfCratesLeavingBurningTrail()
        {
            // Ly is in the path at z 2 and the crate at z 5.
            var fox = Play("FireFox Ly", V(0, 0), V(0, 2), V(0, 5));
            scene.Tap(scene.SpellControls[0]);
            Wait(200);
            Assert.Equal(LayerMask.NameToLayer("Dash"), fox.gameObject.layer);
            Wait(300);
            // FireFox ends at z 4 to one decimal, short of the crate at 5, with four trail
            // projectiles and one BurnBuff in play.
            Assert.Equal(4, fox.Transform.Position.z, 1);
            Assert.Equal(4, All<ArenaProjectile>().Length);
            Assert.Single(All<BurnBuff>());
            // Ly has lost between 1 and 100 HP, no more.
            Assert.InRange(Hp(Hero(2)), 2900, 2999);
            // 126 more frames clear both the trail and the burn.
            Wait(4200);
            Assert.Empty(All<ArenaProjectile>());
            Assert.Empty(All<BurnBuff>());
        }

        [Fact]
        public void FireFoxSkill2BlastsKnocksBackAndBoostsSelf()
        {
            // Ly at distance 2 is in the blast, Buck at 7 is not, and the crate sits at (0, -2).
            var fox = Play("FireFox Ly Buck", V(0, 0), V(2, 0), V(7, 0), V(0, -2));
            scene.Tap(scene.SpellControls[1]);
            Wait(300);
            Assert.Equal(1, Vfx("FoxAoe"));
            // After 9 frames the blast effect shows but has not yet dealt damage.
            Assert.Equal(3000, Hp(Hero(2)));
            Wait(500);
            // By 24 frames FireFox's ATK is 364 against 280 without the boost, and Ly has lost 564
            // and been pushed from x 2 to 5. Buck, the crate and FireFox's own 2800 HP are
            // untouched.
            Assert.Equal(364, Stat(fox, CharacterStatType.ATK), 3);
            Assert.Equal(3000 - 564, Hp(Hero(2)));
            Assert.Equal(5, Hero(2).Transform.Position.x, 3);
            Assert.Equal((3600f, 7f), (Hp(Hero(3)), Hero(3).Transform.Position.x));
            Assert.Equal((1200f, 2800f), (All<LevelCrateProp>().Single().CurrentHP, Hp(fox)));
            Wait(4000);
            // 120 frames later ATK is back at 280.
            Assert.Equal(280, Stat(fox, CharacterStatType.ATK), 3);
        }

        [Fact]
        public void FireFoxSkill3BombLandsOnNearestAndHurtsAround()
        {
            // Ly at (5, 0) is nearest the origin. Buck is 2.5 from Ly and Bufeno 4 from Ly, so the
            // blast reaches Buck but not Bufeno.
            Play("FireFox Ly Buck Bufeno", V(0, 0), V(5, 0), V(5, 2.5f), V(5, -4));
            scene.Tap(scene.SpellControls[2]);
            Wait(400);
            // At 12 frames the bomb is still in the air, above y 0, and nobody is hurt yet.
            Assert.True(All<ParabolaProjectile>().Single().Transform.Position.y > 0);
            Assert.Equal(3000, Hp(Hero(2)));
            Wait(600);
            Assert.Empty(All<ParabolaProjectile>());
            Assert.Equal(1, Vfx("FoxBombBlow"));
            // At 30 frames the bomb is gone; Ly and Buck each lost 720 while Bufeno keeps 4200.
            Assert.Equal((3000f - 720, 3600f - 720, 4200f), (Hp(Hero(2)), Hp(Hero(3)), Hp(Hero(4))));
        }

        [Fact]
        public void LevelPropPartsPlaceAnimateAndCopyColliders()
        {
            // the map's crate: level-prop parts, its collider sized by the content and copied onto the prop
            var fox = Play("FireFox Ly", V(0, 0), V(-9, 0), V(3, 0));
            // Ly at x -9 is farther away than the crate at x 3, so FireFox's attack goes to the
            // crate.
            var prop = All<LevelCrateProp>().Single();
            Assert.IsType<LevelPropTransform>(prop.Transform);
            Assert.Equal((V(3, 0), 0.7f), (prop.Transform.Position, ((SphereCollider)prop.EntityCollider.ColliderDetector.GetCollider()).radius));
            Assert.Equal(0.7f, Assert.IsType<SphereCollider>(prop.GetComponents<Collider>().Single()).radius);
            scene.Tap(scene.AttackControl);
            Wait(500);
            var animator = fox.GetComponent<LevelPropAnimator>().Animator;
            // FireFox's animator has the attack flag set and attack_speed at 1.1 after attacking.
            Assert.Equal((true, 1.1f), (animator.GetBool("attack"), animator.GetFloat("attack_speed")));
            AssertHit(1200 - prop.CurrentHP, 280);
            var entityCollider = prop.EntityCollider;
            entityCollider.SetColliderSize(new ColliderSize { size = new Vector3(2, 1, 2) });
            // A box size of (2, 1, 2) gives a boundary radius of 1.5 here.
            Assert.Equal(1.5f, entityCollider.GetBoundaryRadius(), 3);
            entityCollider.SetColliderSize(new ColliderSize { radius = 1 });
            // The new radius reaches the prop's own collider only after a frame is stepped.
            EngineLoop.Step();
            Assert.Equal(1f, Assert.IsType<SphereCollider>(prop.GetComponents<Collider>().Single()).radius);
            Assert.IsType<SphereCollider>(entityCollider.ColliderDetector.GetCollider());
            // After the first hit the crate has at most 1200 - 280 = 920 HP, so 1000 damage
            // destroys it, and a power-up appears where it stood.
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeDamage, new TakeDamageData(fox, prop, 1000, false, false));
            EngineLoop.Step();
            Assert.Empty(All<LevelCrateProp>());
            Assert.Equal(V(3, 0), All<PowerUpEntity>().Single().Transform.Position);
        }

        [Fact]
        public void DamageBreaksShieldsFirstAndKillsOnce()
        {
            var ly = Play("Ly FireFox Buck", V(0, 0), V(3, 0), V(-3, 0));
            var shield = ly.Spells[1];
            var events = CoreGamePlayEventManager.coreGameplayEventDispatcher;
            int deaths = 0;
            System.Action<object> died = _ => deaths++;
            events.RegisterListener(CoreGameplayEventID.CharacterDie, died);
            void Hit(float damage, bool missed = false) =>
                events.PostEvent(CoreGameplayEventID.EntityTakeDamage, new TakeDamageData(Hero(2), ly, damage, false, missed));
            scene.Tap(scene.SpellControls[1]);
            Wait(400);
            // Ly's HP falls from 3000 to 2750, so the shield absorbed 750 of the 1000 and the rest
            // passed through. That ends the shield spell and its effect.
            Hit(1000);
            EngineLoop.Step();
            Assert.Equal((0f, 2750f), (ly.Attributes.CurrentVirtualHP, Hp(ly)));
            Assert.Equal(((int)BaseSpellState.Cooldown, 0), (shield.CurrentState, Vfx("LyShield")));
            // A hit flagged as missed deals nothing, even at 5000.
            Hit(5000, true);
            Assert.Equal(2750, Hp(ly));
            // The first 5000 kills; the second lands on a dead hero and must not raise a second
            // CharacterDie.
            Hit(5000);
            Hit(5000);
            // The listener is removed before asserting, so it does not outlive this test.
            events.RemoveListener(CoreGameplayEventID.CharacterDie, died);
            Assert.Equal((1, true), (deaths, ly.IsDead()));
            // An attack command for the dead hero leaves its normal attack Idle.
            scene.GameController.CommandCharacterAttack(1, new AttackInputData(Vector2.zero, (int)AttackInputData.AttackInputStatus.release));
            Assert.Equal((int)BaseSpellState.Idle, ly.GetNormalAttackSpell().CurrentState);
        }

        [Fact]
        public void OnlyCancellableCastsGiveWayToAnotherCast()
        {
            var fox = Play("FireFox Ly", V(0, 0), V(3, 0));
            var attack = fox.GetNormalAttackSpell();
            // Three frames after spell 1, the attack is tapped. Spell 1 gives way and goes to
            // Cooldown while the attack starts casting.
            scene.Tap(scene.SpellControls[1]);
            Wait(100);
            scene.Tap(scene.AttackControl);
            Assert.Equal(((int)BaseSpellState.Cooldown, (int)BaseSpellState.Casting), (fox.Spells[1].CurrentState, attack.CurrentState));
            Wait(1000);
            AssertHit(3000 - Hp(Hero(2)), 280);
            // Spell 2 does not give way: it stays Casting and the attack stays Idle.
            scene.Tap(scene.SpellControls[2]);
            Wait(100);
            scene.Tap(scene.AttackControl);
            Assert.Equal(((int)BaseSpellState.Casting, (int)BaseSpellState.Idle), (fox.Spells[2].CurrentState, attack.CurrentState));
        }
    }
}
