using System;
using System.Runtime.Serialization;
using STM.Enums;
using STM.Objects;

namespace STM
{
    /// <summary>
    /// A participant, known by its domain and workstation id, with its states in a classroom.
    /// </summary>
    [Serializable]
    internal class User : IUser, IStateListOwner, IStateListAccessOwner, ISerializable
    {
        private string m_strDomain;
        private int m_iWsId;
        private UserType m_Type;
        private UserInfo m_pInfo;
        private StateList m_pStates;
        private IUser m_pParent;
        private bool m_bFromDatabase;
        [NonSerialized]
        private UserUpdateInfo m_pUpdateInfo;

        public User()
        {
            m_pStates = new StateList(Names._Root);
        }

        public User(string a_strDomain, int a_iWsId, UserInfo a_pInfo) : this()
        {
            Init(a_strDomain, a_iWsId, UserType.None, a_pInfo);
        }

        public User(string a_strDomain, int a_iWsId, UserType a_Type, UserInfo a_pInfo) : this()
        {
            Init(a_strDomain, a_iWsId, a_Type, a_pInfo);
        }

        protected User(SerializationInfo a_Info, StreamingContext a_Context)
        {
            m_strDomain = a_Info.GetString("Domain");
            m_iWsId = a_Info.GetInt32("WsId");
            m_Type = (UserType)a_Info.GetValue("Type", typeof(UserType));
            m_pInfo = (UserInfo)a_Info.GetValue("Info", typeof(UserInfo));
            m_pStates = (StateList)a_Info.GetValue("States", typeof(StateList));
            m_pParent = (IUser)a_Info.GetValue("Parent", typeof(IUser));
            m_bFromDatabase = a_Info.GetBoolean("FromDatabase");
        }

        protected void Init(string a_strDomain, int a_iWsId, UserType a_Type, UserInfo a_pInfo)
        {
            m_strDomain = a_strDomain;
            m_iWsId = a_iWsId;
            m_Type = a_Type;
            m_pInfo = a_pInfo;
        }

        public virtual void GetObjectData(SerializationInfo a_Info, StreamingContext a_Context)
        {
            a_Info.AddValue("Domain", m_strDomain);
            a_Info.AddValue("WsId", m_iWsId);
            a_Info.AddValue("Type", m_Type);
            a_Info.AddValue("Info", m_pInfo);
            a_Info.AddValue("States", m_pStates);
            a_Info.AddValue("Parent", m_pParent);
            a_Info.AddValue("FromDatabase", m_bFromDatabase);
        }

        public string Domain { get { return m_strDomain; } }
        public int WsId { get { return m_iWsId; } }
        public UserInfo Info { get { return m_pInfo; } set { m_pInfo = value; } }
        public IUser Parent { get { return m_pParent; } set { m_pParent = value; } }
        public bool FromDatabase { get { return m_bFromDatabase; } set { m_bFromDatabase = value; } }
        public StateList States { get { return m_pStates; } set { m_pStates = value; } }

        public UserType Type
        {
            get { return m_Type; }
            set
            {
                m_Type = value;
                m_pUpdateInfo = null;
            }
        }

        /// <summary>
        /// What this user is sent of the others, chosen by its type.
        /// </summary>
        public UserUpdateInfo UpdateInfo
        {
            get
            {
                if (m_pUpdateInfo == null)
                    m_pUpdateInfo = new UserUpdateInfo(this);
                return m_pUpdateInfo;
            }
        }

        public IUser Simple { get { return ToSimple(); } }
        public object SimpleItem { get { return ToSimple(); } }
        public IStateList StateListInterface { get { return m_pStates; } }

        /// <summary>
        /// A copy of the user without its states.
        /// </summary>
        public User ToSimple()
        {
            User pUser = new User(m_strDomain, m_iWsId, m_Type, m_pInfo);
            pUser.m_pParent = m_pParent;
            return pUser;
        }

        public void ProcessStateOperations(IClassRoom a_pClassRoom)
        {
            StateModify.ProcessOperations(a_pClassRoom, this, m_pStates);
        }

        public override bool Equals(object a_Compare)
        {
            IUser pUser = a_Compare as IUser;
            return pUser != null && pUser.WsId == m_iWsId && pUser.Domain == m_strDomain;
        }

        public override int GetHashCode()
        {
            return (m_strDomain ?? "").GetHashCode() ^ m_iWsId;
        }

        public override string ToString()
        {
            return string.Format("{0}/{1} ({2})", m_strDomain, m_iWsId, m_Type);
        }
    }

    /// <summary>
    /// The network information of a user.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        private object m_pCMCInfo;

        public UserInfo()
        {
        }

        internal UserInfo(object a_pCMCInfo, User a_pOwner)
        {
            m_pCMCInfo = a_pCMCInfo;
        }

        public object CMCInfo { get { return m_pCMCInfo; } }
    }

    /// <summary>
    /// What a user is sent of the others: visibility, states, and the form of itself the others get.
    /// </summary>
    public class UserUpdateInfo
    {
        private readonly User m_pUser;
        private readonly IUserUpdates m_pUpdates;

        internal UserUpdateInfo(User a_pUser)
        {
            m_pUser = a_pUser;
            switch (a_pUser.Type)
            {
                case UserType.Controller:
                case UserType.idTutor:
                    m_pUpdates = new TutorUpdateInfo();
                    break;
                case UserType.SubController:
                    m_pUpdates = new RelayUpdateInfo();
                    break;
                case UserType.Operator:
                case UserType.Admin:
                case UserType.Supervisor:
                case UserType.Commissioner:
                case UserType.Engineer:
                case UserType.ChangeManag:
                    m_pUpdates = new AdminUpdateInfo();
                    break;
                default:
                    m_pUpdates = new DefaultUpdateInfo();
                    break;
            }
        }

        public bool IsVisible { get { return m_pUpdates.IsVisible; } }
        public bool UserStates { get { return m_pUpdates.UserStates; } }
        public bool OwnStates { get { return m_pUpdates.OwnStates; } }

        /// <summary>
        /// A copy of the user with the states the filter lets through: all of them when it
        /// carries user states, otherwise only those visible to all.
        /// </summary>
        public object FilterStates(IUserUpdates a_pFilter)
        {
            User pUser = m_pUser.ToSimple();
            pUser.States = a_pFilter.UserStates ? StateModify.GetCopyAll(m_pUser.States) : StateModify.GetOnlyVisible(m_pUser.States);
            return pUser;
        }
    }
}
