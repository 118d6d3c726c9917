/*
 * Builds SCREEN-type server packets for screen transfers, thumbnail transfers and property
 * updates, and sends them to the state manager through Utils.Communication. Snapshot and recording
 * requests skip the packets and go straight to Utils.Camelot.Screen. Two bags are kept between
 * calls. Global properties from SetGlobalProperties are merged into every later screen-transfer
 * start or source change. One-shot properties from the public SetProperties ride on the next
 * thumbnail start or stop and are then cleared, so they must be set just before that call.
 * Stopping a transfer whose source is the local user first ends local server-side sessions listed
 * in that user's state.
 */
using System;
using CMCCommon;
using STM.Events;
using STM.Objects;
using STM.Enums;

namespace STM
{
    internal class ScreenOperations : OperationInterfaces.IScreenOperations, IDisposable
    {
        /// <summary>
        /// One-shot bag stored by SetProperties(IPropertyBag); whichever of StartThumbnailTransfer
        /// or StopThumbnailTransfer runs next sends it and resets this to null.
        /// </summary>
        IPropertyBag m_pProperties = null;
        /// <summary>
        /// Kept until replaced; while null, the transfer start and source-change methods send the
        /// caller's bags unmerged.
        /// </summary>
        IPropertyBag m_pGlobalProperties = null;

        public ScreenOperations()
        {
        }

        public virtual IScreenEvents Events
        {
            get
            {
                // Returns the events object held by Utils, not one owned by this instance, so
                // every instance exposes the same events.
                return Utils.Events;
            }
        }

        public virtual bool SetGlobalProperties(IPropertyBag a_pProperties)
        {
            // Stores the reference as given, with no copy, and always returns true; passing null
            // turns merging off.
            m_pGlobalProperties = a_pProperties;
            return true;
        }

        /// <summary>
        /// Returns false without sending if the classroom, source or destination is null; otherwise
        /// returns whatever SendToStateManager reports for the PUT SCREENTRANSFER packet.
        /// </summary>
        public virtual bool StartScreenTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pSourceProperties, IPropertyBag a_pDestinationProperties)
        {
            Packet pPacket = new Packet();

            if (a_pClassRoom == null) return false;
            if (a_pSource == null) return false;
            if (a_pDestination == null) return false;

            // For each side, a new bag gets the global properties added first and the caller's bag
            // second. If the caller passed null, the global bag itself is sent, so that side
            // shares the stored object.
            if (m_pGlobalProperties != null)
            {
                if (a_pSourceProperties != null)
                {
                    IPropertyBag pTempProperties = new PropertyBag();

                    pTempProperties.Add(m_pGlobalProperties);
                    pTempProperties.Add(a_pSourceProperties);

                    a_pSourceProperties = pTempProperties;
                }
                else
                {
                    a_pSourceProperties = m_pGlobalProperties;
                }

                if (a_pDestinationProperties != null)
                {
                    IPropertyBag pTempProperties = new PropertyBag();

                    pTempProperties.Add(m_pGlobalProperties);
                    pTempProperties.Add(a_pDestinationProperties);

                    a_pDestinationProperties = pTempProperties;
                }
                else
                {
                    a_pDestinationProperties = m_pGlobalProperties;
                }
            }

            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.SCREEN;
            pPacket.Command = PacketCommand.SCREENTRANSFER;
            pPacket.Operation = StateOperation.PUT;

            pPacket.FromClassRoom = a_pClassRoom;

            // Payload order is source item, destination item, source bag, destination bag; a bag
            // slot can hold null when neither a global nor a caller bag exists.
            pPacket.AddData(a_pSource.SimpleItem);
            pPacket.AddData(a_pDestination.SimpleItem);

            pPacket.AddData(a_pSourceProperties);
            pPacket.AddData(a_pDestinationProperties);

            return Utils.Communication.SendToStateManager(pPacket);
        }

        public virtual bool StopScreenTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
            Packet pPacket = new Packet();

            if (a_pClassRoom == null) return false;
            if (a_pSource == null) return false;
            if (a_pDestination == null) return false;

