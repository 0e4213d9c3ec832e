using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GARRINIX.Multispaceinvaders.Audio;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// The fleet of invaders, as a list of columns of enemy ships marching together.
    /// A column that loses its last ship is dropped, so an empty fleet is a cleared wave.
    /// </summary>
    class EnemyFleet : List<List<EnemyShip>>
    {
        #region Formation constants

        /// <summary>
        /// Horizontal position of the centre of the first column.
        /// </summary>
        public const float LEFTMARGIN = 40f;

        /// <summary>
        /// Vertical position of the centre of the first row.
        /// </summary>
        public const float TOPMARGIN = 60f;

        /// <summary>
        /// Distance between the centres of two columns.
        /// </summary>
        public const float COLUMNSPACING = 50f;

        /// <summary>
        /// Distance between the centres of two rows.
        /// </summary>
        public const float ROWSPACING = 40f;

        #endregion

        #region Pace constants

        /// <summary>
        /// Sideways march per update at the first level.
        /// </summary>
        public const float BASESPEED = 1f;

        /// <summary>
        /// Sideways march per update added by each level.
        /// </summary>
        public const float SPEEDPERLEVEL = 0.5f;

        /// <summary>
        /// Step down taken each time the fleet reaches a wall.
        /// </summary>
        public const float STEPDOWN = 16f;

        #endregion

        /// <summary>
        /// Current sideways march per update, positive towards the right wall.
        /// </summary>
        private float xVelocity;

        /// <summary>
        /// Progressive index of the next bullet fired in the network game.
        /// </summary>
        private byte nextInvaderBulletIndex = 0;

        /// <summary>
        /// Every ship of the fleet, column by column.
        /// </summary>
        private IEnumerable<EnemyShip> Ships
        {
            get { return this.SelectMany(column => column); }
        }

        /// <summary>
        /// Replaces the fleet with a new wave, at the top of the window.
        /// </summary>
        /// <param name="enemiesPerColumn">Ships in each column.</param>
        /// <param name="enemiesPerRow">Ships in each row.</param>
        /// <param name="level">The level of the wave, which sets its pace.</param>
        /// <param name="sheet">Sprite sheet of the invaders.</param>
        public void InitializeFleet(int enemiesPerColumn, int enemiesPerRow, int level, Texture2D sheet)
        {
            Clear();
            xVelocity = BASESPEED + level * SPEEDPERLEVEL;
            byte shipIndex = 0;
            for (int c = 0; c < enemiesPerRow; c++)
            {
                List<EnemyShip> column = new List<EnemyShip>();
                for (int r = 0; r < enemiesPerColumn; r++)
                {
                    EnemyShip ship = new EnemyShip(sheet, shipIndex++);
                    ship.Position = new Vector2(LEFTMARGIN + c * COLUMNSPACING, TOPMARGIN + r * ROWSPACING);
                    column.Add(ship);
                }
                Add(column);
            }
        }

        #region Updaters

        /// <summary>
        /// Marches and animates the fleet.
        /// </summary>
        public void Update(GameTime gameTime, float battleFieldWidth)
        {
            March(battleFieldWidth);
            foreach (EnemyShip ship in Ships)
                ship.Update(gameTime);
        }

        /// <summary>
        /// Single player update: marches the fleet, whose ships animate and fire at random.
        /// </summary>
        /// <returns>True once the fleet has reached shipTop.</returns>
        public bool LocalUpdate(GameTime gameTime, List<Bullet> invaderBullets, float battleFieldWidth, float shipTop, SoundWrapper soundWrapper)
        {
            March(battleFieldWidth);
            foreach (EnemyShip ship in Ships)
                ship.LocalUpdate(gameTime, battleFieldWidth, invaderBullets, soundWrapper);
            return CheckBottom(shipTop);
        }

        /// <summary>
        /// Moves the fleet sideways; at either wall it steps down and turns back instead.
        /// </summary>
        private void March(float battleFieldWidth)
        {
            if (Count == 0)
                return;

            bool atWall = xVelocity > 0 ?
                Ships.Max(ship => ship.BoundingBox.Right) + xVelocity > battleFieldWidth :
                Ships.Min(ship => ship.BoundingBox.Left) + xVelocity < 0;

            if (atWall)
                xVelocity = -xVelocity;
            foreach (EnemyShip ship in Ships)
            {
                if (atWall)
                    ship.Scroll(STEPDOWN);
                else
                    ship.Move(xVelocity);
            }
        }

        /// <summary>
        /// Network enemy-fleet server's fire: every ship may fire, each bullet with the next progressive index.
        /// </summary>
        public void GenerateRandomShots(List<Bullet> shots)
        {
            foreach (EnemyShip ship in Ships)
            {
                int shotsBefore = shots.Count;
                ship.RandomFire(shots, nextInvaderBulletIndex);
                if (shots.Count > shotsBefore)
                    nextInvaderBulletIndex++;
            }
        }

        #endregion

        #region Collisions and removals

        /// <summary>
        /// Removes the ship the shot is in, if any.
        /// </summary>
        public bool LocalCheckCollision(Bullet shot)
        {
            byte deadEnemyIndex;
            return CheckCollision(shot, out deadEnemyIndex);
        }

        /// <summary>
        /// Removes the ship the shot is in, if any, and gives its index.
        /// </summary>
        public bool CheckCollision(Bullet shot, out byte deadEnemyIndex)
        {
            EnemyShip hit = Ships.FirstOrDefault(ship => ship.CheckCollision(shot));
            deadEnemyIndex = hit == null ? (byte)0 : hit.ShipIndex;
            if (hit == null)
                return false;

            RemoveInvaders(new byte[] { deadEnemyIndex });
            return true;
        }

        /// <summary>
        /// Removes the ships with the given indices, and the columns left empty.
        /// </summary>
        public void RemoveInvaders(byte[] shipIndices)
        {
            foreach (List<EnemyShip> column in this)
                column.RemoveAll(ship => shipIndices.Contains(ship.ShipIndex));
            RemoveAll(column => column.Count == 0);
        }

        /// <summary>
        /// Tells whether the fleet has reached the given height.
        /// </summary>
        public bool CheckBottom(float shipTop)
        {
            return Ships.Any(ship => ship.BoundingBox.Bottom >= shipTop);
        }

        #endregion

        public void Draw(SpriteBatch spriteBatch)
        {
            foreach (EnemyShip ship in Ships)
                ship.Draw(spriteBatch);
        }
    }
}
