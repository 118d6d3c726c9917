/*
 * Turns state-list commands into calls on Utils.Camelot for markers, a media player, file
 * transfers and folder watches, and video streams. Each class's ProcessCommand walks the children
 * of the incoming state list and hands each one to a private applier. The applier reads the
 * child's Operation, Type, Value and properties and picks the matching Camelot call. Every
 * ProcessCommand returns false. The marker and file handlers do nothing when
 * Utils.DuplicateInstance is set. The streamer also hooks streamer property changes in its
 * constructor so that a removal can stop the stream at its server.
 */
using System;
using System.Collections;
using System.Collections.Generic;


using NCommon;

namespace STM
{
    /// <summary>
    /// Starts and ends markers for the users named by each child of a state list and sets or
    /// removes marker properties.
    /// </summary>
    class CMCMarker : IDisposable
    {
        private Object m_oLogger;

        public CMCMarker(Object a_oLogger)
        {
            m_oLogger = a_oLogger;
        }

        /// <summary>
        /// Each child is either an item that resolves to users, whose markers are switched and
        /// whose own children become properties, or a bare property applied directly.
        /// </summary>
        public bool ProcessCommand(Objects.IClassRoom a_pClassRoom, Objects.IStateList a_pStateList)
        {
            // A duplicate instance applies nothing, and the caller still gets false.
            if (Utils.DuplicateInstance) return false;

            int mnIStateIndex = a_pStateList.Count;
            for (int nIStateIndex = 0; nIStateIndex < mnIStateIndex; nIStateIndex++)
            {
                Objects.IStateList StateListItem = a_pStateList.GetStateListInterface(nIStateIndex);

                // The child's Type is treated as an item and resolved against the classroom. A
                // null result, including when Type is not an IItem, sends the child down the
                // plain-property branch below.
                Objects.IUserList UserList = Converting.ItemToUserList(a_pClassRoom, StateListItem.Type as Objects.IItem);
                if (UserList != null)
                {
                    int mnUserIndex = UserList.Count;
                    for (int nUserIndex = 0; nUserIndex < mnUserIndex; nUserIndex++)
                    {
                        Objects.IUser User = UserList.GetUserInterface(nUserIndex);

                        // Only Add activates. Remove and any other operation deactivate the marker
                        // for every user in the list.
                        if (StateListItem.Operation == Enums.StateOperation.Add)
                        {

                            Logger.LoggerClient.Log.LogInformation("STM", "Start marker" + User.ToString());
                            Utils.Camelot.Marker.ActivateMarker(Converting.UserToCMCClient(User));

                        }
                        else
                        {
                            Logger.LoggerClient.Log.LogInformation("STM", "End marker" + User.ToString());
                            Utils.Camelot.Marker.InactivateMarker(Converting.UserToCMCClient(User));
                        }

                    }

                    // When properties are sent, handle them without infinite recursion
                    if (StateListItem.Count != 0)
                        SetProperties(a_pClassRoom, StateListItem);

                }
                else
                    SetProperty(a_pClassRoom, StateListItem);
            }
            return false;
        }

        /// <summary>
        /// Walks exactly one level, applying each child as a single property. A child's own
        /// children are never visited, so nesting depth cannot grow the work.
        /// </summary>
        private void SetProperties(Objects.IClassRoom a_ClassRoom, Objects.IStateList a_StateList)
        {

            int mStateListIndex = a_StateList.Count;
            for (int nStateListIndex = 0; nStateListIndex < mStateListIndex; nStateListIndex++)
            {
                Objects.IStateList StateListItem = a_StateList.GetStateListInterface(nStateListIndex);
                SetProperty(a_ClassRoom, StateListItem);
            }
        }

        /// <summary>
        /// Add sets the property keyed by Type to Value, and Remove clears it by Type. Any other
        /// operation is ignored.
        /// </summary>
        private void SetProperty(Objects.IClassRoom a_ClassRoom, Objects.IStateList a_StateList)
        {
            switch (a_StateList.Operation)
            {
                case Enums.StateOperation.Add:
                    {
                        Utils.Camelot.Marker.MarkerSetProperty(a_ClassRoom, a_StateList.Type, a_StateList.Value);

                        break;
                    }
                case Enums.StateOperation.Remove:
                    {
                        Utils.Camelot.Marker.MarkerRemoveProperty(a_ClassRoom, a_StateList.Type);

                        break;
                    }
            }
        }
    
        /// <summary>
        /// Holds no cleanup; a subclass can override it to release its own resources.
        /// </summary>
        protected virtual void Dispose(bool a_bDisposing)
		{
		}


		public void Dispose()
		{
			// Runs the overridable cleanup, then tells the garbage collector not to finalize this
			// object.
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
    }

    partial class CMCPlayer : IDisposable
    {
        private Object m_oLogger;
        private Packet m_pReceivedPacket;
        