            // Local teardown runs only when the source is this client's own identity; for any
            // other source only the DELETE packet goes out.
            if (a_pSource.Equals(Utils.Communication.Me) == true)
            {
                // The classroom is looked up again by name in the local database. A null at any
                // lookup step skips the teardown, but the packet is still sent.
                IClassRoom pLocalClassRoom = Utils.Database.GetClassRoomInterface(a_pClassRoom.Name);

                if (pLocalClassRoom != null)
                {
                    IUser pLocalUser = pLocalClassRoom.UserListInterface.GetUserInterface(Utils.Communication.Me);

                    if (pLocalUser != null)
                    {
                        IStateList pScreenTransfer = (pLocalUser.StateListInterface as StateList).GetState(Names.Screen._Transfer);

                        if (pScreenTransfer != null)
                        {
                            // Each child of the transfer state is read as one session, with its
                            // own IP entry and server flag.
                            for (int i = 0; i < pScreenTransfer.Count; i++)
                            {
                                string strPeerIP = null;

                                IStateList pIP = pScreenTransfer.GetStateListInterface(i).GetStateListInterface(Names.Screen.Transfer.IP._This);

                                // strPeerIP stays null when the IP entry is missing, has no value,
                                // or its value is not a string.
                                if ((pIP != null) && (pIP.Value != null)) strPeerIP = pIP.Value as string;

                                IStateList pIsServer = pScreenTransfer.GetStateListInterface(i).GetStateListInterface(CMCCommonDefs.CMC_SCREEN_IS_SERVER);

                                // Only sessions whose flag value equals the string "True" are
                                // stopped here; sessions with any other value are left running.
                                if ((pIsServer != null) && (pIsServer.Value != null) && (pIsServer.Value.Equals("True") == true))
                                {
                                    CMCPropertyBag pProperties = new CMCPropertyBag();

                                    pProperties.CCMAdd(CMCCommonDefs.CMC_SCREEN_IS_SERVER, new CMCPropertyValue(etPropValueType.VALUE, "True"));
                                    pProperties.CCMAdd(CMCCommonDefs.CMC_SCREEN_CONNECTION_IP, new CMCPropertyValue(etPropValueType.VALUE, strPeerIP));

                                    // The stop request names the session by the server flag and
                                    // the peer IP, which can be null from the step above.
                                    Utils.Camelot.Screen.StopScreenTransfer(pProperties);
	                            }
                            }
                        }
                    }
                }
            }

            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.SCREEN;
            pPacket.Command = PacketCommand.SCREENTRANSFER;
            // Same header as the start packet but with DELETE, and it carries only the two items,
            // no property bags.
            pPacket.Operation = StateOperation.DELETE;

            pPacket.FromClassRoom = a_pClassRoom;

            pPacket.AddData(a_pSource.SimpleItem);
            pPacket.AddData(a_pDestination.SimpleItem);

