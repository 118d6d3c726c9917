// Stand-ins for the device utilities of the Camelot multimedia client (audio, screen, workstation,
// player, mixer, marker, file, streamer, whiteboard, external application, webcam) and the outside
// types they take: each call is logged with its arguments and returns the value that lets the
// calling code go on. No device is driven.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CMCCommon
{
    public static class CMCCommonDefs
    {
        public const string CMC_GROUP_ALL = "ALL";
        public const string CMC_AUDIO_VU_INTERVAL = "AudioVuInterval";
        public const string CMC_AUDIO_OUTPUT_GAIN = "AudioOutputGain";
        public const string CMC_SCREEN_IS_SERVER = "ScreenIsServer";
        public const string CMC_SCREEN_CONNECTION_IP = "ScreenConnectionIP";
        public const string CMC_BROWSER_PROP_SESSION_NAME = "BrowserSessionName";
        public const string RROBJ_PRGCTRL_PROP_PROGSTATE = "ProgramState";
        public const string RROBJ_PRGSTATE_NAME_STARTED = "Started";
        public const string RROBJ_PRGSTATE_NAME_CLOSED = "Closed";
        public const string RROBJ_DOCCTRL_PROP_DOCSTATE = "DocumentState";
        public const string RROBJ_DOCSTATE_NAME_OPENED = "Opened";
        public const string RROBJ_DOCSTATE_NAME_CLOSED = "Closed";
        public const string RROBJ_WKSCTRL_PROP_LOCKED = "Locked";
        public const string RROBJ_WKSCTRL_PROP_KEYBOARDLOCKED = "KeyboardLocked";
        public const string RROBJ_WKSCTRL_PROP_MOUSELOCKED = "MouseLocked";
        public const string RROBJ_WKSCTRL_PROP_EXITMETHOD = "ExitMethod";
        public const string RROBJ_WKSEXITMETHOD_NAME_SHUTDOWN = "Shutdown";
        public const string RROBJ_WKSEXITMETHOD_NAME_LOGOFF = "LogOff";
        public const string RROBJ_WKSEXITMETHOD_NAME_REBOOT = "Reboot";
        public const string RROBJ_WKSCTRL_PROP_EXITTYPE = "ExitType";
        public const string RROBJ_WKSEXITTYPE_NAME_ALLOWSAVE = "AllowSave";
        public const string RROBJ_WKSEXITTYPE_NAME_NOSAVE = "NoSave";
    }

    public enum etPropValueType { idtString, VALUE }

    public enum etUtilType { etutBrowser, etutBrowserMaster, eUtilTypeWebcamHost, eUtilTypeWebcamClient }

    public class CMCGroup
    {
        public CMCGroup(int a_iGroup)
        {
        }
    }

    public class CMCPropertyValue
    {
        public CMCPropertyValue(etPropValueType a_Type, string a_strValue)
        {
            Value = a_strValue;
        }

        public string Value;

        public override string ToString()
        {
            return Value;
        }
    }

    public class CMCPropertyBag
    {
        public readonly Dictionary<string, CMCPropertyValue> Properties = new Dictionary<string, CMCPropertyValue>();

        public void CCMAdd(string a_strName, CMCPropertyValue a_pValue)
        {
            Properties[a_strName] = a_pValue;
        }

        public override string ToString()
        {
            List<string> items = new List<string>();
            foreach (KeyValuePair<string, CMCPropertyValue> p in Properties)
                items.Add(p.Key + "=" + p.Value);
            return "{" + string.Join(", ", items) + "}";
        }
    }

    public class CMCUtilityInfo
    {
        public CMCUtilityInfo(int a_iUtility)
        {
        }
    }

    public class CMCUtilityInfoBag
    {
        public ArrayList m_ListOfUtilInfos = new ArrayList();

        public void CMMAdd(CMCUtilityInfo a_pInfo)
        {
            m_ListOfUtilInfos.Add(a_pInfo);
        }
    }

    [Serializable]
    public class CMCApplicationInfo
    {
        public string m_strApplicationName;
        public int m_iPID;
        public string m_strWindowHandle;
    }

    public class CMCApplicationInfoBag
    {
        public List<CMCApplicationInfo> m_list = new List<CMCApplicationInfo>();
    }

    [Serializable]
    public class CMCApplicationList
    {
        public List<CMCApplicationInfo> m_list = new List<CMCApplicationInfo>();
    }

    [Serializable]
    public class StreamerServer
    {
        public Hashtable Server;
        public string[] Sources;
        public Hashtable[] Streams;
        public Hashtable[] Files;
    }

    public interface IExternalAudioSource
    {
    }

    public interface ICMCCommon
    {
        void OnDataReceived(object a_pClassRoom, object a_pItem, object a_pUser, object a_pData, string a_strId);
        void OnError(object a_pClassRoom, object a_pItem, object a_pUser, object a_pData, string a_strId);
    }

    public interface ICMCAudio
    {
        void SetAudioProperty(string a_strAddress, object a_Name, object a_Value);
        void StartAudio(string a_strAddress);
        void ApplyAudioProperties();
        void StopAudio(string a_strAddress);
    }

    public interface ICMCScreen
    {
        void StartScreenTransfer(CMCPropertyBag a_pProperties);
        void StopScreenTransfer(CMCPropertyBag a_pProperties);
        void SetScreenTransferProperties(CMCPropertyBag a_pProperties);
        void StartThumbnailTransfer(CMCPropertyBag a_pProperties);
        void StopThumbnailTransfer(CMCPropertyBag a_pProperties);
        void GetSingleSnapshot(object a_pClassRoom, object a_pUser, uint a_iWidth, uint a_iHeight);
        void StartScreenRecording(string a_strFile);
        void SaveScreenRecording(string a_strFile);
        void CancelScreenRecording();
    }

    public interface ICMCWorkstation
    {
        void GetApplicationList(ref CMCApplicationList a_pList);
        int CMCProcessUtilPropertySet(CMCPropertyBag a_pProperties, int a_iUtility);
    }

    public interface ICMCPlayer
    {
        void CMCPlayerEventCall(NCommon.TEventCall a_EventCall, ref NCommon.TError a_Error, uint a_iProps);
        List<NCommon.IPlayerAnnotation> CMCPlayerGetAnnotations();
        uint CMCPlayerGetPropertyContainer();
        void CMCPlayerPropertyInit();
        void CMCPlayerGetPropertyInt(NCommon.TProperty a_Type, ref long a_iValue, uint a_iProps);
        void CMCPlayerSetPropertyInt(NCommon.TProperty a_Type, long a_iValue, uint a_iProps);
        void CMCPlayerGetPropertyString(NCommon.TProperty a_Type, ref string a_strValue, uint a_iProps);
        void CMCPlayerSetPropertyAnnotation(NCommon.TProperty a_Type, NCommon.IPlayerAnnotation a_Annotation, uint a_iProps);
        void CMCPlayerSetPropertyString(NCommon.TProperty a_Type, string a_strValue, uint a_iProps);
        void CMCPlayerGetGraphData(ref NCommon.TGraphData a_Data);
        void CMCPlayerGetStudenTrackGraphData(ref NCommon.TGraphData a_Data);
        void CMCGetBookmarkPosition(int a_iBookmark, ref long a_iPosition);
        void CMCEnablePauseBookmark(long a_iStart, long a_iEnd);
        void CMCDisablePauseBookmarks();
    }

    public interface ICMCMixer
    {
        void CMCSelectMixerDevice(int a_iDevice);
        void CMCGetMixerDeviceVolume(int a_iDevice, ref float a_fVolume);
        void CMCSetMixerDeviceVolume(int a_iDevice, float a_fVolume);
        void CMCSetApplicationType(string a_strType);
        void CMCGetSelectedMixerDevice(ValueType a_Device);
        void CMCGetMixerDeviceName(int a_iDevice, ref string a_strName);
        bool CMCIsSidetoneSupported { get; }
        void CMCSetSidetoneMute(bool a_bMute);
        bool CMCGetSidetoneMute();
        void CMCSetSidetoneVolume(float a_fVolume);
        float CMCGetSidetoneVolume();
        string CMCExportDeviceAssociations();
        void CMCImportDeviceAssociations(string a_strAssociations);
        void CMCMixerUnMute();
    }

    public interface ICMCMarker
    {
        int ActivateMarker(CMCClient a_pClient);
        int InactivateMarker(CMCClient a_pClient);
        void MarkerSetProperty(object a_pClassRoom, object a_Name, object a_Value);
        void MarkerRemoveProperty(object a_pClassRoom, object a_Name);
    }

    public interface ICMCFile
    {
        void SendFile(object a_pClassRoom, object a_pTo, string a_strShare, string a_strFile, string a_strIP, object a_Tag, bool a_bUnicast);
        void GetFile(object a_pClassRoom, object a_pFrom, string a_strShare, string a_strFile, string a_strIP, object a_Tag);
        void AbortTransfer(string a_strIP);
        void ListenFolder(object a_pClassRoom, object a_pPerspective, object a_pItem, string a_strArea);
        void RemoveListenFolder(object a_pClassRoom, object a_pPerspective, object a_pItem, string a_strArea);
        void WatchFolder(object a_pClassRoom, object a_pUser, string a_strFolder);
        void RemoveWatchFolder(object a_pClassRoom, object a_pUser, string a_strFolder);
        void Share(object a_pClassRoom, object a_pItem, string a_strPath, string a_strName, int a_iAccessRights);
        void RemoveShare(object a_pClassRoom, object a_pItem, string a_strName);
        void ListShares(object a_pClassRoom, object a_pItem);
        void ListShareFiles(object a_pClassRoom, object a_pItem, string a_strName);
        CMC.FileUtility.IShareItem GetLocalShare(object a_pClassRoom, object a_pItem, string a_strName);
        void CloseFileTransfer();
    }

    public interface ICMCStreamer
    {
        void StartStream(Hashtable a_pServer, Hashtable a_pStream, ref Hashtable a_pResult);
        void GetSDPAddress(Hashtable a_pServer, string a_strStream, ref string a_strSDP);
        void StopStream(Hashtable a_pServer, Hashtable a_pStream);
        void ConfigureLocalStreamer(int a_iStreamer);
        void SetLocalStreamerConfigFilePath(string a_strPath);
        void AddServer(Hashtable a_pServer);
        void RemoveServer(string a_strServer);
        void GetServers(ref ArrayList a_pServers);
        void GetStreams(Hashtable a_pServer, ref ArrayList a_pStreams);
        void GetFiles(Hashtable a_pServer, ref ArrayList a_pFiles);
        void GetServer(string a_strAddress, ref Hashtable a_pServer);
        void ShowStream(string a_strSDP);
        void HideStream(string a_strSDP);
    }

    public interface ICMCWhiteboard
    {
        void WhiteboardStart(object a_pClassRoom, object a_pItem);
        void WhiteboardStop(object a_pClassRoom, object a_pItem);
        void WhiteboardSetProperty(object a_pClassRoom, object a_pItem, object a_Name, object a_Value);
        void WhiteboardRemoveProperty(object a_pClassRoom, object a_pItem, object a_Name);
    }

    public interface ICMCExternalApplication
    {
        void ExternalAppStart(int a_iUtility, object a_pClassRoom, object a_pDestination);
        void ExternalAppStop(int a_iUtility, object a_pClassRoom, object a_pDestination);
        void ExternalAppProperties(int a_iUtility, object a_pClassRoom, object a_pDestination, Hashtable a_pProperties);
    }

    public interface ICMCWebcam
    {
    }
}

