/*
 * Runs one single-player match. The constructor starts the game music, picks a random background,
 * loads the fonts and both bullet textures, builds the first invader fleet at level 0 and places
 * one player ship at the bottom center. Each Update reads input, moves the ships, counts down the
 * delay before a new wave, updates the fleet and both bullet lists, and resolves hits, setting the
 * score, highlight timers, sound cues and nextState for victory, defeat or pause. Draw renders the
 * bullets, the ships, either the fleet or the new-wave banner, and the lives and score text, then
 * counts down the highlight timers. Once PAUSE is pressed, gamePause blocks all game logic until
 * ResetPause clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Input;
using GARRINIX.Multispaceinvaders.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Represents the single player game menu
    /// </summary>
    internal class SinglePlayingGameState : GameState
    {
        public const string NEWWAVE = "MORE ENEMIES!!!";
        public const string NEWWAVESOUND = "wave";
        public const string GAMEBACKGROUNDMUSIC = "gameBackgrMusic";
        public const string FIRESOUND = "fire";
        public const string INVADERFIRESOUND = "invfire";
        public const string ENEMYEXPLODED = "explosion";
        public const string ALLIEDEXPLODED = "casualties";
        public const string VICTORYSOUND = "victory";
        public const string DEFEATSOUND = "defeat";
        public const int ENEMIESPERCOLUMN = 5;
        public const int ENEMIESPERROW = 9;
        public const int NUMOFBACKGROUNDS = 4;
        /// <summary>
        /// Seconds between clearing a wave and building the next one; Update counts newWaveTimer
        /// down from this value while the new-wave banner is shown.
        /// </summary>
        public const float WAITBETWEENWAVESOFENEMIES = 2f;
        /// <summary>
        /// Seconds that the lives or score text stays in the highlight font and color after a
        /// change; Draw counts the timers down.
        /// </summary>
        public const float HIGHLIGHTTIME = 0.3f;
        /// <summary>
        /// These are instance fields rather than const because a Color struct cannot be a C#
        /// constant.
        /// </summary>
        public Color HIGHLIGHTLIVESCOLOR = Color.Red;
        public Color HIGHLIGHTSCORECOLOR = Color.YellowGreen;
        public const int DEFAULTDIFFICULTY = 5;
        /// <summary>
        /// Each invader hit adds HITSCORE, and clearing the last wave adds VICTORYBONUSSCORE, so a
        /// win after 10 hits scores 10 × 50 + 500 = 1000.
        /// </summary>
        public const int VICTORYBONUSSCORE = 500;
        public const int HITSCORE = 50;

        /// <summary>The player's ship(s)</summary>
        private Playership[] ships;
        /// <summary>List with the enemy fleet</summary>
        private EnemyFleet invadersFleet;
        /// <summary>Bullets on screen</summary>
        private List<Bullet> bulletsOnScreen;
        /// <summary>Invaders bullet</summary>
        private List<Bullet> invaderBullets;
        /// <summary>Game's difficulty, indicates the game duration</summary>
        private int difficultyLevel;
        /// <summary>Final score</summary>
        public int FinalScorePoints { get { return score; } }
        /// <summary>Last states created a new wave so further updates must not create new ones</summary>
        private bool createNewWave = false;
        /// <summary>Used to give more pacing to the game, so the invasion doesn't start immediatly</summary>
        private float newWaveTimer;
        /// <summary>Indicates where we are in the game</summary>
        private int currentLevel;
        /// <summary>Indicates whether the game was temporarily interrupted</summary>
        private bool gamePause;
        /// <summary>Keep track of the score</summary>
        private int score;
        /// <summary>Used to highlight new points added to the total score</summary>
        private float highlightScorePointsTimer;
        /// <summary>Used to highlight new life lost</summary>
        private float highlightLivesTimer;
        /// <summary>Font for writing the score</summary>
        private SpriteFont scoreFont;
        /// <summary>Font for writing the highlight score</summary>
        private SpriteFont highlightFont;
        /// <summary>Used to "draw" huge text with the score</summary>
        private SpriteFont newWaveFont;

        public SinglePlayingGameState(MultispaceInvaders invadersGame, int difficultyLevel)
            : base(invadersGame)
        {
            // The music starts without checking IsPlayingBackgroundMusic; MainMenu stops its own
            // cue before switching here.
            InvadersGame.SoundWrapper.PlayMusic(GAMEBACKGROUNDMUSIC);
            
            // Levels count from 0, and the match is won when the fleet is cleared with
            // currentLevel equal to difficultyLevel, so difficulty 5 means six waves (levels 0
            // through 5).
            currentLevel = 0;
            this.difficultyLevel = difficultyLevel;
            score = 0;
            newWaveTimer = 0;
            gamePause = false;

            Random rand = new Random();
            // rand.Next(4) yields 0 to 3, which selects game_back0 through game_back3.
            string backgroundPic = "game_back" + rand.Next(NUMOFBACKGROUNDS);
            sceneBackground = new Background(ContentManager.Load<Texture2D>(backgroundPic), GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);

            scoreFont = ContentManager.Load<SpriteFont>("small Quartz MS");
            highlightFont = ContentManager.Load<SpriteFont>("small highlight Quartz MS");
            newWaveFont = ContentManager.Load<SpriteFont>("huge Quartz MS");
            bulletsOnScreen = new List<Bullet>();
            invaderBullets = new List<Bullet>();
            highlightScorePointsTimer = 0;
            highlightLivesTimer = 0;
            
            Playership.SetBulletTexture(ContentManager.Load<Texture2D>(Bullet.ALLIEDBULLETSSPRITESHEET));
            // Only one ship is created, but the Update and Draw loops walk the whole array;
            // ships[0] alone supplies the fleet's lower limit and the lives display.
            ships = new Playership[1];

            EnemyShip.setBulletTexture(ContentManager.Load<Texture2D>(Bullet.INVADERBULLETSSPRITESHEET));

            invadersFleet = new EnemyFleet();
            invadersFleet.InitializeFleet(ENEMIESPERCOLUMN, ENEMIESPERROW, currentLevel, ContentManager.Load<Texture2D>(EnemyShip.SPRITESHEET));

            ships[0] = new Playership(Playership.DEFAULTLIVES, (byte)rand.Next(0, 20),
                ContentManager.Load<Texture2D>(Playership.SPRITESHEET));
            // Centers the ship horizontally and places it half a texture height above the bottom
            // edge; with an 800×600 viewport and a 64×32 texture, the position is (368, 584).
            ships[0].Position = new Vector2(GraphicsDev.Viewport.Width / 2 - ships[0].Texture.Width / 2,
                GraphicsDev.Viewport.Height - ships[0].Texture.Height / 2);
        }

        /// <summary>
        /// Game logic
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Setting gamePause here makes the check just below skip all game logic in this same
            // frame; only ResetPause clears it again.
            if (InputWrapper.checkNewInput(ActionPerformed.PAUSE))
            {
                nextState = GameStateType.PAUSEGAME;
                gamePause = true;
            }

            if (!gamePause)
            {
                // if we need to create a new enemy wave, we must wait until we get
                // the go ahead
                if (createNewWave)
                {
                    // Countdown before the next wave. With the 2 second delay at 60 updates per
                    // second, about 120 frames pass; the frame that takes the timer to zero or
                    // below only subtracts, and the following frame builds the fleet.
                    if (newWaveTimer > 0)
                        newWaveTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    else
                    {
                        // The fleet is rebuilt for the already incremented currentLevel, and
                        // newWaveTimer is reset because the countdown usually ends below zero.
                        createNewWave = false;
                        invadersFleet.InitializeFleet(ENEMIESPERCOLUMN, ENEMIESPERROW, currentLevel, ContentManager.Load<Texture2D>(EnemyShip.SPRITESHEET));
                        newWaveTimer = 0;
                    }
                }

                // Evaluates the user inputs and applies the desired movement to the ship
                MovementXDirection direction;
                // Only one direction applies per frame: LEFT wins if both LEFT and RIGHT register,
                // and no input leaves the ship STILL.
                if (InputWrapper.checkNewInput(ActionPerformed.LEFT))
                    direction = MovementXDirection.LEFT;
                else if (InputWrapper.checkNewInput(ActionPerformed.RIGHT))
                    direction = MovementXDirection.RIGHT;
                else
                    direction = MovementXDirection.STILL;

                // Possibility to shoot at the invaders, px
                bool shootLaser = false;
                if (InputWrapper.checkNewInput(ActionPerformed.FIRE))
                {
                    shootLaser = true;
                }

                // evaluates the ship
                foreach (Playership ship in ships)
                {
                    // Dead ships get no update; a living ship receives bulletsOnScreen, which is
                    // the list of player bullets that is updated and collision-checked below.
                    if (ship.IsStillAlive)
                        ship.LocalUpdate(gameTime, GraphicsDev.Viewport.Width, bulletsOnScreen,
                            direction, shootLaser, InvadersGame.SoundWrapper);
                }

                // necessário para verificar se balas ainda estão visiveis
                Rectangle screenDimensions = new Rectangle(0, 0, GraphicsDev.Viewport.Width,
                    GraphicsDev.Viewport.Height);

                // updates the invaders positions and fires back to the player ship
                if (!createNewWave)
                {
                    // While a new wave is pending, the fleet is not updated at all. A true result
                    // from LocalUpdate, which is given the top edge of ships[0] as a limit, ends
                    // the match as lost.
                    if(invadersFleet.LocalUpdate(gameTime, invaderBullets, GraphicsDev.Viewport.Width, ships[0].BoundingBox.Top, InvadersGame.SoundWrapper))
                    {
                        InvadersGame.SoundWrapper.StopMusic();
                        InvadersGame.SoundWrapper.PlayCue(DEFEATSOUND);
                        nextState = GameStateType.LOSTGAME;
                    }
                    else
                    {
                        // Removes the fleet elements whose Count is zero, so invadersFleet.Count
                        // can drop to 0 once every group has been emptied.
                        for (int i = 0; i < invadersFleet.Count; i++)
                        {
                            if (invadersFleet.ElementAt(i).Count == 0)
                                invadersFleet.RemoveAt(i);
                        }

                        // caso tenha acabado as naves Inimigas
                        if (invadersFleet.Count == 0)
                        {
                            // Clearing the final level means victory with the bonus. Otherwise the
                            // level advances, createNewWave stops fleet updates and collisions,
                            // and the banner shows for WAITBETWEENWAVESOFENEMIES seconds.
                            if (currentLevel == difficultyLevel)
                            {
                                score += VICTORYBONUSSCORE;
                                nextState = GameStateType.WONGAME;
                                InvadersGame.SoundWrapper.StopMusic();
                                InvadersGame.SoundWrapper.PlayCue(VICTORYSOUND);
                            }
                            else
                            {
                                currentLevel++;
                                createNewWave = true;
                                newWaveTimer = WAITBETWEENWAVESOFENEMIES;
                                InvadersGame.SoundWrapper.PlayCue(NEWWAVESOUND);
                            }
                        }
                    }
                    
                }

                // updates the bullets shot by the ship(s)
                List<Bullet> garbage = new List<Bullet>();
                // Hit and off-screen bullets go into garbage and are removed after the loop,
                // because removing from a List<T> inside its own foreach throws
                // InvalidOperationException.
                foreach (Bullet x in bulletsOnScreen)
                {
                    x.Update(gameTime);

                    // Bullet is still in the screen
                    if (x.BoundingBox.Intersects(screenDimensions) == false)
                        garbage.Add(x);
                    else
                    {
                        // Collisions are skipped while a wave is pending, including for the
                        // remaining bullets of the frame in which the last invader falls.
                        if (!createNewWave && invadersFleet.LocalCheckCollision(x))
                        {
                            garbage.Add(x);
                            InvadersGame.SoundWrapper.PlayCue(ENEMYEXPLODED);
                            highlightScorePointsTimer = HIGHLIGHTTIME;
                            score += HITSCORE;

                            // caso tenha acabado as naves Inimigas
                            if (invadersFleet.Count == 0)
                            {
                                // Repeats the end-of-wave rule at once, so a wave cleared by this
                                // bullet is handled in the same frame.
                                if (currentLevel == difficultyLevel)
                                {
                                    score += VICTORYBONUSSCORE;
                                    nextState = GameStateType.WONGAME;
                                    InvadersGame.SoundWrapper.StopMusic();
                                    InvadersGame.SoundWrapper.PlayCue(VICTORYSOUND);
                                }
                                else
                                {
                                    currentLevel++;
                                    createNewWave = true;
                                    newWaveTimer = WAITBETWEENWAVESOFENEMIES;
                                    InvadersGame.SoundWrapper.PlayCue(NEWWAVESOUND);
                                }
                            }
                        }
                    }
                }

                // Removes the bullets which exited the screen region
                foreach (Bullet x in garbage)
                    bulletsOnScreen.Remove(x);
                // The list is cleared so it can collect the invader bullets to remove.
                garbage.Clear();

                foreach (Bullet x in invaderBullets)
                {
                    x.Update(gameTime);

                    // Bullet is still in the screen
                    if (x.BoundingBox.Intersects(screenDimensions) == false)
                        garbage.Add(x);
                    else
                    {
                        // aliveships counts the ships that are alive before this bullet, minus any
                        // whose last life it takes. For example, one ship on 1 life is counted as
                        // 1 and then hit; if IsStillAlive turns false, the count drops to 0 and
                        // the match is lost.
                        int aliveships = 0;
                        foreach (Playership ship in ships)
                        {
                            if (ship.IsStillAlive)
                            {
                                aliveships++;
                                if (ship.CheckCollision(x))
                                {
                                    highlightLivesTimer = HIGHLIGHTTIME;
                                    ship.CurrentLives -= 1;
                                    if (!ship.IsStillAlive)
                                        aliveships--;
                                    garbage.Add(x);
                                    InvadersGame.SoundWrapper.PlayCue(ALLIEDEXPLODED);
                                }
                            }
                        }

                        // This check runs for every invader bullet still on screen, so defeat is
                        // detected in the frame of the fatal hit.
                        if (aliveships <= 0)
                        {
                            nextState = GameStateType.LOSTGAME;
                            InvadersGame.SoundWrapper.StopMusic();
                            InvadersGame.SoundWrapper.PlayCue(DEFEATSOUND);
                        }
                    }
                }

                // Removes the bullets which exited the screen region
                foreach (Bullet x in garbage)
                    invaderBullets.Remove(x);
            }
        }

        /// <summary>
        /// Draws the entitites in the screen
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            spriteBatch.Begin();
            foreach (Bullet x in bulletsOnScreen)
                x.Draw(spriteBatch);

            // Bullets from the enemies    
            foreach (Bullet x in invaderBullets)
                x.Draw(spriteBatch);

            foreach (Playership ship in ships)
            {
                if (ship.IsStillAlive)
                    ship.Draw(spriteBatch);
            }

            // Draws the invadersFleet
            if (createNewWave)
            {
                // Centers the banner by subtracting half the measured text size from the viewport
                // center.
                spriteBatch.DrawString(newWaveFont, NEWWAVE, new Vector2(GraphicsDev.Viewport.Width / 2,
                    GraphicsDev.Viewport.Height / 2) - newWaveFont.MeasureString(NEWWAVE) / 2,
                    Color.OrangeRed);
            }
            else
            {
                // The fleet is hidden during the wait between waves, matching Update, which
                // neither moves it nor checks hits on it then.
                invadersFleet.Draw(spriteBatch);
            }

            string lives = "Lives: " + ships[0].CurrentLives;
            // Right-aligns the text: subtracting the measured size from (width - 2, 29) makes the
            // text end 2 pixels from the right edge. The measuring font switches with the timer,
            // so the alignment holds while the text is highlighted; only ships[0] lives are shown.
            Vector2 livesOffset = highlightLivesTimer <= 0 ? scoreFont.MeasureString(lives) : highlightFont.MeasureString(lives);
            Color livesColor = highlightLivesTimer <= 0 ? Color.White : HIGHLIGHTLIVESCOLOR;
            spriteBatch.DrawString(highlightLivesTimer <= 0 ? scoreFont : highlightFont, lives, new Vector2(GraphicsDev.Viewport.Width - 2, 29) - livesOffset, livesColor);

            string scorepoints = "Score: " + score;
            Vector2 scoreOffset = highlightScorePointsTimer <= 0 ? scoreFont.MeasureString(scorepoints) : highlightFont.MeasureString(scorepoints);
            Color scoreColor = highlightScorePointsTimer <= 0 ? Color.White : HIGHLIGHTSCORECOLOR;
            // Uses the same right alignment as the lives line, 22 pixels lower at y 51.
            spriteBatch.DrawString(highlightScorePointsTimer <= 0 ? scoreFont : highlightFont, scorepoints, new Vector2(GraphicsDev.Viewport.Width - 2, 51) - scoreOffset, scoreColor);
            spriteBatch.End();

            // written here so I don't have to check this twice
            if (highlightScorePointsTimer > 0)
                highlightScorePointsTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (highlightLivesTimer > 0)
                highlightLivesTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Used by PauseMenu to inform the game the user don't want to resume the game
        /// </summary>
        public void ResetPause()
        {
            // Clearing gamePause lets Update run game logic again, and NOSTATE withdraws the
            // PAUSEGAME request that was set when PAUSE was pressed.
            nextState = GameStateType.NOSTATE;
            gamePause = false;
        }
    }
}
