using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Represents a bullet instance that can be simple or animated
    /// </summary>
    public class Bullet : AnimatedSprite
    {
        # region CONSTANTS

        public const int ANIMATIONFIRSTCELL = 1;
        public const int ANIMATIONLASTCELL = 2;
        public const float ANIMATIONPERCELLTIME = 0.3f;
        public const string ALLIEDBULLETSSPRITESHEET = "shellSheet";
        public const string INVADERBULLETSSPRITESHEET = "invaderBulletSheet";

        #endregion //CONSTANTS

        // velocity of the bullet
        private Vector2 velocity;
        // shooter playership index
        private byte shooterIndex;
        // this bullet's index
        private byte bulletIndex;
        // color of bullet, same as its shooter
        private Color shooterColor;

        /// <summary>Gets the index of the bullet's shooter</summary>
        public byte ShooterIndex { get { return shooterIndex; } }
        /// <summary>Gets the bullet index</summary>
        public byte BulletIndex { get { return bulletIndex; } }

        /// <summary>
        /// Initialize the allied bullet
        /// </summary>
        /// <param name="spriteTexture">Classic spritesheet</param>
        /// <param name="vel">Initial velocity</param>
        public Bullet(Texture2D spriteTexture, Vector2 vel, byte shooterIdx, byte bulletIdx) : base(spriteTexture)
        {
            shooterIndex = shooterIdx;
            shooterColor = Playership.GetIndexColor(shooterIdx);

            velocity = vel;
            type = TypeOfAnimation.BACKANDFORTH;
            cellHeight = spriteTexture.Height;
            startCell = ANIMATIONFIRSTCELL;
            endCell = ANIMATIONLASTCELL;
            // The sheet holds endCell + 1 = 3 cells of equal width, so a 30 px wide texture gives
            // 10 px cells. Integer division drops any leftover pixels.
            cellWidth = spriteTexture.Width / (endCell + 1);
            // Cell 0 is drawn until the base animation changes currentCell. The back-and-forth
            // range set above covers cells 1 to 2.
            currentCell = 0;
            secondsPerCell = ANIMATIONPERCELLTIME;
            // Integer division here, so odd cell sizes round the origin down by half a pixel.
            center = new Vector2(cellWidth / 2, cellHeight / 2);
            bulletIndex = bulletIdx;
        }
        /// <summary>
        /// Initialize informations about dynamic bullets and the way we want them to animate
        /// </summary>
        /// <param name="spriteTexture"></param>
        /// <param name="vel"></param>
        public Bullet(Texture2D spriteTexture, Vector2 vel) : base(spriteTexture)
        {
            // This constructor has no shooter, so the index is 255, the tint is white and
            // bulletIndex keeps its default 0.
            shooterIndex = 255;
            shooterColor = Color.White;

            velocity = vel;
            type = TypeOfAnimation.BACKANDFORTH;
            cellHeight = spriteTexture.Height;
            startCell = ANIMATIONFIRSTCELL;
            endCell = ANIMATIONLASTCELL;
            cellWidth = spriteTexture.Width / (endCell + 1);
            currentCell = 0;
            secondsPerCell = ANIMATIONPERCELLTIME;
            center = new Vector2(cellWidth / 2, cellHeight / 2);
        }

        /// <summary>
        /// Updates the position and animation according to the current velocity
        /// </summary>
        /// <param name="gameTime">Used to get information about timing of the game</param>
        public override void Update(GameTime gameTime)
        {
            // The animation advances before the move.
            base.Update(gameTime);
            // Velocity is added once per Update, so it is in pixels per update, not per second.
            this.Position += velocity;
        }

        public override void Draw(SpriteBatch sprBatch)
        {
            // The source rectangle picks column currentCell of the sheet. Origin Center makes
            // Position the bullet's centre.
            sprBatch.Draw(Texture, Position, new Rectangle(cellWidth * currentCell, 0,
                cellWidth, cellHeight), shooterColor, 0f, Center, 1.0f,
                SpriteEffects.None, 0f);
        }
    }
}