        public CMCPlayer(Object a_oLogger)
        {
            m_oLogger = a_oLogger;
        }

        /// <summary>
        /// Applies every child except the event call in list order, then issues the event call
        /// last, so properties from the same list are set before it. If several event-call children
        /// appear, only the last one is used.
        /// </summary>
        public bool ProcessCommand(Objects.IStateList a_pStateList)
        {
            int mnIStateIndex = a_pStateList.Count;

            Objects.IStateList EventCallState = null;

            for (int nIStateIndex = 0; nIStateIndex < mnIStateIndex; nIStateIndex++)
            {
                Objects.IStateList StateListItem = a_pStateList.GetStateListInterface(nIStateIndex);
                if (StateListItem.Type.Equals(Names.Player._EventCall))
                {
                    EventCallState = StateListItem;
                    continue;
                }
                
                ApplyPlayerState(StateListItem);
            }

            ApplyEventCall(EventCallState);

            return false;
        }

        /// <summary>
        /// Skips a missing event call or one without a value. The error code starts at 0 and is
        /// passed by reference, but it is not read afterwards.
        /// </summary>
        private void ApplyEventCall(Objects.IStateList a_pEventCallState)
        {
            if (a_pEventCallState == null || a_pEventCallState.Value == null)
                return;

            TError eError = 0;
            Utils.Camelot.Player.CMCPlayerEventCall((TEventCall)a_pEventCallState.Value, ref eError, 0);
        }

        /// <summary>
        /// Type carries a numeric property id, so a Type of "12" or 12 becomes TProperty value 12.
        /// </summary>
        private Boolean ApplyPlayerState(Objects.IStateList a_pStateList)
        {
            // The type is read from the stored value before a Remove clears it, so a removal still
            // goes to the string or integer setter that matches the value.
            Type objectType = a_pStateList.Value.GetType();
            TProperty eProperty = (TProperty)Convert.ToInt32(a_pStateList.Type);
            //Type is no property, but ether Object or ObjectId
            if (eProperty == TProperty.CameCom_GroupSet)
            {
                return false;
            }

            Object Value = null;
            // On Remove the value stays null. The string setter then receives null, and the
            // integer setter receives Convert.ToInt64(null), which is 0.
            if (a_pStateList.Operation != Enums.StateOperation.Remove)
                Value = a_pStateList.Value;

            if (objectType == typeof(String))
            {
                Utils.Camelot.Player.CMCPlayerSetPropertyString(eProperty, Value as String, 0);
            }
            else
            {
                // Non-string values are widened to long; for example a bool true arrives as 1.
                Utils.Camelot.Player.CMCPlayerSetPropertyInt(eProperty, Convert.ToInt64(Value), 0);
            }

            return false;
        }

        protected virtual void Dispose(bool a_bDisposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}

    }

    /// <summary>
    /// Starts, fetches and aborts file transfers and registers listen and watch folders from
    /// state-list commands.
    /// </summary>
    class CMCFile : IDisposable
    {
        private Object m_oLogger;

        public CMCFile(Object a_oLogger)
        {
            m_oLogger = a_oLogger;
        }

        /// <summary>
        /// Each child is handled independently, in list order.
        /// </summary>
        public bool ProcessCommand(Objects.IClassRoom a_pClassRoom, Objects.IStateList a_pStateList)
        {
            if (Utils.DuplicateInstance) return false;

            int mnIStateIndex = a_pStateList.Count;
            for (int nIStateIndex = 0; nIStateIndex < mnIStateIndex; nIStateIndex++)
            {
                Objects.IStateList StateListItem = a_pStateList.GetStateListInterface(nIStateIndex);

                ApplyFileState(a_pClassRoom, StateListItem);
            }

            return false;
        }

