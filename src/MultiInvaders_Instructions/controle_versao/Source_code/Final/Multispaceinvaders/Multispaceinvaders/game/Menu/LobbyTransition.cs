using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Graphics;
using GARRINIX.Multispaceinvaders.Input;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Represents the pre-game lobby. This allows us to wait for our network
    /// opponents to get ready, and for the host to start the game.
    /// </summary>
    internal class LobbyTransition : GameState
    {
        #region CONSTANTS

        public const string TITLE = "Lobby";

        #endregion //CONSTANTS

        #region ATTRIBUTES

        /// <summary>Font used to write the title of the game</summary>
        private SpriteFont gameStringFont;
        /// <summary>Font associated to this menu</summary>
        private SpriteFont spriteFont;
        /// <summary>Small Quartz MS font</summary>
        private SpriteFont smallFont;

        #endregion //ATTRIBUTES

        public LobbyTransition(MultispaceInvaders invadersGame)
            : base(invadersGame)
        {
            gameStringFont = ContentManager.Load<SpriteFont>("large Quartz MS");
            spriteFont = ContentManager.Load<SpriteFont>("Quartz MS");
            smallFont = ContentManager.Load<SpriteFont>("small Quartz MS");
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // User pressed SELECT, as the host we are allowed to start the game
            if (InputWrapper.checkNewInput(ActionPerformed.SELECT))
            {
                // This call alone does not change state. The switch to the playing state happens
                // only when NetworkGameStarted is seen in the branch below, on a later frame with
                // no key press.
                InvadersGame.ReadyToStartNetworkSession();
            }
            else if (InputWrapper.checkNewInput(ActionPerformed.BACK))
            {
                nextState = GameStateType.NETWORKMENU;
            }
            else  // no key presses, so check to see if we got a "kick to playing game" message
            {
                // This runs only on frames where neither SELECT nor BACK was newly pressed.
                InvadersGame.CheckEveryBodyIsReady();
                if (InvadersGame.NetworkGameStarted)
                {
                    // The music is stopped before leaving, since the lobby does not hand it on.
                    InvadersGame.SoundWrapper.StopMusic();
                    nextState = GameStateType.NETWORKPLAYINGGAME;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            // determine the center of the screen
            Vector2 center = new Vector2(GraphicsDev.Viewport.Width / 2,
                GraphicsDev.Viewport.Height / 2);

            // determine our "and you are..." description
            string statusText = InvadersGame.IsNetworkReady ? "Ready" : "Not Ready";

            // The prompts name the gamepad button when a pad is connected and the keyboard key
            // otherwise.
            string backText = InputWrapper.IsPadConnected ?
                "Or press " + InputWrapper.GetButtonFor(ActionPerformed.BACK) + " to go back to Network Menu"
                : "Or press " + InputWrapper.GetKeyFor(ActionPerformed.BACK) + " to go back to Network Menu";
            string loadingText = InputWrapper.IsPadConnected ?
                "Press " + InputWrapper.GetButtonFor(ActionPerformed.SELECT) + " to start the game"
                : "Press " + InputWrapper.GetKeyFor(ActionPerformed.SELECT) + " to start the game";

            // center the title
            Vector2 titlePos = gameStringFont.MeasureString(TITLE) / 2;
            // The offset is subtracted from the centre, so adding 200 draws the title 200 px above
            // centre.
            titlePos.Y = titlePos.Y + 200;

            Vector2 loadingTextPos = smallFont.MeasureString(loadingText) / 2;
            // Y is lowered by another 80 further down, so the final offset is -160 and the text
            // sits 160 px below centre.
            loadingTextPos.Y = -80;

            Vector2 backTextPos = smallFont.MeasureString(backText) / 2;
            // A negative offset moves the text below centre: 200 px here, under the loading text.
            // Half the width keeps it horizontally centred.
            backTextPos.Y = -200;

            // center our status text too
            Vector2 statusTextPos = spriteFont.MeasureString(statusText) / 2;
            // Ends up 50 px above centre, between the title and the prompts.
            statusTextPos.Y = statusTextPos.Y + 50;
            loadingTextPos.Y = loadingTextPos.Y - 80;

            // begin drawing
            spriteBatch.Begin();

            // draw our title
            spriteBatch.DrawString(gameStringFont, TITLE,
                center - titlePos, Color.OrangeRed);

            // and our status text
            spriteBatch.DrawString(spriteFont, statusText,
                center - statusTextPos, (InvadersGame.IsNetworkReady ? Color.YellowGreen : Color.Red));

            spriteBatch.DrawString(smallFont, loadingText,
            center - loadingTextPos, Color.White);

            spriteBatch.DrawString(smallFont, backText,
            center - backTextPos, Color.White);

            // done!
            spriteBatch.End();
        }
    }
}
