using System.Windows.Forms;
using CMCCommon;
using STM.Enums;
using STM.Events;
using STM.Objects;
using STM.OperationInterfaces;

namespace STM
{
    /// <summary>
    /// The state manager: connection, login and the operation interfaces.
    /// </summary>
    public interface IStateManager
    {
        IStateManager Interface { get; }
        IStateManagerEvents Events { get; }
        ICommonOperations CommonOperationsInterface { get; }
        IAudioOperations AudioOperationsInterface { get; }
        IScreenOperations ScreenOperationsInterface { get; }
        IWorkstationOperations WorkstationOperationsInterface { get; }
        IBrowserOperations BrowserOperationsInterface { get; }
        IWebcamOperations WebcamOperationsInterface { get; }
        IMarkerOperations MarkerOperationsInterface { get; }
        IPlayerOperations PlayerOperationsInterface { get; }
        IMixerOperations MixerOperationsInterface { get; }
        IFileOperations FileOperationsInterface { get; }
        IStreamerOperations StreamerOperationsInterface { get; }
        IWhiteboardOperations WhiteboardOperationsInterface { get; }
        IUpdateOperations UpdateOperationsInterface { get; }
        IPollQueryOperations PollQueryOperationsInterface { get; }
        IRelayOperations RelayOperationsInterface { get; }
        bool Initialize(Form a_Form, CMCUtilityInfoBag a_pUtilities, bool a_bMultipleInstance);
        bool Connect(UserType a_UserType, bool a_bRandomDomain);
        bool Connect(UserType a_UserType, string a_strDomainPostfix);
        bool Connect(UserType a_UserType, string a_strAddress, bool a_bRandomDomain);
        bool Connect(UserType a_UserType, string a_strAddress, string a_strDomainPostfix);
        bool Connect(UserType a_UserType, string a_strAddress, bool a_bRandomDomain, AddressType a_AddressType);
        bool Connect(UserType a_UserType, string a_strAddress, string a_strDomainPostfix, AddressType a_AddressType);
        bool Disconnect();
        void ForceReconnect();
        string CrossroadName { get; set; }
        int ConnectByCrossroadName { get; set; }
        bool Login();
        bool Logout();
        bool WhoAmI(ref IUser a_pUser);
        bool Connected { get; }
        IVersionInfo Version();
        bool Shutdown();
        IClassRoom GetClassRoomInterface(string a_strName);
        IClassRoomList ClassRoomListInterface { get; }
        IClassRoom LastClassRoomInterface { get; }
    }

    /// <summary>
    /// Owner of the CMC interface.
    /// </summary>
    internal interface ICMCInterfaceOwner
    {
    }

    /// <summary>
    /// Calls from the CMC client into the state manager.
    /// </summary>
    internal interface ICMCInterface
    {
        int SendData(object a_pClassRoom, object a_pTo, object a_pData, Enums.PacketClass a_PacketClass);
        int SendData(object a_pClassRoom, object a_pTo, object a_pData, string a_strPacketClass);
        int OnClosed(object a_pClassRoom, object a_pSession);
    }

    internal interface IWhiteboardOwner
    {
    }
}
