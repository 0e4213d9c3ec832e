using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

using GARRINIX.Multispaceinvaders.Audio;
using GARRINIX.Multispaceinvaders.Network;
namespace GARRINIX.Multispaceinvaders.Core
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class MultispaceInvaders : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        GameStateMachine gameStateMachine;
        SoundWrapper soundWrapper;
        /// <summary>
        /// Contrainer for network session-related works
        /// </summary>
        /// <remarks>
        /// NetworkSession 객체는 기본적으로 호스트 __로컬게이머로 시작한다
        /// 이후 네트웍 이벤트(게이머 join/left 이벤트)를 모니터하여 변화를 감지한다.
        /// </remarks>
        NetworkSession networkSession;

        /// <summary>
        /// reader/writer used for networking packet headers
        /// </summary>
        PacketReader packetReader;
        PacketWriter packetWriter;

        public List<FireNotification> ReceivedFireNotifications
        {
            get { return fireNotifications; }
        }

        /// <summary>
        /// stores bool value indicating whether or not local system is hosting
        /// </summary>
        bool isHosting;

        /// <summary>
        /// 서버 담당자 index쌍
        /// 
        /// value[0]: 플레이어 데이터 수집/재분배 담당 서버
        /// value[1]: 적 함대 데이터 수집/재분배 담당 서버
        /// </summary>
        byte[] serverRoleIndices;
        bool isPlayerDataServer, isEnemyFleetDataServer;
        Dictionary<byte, MovementNotification> movementNotifications;
        List<FireNotification> fireNotifications;
        PlayerDataUpdates playersUpdate;
        EnemyFleetUpdate enemyFleetUpdate;

        EndOfGameCondition endOfGameCond;
        List<byte> gamerLeftIndices;

        /// <summary>
        /// store the condition of end of the game
        /// </summary>
        public EndOfGameCondition EndOfGameCondition
        {
            get { return endOfGameCond; }
            set { endOfGameCond = value; }
        }

        public List<byte> GamerLeftIndices
        {
            get { return gamerLeftIndices; }
        }
        //nw-store received MovementNotification(s) fresh from another gamers
        public Dictionary<byte, MovementNotification> ReceivedMovementNotifications
        {
            get { return movementNotifications; }
        }
        //nw-to retrieve received PlayerDataUpdate  
        public PlayerDataUpdates ReceivedPlayersUpdate
        {
            get { return playersUpdate; }
        }
        //nw- store received EnemyFleetUpdate
        public EnemyFleetUpdate ReceivedEnemyFleetUpdate
        {
            get { return enemyFleetUpdate; }
        }

        public SoundWrapper SoundWrapper
        {
            get { return soundWrapper; }
        }

        public PacketWriter PacketWriter
        {
            get { return packetWriter; }
        }
        public PacketReader PacketReader
        {
            get { return packetReader; }
        }

        /// <summary>
        /// 현재 서버 롤 맡은 게이머들의 networkId를 반환
        /// Returns NetworkGamer.Id of the gamer which was assigned as player-data server
        /// </summary>
        public byte GetPlayerDataServerIndex
        {
            // This throws while serverRoleIndices is null, that is, before roles have been
            // assigned or received.
            get { return serverRoleIndices[(int)ServerRole.PLAYERDATAROLE]; }
        }
        /// <summary>
        /// Returns NetworkGamer.Id of the gamer which was assigned as enemy-fleet-data server
        /// </summary>
        public byte GetEnemyFleetDataServerIndex
        {
            get { return serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE]; }
        }

        


        public bool IsPlayerDataServer
        {
            get { return isPlayerDataServer; }
        }
        public bool IsEnemyFleetDataServer
        {
            get { return isEnemyFleetDataServer; }
        }
        public byte NetworkLocalGamerIndex
        {
            get
            {
                // 255 stands for "no session". SendData treats the same value as "every gamer".
                if(networkSession == null || networkSession.IsDisposed)
                    return 255;

                return networkSession.LocalGamers[0].Id;
            }
        }

        public List<NetworkGamer> NetworkGamers
        {
            get
            {
                if(networkSession == null || networkSession.IsDisposed)
                    return null;

                // A new list is built on each call. The result is null when there is no session.
                return networkSession.AllGamers.ToList();
            }

        }


        /// <summary>
        /// 네트웍 세션 서비스의 진행을 위한 조건인 
        ///        "해당 로컬게이머의 IsReady속성" (true)
        /// 에 대해 확인
        /// </summary>
        public bool IsNetworkReady
        {
            get
            {
                if (networkSession == null || networkSession.IsDisposed)
                    return false;

                // Only the first local gamer is used anywhere in this class.
                LocalNetworkGamer localGamer = networkSession.LocalGamers[0];
                return localGamer.IsReady;
            }
        }

        public bool NetworkGameStarted
        {
            //세션 상태가 진행중인상황
            get { return networkSession != null && networkSession.SessionState == NetworkSessionState.Playing; }

        }


        #region constructor
        public MultispaceInvaders()
        {

            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;

            Content.RootDirectory = "Content";

            /* GameStateMachine object is the class that manages the game services such as 
             * game menu, network service, drawing logic, etc.. as 'state'
             * the object is initialized with current game class that the state machine
             * will determine state change based on the status of the current game instance */
            this.gameStateMachine = new GameStateMachine(this);
            // add the content manager object as service so that it will be universally accessible in this game instance
            Services.AddService(typeof(ContentManager), Content);
            // add gamer services component as game component
            Components.Add(new GamerServicesComponent(this));

            // set sound wrapper
            soundWrapper = new SoundWrapper(Content,
                "Multinvaders.xgs",
                "Multinvaders.xwb",
                "Multinvaders.xsb");

            networkSession = null;
            packetReader = null; packetWriter = null;
            isHosting = false;
            serverRoleIndices = null;
            movementNotifications = new Dictionary<byte, MovementNotification>();
            fireNotifications = new List<FireNotification>();
            isPlayerDataServer = isEnemyFleetDataServer = false;

            endOfGameCond = EndOfGameCondition.NOTYETFINISHED;
            gamerLeftIndices = new List<byte>();
        }
        #endregion


        protected override void Initialize()
        {
            // base.Initialize runs first, so the added components, GamerServicesComponent
            // included, are initialized before the state machine.
            base.Initialize();
            gameStateMachine.Initialize();
        }
        protected override void Update(GameTime gameTime)
        {
            if (networkSession != null && !networkSession.IsDisposed)
            {
                //network session maintenance and read available data from session
                networkSession.Update();
                //read available data from session, unless the update ended it
                if (networkSession != null)
                    readData();
            }

            this.gameStateMachine.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            this.gameStateMachine.Draw(gameTime);

            base.Draw(gameTime);
        }

        private void readData()
        {
            // Notifications last for one frame. They are cleared before each batch of reads, and
            // the state machine reads them later in the same Update.
            if(fireNotifications != null) fireNotifications.Clear();
            if(movementNotifications != null) movementNotifications.Clear();
            // Both flags are cleared on every frame, so IsFresh is true only in the frame its
            // packet was read. readData runs before the state machine updates, so that same
            // frame's update still sees the data.
            playersUpdate.IsFresh = enemyFleetUpdate.IsFresh = false;

            LocalNetworkGamer localGamer = networkSession.LocalGamers[0];
            while (localGamer.IsDataAvailable)
            {
                NetworkGamer sender;
                localGamer.ReceiveData(packetReader, out sender);

                try
                {
                    // Each packet starts with one preamble byte. The rest must be read in exactly
                    // the order the matching Send method wrote it.
                    PacketPreamble preamble = (PacketPreamble)packetReader.ReadByte();
                    switch (preamble)
                    {
                        //결과패킷 도착했으며 Host가 내린 선언부분으로 모든 gammer가 입력 받는 부분임
                        case PacketPreamble.APPOINTSERVERS:
                            // Only a role assignment from the host is accepted. IsPlayerDataServer
                            // and IsEnemyFleetDataServer are set only here, the host's own
                            // included, so any new roles take effect only when this packet is
                            // read.
                            if (sender.IsHost)
                            {
                                serverRoleIndices = packetReader.ReadBytes(2);
                                isPlayerDataServer = (serverRoleIndices[(int)ServerRole.PLAYERDATAROLE] == NetworkLocalGamerIndex);
                                isEnemyFleetDataServer = (serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE] == NetworkLocalGamerIndex);
                            }
                            break;

                        case PacketPreamble.ENDGAMECONDITION:
                            // Until APPOINTSERVERS arrives, serverRoleIndices is null, so this
                            // indexing throws and the catch below drops the packet. Either role
                            // server may end the game.
                            if(sender.Id == serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE] ||
                                    sender.Id == serverRoleIndices[(int)ServerRole.PLAYERDATAROLE])
                            {
                                bool playerIsDead = packetReader.ReadBoolean();

                                if(playerIsDead)
                                    endOfGameCond = EndOfGameCondition.DEFEAT;
                                else
                                    endOfGameCond = EndOfGameCondition.VICTORY;
                            }

                            break;
                        case PacketPreamble.FIRENOTIFICATION:
                            Vector2 pos = packetReader.ReadVector2();

                            // Only the enemy-fleet data server keeps fire notifications; every
                            // other gamer drops them.
                            if(isEnemyFleetDataServer)
                            {
                                FireNotification fn;
                                fn.SenderIndex = sender.Id;
                                fn.Pos = pos;

                                fireNotifications.Add(fn);
                            }
                            break;
                        case PacketPreamble.MOVEMENTNOTIFICATION:
                            MovementXDirection xDir = (MovementXDirection)packetReader.ReadByte();
                            float xPos = packetReader.ReadSingle();

                            MovementNotification mn;
                            mn.SenderIndex = sender.Id;
                            mn.XDir = xDir;
                            mn.Pos = xPos;

                            // Keyed by sender, so if one gamer's packets arrive twice in a frame,
                            // only the last is kept.
                            movementNotifications[sender.Id] = mn;
                            break;
                        case PacketPreamble.PLAYERSDATAUPDATE:
                            if (sender.Id == serverRoleIndices[(int)ServerRole.PLAYERDATAROLE])
                            {
                                playersUpdate.IsFresh = true;    // 1.set to indicate fresh data arrival

                                // 2.
                                // read player's hitShipsIndices
                                byte hitCnt = packetReader.ReadByte();
                                playersUpdate.HitShips = new byte[hitCnt];
                                for (int i = 0; i < hitCnt; ++i )
                                    playersUpdate.HitShips[i] = packetReader.ReadByte();

                                // read invaders' bullet positions for enemy to evaluate collision with core
                                byte invaderBulletCnt = packetReader.ReadByte();
                                playersUpdate.InvaderBulletIndices = new byte[invaderBulletCnt];
                                playersUpdate.InvaderBulletPositions = new Vector2[invaderBulletCnt];

                                for (int i = 0; i < invaderBulletCnt; ++i)
                                {
                                    // Position first, then index: the same order
                                    // SendPlayersDataUpdate writes them.
                                    playersUpdate.InvaderBulletPositions[i] = packetReader.ReadVector2();
                                    playersUpdate.InvaderBulletIndices[i] = packetReader.ReadByte();
                                }
                            }
                            break;

                        case PacketPreamble.ENEMYFLEETDATAUPDATE:
                            // enemy fleet data update packet received from enemy server
                            if (sender.Id == serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE])
                            {
                                // IsFresh is set before any field is read, so a packet that fails
                                // partway still leaves it true with only some arrays replaced.
                                enemyFleetUpdate.IsFresh = true;    // set to indicate fresh data arrival

                                // 1.
                                // read player's bullet positions for building composition of bullets
                                byte playerBulletCnt = packetReader.ReadByte();
                                enemyFleetUpdate.PlayerBulletIndices = new byte[playerBulletCnt];
                                enemyFleetUpdate.PlayerBulletPositions = new Vector2[playerBulletCnt];
                                enemyFleetUpdate.ShooterIndices = new byte[playerBulletCnt];

                                for (int i = 0; i < playerBulletCnt; ++i)
                                {
                                    // Shooter, bullet index, then position: the order
                                    // SendEnemyFleetDataUpdate writes each bullet.
                                    enemyFleetUpdate.ShooterIndices[i] = packetReader.ReadByte();
                                    enemyFleetUpdate.PlayerBulletIndices[i] = packetReader.ReadByte();
                                    enemyFleetUpdate.PlayerBulletPositions[i] = packetReader.ReadVector2();
                                }

                                // 2.
                                // read enemies' deaths for removal
                                byte deadEnemyRecordCnt = packetReader.ReadByte();
                                enemyFleetUpdate.DeadEnemies = new byte[deadEnemyRecordCnt];
                                enemyFleetUpdate.KillerIndices = new byte[deadEnemyRecordCnt];

                                //killed enemy index
                                for (int i = 0; i < deadEnemyRecordCnt; ++i)
                                {
                                    enemyFleetUpdate.DeadEnemies[i] = packetReader.ReadByte();
                                    enemyFleetUpdate.KillerIndices[i] = packetReader.ReadByte();
                                }

                                //the killer idx of the enemy (== bullet index of player gamers bullet fires)
                                // 3. read invader fleet data for adjust
                                byte enemyCount = packetReader.ReadByte();
                                enemyFleetUpdate.Enemies = new Dictionary<byte, Vector2>();
                                // A repeated ship index makes Add throw, and the catch then drops
                                // the rest of the packet, NewWave included. IsFresh was already
                                // set above, so it stays true.
                                for (int i = 0; i < enemyCount; ++i)
                                    enemyFleetUpdate.Enemies.Add(packetReader.ReadByte(), packetReader.ReadVector2());

                                // indicate that the enemy server signaled to create new wave(redundant for a while)
                                enemyFleetUpdate.NewWave = packetReader.ReadBoolean();
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A packet that fails to read is logged and discarded, and the loop moves on
                    // to the next one.
                    Console.WriteLine("Packet received from " + sender.Gamertag +
                        ". Discarded:\n" + e.Message);
                }
            }
        }

        //nw 마크
        public void MarkPlayersUpdateAsRead()
        {
            playersUpdate.IsFresh = false;
        }
        public void MarkEnemyFleetUpdateAsRead()
        {
            enemyFleetUpdate.IsFresh = false;
        }

        public void SendMovementNotification(float xPos, MovementXDirection direction)
        {
            packetWriter.Write((byte)PacketPreamble.MOVEMENTNOTIFICATION);
            packetWriter.Write((byte)direction);
            packetWriter.Write(xPos);

            // Reliable but unordered: every movement arrives, though possibly out of order. The
            // receiver keeps only the latest one per sender per frame.
            SendData(255, SendDataOptions.Reliable);
        }

        //nw 업데이트 송신 : 플레이어기체 정보
        public void SendFireNotification(Vector2 pos)
        {
            packetWriter.Write((byte)PacketPreamble.FIRENOTIFICATION);
            packetWriter.Write(pos);

            // Fire notifications go only to the enemy-fleet server, the only gamer that keeps them
            // in readData.
            SendDataToServer(serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE]);
        }

        //nw 업데이트 송신 : 플레이어기체 정보 및 그를 중심으로한 전패킷들이므로 이는 Primary Local Gamer Only이며, 이를 재분배함
        public void SendPlayersDataUpdate(List<byte> hitShipsIndices, List<Bullet> invaderBullets)
        {
            packetWriter.Write((byte)PacketPreamble.PLAYERSDATAUPDATE);

            // player's hitShipsIndices
            packetWriter.Write((byte)hitShipsIndices.Count);
            // The count goes out as one byte, so each list must hold at most 255 entries. A larger
            // count would wrap, and the reader would fall out of step with the items that follow.
            for (int i = 0; i < hitShipsIndices.Count; ++i)
                packetWriter.Write(hitShipsIndices[i]);

            // positions of player bullets to ensure that the invader bullets collides player's core
            packetWriter.Write((byte)invaderBullets.Count);
            for (int i = 0; i < invaderBullets.Count; ++i)
            {
                packetWriter.Write(invaderBullets[i].Position);
                packetWriter.Write(invaderBullets[i].BulletIndex);
            }

            // InOrder without Reliable: a packet may be lost, and one that arrives after a newer
            // packet is dropped.
            SendData(255, SendDataOptions.InOrder);
        }

        //nw 업데이트 송신 : enemyFleetData는 "Primary LocalGamer of Enemy Data Owner Machine" Only이며, 정보 재수집하고 재분배한다.
        internal void SendEnemyFleetDataUpdate(EnemyFleet invaderFleet, List<Bullet> playerBullets,
            List<EnemyKillRecord> removedEnemies, bool createNewWave)
        {
            packetWriter.Write((byte)PacketPreamble.ENEMYFLEETDATAUPDATE);

            // player's bullet information is going to be transferred
            packetWriter.Write((byte)playerBullets.Count);
            foreach (Bullet item in playerBullets)
            {
                packetWriter.Write(item.ShooterIndex);
                packetWriter.Write(item.BulletIndex);
                packetWriter.Write(item.Position);
            }

            // killed enemy index, who's the killer of the enemy
            packetWriter.Write((byte)removedEnemies.Count);
            foreach (EnemyKillRecord item in removedEnemies)
            {
                packetWriter.Write(item.enemyKilledIndex);
                packetWriter.Write(item.killerIndex);
            }

            // build list index-position about arrays of enemies
            List<byte> fleetIndices = new List<byte>();
            List<Vector2> enemiesPosition = new List<Vector2>();
            // The columns are flattened into one list. The receiver rebuilds a map keyed by
            // ShipIndex, so the order of entries does not matter, but every index must be unique.
            for (int c = 0; c < invaderFleet.Count; ++c)
            {
                    for (int r = 0; r < invaderFleet[c].Count; ++r)
                    {
                        fleetIndices.Add(invaderFleet[c].ElementAt<EnemyShip>(r).ShipIndex);
                        enemiesPosition.Add(invaderFleet[c].ElementAt<EnemyShip>(r).Position);
                    }
            }

            // invader fleet data update for the case that invader fleet should be stable in every client's system
            packetWriter.Write((byte)(enemiesPosition.Count));
            // Each enemy entry is one index byte plus an 8-byte Vector2. A fleet of 5 columns by
            // 11 ships therefore sends 55 entries, or 495 bytes, after the count byte.
            for (int i = 0; i < fleetIndices.Count; ++i )
            {
                packetWriter.Write(fleetIndices[i]);
                packetWriter.Write(enemiesPosition[i]);
            }


            // write hosting gamer's new wave creating state
            packetWriter.Write(createNewWave);

            SendData(255, SendDataOptions.InOrder);
            
        }

        public void SendEndOfGameUpdate(EndOfGameCondition condition)
        {
            packetWriter.Write((byte)PacketPreamble.ENDGAMECONDITION);

            // Only DEFEAT sends true. Every other condition, NOTYETFINISHED included, is read as
            // VICTORY by the receivers.
            if (condition == EndOfGameCondition.DEFEAT)
                packetWriter.Write(true);
            else
                packetWriter.Write(false);

            SendData(255, SendDataOptions.Reliable);
        }

        private bool SendDataToServer(byte serverNetworkIdx)
        {
            return SendData(serverNetworkIdx, SendDataOptions.ReliableInOrder);
        }

        /// <summary>
        /// 패킷 라이터의 주소를 살펴, 
        /// 라이터 주소값이 유효하고(null아님) 라이터 버퍼의 위치정보가 0보더 크면, 
        /// (즉, 네트웍세션이 만들어졌고 그를 통해 데이터를 송수신했으면)
        /// pointer가 가리키는 버퍼의 곳으로 전송
        /// </summary>
        /// <returns>
        /// any kind of exceptional case should be processed inside, so doesn't matter.
        /// </returns>
        private bool SendData(byte recipientIndex, SendDataOptions op)
        {
            // Nothing is sent when there is no writer, no session, or an empty buffer. The method
            // still returns true in every case, so callers cannot tell whether anything went out.
            if(packetWriter != null && packetWriter.Length > 0 && networkSession != null)
            {
                LocalNetworkGamer localGamer = networkSession.LocalGamers[0];
                // 255 means every gamer in the session. It is the same value
                // NetworkLocalGamerIndex reports when there is no session.
                if(recipientIndex == 255)
                    localGamer.SendData(packetWriter, op);
                else
                    localGamer.SendData(packetWriter, op, 
                        networkSession.FindGamerById(recipientIndex));
            }
            return true;
        }

        public void CheckSignedInUsers()
        {
            // The sign-in prompt is shown only while the game is active. It asks for one pane and
            // accepts profiles that are not online.
            if(IsActive)
            {
                if(Gamer.SignedInGamers.Count < 1)
                {
                    /* remember, that the game now requires at least one signed in user.
                     * if this event occurs from user sign out event, re-signin must be prompted. */
                    Guide.ShowSignIn(1, false);
                }
            }
        }

        /// <summary>
        /// 이미 네트웍 세션으로 진행된(만들어진) 정보 객체가 있다면,
        /// 해당 객체 삭제
        /// 없다면, 빠져나감
        /// </summary>
        public void DisposeCurrentNetworkSession()
        {
            if(networkSession != null)
                networkSession.Dispose();
        }

        /// <summary>
        /// Host가 되어 Session서비스 개설
        /// 
        /// 호출되면, 이벤트 핸들을 위한 delegate 설정, 네트웍 세션 중지, signed-in user목록을 XNA Guide중간매개받아 네트웍 세션 시작
        /// </summary>
        public bool CreateNetworkSession()
        {
            // Any previous session is disposed before this field is replaced.
            if(networkSession != null)
                networkSession.Dispose();

            try
            {
                // This throws when nobody is signed in, and the catch then returns false.
                Console.WriteLine(Gamer.SignedInGamers[0].Gamertag +
                    ": Trying CreateSession()");
                // A system-link session with at most one local gamer and 31 gamers in total.
                // Join-in-progress is turned off, so every gamer is present when the host assigns
                // roles at start. Host migration lets the session continue if the host leaves.
                networkSession = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 31);
                
                //host-migration on
                networkSession.AllowHostMigration = true;

                //join-in-progress off
                networkSession.AllowJoinInProgress = false;

                Console.WriteLine("Session created, next call HookSessionEvents()");
                isHosting = true;
                HookSessionEvents();
                
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        //nw 네트웍 세션 참여
        /// <summary>
        /// joining the game as a client
        /// </summary>
        /// <remarks>
        /// also calls HookSessionEvents() here,
        /// because of this, no need to be called at ScanForNetworkSession().
        /// </remarks>
        public bool JoinNetworkSession(AvailableNetworkSession availableSession)
        {
            if(networkSession != null)
                networkSession.Dispose();

            try
            {
                Console.WriteLine("Trying JoinNetworkSession()");
                networkSession = NetworkSession.Join(availableSession);
                Console.WriteLine("Session joined (" + availableSession.HostGamertag + " hosting) , " + "next call HookSessionEvents()");

                // Session joined successfully, call the Session Events
                isHosting = false;
                HookSessionEvents();
                
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }



        public void CheckEveryBodyIsReady()
        {
            if(networkSession != null && !networkSession.IsDisposed)
            {
                if(networkSession.IsHost)
                {
                    // AssignServerRoles indexes the gamer list at rnd.Next(Count), so it needs at
                    // least one gamer.
                    if(networkSession.AllGamers.Count >= 1 && networkSession.IsEveryoneReady)
                    {
                        // StartGame moves the session out of Lobby, so roles are assigned and sent
                        // once per game rather than on every frame.
                        if(networkSession.SessionState == NetworkSessionState.Lobby)
                        {
                            // Roles are broadcast before StartGame. This call sets only
                            // serverRoleIndices; the local role flags change only when an
                            // APPOINTSERVERS packet is read.
                            AssignServerRoles();
                            BroadcastServerRoles();
                            networkSession.StartGame();

                        }
                    }
                }
            }

        }
        //nw 게이머 서버역할 할당 : 호스트의 NetworkSession 객체로부터 gamer목록 불러와 ++++++++++++++임의로 할당+++++
        //nw 인덱스값 저장하고, NetworkGamer.Id로 인덱스 지정.
        private byte[] AssignServerRoles()
        {
            List<NetworkGamer> connectedGamers = networkSession.AllGamers.ToList<NetworkGamer>();
            Random rnd = new Random();
            // The two picks are independent, so one gamer may hold both roles. With a single
            // gamer, that gamer always does.
            int n1 = rnd.Next(connectedGamers.Count);

            serverRoleIndices = new byte[2];
            serverRoleIndices[(int)ServerRole.PLAYERDATAROLE] = connectedGamers[n1].Id;
            int n2 = rnd.Next(connectedGamers.Count);
            serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE] = connectedGamers[n2].Id;

            Console.WriteLine(networkSession.FindGamerById(connectedGamers[n1].Id) + ", "
                + networkSession.FindGamerById( connectedGamers[n2].Id));

            return serverRoleIndices;
        }

        public void ReadyToStartNetworkSession()
        {
            if(networkSession != null && !networkSession.IsDisposed)
            {
                // The Send methods write to packetWriter without a null check, so this must run
                // before any of them are called.
                if(packetWriter == null)
                    packetWriter = new PacketWriter();
                if(packetReader == null)
                    packetReader = new PacketReader();

                LocalNetworkGamer gamer = networkSession.LocalGamers[0];
                // This toggles readiness, so a second call withdraws it.
                gamer.IsReady = !gamer.IsReady;
            }
        }

        //nw 각 게이머를 기반으로한 역할 선정 : 플레이어데이터 서버, 적기체정보 서버 (ex: Host Only)
        private bool BroadcastServerRoles()
        {
            packetWriter.Write((byte)PacketPreamble.APPOINTSERVERS);
            packetWriter.Write(serverRoleIndices);
            return SendData(255, SendDataOptions.ReliableInOrder);
        }


        /// <summary>
        /// 연결에 대해 아래 핸들러를 통해 변화 사항을 알림받는다.
        /// 
        /// HostChanged 이벤트 구현의 핸들로 delegate 연결
        /// GamerJoined 이벤트 구현의 핸들로 delegate 연결
        /// GamerLeft 이벤트 구현의 핸들로 delegate 연결
        /// </summary>
        private void HookSessionEvents()
        {
            Console.WriteLine("Now adding delegates to handle network events..");
            // gamers who left an earlier session are no gamers of this one
            gamerLeftIndices.Clear();
            // whenever a gamer join, gamer left, or session ended,
            // the event delegate modifies networkSession(object) and gamer-status checking variables
            networkSession.GamerJoined += new EventHandler<GamerJoinedEventArgs>(GamerJoinedHandler);
            networkSession.GamerLeft += new EventHandler<GamerLeftEventArgs>(GamerLeftHandler);
            networkSession.SessionEnded += new EventHandler<NetworkSessionEndedEventArgs>(SessionEndedHandler);

            // whenever the host gamer of the session left this session,
            // the session change the host gamer automatically, and raised the event.
            networkSession.HostChanged += new EventHandler<HostChangedEventArgs>(SetupHostServerRole);
        }

        /// <summary>
        /// 지정 Index 게이머의 Tag값을 반환한다.
        /// </summary>
        /// <returns>
        /// string of the gamertag string or " "(error or not-found.)
        /// </returns>
        public string GetNetworkGamerTag(byte gamerId)
        {
            if(networkSession == null || networkSession.IsDisposed)
                return " ";

            NetworkGamer gamer = networkSession.FindGamerById(gamerId);
            if(gamer == null)
                return " ";

            return gamer.Gamertag;    
        }
        
        /// <summary>
        /// 새로운 gamer의 join 이벤트 발생시 이벤트 핸들러 delegate
        /// </summary>
        private void GamerJoinedHandler(object sender, GamerJoinedEventArgs e)
        {
            Console.WriteLine("Gamer join: " + e.Gamer.Gamertag);
            
        }

        /// <summary>
        /// 기존 gamer의 left 이벤트 발생시 이벤트 핸들러 delegate
        /// </summary>
        private void GamerLeftHandler(object sender, GamerLeftEventArgs e)
        {
            // Ids accumulate until ClearGamerLeftIndices runs or a new session's events are
            // hooked. Only the host reassigns roles, and only once roles have been assigned.
            gamerLeftIndices.Add(e.Gamer.Id);

            if (isHosting && serverRoleIndices != null)
            {
                ReAssignServerRoles();
            }
        }

        /// <summary>
        /// session ended event
        /// </summary>
        private void SessionEndedHandler(object sender, NetworkSessionEndedEventArgs e)
        {
            Console.WriteLine("Session ended: " + e.EndReason);
            // This runs from inside networkSession.Update, which is why Update checks for null
            // again before calling readData.
            networkSession.Dispose();
            networkSession = null;
        }

        public void ClearGamerLeftIndices()
        {
            gamerLeftIndices.Clear();
        }

        /// <summary>
        /// 호스트 변경 시 로컬 시스템의 호스트 여부를 갱신하고 서버 역할 게이머의 이탈을 확인
        /// </summary>
        private void SetupHostServerRole(object sender, HostChangedEventArgs e)
        {
            // The new host takes over role bookkeeping, so a role held by a gamer who has left is
            // reassigned. Every other machine only clears isHosting.
            if(networkSession != null && ((NetworkSession)sender).IsHost)
            {
                //this gamer is now the host
                isHosting = true;

                if(serverRoleIndices != null)
                {
                    if(networkSession.FindGamerById(serverRoleIndices[(int)ServerRole.PLAYERDATAROLE]) == null)
                        Console.WriteLine("PlayerDataSever is gone (" + serverRoleIndices[(int)ServerRole.PLAYERDATAROLE] +")");
                    if(networkSession.FindGamerById(serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE]) == null)
                        Console.WriteLine("EnemyFleetDataSever is gone (" +serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE] + ")");
                    ReAssignServerRoles();
                }

            }
            else
                isHosting = false;
        }

        /// <summary>
        /// 게이머(s) 떠난 후 게이머 서버역할 재할당
        /// </summary>
        private void ReAssignServerRoles()
        {
            // Primary is the player-data role; secondary is the enemy-fleet role.
            bool isPrimaryGone = false;
            bool isSecondaryGone = false;

            if(networkSession.FindGamerById(serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE]) == null)
            {
                isSecondaryGone = true;
            }
            if(networkSession.FindGamerById(serverRoleIndices[(int)ServerRole.PLAYERDATAROLE]) == null)
            {
                isPrimaryGone = true;
            }

            if(isPrimaryGone || isSecondaryGone)
            {
                // If both holders are gone, both roles are picked afresh. If only one is gone,
                // only that role is redrawn, and the other holder keeps its role.
                if(isPrimaryGone && isSecondaryGone)
                {
                    serverRoleIndices = AssignServerRoles();
                }
                else
                {
                    Random rnd = new Random();
                    List<NetworkGamer> connectedGamers = networkSession.AllGamers.ToList<NetworkGamer>();

                    if(isSecondaryGone)
                    {
                        // The redraw may land on the gamer who already holds the other role.
                        int n1 = rnd.Next(connectedGamers.Count);
                        serverRoleIndices[(int)ServerRole.ENEMYFLEETDATAROLE] = connectedGamers[n1].Id;
                    }
                    else
                    {
                        int n2 = rnd.Next(connectedGamers.Count);
                        serverRoleIndices[(int)ServerRole.PLAYERDATAROLE] = connectedGamers[n2].Id;
                    }
                }

                // This broadcast happens only when a role holder has left. Receivers update their
                // role flags from this packet.
                BroadcastServerRoles();
            }
        }

    }
}
