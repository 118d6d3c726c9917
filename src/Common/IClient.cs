/*
 * Declares client duties: packet processing, login by user type, logout handling and last-packet
 * lookup.
 */
namespace STM
{
    interface IClient
    {
        void ProcessPacket(Packet a_pPacket);
        void Login(STM.Objects.IUser a_pUser, Enums.UserType a_UserType);
        void OnLogout();
        Packet GetLastPacket();
        void WhoisStateManager();
    }
}
