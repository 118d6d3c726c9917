/*
 * Handles each incoming packet under the database's safe section. It dispatches on the packet type
 * to login and handshake handling, common requests, service receivers, relay users, or
 * ProcessUtilityCommand for any other type. m_pReceivedPacket holds the packet being handled, and
 * the helpers reply to its sender with packets built by NewReply. Requested changes go to the
 * database, which sends them on to the clients, while queries are answered directly. License
 * requests are forwarded to a ClientLicenseHandler; its replies come back through LicenseEvent,
 * and m_Licenses records the products of each user so they can be released at logout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CMCCommon;
using STM.Enums;
using STM.Events;
using STM.Objects;
using LoggerClient = Logger.LoggerClient;

namespace STM
{
    /// <summary>
    /// The state manager server, run in the Controller's process: answers the handshake, carries
    /// out each request on the master database (which pushes the changes to the clients) and
    /// answers the queries.
    /// </summary>
    internal partial class Server : IServer, IDisposable
    {
        private Object m_oLogger;
        /// <summary>
        /// Set at the start of each ProcessPacket and read by the helpers for the sender. It stays
        /// set after processing until OnLogout.
        /// </summary>
        private Packet m_pReceivedPacket;
        private ClientLicenseHandler m_pLicenses;
        /// <summary>
        /// The products each user has requested, including duplicates. FreeLicense releases these.
        /// </summary>
        private Dictionary<User, List<string>> m_Licenses = new Dictionary<User, List<string>>();
        /// <summary>
        /// Maps a receiver name (a string) to the UserList of services registered under it.
        /// </summary>
        private Hashtable m_pReceivers = new Hashtable();
        private ServiceLogic m_pServiceLogic;
        /// <summary>
        /// Counts downward to give relay users ids below zero: -1, -2 and so on. Ids are not reused
        /// while this server lives.
        /// </summary>
        private int m_iRelayUsers;

        public Server(Object a_oLogger)
        {
            // Registers itself with Utils first, so the resource and server interface exist before
            // the license handler starts.
            m_oLogger = a_oLogger;
            Utils.AddResource(this);
            Utils.ServerInterface = this;

            m_pLicenses = new ClientLicenseHandler();
            // Subscribes before Start, so replies that arrive once the handler runs reach
            // LicenseEvent. The license server host comes from STM_LICENSE_SERVER, or "localhost"
            // when that is unset.
            m_pLicenses.LicenseEvent += new ClientLicenseHandler.LicenseEventHandler(LicenseEvent);
            m_pServiceLogic = new ServiceLogic(a_oLogger);
            m_pLicenses.Start(Environment.GetEnvironmentVariable("STM_LICENSE_SERVER") ?? "localhost");
        }

        #region IServer
        public void ProcessPacket(Packet a_pPacket)
        {
            // All handling runs under the database lock, so it is serialized with every other
            // database user. The lock is released in the finally block.
            Utils.Database.EnterSafeSection();
            try
            {
                m_pReceivedPacket = a_pPacket;
                switch (a_pPacket.Type)
                {
                    case PacketType.NONE:
                        ProcessResponseCommand();
                        break;
                    case PacketType.COMMON:
                        ProcessCommonCommand();
                        break;
                    case PacketType.SERVICE:
                        ProcessServiceCommand();
                        break;
                    case PacketType.RELAY:
                        ProcessRelayCommand();
                        break;
                    default:
                        ProcessUtilityCommand();
                        break;
                }
            }
            catch (Exception e)
            {
                // Errors, including bad casts of packet data, are logged and not rethrown, so a
                // faulty packet does not stop the server.
                LoggerClient.Log.LogError("STM", "Server could not process " + a_pPacket + ": " + e);
            }
            finally
            {
                Utils.Database.ExitSafeSection();
            }
        }

        /// <summary>
        /// Announces the state manager to everyone, or answers the last who-is request.
        /// </summary>
        public bool SendStateManagerInfo(bool a_bToAll)
        {
            // Replies to the sender of the current packet. This needs m_pReceivedPacket to be set.
            Packet pPacket = NewReply(PacketType.NONE, PacketCommand.WHO_IS_STATE_MANAGER, StateOperation.GET);
            if (!a_bToAll)
                return Utils.Communication.SendToUser(m_pReceivedPacket.Sender, pPacket);

            // Only when announcing to everyone does the server add its own user to the database
            // and mark itself connected. The result reflects the send alone.
            bool bSent = Utils.Communication.SendToAll(pPacket);
            Utils.Database.AddUser(Utils.Communication.Me);
            Utils.Communication.LoginStatus = LoginStatus.CONNECTED;
            return bSent;
        }

        public void OnLogout()
        {
            // Clears the receiver registrations and the last packet. Licenses and the database are
            // left as they are.
            m_pReceivers.Clear();
            m_pReceivedPacket = null;
        }

        /// <summary>
        /// Ends the meeting: every logged in user is logged out.
        /// </summary>
        public void Logout()
        {
            // Every user in the database except the server's own receives the LOGIN DEL packet.
            Packet pPacket = NewReply(PacketType.NONE, PacketCommand.LOGIN, StateOperation.DEL);
            Utils.Communication.SendToList(Utils.Database.UserListInterface.Subtract(Utils.Communication.Me), pPacket);
        }

        public void RemoveRegisteredReceiver(IUser a_pUser)
        {
            // Removes the user from every receiver list. Lists left empty stay in the table.
            foreach (UserList pReceivers in m_pReceivers.Values)
                pReceivers.DeleteUser((User)a_pUser);
        }

        public void FreeLicense(IUser a_pUser)
        {
            // A user with no recorded products is ignored. Otherwise each product is released once
            // per recorded entry and the user is forgotten.
            List<string> pProducts;
            if (!m_Licenses.TryGetValue((User)a_pUser, out pProducts))
                return;
            foreach (string strProduct in pProducts)
                m_pLicenses.ReleaseLicense(Converting.UserToCMCClient(a_pUser), strProduct);
            m_Licenses.Remove((User)a_pUser);
        }

        public void FreeAllLicenses()
        {
            // Loops over a copy of the keys because FreeLicense removes entries, and changing a
            // Dictionary during enumeration throws.
            foreach (User pUser in new List<User>(m_Licenses.Keys))
                FreeLicense(pUser);
        }

        public Packet GetLastPacket()
        {
            return m_pReceivedPacket;
        }
        #endregion

        private static Packet NewReply(PacketType a_Type, PacketCommand a_Command, StateOperation a_Operation)
        {
            // Replies are addressed to the CLIENT class by default. DeliverObject overrides this.
            Packet pPacket = new Packet();
            pPacket.Class = PacketClass.CLIENT;
            pPacket.Type = a_Type;
            pPacket.Command = a_Command;
            pPacket.Operation = a_Operation;
            return pPacket;
        }

        #region Login
        private void ProcessResponseCommand()
        {
            // Handles NONE-type packets: the who-is handshake and login or logout.
            User pSender = m_pReceivedPacket.Sender;
            if (m_pReceivedPacket.Command == PacketCommand.WHO_IS_STATE_MANAGER)
            {
                SendStateManagerInfo(false);
            }
            else if (m_pReceivedPacket.Command == PacketCommand.LOGIN && m_pReceivedPacket.Operation == StateOperation.ADD)
            {
                LoggerClient.Log.LogInformation("STM", "User logged in " + pSender);
                // The login packet's first data item gives the user type, cast to UserType. The
                // reply carries Utils.Version.
                pSender.Type = (UserType)m_pReceivedPacket[0];
                Utils.Database.AddUser(pSender);
                Packet pPacket = NewReply(PacketType.NONE, PacketCommand.LOGIN, StateOperation.ADD);
                pPacket.AddData(Utils.Version);
                Utils.Communication.SendToUser(pSender, pPacket);
            }
            else if (m_pReceivedPacket.Command == PacketCommand.LOGIN && m_pReceivedPacket.Operation == StateOperation.DEL)
            {
                LoggerClient.Log.LogInformation("STM", "User logged out " + pSender);
                // Releases licenses and receiver registrations before the database removal, which
                // also takes the user out of every classroom.
                FreeLicense(pSender);
                RemoveRegisteredReceiver(pSender);
                Utils.Database.RemoveUser(pSender);
            }
        }
        #endregion

        #region Common commands
        private void ProcessCommonCommand()
        {
            Packet p = m_pReceivedPacket;
            // The packet's classroom resolves to the stored copy, or null. The remove flag matches
            // every operation name sharing the Delete value, such as DEL or UNSET.
            IClassRoom pClassRoom = Utils.Database.GetItem(null, p.FromClassRoom) as IClassRoom;
            bool bRemove = p.Operation == StateOperation.REMOVE;
            switch (p.Command)
            {
                case PacketCommand.CLASSROOM:
                    if (bRemove)
                        Utils.Database.ModifyClassRoom(pClassRoom, StateOperation.Delete);
                    else
                        SendClassRoom(Utils.Database.GetClassRoomInterface(p[0] as string));
                    break;
                case PacketCommand.CLASSROOM_LIST:
                    SendClassRoomList(p[0] as IPropertyBag, p[1] as IPropertyBag);
                    break;
                case PacketCommand.USER_LIST:
                    SendUserList(p[0] as IClassRoom, p[1] as IPropertyBag, p[2] as ISession);
                    break;
                case PacketCommand.CLASSROOM_SESSION:
                    SendSession(p[0] as IClassRoom, p[1] as ISession);
                    break;
                case PacketCommand.JOIN_CLASSROOM:
                    if (bRemove)
                        RemoveFromClassRoom(pClassRoom, p.Sender);
                    else
                        JoinClassRoom(p.Sender, p[0] as string, p[1] as IStateList);
                    break;
                case PacketCommand.CREATE_SESSION:
                    if (bRemove)
                        Utils.Database.ModifyClassRoomSession(pClassRoom, p[0] as ISession, StateOperation.Delete);
                    else
                        Utils.Database.ModifyClassRoomSession(pClassRoom, new Session(p[0] as string, (SessionType)p[1]), StateOperation.Set);
                    break;
                case PacketCommand.SESSION_USER:
                    // The third data item must be a boxed bool, or unboxing throws, which
                    // ProcessPacket catches and logs.
                    Utils.Database.ModifySessionUser(pClassRoom, p[0] as ISession, p[1] as IUser, bRemove ? StateOperation.Delete : StateOperation.Set, true, (bool)p[2]);
                    break;
                case PacketCommand.REMOVE_USER:
                    RemoveFromClassRoom(pClassRoom, p[0] as IUser);
                    break;
                case PacketCommand.MODIFYSTATE:
                    // Brackets the change so the sender is recorded as the creator. Service logic
                    // runs afterwards, only when the target is a user.
                    Utils.Database.StartRequestedModification(p.Sender);
                    Utils.Database.ModifyStates(pClassRoom, p[0] as IItem, p[1] as IStateList);
                    Utils.Database.EndRequestedModification();
                    if (p[0] is IUser)
                        m_pServiceLogic.ProcessCommand(pClassRoom, (IUser)p[0], p[1] as IStateList);
                    break;
                case PacketCommand.DELIVER_OBJECT:
                    // The first item is both the destination and the first payload item, and the
                    // third is the exclude-sender flag. The object goes to the GUI class as a
                    // COMMON packet.
                    DeliverObject(pClassRoom, p[0] as IItem, PacketClass.GUI, PacketType.COMMON, (bool)p[2], p[0], p[1], p.Sender);
                    break;
                case PacketCommand.DELIVER_SERVICE_OBJECT:
                    // For service objects, the third item is the destination and the fourth is the
                    // flag. The payload is the first two items, the sender and the destination.
                    DeliverObject(pClassRoom, p[2] as IItem, PacketClass.CLIENT, PacketType.SERVICE, (bool)p[3], p[0], p[1], p.Sender, p[2]);
                    break;
                case PacketCommand.LICENSE:
                    ProcessLicense(p[0] as string, bRemove);
                    break;
                case PacketCommand.LICENSESINDB:
                    m_pLicenses.AskLicensesInDB(Converting.UserToCMCClient(p.Sender));
                    break;
                case PacketCommand.LICENSECOUNTQUERY:
                    m_pLicenses.QueryLicenseCount(Converting.UserToCMCClient(p.Sender), p[0] as string);
                    break;
                default:
                    break;
            }
        }

        private void SendClassRoom(IClassRoom a_pClassRoom)
        {
            // Unknown names are ignored. The full stored classroom is sent, not its Simple form.
            if (a_pClassRoom == null)
                return;
            Packet pPacket = NewReply(PacketType.DATABASE, PacketCommand.CLASSROOM, StateOperation.GET);
            pPacket.AddData(a_pClassRoom);
            Utils.Communication.SendToUser(m_pReceivedPacket.Sender, pPacket);
        }

        private void SendSession(IClassRoom a_pClassRoom, ISession a_pSession)
        {
            // Only a session stored in the classroom is sent, as the classroom's Simple form
            // followed by the stored session.
            IItem pSession = Utils.Database.GetItem(a_pClassRoom, a_pSession);
            if (!(pSession is Session))
                return;
            Packet pPacket = NewReply(PacketType.DATABASE, PacketCommand.CLASSROOM_SESSION, StateOperation.GET);
            pPacket.AddData(a_pClassRoom.Simple);
            pPacket.AddData(pSession);
            Utils.Communication.SendToUser(m_pReceivedPacket.Sender, pPacket);
        }

        /// <summary>
        /// True when every property of the filter is a state of the item with that value.
        /// </summary>
        private static bool Matches(IItem a_pItem, IPropertyBag a_pFilter)
        {
            string strName = null;
            object value = null;
            // A null filter matches everything. Values compare by object.Equals, so a filter value
            // of boxed int 5 does not match a state holding long 5.
            for (int i = 0; a_pFilter != null && a_pFilter.Get(i, ref strName, ref value); i++)
            {
                if (!object.Equals(a_pItem.StateListInterface.GetProperty(strName), value))
                    return false;
            }
            return true;
        }

        private static UserList FilterUsers(IUserList a_pUsers, IPropertyBag a_pFilter)
        {
            UserList pList = new UserList();
            for (int i = 0; i < a_pUsers.Count; i++)
            {
                if (Matches(a_pUsers.GetUserInterface(i), a_pFilter))
                    pList.AddUser(((User)a_pUsers.GetUserInterface(i)).ToSimple());
            }
            return pList;
        }

        private void SendClassRoomList(IPropertyBag a_pClassRoomFilter, IPropertyBag a_pUserFilter)
        {
            ClassRoomList pList = new ClassRoomList();
            IClassRoomList pClassRooms = Utils.Database.ClassRoomListInterface;
            for (int i = 0; i < pClassRooms.Count; i++)
            {
                IClassRoom pClassRoom = pClassRooms.GetClassRoomInterface(i);
                // A classroom is listed if its states match the classroom filter and, when a user
                // filter is given, at least one member matches it.
                if (Matches(pClassRoom, a_pClassRoomFilter) && (a_pUserFilter == null || FilterUsers(pClassRoom.UserListInterface, a_pUserFilter).Count != 0))
                    pList.m_pClassRooms.Add(pClassRoom.Simple);
            }
            Packet pPacket = NewReply(PacketType.DATABASE, PacketCommand.CLASSROOM_LIST, StateOperation.GET);
            pPacket.AddData(pList);
            Utils.Communication.SendToUser(m_pReceivedPacket.Sender, pPacket);
        }

        private void SendUserList(IClassRoom a_pClassRoom, IPropertyBag a_pFilter, ISession a_pSession)
        {
            // The owner is the session when one is given, otherwise the classroom. Unknown owners
            // get no reply.
            IUserListOwner pOwner = Utils.Database.GetItem(a_pClassRoom, a_pSession == null ? (IItem)a_pClassRoom : a_pSession) as IUserListOwner;
            if (pOwner == null)
                return;
            Packet pPacket = NewReply(PacketType.DATABASE, PacketCommand.USER_LIST, StateOperation.GET);
            pPacket.AddData(a_pClassRoom.Simple);
            pPacket.AddData(FilterUsers(pOwner.UserListInterface, a_pFilter));
            if (a_pSession != null)
                pPacket.AddData(a_pSession.Simple);
            Utils.Communication.SendToUser(m_pReceivedPacket.Sender, pPacket);
        }

        /// <summary>
        /// Adds the sender to the classroom (created when it does not exist) with its properties as
        /// its states, and sends it the classroom, its users, sessions and states.
        /// </summary>
        private void JoinClassRoom(User pJoiner, string a_strClassRoom, IStateList a_pProperties)
        {
            if (a_strClassRoom == null)
                return;
            // A missing classroom is created. On the server ModifyClassRoom builds a fresh one
            // from the name, so it is read back again below.
            if (Utils.Database.GetClassRoomInterface(a_strClassRoom) == null)
                Utils.Database.ModifyClassRoom(new ClassRoom(a_strClassRoom), StateOperation.Set);
            ClassRoom pClassRoom = (ClassRoom)Utils.Database.GetClassRoomInterface(a_strClassRoom);
            // A joiner who is already a member is sent nothing.
            if (pClassRoom.m_pUserList.Contains(pJoiner))
                return;

            Packet pPacket = NewReply(PacketType.DATABASE, PacketCommand.CLASSROOM, StateOperation.Set);
            pPacket.AddData(pClassRoom.Simple);
            Utils.Communication.SendToUser(pJoiner, pPacket);

            // Sends the classroom, then each current member, then each session, then the classroom
            // states. The joiner is added only afterwards, so the member loop leaves it out.
            IUserUpdates pNoStates = new NoUserStates();
            for (int i = 0; i < pClassRoom.m_pUserList.Count; i++)
            {
                User pOther = (User)pClassRoom.m_pUserList.GetUserInterface(i);
                pPacket = NewReply(PacketType.DATABASE, PacketCommand.CLASSROOM_USER, StateOperation.ADD);
                pPacket.AddData(pClassRoom.Simple);
                // Member states are included only when the joiner's update info asks for user
                // states.
                pPacket.AddData(pJoiner.UpdateInfo.UserStates ? pOther.UpdateInfo.FilterStates(new AllUpdateInfo()) : pOther.UpdateInfo.FilterStates(pNoStates));
                Utils.Communication.SendToUser(pJoiner, pPacket);
            }
            foreach (Session pSession in pClassRoom.m_pSessions.m_pSessions)
                Utils.Communication.SendClassRoomSessionUpdateToUser(pClassRoom, pSession, pJoiner, StateOperation.CREATE);

            pPacket = NewReply(PacketType.DATABASE, PacketCommand.CLASSROOM_STATE, StateOperation.None);
            pPacket.AddData(pClassRoom.Simple);
            pPacket.AddData(StateModify.GetCopyAll(pClassRoom.States));
            Utils.Communication.SendToUser(pJoiner, pPacket);

            // Adding the joiner sends the membership update to all clients. The properties are
            // then applied as a change requested by the joiner.
            Utils.Database.ModifyClassRoomUser(pClassRoom, pJoiner, StateOperation.ADD);
            if (a_pProperties != null)
            {
                Utils.Database.StartRequestedModification(pJoiner);
                Utils.Database.ModifyUserState(pClassRoom, pJoiner, a_pProperties, true);
                Utils.Database.EndRequestedModification();
            }
        }

        /// <summary>
        /// Takes the user out of the classroom and its sessions and tells it the classroom is gone.
        /// </summary>
        private void RemoveFromClassRoom(IClassRoom a_pClassRoom, IUser a_pUser)
        {
            // A user who is not a member resolves to its global copy. ModifyClassRoomUser then
            // fails and no notice is sent.
            IUser pUser = Utils.Database.GetItem(a_pClassRoom, a_pUser) as IUser;
            if (Utils.Database.ModifyClassRoomUser(a_pClassRoom, pUser, StateOperation.Delete))
                Utils.Communication.SendClassRoomUpdateToUser(a_pClassRoom, pUser, StateOperation.DELETE);
        }

        /// <summary>
        /// Forwards an object to the users of the destination, without the sender when asked, as
        /// an OBJECT packet carrying the given data.
        /// </summary>
        private void DeliverObject(IClassRoom a_pClassRoom, IItem a_pDestination, PacketClass a_Class, PacketType a_Type, bool a_bRemoveSender, params object[] a_Data)
        {
            // A destination that yields no user list means nothing is sent.
            IUserList pUsers = Converting.ItemToUserList(a_pClassRoom, a_pDestination);
            if (pUsers == null)
                return;
            // The sender is left out of the receivers only when the flag asks for it.
            if (a_bRemoveSender)
                pUsers = pUsers.Subtract(m_pReceivedPacket.Sender);
            Packet pPacket = NewReply(a_Type, PacketCommand.OBJECT, StateOperation.None);
            pPacket.Class = a_Class;
            pPacket.FromClassRoom = a_pClassRoom;
            foreach (object data in a_Data)
                pPacket.AddData(data);
            Utils.Communication.SendToList(pUsers, pPacket);
        }
        #endregion

        #region Services
        private void ProcessServiceCommand()
        {
            Packet p = m_pReceivedPacket;
            // The first data item names the receiver list (only when it is a string), and the
            // second identifies the classroom.
            IClassRoom pClassRoom = Utils.Database.GetItem(null, p[1] as IClassRoom) as IClassRoom;
            UserList pReceivers = p[0] is string ? m_pReceivers[p[0]] as UserList : null;
            switch (p.Command)
            {
                case PacketCommand.OBJECT:
                    Packet pPacket = NewReply(PacketType.SERVICE, PacketCommand.OBJECT, StateOperation.None);
                    pPacket.FromClassRoom = p.FromClassRoom;
                    pPacket.AddData(p[0]);
                    pPacket.AddData(p[1]);
                    pPacket.AddData(p.Sender);
                    pPacket.AddData(null);
                    // The object goes to the named receivers with the sender and a null appended.
                    // With no receivers, the same packet returns to the sender as ERROR.
                    if (pReceivers != null && pReceivers.Count != 0)
                        Utils.Communication.SendToList(pReceivers, pPacket);
                    else
                    {
                        pPacket.Command = PacketCommand.ERROR;
                        Utils.Communication.SendToUser(p.Sender, pPacket);
                    }
                    break;
                case PacketCommand.REGISTER_RECEIVER:
                    // A list is created on first use, even when the request is a removal.
                    if (pReceivers == null)
                        m_pReceivers[p[0]] = pReceivers = new UserList();
                    if (p.Operation == StateOperation.REMOVE)
                        pReceivers.DeleteUser(p.Sender);
                    else if (!pReceivers.Contains(p.Sender))
                        pReceivers.AddUser(p.Sender);
                    break;
                case PacketCommand.MOVE_SERVICE:
                    IUser pService = Utils.Database.GetUser(p[0] as IUser);
                    if (pClassRoom == null || pService == null)
                        break;
                    // Removal takes the service out of the given session only, or out of the whole
                    // classroom when no session is given.
                    if (p.Operation == StateOperation.REMOVE)
                    {
                        if (p[2] == null)
                            RemoveFromClassRoom(pClassRoom, pService);
                        else
                            Utils.Database.ModifySessionUser(pClassRoom, p[2] as ISession, pService, StateOperation.Delete, true, false);
                        break;
                    }
                    // Joining is skipped inside JoinClassRoom for a service already in the
                    // classroom, but the session join below still runs.
                    JoinClassRoom((User)pService, pClassRoom.Name, null);
                    if (p[2] != null)
                        Utils.Database.ModifySessionUser(pClassRoom, p[2] as ISession, pService, StateOperation.Set, true, false);
                    break;
                case PacketCommand.LIST_SERVICES:
                    UserList pServices = new UserList();
                    // Lists each registered service once, as a simplified copy, however many names
                    // it is registered under.
                    foreach (UserList pList in m_pReceivers.Values)
                    {
                        for (int i = 0; i < pList.Count; i++)
                        {
                            if (!pServices.Contains(pList.GetUserInterface(i)))
                                pServices.AddUser(((User)pList.GetUserInterface(i)).ToSimple());
                        }
                    }
                    pPacket = NewReply(PacketType.SERVICE, PacketCommand.LIST_SERVICES, StateOperation.GET);
                    pPacket.AddData(pServices);
                    Utils.Communication.SendToUser(p.Sender, pPacket);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Relay users
        /// <summary>
        /// Creates or removes a virtual user of the sending relay; the relay's users have no
        /// workstation of their own, so they are numbered below zero.
        /// </summary>
        private void ProcessRelayCommand()
        {
            Packet p = m_pReceivedPacket;
            User pUser;
            // Only CREATE_USER is handled. Any operation without the Set value, which ADD and
            // SOP_ADD share, takes the removal branch.
            if (p.Command != PacketCommand.CREATE_USER)
                return;
            if (p.Operation == StateOperation.SOP_ADD)
            {
                // Uses the domain from the second data item or else the sender's, a fresh id below
                // zero, the type from the first data item and the sender's info.
                pUser = new User(p[1] as string ?? p.Sender.Domain, --m_iRelayUsers, (UserType)p[0], p.Sender.Info);
                // Parent links the user to its relay. ModifyStates and the removal check below use
                // it.
                pUser.Parent = p.Sender.Simple;
                Utils.Database.AddUser(pUser);
            }
            else
            {
                pUser = Utils.Database.GetUser(p[0] as IUser);
                // Only the relay that created the user may remove it. The reply echoes the
                // operation with the user.
                if (pUser == null || !p.Sender.Equals(pUser.Parent))
                    return;
                Utils.Database.RemoveUser(pUser);
            }
            Packet pPacket = NewReply(PacketType.RELAY, PacketCommand.CREATE_USER, p.Operation);
            pPacket.AddData(pUser);
            Utils.Communication.SendToUser(p.Sender, pPacket);
        }
        #endregion

        #region Licences
        private void ProcessLicense(string a_strProduct, bool a_bRelease)
        {
            User pUser = m_pReceivedPacket.Sender;
            List<string> pProducts;
            // The product is recorded before the handler is asked, so FreeLicense can release it
            // later. A release removes only the first matching entry.
            if (!m_Licenses.TryGetValue(pUser, out pProducts))
                m_Licenses[pUser] = pProducts = new List<string>();
            if (a_bRelease)
            {
                pProducts.Remove(a_strProduct);
                m_pLicenses.ReleaseLicense(Converting.UserToCMCClient(pUser), a_strProduct);
            }
            else
            {
                pProducts.Add(a_strProduct);
                m_pLicenses.QueryLicense(Converting.UserToCMCClient(pUser), a_strProduct);
            }
        }

        private void LicenseEvent(LicenseReply a_pReply, CMCClientAddress a_pClient)
        {
            // Replies missing either part are dropped. Otherwise the reply goes to the user
            // matching the client address as a COMMON LICENSE packet.
            if (a_pReply == null || a_pClient == null)
                return;
            Packet pPacket = NewReply(PacketType.COMMON, PacketCommand.LICENSE, StateOperation.None);
            pPacket.AddData(a_pReply);
            Utils.Communication.SendToUser(Converting.CMCClientToUser(a_pClient), pPacket);
        }
        #endregion

        protected virtual void Dispose(bool a_bDisposing)
        {
            if (a_bDisposing)
            {
                m_pLicenses.Dispose();
                m_pServiceLogic.Dispose();
                // Clears the shared server interface only if it still points to this instance.
                if (Utils.ServerInterface == this)
                    Utils.ServerInterface = null;
                Utils.RemoveResource(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
