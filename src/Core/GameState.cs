using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using GARRINIX.Multispaceinvaders.Input;
using GARRINIX.Multispaceinvaders.Audio;
using GARRINIX.Multispaceinvaders.Graphics;

namespace GARRINIX.Multispaceinvaders.Core {
    /// <summary>
    /// Abstract Base Class for all Game States as partially defined in the design document.
    /// Note that it does not allow for hot swapping.
    /// </summary>
    public abstract class GameState {

        protected MultispaceInvaders InvadersGame {
            get {
                return invadersGameInstance;
            }
        }

        public GameStateType NextState {
            get {
                return nextState;
            }
        }

        public ContentManager ContentManager {
            get {
                return contentManager;
            }
        }

        public GraphicsDeviceManager GraphicsManager {
            get {
                return graphicsManager;
            }
        }

        public GraphicsDevice GraphicsDev {
            get {
                return graphicsManager.GraphicsDevice;
            }
        }

        protected InputWrapper InputWrapper {
            get {
                return inputWrapper;
            }
        }

        protected Background sceneBackground;

        // accessed by some state subclasses
        protected SpriteBatch spriteBatch;

        /// <summary>
        /// Constructor, initializes game state ready for use an ordinary game state.
        /// </summary>
        /// <param name="invadersGame"></param>
        public GameState(MultispaceInvaders invadersGame) {

            nextState = GameStateType.NOSTATE;

            // null for now to keep things safe
            sceneBackground = null;

            invadersGameInstance = invadersGame;
            
            // for textures and other assets
            contentManager =
                invadersGame.Services.GetService(typeof(ContentManager))
                    as ContentManager;
            
            // for graphics
            graphicsManager =
                invadersGame.Services.GetService(typeof(IGraphicsDeviceService))
                    as GraphicsDeviceManager;

            // allow polling of user input
            inputWrapper = new InputWrapper();

            // for rendering
            spriteBatch = new SpriteBatch(GraphicsDev);
        }

        /// <summary>
        /// Draws sprites to screen, does not draw any background unless requested.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Draw(GameTime gameTime) {
            if (sceneBackground != null) {
                sceneBackground.Draw(spriteBatch); // default is no background
            }
        }

        /// <summary>
        /// Updates all game state information involved in drawing the next frame,
        /// including the input wrapper and the sound wrapper.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime) {
            inputWrapper.Update();
            if (invadersGameInstance.SoundWrapper != null) {
                invadersGameInstance.SoundWrapper.Update();
            }
        }

        private MultispaceInvaders invadersGameInstance;
        private ContentManager contentManager;
        private GraphicsDeviceManager graphicsManager;

        protected GameStateType nextState;

        private InputWrapper inputWrapper;
    }
}
