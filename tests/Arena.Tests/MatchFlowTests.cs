/*
 * Follows a match from lobby to result: the wait for absent humans, the intro, play, kills and the
 * end window. Around that it checks input gating, head UI colours, power-ups, bush visibility and
 * the entity queries. Tests drive the game by sending input straight to the local player's
 * InputHandler or by posting EntityTakeDamage events. They then read state, positions and TMP
 * texts. Named walks children, inactive ones included, and returns the last match; Text, LastKill
 * and the colour checks all go through it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ArenaExample;
using ArenaMode;
using ArenaMode.CoreGameplay;
using ArenaMode.SolePvpGameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Arena.Tests
{
    public class MatchFlowTests : ArenaTest
    {
        private static readonly Vector2 Up = new Vector2(0, 1), Right = new Vector2(1, 0);
        /// <summary>
        /// Blue marks the local player's own hero and Red the other heroes.
        /// </summary>
        private static readonly Color Red = new Color(0.9f, 0.2f, 0.2f), Blue = new Color(0.2f, 0.5f, 1f);

        private static T Named<T>(Component root, string name) where T : Component
        {
            // Searches inactive children and the root itself. Last with a predicate throws
            // InvalidOperationException when nothing matches, so a missing child fails the test at
            // once.
            return root.GetComponentsInChildren<T>(true).Last(c => c.name == name);
        }

        private static string Text(Component root, string name)
        {
            return Named<TMP_Text>(root, name).text;
        }

        private static void Damage(IArenaEntity from, IArenaEntity target, float damage)
        {
            // The tests assert right after posting without stepping a frame, so damage, deaths and
            // the match end must take effect within this call.
            CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.EntityTakeDamage, new TakeDamageData(from, target, damage, false, false));
        }

        private void Command(UserInputType type, object data)
        {
            // Feeds the input to the local player's InputHandler directly, bypassing the on-screen
            // controls.
            scene.GameController.LocalPlayer.GetComponentInChildren<InputHandler>().HandleInput(new UserInputData { inputType = type, inputData = data });
        }

        private (string, string) LastKill()
        {
            // The newest entry is the last KillLogItem, and the pair reads killer then victim.
            var item = scene.ActionWindow.GetComponentsInChildren<KillLogItem>(true).Last();
            return (Text(item, "textUserName1"), Text(item, "textUsername2"));
        }

        [Fact]
        public void MatchWaitsTenSecondsForAHumanWhoNeverComesPlaysAfterTheIntroAndTheLastHeroAliveWins()
        {
            // User 3 is a human, but only token-1 signs in, so the match waits for a player who
            // never comes.
            Match("1:Ly", "2:FireFox:bot", "3:Buck");
            Start(options: new ArenaSceneOptions { SpawnPoints = new[] { new Vector3(-2, 0, 0), new Vector3(2, 0, 0), new Vector3(0, 0, 4) } });
            StepUntil(() => State == GameState.WaitForPlayer);
            Assert.Equal(new Vector3(-2, 0, 0), Hero(1).Transform.Position);
            Assert.Equal(new Vector3(2, 0, 0), Hero(2).Transform.Position);
            int frame = Time.frameCount;
            StepUntil(() => State == GameState.BeginPlay);
            // Elapsed time is frame count times EngineLoop.FrameTime. The wait must last 9.9 to
            // 10.1 s and the intro 5.1 to 5.4 s.
            Assert.InRange((Time.frameCount - frame) * EngineLoop.FrameTime, 9.9f, 10.1f);
            frame = Time.frameCount;
            StepUntil(() => State == GameState.Playing);
            Assert.InRange((Time.frameCount - frame) * EngineLoop.FrameTime, 5.1f, 5.4f);
            Assert.True(Hero(2).IsActivated);

            // With heroes 3 and 2 dead, hero 1 is the last alive, so the state is SuccessfulEnded
            // at once and the end window tops user 1.
            Damage(Hero(1), Hero(3), 1e6f);
            Damage(Hero(1), Hero(2), 1e6f);
            Assert.Equal(GameState.SuccessfulEnded, State);
            Assert.Equal("1", Text(scene.EndWindow, "textTop"));
        }

        [Fact]
        public void MatchWithoutHumansSkipsTheWaitAndForceStopEndsItAsFailed()
        {
            Match("1:Ly:bot", "2:FireFox:bot");
            Start(options: new ArenaSceneOptions { Client = false });
            // the state reads 0 (SuccessfulEnded) until the game starts; the first state seen after it is the intro
            StepUntil(() => State != GameState.SuccessfulEnded);
            Assert.Equal(GameState.BeginPlay, State);

            scene.GameController.ForceStop();
            // ForceStop stops the server within five frames, and EngineLoop.Run(false) reports
            // FailedEnded as an int.
            StepUntil(() => !scene.NetworkManager.IsServer, 5);
            Assert.Equal(GameState.FailedEnded, State);
            Assert.Equal((int)GameState.FailedEnded, EngineLoop.Run(false));
        }

        [Fact]
        public void CommandsReachTheHeroOnlyWhilePlaying()
        {
            Start();
            var screen = new GameObject("Screen").AddComponent<ConsoleScreen>();
            screen.Scene = scene;
            StepUntil(() => scene.GameController.LocalPlayer != null);
            var hero = Hero(1);
            var position = hero.Transform.Position;
            // These three commands arrive before Playing and must all be dropped; position and
            // spell states are checked after the console attack.
            Command(UserInputType.Move, new MoveInputData(Up, true));
            Command(UserInputType.Attack, new AttackInputData(Right, (int)AttackInputData.AttackInputStatus.release));
            Command(UserInputType.CastSpell, new CastSpellInputData(0, Vector2.zero));
            bool typed = false;
            // Runs before every frame, and the flag makes it enqueue only once, in the first
            // Playing frame.
            EngineLoop.BeforeUpdate += () =>
            {
                if (State != GameState.Playing || typed) return;
                // typed on the console in the frame play starts, before the controls' Start
                typed = true;
                screen.Typed.Enqueue("attack");
            };
            StepUntil(() => typed);
            EngineLoop.Step(10);
            Assert.Equal(position, hero.Transform.Position);
            // The attack is in Cooldown only because of the console's "attack", and spell 0 is
            // still Ready because the earlier cast command was ignored.
            Assert.Equal((int)BaseSpellState.Cooldown, hero.GetNormalAttackSpell().CurrentState);
            Assert.Equal((int)BaseSpellState.Ready, hero.Spells[0].CurrentState);
            EngineLoop.Step(20);

            Command(UserInputType.Move, new MoveInputData(Up, true));
            EngineLoop.Step(10);
            Command(UserInputType.Move, new MoveInputData(Vector2.zero, false));
            // Ten frames of upward input move the hero more than one unit along +z.
            Assert.True(hero.Transform.Position.z > position.z + 1f);
            Command(UserInputType.Attack, new AttackInputData(Right, (int)AttackInputData.AttackInputStatus.holding));
            EngineLoop.Step(2);
            // Holding the attack aims without firing: after 2 frames the hero faces +x.
            Assert.True((hero.Transform.FaceDirection - Vector3.right).magnitude < 1e-3f);
            Command(UserInputType.Attack, new AttackInputData(Right, (int)AttackInputData.AttackInputStatus.release));
            // Release and cast take effect within the call, before any frame is stepped.
            Assert.Equal((int)BaseSpellState.Casting, hero.GetNormalAttackSpell().CurrentState);
            Command(UserInputType.CastSpell, new CastSpellInputData(0, Vector2.zero));
            Assert.Equal((int)BaseSpellState.Casting, hero.Spells[0].CurrentState);
        }

        [Fact]
        public void KillsAreCreditedLoggedAndRanked()
        {
            Match("1:Ly", "2:FireFox:bot", "3:Buck:bot", "4:Bufeno:bot");
            StartPlaying(options: new ArenaSceneOptions { SpawnPoints = new[] { new Vector3(-2, 0, 0), new Vector3(2, 0, 0), new Vector3(6, 0, 0), new Vector3(-6, 0, 0) } });
            // Hero 2's 100 damage is the last hit on hero 3, so the dead-zone death that follows
            // is credited to P2.
            Damage(Hero(2), Hero(3), 100);
            Hero(3).Transform.SetPosition(scene.DeadZone.transform.position);
            StepUntil(() => Hero(3).IsDead(), 3);
            Assert.Equal(("P2", "P3"), LastKill());
            // Four heroes less one leaves 3 alive.
            Assert.Equal("Peto alive: 3", Text(scene.ActionWindow, "textPetoAlive"));

            Damage(Hero(1), Hero(4), 1e6f);
            Assert.Equal(("P1", "P4"), LastKill());
            Assert.Equal("Peto alive: 2", Text(scene.ActionWindow, "textPetoAlive"));

            // Killing hero 1 leaves hero 2 as the last alive, so the end window tops user 2.
            Damage(Hero(2), Hero(1), 1e6f);
            Assert.Equal("2", Text(scene.EndWindow, "textTop"));
            Assert.Equal(GameState.SuccessfulEnded, State);
        }

        [Fact]
        public void DeadZoneKillCreditsNobodyWhenTheLastHeroHitIsOlderThanThreeSeconds()
        {
            StartPlaying();
            Damage(Hero(1), Hero(2), 100);
            // The 4.1 s sleep steps no frames; only real time passes before hero 2 enters the dead
            // zone.
            Thread.Sleep(4100);
            Hero(2).Transform.SetPosition(scene.DeadZone.transform.position);
            StepUntil(() => State == GameState.SuccessfulEnded, 3);
            // Hero 2's death ends the match and leaves no kill log entry, since nobody is
            // credited.
            Assert.Empty(scene.ActionWindow.GetComponentsInChildren<KillLogItem>(true));
        }

        [Fact]
        public void JoiningPlayerFocusesOwnHeroColoursTheOthersAndItsReadyReportStartsTheIntro()
        {
            Start();
            // Waits until hero 2 exists and its head shows the name P2.
            StepUntil(() => Hero(2) != null && Text(Hero(2), "textUserName") == "P2");
            EngineLoop.Step(2);
            var camera = Object.FindObjectsOfType<PvpGameplayCameraController>().Single();
            // The camera sits 12 above hero 1 and 8 behind it on z.
            Assert.Equal(Hero(1).transform.position + new Vector3(0, 12, -8), camera.transform.position);
            Assert.Equal("P1", Text(Hero(1), "textUserName"));
            Assert.Equal(Blue, Named<TMP_Text>(Hero(1), "textUserName").color);
            Assert.Equal(Red, Named<TMP_Text>(Hero(2), "textUserName").color);
            Assert.Equal(Blue, Named<Image>(Named<HpFillerBar>(Hero(1), "hpBar"), "filler").color);
            Assert.Equal(Red, Named<Image>(Named<HpFillerBar>(Hero(2), "hpBar"), "filler").color);
            Assert.True(Named<CharacterHeadUI>(Hero(1), "HeadUI").gameObject.activeSelf && Named<CharacterHeadUI>(Hero(2), "HeadUI").gameObject.activeSelf);
            StepUntil(() => State == GameState.BeginPlay, 5);
            // The intro began under one second of game time, far short of the ten-second wait,
            // because the only human has joined and reported ready.
            Assert.True(Time.time < 1f);
        }

        [Fact]
        public void PowerUpsAreCreatedCollectedUpToTenAndHalfDroppedAtDeath()
        {
            StartPlaying();
            var hero = Hero(1);
            float atk = hero.Stats.GetStatTotal(CharacterStatType.ATK);
            IEnumerable<PowerUpEntity> PowerUps() => scene.EntityManager.GetEntities().OfType<PowerUpEntity>().Where(p => !p.IsRemoved).ToList();
            void Create(Vector3 position) => CoreGamePlayEventManager.coreGameplayEventDispatcher.PostEvent(CoreGameplayEventID.CreatePowerUp, new CreatePowerUpEventData("PowerUp", position));

            Create(new Vector3(-2, 0, 3));
            // A power-up away from the hero is created active at its position and stays
            // uncollected.
            Assert.True(PowerUps().Single() is { IsActivated: true } far && far.Transform.Position == new Vector3(-2, 0, 3));
            Create(hero.Transform.Position);
            EngineLoop.Step(2);
            Assert.Equal("1", Text(hero, "textPowerUpCollected"));
            Assert.Equal(atk * 1.1f, hero.Stats.GetStatTotal(CharacterStatType.ATK), 3);
            // One collected plus ten more makes eleven. The counter stops at 10, so one new
            // power-up stays on the ground beside the far one, making 2.
            for (int i = 0; i < 10; i++) Create(hero.Transform.Position);
            EngineLoop.Step(2);
            Assert.Equal("10", Text(hero, "textPowerUpCollected"));
            Assert.Equal(2, PowerUps().Count());

            Damage(Hero(2), hero, 1e6f);
            // At death half of the 10 collected, 5, drop on top of the 2 already there.
            Assert.Equal(2 + 5, PowerUps().Count());
        }

        [Fact]
        public void BushHidesAHeroFromOnlookersOutsideIt()
        {
            // the scene's bush spans x -3.5..-0.5, z 2.5..5.5
            StartPlaying(options: new ArenaSceneOptions { SpawnPoints = new[] { new Vector3(-6, 0, 4), new Vector3(-3, 0, 4) } });
            var graphic = Named<Transform>(Hero(2), "Graphic").gameObject;
            // Hero 2 stands inside the bush at (-3, 4) and hero 1 outside at (-6, 4), so hero 2's
            // graphic is off for the local player.
            Assert.False(graphic.activeSelf);
            Assert.True(Named<Transform>(Hero(1), "Graphic").gameObject.activeSelf);

            // Moving right brings hero 1 into the bush, where hero 2 shows; moving by Vector2.zero
            // - Right, that is (-1, 0), takes it out again.
            Command(UserInputType.Move, new MoveInputData(Right, true));
            StepUntil(() => graphic.activeSelf, 60);
            Command(UserInputType.Move, new MoveInputData(Vector2.zero - Right, true));
            StepUntil(() => !graphic.activeSelf, 10);
            // At z 0 hero 2 is outside the bush and shows again within three frames.
            Hero(2).Transform.SetPosition(new Vector3(-3, 0, 0));
            StepUntil(() => graphic.activeSelf, 3);
        }

        [Fact]
        public void FindNearestEntityAndFilterEntityKeepToThePredicate()
        {
            Start();
            StepUntil(() => State == GameState.WaitForPlayer);
            var game = AGameController.Instance;
            Assert.Same(Hero(2), game.FindNearestEntity(new Vector3(1, 0, 0), e => e is ArenaHero));
            Assert.Same(Hero(1), game.FindNearestEntity(new Vector3(-1, 0, 0), e => e is ArenaHero));
            Assert.IsType<LevelCrateProp>(game.FindNearestEntity(new Vector3(-1, 0, 0), e => e is not ArenaHero && e is IArenaAttackableEntity));
            // A predicate that matches nothing gives null.
            Assert.Null(game.FindNearestEntity(Vector3.zero, e => false));
            // Assert.Equal on sequences checks order too: hero 1, then hero 2.
            Assert.Equal(new IArenaEntity[] { Hero(1), Hero(2) }, game.FilterEntity(e => e is ArenaHero));
        }
    }
}
