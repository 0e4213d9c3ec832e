using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using GARRINIX.Multispaceinvaders.Core;

namespace GARRINIX.Multispaceinvaders.Network
{
    /// <summary>
    /// Movement notification packet used for sharing whether or not someone pressed a key
    /// relating to the movement of the player's ship.
    /// </summary>
    public struct MovementNotification
    {
        /// <summary>
        /// Where the ship is.
        /// </summary>
        public float Pos;

        /// <summary>
        /// The direction the spaceship of the player is moving towards.
        /// </summary>
        public MovementXDirection XDir;

        /// <summary>
        /// Gets the gamertag index of the sender.
        /// </summary>
        public byte SenderIndex;
    }


    /// <summary>
    /// This fire notification struct defines a packet about the new firing event
    /// in the network gameplay.
    /// </summary>
    public struct FireNotification
    {
        /// <summary>
        /// Describes where the fired bullet came from.
        /// </summary>
        public Vector2 Pos;


        /// <summary>
        /// Gets the gamertag index of the sender.
        /// </summary>
        public byte SenderIndex;
    }

    /// <summary>
    /// Defines the structure of a player data update, including all of the variables
    /// needed to recreate their state at a certain point in time (the bullets present).
    /// </summary>
    public struct PlayerDataUpdates
    {
        /// <summary>
        /// Whether or not the update holds fresh data.
        /// </summary>
        public bool IsFresh;


        /// <summary>
        /// The vector2 positions of all of the invader's bullets.
        /// </summary>
        public Vector2[] InvaderBulletPositions;


        /// <summary>
        /// The index of the player (e.g. who shot the bullet in the first place).
        /// </summary>
        public byte[] InvaderBulletIndices;


        /// <summary>
        /// Array of player indices that were shot.
        /// </summary>
        public byte[] HitShips;
    }


    /// <summary>
    /// Defines the structure of an enemy fleet data update, including all of the variables
    /// needed to recreate their state at a certain point in time (the enemies dying).
    /// </summary>
    public struct EnemyFleetUpdate
    {
        /// <summary>
        /// Whether or not the update holds fresh data.
        /// </summary>
        public bool IsFresh;


        /// <summary>
        /// The vector2 positions of all of the player's bullets.
        /// </summary>
        public Vector2[] PlayerBulletPositions;


        /// <summary>
        /// The index of the invader (e.g. who shot the bullet in the first place).
        /// </summary>
        public byte[] ShooterIndices;


        /// <summary>
        /// The indices of all of the player's bullets.
        /// </summary>
        public byte[] PlayerBulletIndices;


        /// <summary>
        /// Array of indices dead indices of invaders .
        /// </summary>
        public byte[] DeadEnemies;

        
        /// <summary>
        /// The index of the player (i.e. who killed the invader).
        /// </summary>
        public byte[] KillerIndices;


        /// <summary>
        /// This contains all of the remaining enemies and their positions.
        /// </summary>
        public Dictionary<byte, Vector2> Enemies;


        /// <summary>
        /// Contains a flag for if we need to change waves.
        /// </summary>
        public bool NewWave;
    }
}