        /// <summary>
        /// Picks one of three shapes in this order: a transfer when a File._Type property is
        /// present, otherwise a listener tree, otherwise a folder tree. A child matching none of
        /// them is ignored.
        /// </summary>
        private Boolean ApplyFileState(Objects.IClassRoom a_pClassRoom, Objects.IStateList a_pStateList)
        {
            //Imaging filetransfer
            String strType = a_pStateList.GetProperty(Names.File._Type) as String;
            if (strType != null)
            {
                if (a_pStateList.Operation == Enums.StateOperation.Add)
                {
                    Objects.IItem To = a_pStateList.GetProperty(Names.File._Destination) as Objects.IItem;
                    // Send and get are tested separately, so a type matching neither does nothing
                    // on Add.
                    if (strType.Equals(Names.File._TypeSend))
                    {
                        String strConnection = a_pStateList.GetProperty(Names.File._ConnectionType) as String;
                        bool bUnicast = false;
                        // The connection type is compared upper-cased, so "unicast" and "Unicast"
                        // both count. Anything else, or no property at all, leaves the send as
                        // non-unicast.
                        if (strConnection != null)
                            bUnicast = strConnection.ToUpper().Equals("UNICAST") == true ? true : bUnicast;

                        Utils.Camelot.File.SendFile(a_pClassRoom, To,
                            a_pStateList.GetProperty(Names.File._Share) as String,
                            a_pStateList.GetProperty(Names.File._Filename) as String,
                            a_pStateList.GetProperty(Names.File._IP) as String,
                            a_pStateList.GetProperty(Names.File._Tag),
                            bUnicast);
                    }
                    if (strType.Equals(Names.File._TypeGet))
                    {
                        Utils.Camelot.File.GetFile(a_pClassRoom, To,
                            a_pStateList.GetProperty(Names.File._Share) as String,
                            a_pStateList.GetProperty(Names.File._Filename) as String,
                            a_pStateList.GetProperty(Names.File._IP) as String,
                            a_pStateList.GetProperty(Names.File._Tag));
                    }
                }
                else if (a_pStateList.Operation == Enums.StateOperation.Remove)
                {
                    // An abort is addressed by the IP property alone; the destination, share and
                    // filename are not used.
                    Utils.Camelot.File.AbortTransfer(a_pStateList.GetProperty(Names.File._IP) as String);
                }
            } //Find set listeners
            else if (a_pStateList.Type.Equals(Names.File.Listeners._This))
            {
                // The listener tree has three levels: perspective, then area name, then object.
                // Each leaf's operation decides whether its folder listener is added or removed.
                for (int nPerspectives = 0; nPerspectives < a_pStateList.Count; nPerspectives++)
                {
                    Object oPerspective = a_pStateList.GetStateListInterface(nPerspectives).Type;

                    for (int nAreas = 0; nAreas < a_pStateList.GetStateListInterface(nPerspectives).Count; nAreas++)
                    {
                        String szArea = a_pStateList.GetStateListInterface(nPerspectives).GetStateListInterface(nAreas).Type as String;

                        for (int nUsers = 0; nUsers < a_pStateList.GetStateListInterface(nPerspectives).GetStateListInterface(nAreas).Count; nUsers++)
                        {
                            //Get Object
                            Objects.IStateList pUserStateList = a_pStateList.GetStateListInterface(nPerspectives).GetStateListInterface(nAreas).GetStateListInterface(nUsers);

                            Object oObject = pUserStateList.Type;

                            // Operations other than Add and Remove on a leaf are ignored.
                            if (pUserStateList.Operation == Enums.StateOperation.Add)
                            {
                                Utils.Camelot.File.ListenFolder(a_pClassRoom, oPerspective, oObject, szArea);
                            }//Or obvsolete
                            else if (pUserStateList.Operation == Enums.StateOperation.Remove)
                            {
                                Utils.Camelot.File.RemoveListenFolder(a_pClassRoom, oPerspective, oObject, szArea);
                            }
                        }
                    }
                }


            }
            else if (a_pStateList.Type.Equals(Names.File.Folders._This))
            {
                // The folder tree has two levels: user, then folder name. Each folder's operation
                // decides whether its watch is added or removed.
                for (int nUsers = 0; nUsers < a_pStateList.Count; nUsers++)
                {
                    Object refUser = a_pStateList.GetStateListInterface(nUsers).Type;

                    for (int nFolders = 0; nFolders < a_pStateList.GetStateListInterface(nUsers).Count; nFolders++)
                    {
                        String szFolder = a_pStateList.GetStateListInterface(nUsers).GetStateListInterface(nFolders).Type as String;

                        if (a_pStateList.GetStateListInterface(nUsers).GetStateListInterface(nFolders).Operation == Enums.StateOperation.Add)
                        {
                            Utils.Camelot.File.WatchFolder(a_pClassRoom, refUser, szFolder);
                        }
                        else if (a_pStateList.GetStateListInterface(nUsers).GetStateListInterface(nFolders).Operation == Enums.StateOperation.Remove)
                        {
                            Utils.Camelot.File.RemoveWatchFolder(a_pClassRoom, refUser, szFolder);
                        }
                    }
                }
            }
            return false;
        }

        protected virtual void Dispose(bool a_bDisposing)
		{
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
    }

    /// <summary>
    /// Shows and hides video streams by SDP address and stops a stream at its server when the
    /// stream's state is removed.
    /// </summary>
    class CMCStreamer : IDisposable
    {
        private Object m_oLogger;

        public CMCStreamer(Object a_oLogger)
        {
            m_oLogger = a_oLogger;
            // Every property change under the streamer branch is routed to StreamHandler for as
            // long as the process runs; nothing here unhooks it.
            Utils.Events.HookProperty(Names._Streamer + "/*", new Events.STMItemPropertyChanged(StreamHandler));
        }

