/*
 * Declares the messaging side of the system: packets addressed to the state manager, one user, a
 * classroom, a session, a user list or everyone, plus typed update messages for classroom,
 * session, user and state changes. It also exposes connection facts such as the local user, the
 * state manager user, connection state and login status. Every send method returns a bool.
 */
using System.Net.Sockets;
using System.Windows.Forms;

namespace STM
{
    interface ICommunication
    {
        bool SendToStateManager(Packet a_pPacket);
        /// <summary>
        /// There are two single-user forms: this one takes an already built RawPacketSTM, and the
        /// next takes a Packet.
        /// </summary>
        bool SendToUser(STM.Objects.IUser a_pUser, RawPacketSTM a_pRawPacket);

        bool SendToUser(STM.Objects.IUser a_pUser, Packet a_pPacket);

        bool SendToClassRoom(STM.Objects.IClassRoom a_pClassRoom, Packet a_pPacket);

        bool SendToSession(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, Packet a_pPacket);

        bool SendToAll(Packet a_pPacket);

        /// <summary>
        /// Takes any item as the destination, alongside a classroom argument.
        /// </summary>
        bool Send(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IItem a_pDestination, Packet a_pPacket);

        bool SendToList(STM.Objects.IUserList a_pUsers, Packet a_pPacket);
        
        bool SendClassRoomUpdate(STM.Objects.IClassRoom a_pClassRoom, Enums.StateOperation a_StateOperation);
        bool SendClassRoomSessionUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, Enums.StateOperation a_StateOperation);
        bool SendClassRoomUserUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        /// <summary>
        /// State updates take a requester item in place of an operation.
        /// </summary>
        bool SendClassRoomStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester);
        bool SendSessionUserUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        bool SendSessionStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester);
        bool SendUserStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester);
        /// <summary>
        /// The ToUser forms add a target user to the classroom and classroom-session updates.
        /// </summary>
        bool SendClassRoomUpdateToUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        bool SendClassRoomSessionUpdateToUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        
        User Me { get; set; }
        Relay MeAsRelay { get; }

        bool IAmServer { get; }

        User StateManager { get; set; }
        
        bool Connected { get; set; }

        Enums.LoginStatus LoginStatus { get; set; }
        
        void StartRelayUserOperation(STM.Objects.IUser a_User);
        void EndRelayUserOperation(STM.Objects.IUser a_User);
    }
}
