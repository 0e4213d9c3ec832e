using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GARRINIX.Multispaceinvaders.Input
{
    /// <summary>
    /// Holds the button and key mapped to a single action.
    /// </summary>
    internal struct InputItem
    {
        /// <summary>
        /// The button associated with the specific action (will be set to
        /// B for the fire action).</summary>
        public Buttons Button;

        /// <summary>
        /// The key associated with the specific action.  This allows for the
        /// change in direction.</summary>
        public Keys Key;
    }


    /// <summary>
    /// Defines the value of the action for generalization when using code with 
    /// a line like if(inputWrapper.checkNewInput(ActionPerformed.SELECT)).
    /// </summary>
    public enum ActionPerformed
    {
        /// <summary>
        /// Select an kind of menu item.
        /// </summary>
        SELECT, 

        /// <summary>
        /// Used to demonstrate a step in the Y-axis as part of an invader craft move.
        /// </summary>
        UP, 

        /// <summary>
        /// Used to demonstrate a step in the Y-axis as part of an invader craft move.
        /// </summary>
        DOWN, 

        /// <summary>
        /// Used to demonstrate a step in the X-axis as part of an invader craft move.
        /// </summary>
        RIGHT, 

        /// <summary>
        /// Used to demonstrate a step in the X-axis as part of an invader craft move.
        /// </summary>
        LEFT,

        /// <summary>
        /// Used to show a shot fired from the invader craft; encasing code for changing
        /// the fire button for the XBox game controller.
        /// </summary>
        FIRE, 

        /// <summary>
        /// Moves backward one step in the user interface screens.
        /// </summary>
        BACK,

        /// <summary>
        /// Pauses the game.
        /// </summary>
        PAUSE
    }


    /// <summary>
    /// Holds methods capable of finding out the state of the
    /// user input devices.  These can be keyboard or gamepad
    /// based depending upon the status of the connected game
    /// controller at app runtime.
    /// </summary>
    /// <remarks>One can skip reading the keyboard if a game
    /// controller is connected (and check it each update phase to
    /// be sure).  This allows for the XBox 360 wired/wireless 
    /// controllers and many other brands of gamepads to be used 
    /// with the game.</remarks>
    public class InputWrapper
    {
        /// <summary>
        /// Allows each movement action for the invader craft to go a reasonably distant value
        /// when travelling on the screen.
        /// </summary>
        const float OFFSETXMOVEMENT = 2.0f;

        /// <summary>
        /// Keeps a copy of the last game pad state.
        /// </summary>
        private GamePadState gamePadState;
        /// <summary>
        /// Keeps a copy of the last keyboard state.
        /// </summary>
        private KeyboardState keyboardState;
        /// <summary>
        /// Keeps a copy of the last last game pad state.
        /// </summary>
        private GamePadState previousGamePadState;
        /// <summary>
        /// Keeps a copy of the last last keyboard state.
        /// </summary>
        private KeyboardState previousKeyboardState;

        /// <summary>
        /// Provides a lookup table to relation ActionPerformed, 
        /// and key or button to ascertain if the action is
        /// attempting to be performed by the player.
        /// </summary>
        private static Dictionary<ActionPerformed, InputItem> actionMapping;

        /// <summary>
        /// Only allows readonly access to whether the gamepad
        /// was connected at the last update.</summary>
        public bool IsPadConnected
        {
            // Reflects the snapshot taken at the last Update, not the live pad.
            get { return gamePadState.IsConnected; }
        }        


        /// <summary>
        /// Constructor for the secondary version of the InputWrapper Manager.  Provides
        /// basic initialization for gamestate.
        /// </summary>
        public InputWrapper()
        {
            // Previous snapshots start equal to the current ones, so a key held at construction is
            // not reported as a new press before or on the first Update.
            gamePadState = GamePad.GetState(PlayerIndex.One);
            previousGamePadState = gamePadState;
            keyboardState = Keyboard.GetState();
            previousKeyboardState = keyboardState;
            // The map is static and shared, so every new instance rebuilds the same table.
            setupLookupActionMapping();
        }


        /// <summary>
        /// Provides a small static method for connecting actions and keys/input buttons to one another.
        /// It associates the fire action with the Keys.Space and Buttons.B values and associates the directions
        /// with the arrow keys and the directional pad.
        /// </summary>
        private static void setupLookupActionMapping()
        {
            actionMapping = new Dictionary<ActionPerformed, InputItem>();
            // Relies on the actions being declared contiguously from SELECT to PAUSE. An action
            // added after PAUSE would never be mapped, and looking it up would throw
            // KeyNotFoundException.
            for (ActionPerformed action = ActionPerformed.SELECT; action <= ActionPerformed.PAUSE; action++)
            {
                InputItem item = new InputItem();
                switch (action)
                {
                    case ActionPerformed.SELECT:
                        item.Button = Buttons.A;
                        item.Key = Keys.Enter;
                        break;
                    case ActionPerformed.UP:
                        item.Button = Buttons.DPadUp;
                        item.Key = Keys.Up;
                        break;
                    case ActionPerformed.DOWN:
                        item.Button = Buttons.DPadDown;
                        item.Key = Keys.Down;
                        break;
                    case ActionPerformed.LEFT:
                        item.Button = Buttons.DPadLeft;
                        item.Key = Keys.Left;
                        break;
                    case ActionPerformed.RIGHT:
                        item.Button = Buttons.DPadRight;
                        item.Key = Keys.Right;
                        break;
                    case ActionPerformed.FIRE:
                        item.Button = Buttons.B;
                        item.Key = Keys.Space;
                        break;
                    case ActionPerformed.BACK:
                        // BACK and PAUSE both use Escape on the keyboard, so one press satisfies
                        // either check in the same frame.
                        item.Button = Buttons.Back;
                        item.Key = Keys.Escape;
                        break;
                    case ActionPerformed.PAUSE:
                        item.Button = Buttons.Start;
                        item.Key = Keys.Escape;
                        break;
                }
                actionMapping.Add(action, item);
            }
        }

        /// <summary>
        /// Must run exactly once per frame before any checkNewInput call. A second call in one
        /// frame makes previous equal current and hides every new press.
        /// </summary>
        public void Update()
        {
            previousGamePadState = gamePadState;
            previousKeyboardState = keyboardState;

            // reinitializes the current state variable by taking snapshots of
            // the status of the keys and buttons again (each update).
            gamePadState = GamePad.GetState(PlayerIndex.One);
            keyboardState = Keyboard.GetState();
        }


        /// <summary>
        /// Compares the current state to the previous state of the local variable and
        /// comments upon whether or not the specified button is a new press since the
        /// last update phase to that of the game if and only if the human user is holding
        /// the game controller (not choosing menu items via the keyboard).
        /// </summary>
        /// <remarks>Alternatively uses the keys method to verify if a movement of the
        /// invader craft or selection of a menu item is a new depression of one of the
        /// permitted keyboard keys.  Fire, left and right only need to be held down.</remarks>
        /// <param name="action">The action that the user performed.</param>
        /// <returns>Should be true if the new action is a new press, false otherwise.</returns>
        public bool checkNewInput(ActionPerformed action)
        {
            // Fire and horizontal movement report the held state, so they repeat every frame while
            // held. All other actions report only the frame of the press.
            if (action == ActionPerformed.FIRE || action == ActionPerformed.LEFT || action == ActionPerformed.RIGHT)
            {
                // A connected pad takes over completely, and keyboard input is ignored while it
                // stays connected.
                if (gamePadState.IsConnected)
                {
                    return gamePadState.IsButtonDown(actionMapping[action].Button);
                }
                else
                {
                    return keyboardState.IsKeyDown(actionMapping[action].Key);
                }
            }
            else
            {
                if (gamePadState.IsConnected)
                {
                    // A new press means the button was up in the previous snapshot and down in
                    // this one.
                    return previousGamePadState.IsButtonUp(actionMapping[action].Button) && gamePadState.IsButtonDown(actionMapping[action].Button);
                }
                else
                {
                    return previousKeyboardState.IsKeyUp(actionMapping[action].Key) && keyboardState.IsKeyDown(actionMapping[action].Key);
                }
            }
        }


        /// <summary>
        /// Gets the associated button with the action passed to this
        /// function by looking up the information in the dictionary.
        /// </summary>
        /// <param name="action">An action performed (such as SELECT).</param>
        /// <returns>Returns a button type (used to get button names
        /// for the moving spaceship).</returns>
        public Buttons GetButtonFor(ActionPerformed action)
        {
            // Every action is mapped in setupLookupActionMapping, so the lookup only fails for an
            // action outside SELECT to PAUSE.
            return actionMapping[action].Button;
        }


        /// <summary>
        /// Gets the associated key with the action passed to this function
        /// by looking up the information in a dictionary.
        /// </summary>
        /// <param name="action">An action performed (such as SELECT).</param>
        /// <returns>Returns a key type (used to print names of keys
        /// for the moving spaceship).</returns>
        public Keys GetKeyFor(ActionPerformed action)
        {
            return actionMapping[action].Key;
        }
    }
}