        public bool ProcessCommand(Objects.IStateList a_pStateList)
        {
            int mnIStateIndex = a_pStateList.Count;
            for (int nIStateIndex = 0; nIStateIndex < mnIStateIndex; nIStateIndex++)
            {
                Objects.IStateList StateListItem = a_pStateList.GetStateListInterface(nIStateIndex);

                // Each child describes one stream and is shown or hidden independently.
                ApplyStreamerState(StateListItem);
            }

            return false;
        }

        private Boolean ApplyStreamerState(Objects.IStateList a_pStateList)
        {

            String strSDP = null;


            // Only inherited children whose Type is the SDP address name count; if several match,
            // the last one's value wins.
            int mOperation = a_pStateList.Count;
            for (int nOperation = 0; nOperation < mOperation; nOperation++)
            {
                Objects.IStateList Operation = a_pStateList.GetStateListInterface(nOperation);

                if (Operation.Inherit == true)
                    if ((Operation.Type as String).Equals(Names.Streamer.SDPAddress._This))
                        strSDP = Operation.Value as String;

            }
            if (a_pStateList.Operation == Enums.StateOperation.Add)
            {
                // Without an SDP address nothing is shown or hidden, whatever the operation.
                if (strSDP != null)
                {
                    Logger.LoggerClient.Log.LogInformation("STM", "Show videostream" + strSDP);
                    Utils.Camelot.Streamer.ShowStream(strSDP);
                }
            }
            else if (a_pStateList.Operation == Enums.StateOperation.Remove)
            {
                if (strSDP != null)
                {
                    Logger.LoggerClient.Log.LogInformation("STM", "Hide videostream" + strSDP);
                    Utils.Camelot.Streamer.HideStream(strSDP);
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on streamer property changes but acts only on Remove, deciding whether this process
        /// should stop the stream at its server.
        /// </summary>
        private void StreamHandler(Objects.IClassRoom a_pClassRoom, Objects.IItem a_pItem, String a_strName, Objects.IStateList a_pStateList, Enums.StateOperation a_StateOperation)
        {
            //
            //Only server and creating client stop streams
            //
 
            if (a_StateOperation == Enums.StateOperation.Remove)
            {
                // A server stops streams whose creator is no longer in the classroom user list. A
                // client stops only streams it created itself. Other processes leave the stream
                // alone.
                if ( (Utils.Communication.IAmServer == true && a_pClassRoom.UserListInterface.Contains(a_pStateList.Creator) == false) ||
                    (Utils.Communication.IAmServer == false && Utils.Communication.Me.Equals(a_pStateList.Creator)) )
                {
                    if (a_pStateList.Count >= 2) //STM ClassRoom/Streamer(Remove)/Streamer.MPEG4(0)
                    {
                        // Wraps a copy of the removed state under the streamer root so the
                        // database can be asked whether that stream state is still present.
                        StateList TempList = new StateList(Names._Streamer);
                        TempList.List.Add(StateModify.GetCopy(a_pStateList));

                        String strSDP = a_pStateList.GetProperty(Names.Streamer.SDPAddress._This) as String;
                        String strServer = a_pStateList.GetProperty(Names.Streamer.ServerAddress._This) as String;
                        // Both the SDP and server addresses are required; if either is null, only
                        // the warning below is logged.
                        if (strSDP != null && strServer!=null)
                        {
                            Hashtable pServer = null;
                            // Resolves the server address to its connection table; a null result
                            // means the server is unknown and nothing is stopped.
                            Utils.Camelot.Streamer.GetServer(strServer, ref pServer);
                            if (pServer != null)
                            {
                                // A result of 0 means the state is no longer held, so the stream
                                // is closed. Any other result leaves the stream running.
                                if (Utils.Database.HasState(TempList) == 0)
                                {
                                    Logger.LoggerClient.Log.LogInformation("STM", "Close videostream" + strSDP);

                                    Hashtable pProperty = new Hashtable();
                                    // The stop request identifies the stream by its Type, under
                                    // the SDP type key.
                                    pProperty.Add(Streamer.Properties.SDPType, a_pStateList.Type);
                                    Utils.Camelot.Streamer.StopStream(pServer, pProperty);
                                }
                            }
                        }
                        else
                        {
                            // A null address adds nothing to the concatenated text, so the message
                            // shows only the parameter that is present.
                            Logger.LoggerClient.Log.LogWarning("STM", "Could not close videostream due to missing parameters (SDP / address)" + strSDP + strServer);
                        }
                    }
                }
            }
        }

        protected virtual void Dispose(bool a_bDisposing)
		{
		}

		public void Dispose()
		{
			// Runs the overridable cleanup, then tells the garbage collector not to finalize this
			// object.
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
		}
    }
}
