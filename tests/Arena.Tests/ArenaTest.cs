using System;
using System.IO;
using System.Linq;
using ArenaExample;
using ArenaMode;
using ArenaMode.CoreGameplay;
using ArenaMode.SolePvpGameplay;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Arena.Tests
{
    // The room reads the process command line; under the test host it starts the test's game instead.
    public class TestRoom : ArenaRoomController
    {
        public const ushort Port = 7771;

        protected override void InitializeAsServer()
        {
            // Listens on the same Port that Start points the client at.
            StartRoom(1, "127.0.0.1", Port);
        }
    }

    // Each test builds the example's scene anew over a backend folder of its own and drives the frame loop.
    public abstract class ArenaTest
    {
        protected ArenaScene scene;

        protected ArenaTest()
        {
            // The frame loop is static and shared, so each test clears what the last one left;
            // this is also why parallel runs are off.
            EngineLoop.Reset();
            Game.UI.ControllerPopup.Confirm();
            // Default roster: user 1 plays Ly, user 2 is a FireFox bot. A test may call Match
            // again before Start to replace it.
            Match("1:Ly", "2:FireFox:bot");
        }

        // Players as "userId:hero[:bot]"; user N signs in with token "token-N".
        protected static void Match(params string[] players)
        {
            // One folder per process, shared by every test in the run; each call rewrites its
            // files. For example, "1:Ly" becomes
            // {"user_id":1,"name":"P1","hero":"Ly",...,"bot":false} and the token entry
            // "token-1":1.
            string folder = Path.Combine(Path.GetTempPath(), "arena-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(Path.Combine(folder, "matches"));
            var parts = players.Select(p => p.Split(':')).ToArray();
            File.WriteAllText(Path.Combine(folder, "matches", "1.json"), "{\"players\":[" + string.Join(",", parts.Select(p =>
                $"{{\"user_id\":{p[0]},\"name\":\"P{p[0]}\",\"hero\":\"{p[1]}\",\"hero_skin\":0,\"weapon\":\"Pistol\",\"bot\":{(p.Length > 2 ? "true" : "false")}}}")) + "]}");
            File.WriteAllText(Path.Combine(folder, "tokens.json"), "{" + string.Join(",", parts.Select(p => $"\"token-{p[0]}\":{p[0]}")) + "}");
            Environment.SetEnvironmentVariable("ARENA_BACKEND_DATA", folder);
        }

        protected ArenaScene Start(string token = "token-1", ArenaSceneOptions options = null)
        {
            APIManager.Data.tokenData.access_token = token;
            APIManager.Data.ArenaViewModel.roomConnectData.host = "127.0.0.1";
            APIManager.Data.ArenaViewModel.roomConnectData.port = TestRoom.Port;
            options ??= new ArenaSceneOptions();
            // Always replaces any controller set in the given options, so the room starts from
            // code rather than the command line.
            options.RoomController = typeof(TestRoom);
            return scene = ArenaSceneBuilder.Build(options);
        }

        protected GameState State => (GameState)scene.GameController.GetCurrentState();

        // Steps frames until the condition holds; fails the test if it never does.
        protected static void StepUntil(Func<bool> condition, int frames = 1000)
        {
            // Step reports whether the condition held within the frame budget.
            Assert.True(EngineLoop.Step(frames, condition), "condition not reached in " + frames + " frames");
        }

        protected ArenaScene StartPlaying(string token = "token-1", ArenaSceneOptions options = null)
        {
            Start(token, options);
            StepUntil(() => State == GameState.Playing);
            EngineLoop.Step(2);
            return scene;
        }

        protected ArenaHero Hero(int userId)
        {
            return scene.EntityManager.GetUserHero(userId);
        }
    }
}
