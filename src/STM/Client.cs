/*
 * Runs the client side of the state-manager protocol: it logs in to and out of a state manager and
 * handles each packet that Controller routes to it. ProcessPacket first stores the packet in
 * m_pReceivedPacket, then dispatches on packet type and command. Every private handler reads its
 * payload from that field, not from a parameter, so a handler only makes sense while ProcessPacket
 * is handling a packet. The handlers update Utils.Database, raise Utils.Events or drive the
 * Utils.Camelot player, mixer and workstation. Login runs WhoisStateManager, then
 * ProcessWhoisResponse, Login and SendLogin, and ends when ProcessLoginResponse sets LoginStatus
 * to CONNECTED.
 */
using System;
using System.Linq;
using STM;
using STM.Objects;
using STM.Enums;
using STM.Events;
using System.Timers;
using CMCCommon;
using LoggerClient = Logger.LoggerClient;
using Roundabout;

namespace STM
{
    internal partial class Client : IClient, IDisposable
    {
        /// <summary>
        /// Holds the object passed to the constructor; Controller passes itself here.
        /// </summary>
        private Object m_oLogger;
        private System.Timers.Timer m_pLoginTimer;
        /// <summary>
        /// The packet being dispatched; it stays set after dispatch, so GetLastPacket returns the
        /// most recent packet processed.
        /// </summary>
        private Packet m_pReceivedPacket;

        public Client(Object a_oLogger)
        {
            m_oLogger = a_oLogger;
            // Paired with Utils.RemoveResource in Cleanup, which runs when the client is disposed.
            Utils.AddResource(this);
        }

        #region IClient
        /// <summary>
        /// Acts only from LOGGED_OUT; in any other state it warns and sends nothing. The state
        /// manager is rebuilt as a new STATE_MANAGER User from the given user's domain, WsId and
        /// info. Later sender checks compare against this object with Equals. LoginStatus is not
        /// changed here; ProcessLoginResponse sets CONNECTED when the ADD reply arrives.
        /// </summary>
        public virtual void Login(IUser a_pUser, UserType a_UserType)
        {
            LoggerClient.Log.LogInformation("STM", "Login to state manager" + a_UserType);
            if (Utils.Communication.LoginStatus != LoginStatus.LOGGED_OUT)
            {
                LoggerClient.Log.LogWarning("STM", "Wrong login state");
                return;
            }
            Utils.Communication.StateManager = new User(a_pUser.Domain, a_pUser.WsId, UserType.STATE_MANAGER, a_pUser.Info);
            SendLogin(a_UserType);
        }
        /// <summary>
        /// Sends the logout only when connected and a state manager is known; StateManager itself
        /// is left set.
        /// </summary>
        public virtual void OnLogout()
        {
            if (Utils.Communication.Connected && Utils.Communication.StateManager != null)
            {
                LoggerClient.Log.LogInformation("STM", "Logout from state manager" + Utils.Communication.StateManager.ToString());
                SendLogout();
            }
        }
        /// <summary>
        /// The packet is stored before the switch because every handler reads it from
        /// m_pReceivedPacket. Types with no handler case fall through to break and are dropped
        /// without logging.
        /// </summary>
        public virtual void ProcessPacket(Packet a_pPacket)
        {
            m_pReceivedPacket = a_pPacket;
            switch (a_pPacket.Type)
            {
                case PacketType.NONE:
                    ProcessResponseCommand();
                    break;
                case PacketType.DATABASE:
                    ProcessDatabaseCommand();
                    break;
                case PacketType.COMMON:
                    // For COMMON packets only the LICENSE command is handled; any other command is
                    // ignored.
                    if (m_pReceivedPacket.Command == PacketCommand.LICENSE)
                        ProcessLicenseReply();
                    else
                        break;
                    break;
                case PacketType.CHAT:
                    break;
                case PacketType.RECORDER:
                    break;
                case PacketType.WORKSTATION:
                    ProcessWorkstationCommand();
                    break;
                case PacketType.STREAMING:
                    break;
                case PacketType.PLAYER:
                    ProcessPlayerCommand();
                    break;
                case PacketType.MIXER:
                    ProcessMixerCommand();
                    break;
                case PacketType.QUEUESYSTEM:
                    break;
                case PacketType.TRANSCODING:
                    break;
                case PacketType.STREAMER:
                    ProcessStreamerCommand();
                    break;
                case PacketType.FILETRANSFER:
                    break;
                case PacketType.SERVICE:
                    ProcessServiceCommand();
                    break;
                case PacketType.RELAY:
                    // For RELAY packets only CREATE_USER is handled; RelayUserCreated then
                    // branches on ADD or DEL.
                    if (m_pReceivedPacket.Command == PacketCommand.CREATE_USER)
                        RelayUserCreated();
                    else
                        break;
                    break;
                default:
                    break;
            }
        }
        public virtual Packet GetLastPacket() { return m_pReceivedPacket; }
        #endregion

