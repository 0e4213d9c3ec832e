/*
 * Builds an options screen on top of the shared menu state: a randomly chosen background, two
 * volume sliders, a fullscreen toggle, a disabled blank spacer and a return entry. Both volumes
 * start from the sound wrapper's current settings and move in steps of 10, clamped to 0..100. Each
 * step rewrites the item label and passes the value back to the sound wrapper as a 0..1 fraction.
 * Leaving the screen only sets nextState, either from the return entry or from the back input,
 * which Update checks before the base class handles menu navigation.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using GARRINIX.Multispaceinvaders.Graphics;
using GARRINIX.Multispaceinvaders.Input;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Menu delle opzioni utente ai fini dell'istanziabilità di un oggetto di classe OptionsMenu.
    /// </summary>
    class OptionsMenu : BaseMenuGameState
    {
        #region Constants

        public const string TITLE = "Options";
        public const int NUMOFBACKGROUNDS = 2;

        #endregion

        #region Type Specific Options

        private int soundVol;
        private int musicVol;

        #endregion

        #region Menu

        private MenuItem soundVolItem;

        private MenuItem musicVolItem;

        #endregion

        public OptionsMenu(MultispaceInvaders invadersInstance)
            : base(invadersInstance, TITLE)
        {
            // A new Random is created on each construction, so the background can differ every
            // time the options screen is opened.
            Random rand = new Random();
            int selectBack = rand.Next(NUMOFBACKGROUNDS);
            // Local copies of the volumes, in percent, are what the sliders step; the sound
            // wrapper is only written through the setters below.
            soundVol = InvadersGame.SoundWrapper.SoundVolume;
            musicVol = InvadersGame.SoundWrapper.MusicVolume;

            #region Setting of background image


            // rand.Next(NUMOFBACKGROUNDS) returns 0 or 1, so the asset name is "menu_back0" or
            // "menu_back1"; raising NUMOFBACKGROUNDS needs matching content names.
            string sheetName = "menu_back" + selectBack;

            sceneBackground = new Background(ContentManager.Load<Texture2D>(sheetName), GraphicsDev.Viewport.Width, GraphicsDev.Viewport.Height);

            #endregion

            #region Setting up menu structure

            soundVolItem = new MenuItem(string.Format("Sound Effects Volume: {0}%", soundVol));
            // Left and right presses on this item reach these handlers through SelectLeftOption
            // and SelectRightOption in the base Update.
            soundVolItem.LeftOption += SoundVolLeftOption;
            soundVolItem.RightOption += SoundVolRightOption;
            menu.Items.Add(soundVolItem);

            musicVolItem = new MenuItem(string.Format("Music Volume: {0}%", musicVol));
            musicVolItem.LeftOption += MusicVolLeftOption;
            musicVolItem.RightOption += MusicVolRightOption;
            menu.Items.Add(musicVolItem);

            MenuItem menuItem = new MenuItem("Switch Fullscreen ON/OFF");
            menuItem.Activate += ToggleFullScreen;
            menu.Items.Add(menuItem);

            // The empty item is disabled so it acts as a visual gap between the settings and the
            // return entry.
            menuItem = new MenuItem("");
            menuItem.IsDisabled = true;
            menu.Items.Add(menuItem);
            menuItem = new MenuItem("Back To Main menu");

            menuItem.Activate += BackToMainMenu;
            menu.Items.Add(menuItem);

            #endregion
        }

        #region Sound Effect options

        /// <summary>
        /// Riduzione del volume degli effetti sonori di 10 punti, verso l'estremo sinistro.
        /// </summary>
        private void SoundVolLeftOption(Object sender, System.EventArgs e)
        {
            // Clamped at 0: from 5 the result is max(-5, 0) = 0, and from 40 it is 30.
            soundVol = Math.Max(soundVol - 10, 0);
            soundVolItem.Name = string.Format("Sound Effects Volume: {0}%", soundVol);
            // Dividing by 100.00f keeps the result fractional, so 30 becomes 0.3f; integer
            // division would send 0 for every value below 100.
            InvadersGame.SoundWrapper.SetSoundFXVolume(soundVol/100.00f);
        }

        /// <summary>
        /// Spostamento dello slider SFX (sound effects) di 10 punti più verso l'estremo destro.
        /// </summary>
        private void SoundVolRightOption(Object sender, System.EventArgs e)
        {
            // Clamped at 100: from 95 the result is min(105, 100) = 100.
            soundVol = Math.Min(soundVol + 10, 100);
            soundVolItem.Name = string.Format("Sound Effects Volume: {0}%", soundVol);
            InvadersGame.SoundWrapper.SetSoundFXVolume(soundVol/100.00f);
        }

        #endregion

        #region Music volume and fullscreen management

        private void MusicVolLeftOption(Object sender, System.EventArgs e)
        {
            musicVol = Math.Max(musicVol - 10, 0);
            musicVolItem.Name = string.Format("Music Volume: {0}%", musicVol);
            InvadersGame.SoundWrapper.SetMusicVolume(musicVol/100.00f);
        }

        private void MusicVolRightOption(Object sender, System.EventArgs e)
        {
            musicVol = Math.Min(musicVol + 10, 100);
            musicVolItem.Name = string.Format("Music Volume: {0}%", musicVol);
            InvadersGame.SoundWrapper.SetMusicVolume(musicVol/100.00f);
        }

        private void ToggleFullScreen(object sender, EventArgs e)
        {
            GraphicsManager.ToggleFullScreen();
        }

        #endregion

        #region Routing between scenes

        /// <summary>
        /// Back to the main menu.
        /// </summary>
        private void BackToMainMenu(Object sender, System.EventArgs e)
        {
            // Only records the requested target state; the menu keeps running for the rest of this
            // frame.
            nextState = GameStateType.MAINMENU;
        }

        #endregion

        #region Update manager

        /// <summary>
        /// Menu options manager update for this game state.
        /// </summary>
        /// <param name="gameTime">The update time tick.</param>
        public override void Update(GameTime gameTime)
        {
            // The back input is checked before base.Update, so menu input from the same frame is
            // still handled after the exit request.
            if (InputWrapper.checkNewInput(ActionPerformed.BACK))
                this.BackToMainMenu(null, null);
            base.Update(gameTime);
        }

        #endregion
    }
}
