using System.Collections;
using System.Collections.Generic;
using CMCCommon;
using NCommon;
using STM.Enums;
using STM.Events;
using STM.Objects;

namespace STM.OperationInterfaces
{
    public interface ICommonOperations
    {
        ICommonEvents Events { get; }
        ISTMUserPropertyBag UserPropertyBag { get; }
        bool GetClassRoom(string a_strClassRoom);
        bool GetClassRoomList(IPropertyBag a_pClassRoomFilter, IPropertyBag a_pUserFilter);
        bool GetSessionUserList(IClassRoom a_pClassRoom, ISession a_pSession, IPropertyBag a_pUserFilter);
        bool GetClassRoomUserList(IClassRoom a_pClassRoom, IPropertyBag a_pUserFilter);
        bool GetSession(IClassRoom a_pClassRoom, ISession a_pSession);
        bool JoinClassRoom(string a_strClassRoom, IPropertyBag a_pUserProperties);
        bool LeaveClassRoom(IClassRoom a_pClassRoom);
        bool DeleteClassRoom(IClassRoom a_pClassRoom);
        bool CreateSession(IClassRoom a_pClassRoom, string a_strSession, SessionType a_Type);
        bool DeleteSession(IClassRoom a_pClassRoom, ISession a_pSession);
        bool AddUserToSession(IClassRoom a_pClassRoom, ISession a_pSession, IUser a_pUser, bool a_bForceInitialInherit);
        bool AddUserToSession(IClassRoom a_pClassRoom, ISession a_pSession, IUser a_pUser);
        bool RemoveUserFromSession(IClassRoom a_pClassRoom, ISession a_pSession, IUser a_pUser, bool a_bForcceInherit);
        bool RemoveUserFromSession(IClassRoom a_pClassRoom, ISession a_pSession, IUser a_pUser);
        bool RemoveUser(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool SendObject(IClassRoom a_pClassRoom, IItem a_pDestination, object a_pObject, string a_Id, bool a_bRemoveMeFromDest);
        bool SendObject(IClassRoom a_pClassRoom, IItem a_pDestination, object a_pObject, string a_Id);
        bool SendObject(IClassRoom a_pClassRoom, IItem a_pDestination, object a_pObject, bool a_bRemoveMeFromDest);
        bool SendObject(IClassRoom a_pClassRoom, IItem a_pDestination, object a_pObject);
        bool SendObjectToService(object a_Object, string a_Id);
        bool RegisterService(string a_Id);
        bool UnRegisterService(string a_Id);
        bool SetState(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pProperties);
        bool RemoveState(IClassRoom a_pClassRoom, IItem a_pDestination, IStateList a_pStateList);
        bool RemoveState(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pProperties);
        bool MoveService(IUser a_Service, IClassRoom a_ToClassRoom, ISession a_ToSession);
        bool MoveService(IUser a_Service, IClassRoom a_ToClassRoom);
        bool RemoveService(IUser a_Service, IClassRoom a_ToClassRoom, ISession a_ToSession);
        bool RemoveService(IUser a_Service, IClassRoom a_ToClassRoom);
        bool ListServices();
        bool GetLicense(string a_ProductId);
        bool ReleaseLicense(string a_ProductId);
        bool LicensesInDB();
        bool QueryLicenseCount(string a_ProductId);
    }

