using System;
using System.Collections;
using STM.Enums;
using STM.Objects;

namespace STM
{
    [Serializable]
    internal class ClassRoom : IClassRoom, IStateListOwner, IStateListAccessOwner
    {
        private string m_strName;
        private StateList m_pStates = new StateList(Names._Root);
        internal UserList m_pUserList = new UserList();
        internal SessionList m_pSessions = new SessionList();

        public ClassRoom(string a_strName)
        {
            m_strName = a_strName;
        }

        public string Name { get { return m_strName; } }
        public StateList States { get { return m_pStates; } set { m_pStates = value; } }
        public IStateList StateListInterface { get { return m_pStates; } }
        public IUserList UserListInterface { get { return m_pUserList; } }
        public ISessionList SessionListInterface { get { return m_pSessions; } }
        public IClassRoom Simple { get { return new ClassRoom(m_strName); } }
        public object SimpleItem { get { return Simple; } }

        public void ProcessStateOperations(IClassRoom a_pClassRoom)
        {
            StateModify.ProcessOperations(a_pClassRoom, this, m_pStates);
        }

        public override bool Equals(object a_Compare)
        {
            IClassRoom pClassRoom = a_Compare as IClassRoom;
            return pClassRoom != null && pClassRoom.Name == m_strName;
        }

        public override int GetHashCode()
        {
            return (m_strName ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return "ClassRoom " + m_strName;
        }
    }

    [Serializable]
    internal class Session : ISession, IStateListOwner, IStateListAccessOwner
    {
        private string m_strSessionId;
        private SessionType m_Type;
        private StateList m_pStates = new StateList(Names._Root);
        internal UserList m_pUserList = new UserList();

        public Session(string a_strSessionId, SessionType a_Type)
        {
            m_strSessionId = a_strSessionId;
            m_Type = a_Type;
        }

        public string SessionId { get { return m_strSessionId; } }
        public SessionType SessionType { get { return m_Type; } }
        public StateList States { get { return m_pStates; } set { m_pStates = value; } }
        public IStateList StateListInterface { get { return m_pStates; } }
        public IUserList UserListInterface { get { return m_pUserList; } }
        public ISession Simple { get { return new Session(m_strSessionId, m_Type); } }
        public object SimpleItem { get { return Simple; } }

        /// <summary>
        /// The form of the session sent to a user that gets it whole.
        /// </summary>
        public object ToUpdate(UserUpdateInfo a_pUpdateInfo, object a_pUnused)
        {
            return this;
        }

        public void ProcessStateOperations(IClassRoom a_pClassRoom)
        {
            StateModify.ProcessOperations(a_pClassRoom, this, m_pStates);
        }

        public override bool Equals(object a_Compare)
        {
            ISession pSession = a_Compare as ISession;
            return pSession != null && pSession.SessionId == m_strSessionId;
        }

        public override int GetHashCode()
        {
            return (m_strSessionId ?? "").GetHashCode();
        }

        public override string ToString()
        {
            return "Session " + m_strSessionId;
        }
    }

    [Serializable]
    internal class UserList : IUserList
    {
        private ArrayList m_pUsers = new ArrayList();

        public int Count { get { return m_pUsers.Count; } }

        public void AddUser(User a_pUser)
        {
            m_pUsers.Add(a_pUser);
        }

        public void DeleteUser(User a_pUser)
        {
            m_pUsers.Remove(a_pUser);
        }

        public bool GetUser(int a_iIndex, ref User a_pUser)
        {
            a_pUser = m_pUsers[a_iIndex] as User;
            return a_pUser != null;
        }

        public bool Contains(IUser a_pUser)
        {
            return m_pUsers.Contains(a_pUser);
        }

        public IUser GetUserInterface(int a_iIndex)
        {
            return (IUser)m_pUsers[a_iIndex];
        }

        public IUser GetUserInterface(IUser a_pUser)
        {
            int iIndex = m_pUsers.IndexOf(a_pUser);
            return iIndex < 0 ? null : (IUser)m_pUsers[iIndex];
        }

        /// <summary>
        /// The users that are sent what the filter lets through (user states or not).
        /// </summary>
        public IUserList GetVisibleList(IUserUpdates a_pFilter)
        {
            UserList pList = new UserList();
            foreach (User pUser in m_pUsers)
            {
                if (pUser.UpdateInfo.UserStates == a_pFilter.UserStates)
                    pList.AddUser(pUser);
            }
            return pList;
        }

        public IUserList Subtract(IUser a_pUser)
        {
            UserList pList = new UserList();
            foreach (User pUser in m_pUsers)
            {
                if (!pUser.Equals(a_pUser))
                    pList.AddUser(pUser);
            }
            return pList;
        }

        public IUserList Subtract(IUserList a_pUsers)
        {
            UserList pList = new UserList();
            foreach (User pUser in m_pUsers)
            {
                if (!a_pUsers.Contains(pUser))
                    pList.AddUser(pUser);
            }
            return pList;
        }
    }

    [Serializable]
    internal class SessionList : ISessionList
    {
        internal ArrayList m_pSessions = new ArrayList();

        public ISession GetSessionInterface(string a_strSessionId)
        {
            foreach (Session pSession in m_pSessions)
            {
                if (pSession.SessionId == a_strSessionId)
                    return pSession;
            }
            return null;
        }
    }

    [Serializable]
    internal class ClassRoomList : IClassRoomList
    {
        internal ArrayList m_pClassRooms = new ArrayList();

        public int Count { get { return m_pClassRooms.Count; } }

        public IClassRoom GetClassRoomInterface(int a_iIndex)
        {
            return (IClassRoom)m_pClassRooms[a_iIndex];
        }
    }
}
