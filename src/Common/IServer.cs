
namespace STM
{
    interface IServer
    {
        void ProcessPacket(Packet a_pPacket);

        bool SendStateManagerInfo(bool a_bToAll);

        /// <summary>
        /// Called to process packet processing and disconnecting for the server.
        /// </summary>
        void OnLogout();

        /// <summary>
        /// Server function called when the server end the current meeting
        /// </summary>
        void Logout();
        void RemoveRegisteredReceiver(STM.Objects.IUser a_pUser);
        void FreeLicense(STM.Objects.IUser a_pUser);
        void FreeAllLicenses();

        /// <summary>
        /// Gets last command packet recieved.
        /// </summary>
        /// <returns>The last command packet recieved.</returns>
        Packet GetLastPacket();
    }
}