        /// <summary>
        /// Broadcasts a SERVER-class GET query with SendToAll. Replies come back as NONE-type
        /// WHO_IS_STATE_MANAGER packets, which ProcessResponseCommand passes to
        /// ProcessWhoisResponse.
        /// </summary>
        public virtual void WhoisStateManager()
        {
            Packet pPacket = new Packet();
            LoggerClient.Log.LogInformation("STM", "Sending whoi");
            pPacket.Class     = PacketClass.SERVER;
            pPacket.Type      = PacketType.NONE;
            pPacket.Command   = PacketCommand.WHO_IS_STATE_MANAGER;
            pPacket.Operation = StateOperation.GET;
            Utils.Communication.SendToAll(pPacket);
        }
        private void OnLoginTimeout(Object a_pSender, ElapsedEventArgs a_pArgs)
        {
        }
        /// <summary>
        /// Payload order is the user type at index 0, then Utils.Version at index 1.
        /// SendToStateManager relies on the StateManager that Login assigns just before this call.
        /// </summary>
        private void SendLogin(UserType a_UserType)
        {
            Packet pPacket = new Packet();
            pPacket.Type = PacketType.NONE;
            pPacket.Command = PacketCommand.LOGIN;
            pPacket.Class = PacketClass.SERVER;
            pPacket.Operation = StateOperation.ADD;
            pPacket.AddData(a_UserType);
            pPacket.AddData(Utils.Version);
            Utils.Communication.SendToStateManager(pPacket);
        }
        /// <summary>
        /// Logout reuses the LOGIN command with operation DEL and carries no payload. The reply
        /// reaches the DEL branch of ProcessLoginResponse, which sets DISCONNECTED.
        /// </summary>
        private void SendLogout()
        {
            Packet pPacket = new Packet();
            pPacket.Type = PacketType.NONE;
            pPacket.Command = PacketCommand.LOGIN;
            pPacket.Class = PacketClass.SERVER;
            pPacket.Operation = StateOperation.DEL;
            Utils.Communication.SendToStateManager(pPacket);
        }
        /// <summary>
        /// NONE-type packets carry replies to the login protocol: replies to LOGIN and to the whois
        /// broadcast.
        /// </summary>
        private void ProcessResponseCommand()
        {
            LoggerClient.Log.LogInformation("STM", "Processing response command");
            switch (m_pReceivedPacket.Command)
            {
                case PacketCommand.LOGIN:
                    ProcessLoginResponse();
                    break;
                case PacketCommand.WHO_IS_STATE_MANAGER:
                    ProcessWhoisResponse();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Once logged in or connecting, every whois reply is ignored; a reply from a different
        /// sender only adds a warning about a second state manager. Only in LOGGED_OUT does it log
        /// in, treating the responder as the state manager and sending our own user type.
        /// </summary>
        private void ProcessWhoisResponse()
        {
            if (Utils.Communication.LoginStatus != LoginStatus.LOGGED_OUT)
            {
                if (Utils.Communication.StateManager != null)
                {
                    if (!Utils.Communication.StateManager.Equals(m_pReceivedPacket.Sender))
                    {
                        LoggerClient.Log.LogWarning("STM", "There is two or more State Managers in the same network! Already logged in");
                        return;
                    }
                    LoggerClient.Log.LogWarning("STM", "Already logged in");
                    return;
                }
                else
                    return;
            }
            LoggerClient.Log.LogInformation("STM", "Processing whois response, logging in to State manager...");
            this.Login(m_pReceivedPacket.Sender, Utils.Communication.Me.Type);
        }
        /// <summary>
        /// Ignored entirely when this instance is the server, since bExplicit is always true.
        /// Replies count only when a state manager is recorded and the sender equals it.
        /// </summary>
        private void ProcessLoginResponse()
        {
            Boolean bExplicit = true;
            if (Utils.Communication.IAmServer != bExplicit)
            {
                VersionInfo pVersion;
                if (Utils.Communication.StateManager == null)
                {
                    LoggerClient.Log.LogWarning("STM", "Received login command, but logged out. Discarding command");
                    return;
                }
                if (!Utils.Communication.StateManager.Equals(m_pReceivedPacket.Sender))
                {
                    LoggerClient.Log.LogWarning("STM", "Another State Manager sending login commands. Discarding command");
                    return;
                }
                // On ADD the optional VersionInfo at index 0 is raised as the server version. Our
                // own user is then added to the database and the database cleared, and the state
                // becomes CONNECTED.
                if (m_pReceivedPacket.Operation == StateOperation.ADD)
                {
                    LoggerClient.Log.LogInformation("STM", "Processing login response");
                    pVersion = m_pReceivedPacket[0] as VersionInfo;
                    if (pVersion != null)
                        Utils.Events.RaiseServerVersion(pVersion);
                    Utils.Database.AddUser(Utils.Communication.Me);
                    Utils.Database.Clear();
                    Utils.Communication.LoginStatus = LoginStatus.CONNECTED;
                }
                if ((m_pReceivedPacket.Operation == StateOperation.DEL))
                {
                    LoggerClient.Log.LogInformation("STM", "Processing logout response");
                    Utils.Communication.LoginStatus = LoginStatus.DISCONNECTED;
                }
            }
        }
        /// <summary>
        /// Database packets are dropped unless a state manager is recorded and sent them, so only
        /// the state manager chosen at Login can change local data.
        /// </summary>
        private void ProcessDatabaseCommand()
        {
            if (Utils.Communication.StateManager != null)
            {
                if (!m_pReceivedPacket.Sender.Equals(Utils.Communication.StateManager))
                {
                    LoggerClient.Log.LogWarning("STM", "There is another State Manager server in the network, discarding data sent by it!");
                    return;
                }
                switch (m_pReceivedPacket.Command)
                {
                    case PacketCommand.CLASSROOM_LIST:
                        PassClassRoomList();
                        break;
                    case PacketCommand.CLASSROOM:
                        SetClassRoom();
                        break;
                    case PacketCommand.CLASSROOM_SESSION:
                        UpdateClassRoomSession();
                        break;
                    case PacketCommand.CLASSROOM_USER:
                        UpdateClassRoomUser();
                        break;
                    case PacketCommand.CLASSROOM_STATE:
                        UpdateClassRoomState();
                        break;
                    case PacketCommand.SESSION_USER:
                        UpdateSessionUser();
                        break;
                    case PacketCommand.SESSION_STATE:
                        UpdateSessionState();
                        break;
                    case PacketCommand.USER_LIST:
                        SetUserList();
                        break;
                    case PacketCommand.USER_STATE:
                        UpdateUserState();
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// A payload that isn't a ClassRoom is ignored. GET only informs the GUI through an event
        /// and leaves the database untouched; any other operation is applied to Utils.Database with
        /// that same operation.
        /// </summary>
        private void SetClassRoom()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            if (pClassroom != null)
            {
                StateModify.SetOwned(pClassroom, true);
                if (m_pReceivedPacket.Operation == StateOperation.GET)
                {
                    LoggerClient.Log.LogInformation("STM", "Passing classroom info to GUI" + pClassroom.ToString());
                    Utils.Events.RaiseClassRoomChanged(pClassroom, m_pReceivedPacket.Operation);
                }
                else
                {
                    LoggerClient.Log.LogInformation("STM", "Updating classroom" + pClassroom + m_pReceivedPacket.Operation);
                    Utils.Database.ModifyClassRoom(pClassroom, m_pReceivedPacket.Operation);
                }
            }
        }
        /// <summary>
        /// Payload is classroom, user list and an optional session at index 2. A Session there
        /// selects the session-level event; otherwise the classroom-level event is raised. The
        /// classroom and list are passed on even if their casts give null.
        /// </summary>
        private void SetUserList()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            UserList pUserList = m_pReceivedPacket[1] as UserList;
            Session pSession = m_pReceivedPacket[2] as Session;
            if (pSession != null)
            {
                Utils.Events.RaiseSessionUserListReceived(pClassroom, pSession, pUserList);
            }
            else
            {
                Utils.Events.RaiseUserListReceived(pClassroom, pUserList);
            }
        }
        /// <summary>
        /// Both classroom and user must cast, or nothing happens. The user is marked owned, and on
        /// ADD also flagged FromDatabase, before the database applies the operation.
        /// </summary>
        private void UpdateClassRoomUser()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            User pUser = m_pReceivedPacket[1] as User;
            if (pClassroom != null && pUser != null)
            {
                StateModify.SetOwned(pUser, true);
                if (m_pReceivedPacket.Operation == StateOperation.ADD)
                {
                    pUser.FromDatabase = true;
                }
                Utils.Database.ModifyClassRoomUser(pClassroom, pUser, m_pReceivedPacket.Operation);
            }
        }
        /// <summary>
        /// The session and, when present, its States are marked owned. GET goes only to the GUI
        /// event; other operations modify the database.
        /// </summary>
        private void UpdateClassRoomSession()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            Session pSession = m_pReceivedPacket[1] as Session;
            if (pClassroom != null && pSession != null)
            {
                StateModify.SetOwned(pSession, true);
                if (pSession.States != null)
                    StateModify.SetOwned(pSession.States, true);
                if (m_pReceivedPacket.Operation == StateOperation.GET)
                {
                    Utils.Events.RaiseClassRoomSessionChanged(pClassroom, pSession, m_pReceivedPacket.Operation);
                }
                else
                {
                    Utils.Database.ModifyClassRoomSession(pClassroom, pSession, m_pReceivedPacket.Operation);
                }
            }
        }
        /// <summary>
        /// Payload is classroom, state list and the item at index 2. The item is swapped for the
        /// database's own copy when GetItem finds one. The state change runs between
        /// StartRequestedModification and EndRequestedModification for that item, the same pattern
        /// used in UpdateSessionState and UpdateUserState.
        /// </summary>
        private void UpdateClassRoomState()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            StateList pStateList = m_pReceivedPacket[1] as StateList;
            IItem poObj = m_pReceivedPacket[2] as IItem;
            IItem pTempObj = Utils.Database.GetItem(pClassroom, poObj);
            if (pTempObj != null)
                poObj = pTempObj;
            Utils.Database.StartRequestedModification(poObj);
            Utils.Database.ModifyClassRoomState(pClassroom, pStateList, false);
            Utils.Database.EndRequestedModification();
        }
        /// <summary>
        /// All three casts must succeed. Unlike the classroom handlers there is no GET branch, so
        /// every operation reaches the database.
        /// </summary>
        private void UpdateSessionUser()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            Session pSession = m_pReceivedPacket[1] as Session;
            User pUser = m_pReceivedPacket[2] as User;
            if (pClassroom != null && pSession != null && pUser != null)
            {
                StateModify.SetOwned(pUser, true);
                Utils.Database.ModifySessionUser(pClassroom, pSession, pUser, m_pReceivedPacket.Operation, false);
            }
        }
        /// <summary>
        /// Payload is classroom, session, state list and the item at index 3.
        /// </summary>
        private void UpdateSessionState()
        {
            ClassRoom pClassroom  = m_pReceivedPacket[0] as ClassRoom;
            Session   pSession    = m_pReceivedPacket[1] as Session;
            StateList plStateList = m_pReceivedPacket[2] as StateList;
            IItem     poObj       = m_pReceivedPacket[3] as IItem;
            IItem     pTempObj    = Utils.Database.GetItem(pClassroom, poObj);
            if (pTempObj != null)
                poObj = pTempObj;
            Utils.Database.StartRequestedModification(poObj);
            Utils.Database.ModifySessionState(pClassroom, pSession, plStateList, false);
            Utils.Database.EndRequestedModification();
        }
        /// <summary>
        /// Payload is classroom, user, state list and the item at index 3.
        /// </summary>
        private void UpdateUserState()
        {
            ClassRoom pClassroom = m_pReceivedPacket[0] as ClassRoom;
            User pUser = m_pReceivedPacket[1] as User;
            StateList pStateList = m_pReceivedPacket[2] as StateList;
            IItem poObj = m_pReceivedPacket[3] as IItem;
            IItem pTempObj = Utils.Database.GetItem(pClassroom, poObj);
            if (pTempObj != null)
                poObj = pTempObj;
            Utils.Database.StartRequestedModification(poObj);
            Utils.Database.ModifyUserState(pClassroom, pUser, pStateList, false);
            Utils.Database.EndRequestedModification();
        }
        /// <summary>
        /// If index 0 isn't a ClassRoomList, null is raised to listeners.
        /// </summary>
        private void PassClassRoomList()
        {
            IClassRoomList pList = m_pReceivedPacket[0] as ClassRoomList;
            Utils.Events.RaiseClassRoomListReceived(pList);
        }
        /// <summary>
        /// Each entry's name is a numeric property id, converted with Convert.ToInt32 and cast to
        /// TProperty. For example, name "12" with value 5 sets property 12 through the integer
        /// setter as 5L. A null bag does nothing.
        /// </summary>
        private void SetPlayerProperty(IPropertyBag a_pProperties, NCommon.TError a_eError)
        {
            Object poValue = null;
            String wsName = null;
            if (a_pProperties != null)
            {
                int lCount = a_pProperties.Count;
                for (int i = 0; i < lCount; ++i)
                {
                    a_pProperties.Get(i, ref wsName, ref poValue);
                    // wsName is a String, so this tests whether the value is a string and selects
                    // the string setter.
                    if (poValue.GetType() == wsName.GetType())
                    {
                        Utils.Camelot.Player.CMCPlayerSetPropertyString((NCommon.TProperty)Convert.ToInt32(wsName), poValue as String, 0u);
                    }
                    else
                    {
                        Utils.Camelot.Player.CMCPlayerSetPropertyInt((NCommon.TProperty)Convert.ToInt32(wsName), Convert.ToInt64(poValue), 0u);
                    }
                }
            }
        }
        /// <summary>
        /// EVENTCALL casts index 0 to TEventCall; PROPERTIES passes the bag at index 0 to
        /// SetPlayerProperty. Other commands do nothing.
        /// </summary>
        private void ProcessPlayerCommand()
        {
            NCommon.TError eError = 0;
            if (m_pReceivedPacket.Command == PacketCommand.EVENTCALL)
                Utils.Camelot.Player.CMCPlayerEventCall((NCommon.TEventCall)m_pReceivedPacket[0], ref eError, 0u);
            else if (m_pReceivedPacket.Command == PacketCommand.PROPERTIES)
                SetPlayerProperty(m_pReceivedPacket[0] as IPropertyBag, eError);
        }
        /// <summary>
        /// Only RECORDING is handled; index 0 is converted to an int device selector.
        /// </summary>
        private void ProcessMixerCommand()
        {
            if (m_pReceivedPacket.Command == PacketCommand.RECORDING)
                Utils.Camelot.Mixer.CMCSelectMixerDevice(Convert.ToInt32(m_pReceivedPacket[0]));
        }
        /// <summary>
        /// A non-array payload at index 0 raises the event with null.
        /// </summary>
        private void ProcessStreamerCommand()
        {
            if (m_pReceivedPacket.Command == PacketCommand.STREAM_SERVERS)
            {
                Utils.Events.RaiseStreamerServersReceived(m_pReceivedPacket[0] as CMCCommon.StreamerServer[]);
            }
        }
        /// <summary>
        /// Applies the same LICENSE check that ProcessPacket performs inline for COMMON packets.
        /// </summary>
        private void ProcessCommonCommand()
        {
            if (m_pReceivedPacket.Command == PacketCommand.LICENSE)
            {
                ProcessLicenseReply();
            }
        }
        private void ProcessServiceCommand()
        {
            switch (m_pReceivedPacket.Command)
            {
                case PacketCommand.OBJECT:
                    PassServicePacket();
                    break;
                case PacketCommand.LIST_SERVICES:
                    PassServiceList();
                    break;
                case PacketCommand.ERROR:
                    PassServiceError();
                    break;
                default:
                    break;
            }
        }
        private void PassServiceList()
        {
            IUserList pUserList = m_pReceivedPacket[0] as IUserList;
            Utils.Events.RaiseServiceListReceived(pUserList);
        }
        /// <summary>
        /// Index 0 is the service name and index 1 the serialized bytes, passed to
        /// Misc.Deserialize. Packets relayed by the state manager carry the original user at 2 and
        /// the item at 3. Otherwise the sender is the user and the item is at 2. The item reaches
        /// the event as ISession, so a non-session item becomes null.
        /// </summary>
        private void PassServicePacket()
        {
            String sService = m_pReceivedPacket[0] as String;
            Object pData = Misc.Deserialize(m_pReceivedPacket[1] as Byte[]);
            IUser pUser;
            IItem pItem;
            if (m_pReceivedPacket.Sender.Type == UserType.STATE_MANAGER)
            {
                pUser = m_pReceivedPacket[2] as IUser;
                pItem = m_pReceivedPacket[3] as IItem;
            }
            else
            {
                pUser = m_pReceivedPacket.Sender;
                pItem = m_pReceivedPacket[2] as IItem;
            }
            Utils.Camelot.Common.OnDataReceived(m_pReceivedPacket.FromClassRoom, pItem, pUser, pData, sService);
            Utils.Events.RaiseServiceObjectReceived(pUser, m_pReceivedPacket.FromClassRoom, pItem as ISession, pData, sService);

        }
        /// <summary>
        /// Same layout as PassServicePacket, but the data is passed on unchanged and a relayed
        /// error carries no item.
        /// </summary>
        private void PassServiceError()
        {
            String sService = m_pReceivedPacket[0] as String;
            Object pData = m_pReceivedPacket[1];
            IItem pItem;
            IUser pUser;
            if (m_pReceivedPacket.Sender.Type == UserType.STATE_MANAGER)
            {
                pUser = m_pReceivedPacket[2] as IUser;
                pItem = null;
            }
            else
            {
                pUser = m_pReceivedPacket.Sender;
                pItem = m_pReceivedPacket[2] as IItem;
            }
            Utils.Camelot.Common.OnError(m_pReceivedPacket.FromClassRoom, pItem, pUser, pData, sService);
            Utils.Events.RaiseServiceObjectReceived(pUser, m_pReceivedPacket.FromClassRoom, pItem as ISession, pData, sService);
        }
        /// <summary>
        /// Matches the RELAY case that ProcessPacket handles inline.
        /// </summary>
        private void ProcessRelayCommand()
        {
            if (m_pReceivedPacket.Command == PacketCommand.CREATE_USER)
            {
                RelayUserCreated();
            }
        }
        /// <summary>
        /// Works on Utils.Communication.Me as a Relay. ADD adds the user to its Users and raises
        /// the created event; DEL deletes and raises the removed event. Other operations only reach
        /// the log line, which says "created" for every operation.
        /// </summary>
        private void RelayUserCreated()
        {
            User relayUser = m_pReceivedPacket[0] as User;
            if (relayUser == null)
            {
                LoggerClient.Log.LogError("STM", "Error at RelayUserCreated: pUser == nullptr");
            }
            else
            {
                Relay pRelay = Utils.Communication.Me as Relay;
                switch (m_pReceivedPacket.Operation)
                {
                    case StateOperation.ADD:
                        pRelay.Users.AddUser(relayUser);
                        Utils.Events.RaiseRelayUserCreated(relayUser);
                        break;
                    case StateOperation.DEL:
                        pRelay.Users.DeleteUser(relayUser);
                        Utils.Events.RaiseRelayUserRemoved(relayUser);
                        break;
                    default:
                        break;
                }
                LoggerClient.Log.LogInformation("STM", "Relay user created" + relayUser);
            }
        }
        /// <summary>
        /// Any exception from the workstation handlers is logged here and goes no further, so
        /// ProcessPacket returns normally.
        /// </summary>
        private void ProcessWorkstationCommand()
        {
            LoggerClient.Log.LogInformation("STM", "Processing workstation command");
            try
            {
                switch (m_pReceivedPacket.Command)
                {
                    case PacketCommand.APPLIST:
                        GetAppList();
                        break;
                    case PacketCommand.SHUTDOWNCOMMAND:
                        ShutdownCommand();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggerClient.Log.LogError("STM", "Utility request error: " + ex.ToString());
            }
        }//end method ProcessWorkstationCommand
        /// <summary>
        /// GET is a request from another user: the local application list is fetched and sent back
        /// as a CLIENT-class APPLIST ADD with no classroom. Any other operation is such a reply,
        /// raised to listeners with its sender.
        /// </summary>
        private void GetAppList()
        {
            Packet pPacket;
            CMCApplicationList pList = null;
            if (m_pReceivedPacket.Operation == StateOperation.GET)
            {
                pPacket = new Packet();
                pList = null;
                Utils.Camelot.Workstation.GetApplicationList(ref pList);
                pPacket.Class = PacketClass.CLIENT;
                pPacket.Type = PacketType.WORKSTATION;
                pPacket.Command = PacketCommand.APPLIST;
                pPacket.Operation = StateOperation.ADD;
                pPacket.FromClassRoom = null;
                pPacket.AddData(pList);
                Utils.Communication.SendToUser(m_pReceivedPacket.Sender, pPacket);
            }
            else
            {
                IUser pUser = m_pReceivedPacket.Sender;
                CMCApplicationList list = m_pReceivedPacket[0] as CMCApplicationList;
                Utils.Events.RaiseApplicationListReceived(pUser, list);
            }
        }//end method GetAppList

        /// <summary>
        /// The property bag at index 0 is converted to a CMCPropertyBag before going to the
        /// workstation.
        /// </summary>
        private void ShutdownCommand()
        {
            CMCCommon.CMCPropertyBag pBag = Converting.PropertyBagToCMC(m_pReceivedPacket[0] as IPropertyBag);
            Utils.Camelot.Workstation.CMCProcessUtilPropertySet(pBag, 3);
        }
        /// <summary>
        /// A payload that isn't a LicenseReply raises the event with null.
        /// </summary>
        private void ProcessLicenseReply()
        {
            Events.LicenseReply packet = m_pReceivedPacket[0] as Events.LicenseReply;
            Utils.Events.RaiseLicenseEvent(packet);
        }

        /// <summary>
        /// Undoes the Utils.AddResource registration made in the constructor.
        /// </summary>
        private void Cleanup()
        {
            LoggerClient.Log.LogInformation("STM", new string[] { "LOG_EXIT" });
            Utils.RemoveResource(this);
        }

        /// <summary>
        /// Cleanup runs only on explicit disposal, when a_bDisposing is true.
        /// </summary>
        protected virtual void Dispose(Boolean a_bDisposing)
        {
            if (a_bDisposing)
            {
                Cleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
