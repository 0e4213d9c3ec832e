/*
 * Lists System Link sessions found by an asynchronous search and lets the player cycle through
 * them and join one. On the first Update, the current network session is disposed and
 * NetworkSession.BeginFind starts. When the search completes, AddSessions stores the results,
 * selects the first one and rewrites the selector label. Left and right wrap selectedIndex around
 * the list, and activating the selector joins the chosen session, moving to the lobby state on
 * success. selectedIndex stays -1 until a search returns at least one session, and JoinSession
 * ignores activation until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;

using GARRINIX.Multispaceinvaders.Graphics;
using GARRINIX.Multispaceinvaders.Input;

namespace GARRINIX.Multispaceinvaders.Core
{
    class SessionSearchTransition : BaseMenuGameState
    {
        #region Constants

        public const string TITLE = "Session Search";
        public const int NUMOFBACKGROUNDS = 2;

        #endregion

        /// <summary>
        /// Ordered collection of available internet sessions.
        /// </summary>
        private List<AvailableNetworkSession> availableSessions;

        /// <summary>
        /// Navigation object for the MenuItem label display. The number will always be a valid offset when checkForBounds compliant.
        /// </summary>
        private int selectedIndex;

        private MenuItem sessionSelectionItem;

        private bool activatedSearch;

        public SessionSearchTransition(MultispaceInvaders invadersInstance)
            : base(invadersInstance, TITLE)
        {
            #region Init of session displayer gear

            availableSessions = new List<AvailableNetworkSession>();
            // -1 means no session is selected; JoinSession returns early on it.
            selectedIndex = -1;
            sceneBackground = null;
            // False here makes the first Update start the search.
            activatedSearch = false;
            sessionSelectionItem = new MenuItem("NONE");
            sessionSelectionItem.LeftOption += SessionSelectionLeftOption;
            sessionSelectionItem.RightOption += SessionSelectionRightOption;
            sessionSelectionItem.Activate += JoinSession;
            menu.Items.Add(sessionSelectionItem);

            MenuItem menuItem = new MenuItem("");
            menuItem.IsDisabled = true;
            menu.Items.Add(menuItem);

            menuItem = new MenuItem("Back To Network menu");
            menuItem.Activate += BackToNetworkMenu;
            menu.Items.Add(menuItem);

            #endregion
        }

        #region SessionSelection

        private void SessionSelectionLeftOption(object sender, EventArgs e)
        {
            // Without this guard, an empty list would wrap the index to Count - 1 = -1, and the
            // indexing below would throw.
            if (availableSessions.Count == 0)
                return;
            selectedIndex--;
            // Wraps backwards: with 3 sessions, 0 becomes -1, then 2.
            if (selectedIndex < 0)
                selectedIndex = availableSessions.Count - 1;
            System.Console.WriteLine("selectedIndex: " + selectedIndex);
            this.sessionSelectionItem.Name = "Host: " + availableSessions[selectedIndex].HostGamertag + " (" + availableSessions[selectedIndex].CurrentGamerCount + " players)";
            System.Console.WriteLine("Available sessions: " + availableSessions.Count);
        }

        private void SessionSelectionRightOption(object sender, EventArgs e)
        {
            if (availableSessions.Count == 0)
                return;
            selectedIndex++;
            // Wraps forwards: with 3 sessions, 2 becomes 3, then 0.
            if (selectedIndex >= availableSessions.Count)
                selectedIndex = 0;
            System.Console.WriteLine("selectedIndex: " + selectedIndex);
            this.sessionSelectionItem.Name = "Host: " + availableSessions[selectedIndex].HostGamertag + " (" + availableSessions[selectedIndex].CurrentGamerCount + " players)";
        }

        #endregion

        #region Menu events handlers

        private void BackToNetworkMenu(object sender, EventArgs e)
        {
            nextState = GameStateType.NETWORKMENU;
        }

        private void JoinSession(object sender, EventArgs e)
        {
            if (selectedIndex == -1)
                return;
            // The state changes only when JoinNetworkSession reports success; on failure the
            // player stays on this screen.
            if (InvadersGame.JoinNetworkSession(availableSessions[selectedIndex]))
                nextState = GameStateType.LOBBYTRANSITION;
        }

        #endregion

        private void AddSessions(IAsyncResult iar)
        {
            AvailableNetworkSessionCollection sessions = NetworkSession.EndFind(iar);
            // An empty result is disposed and activatedSearch is cleared, so the next Update
            // starts a new search; the screen keeps searching until a session appears.
            if (sessions.Count == 0)
            {
                sessions.Dispose();
                activatedSearch = false;
            }
            else
            {
                // Copies the sessions into a List so the selection handlers can index them; the
                // collection is not disposed in this branch.
                availableSessions = sessions.ToList();
                selectedIndex = 0;
                this.sessionSelectionItem.Name = "Host: " + availableSessions[selectedIndex].HostGamertag + " (" + availableSessions[selectedIndex].CurrentGamerCount + " players)";
            }
        }

        public override void Update(GameTime gameTime)
        {
            // activatedSearch allows only one BeginFind at a time; it is reset only by AddSessions
            // when a search finds nothing.
            if (!activatedSearch)
            {
                InvadersGame.DisposeCurrentNetworkSession();
                // Searches System Link sessions for one local gamer with no search properties, and
                // AddSessions runs as the completion callback.
                NetworkSession.BeginFind(NetworkSessionType.SystemLink, 1, null, AddSessions, null);
                activatedSearch = !activatedSearch;
            }
            if (InputWrapper.checkNewInput(ActionPerformed.BACK))
                BackToNetworkMenu(null, null);
            base.Update(gameTime);
        }
    }
}
