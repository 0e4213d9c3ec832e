using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Input;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Screen shown after a game ends, with the outcome and scores; pressing SELECT returns to the
    /// main menu.
    /// </summary>
    class EndGameState : GameState
    {
         /// <summary>
        /// Keeps a pointer to the winning end game string.
        /// </summary>
        public const string WONGAMESTRING = "Oustanding victory!!";


        /// <summary>
        /// Keeps a pointer to the losing end game string
        /// </summary>
        public const string LOSTGAMESTRING = "The Earth is doomed...";

        /// <summary>
        /// Keeps a copy of the most important font for this state.
        /// </summary>
        private SpriteFont gameStringFont;

        /// <summary>
        /// Keeps a copy of the sprite font for this state.
        /// </summary>
        private SpriteFont spriteFont;

        /// <summary>
        /// Keeps a copy of a small font for smaller strings.
        /// </summary>
        private SpriteFont smallFont;

        /// <summary>
        /// Stores whether or not the game is in victory state (bool).
        /// </summary>
        private bool wonGame;

        /// <summary>
        /// Represents the final score lines for the game.
        /// </summary>
        private String[] finalScores;


        /// <summary>
        /// Constructor for the End Game state class for a single player game.
        /// </summary>
        /// <param name="invadersGame">An instance of the overall game (for
        /// the base class).</param>
        /// <param name="win">Whether or not the player won the game.</param>
        /// <param name="score">The score held by the player.</param>
        public EndGameState(MultispaceInvaders invadersGame, 
            bool win, int score)
            : base(invadersGame)
        {
            this.wonGame = win;
            // Single-player mode shows one score line; no bonus is added here.
            this.finalScores = new String[] { "Final score: " + score };

            // Grab a copy of the needed fonts for the end of game states.
            this.gameStringFont = ContentManager.Load<SpriteFont>("large Quartz MS");
            this.spriteFont = ContentManager.Load<SpriteFont>("Quartz MS");
            this.smallFont = ContentManager.Load<SpriteFont>("small Quartz MS");
        }


        /// <summary>
        /// Network constructor: scores are keyed by player index, and the displayed lines are built
        /// by GetScores.
        /// </summary>
        public EndGameState(MultispaceInvaders invadersGame,
            bool win, Dictionary<byte, int> finalScoresPerIndex)
            : base(invadersGame)
        {
            this.wonGame = win;
            GetScores(finalScoresPerIndex, win);

            // Grab a copy of the needed fonts for the end of game states.
            this.gameStringFont = ContentManager.Load<SpriteFont>("large Quartz MS");
            this.spriteFont = ContentManager.Load<SpriteFont>("Quartz MS");
            this.smallFont = ContentManager.Load<SpriteFont>("small Quartz MS");
        }

        /// <summary>
        /// Implements the update method for the end game state class.
        /// </summary>
        /// <param name="gameTime">Game Time value for use with the update
        /// phases of a game.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // See if one needs to go back to the mainmenu.
            if (InputWrapper.checkNewInput(ActionPerformed.SELECT))
            {
                // The state machine reads this on its next Update and replaces this screen with a
                // new main menu.
                nextState = GameStateType.MAINMENU;
            }
        }
        

        /// <summary>
        /// Overridable publicly accessible method for data back to the display.
        /// </summary>
        /// <param name="gameTime">Game Time value for use with the update
        /// phases of a game.</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // get an appropriate vector2 for drawing the game switch string.
            Vector2 pos = new Vector2(this.GraphicsDev.Viewport.Width / 2,
                this.GraphicsDev.Viewport.Height / 2);

            // choose the strings to display.
            String endGameString = wonGame ? WONGAMESTRING : LOSTGAMESTRING;
            String goBackString = InputWrapper.IsPadConnected ?
                "Press " + InputWrapper.GetButtonFor(ActionPerformed.SELECT) +
                " to go back to the Main screen" :
                "Press " + InputWrapper.GetKeyFor(ActionPerformed.SELECT) +
                " to go back to the Main screen";
            // Subtracting half the measured size centres the text on pos. Adding 200 to the Y
            // offset lifts it 200 px. For example, on a 1280x720 viewport pos is (640,360), and a
            // 400x60 string gets the offset (200,230), so it is drawn at (440,130).
            Vector2 endGameTextOffset = gameStringFont.MeasureString(endGameString) / 2;  // Allows string to be in center of screen
            endGameTextOffset.Y += 200;
            Vector2 goBackTextOffset = smallFont.MeasureString(goBackString) / 2;
            // Lowering the offset by 80 moves the prompt 80 px below centre.
            goBackTextOffset.Y -= 80;

            spriteBatch.Begin();

            // Draw both of the strings (otherwise it becomes rather boring to exit).
            spriteBatch.DrawString(gameStringFont, endGameString, pos - endGameTextOffset,
                wonGame ? Color.Yellow : Color.Red);

            // gets open position for the scores to reside.
            for (int i = 0; i < finalScores.Length; i++)
            {
                Vector2 scoreTextOffset = spriteFont.MeasureString(finalScores[i]) / 2;
                scoreTextOffset.Y += (50 - 35 * i);

                // The first line gets a distinct colour, so the local score stands out in network
                // games.
                spriteBatch.DrawString(spriteFont, finalScores[i], pos - scoreTextOffset
                    , i == 0 ? Color.YellowGreen : Color.MediumSpringGreen);
            }

            spriteBatch.DrawString(smallFont, goBackString, pos - goBackTextOffset,
                Color.White);


            spriteBatch.End();
        }


        /// <summary>
        /// Extracts the final high scores for the end game screen.
        /// </summary>
        /// <param name="finalScoresByIndex">The scores per player index.</param>
        /// <param name="bonus">The bonus that was to be given to the local
        /// player by means of beating the game.</param>
        private void GetScores(Dictionary<byte, int> finalScoresByIndex, bool bonus)
        {
            // Because the best score starts at 0, negative scores never count as best, and players
            // scoring exactly 0 are listed as tied.
            int maxScore = 0;
            byte maxIndex = 0;
            int localScore = 0;
            string maxNames = "";

            // find the best score (with all players holding it) and the local score.
            foreach (byte i in finalScoresByIndex.Keys)
            {
                // A strictly higher score replaces the name list, while an equal one appends to
                // it. Names appear in the dictionary's key order, e.g. scores {0:300, 1:500,
                // 2:500} list players 1 and 2.
                if (finalScoresByIndex[i] > maxScore)
                {
                    maxScore = finalScoresByIndex[i];
                    maxIndex = i;
                    maxNames = InvadersGame.GetNetworkGamerTag(maxIndex);
                }
                else if (finalScoresByIndex[i] == maxScore)
                {
                    maxIndex = i;
                    maxNames += (maxNames == "" ? "" : ", ") + InvadersGame.GetNetworkGamerTag(maxIndex);
                }

                // If the local index has no entry, the local score stays 0.
                if (i == InvadersGame.NetworkLocalGamerIndex)
                {
                    localScore = finalScoresByIndex[i];
                }
            }

            // One line for the local score and one for the best score.
            this.finalScores = new string[] {
                "Local score: " + (localScore + (bonus ? NetworkPlayingGameState.VICTORYBONUSSCORE : 0)) +
                " (" + InvadersGame.GetNetworkGamerTag(InvadersGame.NetworkLocalGamerIndex) + ")",
                "Best score: " + (maxScore + (bonus ? NetworkPlayingGameState.VICTORYBONUSSCORE : 0)) + " (" +
                maxNames + ")" };
        }
    }
}
