// Stands in for XNA 4.0's Microsoft.Xna.Framework.Net NetworkSession: System Link sessions over
// UDP on loopback, between processes or within one. A host listens on MULTINVADERS_PORT or the
// first free port of a small range, joiners on any port; peers keep a full mesh. All that arrives
// is applied, and every event raised, in Update(). Loopback neither loses nor reorders
// datagrams, so there is no retransmission and SendDataOptions is ignored.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkSession : IDisposable
    {
        private const string PortVariable = "MULTINVADERS_PORT";
        private const int FirstPort = 47810;
        private const int PortCount = 8;
        private const int SearchTimeMs = 300;
        // how long a search goes on after the first answer: hosts answer within a frame or two
        private const int SearchGraceMs = 100;
        private const int JoinTimeoutMs = 2000;
        private const int HeartbeatMs = 500;
        private const int SilenceTimeoutMs = 3000;
        // gamer ids stay below 255, which the game uses for "everybody"
        private const byte NoMoreIds = 255;

        // First byte of every datagram. A peer is known by its endpoint; all are on loopback,
        // so a gamer's endpoint travels as its port.
        private enum Message : byte
        {
            FindRequest = 1,    // -> FindReply: host gamertag, gamer count, max gamers, state
            FindReply,
            JoinRequest,        // gamertag -> JoinAccept or JoinRefused (reason)
            JoinAccept,         // your id, settings, max gamers, every gamer
            JoinRefused,
            PeerJoined,         // host -> the others: the newcomer
            Status,             // ready flag; on change and as the heartbeat
            Settings,           // state, AllowHostMigration, AllowJoinInProgress
            Leave,
            Data                // packet bytes
        }

        private readonly Socket socket;
        private readonly IPEndPoint localEndPoint;
        private readonly List<NetworkGamer> gamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly Queue<Action> events = new Queue<Action>();
        private readonly List<(byte[], IPEndPoint)> early = new List<(byte[], IPEndPoint)>();
        private readonly MemoryStream outStream = new MemoryStream();
        private readonly BinaryWriter output;
        private readonly byte[] inBuffer = new byte[65536];
        private int maxGamers;
        private byte nextId;
        private bool allowHostMigration;
        private bool allowJoinInProgress;
        private long lastHeartbeat;

        // the sessions created on this thread, for a Join on it to find its host among them
        [ThreadStatic]
        private static List<WeakReference<NetworkSession>> threadHosts;

        private NetworkSession(Socket socket, int maxGamers)
        {
            this.socket = socket;
            this.maxGamers = maxGamers;
            localEndPoint = (IPEndPoint)socket.LocalEndPoint;
            output = new BinaryWriter(outStream);
            AllGamers = new GamerCollection<NetworkGamer>(gamers);
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public GamerCollection<NetworkGamer> AllGamers { get; }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; }

        public NetworkSessionState SessionState { get; private set; }

        public bool IsDisposed { get; private set; }

        public bool IsHost
        {
            get { return localGamers[0].IsHost; }
        }

        public bool IsEveryoneReady
        {
            get { return gamers.TrueForAll(g => g.IsReady); }
        }

        public bool AllowHostMigration
        {
            get { return allowHostMigration; }
            set { allowHostMigration = value; SendSettings(); }
        }

        public bool AllowJoinInProgress
        {
            get { return allowJoinInProgress; }
            set { allowJoinInProgress = value; SendSettings(); }
        }

        private static long Now
        {
            get { return Environment.TickCount64; }
        }

        /// <summary>
        /// sessionType and maxLocalGamers are ignored here, so every session is a loopback UDP
        /// session with one local gamer; XNA honours both, and a Local session there uses no
        /// network at all.
        /// </summary>
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            string gamertag = SignedInGamertag();
            if (maxGamers < 2 || maxGamers >= NoMoreIds)
                throw new ArgumentOutOfRangeException(nameof(maxGamers));

            NetworkSession session = new NetworkSession(BindHostSocket(), maxGamers);
            LocalNetworkGamer host = new LocalNetworkGamer(session, 0, gamertag, session.localEndPoint);
            host.isHost = true;
            session.AddGamer(host);
            if (threadHosts == null)
                threadHosts = new List<WeakReference<NetworkSession>>();
            threadHosts.RemoveAll(reference => !reference.TryGetTarget(out _));
            threadHosts.Add(new WeakReference<NetworkSession>(session));
            return session;
        }

        /// <summary>
        /// Searches on a thread of its own (not the pool's, which a busy game can starve), where
        /// the callback runs when the search is over.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // searchProperties, sessionType and maxLocalGamers are ignored, so every lobby session
            // with room on the ports asked is listed; XNA only returns sessions whose properties
            // match searchProperties.
            SignedInGamertag();
            Task<AvailableNetworkSessionCollection> search = Task.Factory.StartNew(state => Search(), asyncState,
                CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            if (callback != null)
                search.ContinueWith(done => callback(done), CancellationToken.None,
                    TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
            return search;
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return ((Task<AvailableNetworkSessionCollection>)result).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks until the host's Update answers, at most JoinTimeoutMs. A host created on this
        /// thread is meanwhile updated here, as the game loop would, so that it can answer.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            string gamertag = SignedInGamertag();
            NetworkSession session = new NetworkSession(BindSocket(0), 0);
            NetworkSession host = ThreadHost(availableSession.endPoint);
            try
            {
                session.Begin(Message.JoinRequest).Write(gamertag);
                session.SendTo(availableSession.endPoint);
                long deadline = Now + JoinTimeoutMs;
                for (long wait = JoinTimeoutMs; wait > 0; wait = deadline - Now)
                {
                    if (host != null && !host.IsDisposed)
                        host.Update();
                    if (!session.socket.Poll((int)Math.Min(wait, 10) * 1000, SelectMode.SelectRead))
                        continue;
                    IPEndPoint from;
                    byte[] datagram = Receive(session.socket, session.inBuffer, out from);
                    if (datagram == null)
                        continue;
                    if (!from.Equals(availableSession.endPoint) || datagram[0] < (byte)Message.JoinAccept
                        || datagram[0] > (byte)Message.JoinRefused)
                    {
                        session.early.Add((datagram, from));    // a peer that already knows us
                        continue;
                    }

                    BinaryReader reader = Reader(datagram);
                    // A refused join throws InvalidOperationException carrying the host's reason;
                    // XNA reports a failed join with NetworkSessionJoinException and a
                    // NetworkSessionJoinError instead.
                    if (datagram[0] == (byte)Message.JoinRefused)
                        throw new InvalidOperationException("Join refused: " + reader.ReadString());
                    byte localId = reader.ReadByte();
                    session.ReadSettings(reader);
                    session.maxGamers = reader.ReadByte();
                    for (int count = reader.ReadByte(); count > 0; count--)
                        session.AddGamer(session.ReadGamer(reader, localId));
                    if (session.localGamers.Count != 1)
                        throw new InvalidDataException("The host's answer does not list the joining gamer.");
                    return session;
                }
                // A host that does not answer within JoinTimeoutMs gives a TimeoutException; XNA
                // reports a join that fails this way as a NetworkSessionJoinException as well.
                throw new TimeoutException("The session of " + availableSession.HostGamertag + " did not answer.");
            }
            catch
            {
                session.socket.Close();
                throw;
            }
        }

        private static NetworkSession ThreadHost(IPEndPoint endPoint)
        {
            NetworkSession session;
            foreach (WeakReference<NetworkSession> reference in threadHosts ?? new List<WeakReference<NetworkSession>>())
            {
                if (reference.TryGetTarget(out session) && !session.IsDisposed && session.localEndPoint.Equals(endPoint))
                    return session;
            }
            return null;
        }

        // Lists the sessions in the lobby with room, asking every port of the range and MULTINVADERS_PORT.
        private static AvailableNetworkSessionCollection Search()
        {
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            byte[] buffer = new byte[65536];
            using (Socket searcher = BindSocket(0))
            {
                byte[] request = { (byte)Message.FindRequest };
                for (int port = FirstPort; port < FirstPort + PortCount; port++)
                    searcher.SendTo(request, new IPEndPoint(IPAddress.Loopback, port));
                if (ConfiguredPort() != 0)
                    searcher.SendTo(request, new IPEndPoint(IPAddress.Loopback, ConfiguredPort()));

                long deadline = Now + SearchTimeMs;
                for (long wait = SearchTimeMs; wait > 0 && searcher.Poll((int)wait * 1000, SelectMode.SelectRead);
                    wait = deadline - Now)
                {
                    IPEndPoint from;
                    byte[] reply = Receive(searcher, buffer, out from);
                    if (reply == null || reply[0] != (byte)Message.FindReply || found.Exists(s => s.endPoint.Equals(from)))
                        continue;
                    try
                    {
                        BinaryReader reader = Reader(reply);
                        string hostGamertag = reader.ReadString();
                        int count = reader.ReadByte();
                        if (count < reader.ReadByte() && reader.ReadByte() == (byte)NetworkSessionState.Lobby)
                            found.Add(new AvailableNetworkSession(hostGamertag, count, from));
                        deadline = Math.Min(deadline, Now + SearchGraceMs);
                    }
                    catch (Exception e) when (IsMalformed(e))
                    {
                    }
                }
            }
            return new AvailableNetworkSessionCollection(found);
        }

        /// <summary>
        /// Applies what was received since the last call, raising the events, drops gamers that
        /// fell silent and sends the heartbeat.
        /// </summary>
        public void Update()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(NetworkSession));
            if (!RaiseEvents())
                return;

            while (true)
            {
                IPEndPoint from = null;
                byte[] datagram;
                if (early.Count > 0)
                {
                    (datagram, from) = early[0];
                    early.RemoveAt(0);
                }
                else if (socket.Poll(0, SelectMode.SelectRead))    // not Available: 0 for an empty datagram
                    datagram = Receive(socket, inBuffer, out from);
                else
                    break;
                if (datagram != null && !Handle(datagram, from))
                    return;
            }

            foreach (NetworkGamer gamer in gamers.ToArray())
            {
                if (!(gamer is LocalNetworkGamer) && Now - gamer.lastHeard > SilenceTimeoutMs)
                {
                    RemoveGamer(gamer, NetworkSessionEndReason.Disconnected);
                    if (!RaiseEvents())
                        return;
                }
            }
            if (Now - lastHeartbeat >= HeartbeatMs)
                SendStatus();
        }

        public void StartGame()
        {
            if (!IsHost || SessionState != NetworkSessionState.Lobby)
                throw new InvalidOperationException("Only the host can start the game, from the lobby.");
            SessionState = NetworkSessionState.Playing;
            SendSettings();
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            return gamers.Find(g => g.Id == gamerId);
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;
            Begin(Message.Leave);
            SendToPeers();
            socket.Close();
            IsDisposed = true;
        }

        // Applies one datagram. Its events wait in the queue until it has been read whole, so that
        // the game's handlers never run for a malformed one. False: Update must stop.
        private bool Handle(byte[] datagram, IPEndPoint from)
        {
            BinaryReader reader = Reader(datagram);
            NetworkGamer sender = gamers.Find(g => g.endPoint.Equals(from));
            Message type = (Message)datagram[0];
            try
            {
                if (type == Message.FindRequest && IsHost)
                {
                    BinaryWriter reply = Begin(Message.FindReply);
                    reply.Write(localGamers[0].Gamertag);
                    reply.Write((byte)gamers.Count);
                    reply.Write((byte)maxGamers);
                    reply.Write((byte)SessionState);
                    SendTo(from);
                }
                else if (type == Message.JoinRequest && IsHost && sender == null)
                    Admit(reader.ReadString(), from);
                else if (sender == null && type == Message.Status)
                {
                    Begin(Message.Leave);    // a peer that was dropped still talks: it learns we are gone
                    SendTo(from);
                }
                else if (sender != null)
                {
                    sender.lastHeard = Now;
                    if (type == Message.Data)
                        localGamers[0].inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, datagram[1..]));
                    else if (type == Message.Status)
                        sender.isReady = reader.ReadBoolean();
                    else if (type == Message.Settings)
                        ReadSettings(reader);
                    else if (type == Message.PeerJoined)
                    {
                        NetworkGamer newcomer = ReadGamer(reader, -1);
                        if (FindGamerById(newcomer.Id) == null)
                            AddGamer(newcomer);
                    }
                    else if (type == Message.Leave)
                        RemoveGamer(sender, NetworkSessionEndReason.HostEndedSession);
                }
            }
            catch (Exception e) when (IsMalformed(e))
            {
            }
            return RaiseEvents();
        }

        // Host side of a join: the others hear of the newcomer before it can send them anything.
        private void Admit(string gamertag, IPEndPoint from)
        {
            string refusal = SessionState != NetworkSessionState.Lobby && !allowJoinInProgress ? "the game has started"
                : gamers.Count >= maxGamers ? "the session is full"
                : nextId == NoMoreIds ? "no gamer id is left" : null;
            if (refusal != null)
            {
                Begin(Message.JoinRefused).Write(refusal);
                SendTo(from);
                return;
            }

            NetworkGamer newcomer = new NetworkGamer(nextId, gamertag, from);
            WriteGamer(Begin(Message.PeerJoined), newcomer);
            SendToPeers();
            AddGamer(newcomer);
            BinaryWriter accept = Begin(Message.JoinAccept);
            accept.Write(newcomer.Id);
            WriteSettings(accept);
            accept.Write((byte)maxGamers);
            accept.Write((byte)gamers.Count);
            foreach (NetworkGamer gamer in gamers)
                WriteGamer(accept, gamer);
            SendTo(from);
        }

        private void AddGamer(NetworkGamer gamer)
        {
            gamers.Add(gamer);
            if (gamer is LocalNetworkGamer)
                localGamers.Add((LocalNetworkGamer)gamer);
            if (gamer.Id >= nextId)
                nextId = (byte)(gamer.Id + 1);
            gamer.lastHeard = Now;
            events.Enqueue(() => GamerJoined?.Invoke(this, new GamerJoinedEventArgs(gamer)));
        }

        // The gamer leaves AllGamers before its events are raised. A departed host is replaced
        // by the lowest id (every peer picks the same one) after GamerLeft, or ends the session.
        private void RemoveGamer(NetworkGamer gamer, NetworkSessionEndReason reason)
        {
            gamers.Remove(gamer);
            events.Enqueue(() => GamerLeft?.Invoke(this, new GamerLeftEventArgs(gamer)));
            if (gamer.IsHost)
            {
                gamer.isHost = false;
                if (!allowHostMigration)
                    SessionState = NetworkSessionState.Ended;
                else
                {
                    NetworkGamer newHost = gamers[0];
                    foreach (NetworkGamer candidate in gamers)
                    {
                        if (candidate.Id < newHost.Id)
                            newHost = candidate;
                    }
                    newHost.isHost = true;
                    events.Enqueue(() => HostChanged?.Invoke(this, new HostChangedEventArgs(gamer, newHost)));
                }
            }
            if (SessionState == NetworkSessionState.Ended)
                events.Enqueue(() => SessionEnded?.Invoke(this, new NetworkSessionEndedEventArgs(reason)));
        }

        // False when the session has ended or a handler disposed it.
        private bool RaiseEvents()
        {
            while (events.Count > 0 && !IsDisposed)
                events.Dequeue()();
            return !IsDisposed && SessionState != NetworkSessionState.Ended;
        }

        private void ReadSettings(BinaryReader reader)
        {
            NetworkSessionState state = (NetworkSessionState)reader.ReadByte();
            bool hostMigration = reader.ReadBoolean();
            allowJoinInProgress = reader.ReadBoolean();
            allowHostMigration = hostMigration;
            SessionState = state;
        }

        private void WriteSettings(BinaryWriter writer)
        {
            writer.Write((byte)SessionState);
            writer.Write(allowHostMigration);
            writer.Write(allowJoinInProgress);
        }

        private NetworkGamer ReadGamer(BinaryReader reader, int localId)
        {
            byte id = reader.ReadByte();
            string gamertag = reader.ReadString();
            bool ready = reader.ReadBoolean();
            bool host = reader.ReadBoolean();
            IPEndPoint endPoint = new IPEndPoint(IPAddress.Loopback, reader.ReadUInt16());
            NetworkGamer gamer = id == localId ? new LocalNetworkGamer(this, id, gamertag, localEndPoint)
                : new NetworkGamer(id, gamertag, endPoint);
            gamer.isReady = ready;
            gamer.isHost = host;
            return gamer;
        }

        private static void WriteGamer(BinaryWriter writer, NetworkGamer gamer)
        {
            writer.Write(gamer.Id);
            writer.Write(gamer.Gamertag);
            writer.Write(gamer.IsReady);
            writer.Write(gamer.IsHost);
            writer.Write((ushort)gamer.endPoint.Port);
        }

        internal void SendData(PacketWriter data, NetworkGamer recipient)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(NetworkSession));
            Begin(Message.Data);
            data.MoveTo(outStream);
            foreach (NetworkGamer gamer in gamers)
            {
                if (recipient == null || recipient == gamer)
                    SendTo(gamer.endPoint);
            }
        }

        internal void SendStatus()
        {
            Begin(Message.Status).Write(localGamers[0].IsReady);
            SendToPeers();
            lastHeartbeat = Now;
        }

        private void SendSettings()
        {
            if (!IsDisposed && IsHost)
            {
                WriteSettings(Begin(Message.Settings));
                SendToPeers();
            }
        }

        private BinaryWriter Begin(Message type)
        {
            outStream.SetLength(0);
            output.Write((byte)type);
            return output;
        }

        private void SendToPeers()
        {
            foreach (NetworkGamer gamer in gamers)
            {
                if (!(gamer is LocalNetworkGamer))
                    SendTo(gamer.endPoint);
            }
        }

        private void SendTo(IPEndPoint to)
        {
            try
            {
                socket.SendTo(outStream.GetBuffer(), 0, (int)outStream.Length, SocketFlags.None, to);
            }
            catch (SocketException)
            {
                // the peer is gone; its silence will tell
            }
        }

        private static byte[] Receive(Socket socket, byte[] buffer, out IPEndPoint from)
        {
            EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
            from = null;
            try
            {
                int length = socket.ReceiveFrom(buffer, ref remote);
                from = (IPEndPoint)remote;
                return length > 0 ? buffer[..length] : null;
            }
            catch (SocketException)
            {
                return null;    // e.g. Windows reporting an earlier datagram to a closed port
            }
        }

        private static BinaryReader Reader(byte[] datagram)
        {
            return new BinaryReader(new MemoryStream(datagram, 1, datagram.Length - 1));
        }

        private static bool IsMalformed(Exception e)
        {
            return e is IOException || e is FormatException;
        }

        private static string SignedInGamertag()
        {
            if (Gamer.SignedInGamers.Count == 0)
                throw new InvalidOperationException("A signed-in gamer is required (call Guide.ShowSignIn first).");
            return Gamer.SignedInGamers[0].Gamertag;
        }

        // MULTINVADERS_PORT, or 0 when it does not name a port.
        private static int ConfiguredPort()
        {
            int port;
            return int.TryParse(Environment.GetEnvironmentVariable(PortVariable), out port) && port > 0 && port < 65536 ? port : 0;
        }

        private static Socket BindHostSocket()
        {
            if (ConfiguredPort() != 0)
                return BindSocket(ConfiguredPort());
            for (int port = FirstPort; port < FirstPort + PortCount; port++)
            {
                try
                {
                    return BindSocket(port);
                }
                catch (SocketException)
                {
                }
            }
            throw new InvalidOperationException("No free port in " + FirstPort + "-" + (FirstPort + PortCount - 1) + ".");
        }

        private static Socket BindSocket(int port)
        {
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }
    }
}