namespace NCommon
{
    public enum TError { None }
    public enum TProperty { CameCom_GroupSet }
    [Serializable]
    public enum TEventCall { Play, Pause, Stop }
    public enum TEventCallback { Played, Paused, Stopped }
    public enum TAnnotationCallType { Added, Removed }
    public interface IPlayerAnnotation
    {
    }
    public struct TGraphData
    {
    }
    public class TimelineInfo
    {
    }
}

namespace ScreenTransfer
{
    public class ScreenView
    {
    }
}

namespace Streamer
{
    public static class Properties
    {
        public const string SDP_PATH = "SdpPath";
        public const string GLOBAL_NAME = "GlobalName";
        public const string DEVICE_NAME = "DeviceName";
        public const string JOIN_CLIENT_DEVICE = "JoinClientDevice";
        public const string SERVER_CAN_PUSH = "ServerCanPush";
        public const string SERVER_CAN_JOIN = "ServerCanJoin";
        public const string SDPType = "SdpType";
    }

    public class StreamerProperties
    {
        private readonly Hashtable m_pProperties;

        public StreamerProperties(Hashtable a_pProperties)
        {
            m_pProperties = a_pProperties;
        }

        public string get_TryGetProperty(string a_strKey)
        {
            return m_pProperties[a_strKey] as string;
        }