    public interface IAudioOperations
    {
        IAudioEvents Events { get; }
        int AudioLevelInterval { set; }
        bool SetGain(double a_dDecibels);
        void Discuss(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_PropertiesSource, IPropertyBag a_PropertiesDestination);
        void Discuss(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_Properties);
        void Discuss(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        void Monitor(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_PropertiesSource, IPropertyBag a_PropertiesDestination);
        void Monitor(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_Properties);
        void Monitor(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        void Instruct(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_PropertiesSource, IPropertyBag a_PropertiesDestination);
        void Instruct(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_Properties);
        void Instruct(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        void StartSIPCall(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, string a_strSIPAddress);
        void StartAudio(IClassRoom a_pClassRoom, IPropertyBag a_Properties);
        void StartAudio(IClassRoom a_pClassRoom, ISession a_pSession, IPropertyBag a_Properties);
        void StartAudio(IClassRoom a_pClassRoom);
        void StartAudio(IClassRoom a_pClassRoom, ISession a_pSession);
        void JoinGroupAudio(IClassRoom a_pClassRoom, ISession a_pSession);
        void JoinGroupAudio(IClassRoom a_pClassRoom, ISession a_pSession, IPropertyBag a_Properties);
        void LeaveGroupAudio(IClassRoom a_pClassRoom, ISession a_pSession);
        void EndAudio(IClassRoom a_pClassRoom);
        void EndAudio(IClassRoom a_pClassRoom, ISession a_pSession);
        void EndAudio(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        bool SetAudioPropertiesUnderSession(IClassRoom a_pClassRoom, ISession a_pSession, IItem a_pDestination, IPropertyBag a_pProperties);
        bool SetProperties(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pProperties, UtilPropertySetType a_SetType);
        bool SetLocalProperties(IPropertyBag a_pProperties);
        bool SetGlobalProperties(IPropertyBag a_pProperties);
        bool IsPhoneSystemEnabled { get; }
    }

    public interface IScreenOperations
    {
        IScreenEvents Events { get; }
        bool SetGlobalProperties(IPropertyBag a_pProperties);
        bool StartScreenTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pSourceProperties, IPropertyBag a_pDestinationProperties);
        bool StopScreenTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        bool ChangeScreenTransferSource(IClassRoom a_pClassRoom, IItem a_pOldSource, IItem a_pNewSource, IItem a_pDestination, IPropertyBag a_pSourceProperties, IPropertyBag a_pDestinationProperties);
        bool StartThumbnailTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        bool StopThumbnailTransfer(IClassRoom a_pClassRoom, IItem a_pSource, IItem a_pDestination);
        bool GetSnapshot(IClassRoom a_pClassRoom, IItem a_pFrom, uint a_iWidth, uint a_iHeight);
        void SetProperties(IPropertyBag a_pProperties);
        void SetThumbnailProperties(IClassRoom a_pClassroom, IItem a_pSource, IItem a_pDestination, IPropertyBag a_pProperties, UtilPropertySetType a_SetType);
        void StartScreenRecord(string filename);
        void SaveScreenRecord(string filename);
        void CancelScreenRecord();
    }

    public interface IWorkstationOperations
    {
        IWorkstationEvents Events { get; }
        bool ExecuteProgram(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName, IPropertyBag a_pProperties);
        bool EndProgram(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName, IPropertyBag a_pProperties);
        bool OpenDocument(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName, IPropertyBag a_pProperties);
        bool CloseDocument(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName, IPropertyBag a_pProperties);
        bool OpenFile(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName, FileOpenType a_OpenType);
        bool CloseFile(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName, FileOpenType a_OpenType);
        bool Handout(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName);
        bool RemoveHandout(IClassRoom a_pClassRoom, IItem a_pDestination, string a_strName);
        bool LockScreen();
        bool LockScreen(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool UnlockScreen();
        bool UnlockScreen(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool LockKeyboard();
        bool LockKeyboard(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool UnlockKeyboard();
        bool UnlockKeyboard(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool LockMouse(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool LockMouse();
        bool UnlockMouse(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool UnlockMouse();
        bool Shutdown(IClassRoom a_pClassRoom, IItem a_pDestination, bool a_bAllowSave);
        bool LogOff(IClassRoom a_pClassRoom, IItem a_pDestination, bool a_bAllowSave);
        bool Reboot(IClassRoom a_pClassRoom, IItem a_pDestination, bool a_bAllowSave);
        bool ExecuteShutdownCommand(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pProperties);
        bool ExecuteLockCommand(IPropertyBag a_pProperties);
        bool GetOpenApplications(IClassRoom a_pClassroom, IItem a_pDestination);
    }

    public interface IBrowserOperations
    {
        IBrowserEvents Events { get; }
        bool OpenBrowser(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pBrowserProperties);
        bool CloseBrowser(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool OpenMasterBrowser(IClassRoom a_pClassRoom, IItem a_pDestination, IUser a_pToUser);
        bool CloseMasterBrowser(IClassRoom a_pClassRoom, IItem a_pDestination, IUser a_pToUser);
        bool BrowserCommand(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pBrowserProperties);
    }

    public interface IWebcamOperations
    {
        bool OpenWebcamHost(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pWebcamProperties);
        bool CloseWebcamHost(IClassRoom a_pClassRoom, IItem a_pDestination);
        bool OpenWebcamClient(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pWebcamProperties);
        bool CloseWebcamClient(IClassRoom a_pClassRoom, IItem a_pDestination);
        IWebcamEvents Events { get; }
    }

    public interface IMarkerOperations
    {
        IMarkerEvents Events { get; }
        bool StartMarker(IClassRoom a_pClassRoom, IUser a_pUser, IItem a_pDestination);
        bool EndMarker(IClassRoom a_pClassRoom, IUser a_pUser, IItem a_pDestination);
        void SetProperty(IClassRoom a_pClassRoom, IUser a_pUser, IItem a_pDestination, IPropertyBag a_pProperties);
    }

    public interface IPlayerOperations
    {
        IPlayerEvents Events { get; }
        bool EventCall(IClassRoom a_pClassRoom, IItem a_pDestination, TEventCall a_EventCall);
        void EventCall(TEventCall a_EventCall, ref TError a_Error, uint props);
        List<IPlayerAnnotation> GetAnnotations();
        uint GetPropertyContainer();
        void PropertyInit();
        void GetPropertyInt(TProperty a_Type, ref long a_iValue, uint props);
        void SetPropertyInt(TProperty a_Type, long a_iValue, uint props);
        void GetPropertyString(TProperty a_Type, ref string a_strValue, uint props);
        void SetPropertyAnnotation(TProperty a_Type, IPlayerAnnotation a_Annotation, uint props);
        void SetPropertyString(TProperty a_Type, string a_strValue, uint props);
        void GetGraphData(ref TGraphData a_GraphData);
        void GetStudentTrackGraphData(ref TGraphData a_GraphData);
        void GetBookmarkPosition(int bookmark, ref long position);
        void EnablePauseBookmark(long start, long end);
        void DisablePauseBookmarks();
        bool SetProperties(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pProperties);
        bool GetCMCObject(ref IExternalAudioSource cmc);
    }

    public interface IMixerOperations
    {
        IMixerEvents Events { get; }
        void SelectMixerDevice(int a_Device);
        void SelectMixerDevice(IClassRoom a_pClassRoom, IItem a_pDestination, int a_Device);
        void GetMixerDeviceVolume(int a_Device, ref float a_Volume);
        void SetMixerDeviceVolume(int a_Device, float a_Volume);
        void SetApplicationType(string appType);
        void GetSelectedMixerDevice(ref int a_Device);
        void GetDeviceName(int a_Device, ref string a_Name);
        bool IsSidetoneSupported { get; }
        void SetSidetoneMute(bool mute);
        bool GetSidetoneMute();
        void SetSidetoneVolume(float volume);
        float GetSidetoneVolume();
        string ExportDeviceAssociations();
        void ImportDeviceAssociations(string a_Associations);
        void UnMute();
    }

    public interface IFileOperations
    {
        IFileEvents Events { get; }
        void Send(IClassRoom a_Classroom, IItem a_Dest, string a_File, string a_RemotePath, object a_Tag, IPropertyBag a_Properties);
        void Get(IClassRoom a_Classroom, IItem a_Dest, string a_File, string a_RemotePath, object a_Tag);
        void Share(IClassRoom a_Classroom, IItem a_Dest, string a_Path, string a_Name, int a_AccessRights);
        void RemoveShare(IClassRoom a_Classroom, IItem a_Dest, string a_Name);
        void ListShares(IClassRoom a_Classroom, IItem a_Dest);
        void ListShareFiles(IClassRoom a_Classroom, IItem a_Dest, string a_Name);
        IFileShareItem GetLocalShare(IClassRoom a_Classroom, IItem a_Dest, string a_Name);
        void WatchFolder(IClassRoom a_Classroom, IItem a_Dest, string a_Path);
        void RemoveWatchFolder(IClassRoom a_Classroom, IItem a_Dest, string a_Path);
        void ListenFolder(IClassRoom a_Classroom, IItem a_Dest, string a_RemotePath);
        void RemoveListenFolder(IClassRoom a_Classroom, IItem a_Dest, string a_RemotePath);
    }

    public interface IStreamerOperations
    {
        void Join(IClassRoom a_pClassRoom, IItem a_pDestination, Hashtable a_pServer, Hashtable a_StreamInfo);
        void Start(IClassRoom a_pClassRoom, IItem a_pDestination, Hashtable a_pServer, Hashtable a_StreamInfo);
        void Stop(IClassRoom a_pClassRoom, IItem a_pDestination);
        void Stop(Hashtable a_pServer, Hashtable a_pStream);
        void GetServers();
        void ConfigureLocalStreamer(int a_iStreamerId);
        void SetLocalStreamerConfigFilePath(string a_Path);
        void AddServer(Hashtable a_Server);
        void RemoveServer(string a_Server);
        IStreamerEvents Events { get; }
    }

    public interface IWhiteboardOperations
    {
        void Start(IClassRoom a_pClassRoom, IItem a_pDestination);
        void Stop(IClassRoom a_pClassRoom, IItem a_pDestination);
        void Join(IClassRoom a_pClassRoom, IItem a_pDestination);
        void Leave(IClassRoom a_pClassRoom, IItem a_pDestination);
        void SetProperty(IPropertyBag a_pProperties);
        void SetProperty(IClassRoom a_pClassRoom, IItem a_pDestination, IPropertyBag a_pProperties);
        IWhiteboardEvents Events { get; }
    }

    public interface IUpdateOperations
    {
        IUpdateEvents Events { get; }
    }

    public interface IPollQueryOperations
    {
    }

    public interface IRelayOperations
    {
        IRelayEvents Events { get; }
        void CreateUser(UserType a_Type, string a_DomainPostfix);
        void CreateUser(UserType a_Type);
        void RemoveUser(IUser a_User);
        void StartUserOperation(IUser a_RelayUser);
        void EndUserOperation(IUser a_RelayUser);
    }
}
