/*
 * Plays a network game between the game and a second gamer that the test runs in the same process
 * through its own NetworkSession. Pump advances the game one frame and then the test's session
 * once, collecting each packet that session receives, and Send builds a packet from a list of
 * values. JoinAndStart takes the game from the main menu through search, join and the ready
 * handshake, and lets each test choose which gamer serves player data and which serves the fleet.
 * The tests check the packets the game sends, how a client applies a server's updates, and what
 * happens when the test's gamer leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using GARRINIX.Multispaceinvaders.Core;
using GARRINIX.Multispaceinvaders.Network;
using Xunit;

namespace GARRINIX.Multispaceinvaders.Tests
{
    /// <summary>
    /// The network game between the game and a second gamer played by the test.
    /// </summary>
    public class NetworkTests
    {
        /// <summary>
        /// Runs game frames while the test's gamer keeps its session going, until the condition holds
        /// (or for the given frames); gives the packets the test's gamer received.
        /// </summary>
        private static List<Tuple<byte, PacketPreamble, byte[]>> Pump(GameHarness h, NetworkSession peer, int frames,
            Func<List<Tuple<byte, PacketPreamble, byte[]>>, bool> until = null)
        {
            // Each entry is the sender's Id, the packet's first byte read as its preamble, and the
            // bytes after it.
            List<Tuple<byte, PacketPreamble, byte[]>> received = new List<Tuple<byte, PacketPreamble, byte[]>>();
            PacketReader reader = new PacketReader();
            // The condition is checked on the packets gathered so far before each frame, so the
            // loop stops at the frame limit or as soon as it holds.
            for (int i = 0; i < frames && (until == null || !until(received)); i++)
            {
                h.Frames(1);
                // The test's session is updated only here, so it answers the game and takes in
                // packets once per game frame.
                peer.Update();
                while (peer.LocalGamers[0].IsDataAvailable)
                {
                    NetworkGamer sender;
                    peer.LocalGamers[0].ReceiveData(reader, out sender);
                    PacketPreamble preamble = (PacketPreamble)reader.ReadByte();
                    // ReceiveData leaves the reader at 0 holding one packet, so its length minus
                    // the preamble byte is the rest of the payload.
                    received.Add(Tuple.Create(sender.Id, preamble, reader.ReadBytes((int)(reader.BaseStream.Length - 1))));
                }
            }
            // A condition still false after the frame limit fails the test here, so a timeout
            // shows as an assertion rather than as a short list.
            if (until != null)
                Assert.True(until(received));
            return received;
        }

        /// <summary>
        /// Values are written in the order given, byte, byte[], bool and float by their own
        /// overloads, with no length written before an array; any other value is cast to Vector2
        /// and written as two floats.
        /// </summary>
        private static void Send(NetworkSession peer, params object[] values)
        {
            PacketWriter writer = new PacketWriter();
            foreach (object value in values)
            {
                if (value is byte) writer.Write((byte)value);
                else if (value is byte[]) writer.Write((byte[])value);
                else if (value is bool) writer.Write((bool)value);
                else if (value is float) writer.Write((float)value);
                else writer.Write((Vector2)value);
            }
            peer.LocalGamers[0].SendData(writer, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// The test's gamer hosts; the game finds the session, joins and gets ready; the host appoints
        /// the servers and starts.
        /// </summary>
        private static NetworkSession JoinAndStart(GameHarness h, Func<byte, byte, byte[]> roles)
        {
            // Signs in one gamer; its tag is the host name the game's search list must show below.
            Guide.ShowSignIn(1, false);
            // The test's gamer creates and hosts the session, with one local gamer and room for up
            // to 31 gamers.
            NetworkSession peer = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 31);
            // Host migration lets the game take over hosting when the test's session is disposed,
            // as the hosting-server test expects.
            peer.AllowHostMigration = true;

            h.Choose("NETWORK GAME");
            Assert.IsType<NetworkMenu>(h.State);
            h.Choose("Search Sessions");
            Assert.IsType<SessionSearchTransition>(h.State);
            // The first menu item reads NONE until a session has been found.
            Pump(h, peer, 3000, r => h.Menu.Items[0].Name != "NONE");
            Assert.Equal("Host: " + Gamer.SignedInGamers[0].Gamertag + " (1 players)", h.Menu.Items[0].Name);

            h.Press(Keys.Enter);
            // The first Enter joins the found session; pumping ends once the game is in its lobby
            // and the host counts both gamers, and the second Enter marks the game's gamer ready.
            Pump(h, peer, 3000, r => h.State is LobbyTransition && peer.AllGamers.Count == 2);
            h.Press(Keys.Enter);
            Assert.True(h.Game.IsNetworkReady);
            peer.LocalGamers[0].IsReady = true;
            Pump(h, peer, 3000, r => peer.IsEveryoneReady);

            // roles gets the test's Id and the game's Id and returns two bytes: the player data
            // server first, then the enemy fleet data server, the same order the game broadcasts
            // in the first test.
            Send(peer, (byte)PacketPreamble.APPOINTSERVERS, roles(peer.LocalGamers[0].Id, h.Game.NetworkLocalGamerIndex));
            peer.StartGame();
            Pump(h, peer, 3000, r => h.State is NetworkPlayingGameState);
            return peer;
        }

        [Fact]
        public void CreateReadyAndStartBroadcastsTheServersAndEveryLobbyGoesOn()
        {
            using (GameHarness h = new GameHarness())
            {
                // Here the game creates the session and the test's gamer joins it.
                h.Choose("NETWORK GAME");
                Assert.True(Gamer.SignedInGamers.Count > 0);
                h.Choose("Create Session");
                Assert.IsType<LobbyTransition>(h.State);

                IAsyncResult search = NetworkSession.BeginFind(NetworkSessionType.SystemLink, 1, null, null, null);
                // The game keeps running while the search waits, since the session being looked
                // for is the game's own.
                while (!search.IsCompleted)
                    h.Frames(1);
                // Single fails the test unless exactly one session answers.
                using (NetworkSession peer = NetworkSession.Join(NetworkSession.EndFind(search).Single()))
                {
                    Pump(h, peer, 3000, r => h.Game.NetworkGamers.Count == 2);
                    h.Press(Keys.Enter);
                    peer.LocalGamers[0].IsReady = true;

                    List<Tuple<byte, PacketPreamble, byte[]>> received = Pump(h, peer, 3000, r => h.State is NetworkPlayingGameState);
                    // Ten more frames also gather packets the game sends just after it starts
                    // playing.
                    received.AddRange(Pump(h, peer, 10));
                    Assert.Equal(NetworkSessionState.Playing, peer.SessionState);

                    byte[] roles = received.Single(p => p.Item2 == PacketPreamble.APPOINTSERVERS).Item3;
                    // The game, as host, appointed the servers: the packet lists the player data
                    // server and then the fleet server, matching its own indices, and each is a
                    // gamer in the session.
                    Assert.Equal(new[] { h.Game.GetPlayerDataServerIndex, h.Game.GetEnemyFleetDataServerIndex }, roles);
                    Assert.All(roles, id => Assert.NotNull(peer.FindGamerById(id)));
                }
            }
        }

        [Fact]
        public void TheServersGameTakesMovesAndShotsAndSendsThemBackInItsUpdates()
        {
            using (GameHarness h = new GameHarness())
            using (NetworkSession peer = JoinAndStart(h, (peerId, gameId) => new[] { gameId, gameId }))
            {
                byte gameId = h.Game.NetworkLocalGamerIndex;
                byte peerId = peer.LocalGamers[0].Id;
                // Both roles went to the game, so it runs the updates and the test's gamer is a
                // client.
                Assert.True(h.Game.IsPlayerDataServer && h.Game.IsEnemyFleetDataServer);

                Dictionary<byte, Playership> ships = (Dictionary<byte, Playership>)GameHarness.Field(h.State, "ships");
                float x = ships[gameId].Position.X;
                h.Press(Keys.Left, 5);
                Assert.True(ships[gameId].Position.X < x);

                // The test's gamer reports a shot fired at (400, 500).
                Send(peer, (byte)PacketPreamble.FIRENOTIFICATION, new Vector2(400, 500));
                // Waits for a fleet update from the game whose payload starts with a bullet count
                // of 1 and the test's gamer as that bullet's shooter, the layout the next test
                // builds by hand.
                List<Tuple<byte, PacketPreamble, byte[]>> received = Pump(h, peer, 3000, r => r.Exists(p =>
                    p.Item1 == gameId && p.Item2 == PacketPreamble.ENEMYFLEETDATAUPDATE && p.Item3[0] == 1 && p.Item3[1] == peerId));
                Assert.Contains(received, p => p.Item1 == gameId && p.Item2 == PacketPreamble.MOVEMENTNOTIFICATION);
                Assert.Contains(received, p => p.Item1 == gameId && p.Item2 == PacketPreamble.PLAYERSDATAUPDATE);
                // One more frame before reading what the game recorded from its updates.
                h.Frames(1);

                EnemyFleetUpdate update = h.Game.ReceivedEnemyFleetUpdate;
                Assert.Equal(new[] { peerId }, update.ShooterIndices);
                Assert.Equal(45, update.Enemies.Count);
                Assert.NotNull(h.Game.ReceivedPlayersUpdate.InvaderBulletIndices);
            }
        }

        [Fact]
        public void AClientAppliesTheServersKillsHitsAndEnd()
        {
            using (GameHarness h = new GameHarness())
            using (NetworkSession peer = JoinAndStart(h, (peerId, gameId) => new[] { peerId, peerId }))
            {
                byte gameId = h.Game.NetworkLocalGamerIndex;
                GameState game = h.State;
                // Here the test's gamer serves both kinds of data and the game is only a client.
                Assert.False(h.Game.IsPlayerDataServer || h.Game.IsEnemyFleetDataServer);

                // Space fires, and the client reports the shot to the server instead of deciding
                // its outcome.
                h.Press(Keys.Space);
                List<Tuple<byte, PacketPreamble, byte[]>> received = Pump(h, peer, 5);
                Assert.Contains(received, p => p.Item1 == gameId && p.Item2 == PacketPreamble.FIRENOTIFICATION);

                // one bullet of the game's gamer, its kill of invader 0, no fleet positions, no new wave
                Send(peer, (byte)PacketPreamble.ENEMYFLEETDATAUPDATE, (byte)1, gameId, (byte)0, new Vector2(100, 300),
                    (byte)1, (byte)0, gameId, (byte)0, false);
                // the game's ship hit, one invader bullet
                Send(peer, (byte)PacketPreamble.PLAYERSDATAUPDATE, (byte)1, gameId, (byte)1, new Vector2(200, 200), (byte)7);
                Pump(h, peer, 5);

                EnemyFleet fleet = (EnemyFleet)GameHarness.Field(game, "invadersFleet");
                // The kill in the fleet update removes invader 0 and credits the game's gamer with
                // 50 points.
                Assert.DoesNotContain(fleet.SelectMany(column => column), ship => ship.ShipIndex == 0);
                Assert.Equal(50, ((NetworkPlayingGameState)game).FinalScorePoints[gameId]);
                Bullet shot = ((Dictionary<byte, List<Bullet>>)GameHarness.Field(game, "playerBullets"))[gameId].Single();
                Assert.Equal(300, shot.Position.Y, 20f);
                Assert.Equal(1, ((Dictionary<byte, Playership>)GameHarness.Field(game, "ships"))[gameId].CurrentLives);
                Bullet invaderShot = ((List<Bullet>)GameHarness.Field(game, "invaderFleetBullets")).Single();
                // The invader bullet keeps index 7, the last byte of the players update.
                Assert.Equal(7, invaderShot.BulletIndex);
                Assert.Equal(200, invaderShot.Position.Y, 20f);

                // the other gamer's move, from where its ship is
                Send(peer, (byte)PacketPreamble.MOVEMENTNOTIFICATION, (byte)MovementXDirection.LEFT, 100f);
                Pump(h, peer, 5);
                Dictionary<byte, Playership> ships = (Dictionary<byte, Playership>)GameHarness.Field(game, "ships");
                // The movement packet carries the ship's x before the step, and the client applies
                // one step from it: 100 - MOVEMENTSPEED.
                Assert.Equal(100 - Playership.MOVEMENTSPEED, ships[peer.LocalGamers[0].Id].Position.X);

                Send(peer, (byte)PacketPreamble.ENDGAMECONDITION, true);
                Pump(h, peer, 5);
                // ENDGAMECONDITION true ends the game on the client; both score lines show the 50
                // from the kill under the one signed-in tag.
                EndGameState end = Assert.IsType<EndGameState>(h.State);
                string tag = Gamer.SignedInGamers[0].Gamertag;
                Assert.Equal(new[] { "Local score: 50 (" + tag + ")", "Best score: 50 (" + tag + ")" }, (string[])GameHarness.Field(end, "finalScores"));
            }
        }

        [Fact]
        public void WhenTheHostingServerLeavesTheGameHostsAndTakesItsRoles()
        {
            using (GameHarness h = new GameHarness())
            {
                // No using block here, because the test's session is disposed by hand during play.
                NetworkSession peer = JoinAndStart(h, (peerId, gameId) => new[] { peerId, peerId });
                byte gameId = h.Game.NetworkLocalGamerIndex;
                byte peerId = peer.LocalGamers[0].Id;
                Dictionary<byte, Playership> ships = (Dictionary<byte, Playership>)GameHarness.Field(h.State, "ships");
                Assert.Equal(2, ships.Count);
                // The two ships start apart and wholly on screen.
                Assert.NotEqual(ships[gameId].Position.X, ships[peerId].Position.X);
                Assert.All(ships.Values, ship => Assert.InRange(ship.BoundingBox.Left, 0, h.Game.GraphicsDevice.Viewport.Width - ship.BoundingBox.Width));

                // The test's gamer, host and both servers, leaves; with migration on, five frames
                // are enough for the game to host, take both roles and drop the departed gamer's
                // ship and score.
                peer.Dispose();
                h.Frames(5);
                Assert.True((bool)GameHarness.Field(h.Game, "isHosting"));
                Assert.Equal(gameId, h.Game.GetPlayerDataServerIndex);
                Assert.Equal(gameId, h.Game.GetEnemyFleetDataServerIndex);
                Assert.True(h.Game.IsPlayerDataServer && h.Game.IsEnemyFleetDataServer);
                Assert.False(ships.ContainsKey(peerId));
                Assert.False(((NetworkPlayingGameState)h.State).FinalScorePoints.ContainsKey(peerId));
            }
        }

        [Fact]
        public void AGamerWhoLeftAnEarlierSessionTakesNoShipFromTheNextGame()
        {
            using (GameHarness h = new GameHarness())
            {
                NetworkSession first = JoinAndStart(h, (peerId, gameId) => new[] { peerId, peerId });
                // The server ends the first game and its session closes; Enter on the end screen
                // leads back to the main menu.
                Send(first, (byte)PacketPreamble.ENDGAMECONDITION, true);
                Pump(h, first, 5);
                first.Dispose();
                h.Frames(5);
                h.Press(Keys.Enter);
                Assert.IsType<MainMenu>(h.State);

                using (NetworkSession second = JoinAndStart(h, (peerId, gameId) => new[] { peerId, peerId }))
                {
                    h.Frames(2);
                    // Two ships, the game's and the new peer's, with none kept for the gamer of
                    // the first session.
                    Assert.Equal(2, ((Dictionary<byte, Playership>)GameHarness.Field(h.State, "ships")).Count);
                }
            }
        }

        [Fact]
        public void WhenTheHostLeavesASessionWithoutMigrationItEndsAndTheGameRunsOn()
        {
            using (GameHarness h = new GameHarness())
            {
                NetworkSession peer = JoinAndStart(h, (peerId, gameId) => new[] { peerId, peerId });
                // Turned off after the start, so the game cannot take over hosting when the test's
                // session goes.
                peer.AllowHostMigration = false;
                Pump(h, peer, 5);
                peer.Dispose();
                // After 300 frames the game has let go of the ended session and cleared its field,
                // while the game itself runs on.
                h.Frames(300);
                Assert.Null(GameHarness.Field(h.Game, "networkSession"));
            }
        }
    }
}