        public string this[string a_strKey]
        {
            get { return (string)m_pProperties[a_strKey]; }
        }
    }

    namespace HttpTexts.Values
    {
        public static class Source
        {
            public const string Live = "Live";
            public const string File = "File";
        }
    }

    namespace Exceptions
    {
        public class NoSuchStreamException : Exception
        {
        }

        public class StreamNotCompleteException : Exception
        {
        }

        public class LoginException : Exception
        {
        }
    }
}

namespace CMC.FileUtility
{
    public enum FileTransferType { Send, Get }

    public interface IShareItem
    {
        string Path { get; }
        string Name { get; }
        int AccessRights { get; }
    }

    public interface IFileTransfer
    {
        object Classroom { get; }
        object Destination { get; }
        FileTransferType Type { get; }
        string IP { get; }
    }

    public delegate void FileTransferEnded(TransferEndedEventArgs a_Args);

    public interface IFileTransferEvents
    {
        event FileTransferEnded eventTransferEnded;
    }

    public class TransferEndedEventArgs : EventArgs
    {
        public IFileTransfer Transfer { get; set; }
    }
}

namespace CMC
{
    using CMCCommon;
    using NCommon;

    public class ConnectionEventArgs : EventArgs
    {
    }

    public delegate int CMCConnectionStatusChanged(ConnectionEventArgs a_Args);
    public delegate int CMCOnError();
    public delegate int CMCOnSendObject(object a_pClassRoom, object a_pSession, object a_pData, string a_strId);
    public delegate int CMCOnAudioLevel(int a_iSpeakerLevel, int a_iMicLevel);
    public delegate int CMCOnScreenTransferStop(CMCClientAddress a_Client);
    public delegate int CMCOnScreenTransferStart(CMCClientAddress a_Client, ref ScreenTransfer.ScreenView a_View);
    public delegate int CMCOnThumbnailReceiveStart(CMCClientAddress a_Client, ref int a_iWindow);
    public delegate int CMCOnThumbnailReceiveStop(CMCClientAddress a_Client);
    public delegate int CMCOnThumbnailReceived(object a_Classroom, object a_Sender, Bitmap a_Bitmap);
    public delegate int CMCOnSnapsReceived(object a_Classroom, object a_Sender, Bitmap a_Bitmap);
    public delegate int CMCOnScreenRecordingStarted(string a_strFile);
    public delegate int CMCOnScreenRecordingEnded(string a_strFile);
    public delegate int CMCOnPlayerAnnotationCallback(TAnnotationCallType a_Type, IPlayerAnnotation a_Annotation);
    public delegate int CMCOnPlayerEventCallback(TEventCallback a_Event);
    public delegate void CMCOnPlayerTimelineInfo(TimelineInfo a_Info);
    public delegate int CMCOnMixerVolumeChanged(object a_Sender, object a_Args);
    public delegate int CMCOnMixerSidetoneChanged(object a_Sender, object a_Args);
    public delegate int CMCOnMixerAudioDeviceEventOccured(object a_Sender, object a_Args);
    public delegate int CMCOnFileUtilFolderShare(FileUtility.IShareItem a_Share, bool a_bRemoved);
    public delegate int CMCOnFileUtilFileListReceived(object a_Classroom, object a_Client, string a_strPath, FileInfo[] a_Files, bool a_bIsShare);
    public delegate int CMCOnFileUtilShareListReceived(object a_Classroom, object a_Client, FileUtility.IShareItem[] a_Shares);
    public delegate int CMCOnFileUtilStartTransfer(FileUtility.IFileTransfer a_Transfer);
    public delegate int CMCOnFileUtilFolderUpdated(object a_Classroom, object a_Sender, string a_strPath, bool a_bIsShare);
    public delegate int CMCOnApplicationBlocked(string a_strApplication);
    public delegate int CMCOnApplicationStarted(CMCClientAddress a_Client, CMCApplicationInfo a_Info);
    public delegate int CMCOnApplicationClosed(CMCClientAddress a_Client, CMCApplicationInfo a_Info);
    public delegate int CMCOnDocumentClosed(CMCClientAddress a_Client, string a_strDocument);
    public delegate int CMCOnMarkerClosed();
    public delegate int CMCOnWhiteboardClosed(object a_pClassRoom, object a_pSession);
    public delegate void LicenseEventHandler(EventArgs a_Args);
    public delegate int CMCOnApplicationListArrived(CMCClientAddress a_From, CMCApplicationInfoBag a_List);
    public delegate int CMCOnLockWindowCreating(ref object a_MainWindowControl);
    public delegate void DelegateUpdateFileTransferStarted(string a_strSource, string a_strDestination);
    public delegate void DelegateUpdateFileTransferFinished(string a_strSource, string a_strDestination);
    public delegate void DelegateUpdateFileTransferError(string a_strSource, string a_strDestination, string a_strError);
    public delegate void DelegateKeyboardBlockerDriverError();

