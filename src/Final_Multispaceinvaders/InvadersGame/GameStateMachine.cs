using Microsoft.Xna.Framework;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Acts as a State Machine for all the state changes required in the game.
    /// </summary>
    class GameStateMachine
    {
        /// <summary>
        /// Pointer to the overaching class of the invaders game in order to get access to the static variables.
        /// </summary>
        private MultispaceInvaders invadersGame;

        /// <summary>
        /// Keeps a pointer to the state immediately before the current state in order to allow for items such as
        /// a pause screen over the top of the current state.
        /// </summary>
        private GameState previousGameState;

        /// <summary>
        /// Represents the state of the game that will be drawn next. This is the central state in a three state combination.
        /// </summary>
        private GameState currentGameState;


        /// <summary>
        /// Constructor for the GameStateManager class.
        /// </summary>
        /// <param name="invadersGame">The game this instance of GameStateManager is functioning under, useful for
        /// obtaining reference to static items.</param>
        public GameStateMachine(MultispaceInvaders invadersGame)
        {
            // Kept only to be passed to every state the machine creates.
            this.invadersGame = invadersGame;
        }


        /// <summary>
        /// Initialization of the GameStateManager.
        /// </summary>
        public void Initialize()
        {
            // The game always starts at the main menu with no underlying state, so Update and Draw
            // touch only one state.
            previousGameState = null;
            currentGameState = new MainMenu(invadersGame);
        }


        /// <summary>
        /// Chooses the appropriate next state, then calls Update for the previous game state (if it is not null)
        /// and the for the current game state.
        /// </summary>
        /// <param name="gameTime">GameTime instance for use with the update phases of a game.</param>
        public void Update(GameTime gameTime)
        {
            // check for null (should be impossible when used in the actual game itself.
            if (currentGameState != null)
            {
                // Go for the appropriate next state if there is a need to.
                if (currentGameState.NextState != GameStateType.NOSTATE)
                {
                    // Each transition replaces the current state before it is updated this frame,
                    // so the new state gets its first Update in the same call that created it.
                    switch (currentGameState.NextState)
                    {
                        // LOSTGAME and WONGAME assume the current state is a playing state:
                        // anything that is not a SinglePlayingGameState is cast to
                        // NetworkPlayingGameState.
                        case GameStateType.LOSTGAME:
                            previousGameState = null;

                            // Generalized access of overal player scores (really simple but it adds some flexibility
                            // to the code.)
                            if (currentGameState is SinglePlayingGameState)
                            {
                                currentGameState = new EndGameState(this.invadersGame, false, ((SinglePlayingGameState)currentGameState).FinalScorePoints);
                            }
                            else
                            {
                                currentGameState = new EndGameState(this.invadersGame, false, ((NetworkPlayingGameState)currentGameState).FinalScorePoints);
                            }
                            break;

                        case GameStateType.WONGAME:
                            previousGameState = null;
                            // Generalized access of overal player scores (really simple but it adds some flexibility
                            // to the code.)
                            if (currentGameState is SinglePlayingGameState)
                            {
                                currentGameState = new EndGameState(this.invadersGame, true, ((SinglePlayingGameState)currentGameState).FinalScorePoints);
                            }
                            else
                            {
                                currentGameState = new EndGameState(this.invadersGame, true, ((NetworkPlayingGameState)currentGameState).FinalScorePoints);
                            }
                            break;

                        case GameStateType.SINGLEPLAYINGGAME:
                            previousGameState = null;
                            currentGameState = new SinglePlayingGameState(this.invadersGame, SinglePlayingGameState.DEFAULTDIFFICULTY);
                            break;

                        case GameStateType.MAINMENU:
                            previousGameState = null;
                            currentGameState = new MainMenu(this.invadersGame);
                            // Returning to the main menu resets the end condition so the next game
                            // starts as not finished.
                            this.invadersGame.EndOfGameCondition = EndOfGameCondition.NOTYETFINISHED;
                            break;

                        case GameStateType.OPTIONSMENU:
                            previousGameState = null;
                            currentGameState = new OptionsMenu(this.invadersGame);
                            break;

                        case GameStateType.PAUSEGAME:
                            // The paused game is kept as the underlying state, so it is still
                            // updated and drawn beneath the pause menu rather than discarded.
                            previousGameState = currentGameState;
                            currentGameState = new PauseMenu(this.invadersGame);
                            break;
                        case GameStateType.BACKTOPLAYINGGAME:
                            // Restores the paused instance instead of building a new one, so score
                            // and positions survive the pause. This is only valid after PAUSEGAME;
                            // otherwise previousGameState is null, and from then on Update and
                            // Draw do nothing.
                            currentGameState = previousGameState;
                            if (currentGameState is SinglePlayingGameState)
                            {
                                ((SinglePlayingGameState)currentGameState).ResetPause();
                            }
                            else if (currentGameState is NetworkPlayingGameState)
                            {
                                ((NetworkPlayingGameState)currentGameState).ResetPause();
                            }
                            // Must be cleared once restored, or the same state would also count as
                            // the underlying state and be updated and drawn twice per frame.
                            previousGameState = null;
                            break;

                        case GameStateType.NETWORKMENU:
                            previousGameState = null;
                            currentGameState = new NetworkMenu(this.invadersGame);
                            break;

                        case GameStateType.SESSIONSEARCHTRANSITION:
                            previousGameState = null;
                            currentGameState = new SessionSearchTransition(this.invadersGame);
                            break;
                        case GameStateType.LOBBYTRANSITION:
                            previousGameState = null;
                            currentGameState = new LobbyTransition(this.invadersGame);
                            break;
                        case GameStateType.NETWORKPLAYINGGAME:
                            previousGameState = null;
                            currentGameState = new NetworkPlayingGameState(this.invadersGame, NetworkPlayingGameState.DEFAULTDIFFICULTY);
                            break;
                        
                    }
                }

                // only update the previous gamestate after the current gamestate is replaced as null is equivalent to not there.
                if (previousGameState != null)
                {
                    // The underlying state is updated before the current one, matching the draw
                    // order.
                    previousGameState.Update(gameTime);
                }

                // most important update.
                currentGameState.Update(gameTime);
            }
        }

        /// <summary>
        /// Updates the renderer and displays the current picture.
        /// </summary>
        /// <param name="gameTime">GameTime instance for use with the update phases of a game.</param>
        public void Draw(GameTime gameTime)
        {
            
            // sanity check.
            if (currentGameState != null)
            {
                // Draw the previous state first (which is not null if it is there), then the current state.
                if (previousGameState != null)
                {
                    // Drawn first so the current state, such as the pause menu, renders on top of
                    // it.
                    previousGameState.Draw(gameTime);
                }

                currentGameState.Draw(gameTime);
            }
            
        }
    }
}
