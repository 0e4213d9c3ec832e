/*
 * Shows the network game menu, whose entries let the player create a session, search for sessions
 * or go back to the main menu. The constructor checks the signed-in users, picks a background and
 * adds the entries. Each entry's Activate handler only sets nextState, so nothing here switches
 * scenes itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Graphics;
using GARRINIX.Multispaceinvaders.Input;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Network game menu: creates a session or searches for one.
    /// </summary>
    internal class NetworkMenu : BaseMenuGameState
    {
        public const string TITLE = "Network Game";
        public const int NUMOFBACKGROUNDS = 2;

        public NetworkMenu(MultispaceInvaders invadersInstance)
            : base(invadersInstance, TITLE)
        {
            // sessions need a signed-in gamer
            InvadersGame.CheckSignedInUsers();

            Random rand = new Random();
            // Next(2) returns 0 or 1, giving "menu_back0" or "menu_back1".
            string backgroundPic = "menu_back" + rand.Next(NUMOFBACKGROUNDS);
            sceneBackground = new Background(ContentManager.Load<Texture2D>(backgroundPic), GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);

            MenuItem menuItem = new MenuItem("Create Session");
            menuItem.Activate += CreateSession;
            menu.Items.Add(menuItem);

            menuItem = new MenuItem("Search Sessions");
            menuItem.Activate += SearchSessions;
            menu.Items.Add(menuItem);

            // The blank disabled entry is a spacer; Menu.Select skips disabled entries, so it can
            // never be selected.
            menuItem = new MenuItem("");
            menuItem.IsDisabled = true;
            menu.Items.Add(menuItem);

            menuItem = new MenuItem("Back To Main menu");
            menuItem.Activate += BackToMainMenu;
            menu.Items.Add(menuItem);
        }

        private void CreateSession(object sender, EventArgs e)
        {
            // The state only changes when the session is created; on false the player stays on
            // this menu.
            if (InvadersGame.CreateNetworkSession())
                nextState = GameStateType.LOBBYTRANSITION;
        }

        private void SearchSessions(object sender, EventArgs e)
        {
            nextState = GameStateType.SESSIONSEARCHTRANSITION;
        }

        private void BackToMainMenu(object sender, EventArgs e)
        {
            nextState = GameStateType.MAINMENU;
        }

        public override void Update(GameTime gameTime)
        {
            // The back button does the same as the last entry.
            if (InputWrapper.checkNewInput(ActionPerformed.BACK))
                BackToMainMenu(null, null);
            base.Update(gameTime);
        }
    }
}
