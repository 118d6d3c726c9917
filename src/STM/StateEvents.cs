/*
 * Stores, removes and fires event triggers kept in state trees. Triggers live under an _Events
 * child of a classroom or session state list: each event name holds destination entries, and each
 * destination entry carries state to apply. AddEvent and RemoveEvent build or mark these branches.
 * OnUserChanged and ProcessEvents find _OnJoin, _OnLeave or _OnDelete branches and pass them to
 * RaiseEvent, which copies each payload, swaps alias types for the classroom, session or user
 * involved, and queues it on the database rather than applying it at once. The two custom-event
 * methods instead queue registered callbacks with argument arrays built from the changed state.
 */
using System;
using System.Windows.Forms;

namespace STM
{
    class StateEvents
    {
        /// <summary>
        /// Records a trigger under a_State as _Events, then a child named a_Event, then a child
        /// typed by a_Destination, creating each missing level, and merges a_StateList into that
        /// destination entry. Returns a full copy of the whole _Events branch, not just the
        /// destination entry.
        /// </summary>
        public static StateList AddEvent(StateList a_State, string a_Event, object a_Destination, StateList a_StateList, Enums.StateOperation a_Operation)
        {
            StateList pStateList;
            StateList pEventsList = null;
            StateList pDestEventsList = null;
            StateList pList;

            // get a copy in case the caller needs the unmodified state
            pList = a_StateList;
            // Any operation other than soNone works on a copy made with GetCopyAll(..., false),
            // leaving the caller's list untouched; with soNone the caller's own list receives the
            // inherit, operation and lock marks below and is merged as it is.
            if (a_Operation != Enums.StateOperation.soNone)
                pList = STM.StateModify.GetCopyAll(a_StateList, false);

            //state class must already have "_Events" state, but to be safe, if it doesn't exist, simply create it here.
            if ((pEventsList = a_State.GetState(STM.Names._Events)) == null)
            {
                pEventsList = new STM.StateList(STM.Names._Events);
                pEventsList.Inherit = false;
                a_State.List.Add(pEventsList);
            }

            //create event state and attach to _Events state
            if ((pStateList = pEventsList.GetState(a_Event)) == null)
            {
                pStateList = new STM.StateList(a_Event);
                pEventsList.List.Add(pStateList);
            }
            // Looks up an existing destination entry by the destination object; pDestEventsList
            // stays null when none matches.
            pStateList.GetStateList(a_Destination, ref pDestEventsList);
            // create the destination state if it doesn't exist
            if (pDestEventsList == null)
            {
                // The new entry is appended last, so it is fetched back at index Count - 1; with
                // two destinations already present it lands at index 2.
                pStateList.List.Add(new StateList(a_Destination));
                // and get its pointer
                pStateList.GetStateList(pStateList.Count - 1, ref pDestEventsList);
            }

            // The payload is flagged to inherit, also into sessions, stamped with a_Operation and
            // locked, all before Modify merges it, so the flags are in place when the merge
            // happens.
            STM.StateModify.SetInherit(pList, true);
            STM.StateModify.SetSessionsInherit(pList, true);
            STM.StateModify.SetOperation(pList, a_Operation, true);
            STM.StateModify.SetLockOperation(pList, true);
            STM.StateModify.Modify(pDestEventsList, pList);

            return STM.StateModify.GetCopyAll(pEventsList);
        }
        /// <summary>
        /// Same as the object overload, but keyed by the item's SimpleItem rather than the item
        /// itself.
        /// </summary>
        public static StateList AddEvent(StateList a_State, string a_Event, STM.Objects.IItem a_Destination, StateList a_StateList, Enums.StateOperation a_Operation)
        {
            object pDestination = a_Destination.SimpleItem;
            return AddEvent(a_State, a_Event, pDestination, a_StateList, a_Operation);
        }
        /// <summary>
        /// Passes soNone, so the caller's a_StateList itself is marked and merged rather than a
        /// copy.
        /// </summary>
        public static StateList AddEvent(StateList a_State, string a_Event, object a_Destination, StateList a_StateList)
        {
            return AddEvent(a_State, a_Event, a_Destination, a_StateList, Enums.StateOperation.soNone);
        }
        public static StateList AddEvent(StateList a_State, string a_Event, STM.Objects.IItem a_Destination, StateList a_StateList)
        {
            object pDestination = a_Destination.SimpleItem;
            return AddEvent(a_State, a_Event, pDestination, a_StateList, Enums.StateOperation.soNone);
        }
        /// <summary>
        /// Builds a fresh _Events, a_Event, destination chain holding a_StateList, marks the chain
        /// soRemove and appends it to a_State as a new child without looking for an existing
        /// _Events entry. Returns a copy of the chain.
        /// </summary>
        public static StateList RemoveEvent(StateList a_State, string a_Event, STM.Objects.IItem a_Destination, StateList a_StateList)
        {
            StateList pEventList;
            StateList pStateList;
            StateList pEventsList = null;
            
            pEventList = new StateList(STM.Names._Events);
            pStateList = new StateList(a_Event);
            pStateList.List.Add(new StateList(a_Destination));
            // The destination entry is the only child so far, so index 0 fetches it.
            pStateList.GetStateList(0,ref pEventsList);
            pEventsList.List.Add(a_StateList);
            pEventList.List.Add(pStateList);
            STM.StateModify.SetInherit(pEventList, false);
            // Runs after the chain-wide call so the payload ends up inheriting, whatever that call
            // did to it.
            STM.StateModify.SetInherit(a_StateList, true);
            STM.StateModify.SetOperation(pEventList, Enums.StateOperation.soRemove, true);
            a_State.List.Add(pEventList);
            return STM.StateModify.GetCopyAll(pEventList);
        }
        /// <summary>
        /// Fires the join or leave triggers of the classroom, or of a_Session when one is given,
        /// for a_User. Nothing happens when the classroom or user is null or no _Events branch
        /// exists.
        /// </summary>
        public static void OnUserChanged(ClassRoom a_ClassRoom, Session a_Session, User a_User, Enums.StateOperation a_Operation)
        {
            StateList pState;
            StateList pEventState = null;
            if (a_ClassRoom != null)
            {
                if (a_User != null)
                {
                    pState = a_Session == null ? a_ClassRoom.States : a_Session.States;
                    if (pState.GetStateList(Names._Events,ref pEventState))
                    {
                        // loop through all _OnJoin/_OnLeave subevents
                        int iEvents = pEventState.Count;
                        // The child count is read once before the loop, and pState is reused as
                        // the loop variable, overwriting the root chosen above.
                        for (int i=0;i<iEvents;i++)
                        {
                            pEventState.GetStateList(i,ref pState);
                            // soAdd pairs only with _OnJoin and soRemove only with _OnLeave; any
                            // other operation raises nothing.
                            if (((a_Operation == Enums.StateOperation.soAdd) && (pState.Type.Equals(Names.Events._OnJoin))) ||
                            ((a_Operation == Enums.StateOperation.soRemove) && (pState.Type.Equals(Names.Events._OnLeave))))
                                RaiseEvent(pState, a_ClassRoom, a_Session, a_User);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Classroom-level form: with no session, the classroom's own _Events branch is searched.
        /// </summary>
        public static void OnUserChanged(ClassRoom a_ClassRoom, User a_User, Enums.StateOperation a_Operation)
        {
            OnUserChanged(a_ClassRoom, null, a_User, a_Operation);
        }
        /// <summary>
        /// Fires the _OnDelete triggers held in a_State, but only when a_State itself carries
        /// soRemove; a null state or one without _Events does nothing.
        /// </summary>
        public static void ProcessEvents(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IItem a_pItem, StateList a_State)
        {
            StateList pEventState = null;
            StateList pState = null;
            STM.Objects.ISession pSession = null;
            STM.Objects.IUser pUser = null;
            if (a_State != null)
            {
                if (a_State.GetStateList(Names._Events,ref pEventState))
                {
                    // loop through all _OnDelete subevents
                    int iEvents = pEventState.Count;
                    for (int i = 0; i < iEvents; i++)
                    {
                        pEventState.GetStateList(i, ref pState);
                        if ((a_State.Operation == Enums.StateOperation.soRemove) && (pState.Type.Equals(Names.Events._OnDelete)))
                        {
                            if (a_pItem != null)
                            {
                                // The item counts as a session if it is one, otherwise as a user;
                                // a classroom or other item leaves both null, so the _Session and
                                // _User aliases then resolve to null.
                                if ((pSession = a_pItem as STM.Objects.ISession) == null)
                                {
                                    pUser = a_pItem as STM.Objects.IUser;
                                }
                            }
                            RaiseEvent(pState, a_ClassRoom, pSession, pUser);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues relay callbacks registered for a_StatePath. If a_Item is not a user it must own a
        /// user list, or nothing is queued. A registered user matches as follows: when a_DestUser
        /// is given, only that user matches; otherwise a user item must equal the registered user;
        /// otherwise the registered user must be in the item's list.
        /// </summary>
        public static void ProcessCustomRelayEvents(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IItem a_Item, STM.Objects.IUser a_DestUser, StateList a_State, string a_StatePath)
        {
            int numEvents = 0;
            int numUsers = 0;
            RelayCustomEvent[] events = STM.Utils.Events.GetRelayPropertyEvents(a_StatePath);
            object[] eventParams = null;
            STM.Objects.IUser pDestUser;
            STM.Objects.IStateList pExclusiveState = null;
            STM.Objects.IUserListOwner pDestUserList = null;
            bool bIsList = false;

            if (events != null)
            {
                if (!STM.Types.IsUser(a_Item))
                {
                    pDestUserList = a_Item as STM.Objects.IUserListOwner;
                    if (pDestUserList == null)
                        return;
                    bIsList = true;
                }

                numEvents = events.Length;
                for (int eventIndex = 0; eventIndex < numEvents; eventIndex++)
                {
                    // Users and Events are read with the same index, so each registered user pairs
                    // with the callback at its position.
                    numUsers = events[eventIndex].Users.Count;

                    for (int userIndex = 0; userIndex < numUsers; userIndex++)
                    {
                        pDestUser = events[eventIndex].Users[userIndex] as STM.Objects.IUser;

                        // if specific user is given, match it, otherwise:
                        if (a_DestUser != null)
                        {
                            // if the specified attach point matches the specified user
                            if (!((User)pDestUser).Equals(a_DestUser))
                                continue;
                        }
                        // the event must match the a_Item and the pDestUser
                        else if (!bIsList)
                        {
                            if (!((User)pDestUser).Equals(a_Item))
                                continue;
                        }
                        else
                        {
                            if (!pDestUserList.UserListInterface.Contains(pDestUser))
                                continue;
                        }


                        // The state is copied once, on the first match, and that single copy is
                        // shared by every callback queued in this call.
                        if (pExclusiveState == null)
                            pExclusiveState = STM.StateModify.GetCopyAll(a_State);

                        // A null callback slot queues nothing, though its match still triggered
                        // the copy above.
                        if (events[eventIndex].Events[userIndex] != null)
                        {
                            // notify the given target: classRoom, sender, the receiver, statePath and state
                            eventParams = new object[]
                            {
                                a_ClassRoom,
                                a_Item,
                                pDestUser,
                                a_StatePath,
                                pExclusiveState,
                                a_State.Operation
                            };
                            // Arguments go in this order: classroom, changed item, matched user,
                            // path, shared copy, operation.
                            STM.Utils.Events.CustomEventQueue.Add(events[eventIndex].Events[userIndex], eventParams);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues every callback registered for a_StatePath and the runtime type of a_Item, each
        /// with its own copy of a_State.
        /// </summary>
        public static void ProcessCustomEvents(STM.Objects.IClassRoom a_ClassRoom, STM.Objects.IItem a_Item, StateList a_State, string a_StatePath)
        {
            int numEvents = 0;
            int param;
            object[] eventParams = null;
            Type itemType = a_Item.GetType();
            CustomEvent[] events = STM.Utils.Events.GetPropertyEvents(a_StatePath, itemType);
            bool userModification = true;

            numEvents = events.Length;
            for (int eventIndex = 0; eventIndex < numEvents; eventIndex++)
            {
                // Reset for each event, because the previous event may have cleared it.
                userModification = true;
                // if event is global event and the item is a classroom, do not relay data
                if ((events[eventIndex].ItemType != null) &&
                    (events[eventIndex].ItemType.Equals(typeof(ClassRoom))))
                    userModification = false;

                if (events[eventIndex].Event != null)
                {
                    // notify the given target: classRoom, sender if any, statePath, state and operation
                    eventParams = new object[userModification ? 5 : 4];
                    eventParams[0] = a_ClassRoom;
                    param = 1;
                    if (userModification)
                    {
                        eventParams[1] = a_Item;
                        param = 2;
                    }
                    eventParams[param] = a_StatePath;
                    ++param;
                    // A fresh copy for each callback, unlike the single shared copy in
                    // ProcessCustomRelayEvents.
                    eventParams[param] = STM.StateModify.GetCopyAll(a_State);
                    eventParams[param + 1] = a_State.Operation;

                    STM.Utils.Events.CustomEventQueue.Add(events[eventIndex].Event, eventParams);
                }
            }
        }

        /// <summary>
        /// Each child of the trigger names a target through its Type, either an alias or an item,
        /// and each of its children is one state list to apply to that target. Every such list
        /// becomes its own QueueItem handed to the database queue with updates enabled and the
        /// child's creator as requester, so nothing is applied here.
        /// </summary>
        private static void RaiseEvent(StateList a_EventState, STM.Objects.IClassRoom a_ClassRoom, STM.Objects.ISession a_Session, STM.Objects.IUser a_User)
        {
            QueueItem pItem;
            StateList pEvent = null;
            int iEventsList;
            STM.Objects.IItem pEvItem;
            StateList pEvStateList = null;
            StateList pEvsStateList;
            for (int e = 0; e < a_EventState.Count; e++)
            {
                a_EventState.GetStateList(e, ref pEvent);
                pEvItem = GetEventItem(pEvent.Type, a_ClassRoom, a_Session, a_User);
                iEventsList = pEvent.Count;
                for (int i = 0; i < iEventsList; i++)
                {
                    pItem = new QueueItem();
                    pItem.Item = pEvItem;
                    pItem.ClassRoom = a_ClassRoom;
                    pEvent.GetStateList(i, ref pEvStateList);
                    // Get a copy of the statelist since the event items are filled in below
                    pEvStateList = STM.StateModify.GetCopyAll(pEvStateList);
                    // Aliases are replaced only in the copy, so the stored trigger keeps its
                    // aliases for later firings.
                    pEvsStateList = STM.StateEvents.FillEventItems(pEvStateList, a_ClassRoom, a_Session, a_User);
                    pItem.StateList = pEvsStateList;
                    pItem.SendUpdate = true;
                    pItem.Requester = pEvent.Creator;
                    STM.Utils.Database.QueueOperation(pItem);
                }
            }
        }
        /// <summary>
        /// Resolves a trigger Type: a string is an alias for the current user, session or
        /// classroom, and any other string gives null; a non-string is cast to IItem, giving null
        /// when the cast fails. An alias can still yield null, for example _Session when no session
        /// was passed.
        /// </summary>
        private static STM.Objects.IItem GetEventItem(object a_Item, STM.Objects.IClassRoom a_ClassRoom, STM.Objects.ISession a_Session, STM.Objects.IUser a_User)
        {
            string strItemAlias;
            if (a_Item.GetType().Equals(typeof(string)))
            {
                strItemAlias = a_Item as string;
                if (strItemAlias.Equals(Names.Events._User))
                    return a_User;
                else if (strItemAlias.Equals(Names.Events._Session))
                    return a_Session;
                else if (strItemAlias.Equals(Names.Events._Classroom))
                    return a_ClassRoom;
                return null;
            }
            else
            {
                try
                {
                    return (STM.Objects.IItem)a_Item;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first, replacing each alias Type with the resolved item in place;
        /// Types that resolve to null, such as unknown strings or non-items, keep their value.
        /// Returns the same list it was given.
        /// </summary>
        private static StateList FillEventItems(StateList a_EventArgs, STM.Objects.IClassRoom a_ClassRoom, STM.Objects.ISession a_Session, STM.Objects.IUser a_User)
        {
            STM.Objects.IItem pItem;
            int iStateCount;
            StateList pState = null;
            pItem = GetEventItem(a_EventArgs.Type, a_ClassRoom, a_Session, a_User);
            if(pItem != null)
                a_EventArgs.Type = pItem;
            iStateCount = a_EventArgs.Count;
            for (int i = 0; i < iStateCount; i++)
            {
                a_EventArgs.GetStateList(i, ref pState);
                FillEventItems(pState, a_ClassRoom, a_Session, a_User);
            }
            return a_EventArgs;
        }
    }
}
