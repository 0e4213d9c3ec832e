using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// Defines the positions that a certain type of animation
    /// can take on used by the animated class.
    /// </summary>
    public enum TypeOfAnimation
    {
        /// <summary>
        /// Allows the invader craft to be animated depending upon the moves
        /// that the player makes.
        /// </summary>
        MANUALLYDRIVEN,

        /// <summary>
        /// Allows typical back and forth animation for
        /// items such as title menus.
        /// </summary>
        BACKANDFORTH,

        /// <summary>
        /// Plays an animation exactly once; a representation that a pulverized
        /// alien craft must go through a certain series of stages before vanishing
        /// from the screen.
        /// </summary>
        SINGLESEQUENCE,

        /// <summary>
        /// Plays an animation in a loop.
        /// </summary>
        LOOP,
    }

    /// <summary>
    /// Defines user interface items that can be navigated into by the player.
    /// This item is a step in a chain of state changes throughout the app.
    /// </summary>
    public enum GameStateType
    {
        /// <summary>
        /// NO STATE represents the null state of the GameState class.
        /// </summary>
        NOSTATE = -1,

        /// <summary>
        /// ExitMenu represents the state that the GameState manager towards
        /// a quit action performed from the invading side.
        /// </summary>
         EXITMENU,


        /// <summary>
        /// MainMenu represents the state that the GameState manager is
        /// in as part of the main user interface state.  Reverts here
        /// at program init.
        /// </summary>
        MAINMENU,


         /// <summary>
        /// OptionState represents the options selection menu from the main menu toree screen.
        /// </summary>
        OPTIONSMENU,


        /// <summary>
        /// NetworkMenu represents the network menu for the networked aspect
        /// of this program.
        /// </summary>       
        NETWORKMENU,


        /// <summary>
         /// SinglePlayingGame represents the state that the GameState manager is
        /// in as part of the single player game.
        /// </summary>       
        SINGLEPLAYINGGAME,


        /// <summary>
        /// NetworkPlayingGame represents the state that the GameState manager is
        /// in as part of the network playing game option.
        /// </summary>
        NETWORKPLAYINGGAME,


        // Won or lost the game, go to the next screen.

        /// <summary>
        /// WonGame represents the state that the GameState manager is
        /// in as part of the main user interface state if the human player
        /// wins the game.  it can be revisited in the same program run.
        /// </summary>
        WONGAME,

        /// <summary>
        /// LostGame represents the state that the GameState manager is
        /// in as part of the main user interface state if the human player
        /// loses the game.  it can be revisited in the same program run.
        /// </summary>
        LOSTGAME,


        /// <summary>
        /// PauseGame represents the state that the GameState manager is
        ///  in as part of the main game state where a new menu state is
        /// created.
        /// </summary>
        PAUSEGAME,
        
        /// <summary>
        /// BackToPlayingGame represents the state that the GameState manager is
        /// in as part of the main game state where control resumes after a glance
        /// at the PauseGameState.
        /// </summary>
        BACKTOPLAYINGGAME,


        /// <summary>
        /// SessionSearchTransition represents the state that the GameState manager is
        ///  in as part of the main game state where a session search occurs.
        /// </summary>
        SESSIONSEARCHTRANSITION,


        /// <summary>
        /// LobbyTransition represents the state that the GameState manager is
        ///  in as part of the main game state where a waiting lobby occurs.
        /// </summary>
        LOBBYTRANSITION
    }


    /// <summary>
    /// Defines the conditions that can be met in a fight against the enemy
    /// and gives a list of all legal states that a game can be in.
    /// </summary>
    public enum EndOfGameCondition
    {
        DEFEAT,   // The invaders defeated the player.

        VICTORY,  // The player killed the last invader.

        NOTYETFINISHED  // For use while the main menu
        // is present.
    }


    /// <summary>
    /// Records which enemy was killed and by whom.
    /// </summary>
    public struct EnemyKillRecord
    {
        /// <summary>
        /// The index of the enemy that was killed.
        /// </summary>
        public byte enemyKilledIndex;

        /// <summary>
        /// The index of the player that killed the enemy.
        /// </summary>
        public byte killerIndex;
    }


    /// <summary>
    /// Defines the horizontal direction in which a player's ship is moving.
    /// </summary>
    public enum MovementXDirection
    {
        /// <summary>
        /// Moving to the left.
        /// </summary>
        LEFT,

        /// <summary>
        /// Not moving.
        /// </summary>
        STILL,

        /// <summary>
        /// Moving to the right.
        /// </summary>
        RIGHT
    }


    /// <summary>
    /// Defines the preamble for a specific packet received by the
    /// host and client sending/sending data through a PacketWriter
    /// and receiving/reading data through a PacketReader.
    /// </summary>
    public enum PacketPreamble
    {
        /// <summary>
        /// Appoints servers to certain networked games and networking
        /// components as assigns drawing and logic processing to
        /// terminals.
        /// </summary>
        APPOINTSERVERS,
        /// <summary>
        /// Carries an update of the players' data.
        /// </summary>
        PLAYERSDATAUPDATE,
        /// <summary>
        /// Carries an update of the enemy fleet's data.
        /// </summary>
        ENEMYFLEETDATAUPDATE,
        /// <summary>
        /// Notifies that a player fired.
        /// </summary>
        FIRENOTIFICATION,
        /// <summary>
        /// Notifies that a player moved.
        /// </summary>
        MOVEMENTNOTIFICATION,
        /// <summary>
        /// Carries the end of game condition.
        /// </summary>
        ENDGAMECONDITION

    }

    /// <summary>
    /// Defines the roles for a "distributed approach" for Networking the
    /// SpaceInvaders App project (i.e. defines which user is a server of a
    /// specific network related entity such as the player vs. the enemy fleet).
    /// </summary>
    public enum ServerRole
    {
        /// <summary>
        /// Server of the players' data.
        /// </summary>
        PLAYERDATAROLE,
        /// <summary>
        /// Server of the enemy fleet's data.
        /// </summary>
        ENEMYFLEETDATAROLE
    }
}
