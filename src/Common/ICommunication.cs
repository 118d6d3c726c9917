using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace STM
{
    interface ICommunication
    {
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToStateManager(Packet a_pPacket);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToUser(STM.Objects.IUser a_pUser, RawPacketSTM a_pRawPacket);

        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToUser(STM.Objects.IUser a_pUser, Packet a_pPacket);

        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToClassRoom(STM.Objects.IClassRoom a_pClassRoom, Packet a_pPacket);

        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToSession(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, Packet a_pPacket);

        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToAll(Packet a_pPacket);

        [return: MarshalAs(UnmanagedType.U1)]
        bool Send(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IItem a_pDestination, Packet a_pPacket);

        [return: MarshalAs(UnmanagedType.U1)]
        bool SendToList(STM.Objects.IUserList a_pUsers, Packet a_pPacket);
        
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendClassRoomUpdate(STM.Objects.IClassRoom a_pClassRoom, Enums.StateOperation a_StateOperation);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendClassRoomSessionUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, Enums.StateOperation a_StateOperation);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendClassRoomUserUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendClassRoomStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendSessionUserUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendSessionStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendUserStateUpdate(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, STM.Objects.IStateList a_pStateList, STM.Objects.IItem a_pRequester);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendClassRoomUpdateToUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        [return: MarshalAs(UnmanagedType.U1)]
        bool SendClassRoomSessionUpdateToUser(STM.Objects.IClassRoom a_pClassRoom, STM.Objects.ISession a_pSession, STM.Objects.IUser a_pUser, Enums.StateOperation a_StateOperation);
        
        User Me { get; set; }
        Relay MeAsRelay { get; }

        bool IAmServer { [return: MarshalAs(UnmanagedType.U1)] get; }

        User StateManager { get; set; }
        
        bool Connected { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }

        Enums.LoginStatus LoginStatus { get; set; }
        
        void StartRelayUserOperation(STM.Objects.IUser a_User);
        void EndRelayUserOperation(STM.Objects.IUser a_User);
    }
}
