using System.Timers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using GARRINIX.Multispaceinvaders.Input;
using GARRINIX.Multispaceinvaders.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// For all menus related to actions involving an user choice of some sort.
    /// </summary>
    abstract class BaseMenuGameState : GameState
    {
        #region Constants

        public const string MENUSELECTIONAUDIOCUE = "select";

        public const string MENUSCROLLAUDIOCUE = "scroll";

        #endregion

        #region Type Specific Fields

        /// <summary>
        /// Runtime instance of the menu the user is to interface with.
        /// </summary>
        protected Menu menu;

        #endregion

        private SpriteFont font;

        private SpriteFont selectFont;

        private SpriteFont titleFont;

        private string title;

        /// <summary>
        /// Constructor for all classes deriving from BaseMenuGameState.
        /// </summary>
        /// <param name="invadersGame">The entry point instance.</param>
        /// <param name="title">The title shown on top of the menu.</param>
        public BaseMenuGameState(MultispaceInvaders invadersGame, string title)
            : base(invadersGame)
        {
            menu = new Menu();

            #region Load default fonts

            font = ContentManager.Load<SpriteFont>("Quartz MS");
            titleFont = ContentManager.Load<SpriteFont>("huge Quartz MS");
            selectFont = ContentManager.Load<SpriteFont>("bigger Quartz MS");

            #endregion

            this.title = title;
        }

        #region Updaters

        /// <summary>
        /// Update for BaseMenuGameState derived instances.
        /// </summary>
        /// <param name="gameTime">The time of the local update.</param>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (InputWrapper.checkNewInput(ActionPerformed.SELECT))
            {
                if (menu.SelectedItem != null)
                {
                    InvadersGame.SoundWrapper.PlayCue(MENUSELECTIONAUDIOCUE);
                    menu.SelectedItem.DoActivate();
                }
            }
            if (InputWrapper.checkNewInput(ActionPerformed.LEFT))
            {
                if (menu.SelectedItem != null)
                    menu.SelectedItem.SelectLeftOption();
            }
            if (InputWrapper.checkNewInput(ActionPerformed.RIGHT))
            {
                if (menu.SelectedItem != null)
                    menu.SelectedItem.SelectRightOption();
            }
            if (InputWrapper.checkNewInput(ActionPerformed.UP))
            {
                InvadersGame.SoundWrapper.PlayCue(MENUSCROLLAUDIOCUE);
                menu.SelectPrevious();
            }
            if (InputWrapper.checkNewInput(ActionPerformed.DOWN))
            {
                InvadersGame.SoundWrapper.PlayCue(MENUSCROLLAUDIOCUE);
                menu.SelectNext();
            }
        }

        #endregion

        #region Drawers

        /// <summary>
        /// Drawing method for BaseMenuGameState instances.
        /// </summary>
        /// <param name="gameTime">The drawing time.</param>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Title drawing
            spriteBatch.Begin();
            Vector2 position = new Vector2(GraphicsDev.Viewport.Width / 2, 100);
            position -= titleFont.MeasureString(title) * 0.5f;
            spriteBatch.DrawString(titleFont, title, position, Color.OrangeRed);
            spriteBatch.End();
            
            // Entry drawing
            menu.Draw(spriteBatch, font, selectFont);
        }

        #endregion
    }
}
