namespace STM
{
    internal interface IDatabase
    {
        //Methods
        void EnterSafeSection();
        void ExitSafeSection();
        void StartRequestedModification(STM.Objects.IItem a_Item);
        void EndRequestedModification();

        bool Clear();
        bool RemoveUser(STM.Objects.IUser a_pUser);
        bool AddUser(STM.Objects.IUser a_pUser);

        User GetUser(STM.Objects.IUser a_pUser);

        bool MarkUserActive(STM.Objects.IUser a_pUser, bool a_IsActive);

        bool Contains(STM.Objects.IUser a_pUser);

        //Returns 0 for no, 1 as global, 2 as local

        /// <summary>
        /// Search the database to see if the given state exists anywhere
        /// Returns 0 if not found, 1 for global state and 2 for local state
        /// </summary>
        /// <param name="a_FindState">State to search for</param>
        /// <returns></returns>
        int HasState(STM.Objects.IStateList a_FindState);

        bool ModifyClassRoom(STM.Objects.IClassRoom a_pClassRoom, Enums.StateOperation a_StateOperation);

        bool ModifyClassRoomSession(STM.Objects.IClassRoom a_pClassRoom,  STM.Objects.ISession a_pSession, Enums.StateOperation a_StateOperation);

        bool ModifyClassRoomUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        bool ModifyClassRoomState(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IStateList a_pStateList, bool a_bSendUpdate);

        //Modifes an user/session assigned states
        bool ModifySessionUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, Enums.StateOperation a_Operation, bool a_bSendUpdate, bool a_bInitialInherit);

        bool ModifySessionUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, Enums.StateOperation a_Operation, bool a_bSendUpdate);
        bool ModifySessionState(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IStateList a_pStateList, bool a_bSendUpdate);
        bool ModifyUserState(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, STM.Objects.IStateList a_pStateList, bool a_bSendUpdate);

        /// <summary>
        /// Modifies the requested state to the given item. If the item is a user, it will use the user user list
        /// with the given class room but if the item is a relay it is not attached to the classroom in the user list
        /// (takes every user currently active with the given classroom).
        /// If no item reference is given, the user null will be the user reference
        /// </summary>
        /// <param name="a_pClassRoom"></param>
        /// <param name="a_pItem"></param>
        /// <param name="a_pStateList"></param>
        /// <returns></returns>
        bool ModifyStates(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IItem a_pItem, STM.Objects.IStateList a_pStateList);

        /// <summary>
        /// Modifies all users, regardless if they are active in the given classroom
        /// </summary>
        /// <param name="a_pClassRoom">User class room. The class room holds the user list assigned to it</param>
        /// <param name="a_pSession">User session</param>
        /// <param name="a_pStateList">State list to add</param>
        /// <param name="a_bInheriting">Alters inherit flag</param>
        /// <returns></returns>
        bool ModifyUserStates(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IStateList a_pStateList, bool a_bInheriting);

        /// <summary>
        /// Modifies all users, regardless if they are active in the given classroom
        /// </summary>
        /// <param name="a_pClassRoom">User class room. The class room holds the user list assigned to it</param>
        /// <param name="a_pStateList">State list to add</param>
        /// <param name="a_bInheriting">Alters inherit flag</param>
        /// <returns></returns>
        bool ModifyUserStates(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IStateList a_pStateList, bool a_bInheriting);

        /// <summary>
        /// Equivalent to calling ModifyUserStates with inherit flag false
        /// </summary>
        /// <param name="a_pClassRoom"></param>
        /// <param name="a_pSession"></param>
        /// <param name="a_pStateList"></param>
        /// <returns></returns>
        bool ModifyUserStates(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IStateList a_pStateList);

        /// <summary>
        /// Equivalent to calling ModifyUserStates with inherit flag false
        /// </summary>
        /// <param name="a_pClassRoom"></param>
        /// <param name="a_pStateList"></param>
        /// <returns></returns>
        bool ModifyUserStates(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IStateList a_pStateList);

        STM.Objects.IItem GetItem(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IItem a_pItem);
        
        bool QueueOperation(QueueItem a_pQueueItem);

        bool QueuedOperationsExist();

        //Properties

        /// <summary>
        /// returns the internal class room list but as an interface class
        /// </summary>
        /// <returns></returns>
        STM.Objects.IClassRoomList ClassRoomListInterface { get; }

        /// <summary>
        /// Returns the given class room but as an interface class
        /// or null if the class room isnt attached
        /// </summary>
        /// <param name="a_strName"></param>
        /// <returns></returns>
        STM.Objects.IClassRoom GetClassRoomInterface(string a_strName);

        /// <summary>
        /// Returns the internal user list but as an interface class
        /// </summary>
        /// <returns></returns>
        STM.Objects.IUserList UserListInterface { get; }

    }
}
