// Stands in for XNA 4.0's Microsoft.Xna.Framework.GamerServices: one local gamer can be
// signed in (Guide.ShowSignIn), named by MULTINVADERS_GAMERTAG or else the login name.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A player, known by its gamertag.
    /// </summary>
    public class Gamer
    {
        private static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();

        internal Gamer(string gamertag)
        {
            Gamertag = gamertag;
        }

        /// <summary>
        /// The gamers signed in on this machine (none until Guide.ShowSignIn is called).
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection(signedIn);

        public string Gamertag { get; }

        internal static void SignIn(SignedInGamer gamer)
        {
            signedIn.Add(gamer);
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag)
            : base(gamertag)
        {
        }
    }

    /// <summary>
    /// A read-only, live view of a list of gamers.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> list)
            : base(list)
        {
        }
    }

    public class SignedInGamerCollection : GamerCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list)
            : base(list)
        {
        }
    }

    public static class Guide
    {
        private const string GamertagVariable = "MULTINVADERS_GAMERTAG";

        /// <summary>
        /// Signs in one local gamer if none is signed in yet; no user interface is shown.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count > 0)
                return;

            string gamertag = Environment.GetEnvironmentVariable(GamertagVariable);
            if (string.IsNullOrWhiteSpace(gamertag))
                gamertag = Environment.UserName;
            Gamer.SignIn(new SignedInGamer(gamertag.Trim()));
        }
    }

    /// <summary>
    /// Kept so that the game can add it to its components; it does nothing here.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