            return Utils.Communication.SendToStateManager(pPacket);
        }

        /// <summary>
        /// Returns false when the classroom or any of the three items is null; otherwise returns
        /// the send result.
        /// </summary>
        public virtual bool ChangeScreenTransferSource(IClassRoom a_pClassRoom,
                                                       IItem a_pOldSource,
                                                       IItem a_pNewSource,
                                                       IItem a_pDestination,
                                                       IPropertyBag a_pSourceProperties,
                                                       IPropertyBag a_pDestinationProperties)
        {
            Packet pPacket = new Packet();

            if (a_pClassRoom == null) return false;
            if (a_pOldSource == null) return false;
            if (a_pNewSource == null) return false;
            if (a_pDestination == null) return false;

            // Same merge as in StartScreenTransfer: global bag first, then the caller's, or the
            // global bag alone when the caller's is null.
            if (m_pGlobalProperties != null)
            {
                if (a_pSourceProperties != null)
                {
                    IPropertyBag pTempProperties = new PropertyBag();

                    pTempProperties.Add(m_pGlobalProperties);
                    pTempProperties.Add(a_pSourceProperties);

                    a_pSourceProperties = pTempProperties;
                }
                else
                {
                    a_pSourceProperties = m_pGlobalProperties;
                }

                if (a_pDestinationProperties != null)
                {
                    IPropertyBag pTempProperties = new PropertyBag();

                    pTempProperties.Add(m_pGlobalProperties);
                    pTempProperties.Add(a_pDestinationProperties);

                    a_pDestinationProperties = pTempProperties;
                }
                else
                {
                    a_pDestinationProperties = m_pGlobalProperties;
                }
            }

            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.SCREEN;
            pPacket.Command = PacketCommand.SCREENTRANSFER_CHANGE;
            pPacket.Operation = StateOperation.PUT;

            pPacket.FromClassRoom = a_pClassRoom;

            // The old source takes the first slot and the new source is appended fifth, so the
            // first four slots match the StartScreenTransfer layout.
            pPacket.AddData(a_pOldSource.SimpleItem);
            pPacket.AddData(a_pDestination.SimpleItem);

            pPacket.AddData(a_pSourceProperties);
            pPacket.AddData(a_pDestinationProperties);

            pPacket.AddData(a_pNewSource.SimpleItem);

            return Utils.Communication.SendToStateManager(pPacket);
        }

        public virtual bool StartThumbnailTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
            Packet pPacket = new Packet();

            if (a_pClassRoom == null) return false;
            if (a_pSource == null) return false;
            if (a_pDestination == null) return false;

            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.SCREEN;
            pPacket.Command = PacketCommand.THUMBNAIL;
            pPacket.Operation = StateOperation.PUT;

            pPacket.FromClassRoom = a_pClassRoom;

            pPacket.AddData(a_pSource.SimpleItem);
            pPacket.AddData(a_pDestination.SimpleItem);

            // The stored bag is attached only if one was set, then cleared before sending. It is
            // consumed even when the send fails, and later calls carry no bag unless SetProperties
            // runs again.
            if (m_pProperties != null)
            {
                pPacket.AddData(m_pProperties);

                m_pProperties = null;
            }

            return Utils.Communication.SendToStateManager(pPacket);
        }

        public virtual bool StopThumbnailTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
            Packet pPacket = new Packet();

            if (a_pClassRoom == null) return false;
            if (a_pSource == null) return false;
            if (a_pDestination == null) return false;

            pPacket.Class = PacketClass.SERVER;
            pPacket.Type = PacketType.SCREEN;
            pPacket.Command = PacketCommand.THUMBNAIL;
            pPacket.Operation = StateOperation.DELETE;

            pPacket.FromClassRoom = a_pClassRoom;

            pPacket.AddData(a_pSource.SimpleItem);
            pPacket.AddData(a_pDestination.SimpleItem);

            // Shares the same one-shot bag as StartThumbnailTransfer, so whichever call comes
            // first consumes it.
            if (m_pProperties != null)
            {
                pPacket.AddData(m_pProperties);

                m_pProperties = null;
            }

            return Utils.Communication.SendToStateManager(pPacket);
        }

        /// <summary>
        /// Sends no packet. The item is expanded into a user list, and one snapshot request of the
        /// given size is issued per user. Returns true whatever those requests do; false only for a
        /// null classroom or item.
        /// </summary>
        public virtual bool GetSnapshot(IClassRoom a_pClassRoom, IItem a_pFrom, uint a_iWidth, uint a_iHeight)
        {
            if (a_pClassRoom == null) return false;
            if (a_pFrom == null) return false;

            IUserList pFrom = Converting.ItemToUserList(a_pClassRoom, a_pFrom);

            int iCount = pFrom.Count;

            for (int i = 0; i < iCount; i++)
            {
                Utils.Camelot.Screen.GetSingleSnapshot(a_pClassRoom, pFrom.GetUserInterface(i), a_iWidth, a_iHeight);
            }

            return true;
        }

        /// <summary>
        /// Private helper that quietly does nothing when any reference argument is null and
        /// discards the send result. The packet command is always PROPERTIES; a_Command goes into
        /// the data after the bag to say which feature the properties target, followed by the set
        /// type.
        /// </summary>
        void SetProperties(IClassRoom a_pClassroom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pProperties, PacketCommand a_Command, UtilPropertySetType a_SetType)
        {
            Packet pPacket = new Packet();

            if ((a_pClassroom != null) && (a_pSource != null) && (a_pDestination != null) && (a_pProperties != null))
            {
                pPacket.Class = PacketClass.SERVER;
                pPacket.Type = PacketType.SCREEN;
                pPacket.Command = PacketCommand.PROPERTIES;
                pPacket.Operation = StateOperation.PUT;

                pPacket.FromClassRoom = a_pClassroom;

                pPacket.AddData(a_pSource.SimpleItem);
                pPacket.AddData(a_pDestination.SimpleItem);
                pPacket.AddData(a_pProperties);
                pPacket.AddData(a_Command);
                pPacket.AddData(a_SetType);

                Utils.Communication.SendToStateManager(pPacket);
            }
        }

        public virtual void SetProperties(IPropertyBag a_pProperties)
        {
            // Sets Inherit on the caller's own bag object before keeping the reference, so the
            // caller sees the change too.
            a_pProperties.Inherit = true;
            m_pProperties = a_pProperties;
        }

        public virtual void SetThumbnailProperties(IClassRoom a_pClassroom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pProperties, UtilPropertySetType a_SetType)
        {
            // The packet's command is PROPERTIES, and THUMBNAIL travels only as a data item.
            SetProperties(a_pClassroom, a_pSource, a_pDestination, a_pProperties, PacketCommand.THUMBNAIL, a_SetType);
        }

        public virtual void StartScreenRecord(string filename)
        {
            // The recording calls forward the filename unchanged, with no checks and no
            // state-manager packet.
            Utils.Camelot.Screen.StartScreenRecording(filename);
        }

        public virtual void SaveScreenRecord(string filename)
        {
            Utils.Camelot.Screen.SaveScreenRecording(filename);
        }

        public virtual void CancelScreenRecord()
        {
            Utils.Camelot.Screen.CancelScreenRecording();
        }

        /// <summary>
        /// Nothing to release: the class holds only two property-bag references.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
