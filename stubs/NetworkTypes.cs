// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net gamer, enum, search-result and event
// types; the session and its UDP transport are in NetworkSession.cs.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Only SystemLink exists here; XNA also has Local, PlayerMatch and Ranked.
    /// </summary>
    public enum NetworkSessionType
    {
        SystemLink
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    // Ignored: on loopback every option behaves as ReliableInOrder.
    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder
    }

    /// <summary>
    /// XNA also has ClientSignedOut and RemovedByHost, which this stub never reports.
    /// </summary>
    public enum NetworkSessionEndReason
    {
        HostEndedSession,   // the host left (sent its leave notice)
        Disconnected        // the host fell silent
    }

    // No search filter is supported; the game passes null.
    public class NetworkSessionProperties
    {
    }

    public class NetworkGamer : Gamer
    {
        internal readonly IPEndPoint endPoint;
        internal bool isHost;
        internal bool isReady;
        internal long lastHeard;

        internal NetworkGamer(byte id, string gamertag, IPEndPoint endPoint)
            : base(gamertag)
        {
            Id = id;
            this.endPoint = endPoint;
        }

        // unique in the session: the creator is 0, later gamers count up
        public byte Id { get; }

        public bool IsHost
        {
            get { return isHost; }
        }

        public bool IsReady
        {
            get { return isReady; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        private readonly NetworkSession session;
        internal readonly Queue<KeyValuePair<NetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, byte id, string gamertag, IPEndPoint endPoint)
            : base(id, gamertag, endPoint)
        {
            this.session = session;
        }

        // settable for the local gamer; the change is sent to every peer
        public new bool IsReady
        {
            get { return isReady; }
            set
            {
                isReady = value;
                if (!session.IsDisposed)
                    session.SendStatus();
            }
        }

        // packets are taken from the network by NetworkSession.Update
        public bool IsDataAvailable
        {
            get { return inbox.Count > 0; }
        }

        // puts the oldest packet into data, positioned at 0, and returns its length
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (inbox.Count == 0)
                throw new InvalidOperationException("No data is available.");

            KeyValuePair<NetworkGamer, byte[]> packet = inbox.Dequeue();
            sender = packet.Key;
            data.Fill(packet.Value);
            return packet.Value.Length;
        }

        // to every gamer, this one included; a send empties the writer
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            session.SendData(data, null);
        }

        // to one gamer (everyone when recipient is null)
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            session.SendData(data, recipient);
        }
    }

    public class AvailableNetworkSession
    {
        internal readonly IPEndPoint endPoint;

        internal AvailableNetworkSession(string hostGamertag, int currentGamerCount, IPEndPoint endPoint)
        {
            HostGamertag = hostGamertag;
            CurrentGamerCount = currentGamerCount;
            this.endPoint = endPoint;
        }

        public string HostGamertag { get; }

        public int CurrentGamerCount { get; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        // A search result holds no socket here: there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        public HostChangedEventArgs(NetworkGamer oldHost, NetworkGamer newHost)
        {
            OldHost = oldHost;
            NewHost = newHost;
        }

        public NetworkGamer OldHost { get; }

        public NetworkGamer NewHost { get; }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; }
    }
}
