/*
 * Plays the game's menus through GameHarness: keys are held and released frame by frame, and the
 * outcome is read from public properties or, by reflection, from private fields. Each test builds
 * its own harness in a using block, so the game, its sounds and any network session are released
 * before the next test.
 */
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using GARRINIX.Multispaceinvaders.Core;
using Xunit;

namespace GARRINIX.Multispaceinvaders.Tests
{
    public class MenuJobsTests
    {
        [Fact]
        public void StartOpensTheMainMenuWithItsMusic()
        {
            using (GameHarness h = new GameHarness())
            {
                Assert.IsType<MainMenu>(h.State);
                Assert.Equal(800, h.Game.GraphicsDevice.Viewport.Width);
                Assert.Equal(600, h.Game.GraphicsDevice.Viewport.Height);
                // Choose starts from the selected item and presses Down, so this order is also how
                // many Down presses each later test needs from the top.
                Assert.Equal(new[] { "SINGLE PLAYER MODE", "NETWORK GAME", "OPTIONS", "QUIT" }, h.Menu.Items.Select(item => item.Name));
                Assert.True(h.Game.SoundWrapper.IsPlayingBackgroundMusic);
            }
        }

        [Fact]
        public void ArrowsMoveTheSelectionAndEnterActivatesIt()
        {
            using (GameHarness h = new GameHarness())
            {
                Assert.Equal("SINGLE PLAYER MODE", h.Menu.SelectedItem.Name);
                h.Press(Keys.Down);
                h.Press(Keys.Down);
                // Two Down presses from the first item reach the third, Up goes back one, and the
                // Down before Enter returns to OPTIONS.
                Assert.Equal("OPTIONS", h.Menu.SelectedItem.Name);
                h.Press(Keys.Up);
                Assert.Equal("NETWORK GAME", h.Menu.SelectedItem.Name);
                h.Press(Keys.Down);
                h.Press(Keys.Enter);
                h.Frames(1);
                Assert.IsType<OptionsMenu>(h.State);
            }
        }

        [Fact]
        public void QuitStopsTheMusicAndEndsTheProgram()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Choose("QUIT");
                // Exited is set by the harness's handler on the game's Exiting event.
                Assert.True(h.Exited);
                Assert.False(h.Game.SoundWrapper.IsPlayingBackgroundMusic);
            }
        }

        [Fact]
        public void OptionsSetBothVolumesInStepsWithinBoundsAndGoBack()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Choose("OPTIONS");
                // One Left step lowers the effects volume from 100 to 90: the item's name, the
                // wrapper's percent and the audio category's 0.9 all follow.
                h.Press(Keys.Left);
                Assert.Equal("Sound Effects Volume: 90%", h.Menu.SelectedItem.Name);
                Assert.Equal(90, h.Game.SoundWrapper.SoundVolume);
                Assert.Equal(0.9f, CategoryVolume(h, "SoundFx"), 3);
                // The second Right press finds 100 already reached, so the value stays at 100.
                h.Press(Keys.Right);
                h.Press(Keys.Right);
                Assert.Equal("Sound Effects Volume: 100%", h.Menu.SelectedItem.Name);

                h.Press(Keys.Down);
                // Left is held for 12 frames and the music volume ends at 0%, not below, with the
                // category at 0.
                h.Press(Keys.Left, 12);
                Assert.Equal("Music Volume: 0%", h.Menu.SelectedItem.Name);
                Assert.Equal(0, h.Game.SoundWrapper.MusicVolume);
                Assert.Equal(0f, CategoryVolume(h, "Music"), 3);

                h.Press(Keys.Escape);
                h.Frames(1);
                Assert.IsType<MainMenu>(h.State);
            }
        }

        [Fact]
        public void PauseDarkensTheGameAndResumesOrQuits()
        {
            using (GameHarness h = new GameHarness())
            {
                h.Choose("SINGLE PLAYER MODE");
                // Kept to check that the pause holds this very state and that resuming returns to
                // it.
                GameState game = h.State;
                Assert.IsType<SinglePlayingGameState>(game);

                h.Press(Keys.Escape);
                h.Frames(1);
                Assert.IsType<PauseMenu>(h.State);
                Assert.Same(game, h.PreviousState);
                Cue music = (Cue)GameHarness.Field(h.Game.SoundWrapper, "backgroundMusic");
                Assert.True(music.IsPaused);

                h.Press(Keys.Escape);
                h.Frames(1);
                Assert.Same(game, h.State);
                Assert.False(music.IsPaused);

                h.Press(Keys.Escape);
                h.Frames(1);
                h.Choose("Quit To Main Menu");
                Assert.IsType<MainMenu>(h.State);
            }
        }

        /// <summary>
        /// Reads the first entry of the private _volume array of the named category on the
        /// wrapper's engine.
        /// </summary>
        private static float CategoryVolume(GameHarness h, string category)
        {
            AudioCategory audioCategory = ((AudioEngine)GameHarness.Field(h.Game.SoundWrapper, "engine")).GetCategory(category);
            return ((float[])GameHarness.Field(audioCategory, "_volume"))[0];
        }
    }
}
