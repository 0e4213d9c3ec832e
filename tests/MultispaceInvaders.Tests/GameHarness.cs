using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using GARRINIX.Multispaceinvaders.Core;
using GARRINIX.Multispaceinvaders.Graphics;
using Xunit;

// One game window at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARRINIX.Multispaceinvaders.Tests
{
    /// <summary>
    /// Runs the game frame by frame and plays it with the keyboard, as a player would.
    /// </summary>
    sealed class GameHarness : IDisposable
    {
        public readonly MultispaceInvaders Game = new MultispaceInvaders();

        public bool Exited { get; private set; }

        public GameHarness()
        {
            Game.Exiting += (sender, e) => Exited = true;
            // one update a frame, so that a key held for n frames is read n times
            Game.IsFixedTimeStep = false;
            Frames(2);
        }

        public GameState State
        {
            get { return (GameState)Field(Field(Game, "gameStateMachine"), "currentGameState"); }
        }

        public GameState PreviousState
        {
            get { return (GameState)Field(Field(Game, "gameStateMachine"), "previousGameState"); }
        }

        public Menu Menu
        {
            get { return (Menu)Field(State, "menu"); }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Holds a key down for some frames, then releases it for one.
        /// </summary>
        public void Press(Keys key, int frames = 1)
        {
            // The key sits in the list Keyboard reports as held. The release frame at the end lets
            // two Presses of the same key read as two presses rather than one long hold.
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Add(key);
            Frames(frames);
            keys.Remove(key);
            Frames(1);
        }

        /// <summary>
        /// Moves the selection down to the named item and activates it.
        /// </summary>
        public void Choose(string itemName)
        {
            // The loop is bounded by the item count, so a name that is missing stops after one
            // pass and fails the Assert. Items above the selection are reached only if Down wraps
            // around.
            for (int i = 0; i < Menu.Items.Count && Menu.SelectedItem.Name != itemName; i++)
                Press(Keys.Down);
            Assert.Equal(itemName, Menu.SelectedItem.Name);
            Press(Keys.Enter);
            Frames(1);
        }

        /// <summary>
        /// Runs frames until the condition holds, failing after maxFrames.
        /// </summary>
        public void Until(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Frames(1);
            // The condition is evaluated once more, so it must give the same answer when asked
            // twice.
            Assert.True(condition());
        }

        /// <summary>
        /// Reads a private field of the game's objects.
        /// </summary>
        public static object Field(object target, string name)
        {
            // The base types are walked because GetField does not return private fields declared
            // on a base class.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        public static void SetField(object target, string name, object value)
        {
            // Only the object's own class is searched, and only for non-public fields. In any
            // other case GetField gives null and SetValue throws.
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        public void Dispose()
        {
            // as the end of the game's process would
            Game.DisposeCurrentNetworkSession();
            // MonoGame keeps the sounds a game left playing, which would use up the next games' voices:
            // release them while their game's OpenAL still runs, not later in a finalizer
            List<SoundEffectInstance> playing = (List<SoundEffectInstance>)typeof(SoundEffect).Assembly
                .GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool")
                .GetField("_playingInstances", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            foreach (SoundEffectInstance instance in playing.ToArray())
                instance.Dispose();
            Game.Dispose();
            playing.Clear();
            // MonoGame shuts OpenAL down with its game but does not start it again for the next one
            FieldInfo soundState = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            soundState.SetValue(null, Enum.ToObject(soundState.FieldType, 0));
        }
    }
}
