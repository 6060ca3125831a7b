/*
 * Covers the room side of a match. The example runs as a separate process and its exit code is
 * checked, along with token sign-in and the replacement of a user who signs in twice. It also
 * covers the refusal of unknown tokens, the client's retry loop, and the removal of players who
 * disconnect or join after the end. Apart from the process test, each test starts the in-process
 * scene through the base class and steps frames until the network or player manager reaches the
 * expected state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ArenaExample;
using ArenaMode;
using ArenaMode.SolePvpGameplay;
using FishNet.Managing;
using FishNet.Transporting;
using Game.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Arena.Tests
{
    public class RoomTests : ArenaTest
    {
        // The example as the room process: the human walks into the dead zone once play starts, the bot wins.
        [Theory]
        [InlineData(1, (int)GameState.SuccessfulEnded)]
        [InlineData(9, (int)GameState.FailedEnded)]
        public void RoomStartsFromTheCommandLineAndExitsWithTheGameResult(int gameId, int result)
        {
            // The base class writes only 1.json, so game 9 has no match file; that run must exit
            // with FailedEnded.
            var info = new ProcessStartInfo("dotnet", $"Example.dll -game_id {gameId} -port 7790 -host 127.0.0.1")
            {
                WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.Environment["ARENA_TOKEN"] = "token-1";
            using var room = Process.Start(info);
            var output = new List<string>();
            // Stderr is read and discarded, so the child never blocks on a full pipe.
            room.ErrorDataReceived += (_, e) => { };
            room.OutputDataReceived += (_, e) =>
            {
                // Output handlers run on another thread, hence the lock around every use of
                // output.
                lock (output) output.Add(e.Data);
                if (e.Data == "Game started") room.StandardInput.WriteLine("move 0 1");
            };
            room.BeginOutputReadLine();
            room.BeginErrorReadLine();
            // Kills the room after 60 s. WaitForExit with no timeout then also waits until the
            // redirected output has been read to its end, before ExitCode and output are checked.
            if (!room.WaitForExit(60000)) room.Kill();
            room.WaitForExit();
            Assert.Equal(result, room.ExitCode);
            // Only game 1 prints "Game ended".
            lock (output) Assert.Equal(gameId == 1, output.Contains("Game ended"));
        }

        [Fact]
        public void TokenSignsInItsUserAndTheSameUserAgainReplacesTheOldPlayer()
        {
            Start();
            StepUntil(() => scene.PlayerManager.GetPlayer(1) != null);
            var first = scene.PlayerManager.GetPlayer(1);
            Assert.Equal(1, first.PlayerID);
            Assert.Equal(scene.NetworkManager.ClientManager.Connection, first.Owner);

            // A second NetworkManager acts as another device that signs in with the same token-1.
            var other = new GameObject("OtherDevice").AddComponent<NetworkManager>();
            var authenticator = other.gameObject.AddComponent<DefaultRoomAuthenticator>();
            other.ServerManager.SetAuthenticator(authenticator);
            authenticator.SetAuthToken("token-1");
            other.ClientManager.StartConnection("127.0.0.1", TestRoom.Port);
            // The new sign-in replaces player 1 and stops the old client.
            StepUntil(() => scene.PlayerManager.GetPlayer(1) != first);
            EngineLoop.Step(5);

            var second = scene.PlayerManager.GetPlayer(1);
            Assert.Equal(other.ClientManager.Connection, second.Owner);
            Assert.Equal(1, second.PlayerID);
            Assert.False(scene.NetworkManager.ClientManager.Started);
            // first == null uses Unity's equality for destroyed objects. first.Delegate still
            // reads the managed field, now cleared, and the game controller has moved to the new
            // player.
            Assert.True(first == null);
            Assert.Null(first.Delegate);
            Assert.Same(scene.GameController, second.Delegate);
        }

        [Fact]
        public void UnknownTokenIsRefusedAndDisconnected()
        {
            // token-9 is not in the tokens file the base class writes, which maps only users 1 and
            // 2.
            Start("token-9");
            var results = new List<(bool, int)>();
            var states = new List<LocalConnectionState>();
            scene.Authenticator.OnUserAuthenticated += (_, passed, userId) => results.Add((passed, userId));
            scene.NetworkManager.ClientManager.OnClientConnectionState += args => states.Add(args.ConnectionState);
            StepUntil(() => results.Count > 0);
            // A refusal reports passed as false and user id -1; the client connection then stops
            // within five frames.
            Assert.Equal((false, -1), results[0]);
            StepUntil(() => states.Contains(LocalConnectionState.Stopped), 5);
            Assert.Empty(scene.PlayerManager.GetCurrentPlayers());
        }

        [Fact]
        public void ClientRetriesThreeTimesThenConfirmsFailureAndOpensTheMainMenu()
        {
            // Client false keeps the scene from connecting by itself, and the port is then set one
            // past the room's.
            Start(options: new ArenaSceneOptions { Client = false });
            APIManager.Data.ArenaViewModel.roomConnectData.port = TestRoom.Port + 1;
            int attempts = 0;
            // Counts each Starting state, one per connection attempt.
            scene.NetworkManager.ClientManager.OnClientConnectionState += args => attempts += args.ConnectionState == LocalConnectionState.Starting ? 1 : 0;
            ArenaSceneBuilder.Node<ClientEntry>("ClientEntry", null, ("roomController", scene.Room)).gameObject.SetActive(true);

            StepUntil(() => ControllerPopup.Message != null);
            Assert.Equal("Failed To Connect Server!", ControllerPopup.Message);
            // Four attempts are the first plus three retries, after which the popup shows the
            // failure.
            Assert.Equal(4, attempts);
            Assert.NotEqual("MainMenu", SceneManager.GetActiveScene().name);
            // Only confirming the popup loads the MainMenu scene.
            ControllerPopup.Confirm();
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void DisconnectedPlayerLeavesTheGame()
        {
            Start();
            StepUntil(() => scene.GameController.LocalPlayer != null);
            var player = scene.PlayerManager.GetPlayer(1);
            Assert.NotNull(player.Delegate);

            // Leaving the room removes player 1 within five frames and clears its Delegate.
            scene.Room.DisconnectFromRoom();
            StepUntil(() => !scene.PlayerManager.CheckExistPlayer(1), 5);
            Assert.Null(player.Delegate);
        }

        [Fact]
        public void PlayerJoiningAfterTheEndIsKicked()
        {
            Start();
            StepUntil(() => scene.GameController.LocalPlayer != null);
            scene.GameController.ForceStop();
            // After ForceStop, a join is turned away within the call: the player is gone without
            // stepping a frame.
            scene.GameController.OnPlayerJoin(scene.PlayerManager.GetPlayer(1));
            Assert.False(scene.PlayerManager.CheckExistPlayer(1));
        }
    }
}
