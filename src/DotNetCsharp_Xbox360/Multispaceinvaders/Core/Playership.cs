using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GARRINIX.Multispaceinvaders.Audio;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Classe che rappresenta il modello di trasversata di una nave gestita dall'utente.
    /// </summary>
    class Playership : FlyingObject
    {
        #region Codice relativo all'animazione dello sprite

        #region Constants

        /// <summary>
        /// Numero iniziale di vite a disposizione del giocatore.
        /// </summary>
        public const int DEFAULTLIVES = 2;

        /// <summary>
        /// Arco di tempo di aggiornamento delle fasi di fire.
        /// </summary>
        public const float INTRAFIREDELAY = 0.6f;

        /// <summary>
        /// Coefficiente di spostamento della nave sul asse x.
        /// </summary>
        public const float MOVEMENTSPEED = 2f;

        /// <summary>
        /// Indice della cella, dello sprite sheet, corrispondente all'animazione di idle.
        /// </summary>
        public const int ANIMATIONSTILLCELL = 2;

        /// <summary>
        /// Indice della prima cella, dello sprite sheet, corrispondente all'animazione a sinistra.
        /// </summary>
        public const int ANIMATIONLEFTFIRSTCELL = 1;

        /// <summary>
        /// Indice dell'ultima cella, dello sprite sheet, corrispondente all'animazione a sinistra.
        /// </summary>
        public const int ANIMATIONLEFTLASTCELL = 0;

        /// <summary>
        /// Indice della prima cella, dello sprite sheet, corrispondente all'animazione a destra.
        /// </summary>
        public const int ANIMATIONRIGHTFIRSTCELL = 3;
        /// <summary>
        /// Indice dell'ultima cella, dello sprite sheet, corrispondente all'animazione a destra.
        /// </summary>
        public const int ANIMATIONRIGHTLASTCELL = 4;

        /// <summary>
        /// Velocità di volo dei proiettili sparati dalle astronavi di questo tipo.
        /// </summary>
        public const float BULLETYVELOCITY = -3f;

        #endregion

        #region Fields

        /// <summary>
        /// Nome contenitore su XNA Content pipeline della spritemap utilizzata dallo Player.
        /// </summary>
        public const string SPRITESHEET = "playershipSheet";

        /// <summary>
        /// Riferimento all'oggetto Texture2D contenente la spritemap per la grafica dei proiettili sparabili dallo Player.
        /// </summary>
        private static Texture2D BulletTexture;

        /// <summary>
        /// Vite residue a disposizione della nave.
        /// </summary>
        private int lives;
        
        /// <summary>
        /// Indice dello Player che questa nave rappresent, nel contesto di un gioco di rete.
        /// </summary>
        private byte networkGamerIndex;

        /// <summary>
        /// Direzione dello spostamento nel round precedente.
        /// </summary>
        private MovementXDirection previousDirection;

        /// <summary>
        /// Direzione dello spostamento corrente.
        /// </summary>
        private MovementXDirection currentDirection;

        /// <summary>
        /// Tempo di recupero per la sospensione dell'azione di fire alla pressione del pulsante da parte del giocatore.
        /// </summary>
        private float fireTimer;

        /// <summary>
        /// Prossimo indice da utilizzarsi quando si va a creare un nuovo proiettile sparato dalla nave.
        /// Incrementato a ogni fire.
        /// </summary>
        private byte nextBullet = 0;

        #endregion

        #region Properties

        /// <summary>
        /// Property di accesso alle vite residue della nave.
        /// </summary>
        public int CurrentLives
        {
            get { return lives; }
            // There is no bounds check; IsStillAlive treats any value of 0 or below as dead.
            set { lives = value; }
        }

        /// <summary>
        /// Informa sulla disponibilità della nave di tipo Playership a continuare a esplorare l'universo.
        /// </summary>
        public bool IsStillAlive { get { return lives > 0; } }

        /// <summary>
        /// Accesso all'indice dello Player che questa navia rappresenta, cosi come preso da Gamer.
        /// </summary>
        public byte PlayerIndex { get { return networkGamerIndex; } }
        
        /// <summary>
        /// Locazione nel sistema di riferimento della nave sulla quale posizionare il disegno cella animazione del missile appena sparato.
        /// </summary>
        public Vector2 FireOrigin { get { return new Vector2(0, -BoundingBox.Height/2); } }

        /// <summary>
        /// Proprietà che specifica se è possibile sparare.
        /// Dopo un evento di fire, il tempo di recupero non è ancora decorso.
        /// </summary>
        public bool CanFire
        {
            get
            {
                // Reading this property when ready restarts the cooldown, so two reads in a row
                // give true, then false.
                if (fireTimer <= 0f)
                {
                    fireTimer = INTRAFIREDELAY;
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Colore di visualizzazione nel batching della nave, letto dal pool di colori disponibili.
        /// </summary>
        public Color Color { get { return GetIndexColor(networkGamerIndex); } }
        
        /// <summary>
        /// Accesso in lettura alla direzione corrente di volo della navicella.
        /// </summary>
        public MovementXDirection CurrentDir { get { return currentDirection; } }

        /// <summary>
        /// Restituisce l'indice per il prossimo proiettile da creare.
        /// </summary>
        public byte NextBulletIndex
        {
            get
            {
                // Hands out the current value and then advances it, so indices run 0..255 and
                // restart at 0.
                byte idx = nextBullet;

                // The sum is an int, so 255 + 1 = 256 fails the test and the index restarts at 0.
                if (nextBullet + 1 < 256)
                    nextBullet++;
                else
                    nextBullet = 0;
                return idx;
            }
        }

        #endregion

        #region Init

        /// <summary>
        /// Caricamento statico di grafica e contenuti di tipo media e che non sono una composita degli sprite.
        /// </summary>
        /// <param name="bulletTex">Sprite sheet dei missili sparati dalla nave del giocatore.</param>
        public static void SetBulletTexture(Texture2D bulletTex)
        {
            // Every player ship shares this texture, and it must be set before the first shot.
            BulletTexture = bulletTex;
        }

        #endregion

        /// <summary>
        /// Restituisce la texture utilizzata per la generazione del payload visivo dei proiettili lanciati.
        /// </summary>
        /// <returns>La texture con lo sprite sheet utilizzato per il rendering dei missili sparati.</returns>
        public static Texture2D GetBulletTexture()
        {
            return BulletTexture;
        }

        /// <summary>
        /// Static method giving the colour for the given index; the colours repeat every 32 indexes.
        /// </summary>
        /// <param name="networkGamerIndex">A progressive value for the color to throw.</param>
        /// <returns>The counterparty XNA color.</returns>
        public static Color GetIndexColor(byte networkGamerIndex)
        {
            // The remainder is always 0..31, so index 33 maps to slot 1 and the default branch
            // never runs.
            int trueIndex = networkGamerIndex % 32;
            Color indexColor = Color.White;
            switch (trueIndex)
            {
                // Slot 0 is the only one with AliceBlue. Slots 20 to 31 reuse the colors of slots
                // 1 to 12, so indices 1 and 20 look alike.
                case 0:
                    indexColor = Color.AliceBlue;
                    break;
                case 1:
                    indexColor = Color.AntiqueWhite;
                    break;
                case 2:
                    indexColor = Color.IndianRed;
                    break;
                case 3:
                    indexColor = Color.Khaki;
                    break;
                case 4:
                    indexColor = Color.OldLace;
                    break;
                case 5:
                    indexColor = Color.PaleGoldenrod;
                    break;
                case 6:
                    indexColor = Color.SandyBrown;
                    break;
                case 7:
                    indexColor = Color.Sienna;
                    break;
                case 8:
                    indexColor = Color.Cyan;
                    break;
                case 9:
                    indexColor = Color.Lime;
                    break;
                case 10:
                    indexColor = Color.SpringGreen;
                    break;
                case 11:
                    indexColor = Color.SteelBlue;
                    break;
                case 12:
                    indexColor = Color.Honeydew;
                    break;
                case 13:
                    indexColor = Color.Indigo;
                    break;
                case 14:
                    indexColor = Color.Fuchsia;
                    break;
                case 15:
                    indexColor = Color.Maroon;
                    break;
                case 16:
                    indexColor = Color.Moccasin;
                    break;
                case 17:
                    indexColor = Color.Snow;
                    break;
                case 18:
                    indexColor = Color.MistyRose;
                    break;
                case 19:
                    indexColor = Color.Aqua;
                    break;
                case 20:
                    indexColor = Color.AntiqueWhite;
                    break;
                case 21:
                    indexColor = Color.IndianRed;
                    break;
                case 22:
                    indexColor = Color.Khaki;
                    break;
                case 23:
                    indexColor = Color.OldLace;
                    break;
                case 24:
                    indexColor = Color.PaleGoldenrod;
                    break;
                case 25:
                    indexColor = Color.SandyBrown;
                    break;
                case 26:
                    indexColor = Color.Sienna;
                    break;
                case 27:
                    indexColor = Color.Cyan;
                    break;
                case 28:
                    indexColor = Color.Lime;
                    break;
                case 29:
                    indexColor = Color.SpringGreen;
                    break;
                case 30:
                    indexColor = Color.SteelBlue;
                    break;
                case 31:
                    indexColor = Color.Honeydew;
                    break;
                default:
                    break;
            }
            return indexColor;
        }

        /// <summary>
        /// Construttore per il tipo Playership.
        /// </summary>
        /// <param name="lives">Vite residue della nave</param>
        /// <param name="index">Indice del giocatore che possiede l'istanza di gioco.</param>
        public Playership(int lives, byte index, Texture2D spritetexture)
            : base(spritetexture)
        {
            // Manual animation: AnimatedSprite.Update never steps these cells; UpdateCurrentCell
            // picks them from the direction.
            type = TypeOfAnimation.MANUALLYDRIVEN;
            previousDirection = MovementXDirection.STILL;
            currentDirection = MovementXDirection.STILL;
            // Start on the idle cell so the first frame shows the ship still.
            currentCell = ANIMATIONSTILLCELL;
            cellHeight = spritetexture.Height;
            // Five cells in one row, matching the constants: 0 and 1 for left, 2 still, 3 and 4
            // for right. A 160-pixel sheet gives 32-pixel cells.
            cellWidth = spritetexture.Width / 5;
            center = new Vector2(cellWidth / 2, cellHeight / 2);
            // The gamer index drives both the draw color and the owner slot of every bullet.
            networkGamerIndex = index;
            // Starting lives come from the caller; DEFAULTLIVES is not applied here.
            this.lives = lives;
        }

        #region Updaters

        /// <summary>
        /// Overrides FlyingObject update handling player input.
        /// </summary>
        /// <param name="gameTime">Local update time.</param>
        /// <param name="battleFieldWidth">Right wall clipping.</param>
        /// <param name="bulletsOnScreen">Collection of bullets actually fired and on screen.</param>
        public void LocalUpdate(GameTime gameTime, float battleFieldWidth, List<Bullet> bulletsOnScreen, MovementXDirection direction, bool hasFired, SoundWrapper soundWrapper)
        {
            // Movement, animation and the cooldown countdown run before the fire test, so a shot
            // can leave on the same call the timer reaches zero.
            Update(gameTime, battleFieldWidth, direction);
            // The cooldown is tested directly instead of through CanFire, so the timer is not
            // reset when the player is not firing. soundWrapper must be non-null whenever a shot
            // is taken.
            if (fireTimer <= 0f && hasFired)
            {
                Fire(bulletsOnScreen);
                soundWrapper.PlayCue("fire");
            }
        }

        /// <summary>
        /// Aggiornamento stato del modello di gioco del Playership, su comando di movimento specificato come input.
        /// </summary>
        /// <param name="gameTime">Istante dell'update.</param>
        /// <param name="battleFieldWidth">Ampiezza orizzontale dell'area di gioco.</param>
        /// <param name="shipDir">La direzione di spostamento.</param>
        public void Update(GameTime gameTime, float battleFieldWidth, MovementXDirection shipDir)
        {
            if (shipDir == MovementXDirection.LEFT)
            {
                // MOVEMENTSPEED is applied per call, not scaled by elapsed time, so speed depends
                // on the update rate.
                Move(-MOVEMENTSPEED, battleFieldWidth);                
            }
            else if (shipDir == MovementXDirection.RIGHT)
            {
                Move(MOVEMENTSPEED, battleFieldWidth);
                previousDirection = MovementXDirection.RIGHT;
            }
            // The previous direction always holds the one from the last call, so UpdateCurrentCell
            // sees a change for exactly one call.
            previousDirection = currentDirection;
            currentDirection = shipDir;
            // The timer may go negative; any value at or below zero allows a shot.
            fireTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // On the call where the direction changes, a transition cell shows. Idle to left shows
            // cell 1 for one call, then 0. Left to idle from 0 shows 1, then 2. Right to idle from
            // 4 shows 3, then 2.
            UpdateCurrentCell();
        }

        #endregion

        #region Drawing

        public override void Draw(SpriteBatch spriteBatch)
        {
            // Tints the ship with the per-player color from GetIndexColor.
            spriteBatch.Draw(Texture, Position, new Rectangle(cellWidth * currentCell, 0, cellWidth, cellHeight), Color, 0f, Center, 1f, SpriteEffects.None, 0);
        }

        #endregion

        #region Events Handlers

        /// <summary>
        /// Applies an horizontal translation to the Playership.
        /// </summary>
        /// <param name="offsetX">The horizontal units to translate.</param>
        /// <param name="battleFieldWidth">The amplitude of this unit area.</param>
        private void Move(float offsetX, float battleFieldWidth)
        {
            // Same clamp as the enemy: a move can overshoot an edge by one step, and the next call
            // snaps the ship back to the edge without moving.
            if (BoundingBox.Left < 0)
            {
                // Half the width from the origin puts the box's left side at 0.
                Position = new Vector2(BoundingBox.Width / 2, Position.Y);
            }
            else if (BoundingBox.Right > battleFieldWidth)
            {
                Position = new Vector2(battleFieldWidth - BoundingBox.Width / 2, Position.Y);
            }
            else
                base.Move(offsetX);
        }

        private void Fire(List<Bullet> bulletsOnScreen)
        {
            // Restart the 0.6-second cooldown before spawning the bullet.
            fireTimer = INTRAFIREDELAY;
            // Negative Y moves up the screen. The bullet carries the owner's gamer index and a
            // per-ship index from NextBulletIndex.
            Bullet shot = new Bullet(BulletTexture, new Vector2(0f, BULLETYVELOCITY), networkGamerIndex, NextBulletIndex);
            shot.Position = Position + FireOrigin;
            bulletsOnScreen.Add(shot);
        }

        /// <summary>
        /// Loads the correct spritemap cell in accordance with the current direction the ship is travelling.
        /// If the ship is still, an idle cell is chosen.
        /// </summary>
        private void NetworkUpdateCurrentCell()
        {
            // No transition cells here: the ship jumps straight to the idle cell or the last cell
            // for its direction.
            if (currentDirection == MovementXDirection.STILL)
                currentCell = ANIMATIONSTILLCELL;
            else if (currentDirection == MovementXDirection.LEFT)
                currentCell = ANIMATIONLEFTLASTCELL;
            else
                currentCell = ANIMATIONRIGHTLASTCELL;
        }

        /// <summary>
        /// Animates the Playership actor.
        /// </summary>
        private void UpdateCurrentCell()
        {
            // The ship continued with the same direction
            if (previousDirection == currentDirection)
            {
                // Transition to idle
                if (currentDirection == MovementXDirection.STILL)
                    currentCell = ANIMATIONSTILLCELL;
                // Update idle left
                else if (currentDirection == MovementXDirection.LEFT)
                    currentCell = ANIMATIONLEFTLASTCELL;
                // Update idle right
                else
                    currentCell = ANIMATIONRIGHTLASTCELL;
            }
            // Directions changed
            else
            {
                // Transition from left to idle
                if (previousDirection == MovementXDirection.LEFT && currentDirection == MovementXDirection.STILL)
                    currentCell = Math.Min(currentCell + 1, ANIMATIONSTILLCELL);
                // Transition from idle to left
                else if (previousDirection == MovementXDirection.STILL && currentDirection == MovementXDirection.LEFT)
                    currentCell = ANIMATIONLEFTFIRSTCELL;
                // Transition from idle to right
                else if (previousDirection == MovementXDirection.STILL && currentDirection == MovementXDirection.RIGHT)
                    currentCell = ANIMATIONRIGHTFIRSTCELL;
                // Transition from right to idle
                else if (previousDirection == MovementXDirection.RIGHT && currentDirection == MovementXDirection.STILL)
                    currentCell = Math.Max(currentCell - 1, ANIMATIONSTILLCELL);
                else
                // Direct switch between left and right
                    currentCell = ANIMATIONSTILLCELL;
            }
        }

        #endregion

        #endregion
    }
}
