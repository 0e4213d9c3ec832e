using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GARRINIX.Multispaceinvaders.Audio;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Model of an enemy ship space invader, not directly controlled by the player.
    /// </summary>
    class EnemyShip : FlyingObject
    {
        #region Rate control

        /// <summary>
        /// Next(10000) yields 0..9999, so "&lt;= 1" matches two values: a 2 in 10000 chance to fire
        /// on each call.
        /// </summary>
        public const int FIRERATE = 1;

        #endregion

        #region Animation constants

        /// <summary>
        /// Index of the first cell in the animation in the enemy spritemap.
        /// </summary>
        public const int ANIMATIONFIRSTCELL = 0;

        /// <summary>
        /// Index of the last cell in the animation in the enemy spritemap.
        /// </summary>
        public const int ANIMATIONLASTCELL = 3;

        /// <summary>
        /// Amount of time while in a single cell animation.
        /// </summary>
        public const float ANIMATIONPERCELLTIME = 0.06f;

        #endregion

        #region Graphics and Assets Header

        /// <summary>
        /// Spritemap for the enemy invader ship.
        /// </summary>
        public const string SPRITESHEET = "spaceInvaderSheet";

        /// <summary>
        /// Velocità con la quale i proiettili delle astronavi di tipo enemyship sfrecciano in aria verso il basso.
        /// </summary>
        public const float BULLETYVELOCITY = 2f;

        /// <summary>
        /// Spritesheet dei proiettili di tipo enemyship sparati verso il basso.
        /// </summary>
        private static Texture2D BulletTexture;

        /// <summary>
        /// Indice progressivo dell'invasore.
        /// </summary>
        private byte invaderProgressiveIndex;

        #endregion

        #region Properties for movement and animation

        /// <summary>
        /// Sarebbe la posizione centrale in basso nello sprite della navicella nemica,
        /// dove si presume partirà il proiettile sparato dalle invaders.
        /// </summary>
        public Vector2 FireOrigin { get { return new Vector2(0, BoundingBox.Height/2); } }

        public byte ShipIndex { get { return invaderProgressiveIndex; } }

        /// <summary>
        /// Velocity at which the bullet will be shot by this ship.
        /// </summary>
        public Vector2 FireVelocity { get { return new Vector2(0f, BULLETYVELOCITY); } }

        #endregion

        #region Random Shooting Device

        /// <summary>
        /// Riferimento a PRNG statico per la generazione dell'evento sparo casuale.
        /// </summary>
        private static Random randomGenerator = new Random();

        #endregion

        /// <summary>
        /// Specifies the texture of the sprite sheet for the bullets shot by the invaders.
        /// </summary>
        /// <param name="bulletTex">The sprite sheet texture file.</param>
        public static void setBulletTexture(Texture2D bulletTex)
        {
            // Every enemy shares this texture. It must be set before any enemy fires, since each
            // new Bullet takes it.
            BulletTexture = bulletTex;
        }

        /// <summary>
        /// Restituisce il sub-riferimento alla texture relativa allo sprite sheet per il payload visivo dei missili sparati.
        /// </summary>
        /// <returns>La texture relativa allo sprite sheet dei bullets generati da EnemyShip.</returns>
        public static Texture2D GetBulletTexture()
        {
            return BulletTexture;
        }

        #region Enemy ship constructors

        /// <summary>
        /// Consturtor taking in the argument Texture2D object for the SpriteSheet of the enemy invaders.
        /// </summary>
        /// <param name="spritetexture">The Texture2D SpriteSheet Object</param>
        public EnemyShip(Texture2D spritetexture, byte progressiveIdx)
            : base(spritetexture)
        {
            invaderProgressiveIndex = progressiveIdx;

            // Initializing the animated sprite
            type = TypeOfAnimation.BACKANDFORTH;
            cellHeight = spritetexture.Height;
            startCell = ANIMATIONFIRSTCELL;
            endCell = ANIMATIONLASTCELL;
            // The sheet is one row of ANIMATIONLASTCELL + 1 = 4 cells; a 256-pixel-wide sheet
            // gives 64-pixel cells.
            cellWidth = spritetexture.Width / (endCell + 1);
            currentCell = ANIMATIONFIRSTCELL;
            secondsPerCell = ANIMATIONPERCELLTIME;
            // Integer division drops the half pixel on odd sizes, e.g. a 33-pixel cell gives a
            // center of 16.
            center = new Vector2(cellWidth / 2, cellHeight / 2);
        }

        #endregion

        #region Updaters

        /// <summary>
        /// Override of the FlyingObject update handling eventual fire event.
        /// </summary>
        /// <param name="gameTime">Update time.</param>
        /// <param name="battleFieldWidth">Right wall clipping.</param>
        /// <param name="bulletsOnScreen">Collection of bullets present on screen.</param>
        public void LocalUpdate(GameTime gameTime, float battleFieldWidth, List<Bullet> bulletsOnScreen, SoundWrapper soundWrapper)
        {
            // Update of the animation from the base class.
            base.Update(gameTime);
            // Same odds as RandomFire. The cue plays only when a sound wrapper is given, so
            // passing null fires silently.
            if(randomGenerator.Next(10000) <= FIRERATE)
            {
                if (soundWrapper != null)
                    soundWrapper.PlayCue("invfire");
                Fire(bulletsOnScreen);
            }
        }

        /// <summary>
        /// Genera casualmente un evento di sparo nella versione di rete, con l'indice progressivo indicato.
        /// </summary>
        /// <param name="invaderBullets">Collezione globale dei proiettili lanciati e in volo dalle invader.</param>
        /// <param name="progressiveInvaderBulletIndex">Indice progressivo da assegnare al proiettile.</param>
        public void RandomFire(List<Bullet> invaderBullets, byte progressiveInvaderBulletIndex)
        {
            // Fire randomly, at a rate set by FIRERATE.
            if (randomGenerator.Next(10000) <= FIRERATE)
                Fire(invaderBullets, progressiveInvaderBulletIndex);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The bounds check runs before moving, so a step can carry the ship past an edge. The next
        /// call snaps it back to that edge and drops that call's offset.
        /// </summary>
        private void Move(float offsetX, float battleFieldWidth)
        {
            if (BoundingBox.Left < 0)
            {
                Position = new Vector2(BoundingBox.Width / 2, Position.Y);
            }
            else if (BoundingBox.Right > battleFieldWidth)
            {
                Position = new Vector2(battleFieldWidth - BoundingBox.Width / 2, Position.Y);
            }
            else
                base.Move(offsetX);
        }

        /// <summary>
        /// Local fire: no bullet index is assigned, unlike the network overload below.
        /// </summary>
        private void Fire(List<Bullet> bulletsOnScreen)
        {
            Bullet shot = new Bullet(BulletTexture, FireVelocity);
            // Position is the sprite's center, so adding FireOrigin starts the bullet at the
            // bottom edge, moving down at BULLETYVELOCITY.
            shot.Position = Position + FireOrigin;
            bulletsOnScreen.Add(shot);
        }

        /// <summary>
        /// Network version of the fire event. Also adds eventual metadata to the bullet.
        /// </summary>
        /// <param name="bulletsOnScreen">Collection of bullets present on screen.</param>
        /// <param name="progressiveInvaderBulletIndex">Progressive index given to the bullet.</param>
        private void Fire(List<Bullet> bulletsOnScreen, byte progressiveInvaderBulletIndex)
        {
            // 255 fills the slot that player bullets fill with their gamer index. The bullet index
            // comes from the caller, not from this ship.
            Bullet shot = new Bullet(BulletTexture, FireVelocity, 255, progressiveInvaderBulletIndex);
            shot.Position = Position + FireOrigin;
            bulletsOnScreen.Add(shot);
        }

        #endregion
    }
}
