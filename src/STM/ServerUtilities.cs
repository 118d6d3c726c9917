using System;
using System.Collections;
using CMCCommon;
using STM.Enums;
using STM.Objects;

namespace STM
{
    /// <summary>
    /// The utility requests (audio, screen, workstation, external applications, webcam, file,
    /// streamer, whiteboard): each becomes a state change on the users it names, made through
    /// Database.ModifyStates, which pushes it to them; each user's CMC controller applies its own.
    /// </summary>
    internal partial class Server
    {
        private int m_iAddresses;

        private void ProcessUtilityCommand()
        {
            Packet p = m_pReceivedPacket;
            IClassRoom pClassRoom = Utils.Database.GetItem(null, p.FromClassRoom) as IClassRoom;
            StateOperation op = p.Operation == StateOperation.SOP_UPDATE ? StateOperation.Set : p.Operation;
            switch (p.Type)
            {
                case PacketType.AUDIO:
                    ProcessAudioCommand(pClassRoom, p[0] as IItem, p[1] as IItem);
                    break;
                case PacketType.SCREEN:
                    ProcessScreenCommand(pClassRoom, p[0] as IItem, p[1] as IItem);
                    break;
                case PacketType.WORKSTATION:
                    ProcessWorkstationCommand(pClassRoom, op);
                    break;
                case PacketType.EXT_APP:
                    PropertyBag pApplication = new PropertyBag();
                    pApplication.Add(p[2] as IPropertyBag);
                    if (p.Command == PacketCommand.EXTERNAL_APP_START && op == StateOperation.Set)
                        pApplication.SetProperty(Names.ExternalApp._StartTime, DateTime.Now.Ticks);
                    ModifyUsers(pClassRoom, p[0] as IItem, Tree(op, pApplication, null, Names._ExternalApp, (int)p[1], p[0]));
                    break;
                case PacketType.WEBCAM:
                    ModifyUsers(pClassRoom, p[0] as IItem, Tree(op, p[2] as IPropertyBag, null, Names._Webcam, (int)p[1], p[0]));
                    break;
                case PacketType.FILE:
                    ProcessFileCommand(pClassRoom, op);
                    break;
                case PacketType.STREAMER:
                    ProcessStreamerCommand(pClassRoom, op);
                    break;
                case PacketType.WHITEBOARD:
                    IItem pDestination = p.Command == PacketCommand.JOIN ? p.Sender : p[0] as IItem;
                    ModifyUsers(pClassRoom, pDestination, Tree(op, p[1] as IPropertyBag, null, Names._Whiteboard, p[0]));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A state tree: the path's nodes under a root, the value and the properties on the last
        /// node (a path part that is null is left out), every node inherited and with the operation.
        /// </summary>
        private static StateList Tree(StateOperation a_Operation, IPropertyBag a_pProperties, object a_Value, params object[] a_Path)
        {
            StateList pRoot = new StateList(Names._Root);
            StateList pNode = pRoot;
            foreach (object type in a_Path)
            {
                if (type == null)
                    continue;
                StateList pChild = new StateList(type);
                pNode.List.Add(pChild);
                pNode = pChild;
            }
            pNode.Value = a_Value;
            if (a_pProperties != null)
                pNode.AddPropertyBag(a_pProperties);
            StateModify.SetInherit(pRoot, true);
            StateModify.SetOperation(pRoot, a_Operation, true);
            return pRoot;
        }

        /// <summary>
        /// Gives the states to each user of the destination, as requested by the sender.
        /// </summary>
        private void ModifyUsers(IClassRoom a_pClassRoom, IItem a_pDestination, StateList a_pStates)
        {
            IUserList pUsers = a_pDestination == null ? null : Converting.ItemToUserList(a_pClassRoom, a_pDestination);
            Utils.Database.StartRequestedModification(m_pReceivedPacket.Sender);
            for (int i = 0; pUsers != null && i < pUsers.Count; i++)
                Utils.Database.ModifyStates(a_pClassRoom, pUsers.GetUserInterface(i), StateModify.GetCopyAll(a_pStates));
            Utils.Database.EndRequestedModification();
        }

        /// <summary>
        /// A new multicast address for an audio group or a transfer.
        /// </summary>
        private string NextAddress()
        {
            m_iAddresses = m_iAddresses % 65535 + 1;
            return "239.255." + (m_iAddresses / 256) + "." + (m_iAddresses % 256);
        }

        #region Audio
        /// <summary>
        /// Audio/(address) on each user, with the peer (or the group) as its value: a new one starts
        /// the audio, a removed one ends it, properties under it are applied.
        /// </summary>
        private void ProcessAudioCommand(IClassRoom a_pClassRoom, IItem a_pFirst, IItem a_pSecond)
        {
            Packet p = m_pReceivedPacket;
            bool bGroup = a_pSecond == null || p.Command == PacketCommand.JOIN || p.Command == PacketCommand.PROPERTIES_SESSION;
            string strAddress = bGroup ? AudioAddress(a_pClassRoom, a_pFirst, a_pFirst) : AudioAddress(a_pClassRoom, a_pFirst, a_pSecond);
            switch (p.Command)
            {
                case PacketCommand.DISCUSS:
                case PacketCommand.MONITOR:
                case PacketCommand.INSTRUCT:
                    if (a_pSecond == null)
                        ModifyUsers(a_pClassRoom, a_pFirst, Tree(StateOperation.Set, p[1] as IPropertyBag, a_pFirst, Names._Audio, NextAddress()));
                    else
                        AudioPair(a_pClassRoom, a_pFirst, a_pSecond, StateOperation.Set, NextAddress(), p[2] as IPropertyBag, p[3] as IPropertyBag);
                    break;
                case PacketCommand.SIPCALL:
                    AudioPair(a_pClassRoom, a_pFirst, a_pSecond, StateOperation.Set, p[2] as string, null, null);
                    break;
                case PacketCommand.JOIN:
                    if (strAddress != null)
                        ModifyUsers(a_pClassRoom, p.Sender, Tree(p.Operation, p[1] as IPropertyBag, a_pFirst.SimpleItem, Names._Audio, strAddress));
                    break;
                case PacketCommand.NONE:
                    if (a_pSecond != null)
                        AudioPair(a_pClassRoom, a_pFirst, a_pSecond, StateOperation.Delete, strAddress, null, null);
                    else if (strAddress != null)
                        ModifyUsers(a_pClassRoom, a_pFirst, Tree(StateOperation.Delete, null, null, Names._Audio, strAddress));
                    break;
                case PacketCommand.PROPERTIES_SESSION:
                    if (strAddress != null)
                        ModifyUsers(a_pClassRoom, a_pSecond, Tree(StateOperation.Set, p[2] as IPropertyBag, null, Names._Audio, strAddress));
                    break;
                case PacketCommand.PROPERTIES:
                    AudioPair(a_pClassRoom, a_pFirst, a_pSecond, StateOperation.Set, strAddress, p[2] as IPropertyBag, p[2] as IPropertyBag);
                    break;
                default:
                    break;
            }
        }

        private void AudioPair(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, StateOperation a_Operation, string a_strAddress, IPropertyBag a_pSourceProperties, IPropertyBag a_pDestinationProperties)
        {
            if (a_strAddress == null)
                return;
            ModifyUsers(a_pClassRoom, a_pSource, Tree(a_Operation, a_pSourceProperties, a_pDestination, Names._Audio, a_strAddress));
            ModifyUsers(a_pClassRoom, a_pDestination, Tree(a_Operation, a_pDestinationProperties, a_pSource, Names._Audio, a_strAddress));
        }

        /// <summary>
        /// The address of the audio that a user of the item has with the peer, or null.
        /// </summary>
        private static string AudioAddress(IClassRoom a_pClassRoom, IItem a_pItem, IItem a_pPeer)
        {
            IUserList pUsers = a_pItem == null || a_pPeer == null ? null : Converting.ItemToUserList(a_pClassRoom, a_pItem);
            for (int i = 0; pUsers != null && i < pUsers.Count; i++)
            {
                IStateList pAudio = pUsers.GetUserInterface(i).StateListInterface.GetStateListInterface(Names._Audio);
                IStateList pEntry = pAudio == null ? null : pAudio.GetStateListInterfaceByValue(a_pPeer.SimpleItem);
                if (pEntry != null)
                    return pEntry.Type as string;
            }
            return null;
        }
        #endregion

        #region Screen
        /// <summary>
        /// Screen/(peer) for a transfer, Screen/Thumbnail/(peer) for a thumbnail, on the users of both
        /// ends, with the transfer's address and which end serves it.
        /// </summary>
        private void ProcessScreenCommand(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination)
        {
            Packet p = m_pReceivedPacket;
            switch (p.Command)
            {
                case PacketCommand.SCREENTRANSFER:
                case PacketCommand.THUMBNAIL:
                    string strGroup = p.Command == PacketCommand.THUMBNAIL ? Names.Screen._Thumbnail : null;
                    ScreenPair(a_pClassRoom, strGroup, a_pSource, a_pDestination, p.Operation, p[2] as IPropertyBag, p.Command == PacketCommand.THUMBNAIL ? null : p[3] as IPropertyBag);
                    break;
                case PacketCommand.SCREENTRANSFER_CHANGE:
                    ScreenPair(a_pClassRoom, null, a_pSource, a_pDestination, StateOperation.Delete, null, null);
                    ScreenPair(a_pClassRoom, null, p[4] as IItem, a_pDestination, StateOperation.Set, p[2] as IPropertyBag, p[3] as IPropertyBag);
                    break;
                case PacketCommand.PROPERTIES:
                    ScreenPair(a_pClassRoom, Names.Screen._Thumbnail, a_pSource, a_pDestination, StateOperation.None, p[2] as IPropertyBag, p[2] as IPropertyBag);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts (Set), stops (Delete) or sets the properties of (None) a transfer on both ends.
        /// </summary>
        private void ScreenPair(IClassRoom a_pClassRoom, string a_strGroup, IItem a_pSource, IItem a_pDestination, StateOperation a_Operation, IPropertyBag a_pSourceProperties, IPropertyBag a_pDestinationProperties)
        {
            string strAddress = a_Operation == StateOperation.Set ? NextAddress() : null;
            StateOperation op = a_Operation == StateOperation.None ? StateOperation.Set : a_Operation;
            ModifyUsers(a_pClassRoom, a_pSource, Tree(op, ScreenProperties(a_pSourceProperties, strAddress, true), null, Names._Screen, a_strGroup, a_pDestination));
            ModifyUsers(a_pClassRoom, a_pDestination, Tree(op, ScreenProperties(a_pDestinationProperties, strAddress, false), null, Names._Screen, a_strGroup, a_pSource));
        }

        private static IPropertyBag ScreenProperties(IPropertyBag a_pProperties, string a_strAddress, bool a_bServer)
        {
            PropertyBag pProperties = new PropertyBag();
            if (a_pProperties != null)
                pProperties.Add(a_pProperties);
            if (a_strAddress != null)
            {
                pProperties.SetProperty(Names.Screen.Transfer.IP._This, a_strAddress);
                pProperties.SetProperty(CMCCommonDefs.CMC_SCREEN_IS_SERVER, a_bServer.ToString());
            }
            return pProperties;
        }
        #endregion

        /// <summary>
        /// Workstation/(lock) = true, or Workstation/(PROGRAM, DOCUMENT or HANDOUT)/(name) with its
        /// properties; a clear removes it.
        /// </summary>
        private void ProcessWorkstationCommand(IClassRoom a_pClassRoom, StateOperation a_Operation)
        {
            Packet p = m_pReceivedPacket;
            StateList pStates;
            switch (p.Command)
            {
                case PacketCommand.LOCK_SCREEN:
                    pStates = Tree(a_Operation, null, true, Names._Workstation, CMCCommonDefs.RROBJ_WKSCTRL_PROP_LOCKED);
                    break;
                case PacketCommand.LOCK_KEYBOARD:
                    pStates = Tree(a_Operation, null, true, Names._Workstation, CMCCommonDefs.RROBJ_WKSCTRL_PROP_KEYBOARDLOCKED);
                    break;
                case PacketCommand.LOCK_MOUSE:
                    pStates = Tree(a_Operation, null, true, Names._Workstation, CMCCommonDefs.RROBJ_WKSCTRL_PROP_MOUSELOCKED);
                    break;
                default:
                    IPropertyBag pProperties = a_Operation == StateOperation.Delete ? null : p[2] as IPropertyBag;
                    pStates = Tree(a_Operation, pProperties, true, Names._Workstation, p.Command.ToString(), p[1]);
                    break;
            }
            ModifyUsers(a_pClassRoom, p[0] as IItem, pStates);
        }

        /// <summary>
        /// A transfer File/(address) on the requester, the watched folders File/Folders/(requester)/(path)
        /// on the destination's users, the listened folders File/Listeners/(requester)/(path)/(destination)
        /// on the requester.
        /// </summary>
        private void ProcessFileCommand(IClassRoom a_pClassRoom, StateOperation a_Operation)
        {
            Packet p = m_pReceivedPacket;
            switch (p.Command)
            {
                case PacketCommand.SENDFILE:
                    PropertyBag pTransfer = new PropertyBag();
                    if (p[4] is IPropertyBag)
                        pTransfer.Add((IPropertyBag)p[4]);
                    string strAddress = NextAddress();
                    pTransfer.SetProperty(Names.File._Type, p.Operation == StateOperation.SOP_UPDATE ? Names.File._TypeGet : Names.File._TypeSend);
                    pTransfer.SetProperty(Names.File._Destination, p[0]);
                    pTransfer.SetProperty(Names.File._Filename, p[1]);
                    pTransfer.SetProperty(Names.File._Share, p[2]);
                    pTransfer.SetProperty(Names.File._Tag, p[3]);
                    pTransfer.SetProperty(Names.File._IP, strAddress);
                    ModifyUsers(a_pClassRoom, p.Sender, Tree(StateOperation.Set, pTransfer, null, Names._File, strAddress));
                    break;
                case PacketCommand.WATCHFOLDER:
                    ModifyUsers(a_pClassRoom, p[0] as IItem, Tree(a_Operation, null, null, Names._File, Names.File.Folders._This, p.Sender.Simple, p[1]));
                    break;
                case PacketCommand.LISTENFOLDER:
                    ModifyUsers(a_pClassRoom, p.Sender, Tree(a_Operation, null, null, Names._File, Names.File.Listeners._This, p.Sender.Simple, p[1], p[0]));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Streamer/(stream) with its SDP and server addresses on the destination's users; a stop
        /// removes the destination's streams, a removed stream goes from every user.
        /// </summary>
        private void ProcessStreamerCommand(IClassRoom a_pClassRoom, StateOperation a_Operation)
        {
            Packet p = m_pReceivedPacket;
            if (p.Command == PacketCommand.STREAM_REMOVE)
            {
                object stream = ((Hashtable)p[1])[global::Streamer.Properties.GLOBAL_NAME];
                IClassRoomList pClassRooms = Utils.Database.ClassRoomListInterface;
                for (int i = 0; i < pClassRooms.Count; i++)
                    ModifyUsers(pClassRooms.GetClassRoomInterface(i), pClassRooms.GetClassRoomInterface(i), Tree(StateOperation.Delete, null, null, Names._Streamer, stream));
                return;
            }
            PropertyBag pStream = null;
            if (a_Operation == StateOperation.Set)
            {
                pStream = new PropertyBag();
                pStream.SetProperty(Names.Streamer.ServerAddress._This, p[1]);
                pStream.SetProperty(Names.Streamer.SDPAddress._This, p[3]);
            }
            ModifyUsers(a_pClassRoom, p[0] as IItem, Tree(a_Operation, pStream, null, Names._Streamer, p[2]));
        }
    }
}
