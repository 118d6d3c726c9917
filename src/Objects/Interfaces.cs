using STM.Enums;

namespace STM.Objects
{
    /// <summary>
    /// An addressable item: a user, a session or a classroom.
    /// </summary>
    public interface IItem
    {
        /// <summary>A minimal copy of the item, without its states, to be sent.</summary>
        object SimpleItem { get; }
        IStateList StateListInterface { get; }
    }

    public interface IUserListOwner
    {
        IUserList UserListInterface { get; }
    }

    public interface IClassRoom : IItem, IUserListOwner
    {
        IClassRoom Simple { get; }
        string Name { get; }
        ISessionList SessionListInterface { get; }
    }

    public interface IUser : IItem
    {
        IUser Parent { get; }
        string Domain { get; }
        int WsId { get; }
        UserInfo Info { get; }
        UserUpdateInfo UpdateInfo { get; }
        IUser Simple { get; }
        UserType Type { get; }
    }

    public interface ISession : IItem, IUserListOwner
    {
        ISession Simple { get; }
        string SessionId { get; }
    }

    public interface ISessionList
    {
        ISession GetSessionInterface(string a_strSessionId);
    }

    /// <summary>
    /// A tree of states.
    /// </summary>
    public interface IStateList
    {
        int Count { get; }
        object Type { get; }
        object Value { get; }
        StateOperation Operation { get; }
        bool Inherit { get; }
        bool OnlyInherited { get; }
        bool SessionsInherit { get; }
        bool Owned { get; }
        bool LockOperation { get; }
        bool VisibleToAll { get; }
        bool MachineLevel { get; }
        bool WeakState { get; }
        bool Root { get; }
        IUser Creator { get; }
        IStateList GetStateListInterface(int a_iIndex);
        IStateList GetStateListInterface(object a_Type);
        IStateList GetStateListInterfaceByValue(object a_Value);
        IStateList GetStateInterface(string a_strName);
        object GetProperty(string a_strName);
        bool GetProperty(string a_strName, ref object a_Value);
    }

    public interface IPropertyBag
    {
        int Count { get; }
        bool Inherit { get; set; }
        bool CreateParent { get; }
        bool Get(int a_iIndex, ref string a_strName, ref object a_Value);
        void SetProperty(string a_strName, object a_Value);
        void Add(string a_strName, object a_Value);
        void Add(IPropertyBag a_pProperties);
    }

    public interface IUserList
    {
        int Count { get; }
        bool Contains(IUser a_pUser);
        IUser GetUserInterface(int a_iIndex);
        IUser GetUserInterface(IUser a_pUser);
        IUserList GetVisibleList(IUserUpdates a_pFilter);
        IUserList Subtract(IUser a_pUser);
        IUserList Subtract(IUserList a_pUsers);
    }

    public interface IClassRoomList
    {
        int Count { get; }
        IClassRoom GetClassRoomInterface(int a_iIndex);
    }

    /// <summary>
    /// What a user is sent of the others.
    /// </summary>
    public interface IUserUpdates
    {
        bool Classrooms { get; }
        bool Inherits { get; }
        bool IsVisible { get; }
        bool OwnStates { get; }
        bool Sessions { get; }
        bool UserList { get; }
        bool UserStates { get; }
    }
}
