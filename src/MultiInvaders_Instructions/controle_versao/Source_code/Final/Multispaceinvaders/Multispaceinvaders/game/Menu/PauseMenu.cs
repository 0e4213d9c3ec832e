/*
 * Overlay menu for a paused game. The constructor pauses the background music cue and loads a
 * black texture, which Draw stretches over the whole viewport at partial opacity before the menu
 * is drawn on top. Continue resumes the music and requests BACKTOPLAYINGGAME, Quit stops the music
 * and requests MAINMENU, and the BACK action behaves like Continue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Input;
using GARRINIX.Multispaceinvaders.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Pauses the game and returns to SinglePlayingGameState if continue option is selected
    /// </summary>
    internal class PauseMenu : BaseMenuGameState
    {
        public const string TITLE = "Paused";
        public const string BLACKBACKGROUNDIMAGE = "blackBackg";

        /// <summary>Texture used to darken the game behind the menu</summary>
        private Texture2D blackBackground;

        public PauseMenu(MultispaceInvaders invadersInstance)
            : base(invadersInstance, TITLE)
        {
            InvadersGame.SoundWrapper.PauseMusic();
            sceneBackground = null; // in order to ignore its blank color
            blackBackground = ContentManager.Load<Texture2D>(BLACKBACKGROUNDIMAGE);

            // Initialize the menu.
            MenuItem menuItem;
            menuItem = new MenuItem("Continue");
            menuItem.Activate += new System.EventHandler(Continue);
            this.menu.Items.Add(menuItem);

            menuItem = new MenuItem("Quit To Main Menu");
            menuItem.Activate += new System.EventHandler(Quit);
            this.menu.Items.Add(menuItem);
        }

        private void Continue(object sender, System.EventArgs e)
        {
            InvadersGame.SoundWrapper.ResumeMusic();
            nextState = GameStateType.BACKTOPLAYINGGAME;
        }

        private void Quit(object sender, System.EventArgs e)
        {
            // Stopping the cue here lets the main menu start its own music, since MainMenu calls
            // PlayMusic only when nothing is playing.
            InvadersGame.SoundWrapper.StopMusic();
            nextState = GameStateType.MAINMENU;
        }

        public override void Update(GameTime gameTime)
        {
            // BACK is checked before base.Update, so it resumes the game with the same music
            // handling as choosing Continue.
            if (InputWrapper.checkNewInput(ActionPerformed.BACK))
                Continue(null, null);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Color backColor = Color.White;
            // An alpha of 160 out of 255 leaves the black layer partly transparent, so it dims
            // rather than hides whatever was drawn before it.
            backColor.A = 160;

            //darken down background
            spriteBatch.Begin();
            spriteBatch.Draw(blackBackground,
                new Rectangle(0, 0, GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height), backColor);
            spriteBatch.End();

            // Now draw the rest of the menu
            base.Draw(gameTime);
        }
    }
}
