using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Extension of an animated sprite that will respond to inputs for its movements.
    /// </summary>
    abstract class FlyingObject : AnimatedSprite
    {
        public FlyingObject(Texture2D spritetexture)
            : base(spritetexture)
        {

        }

        #region Updaters

        /// <summary>
        /// Local update of the flying object derived instances, specifying the width of the battlefield
        /// for evaluation of movements and the list of currently fired bullets for handling eventual fire events.
        /// </summary>
        /// <param name="gameTime">Time of this local update.</param>
        /// <param name="battleFieldWidth">Semi-clipping of the right wall of the battlefield.</param>
        /// <param name="bulletsOnScreen">Collection of fired bullets actually present on screen.</param>
        public virtual void Update(GameTime gameTime, float battleFieldWidth, List<Bullet> bulletsOnScreen)
        { }

        #endregion

        #region GameEventsHandlers

        /// <summary>
        /// Late collision detector of this instance with the argument shot.
        /// Does not perform any physics collision handling. Will simply return
        /// wheter this instance contains the specified shot.
        /// </summary>
        /// <param name="shot">The shot with whom to detect collision against.</param>
        /// <returns>True if the shot position lies within the bounding box.</returns>
        public bool CheckCollision(Bullet shot)
        {
            return BoundingBox.Contains((int)shot.Position.X, (int)shot.Position.Y);
        }

        #endregion
    }
}