    public partial class CMCMultimediaClient : IExternalAudioSource, ICMCCommon, ICMCAudio, ICMCScreen, ICMCWorkstation,
        ICMCPlayer, ICMCMixer, ICMCMarker, ICMCFile, ICMCStreamer, ICMCWhiteboard, ICMCExternalApplication, ICMCWebcam
    {
        public CMCConnectionStatusChanged m_eConnectionStatusChanged;
        public CMCOnError m_eError;
        public CMCOnSendObject m_eSendObject;
        public CMCOnAudioLevel m_eAudioLevel;
        public CMCOnScreenTransferStop m_eScreenTransferStop;
        public CMCOnScreenTransferStart m_eScreenTransferStart;
        public CMCOnThumbnailReceiveStart m_eThumbnailReceive;
        public CMCOnThumbnailReceiveStop m_eThumbnailStop;
        public CMCOnThumbnailReceived m_eThumbnailReceived;
        public CMCOnSnapsReceived m_eSnapsReceived;
        public CMCOnScreenRecordingStarted m_eScreenRecordingStarted;
        public CMCOnScreenRecordingEnded m_eScreenRecordingEnded;
        public CMCOnPlayerAnnotationCallback m_ePlayerAnnotationCallback;
        public CMCOnPlayerEventCallback m_ePlayerEventCallback;
        public CMCOnPlayerTimelineInfo m_ePlayerTimelineInfo;
        public CMCOnMixerVolumeChanged m_eMixerVolumeChanged;
        public CMCOnMixerSidetoneChanged m_eMixerSidetoneChanged;
        public CMCOnMixerAudioDeviceEventOccured m_eMixerAudioDeviceEventOccured;
        public CMCOnFileUtilFolderShare m_eFileUtilFolderShare;
        public CMCOnFileUtilFileListReceived m_eFileUtilFileListReceived;
        public CMCOnFileUtilShareListReceived m_eFileUtilShareListReceived;
        public CMCOnFileUtilStartTransfer m_eFileUtilStartTransfer;
        public CMCOnFileUtilFolderUpdated m_eFileUtilFolderUpdated;
        public CMCOnApplicationBlocked m_eApplicationBlocked;
        public CMCOnApplicationStarted m_eApplicationStarted;
        public CMCOnApplicationClosed m_eApplicationClosed;
        public CMCOnDocumentClosed m_eDocumentClosed;
        public CMCOnMarkerClosed m_eMarkerClosed;
        public CMCOnWhiteboardClosed m_eWhiteboardClosed;
        public LicenseEventHandler m_eLicenseEvent;
        public CMCOnApplicationListArrived m_eApplicationListArrived;
        public CMCOnLockWindowCreating m_eLockWindowCreating;
        public DelegateUpdateFileTransferStarted m_eUpdateTransferStarted;
        public DelegateUpdateFileTransferFinished m_eUpdateTransferFinished;
        public DelegateUpdateFileTransferError m_eUpdateTransferError;
        public DelegateKeyboardBlockerDriverError m_eKeyboardDriverError;

        public ICMCCommon CommonInterface { get { return this; } }
        public ICMCAudio AudioInterface { get { return this; } }
        public ICMCScreen ScreenInterface { get { return this; } }
        public ICMCWorkstation WorkstationInterface { get { return this; } }
        public ICMCPlayer PlayerInterface { get { return this; } }
        public ICMCMixer MixerInterface { get { return this; } }
        public ICMCMarker MarkerInterface { get { return this; } }
        public ICMCFile FileInterface { get { return this; } }
        public ICMCStreamer StreamerInterface { get { return this; } }
        public ICMCWhiteboard WhiteboardInterface { get { return this; } }
        public ICMCExternalApplication ExtAppInterface { get { return this; } }
        public ICMCWebcam WebcamInterface { get { return this; } }

        private static void Call(string a_strMethod, params object[] a_Args)
        {
            Logger.LoggerClient.Log.LogInformation("CMC", a_strMethod + "(" + string.Join(", ", Array.ConvertAll(a_Args, Text)) + ")");
        }

        private static string Text(object a_Arg)
        {
            IDictionary pTable = a_Arg as IDictionary;
            if (pTable == null)
                return a_Arg == null ? "null" : a_Arg.ToString();
            List<string> items = new List<string>();
            foreach (DictionaryEntry p in pTable)
                items.Add(p.Key + "=" + Text(p.Value));
            return "{" + string.Join(", ", items) + "}";
        }

        public void InitUtility(Form a_Form, CMCUtilityInfoBag a_pUtilities) { Call("InitUtility", a_Form, a_pUtilities); }
        public void ResetUtility(CMCUtilityInfoBag a_pUtilities) { Call("ResetUtility", a_pUtilities); }
        public void ReleaseUtility(CMCUtilityInfoBag a_pUtilities) { Call("ReleaseUtility", a_pUtilities); }

        public void OnDataReceived(object a_pClassRoom, object a_pItem, object a_pUser, object a_pData, string a_strId) { Call("Common.OnDataReceived", a_pClassRoom, a_pItem, a_pUser, a_pData, a_strId); }
        public void OnError(object a_pClassRoom, object a_pItem, object a_pUser, object a_pData, string a_strId) { Call("Common.OnError", a_pClassRoom, a_pItem, a_pUser, a_pData, a_strId); }

        public void SetAudioProperty(string a_strAddress, object a_Name, object a_Value) { Call("Audio.SetAudioProperty", a_strAddress, a_Name, a_Value); }
        public void StartAudio(string a_strAddress) { Call("Audio.StartAudio", a_strAddress); }
        public void ApplyAudioProperties() { Call("Audio.ApplyAudioProperties"); }
        public void StopAudio(string a_strAddress) { Call("Audio.StopAudio", a_strAddress); }

        public void StartScreenTransfer(CMCPropertyBag a_pProperties) { Call("Screen.StartScreenTransfer", a_pProperties); }
        public void StopScreenTransfer(CMCPropertyBag a_pProperties) { Call("Screen.StopScreenTransfer", a_pProperties); }
        public void SetScreenTransferProperties(CMCPropertyBag a_pProperties) { Call("Screen.SetScreenTransferProperties", a_pProperties); }
        public void StartThumbnailTransfer(CMCPropertyBag a_pProperties) { Call("Screen.StartThumbnailTransfer", a_pProperties); }
        public void StopThumbnailTransfer(CMCPropertyBag a_pProperties) { Call("Screen.StopThumbnailTransfer", a_pProperties); }
        public void GetSingleSnapshot(object a_pClassRoom, object a_pUser, uint a_iWidth, uint a_iHeight) { Call("Screen.GetSingleSnapshot", a_pClassRoom, a_pUser, a_iWidth, a_iHeight); }
        public void StartScreenRecording(string a_strFile) { Call("Screen.StartScreenRecording", a_strFile); }
        public void SaveScreenRecording(string a_strFile) { Call("Screen.SaveScreenRecording", a_strFile); }
        public void CancelScreenRecording() { Call("Screen.CancelScreenRecording"); }

        public void GetApplicationList(ref CMCApplicationList a_pList) { Call("Workstation.GetApplicationList"); a_pList = new CMCApplicationList(); }
        public int CMCProcessUtilPropertySet(CMCPropertyBag a_pProperties, int a_iUtility) { Call("Workstation.CMCProcessUtilPropertySet", a_pProperties, a_iUtility); return 0; }

        public void CMCPlayerEventCall(TEventCall a_EventCall, ref TError a_Error, uint a_iProps) { Call("Player.CMCPlayerEventCall", a_EventCall, a_iProps); }
        public List<IPlayerAnnotation> CMCPlayerGetAnnotations() { Call("Player.CMCPlayerGetAnnotations"); return new List<IPlayerAnnotation>(); }
        public uint CMCPlayerGetPropertyContainer() { Call("Player.CMCPlayerGetPropertyContainer"); return 0; }
        public void CMCPlayerPropertyInit() { Call("Player.CMCPlayerPropertyInit"); }
        public void CMCPlayerGetPropertyInt(TProperty a_Type, ref long a_iValue, uint a_iProps) { Call("Player.CMCPlayerGetPropertyInt", a_Type, a_iProps); }
        public void CMCPlayerSetPropertyInt(TProperty a_Type, long a_iValue, uint a_iProps) { Call("Player.CMCPlayerSetPropertyInt", a_Type, a_iValue, a_iProps); }
        public void CMCPlayerGetPropertyString(TProperty a_Type, ref string a_strValue, uint a_iProps) { Call("Player.CMCPlayerGetPropertyString", a_Type, a_iProps); }
        public void CMCPlayerSetPropertyAnnotation(TProperty a_Type, IPlayerAnnotation a_Annotation, uint a_iProps) { Call("Player.CMCPlayerSetPropertyAnnotation", a_Type, a_Annotation, a_iProps); }
        public void CMCPlayerSetPropertyString(TProperty a_Type, string a_strValue, uint a_iProps) { Call("Player.CMCPlayerSetPropertyString", a_Type, a_strValue, a_iProps); }
        public void CMCPlayerGetGraphData(ref TGraphData a_Data) { Call("Player.CMCPlayerGetGraphData"); }
        public void CMCPlayerGetStudenTrackGraphData(ref TGraphData a_Data) { Call("Player.CMCPlayerGetStudenTrackGraphData"); }
        public void CMCGetBookmarkPosition(int a_iBookmark, ref long a_iPosition) { Call("Player.CMCGetBookmarkPosition", a_iBookmark); }
        public void CMCEnablePauseBookmark(long a_iStart, long a_iEnd) { Call("Player.CMCEnablePauseBookmark", a_iStart, a_iEnd); }
        public void CMCDisablePauseBookmarks() { Call("Player.CMCDisablePauseBookmarks"); }

        public void CMCSelectMixerDevice(int a_iDevice) { Call("Mixer.CMCSelectMixerDevice", a_iDevice); }
        public void CMCGetMixerDeviceVolume(int a_iDevice, ref float a_fVolume) { Call("Mixer.CMCGetMixerDeviceVolume", a_iDevice); }
        public void CMCSetMixerDeviceVolume(int a_iDevice, float a_fVolume) { Call("Mixer.CMCSetMixerDeviceVolume", a_iDevice, a_fVolume); }
        public void CMCSetApplicationType(string a_strType) { Call("Mixer.CMCSetApplicationType", a_strType); }
        public void CMCGetSelectedMixerDevice(ValueType a_Device) { Call("Mixer.CMCGetSelectedMixerDevice", a_Device); }
        public void CMCGetMixerDeviceName(int a_iDevice, ref string a_strName) { Call("Mixer.CMCGetMixerDeviceName", a_iDevice); }
        public bool CMCIsSidetoneSupported { get { Call("Mixer.CMCIsSidetoneSupported"); return false; } }
        public void CMCSetSidetoneMute(bool a_bMute) { Call("Mixer.CMCSetSidetoneMute", a_bMute); }
        public bool CMCGetSidetoneMute() { Call("Mixer.CMCGetSidetoneMute"); return false; }
        public void CMCSetSidetoneVolume(float a_fVolume) { Call("Mixer.CMCSetSidetoneVolume", a_fVolume); }
        public float CMCGetSidetoneVolume() { Call("Mixer.CMCGetSidetoneVolume"); return 0; }
        public string CMCExportDeviceAssociations() { Call("Mixer.CMCExportDeviceAssociations"); return ""; }
        public void CMCImportDeviceAssociations(string a_strAssociations) { Call("Mixer.CMCImportDeviceAssociations", a_strAssociations); }
        public void CMCMixerUnMute() { Call("Mixer.CMCMixerUnMute"); }

        public int ActivateMarker(CMCClient a_pClient) { Call("Marker.ActivateMarker", a_pClient); return 1; }
        public int InactivateMarker(CMCClient a_pClient) { Call("Marker.InactivateMarker", a_pClient); return 1; }
        public void MarkerSetProperty(object a_pClassRoom, object a_Name, object a_Value) { Call("Marker.MarkerSetProperty", a_pClassRoom, a_Name, a_Value); }
        public void MarkerRemoveProperty(object a_pClassRoom, object a_Name) { Call("Marker.MarkerRemoveProperty", a_pClassRoom, a_Name); }

        public void SendFile(object a_pClassRoom, object a_pTo, string a_strShare, string a_strFile, string a_strIP, object a_Tag, bool a_bUnicast) { Call("File.SendFile", a_pClassRoom, a_pTo, a_strShare, a_strFile, a_strIP, a_Tag, a_bUnicast); }
        public void GetFile(object a_pClassRoom, object a_pFrom, string a_strShare, string a_strFile, string a_strIP, object a_Tag) { Call("File.GetFile", a_pClassRoom, a_pFrom, a_strShare, a_strFile, a_strIP, a_Tag); }
        public void AbortTransfer(string a_strIP) { Call("File.AbortTransfer", a_strIP); }
        public void ListenFolder(object a_pClassRoom, object a_pPerspective, object a_pItem, string a_strArea) { Call("File.ListenFolder", a_pClassRoom, a_pPerspective, a_pItem, a_strArea); }
        public void RemoveListenFolder(object a_pClassRoom, object a_pPerspective, object a_pItem, string a_strArea) { Call("File.RemoveListenFolder", a_pClassRoom, a_pPerspective, a_pItem, a_strArea); }
        public void WatchFolder(object a_pClassRoom, object a_pUser, string a_strFolder) { Call("File.WatchFolder", a_pClassRoom, a_pUser, a_strFolder); }
        public void RemoveWatchFolder(object a_pClassRoom, object a_pUser, string a_strFolder) { Call("File.RemoveWatchFolder", a_pClassRoom, a_pUser, a_strFolder); }
        public void Share(object a_pClassRoom, object a_pItem, string a_strPath, string a_strName, int a_iAccessRights) { Call("File.Share", a_pClassRoom, a_pItem, a_strPath, a_strName, a_iAccessRights); }
        public void RemoveShare(object a_pClassRoom, object a_pItem, string a_strName) { Call("File.RemoveShare", a_pClassRoom, a_pItem, a_strName); }
        public void ListShares(object a_pClassRoom, object a_pItem) { Call("File.ListShares", a_pClassRoom, a_pItem); }
        public void ListShareFiles(object a_pClassRoom, object a_pItem, string a_strName) { Call("File.ListShareFiles", a_pClassRoom, a_pItem, a_strName); }
        public FileUtility.IShareItem GetLocalShare(object a_pClassRoom, object a_pItem, string a_strName) { Call("File.GetLocalShare", a_pClassRoom, a_pItem, a_strName); return null; }
        public void CloseFileTransfer() { Call("File.CloseFileTransfer"); }

        public void StartStream(Hashtable a_pServer, Hashtable a_pStream, ref Hashtable a_pResult) { Call("Streamer.StartStream", a_pServer, a_pStream); a_pResult = a_pStream; }
        public void GetSDPAddress(Hashtable a_pServer, string a_strStream, ref string a_strSDP) { Call("Streamer.GetSDPAddress", a_pServer, a_strStream); a_strSDP = a_strStream + ".sdp"; }
        public void StopStream(Hashtable a_pServer, Hashtable a_pStream) { Call("Streamer.StopStream", a_pServer, a_pStream); }
        public void ConfigureLocalStreamer(int a_iStreamer) { Call("Streamer.ConfigureLocalStreamer", a_iStreamer); }
        public void SetLocalStreamerConfigFilePath(string a_strPath) { Call("Streamer.SetLocalStreamerConfigFilePath", a_strPath); }
        public void AddServer(Hashtable a_pServer) { Call("Streamer.AddServer", a_pServer); }
        public void RemoveServer(string a_strServer) { Call("Streamer.RemoveServer", a_strServer); }
        public void GetServers(ref ArrayList a_pServers) { Call("Streamer.GetServers"); a_pServers = new ArrayList(); }
        public void GetStreams(Hashtable a_pServer, ref ArrayList a_pStreams) { Call("Streamer.GetStreams", a_pServer); a_pStreams = new ArrayList(); }
        public void GetFiles(Hashtable a_pServer, ref ArrayList a_pFiles) { Call("Streamer.GetFiles", a_pServer); a_pFiles = new ArrayList(); }
        public void GetServer(string a_strAddress, ref Hashtable a_pServer) { Call("Streamer.GetServer", a_strAddress); a_pServer = new Hashtable(); }
        public void ShowStream(string a_strSDP) { Call("Streamer.ShowStream", a_strSDP); }
        public void HideStream(string a_strSDP) { Call("Streamer.HideStream", a_strSDP); }

        public void WhiteboardStart(object a_pClassRoom, object a_pItem) { Call("Whiteboard.WhiteboardStart", a_pClassRoom, a_pItem); }
        public void WhiteboardStop(object a_pClassRoom, object a_pItem) { Call("Whiteboard.WhiteboardStop", a_pClassRoom, a_pItem); }
        public void WhiteboardSetProperty(object a_pClassRoom, object a_pItem, object a_Name, object a_Value) { Call("Whiteboard.WhiteboardSetProperty", a_pClassRoom, a_pItem, a_Name, a_Value); }
        public void WhiteboardRemoveProperty(object a_pClassRoom, object a_pItem, object a_Name) { Call("Whiteboard.WhiteboardRemoveProperty", a_pClassRoom, a_pItem, a_Name); }

        public void ExternalAppStart(int a_iUtility, object a_pClassRoom, object a_pDestination) { Call("ExtApp.ExternalAppStart", a_iUtility, a_pClassRoom, a_pDestination); }
        public void ExternalAppStop(int a_iUtility, object a_pClassRoom, object a_pDestination) { Call("ExtApp.ExternalAppStop", a_iUtility, a_pClassRoom, a_pDestination); }
        public void ExternalAppProperties(int a_iUtility, object a_pClassRoom, object a_pDestination, Hashtable a_pProperties) { Call("ExtApp.ExternalAppProperties", a_iUtility, a_pClassRoom, a_pDestination, a_pProperties); }
    }
}
