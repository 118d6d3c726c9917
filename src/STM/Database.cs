/*
 * Keeps the classrooms (each with its sessions and members), a global list of logged-in users and
 * a queue of pending state modifications. One lock, m_Lock, guards all of them. Because Monitor is
 * reentrant, nested calls on the same thread go through, such as ModifyClassRoomUser calling
 * ModifySessionUser, or ProcessQueue calling ModifyStates. Every state change passes through
 * ModifyItemStates, which merges the states, sends what changed and runs the operations. It then
 * drains the queue. On the server each change is also sent through Utils.Communication and
 * reported to StateEvents; on both sides Utils.Events is raised.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using STM.Enums;
using STM.Objects;

namespace STM
{
    /// <summary>
    /// The classrooms with their sessions, users and states. The state manager server keeps the
    /// master copy and pushes every change to the clients; a client mirrors what it is sent and
    /// hands the changes of its own user to the CMC controller.
    /// </summary>
    internal class Database : IDatabase, IDisposable
    {
        /// <summary>
        /// The classroom whose user states the CMC controller is applying.
        /// </summary>
        public static class UtilityProcessingData
        {
            /// <summary>
            /// Set by ModifyItemStates just before the CMC controller is called. It is static, so
            /// it is shared by every Database instance and holds the classroom of the most recent
            /// call.
            /// </summary>
            public static IClassRoom m_pClassRoom;
        }

        /// <summary>
        /// Guards the lists, the queue, m_pRequester and m_bProcessingQueue. It is taken by lock
        /// statements, by EnterSafeSection and by StartRequestedModification.
        /// </summary>
        private readonly object m_Lock = new object();
        private readonly ClassRoomList m_pClassRooms = new ClassRoomList();
        /// <summary>
        /// Holds every logged-in user, independent of classroom membership. Classrooms and sessions
        /// keep their own user lists.
        /// </summary>
        private readonly UserList m_pUsers = new UserList();
        /// <summary>
        /// Filled by QueueOperation and emptied only by ProcessQueue, which runs at the end of
        /// classroom-user, session-user and state modifications.
        /// </summary>
        private readonly Queue<QueueItem> m_pQueue = new Queue<QueueItem>();
        /// <summary>
        /// The item on whose behalf the current modification runs. It is set by
        /// StartRequestedModification, or for each queued item by ProcessQueue. ModifyItemStates
        /// reads it to stamp the creator and to pass it along with updates.
        /// </summary>
        private IItem m_pRequester;
        /// <summary>
        /// Set while ProcessQueue drains the queue, so the nested ProcessQueue calls made by the
        /// queued modifications return at once.
        /// </summary>
        private bool m_bProcessingQueue;

        /// <summary>
        /// Decides whether changes are sent to clients and whether incoming objects are copied or
        /// stored as given.
        /// </summary>
        private static bool IAmServer
        {
            get { return Utils.Communication.IAmServer; }
        }

        #region Safe section and requested modification
        /// <summary>
        /// Holds the lock across several calls. It must be paired with ExitSafeSection on the same
        /// thread, because Monitor.Exit throws SynchronizationLockException for a thread that does
        /// not own the lock.
        /// </summary>
        public void EnterSafeSection()
        {
            Monitor.Enter(m_Lock);
        }

        public void ExitSafeSection()
        {
            Monitor.Exit(m_Lock);
        }

        /// <summary>
        /// The lock is held until EndRequestedModification, so no other thread can replace
        /// m_pRequester in between. Both calls must be made on the same thread.
        /// </summary>
        public void StartRequestedModification(IItem a_Item)
        {
            Monitor.Enter(m_Lock);
            m_pRequester = a_Item;
        }

        public void EndRequestedModification()
        {
            // Clears the requester before releasing the lock, so later modifications carry no
            // creator.
            m_pRequester = null;
            Monitor.Exit(m_Lock);
        }
        #endregion

        #region Users
        /// <summary>
        /// Empties the classrooms and the queue but leaves the global user list untouched. It
        /// returns true whatever the lists held.
        /// </summary>
        public bool Clear()
        {
            lock (m_Lock)
            {
                m_pClassRooms.m_pClassRooms.Clear();
                m_pQueue.Clear();
            }
            return true;
        }

        public bool AddUser(IUser a_pUser)
        {
            lock (m_Lock)
            {
                // A duplicate add changes nothing and returns false. The cast to User throws for
                // any other IUser implementation.
                if (m_pUsers.Contains(a_pUser))
                    return false;
                m_pUsers.AddUser((User)a_pUser);
            }
            return true;
        }

        /// <summary>
        /// Removes the user from the database and from every classroom it is in.
        /// </summary>
        public bool RemoveUser(IUser a_pUser)
        {
            lock (m_Lock)
            {
                // The user is deleted from the global list whether or not it was there. The result
                // is true if it was found globally or in any classroom.
                bool bFound = m_pUsers.Contains(a_pUser);
                m_pUsers.DeleteUser((User)a_pUser);
                // Iterates a copy of the classroom list, so changes made to the list while a
                // member is being removed cannot break the loop.
                foreach (ClassRoom pClassRoom in m_pClassRooms.m_pClassRooms.ToArray())
                {
                    if (pClassRoom.m_pUserList.Contains(a_pUser))
                        bFound |= ModifyClassRoomUser(pClassRoom, a_pUser, StateOperation.Delete);
                }
                return bFound;
            }
        }

        public User GetUser(IUser a_pUser)
        {
            lock (m_Lock)
            {
                // Returns the database's own copy. The result is null for null input, for an
                // unknown user, or for an entry that is not a User.
                return a_pUser == null ? null : m_pUsers.GetUserInterface(a_pUser) as User;
            }
        }

        /// <summary>
        /// Activating adds the user to the global list; deactivating also removes it from every
        /// classroom it belongs to.
        /// </summary>
        public bool MarkUserActive(IUser a_pUser, bool a_IsActive)
        {
            return a_IsActive ? AddUser(a_pUser) : RemoveUser(a_pUser);
        }

        public bool Contains(IUser a_pUser)
        {
            lock (m_Lock)
            {
                return m_pUsers.Contains(a_pUser);
            }
        }
        #endregion

        /// <summary>
        /// Returns 1 as soon as any classroom's or session's states match, 2 if only some classroom
        /// member's states match, and 0 otherwise. For example, if a member of classroom A matches
        /// and a session of the later classroom B matches, iFound becomes 2 at A, but B's session
        /// returns 1.
        /// </summary>
        public int HasState(IStateList a_FindState)
        {
            lock (m_Lock)
            {
                int iFound = 0;
                foreach (ClassRoom pClassRoom in m_pClassRooms.m_pClassRooms)
                {
                    if (StateModify.HasState(pClassRoom.States, a_FindState))
                        return 1;
                    foreach (Session pSession in pClassRoom.m_pSessions.m_pSessions)
                    {
                        if (StateModify.HasState(pSession.States, a_FindState))
                            return 1;
                    }
                    for (int i = 0; i < pClassRoom.m_pUserList.Count; i++)
                    {
                        if (StateModify.HasState(pClassRoom.m_pUserList.GetUserInterface(i).StateListInterface, a_FindState))
                            iFound = 2;
                    }
                }
                return iFound;
            }
        }

        #region Classrooms, sessions and their users
        /// <summary>
        /// Classrooms are matched by name, so a copy received in a packet resolves to the stored
        /// object.
        /// </summary>
        private ClassRoom Find(IClassRoom a_pClassRoom)
        {
            return a_pClassRoom == null ? null : GetClassRoomInterface(a_pClassRoom.Name) as ClassRoom;
        }

        /// <summary>
        /// Delete needs an existing classroom. Any other operation adds one and fails if the
        /// classroom already exists or the argument is null.
        /// </summary>
        public bool ModifyClassRoom(IClassRoom a_pClassRoom, StateOperation a_StateOperation)
        {
            lock (m_Lock)
            {
                ClassRoom pClassRoom = Find(a_pClassRoom);
                if (a_StateOperation == StateOperation.Delete)
                {
                    if (pClassRoom == null)
                        return false;
                    // The delete update is sent while the classroom is still listed. On add, no
                    // update is sent from here.
                    if (IAmServer)
                        Utils.Communication.SendClassRoomUpdate(pClassRoom, StateOperation.Delete);
                    m_pClassRooms.m_pClassRooms.Remove(pClassRoom);
                }
                else
                {
                    if (pClassRoom != null || a_pClassRoom == null)
                        return false;
                    // The server stores a fresh classroom built from the name alone, dropping the
                    // incoming contents. A client stores the object it was given.
                    pClassRoom = IAmServer ? new ClassRoom(a_pClassRoom.Name) : (ClassRoom)a_pClassRoom;
                    m_pClassRooms.m_pClassRooms.Add(pClassRoom);
                }
                Utils.Events.RaiseClassRoomChanged(pClassRoom, a_StateOperation);
                return true;
            }
        }

        public bool ModifyClassRoomSession(IClassRoom a_pClassRoom, ISession a_pSession, StateOperation a_StateOperation)
        {
            lock (m_Lock)
            {
                ClassRoom pClassRoom = Find(a_pClassRoom);
                if (pClassRoom == null || a_pSession == null)
                    return false;
                // Sessions are matched by SessionId within the classroom. Any operation other than
                // Delete adds the session and fails if the id already exists.
                Session pSession = pClassRoom.m_pSessions.GetSessionInterface(a_pSession.SessionId) as Session;
                if (a_StateOperation == StateOperation.Delete)
                {
                    if (pSession == null)
                        return false;
                    pClassRoom.m_pSessions.m_pSessions.Remove(pSession);
                }
                else
                {
                    if (pSession != null)
                        return false;
                    pSession = (Session)a_pSession;
                    pClassRoom.m_pSessions.m_pSessions.Add(pSession);
                }
                // On the server the update is sent after the list has changed, both for adds and
                // deletes.
                if (IAmServer)
                    Utils.Communication.SendClassRoomSessionUpdate(pClassRoom, pSession, a_StateOperation);
                Utils.Events.RaiseClassRoomSessionChanged(pClassRoom, pSession, a_StateOperation);
                return true;
            }
        }

        /// <summary>
        /// Adds the user to the classroom, with states of its own there, or removes it from the
        /// classroom and its sessions.
        /// </summary>
        public bool ModifyClassRoomUser(IClassRoom a_pClassRoom, IUser a_pUser, StateOperation a_StateOperation)
        {
            lock (m_Lock)
            {
                // The user must be matched in the classroom's own list. Being in the global list
                // is not enough.
                ClassRoom pClassRoom = Find(a_pClassRoom);
                if (pClassRoom == null || a_pUser == null)
                    return false;
                User pUser = pClassRoom.m_pUserList.GetUserInterface(a_pUser) as User;
                if (a_StateOperation == StateOperation.Delete)
                {
                    if (pUser == null)
                        return false;
                    // Removes the user from each session first, with updates sent, so clients hear
                    // of the session removals before the classroom removal.
                    foreach (Session pSession in pClassRoom.m_pSessions.m_pSessions)
                    {
                        if (pSession.m_pUserList.Contains(pUser))
                            ModifySessionUser(pClassRoom, pSession, pUser, StateOperation.Delete, true);
                    }
                    // On delete, the update is sent and OnUserChanged fires while the user is
                    // still a member. The user is taken out only afterwards.
                    if (IAmServer)
                    {
                        Utils.Communication.SendClassRoomUserUpdate(pClassRoom, pUser, StateOperation.Delete);
                        StateEvents.OnUserChanged(pClassRoom, pUser, StateOperation.soRemove);
                    }
                    pClassRoom.m_pUserList.DeleteUser(pUser);
                }
                else
                {
                    if (pUser != null)
                        return false;
                    // The server stores a simplified copy of the user; a client stores the object
                    // it was given.
                    pUser = IAmServer ? ((User)a_pUser).ToSimple() : (User)a_pUser;
                    pClassRoom.m_pUserList.AddUser(pUser);
                    if (IAmServer)
                    {
                        Utils.Communication.SendClassRoomUserUpdate(pClassRoom, pUser, StateOperation.Set);
                        StateEvents.OnUserChanged(pClassRoom, pUser, StateOperation.soAdd);
                    }
                }
                // The event carries the updated member list. The queue is then drained, so
                // operations queued during this change run now.
                Utils.Events.RaiseUserListReceived(pClassRoom, pClassRoom.m_pUserList);
                ProcessQueue();
                return true;
            }
        }

        public bool ModifySessionUser(IClassRoom a_pClassRoom, ISession a_pSession, IUser a_pUser, StateOperation a_Operation, bool a_bSendUpdate, bool a_bInitialInherit)
        {
            lock (m_Lock)
            {
                // The session and the user are both resolved inside the classroom. A user who is
                // not a classroom member cannot join a session.
                ClassRoom pClassRoom = Find(a_pClassRoom);
                Session pSession = pClassRoom == null || a_pSession == null ? null : pClassRoom.m_pSessions.GetSessionInterface(a_pSession.SessionId) as Session;
                User pUser = pClassRoom == null || a_pUser == null ? null : pClassRoom.m_pUserList.GetUserInterface(a_pUser) as User;
                // Fails when adding a user already in the session or removing one who is not in
                // it. For example, with Set and the user present, true == true holds, so the call
                // returns false.
                if (pSession == null || pUser == null || pSession.m_pUserList.Contains(pUser) == (a_Operation != StateOperation.Delete))
                    return false;

                // The session inherits the states of its first user, or of this user when forced
                if (IAmServer && a_Operation != StateOperation.Delete && (a_bInitialInherit || pSession.m_pUserList.Count == 0))
                {
                    // Inheritance runs before the user is added, so Count == 0 still describes the
                    // session without this user. The inherited states are marked Set and merged
                    // into the session's own states.
                    StateList pInherited = StateModify.GetSessionInherited(pUser.States);
                    StateModify.SetOperation(pInherited, StateOperation.Set, true);
                    ModifyItemStates(pClassRoom, pSession, pInherited, a_bSendUpdate);
                }
                // On add, the user is in the session before the update and events go out. On
                // delete, the update and OnUserChanged still see the user, who is removed just
                // after.
                if (a_Operation != StateOperation.Delete)
                    pSession.m_pUserList.AddUser(pUser);
                if (IAmServer && a_bSendUpdate)
                    Utils.Communication.SendSessionUserUpdate(pClassRoom, pSession, pUser, a_Operation);
                if (IAmServer)
                    StateEvents.OnUserChanged(pClassRoom, pSession, pUser, a_Operation == StateOperation.Delete ? StateOperation.soRemove : StateOperation.soAdd);
                if (a_Operation == StateOperation.Delete)
                    pSession.m_pUserList.DeleteUser(pUser);
                Utils.Events.RaiseSessionUserListReceived(pClassRoom, pSession, pSession.m_pUserList);
                ProcessQueue();
                return true;
            }
        }

        /// <summary>
        /// Same as the overload above without forced inheritance, so the session inherits states
        /// only from its first user.
        /// </summary>
        public bool ModifySessionUser(IClassRoom a_pClassRoom, ISession a_pSession, IUser a_pUser, StateOperation a_Operation, bool a_bSendUpdate)
        {
            return ModifySessionUser(a_pClassRoom, a_pSession, a_pUser, a_Operation, a_bSendUpdate, false);
        }
        #endregion

        #region States
        public bool ModifyClassRoomState(IClassRoom a_pClassRoom, IStateList a_pStateList, bool a_bSendUpdate)
        {
            lock (m_Lock)
            {
                ClassRoom pClassRoom = Find(a_pClassRoom);
                // The classroom is both the owner and the item whose states change.
                return pClassRoom != null && ModifyItemStates(pClassRoom, pClassRoom, a_pStateList, a_bSendUpdate);
            }
        }

        public bool ModifySessionState(IClassRoom a_pClassRoom, ISession a_pSession, IStateList a_pStateList, bool a_bSendUpdate)
        {
            lock (m_Lock)
            {
                ClassRoom pClassRoom = Find(a_pClassRoom);
                IItem pSession = GetItem(pClassRoom, a_pSession);
                // GetItem may return null for an unknown session; the type check then rejects it.
                return pSession is Session && ModifyItemStates(pClassRoom, pSession, a_pStateList, a_bSendUpdate);
            }
        }

        public bool ModifyUserState(IClassRoom a_pClassRoom, IUser a_pUser, IStateList a_pStateList, bool a_bSendUpdate)
        {
            lock (m_Lock)
            {
                ClassRoom pClassRoom = Find(a_pClassRoom);
                // The user must be a member of the classroom, so a user known only globally is not
                // modified.
                User pUser = pClassRoom == null || a_pUser == null ? null : pClassRoom.m_pUserList.GetUserInterface(a_pUser) as User;
                return pUser != null && ModifyItemStates(pClassRoom, pUser, a_pStateList, a_bSendUpdate);
            }
        }

        /// <summary>
        /// Merges the states into the item's, pushes what changed to the clients (server) or to the
        /// CMC controller (the local user on a client), and finishes the operations.
        /// </summary>
        private bool ModifyItemStates(ClassRoom a_pClassRoom, IItem a_pItem, IStateList a_pStateList, bool a_bSendUpdate)
        {
            // A modifier that is not a StateList makes the call return false. The item must
            // implement IStateListAccessOwner, or the cast throws.
            StateList pModifier = a_pStateList as StateList;
            StateList pStates = ((IStateListAccessOwner)a_pItem).States;
            if (pModifier == null)
                return false;
            // On the server, a requesting user is recorded as the creator of the incoming states.
            if (IAmServer && m_pRequester is IUser)
                StateModify.SetCreator(pModifier, (IUser)m_pRequester);
            // When the merge reports failure, nothing is sent and no operations run.
            if (!StateModify.Modify(pStates, pModifier))
                return false;

            // A null result means nothing changed. Nothing is then sent and the controller is not
            // called, but operations are still processed.
            StateList pChanged = StateModify.GetFinalModified(pStates);
            if (pChanged != null && IAmServer && a_bSendUpdate)
            {
                // The send method is chosen by the item's type. Any item that is neither a
                // ClassRoom nor a Session is cast to User.
                if (a_pItem is ClassRoom)
                    Utils.Communication.SendClassRoomStateUpdate(a_pClassRoom, pChanged, m_pRequester);
                else if (a_pItem is Session)
                    Utils.Communication.SendSessionStateUpdate(a_pClassRoom, (Session)a_pItem, pChanged, m_pRequester);
                else
                    Utils.Communication.SendUserStateUpdate(a_pClassRoom, (User)a_pItem, pChanged, m_pRequester);
            }
            // Runs on server and client alike, and regardless of a_bSendUpdate, whenever the item
            // is the local user.
            if (pChanged != null && a_pItem.Equals(Utils.Communication.Me))
            {
                string strInfo = null;
                // Stored statically before the call so that code run by the controller can read
                // the classroom.
                UtilityProcessingData.m_pClassRoom = a_pClassRoom;
                Utils.CMCInterface.CMCControllerInterface.ProcessUserStateChanged(a_pClassRoom, pChanged, ref strInfo);
            }
            // Operations run after the changes have been sent. Queued modifications follow.
            StateModify.ProcessOperations(a_pClassRoom, a_pItem, pStates);
            ProcessQueue();
            return true;
        }

        /// <summary>
        /// Dispatches on the type of the stored item. Every path sends updates, and an item that
        /// resolves to nothing returns false.
        /// </summary>
        public bool ModifyStates(IClassRoom a_pClassRoom, IItem a_pItem, IStateList a_pStateList)
        {
            lock (m_Lock)
            {
                ClassRoom pClassRoom = Find(a_pClassRoom);
                IItem pItem = GetItem(pClassRoom, a_pItem);
                if (pItem is ClassRoom)
                    return ModifyClassRoomState(pClassRoom, a_pStateList, true);
                if (pItem is Session)
                    return ModifySessionState(pClassRoom, (Session)pItem, a_pStateList, true);
                if (pItem is User && ((User)pItem).Type == UserType.idRelay)
                {
                    // A relay is not in the classroom: its users there are modified
                    bool bModified = false;
                    // Each user whose Parent is the relay gets its own full copy, because
                    // ModifyItemStates stamps the creator on the list it is given. The result is
                    // true if any user changed.
                    for (int i = 0; pClassRoom != null && i < pClassRoom.m_pUserList.Count; i++)
                    {
                        IUser pUser = pClassRoom.m_pUserList.GetUserInterface(i);
                        if (pItem.Equals(pUser.Parent))
                            bModified |= ModifyUserState(pClassRoom, pUser, StateModify.GetCopyAll(a_pStateList), true);
                    }
                    return bModified;
                }
                return pItem is User && ModifyUserState(pClassRoom, (User)pItem, a_pStateList, true);
            }
        }

        public bool ModifyUserStates(IClassRoom a_pClassRoom, ISession a_pSession, IStateList a_pStateList, bool a_bInheriting)
        {
            lock (m_Lock)
            {
                // The owner is the classroom when no session is given, otherwise the session.
                IUserListOwner pOwner = a_pSession == null ? Find(a_pClassRoom) : GetItem(a_pClassRoom, a_pSession) as IUserListOwner;
                if (pOwner == null)
                    return false;
                IUserList pUsers = pOwner.UserListInterface;
                bool bModified = false;
                for (int i = 0; i < pUsers.Count; i++)
                {
                    // Each user gets a fresh copy carrying the inherit flag, so one user's merge
                    // does not affect the list given to the next.
                    StateList pCopy = StateModify.GetCopyAll(a_pStateList);
                    StateModify.SetInherit(pCopy, a_bInheriting);
                    // Session users are always classroom members (ModifySessionUser requires it),
                    // so ModifyUserState finds them in the classroom.
                    bModified |= ModifyUserState(a_pClassRoom, pUsers.GetUserInterface(i), pCopy, true);
                }
                return bModified;
            }
        }

        /// <summary>
        /// Applies the states to every classroom member.
        /// </summary>
        public bool ModifyUserStates(IClassRoom a_pClassRoom, IStateList a_pStateList, bool a_bInheriting)
        {
            return ModifyUserStates(a_pClassRoom, null, a_pStateList, a_bInheriting);
        }

        /// <summary>
        /// Applies the states to every session member without the inherit flag.
        /// </summary>
        public bool ModifyUserStates(IClassRoom a_pClassRoom, ISession a_pSession, IStateList a_pStateList)
        {
            return ModifyUserStates(a_pClassRoom, a_pSession, a_pStateList, false);
        }

        public bool ModifyUserStates(IClassRoom a_pClassRoom, IStateList a_pStateList)
        {
            return ModifyUserStates(a_pClassRoom, null, a_pStateList, false);
        }
        #endregion

        /// <summary>
        /// The database's own copy of a classroom, a session or a user of the classroom.
        /// </summary>
        public IItem GetItem(IClassRoom a_pClassRoom, IItem a_pItem)
        {
            lock (m_Lock)
            {
                // A classroom item is resolved by its own name, and a_pClassRoom is ignored.
                if (a_pItem is IClassRoom)
                    return Find((IClassRoom)a_pItem);
                ClassRoom pClassRoom = Find(a_pClassRoom);
                if (a_pItem is ISession)
                    return pClassRoom == null ? null : (IItem)pClassRoom.m_pSessions.GetSessionInterface(((ISession)a_pItem).SessionId);
                // A user is looked up first among the classroom's members and then in the global
                // list. A relay or a user outside the classroom therefore resolves to its global
                // copy.
                if (a_pItem is IUser)
                    return (pClassRoom == null ? null : pClassRoom.m_pUserList.GetUserInterface((IUser)a_pItem)) ?? GetUser((IUser)a_pItem);
                return null;
            }
        }

        #region Queued operations
        /// <summary>
        /// Only enqueues the item. It runs at the next ProcessQueue call, under the requester
        /// stored in the item. The result is always true.
        /// </summary>
        public bool QueueOperation(QueueItem a_pQueueItem)
        {
            lock (m_Lock)
            {
                m_pQueue.Enqueue(a_pQueueItem);
            }
            return true;
        }

        public bool QueuedOperationsExist()
        {
            lock (m_Lock)
            {
                return m_pQueue.Count != 0;
            }
        }

        /// <summary>
        /// Carries out the queued state modifications (raised state events), each for its requester.
        /// </summary>
        private void ProcessQueue()
        {
            // Stops nested drains: ModifyStates leads back here through ModifyItemStates. Items
            // queued meanwhile are picked up by the outer loop. Every caller already holds m_Lock.
            if (m_bProcessingQueue)
                return;
            m_bProcessingQueue = true;
            try
            {
                while (m_pQueue.Count != 0)
                {
                    QueueItem pItem = m_pQueue.Dequeue();
                    // Saves and restores the caller's requester, so each queued item runs for its
                    // own requester and the caller's requester is back in place afterwards.
                    IItem pRequester = m_pRequester;
                    m_pRequester = pItem.Requester;
                    ModifyStates(pItem.ClassRoom, pItem.Item, pItem.StateList);
                    m_pRequester = pRequester;
                }
            }
            finally
            {
                // Reset even if a modification throws, so later calls can drain the queue again.
                m_bProcessingQueue = false;
            }
        }
        #endregion

        #region Lists
        /// <summary>
        /// Returns the live list without locking. Callers that iterate it hold the lock through
        /// EnterSafeSection, as Server.ProcessPacket does.
        /// </summary>
        public IClassRoomList ClassRoomListInterface
        {
            get { return m_pClassRooms; }
        }

        /// <summary>
        /// Linear search by exact name. It returns the first match, or null if there is none.
        /// </summary>
        public IClassRoom GetClassRoomInterface(string a_strName)
        {
            lock (m_Lock)
            {
                foreach (ClassRoom pClassRoom in m_pClassRooms.m_pClassRooms)
                {
                    if (pClassRoom.Name == a_strName)
                        return pClassRoom;
                }
                return null;
            }
        }

        public IUserList UserListInterface
        {
            get { return m_pUsers; }
        }
        #endregion

        /// <summary>
        /// Disposing clears the classrooms and the queue; the global user list stays.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }
}
