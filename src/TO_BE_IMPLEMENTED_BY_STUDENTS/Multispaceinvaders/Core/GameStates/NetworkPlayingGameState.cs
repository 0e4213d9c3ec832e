using System;
using System.Collections.Generic;
using System.Linq;
using GARRINIX.Multispaceinvaders.Graphics;
using GARRINIX.Multispaceinvaders.Input;
using GARRINIX.Multispaceinvaders.Network;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace GARRINIX.Multispaceinvaders.Core
{
    class NetworkPlayingGameState : GameState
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

        /// <summary>
        /// 5 by 9 makes 45 invaders per wave.
        /// </summary>
        public const int ENEMIESPERCOLUMN = 5;
        public const int ENEMIESPERROW = 9;
        public const int NUMOFBACKGROUNDS = 4;

        // amount of time expressed in seconds
        public const float WAITBETWEENWAVESOFENEMIES = 1.2f;

        // amount of time expressed in seconds
        public const float HIGHLIGHTTIME = 0.3f;

        // amount of points awarded when the player destroys all the enemies
        public const int VICTORYBONUSSCORE = 500;

        // amount of points given to the player who destroys an enemy
        public const int HITSCORE = 50;

        // amount of seconds to wait before checking again for a new enemy fleet update
        public const float ENEMYUPDATESTIME = 0.07f;

        // amount of seconds to wait before checking again for a new player data update
        public const float PLAYERUPDATESTIME = 0.07f;

        // default difficulty level
        public const int DEFAULTDIFFICULTY = 3;

        // color applied to the lives counter when the player is hit
        public Color HIGHLIGHTLIVESCOLOR = Color.Red;

        // color applied to the score counter when the player is awarded points
        public Color HIGHLIGHTSCORECOLOR = Color.YellowGreen;

        // all the gamers playing the game and their respective ships
        private Dictionary<byte, Playership> ships;

        // enemy fleet data
        private EnemyFleet invadersFleet;

        // set to true when all enemies from the current wave are down and a new one is being created
        private bool createNewWave = false;

        // all the bullets launched by the player, broken down per gamer
        // these bullets are shared by all the players
        private Dictionary<byte, List<Bullet>> playerBullets;

        // all the bullets shared by all the invaders
        private List<Bullet> invaderFleetBullets;

        /// <summary>
        /// The last level a wave is created for. Levels start at 0.
        /// </summary>
        private int difficultyLevel;

        private int currentLevel;

        // tells what player was hit
        private List<byte> hitShipsIndices = new List<byte>();

        // scores of each player
        Dictionary<byte, int> scores;

        // the font used to render scores
        SpriteFont scoreFont;

        // the font used to render scores when they are highlighted
        SpriteFont highlightFont;

        // the font used when a new wave is created
        SpriteFont newWaveFont;

        // amount of time to wait before a new wave is created, expressed in seconds
        float newWaveTimer;

        // true if the game has been suspended because a player left it (only when the local
        // player is not the server)
        bool gameSuspended;

        // true when the gameplay pauses
        bool gamePaused;

        // index used to identify the local gamer
        byte localGamerIndex;

        // counter holding information on how long the player score messages will be highlighted
        float highlightScorePointsTimer;

        // counter holding information on how long the lives remaining messages will be highlighted
        float highlightLivesTimer;

        // timer holding information about how to much time has passed since the last update from
        // the game data server about the player data was received and processed
        float playerUpdateTimer;

        // timer holding information about how to much time has passed since the last update from
        // the game data server about the enemy fleet data was received and processed
        float enemyUpdateTimer;

        // records of player kills for infrequent updates
        private List<EnemyKillRecord> infrequentUpdateKillRecords;

        /// <summary>
        /// A read-only property returning the final score points of each player
        /// </summary>
        public Dictionary<byte, int> FinalScorePoints
        {
            // Returns the live dictionary, so later changes to scores show through.
            get { return scores; }
        }

        /// <summary>
        /// Create a new NetworkPlayingGameState instance.
        /// </summary>
        /// <param name="invadersGame">A reference to the MultispaceInvaders class.</param>
        /// <param name="difficultyLevel">The difficulty level that will be used in this game play.</param>
        public NetworkPlayingGameState(MultispaceInvaders invadersGame, int difficultyLevel)
            : base(invadersGame)
        {
            InvadersGame.SoundWrapper.PlayMusic(GAMEBACKGROUNDMUSIC);
            // reset the level
            currentLevel = 0;
            this.difficultyLevel = difficultyLevel;
            newWaveTimer = 0;
            gameSuspended = false;

            // randomize the initial background
            Random randomizer = new Random();
            // Next(4) returns 0 to 3, so the asset names run game_back0 to game_back3.
            string texName = "game_back" + randomizer.Next(NUMOFBACKGROUNDS);

            sceneBackground = new Background(this.ContentManager.Load<Texture2D>(texName),
                                             GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);
            // load the display font
            scoreFont = this.ContentManager.Load<SpriteFont>("small Quartz MS");
            highlightFont = this.ContentManager.Load<SpriteFont>("small highlight Quartz MS");
            newWaveFont = this.ContentManager.Load<SpriteFont>("huge Quartz MS");

            // create data structures holding all the projectiles
            playerBullets = new Dictionary<byte, List<Bullet>>();
            invaderFleetBullets = new List<Bullet>();

            // set bullet texture of all playerships (all ships share the same bullet texture though)
            Playership.SetBulletTexture(this.ContentManager.Load<Texture2D>(Bullet.ALLIEDBULLETSSPRITESHEET));

            localGamerIndex = 0;

            // generate the ships
            ships = generateShips();

            // set bullet texture of all enemy ships
            EnemyShip.setBulletTexture(this.ContentManager.Load<Texture2D>(Bullet.INVADERBULLETSSPRITESHEET));

            // create enemy fleet
            invadersFleet = new EnemyFleet();
            invadersFleet.InitializeFleet(ENEMIESPERCOLUMN, ENEMIESPERROW, currentLevel,
                                    this.ContentManager.Load<Texture2D>(EnemyShip.SPRITESHEET));

            // Seeded with a full period so the first processing frame sends an update immediately,
            // without waiting 0.07 seconds.
            playerUpdateTimer = PLAYERUPDATESTIME;
            enemyUpdateTimer = ENEMYUPDATESTIME;
            infrequentUpdateKillRecords = new List<EnemyKillRecord>();

            // Pending updates are marked read so none received before this state are applied to
            // the new game.
            InvadersGame.MarkEnemyFleetUpdateAsRead();
            InvadersGame.MarkPlayersUpdateAsRead();
        }

        /// <summary>
        /// Per-frame update for this GameState.
        /// Highest abstraction level.
        /// Called by the GameStateManager.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // at first, do basic syncing operations
            base.Update(gameTime);

            // remove gamers who left and the corresponding bullets and scores
            for (int k = 0 ; k < InvadersGame.GamerLeftIndices.Count ; k++)
            {
                // A departed gamer is removed from all three maps before any loop below reads
                // them.
                ships.Remove (InvadersGame.GamerLeftIndices[k]);
                playerBullets.Remove (InvadersGame.GamerLeftIndices[k]);
                scores.Remove (InvadersGame.GamerLeftIndices[k]);
            }

            // we are done deleting gamers, we can flush the list
            InvadersGame.ClearGamerLeftIndices();

            // check with the game manager if something critical happens
            if (InputWrapper.checkNewInput(ActionPerformed.PAUSE))
            {
                // Only nextState and the flag change. This frame's update still runs, but
                // gamePaused blocks local input below.
                nextState = GameStateType.PAUSEGAME;
                gamePaused = true;
            }

            // do next update only if game has not been suspended
            if (!gameSuspended)
            {
                // check whether the game has come to an end, and, in that case, change the
                // next state
                if (InvadersGame.EndOfGameCondition == EndOfGameCondition.DEFEAT ||
                    InvadersGame.EndOfGameCondition == EndOfGameCondition.VICTORY)
                {
                    // change state
                    nextState = (InvadersGame.EndOfGameCondition == EndOfGameCondition.DEFEAT) ?
                        GameStateType.LOSTGAME : GameStateType.WONGAME;

                    // hold on the background music
                    InvadersGame.SoundWrapper.StopMusic();

                    // play the defeat or victory sound
                    InvadersGame.SoundWrapper.PlayCue((InvadersGame.EndOfGameCondition ==
                        EndOfGameCondition.DEFEAT) ? DEFEATSOUND : VICTORYSOUND);
                }
                else
                {
                    // otherwise continue the game

                    // apply enemy fleet updates from the game data server, if any
                    ApplyEnemyFleetServerUpdates();

                    // apply player data updates from the game data server, if any
                    ApplyPlayerDataServerUpdates();

                    // if all invaders have been destroyed but we are not at the last wave yet,
                    // create another wave
                    if (invadersFleet.Count == 0 && currentLevel < difficultyLevel && !createNewWave)
                    {
                        // Incremented before any rebuild, so InitializeFleet receives the new
                        // level. The !createNewWave guard stops repeat increments while the empty
                        // fleet waits. Every machine advances its own currentLevel here.
                        currentLevel++;
                        createNewWave = true;
                        newWaveTimer = WAITBETWEENWAVESOFENEMIES;

                        // play a sound alerting of the new wave
                        InvadersGame.SoundWrapper.PlayCue(NEWWAVESOUND);
                    }

                    // dispose countdown timers between waves
                    if (newWaveTimer > 0)
                        newWaveTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    else
                    {
                        newWaveTimer = 0;
                    }

                    // signal to the game data server the button pressed by the local gamer

                    MovementXDirection xdir = MovementXDirection.STILL;

                    // don't send any move notification if the ship is not still alive (meaning it can be
                    // destroyed but is still being shown as atriddled wreck)
                    if (!gamePaused && ships[localGamerIndex].IsStillAlive)
                    {
                        if (InputWrapper.checkNewInput(ActionPerformed.LEFT))
                        {
                            xdir = MovementXDirection.LEFT;
                        }
                        else if (InputWrapper.checkNewInput(ActionPerformed.RIGHT))
                        {
                            xdir = MovementXDirection.RIGHT;
                        }
                        else
                            xdir = MovementXDirection.STILL;

                        // notify ship movements
                        InvadersGame.SendMovementNotification((int)ships[localGamerIndex].Position.X, xdir);

                        // notice the player tries to fire back at the enemies, but only if the ship can fire
                        // (if the reload time has elapsed)
                        if (InputWrapper.checkNewInput(ActionPerformed.FIRE))
                        {
                            if (ships[localGamerIndex].CanFire)
                            {
                                InvadersGame.SoundWrapper.PlayCue(FIRESOUND);
                                // No bullet is spawned locally. It appears once the enemy fleet
                                // data server includes it in an update. The sound plays right
                                // away.
                                InvadersGame.SendFireNotification(ships[localGamerIndex].Position + ships[localGamerIndex].FireOrigin);
                            }
                        }
                    }

                    // update all the ships
                    foreach (Playership ship in ships.Values)
                    {
                        // update only ships that are still alive
                        if (ship.IsStillAlive)
                        {
                            // The local ship also moves only by the direction from received
                            // notifications, not directly from input. Its own position is not
                            // overwritten.
                            if (InvadersGame.ReceivedMovementNotifications.ContainsKey(ship.PlayerIndex))
                            {
                                xdir = InvadersGame.ReceivedMovementNotifications[ship.PlayerIndex].XDir;
                                // the other gamers' ships go on from where their own games have them
                                if (ship.PlayerIndex != localGamerIndex)
                                    ship.Position = new Vector2(InvadersGame.ReceivedMovementNotifications[ship.PlayerIndex].Pos, ship.Position.Y);
                            }
                            else
                                xdir = MovementXDirection.STILL;

                            ship.Update(gameTime, GraphicsDev.Viewport.Width, xdir);
                        }
                    }

                    // movement notifications have been consumed
                    InvadersGame.ReceivedMovementNotifications.Clear();

                    // do not wait for updates from the server about the enemy fleet movements just
                    // update enemy fleet movements using a customized algorithm
                    invadersFleet.Update(gameTime, GraphicsDev.Viewport.Width);

                    // do the same for projectiles
                    foreach (List<Bullet> list in playerBullets.Values)
                    {
                        foreach (Bullet shot in list)
                        {
                            shot.Update(gameTime);
                        }
                    }

                    foreach (Bullet shot in invaderFleetBullets)
                    {
                        shot.Update(gameTime);
                    }

                    // process local game data, if this machine is a game data server
                    if (InvadersGame.IsPlayerDataServer)
                    {
                        ApplyPlayerDataServerProcessing(gameTime);
                    }

                    // do the same for enemy fleet
                    if (InvadersGame.IsEnemyFleetDataServer)
                    {
                        ApplyEnemyFleetDataProcessing(gameTime);
                    }
                }
            }
        }

        /// <summary>
        /// Apply all server-side updates about player data sent by the player game data server,
        /// if any.
        /// </summary>
        /// <param name="gameTime">Time elapsed since last update.</param>
        private void ApplyPlayerDataServerProcessing(GameTime gameTime)
        {
            // first, identify all bullets that are active and the ships that have been hit by other bullets
            List<Bullet> destroyedBullets = new List<Bullet>();
            Rectangle windowBoundaries = new Rectangle(0, 0,
                GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);
            foreach (Bullet b in invaderFleetBullets)
            {
                Rectangle bulletBoundingBox = b.BoundingBox;
                // Bullets that left the window are discarded without a collision test.
                if (!bulletBoundingBox.Intersects(windowBoundaries))
                    destroyedBullets.Add(b);
                else
                {
                    // count ships that are still alive
                    int livingShipsCount = 0;
                    foreach (Playership ship in ships.Values)
                    {
                        // check only ships that are still alive
                        if (ship.IsStillAlive)
                        {
                            livingShipsCount++;
                            if (ship.CheckCollision(b))
                            {
                                hitShipsIndices.Add(ship.PlayerIndex);
                                // Lives are only decremented when the update is received
                                // (ApplyPlayerDataServerUpdates). This predicts the loss so the
                                // ship does not count as alive when this is its last life.
                                if (ship.CurrentLives - 1 <= 0)
                                    livingShipsCount--;

                                // mark this bullet as to be destroyed
                                destroyedBullets.Add(b);
                            }
                        }
                    }

                    // if no ships are still alive, the game has ended
                    if (livingShipsCount <= 0)
                    {
                        InvadersGame.SendEndOfGameUpdate(EndOfGameCondition.DEFEAT);
                    }
                }
            }

            // destroy all marked bullets
            foreach (Bullet b in destroyedBullets)
                invaderFleetBullets.Remove(b);

            // only process random shots generation if it's not the time to change the enemy fleet
            if (!createNewWave)
            {
                // generate random shots from the invaders
                List<Bullet> invaderShots = new List<Bullet>();
                invadersFleet.GenerateRandomShots(invaderShots);
                foreach (Bullet shot in invaderShots)
                {
                    invaderFleetBullets.Add(shot);
                }
            }

            // send a new update to all the games in normal mode
            if (playerUpdateTimer >= PLAYERUPDATESTIME)
            {
                // Hits pile up across frames until a send happens. A ship hit twice appears twice
                // and loses one life per entry on receipt.
                InvadersGame.SendPlayersDataUpdate(hitShipsIndices, invaderFleetBullets);
                hitShipsIndices.Clear();
                // Subtracting whole periods keeps the leftover time, so the send rhythm does not
                // drift. A long frame still sends only once. Example: timer 0.16 with period 0.07
                // gives floor(2.28) = 2, so 0.14 is removed and 0.02 carries over.
                playerUpdateTimer -= ((float)Math.Floor(playerUpdateTimer / PLAYERUPDATESTIME)) *
                    PLAYERUPDATESTIME;
            }
            // Elapsed time is added after the check. Because the constructor seeds the timer with
            // a full period, the first call sends at once.
            playerUpdateTimer += (float) gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Apply all server-side updates sent by the game data server about the player data if any.
        /// </summary>
        private bool ApplyPlayerDataServerUpdates()
        {
            // update player lives
            if (InvadersGame.ReceivedPlayersUpdate.IsFresh)
            {
                for (int i = 0; i < InvadersGame.ReceivedPlayersUpdate.HitShips.Length; ++i)
                {
                    // Each listed index costs one life and one explosion cue. Every index must be
                    // a key of ships.
                    ships[InvadersGame.ReceivedPlayersUpdate.HitShips[i]].CurrentLives -= 1;
                    if (InvadersGame.ReceivedPlayersUpdate.HitShips[i] == localGamerIndex)
                        highlightLivesTimer = HIGHLIGHTTIME;

                    // play the explosion sound
                    InvadersGame.SoundWrapper.PlayCue(ALLIEDEXPLODED);
                }

                // update all the invaders' bullets in fleet collection
                List<Bullet> newInvaderBullets = new List<Bullet>();
                // Invader bullets are matched by BulletIndex, so existing objects keep their state
                // and only take the server position. Unmatched indices become new bullets.
                for (int i = 0; i < InvadersGame.ReceivedPlayersUpdate.InvaderBulletIndices.Length; ++i)
                {
                    bool found = false;
                    foreach (Bullet bullet in invaderFleetBullets)
                    {
                        if (bullet.BulletIndex == InvadersGame.ReceivedPlayersUpdate.InvaderBulletIndices[i])
                        {
                            bullet.Position = InvadersGame.ReceivedPlayersUpdate.InvaderBulletPositions[i];
                            newInvaderBullets.Add(bullet);
                            found = true;
                            break;
                        }
                    }

                    // add a new bullet
                    if (!found)
                    {
                        Bullet bullet = new Bullet(EnemyShip.GetBulletTexture(), new Vector2(0, EnemyShip.BULLETYVELOCITY),
                            0xFF, InvadersGame.ReceivedPlayersUpdate.InvaderBulletIndices[i]);
                        bullet.Position = InvadersGame.ReceivedPlayersUpdate.InvaderBulletPositions[i];
                        newInvaderBullets.Add(bullet);
                    }
                }
                // The list is replaced wholesale, so any local invader bullet missing from the
                // update disappears.
                invaderFleetBullets = newInvaderBullets;

                InvadersGame.MarkPlayersUpdateAsRead();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Update enemy fleet data and process local data.
        /// </summary>
        /// <param name="gameTime">Time elapsed since last update.</param>
        private void ApplyEnemyFleetDataProcessing(GameTime gameTime)
        {
            // first check for the end of the game, in which case all the game otherwise
            // updated by the server should be updated by game data server itself
            if (invadersFleet.Count == 0)
            {
                // Victory needs an empty fleet at the last level. With difficulty 3 the levels run
                // 0, 1, 2, 3, so four waves must be cleared.
                if (currentLevel >= difficultyLevel)
                {
                    InvadersGame.SendEndOfGameUpdate(EndOfGameCondition.VICTORY);
                }
            }

            // process local bullet fires
            List<FireNotification> localShooters = InvadersGame.ReceivedFireNotifications;
            foreach (FireNotification shooter in localShooters)
            {
                // calculate shellFireOrigin
                Bullet b = new Bullet(Playership.GetBulletTexture(),
                    new Vector2(0, Playership.BULLETYVELOCITY), shooter.SenderIndex,
                        ships[shooter.SenderIndex].NextBulletIndex);
                 // The bullet starts at the position the sender computed (ship position plus
                 // FireOrigin).
                 b.Position = shooter.Pos;

                // add bullet to current bullets
                playerBullets[shooter.SenderIndex].Add(b);
            }

            // update positions for all player bullets and detect collisions of player bullets with
            // enemy ships
            Rectangle windowBoundaries = new Rectangle(0, 0,
                GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);
            List<Bullet> destroyedBullets = new List<Bullet>();
            foreach (List<Bullet> bullets in playerBullets.Values)
            {
                foreach (Bullet bullet in bullets)
                {
                    // discard this bullet if it has left the window
                    Rectangle bulletBoundingBox = bullet.BoundingBox;
                    if (!bulletBoundingBox.Intersects(windowBoundaries))
                        destroyedBullets.Add(bullet);
                    else
                    {
                        // check collisions; the following code evaluates as true at
                        // most once per Update call since in a fleet there's at most
                        // one enemy that can be hit by a bullet (and when that happens
                        // the bullet is simply discarded, so it can't be on the path
                        // of any other invaders)
                        byte deadEnemyIndex;
                        // During a wave change, player bullets pass through without hitting
                        // anything.
                        if (!createNewWave && invadersFleet.CheckCollision(bullet, out deadEnemyIndex))
                        {
                            // mark bullet as to be destroyed
                            destroyedBullets.Add(bullet);

                            // create a new kill record to be sent in the next infrequent player data update
                            EnemyKillRecord killRecord;
                            killRecord.enemyKilledIndex = deadEnemyIndex;
                            killRecord.killerIndex = bullet.ShooterIndex;
                            infrequentUpdateKillRecords.Add(killRecord);
                        }
                    }
                }
            }

            // destroy all marked bullets
            foreach (Bullet b in destroyedBullets)
            {
                List<Bullet> shooterBullets = playerBullets[b.ShooterIndex];
                // manually calculate predicate to remove this item
                for (int j = 0; j < shooterBullets.Count; j++)
                {
                    // Removal matches on BulletIndex within the shooter's own list. Indices come
                    // from that ship's NextBulletIndex, so they identify a bullet per shooter.
                    if (b.BulletIndex == shooterBullets[j].BulletIndex)
                    {
                        shooterBullets.RemoveAt(j);

                        break;
                    }
                }
            }

            // end of the game, if the enemy got too close to the players'
            if (!createNewWave)
            {
                // All ships share the same Y position and texture, so the local ship's top edge
                // stands for the players' line.
                if (invadersFleet.CheckBottom(ships[localGamerIndex].BoundingBox.Top))
                {
                    InvadersGame.SendEndOfGameUpdate(EndOfGameCondition.DEFEAT);
                }
            }
            else
            {
                // The rebuild waits for the countdown that Update started when the fleet emptied.
                if (newWaveTimer <= 0)
                {
                    // create the new wave
                    invadersFleet.InitializeFleet(ENEMIESPERCOLUMN, ENEMIESPERROW,
                                                  currentLevel,
                                                  this.ContentManager.Load<Texture2D>(EnemyShip.SPRITESHEET));
                    // Restarting the countdown shows the banner again. While createNewWave stays
                    // set, the fleet is rebuilt when this runs out.
                    newWaveTimer = WAITBETWEENWAVESOFENEMIES;
                }
            }

            // send a new update to all the games in normal mode
            if (enemyUpdateTimer >= ENEMYUPDATESTIME)
            {
                // collect all player bullets
                List<Bullet> listOfAllBullets = new List<Bullet>();
                foreach (var playerBulletList in playerBullets.Values)
                {
                    foreach (var bullet in playerBulletList)
                    {
                        listOfAllBullets.Add(bullet);
                    }
                }
                InvadersGame.SendEnemyFleetDataUpdate(invadersFleet, listOfAllBullets,
                    infrequentUpdateKillRecords, createNewWave);
                // Kill records are cleared only after a send, so kills made between sends all go
                // out together.
                infrequentUpdateKillRecords.Clear();
                // Same whole-period subtraction as the player data timer. Example: 0.075 with
                // period 0.07 leaves 0.005.
                enemyUpdateTimer -= ((float)Math.Floor(enemyUpdateTimer / ENEMYUPDATESTIME)) *
                ENEMYUPDATESTIME;
            }
            enemyUpdateTimer += (float) gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Apply all server-side updates sent by the game data server about the enemy fleet data
        /// if any.
        /// </summary>
        private bool ApplyEnemyFleetServerUpdates()
        {
            if (InvadersGame.ReceivedEnemyFleetUpdate.IsFresh)
            {
                // create a new Dictionary to replace the previous data

                Dictionary<byte, List<Bullet>> newData = new Dictionary<byte, List<Bullet>>();
                // Every current shooter gets an empty list first. Players whose bullets are all
                // gone still keep a key, so the later newData[...] lookups succeed.
                foreach (byte key in playerBullets.Keys)
                {
                    newData.Add(key, new List<Bullet>());
                }

                // Each ShooterIndices entry must be a key of playerBullets. Entry i pairs with
                // PlayerBulletIndices[i] and PlayerBulletPositions[i].
                for (int i = 0; i < InvadersGame.ReceivedEnemyFleetUpdate.ShooterIndices.Length; ++i)
                {
                    bool found = false;
                    foreach (Bullet bullet in
                        playerBullets[InvadersGame.ReceivedEnemyFleetUpdate.ShooterIndices[i]])
                    {
                        if (bullet.BulletIndex == InvadersGame.ReceivedEnemyFleetUpdate.PlayerBulletIndices[i])
                        {
                            bullet.Position = InvadersGame.ReceivedEnemyFleetUpdate.PlayerBulletPositions[i];
                            newData[InvadersGame.ReceivedEnemyFleetUpdate.ShooterIndices[i]].Add(bullet);
                            found = true;
                            break;
                        }
                    }

                    // if a player bullet with a given shooter and bullet index is not found, add a new one
                    if (!found)
                        newData[InvadersGame.ReceivedEnemyFleetUpdate.ShooterIndices[i]].Add(
                            new Bullet(Playership.GetBulletTexture(), new Vector2(0, Playership.BULLETYVELOCITY),
                                       InvadersGame.ReceivedEnemyFleetUpdate.ShooterIndices[i],
                                       InvadersGame.ReceivedEnemyFleetUpdate.PlayerBulletIndices[i])
                            { Position = InvadersGame.ReceivedEnemyFleetUpdate.PlayerBulletPositions[i] });
                }
                // Bullets the server no longer reports are dropped by this replacement.
                playerBullets = newData;

                // update score
                for (int i = 0; i < InvadersGame.ReceivedEnemyFleetUpdate.KillerIndices.Length; ++i)
                {
                    // Each kill adds 50 points (HITSCORE). A killer index appears once per kill,
                    // and it must still be a key of scores.
                    scores[InvadersGame.ReceivedEnemyFleetUpdate.KillerIndices[i]] += HITSCORE;
                    if (InvadersGame.ReceivedEnemyFleetUpdate.KillerIndices[i] == localGamerIndex)
                        highlightScorePointsTimer = HIGHLIGHTTIME;

                    // play explosion sound
                    InvadersGame.SoundWrapper.PlayCue(ENEMYEXPLODED);
                }

                // update fleet
                if (InvadersGame.ReceivedEnemyFleetUpdate.NewWave)
                {
                    // create a brand new wave
                    invadersFleet.InitializeFleet(ENEMIESPERCOLUMN, ENEMIESPERROW,
                                                  currentLevel,
                                                  this.ContentManager.Load<Texture2D>(EnemyShip.SPRITESHEET));

                    createNewWave = false;
                }
                else
                {
                    // implicit removal of dead enemies
                    invadersFleet.RemoveInvaders(InvadersGame.ReceivedEnemyFleetUpdate.DeadEnemies);
                    // update all enemy ships positions
                    for (Int32 cols = 0; cols < invadersFleet.Count; ++cols)
                    {
                        // Enemies missing from the update keep the position the local fleet
                        // simulation gave them this frame.
                        for (Int32 rows = 0; rows < invadersFleet[cols].Count; ++rows)
                        {
                            if (InvadersGame.ReceivedEnemyFleetUpdate.Enemies.ContainsKey
                                (invadersFleet[cols].ElementAt(rows).ShipIndex))
                            {
                                invadersFleet[cols].ElementAt(rows).Position =
                                    InvadersGame.ReceivedEnemyFleetUpdate.Enemies
                                    [invadersFleet[cols].ElementAt(rows).ShipIndex];
                            }
                        }
                    }
                }

                InvadersGame.MarkEnemyFleetUpdateAsRead();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Execute all drawing operations.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // first, clear the back buffer, color it if desired
            base.Draw (gameTime);

            // start the spriteBatch
            this.spriteBatch.Begin();

            // cycle through all the players' bullets and draw them
            foreach (var bullets in playerBullets.Values)
            {
                foreach (Bullet shot in bullets)
                {
                    shot.Draw(spriteBatch);
                }
            }

            // do the same with the invaders' bullets
            foreach (Bullet shot in this.invaderFleetBullets)
            {
                shot.Draw(spriteBatch);
            }

            // draw ships only if they are alive
            foreach (Playership ship in this.ships.Values)
            {
                if (ship.IsStillAlive)
                    ship.Draw(spriteBatch);
            }
            // The fleet is hidden while a new wave is pending.
            if (!createNewWave)
                this.invadersFleet.Draw(spriteBatch);

            // announce the new wave
            if (newWaveTimer > 0)
            {
                // Subtracting half the measured size centers the banner on the viewport.
                spriteBatch.DrawString(this.newWaveFont, NEWWAVE,
                    new Vector2(GraphicsDev.Viewport.Width / 2, GraphicsDev.Viewport.Height / 2) -
                    newWaveFont.MeasureString(NEWWAVE) / 2,
                    Color.OrangeRed);
            }

            // draw the lives
            // check for highlight
            string text = "Lives: " + ships[localGamerIndex].CurrentLives;
            // Text is right-aligned: subtracting the measured size puts its bottom-right corner at
            // (width - 2, 29). The score line does the same at y 51.
            Vector2 textSize = (highlightLivesTimer <= 0) ? this.scoreFont.MeasureString(text) :
                this.highlightFont.MeasureString(text);
            Color textColor = (highlightLivesTimer <= 0) ? Color.White : HIGHLIGHTLIVESCOLOR;
            this.spriteBatch.DrawString((highlightLivesTimer <= 0) ? this.scoreFont : this.highlightFont,
                                        text,
                                        new Vector2(GraphicsDev.Viewport.Width - 2.0f, 29.0f) - textSize,
                                        textColor);

            text = "Score: " + scores[localGamerIndex];
            textSize = (highlightScorePointsTimer <= 0) ? this.scoreFont.MeasureString(text) :
                this.highlightFont.MeasureString(text);
            textColor = (highlightScorePointsTimer <= 0) ? Color.White : HIGHLIGHTSCORECOLOR;
            this.spriteBatch.DrawString((highlightScorePointsTimer <= 0) ? this.scoreFont : this.highlightFont,
                                        text,
                                        new Vector2(GraphicsDev.Viewport.Width - 2.0f, 51.0f) - textSize,
                                        textColor);

            // end the SpriteBatch
            this.spriteBatch.End();

            // update highlight timers
            if (highlightScorePointsTimer > 0)
                highlightScorePointsTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (highlightLivesTimer > 0)
                highlightLivesTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        /// <summary>
        /// Reset the internal state.
        /// </summary>
        public void ResetPause()
        {
            nextState = GameStateType.NOSTATE;
            gamePaused = false;
        }

        /// <summary>
        /// Reset the internal state.
        /// </summary>
        public void Unsuspend()
        {
            // Also clears nextState so the state manager stops switching away.
            nextState = GameStateType.NOSTATE;
            gameSuspended = false;
        }

        /// <summary>
        /// Create dynamically a sufficient number of Playerships
        /// taking into account the number of players connected.
        /// </summary>
        /// <returns> A Dictionary of Playership with the PlayerIndex (of the underlying Gamer
        /// tied with that ship - distinct number from 0 to (number of players - 1)) as a key
        /// and the Playership itself as value</returns>
        private Dictionary<byte, Playership> generateShips()
        {
            List<NetworkGamer> networkGamers = InvadersGame.NetworkGamers;

            if (networkGamers == null)
            {
                System.Console.WriteLine("GenerateShips(): cannot go on. List is null");
                return null;
            }

            Dictionary<byte, Playership> returnShips = new Dictionary<byte, Playership>();
            // The capacity is only a sizing hint.
            scores = new Dictionary<byte, int>(networkGamers.Count);
            Int32 gamerIndex = 0;
            localGamerIndex = InvadersGame.NetworkLocalGamerIndex;

            foreach (var gamer in networkGamers)
            {
                Playership playershipComponent = new Playership(Playership.DEFAULTLIVES, gamer.Id,
                    this.ContentManager.Load<Texture2D>(Playership.SPRITESHEET));

                // offset of the ship along the x axis
                float movement = (gamerIndex % 2 == 0) ? -((float)GraphicsDev.Viewport.Width) /
                    networkGamers.Count : ((float)GraphicsDev.Viewport.Width) / networkGamers.Count;

                playershipComponent.Position = new Vector2(
                    GraphicsDev.Viewport.Width / 2 - playershipComponent.Texture.Width / 2
                        - movement * gamerIndex / 2,
                    GraphicsDev.Viewport.Height - playershipComponent.Texture.Height / 2);

                // setup score
                scores.Add(playershipComponent.PlayerIndex, 0);

                returnShips.Add(gamer.Id, playershipComponent);
                // setup player bullets
                playerBullets.Add(gamer.Id, new List<Bullet>());
                gamerIndex++;
            }

            return returnShips;
        }

    }
}
