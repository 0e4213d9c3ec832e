/*
 * End-to-end tests of single-player play, driven through GameHarness. Each test chooses the menu
 * entry, then presses keys or runs frames. It checks private fields of the running state, read or
 * written through GameHarness.Field and SetField. The tests cover movement and scoring, wave
 * progression to a victory, invaders reaching the ship's line, and losing every life.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using GARRINIX.Multispaceinvaders.Core;
using Xunit;

namespace GARRINIX.Multispaceinvaders.Tests
{
    public class SinglePlayerTests
    {
        [Fact]
        public void ThePlayerMovesAndShootsInvadersForFiftyPointsEach()
        {
            using (GameHarness h = new GameHarness())
            {
                // Choosing the menu entry has to leave the harness in a SinglePlayingGameState.
                h.Choose("SINGLE PLAYER MODE");
                SinglePlayingGameState game = Assert.IsType<SinglePlayingGameState>(h.State);
                Playership ship = ((Playership[])GameHarness.Field(game, "ships"))[0];
                EnemyFleet fleet = (EnemyFleet)GameHarness.Field(game, "invadersFleet");
                Assert.Equal(9, fleet.Count);
                Assert.All(fleet, column => Assert.Equal(5, column.Count));

                float x = ship.Position.X;
                // Ten frames holding Left must move the ship left by exactly 10 * MOVEMENTSPEED.
                h.Press(Keys.Left, 10);
                Assert.Equal(x - 10 * Playership.MOVEMENTSPEED, ship.Position.X);

                // Fires on every step until the score first goes above zero, with 1000 as the
                // harness's bound.
                h.Until(() =>
                {
                    h.Press(Keys.Space);
                    return game.FinalScorePoints > 0;
                }, 1000);
                // The first hit scores exactly HITSCORE and removes one of the 45 ships, leaving
                // 44.
                Assert.Equal(SinglePlayingGameState.HITSCORE, game.FinalScorePoints);
                Assert.Equal(44, CountShips(fleet));
            }
        }

        [Fact]
        public void AClearedWaveBringsTheNextAndTheLastEndsInVictoryWithTheBonus()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Choose("SINGLE PLAYER MODE");
                GameState game = h.State;
                EnemyFleet fleet = (EnemyFleet)GameHarness.Field(game, "invadersFleet");

                // Emptying the fleet counts as a cleared wave. One frame later the level is 1 and
                // createNewWave is set, and a full nine-column fleet must arrive within the 5000
                // bound.
                fleet.Clear();
                h.Frames(1);
                Assert.Equal(1, GameHarness.Field(game, "currentLevel"));
                Assert.True((bool)GameHarness.Field(game, "createNewWave"));
                h.Until(() => fleet.Count == 9, 5000);

                // At DEFAULTDIFFICULTY the next cleared wave is the last. Two frames later the
                // game ends as won, and the only score is VICTORYBONUSSCORE, since no invader was
                // shot.
                GameHarness.SetField(game, "currentLevel", SinglePlayingGameState.DEFAULTDIFFICULTY);
                fleet.Clear();
                h.Frames(2);
                EndGameState end = Assert.IsType<EndGameState>(h.State);
                Assert.True((bool)GameHarness.Field(end, "wonGame"));
                Assert.Equal(new[] { "Final score: " + SinglePlayingGameState.VICTORYBONUSSCORE }, (string[])GameHarness.Field(end, "finalScores"));

                // Enter on the end screen returns to the main menu after one more frame.
                h.Press(Keys.Enter);
                h.Frames(1);
                Assert.IsType<MainMenu>(h.State);
            }
        }

        [Fact]
        public void InvadersAtTheShipsLineDoomTheEarth()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Choose("SINGLE PLAYER MODE");
                EnemyFleet fleet = (EnemyFleet)GameHarness.Field(h.State, "invadersFleet");
                // Scrolling the lowest ship of the first column by 480 brings it to the ship's
                // line, and two frames later the game ends as lost.
                fleet[0][4].Scroll(480);
                h.Frames(2);
                EndGameState end = Assert.IsType<EndGameState>(h.State);
                Assert.False((bool)GameHarness.Field(end, "wonGame"));
            }
        }

        [Fact]
        public void InvaderBulletsTakeTheLivesAndThenTheGame()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Choose("SINGLE PLAYER MODE");
                GameState game = h.State;
                Playership ship = ((Playership[])GameHarness.Field(game, "ships"))[0];
                List<Bullet> invaderBullets = (List<Bullet>)GameHarness.Field(game, "invaderBullets");
                Assert.Equal(Playership.DEFAULTLIVES, ship.CurrentLives);

                // Each pass places an invader bullet on the ship, and one frame must take exactly
                // one life, counting down from DEFAULTLIVES to 0.
                for (int lives = Playership.DEFAULTLIVES - 1; lives >= 0; lives--)
                {
                    Bullet shot = new Bullet(EnemyShip.GetBulletTexture(), Vector2.Zero);
                    shot.Position = ship.Position;
                    invaderBullets.Add(shot);
                    h.Frames(1);
                    Assert.Equal(lives, ship.CurrentLives);
                }
                // With no lives left, one more frame ends the game.
                h.Frames(1);
                Assert.IsType<EndGameState>(h.State);
            }
        }

        private static int CountShips(EnemyFleet fleet)
        {
            int count = 0;
            foreach (List<EnemyShip> column in fleet)
                count += column.Count;
            return count;
        }
    }
}
