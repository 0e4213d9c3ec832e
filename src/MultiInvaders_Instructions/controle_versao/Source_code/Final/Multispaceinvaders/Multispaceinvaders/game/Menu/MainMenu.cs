/*
 * Builds the title menu. The constructor starts the menu music cue unless background music is
 * already playing, loads one of NUMOFBACKGROUNDS background images at random, and adds four items,
 * each wired through its Activate event to a handler here. Each handler either records the
 * requested state in nextState or stops the music and exits the game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using GARRINIX.Multispaceinvaders.Audio;
using GARRINIX.Multispaceinvaders.Input;
using GARRINIX.Multispaceinvaders.Graphics;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Main menu instance
    /// </summary>
    internal class MainMenu : BaseMenuGameState
    {
        public const string TITLE = "MULTInvaderS";
        public const int NUMOFBACKGROUNDS = 2;
        public const string MENUBACKGROUNDMUSICCUE = "menuBackgrMusic";

        public MainMenu(MultispaceInvaders invadersInstance)
            : base(invadersInstance, TITLE)
        {
            // Skipping PlayMusic while a cue is playing keeps the music continuous across menus;
            // otherwise PlayMusic would fetch and start a second cue and overwrite the reference
            // to the first.
            if (!InvadersGame.SoundWrapper.IsPlayingBackgroundMusic)
                InvadersGame.SoundWrapper.PlayMusic(MENUBACKGROUNDMUSICCUE);

            Random rand = new Random();
            // rand.Next(2) yields 0 or 1, so the texture asset is menu_back0 or menu_back1.
            string backgroundPic = "menu_back" + rand.Next(NUMOFBACKGROUNDS);
            sceneBackground = new Background(ContentManager.Load<Texture2D>(backgroundPic), GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);


            MenuItem mode = new MenuItem("SINGLE PLAYER MODE");
            mode.Activate += new EventHandler(StartSinglePlayer);
            menu.Items.Add(mode);

            // Create our menu entries.
            MenuItem networkGame = new MenuItem("NETWORK GAME");
            networkGame.Activate += new EventHandler(StartNetworkGame);
            menu.Items.Add(networkGame);

            MenuItem options = new MenuItem("OPTIONS");
            options.Activate += new EventHandler(ActivateOptions);
            menu.Items.Add(options);

            MenuItem exit = new MenuItem("QUIT");
            exit.Activate += new EventHandler(Exit);
            menu.Items.Add(exit);
        }

        public void StartSinglePlayer(object sender, EventArgs args)
        {
            // Music is stopped only here and in Exit, because SinglePlayingGameState starts its
            // own cue; the network and options choices leave the menu music running.
            nextState = GameStateType.SINGLEPLAYINGGAME;
            InvadersGame.SoundWrapper.StopMusic();
        }

        public void StartNetworkGame(object sender, EventArgs args)
        {
            nextState = GameStateType.NETWORKMENU;
        }

        public void ActivateOptions(object sender, EventArgs args)
        {
            nextState = GameStateType.OPTIONSMENU;
        }

        public void Exit(object sender, EventArgs args)
        {
            InvadersGame.SoundWrapper.StopMusic();
            InvadersGame.Exit();
        }
    }    
}
