/*
 * Tests for the rules of menu selection and of the enemy fleet. The menu tests build menus from a
 * list of disabled flags. They check that moving the selection skips disabled items and wraps
 * round both ends. The fleet tests get a graphics device from GameHarness for their textures and
 * reach private state through GameHarness.Field. They cover marching, cell animation, hits, column
 * removal and the bottom check.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Core;
using GARRINIX.Multispaceinvaders.Graphics;
using Xunit;

namespace GARRINIX.Multispaceinvaders.Tests
{
    public class MenuRulesTests
    {
        /// <summary>
        /// Adds one item per flag, named "item" plus its index, so the assertions can name items by
        /// position.
        /// </summary>
        private static Menu MakeMenu(params bool[] disabled)
        {
            Menu menu = new Menu();
            for (int i = 0; i < disabled.Length; i++)
                menu.Items.Add(new MenuItem("item" + i) { IsDisabled = disabled[i] });
            return menu;
        }

        [Fact]
        public void DisabledItemsArePassedOverBothWays()
        {
            Menu menu = MakeMenu(false, true, false);
            // item1 is disabled, so a step forward from item0 lands on item2, and a step back from
            // item2 passes item1 again and lands on item0.
            menu.SelectNext();
            Assert.Equal("item2", menu.SelectedItem.Name);
            menu.SelectPrevious();
            Assert.Equal("item0", menu.SelectedItem.Name);
        }

        [Fact]
        public void TheSelectionGoesRoundTheEnds()
        {
            Menu menu = MakeMenu(false, false, true);
            // A step back from item0 wraps to the end, skips the disabled item2 and stops on
            // item1; a step forward from item1 skips item2 and wraps to item0.
            menu.SelectPrevious();
            Assert.Equal("item1", menu.SelectedItem.Name);
            menu.SelectNext();
            Assert.Equal("item0", menu.SelectedItem.Name);
        }

        [Fact]
        public void AMenuWithNoEnabledItemHasNoSelection()
        {
            Menu menu = MakeMenu(true, true);
            Assert.Null(menu.SelectedItem);
            // Moving in a menu with no enabled item must still leave the selection null, and an
            // empty menu starts with none.
            menu.SelectNext();
            Assert.Null(menu.SelectedItem);
            Assert.Null(new Menu().SelectedItem);
        }
    }

    public class EnemyFleetRulesTests
    {
        /// <summary>
        /// A single 1/60 s frame with zero total time, shared by every fleet update in these tests.
        /// </summary>
        private static readonly GameTime Frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1 / 60.0));

        private static EnemyFleet MakeFleet(GameHarness h)
        {
            EnemyFleet fleet = new EnemyFleet();
            // The later tests rely on this fleet having nine columns of five ships.
            fleet.InitializeFleet(5, 9, 0, new Texture2D(h.Game.GraphicsDevice, 128, 24));
            return fleet;
        }

        private static Bullet ShotAt(EnemyShip ship)
        {
            // The shot is placed exactly on the ship, so a collision check against the fleet
            // should hit that ship.
            Bullet shot = new Bullet(ship.Texture, Vector2.Zero);
            shot.Position = ship.Position;
            return shot;
        }

        [Fact]
        public void TheFleetMarchesSidewaysThenStepsDownAndTurnsAtAWall()
        {
            using (GameHarness h = new GameHarness())
            {
                EnemyFleet fleet = MakeFleet(h);
                EnemyShip ship = fleet[0][0];
                Vector2 start = ship.Position;

                // the wall is judged on the ships still there
                fleet.RemoveInvaders(fleet[8].Select(s => s.ShipIndex).ToArray());
                // The wall sits exactly BASESPEED to the right of column 7's edge. The first
                // update moves the fleet right by BASESPEED to touch the wall. The second moves it
                // down by STEPDOWN with no sideways move, and the third moves it left back to the
                // start's x.
                float width = fleet[7][0].BoundingBox.Right + EnemyFleet.BASESPEED;

                fleet.Update(Frame, width);
                Assert.Equal(start + new Vector2(EnemyFleet.BASESPEED, 0), ship.Position);
                fleet.Update(Frame, width);
                Assert.Equal(start + new Vector2(EnemyFleet.BASESPEED, EnemyFleet.STEPDOWN), ship.Position);
                fleet.Update(Frame, width);
                Assert.Equal(start + new Vector2(0, EnemyFleet.STEPDOWN), ship.Position);
            }
        }

        [Fact]
        public void AnInvaderGoesThroughItsCellsAndBackOneCellPerCellTime()
        {
            using (GameHarness h = new GameHarness())
            {
                EnemyShip ship = new EnemyShip(new Texture2D(h.Game.GraphicsDevice, 128, 24), 0);
                GameTime step = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(61));
                // Each 61 ms update advances the ship by one cell. After each of five updates the
                // test reads the private currentCell, and the cell climbs to 3 and then comes back
                // down.
                int[] cells = Enumerable.Range(0, 5).Select(i => { ship.Update(step); return (int)GameHarness.Field(ship, "currentCell"); }).ToArray();
                Assert.Equal(new[] { 1, 2, 3, 2, 1 }, cells);
            }
        }

        [Fact]
        public void AHitRemovesTheShipReportsItsIndexAndDropsAnEmptiedColumn()
        {
            using (GameHarness h = new GameHarness())
            {
                EnemyFleet fleet = MakeFleet(h);
                EnemyShip target = fleet[3][2];
                byte dead;
                // A hit returns true and hands back the destroyed ship's index through the out
                // byte.
                Assert.True(fleet.CheckCollision(ShotAt(target), out dead));
                Assert.Equal(target.ShipIndex, dead);
                Assert.DoesNotContain(target, fleet[3]);
                // Once the ship is removed, a shot at its old position no longer hits.
                Assert.False(fleet.LocalCheckCollision(ShotAt(target)));

                // Removing every ship of column 0 by index drops the column itself. That leaves 8
                // columns and 40 ships minus the one hit earlier, so 39.
                fleet.RemoveInvaders(fleet[0].Select(s => s.ShipIndex).ToArray());
                Assert.Equal(8, fleet.Count);
                Assert.Equal(5 * 8 - 1, fleet.Sum(column => column.Count));
            }
        }

        [Fact]
        public void CheckBottomTellsWhenTheLowestShipReachesTheLine()
        {
            using (GameHarness h = new GameHarness())
            {
                EnemyFleet fleet = MakeFleet(h);
                // fleet[0][4] is taken as the lowest ship. A line one unit below its bottom is not
                // reached, a line at its bottom is, and an empty fleet reaches no line at all.
                float bottom = fleet[0][4].BoundingBox.Bottom;
                Assert.False(fleet.CheckBottom(bottom + 1));
                Assert.True(fleet.CheckBottom(bottom));
                fleet.Clear();
                Assert.False(fleet.CheckBottom(0));
            }
        }
    }
}
