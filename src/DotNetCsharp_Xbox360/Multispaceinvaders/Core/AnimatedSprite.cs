using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Classe base per tutti gli sprite animati che costituiscono texture strip.
    /// </summary>
    public class AnimatedSprite : Sprite
    {
        /// <summary>
        /// L'ampiezza orizzontale in pixel di ciascuna cella animazione.
        /// </summary>
        protected int cellWidth;

        /// <summary>
        /// L'altezza verticale in pixel di ciascuna cella animazione.
        /// </summary>
        protected int cellHeight;

        /// <summary>
        /// Indice della cella corrente nello sprite sheet.
        /// </summary>
        protected int currentCell;

        /// <summary>
        /// Indice della prima cella dell'animazione.
        /// </summary>
        protected int startCell;

        /// <summary>
        /// Indice dell'ultima cella dell'animazione.
        /// </summary>
        protected int endCell;

        /// <summary>
        /// Tempo in secondi che intercorre dall'ultimo aggiornamento cella.
        /// </summary>
        protected float lastCellUpdate;

        /// <summary>
        /// Durata della permanenza nella cella dell'animazione corrente.
        /// </summary>
        protected float secondsPerCell;

        /// <summary>
        /// Direzione corrente dell'animazione nel caso di animazione back and forth.
        /// </summary>
        protected bool forwardAnimation;

        /// <summary>
        /// Specifica il tipo di animazione dello sprite animato.
        /// </summary>
        protected TypeOfAnimation type;

        /// <summary>
        /// Bounding box di collisione dello sprite.
        /// </summary>
        public override Rectangle BoundingBox
        {
            get
            {
                // Position marks the sprite's center, so subtracting Center gives the top-left
                // corner. The box is one cell, not the whole strip.
                return new Rectangle((int)(Position.X - Center.X), (int)(Position.Y - Center.Y), cellWidth, cellHeight);
            }
        }

        /// <summary>
        /// Costruttore per la classe AnimatedSprite. Le dimensioni delle singole celle e di conseguenza
        /// la struttura della texture verranno inizializzati dalla classe figlia.
        /// </summary>
        /// <param name="texture">La texture strip di celle animazione.</param>
        public AnimatedSprite(Texture2D texture)
            : base(texture)
        {
            // Cell sizes, cell range and timing stay zero here. A subclass must set them before
            // the first Update or Draw.
            type = TypeOfAnimation.BACKANDFORTH;
            lastCellUpdate = 0;
            forwardAnimation = true;
        }

        #region Updaters

        /// <summary>
        /// Aggiorna lo stato corrente dello sprite.
        /// </summary>
        /// <param name="gameTime">L'istante di aggiornamento.</param>
        public virtual void Update(GameTime gameTime)
        {
            // Time accumulates on every call, but only BACKANDFORTH advances cells.
            lastCellUpdate += (float)gameTime.ElapsedGameTime.TotalSeconds; 

            if (type == TypeOfAnimation.BACKANDFORTH && lastCellUpdate >= secondsPerCell)
            {
                currentCell = forwardAnimation ? ++currentCell : --currentCell;

                if (forwardAnimation && currentCell > endCell)
                {
                    // Bounce without repeating the end cell: for cells 0..3 the sequence is
                    // 0,1,2,3,2,1,0,1... This needs endCell > startCell, or the index leaves the
                    // range.
                    currentCell = endCell - 1;
                    forwardAnimation = false;
                }
                else if (!forwardAnimation && currentCell < startCell)
                {
                    currentCell = startCell + 1;
                    forwardAnimation = true;
                }

                // Subtracting instead of resetting keeps the leftover time. At most one cell
                // advances per call, even after a long frame.
                lastCellUpdate -= secondsPerCell;                
            }
        }

        #endregion

        /// <summary>
        /// Metodo per il disegno dello sprite animato.
        /// </summary>
        /// <param name="spriteBatch">Batch contenente la catena di draw operations.</param>
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Cells sit side by side in one row, so cell n starts at x = cellWidth * n.
            spriteBatch.Draw(Texture, Position, new Rectangle(cellWidth * currentCell, 0, cellWidth, cellHeight), Color.White, 0f, Center, 1f, SpriteEffects.None, 0);
        }
    }
}
