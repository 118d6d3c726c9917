using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using CMCCommon;
using NCommon;
using STM.Enums;
using STM.Objects;

namespace STM.Events
{
    public interface IStateManagerEvents
    {
        event STMLoginStatusChanged eventLoginStatusChanged;
        event Action<IUser, bool> eventConnected;
        event Action eventDisconnected;
        event Action eventConnectionTimeout;
        event Action eventConnectionProblem;
        event Action<IVersionInfo> eventServerVersion;
        event Action eventUncombatibleVersion;
        event Action<Exception> eventInternalException;
    }

    public interface ICommonEvents
    {
        event Action<IClassRoom, StateOperation> eventClassRoomChanged;
        event Action<IClassRoom, ISession, StateOperation> eventClassRoomSessionChanged;
        event Action<IClassRoomList> eventClassRoomListReceived;
        event Action<IClassRoom, IUserList> eventUserListReceived;
        event Action<IClassRoom, ISession, IUserList> eventSessionUserListReceived;
        event Action<IUserList> eventServiceListReceived;
        event Action<IUser, IClassRoom, ISession, object, string> eventServiceObjectReceived;
        event Action<IUser, IClassRoom, object> eventClassRoomObjectReceived;
        event Action<IUser, IClassRoom, ISession, object> eventSessionObjectReceived;
        event Action<IUser, IClassRoom, object> eventUserObjectReceived;
        event Action<LicenseReply> eventLicense;

        /// <summary>
        /// Calls the handler when a state under the path (segments, "*" for any) changes.
        /// </summary>
        void HookProperty(string a_strPropertyPath, STMItemPropertyChanged a_pHandler);
    }

    public interface IRelayEvents
    {
        event Action<IUser> eventRelayUserCreated;
        event Action<IUser> eventRelayUserRemoved;
        event Action<IUser, IUser, IClassRoom, object> eventRelayUserObjectReceived;
    }

    public interface IAudioEvents
    {
        event Action<int, int> eventAudioLevelChanged;
    }

    public interface IScreenEvents
    {
        event STMScreenTransferStart eventScreenTransferStart;
        event Action<IUser> eventScreenTransferStop;
        event STMThumbnailReceiveStart eventThumbnailReceiveStart;
        event Action<IUser> eventThumbnailReceiveStop;
        event Action<IClassRoom, IUser, Bitmap> eventThumbnailReceived;
        event Action<IClassRoom, IUser, Bitmap> eventSnapshotReceived;
        event Action<string> eventScreenRecordStart;
        event Action<string> eventScreenRecordStop;
    }

    public interface IWorkstationEvents
    {
        event Action<string> eventApplicationBlocked;
        event STMLockWindowCreating eventLockWindowCreating;
        event Action eventKeyboardDriverError;
        event Action<IUser, CMCApplicationList> eventApplicationListReceived;
    }

    public interface IPlayerEvents
    {
        event Action<TAnnotationCallType, IPlayerAnnotation> eventPlayerAnnotationCallback;
        event Action<TEventCallback> eventPlayerEventCallback;
        event Action<TimelineInfo> eventPlayerTimelineInfo;
    }

    public interface IMixerEvents
    {
        event Action<object, object> eventMixerVolumeChanged;
        event Action<object, object> eventMixerSidetoneChanged;
        event Action<object, object> eventMixerAudioDeviceEventOccured;
    }

    public interface IFileEvents
    {
        event Action<FileListReceivedEventArgs> eventFileListReceived;
        event Action<ShareListReceivedEventArgs> eventShareListReceived;
        event Action<FileStartEventArgs> eventFileStartSend;
        event Action<FileStartEventArgs> eventFileStartReceive;
        event Action<FolderUpdatedEventArgs> eventFolderUpdated;
    }

    public interface IMarkerEvents
    {
        event Action eventMarkerClosed;
    }

    public interface IStreamerEvents
    {
        event Action<StreamerServer[]> eventStreamerServersReceived;
    }

    public interface IUpdateEvents
    {
        event Action<string, string> eventUpdateFileTransferStarted;
        event Action<string, string> eventUpdateFileTransferFinished;
        event Action<string, string, string> eventUpdateFileTransferError;
    }

    public interface IBrowserEvents
    {
    }

    public interface IWebcamEvents
    {
    }

    public interface IWhiteboardEvents
    {
    }

    /// <summary>
    /// All events of the state manager. They reach the host in order on the event thread,
    /// except those whose handler answers through a ref parameter and the login status,
    /// which the state manager itself follows.
    /// </summary>
    internal class AllEvents : IStateManagerEvents, ICommonEvents, IRelayEvents, IAudioEvents, IScreenEvents,
        IWorkstationEvents, IPlayerEvents, IMixerEvents, IFileEvents, IMarkerEvents, IStreamerEvents,
        IUpdateEvents, IBrowserEvents, IWebcamEvents, IWhiteboardEvents, IDisposable
    {
        /// <summary>
        /// Calls queued delegates one after the other on its own thread.
        /// </summary>
        internal class EventQueue
        {
            private readonly BlockingCollection<KeyValuePair<object, object[]>> m_pQueue = new BlockingCollection<KeyValuePair<object, object[]>>();
            private readonly Thread m_pThread;
            private int m_iPending;

            public EventQueue()
            {
                m_pThread = new Thread(Run);
                m_pThread.IsBackground = true;
                m_pThread.Name = "STM Events";
                m_pThread.Start();
            }

            public void Add(object a_pEventDelegate, object[] a_Parameters)
            {
                if (m_pQueue.IsAddingCompleted)
                    return;
                Interlocked.Increment(ref m_iPending);
                try
                {
                    m_pQueue.Add(new KeyValuePair<object, object[]>(a_pEventDelegate, a_Parameters));
                }
                catch (InvalidOperationException)
                {
                    Interlocked.Decrement(ref m_iPending);
                }
            }

            public void WaitForEmpty()
            {
                while (Thread.CurrentThread != m_pThread && Volatile.Read(ref m_iPending) > 0)
                    Thread.Sleep(10);
            }

            public void Stop()
            {
                m_pQueue.CompleteAdding();
            }

            private void Run()
            {
                foreach (KeyValuePair<object, object[]> pCall in m_pQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        ((Delegate)pCall.Key).DynamicInvoke(pCall.Value);
                    }
                    catch (Exception e)
                    {
                        Logger.LoggerClient.Log.LogError("STM", "Event handler failed: " + e);
                    }
                    Interlocked.Decrement(ref m_iPending);
                }
            }
        }

        private readonly EventQueue m_pQueue = new EventQueue();
        private readonly List<CustomEvent> m_PropertyEvents = new List<CustomEvent>();

        public EventQueue CustomEventQueue { get { return m_pQueue; } }

        private void Queue(Delegate a_pEvent, params object[] a_Parameters)
        {
            if (a_pEvent != null)
                m_pQueue.Add(a_pEvent, a_Parameters);
        }

        /// <summary>
        /// Waits until every queued event has been handled.
        /// </summary>
        public void WaitForEvents(bool a_bWait)
        {
            if (a_bWait)
                m_pQueue.WaitForEmpty();
        }

        public void Dispose()
        {
            m_pQueue.Stop();
        }

        #region Property hooks
        public void HookProperty(string a_strPropertyPath, STMItemPropertyChanged a_pHandler)
        {
            lock (m_PropertyEvents)
            {
                m_PropertyEvents.Add(new CustomEvent(a_pHandler, a_strPropertyPath, null));
            }
        }

        /// <summary>
        /// The hooks whose path matches the state path and whose item type is the item's, or any.
        /// </summary>
        public CustomEvent[] GetPropertyEvents(string a_strStatePath, Type a_ItemType)
        {
            lock (m_PropertyEvents)
            {
                return m_PropertyEvents.FindAll(e => (e.ItemType == null || e.ItemType.Equals(a_ItemType)) &&
                    PathMatches(e.Property, a_strStatePath)).ToArray();
            }
        }

        public RelayCustomEvent[] GetRelayPropertyEvents(string a_strStatePath)
        {
            return null;
        }

        private static bool PathMatches(string a_strPattern, string a_strPath)
        {
            int iPattern = 0, iPath = 0;
            int iAfter = 0;
            string strPattern, strPath;
            while (true)
            {
                strPattern = StateModify.ParsePath(a_strPattern, iPattern, ref iAfter);
                iPattern = iAfter;
                strPath = StateModify.ParsePath(a_strPath, iPath, ref iAfter);
                iPath = iAfter;
                if (strPattern == null || strPath == null)
                    return strPattern == strPath;
                if (strPattern != "*" && strPattern != strPath)
                    return false;
            }
        }
        #endregion

        #region IStateManagerEvents
        public event STMLoginStatusChanged eventLoginStatusChanged;
        public event Action<IUser, bool> eventConnected;
        public event Action eventDisconnected;
        public event Action eventConnectionTimeout;
        public event Action eventConnectionProblem;
        public event Action<IVersionInfo> eventServerVersion;
        public event Action eventUncombatibleVersion;
        public event Action<Exception> eventInternalException;

        public void RaiseLoginStatusChanged(LoginStatus a_Status)
        {
            if (eventLoginStatusChanged != null)
                eventLoginStatusChanged(a_Status);
        }

        public void RaiseConnected(IUser a_pMe, bool a_bReconnected) { Queue(eventConnected, a_pMe, a_bReconnected); }
        public void RaiseDisconnected() { Queue(eventDisconnected); }
        public void RaiseConnectionTimeout() { Queue(eventConnectionTimeout); }
        public void RaiseConnectionProblem() { Queue(eventConnectionProblem); }
        public void RaiseServerVersion(IVersionInfo a_pVersion) { Queue(eventServerVersion, a_pVersion); }
        public void RaiseUncombatibleVersion() { Queue(eventUncombatibleVersion); }
        public void RaiseInternalException(Exception a_pException) { Queue(eventInternalException, a_pException); }
        #endregion

        #region ICommonEvents
        public event Action<IClassRoom, StateOperation> eventClassRoomChanged;
        public event Action<IClassRoom, ISession, StateOperation> eventClassRoomSessionChanged;
        public event Action<IClassRoomList> eventClassRoomListReceived;
        public event Action<IClassRoom, IUserList> eventUserListReceived;
        public event Action<IClassRoom, ISession, IUserList> eventSessionUserListReceived;
        public event Action<IUserList> eventServiceListReceived;
        public event Action<IUser, IClassRoom, ISession, object, string> eventServiceObjectReceived;
        public event Action<IUser, IClassRoom, object> eventClassRoomObjectReceived;
        public event Action<IUser, IClassRoom, ISession, object> eventSessionObjectReceived;
        public event Action<IUser, IClassRoom, object> eventUserObjectReceived;
        public event Action<LicenseReply> eventLicense;

        public void RaiseClassRoomChanged(IClassRoom a_pClassRoom, StateOperation a_Operation) { Queue(eventClassRoomChanged, a_pClassRoom, a_Operation); }
        public void RaiseClassRoomSessionChanged(IClassRoom a_pClassRoom, ISession a_pSession, StateOperation a_Operation) { Queue(eventClassRoomSessionChanged, a_pClassRoom, a_pSession, a_Operation); }
        public void RaiseClassRoomListReceived(IClassRoomList a_pList) { Queue(eventClassRoomListReceived, a_pList); }
        public void RaiseUserListReceived(IClassRoom a_pClassRoom, IUserList a_pList) { Queue(eventUserListReceived, a_pClassRoom, a_pList); }
        public void RaiseSessionUserListReceived(IClassRoom a_pClassRoom, ISession a_pSession, IUserList a_pList) { Queue(eventSessionUserListReceived, a_pClassRoom, a_pSession, a_pList); }
        public void RaiseServiceListReceived(IUserList a_pList) { Queue(eventServiceListReceived, a_pList); }
        public void RaiseServiceObjectReceived(IUser a_pUser, IClassRoom a_pClassRoom, ISession a_pSession, object a_Data, string a_strService) { Queue(eventServiceObjectReceived, a_pUser, a_pClassRoom, a_pSession, a_Data, a_strService); }
        public void RaiseClassRoomObjectReceived(IUser a_pUser, IClassRoom a_pClassRoom, object a_Data) { Queue(eventClassRoomObjectReceived, a_pUser, a_pClassRoom, a_Data); }
        public void RaiseSessionObjectReceived(IUser a_pUser, IClassRoom a_pClassRoom, ISession a_pSession, object a_Data) { Queue(eventSessionObjectReceived, a_pUser, a_pClassRoom, a_pSession, a_Data); }
        public void RaiseUserObjectReceived(IUser a_pUser, IClassRoom a_pClassRoom, object a_Data) { Queue(eventUserObjectReceived, a_pUser, a_pClassRoom, a_Data); }
        public void RaiseLicenseEvent(LicenseReply a_pReply) { Queue(eventLicense, a_pReply); }
        #endregion

        #region IRelayEvents
        public event Action<IUser> eventRelayUserCreated;
        public event Action<IUser> eventRelayUserRemoved;
        public event Action<IUser, IUser, IClassRoom, object> eventRelayUserObjectReceived;

        public void RaiseRelayUserCreated(IUser a_pUser) { Queue(eventRelayUserCreated, a_pUser); }
        public void RaiseRelayUserRemoved(IUser a_pUser) { Queue(eventRelayUserRemoved, a_pUser); }
        public void RaiseRelayUserObjectReceived(IUser a_pUser, IUser a_pTarget, IClassRoom a_pClassRoom, object a_Data) { Queue(eventRelayUserObjectReceived, a_pUser, a_pTarget, a_pClassRoom, a_Data); }
        #endregion

        #region Utility events
        public event Action<int, int> eventAudioLevelChanged;
        public event STMScreenTransferStart eventScreenTransferStart;
        public event Action<IUser> eventScreenTransferStop;
        public event STMThumbnailReceiveStart eventThumbnailReceiveStart;
        public event Action<IUser> eventThumbnailReceiveStop;
        public event Action<IClassRoom, IUser, Bitmap> eventThumbnailReceived;
        public event Action<IClassRoom, IUser, Bitmap> eventSnapshotReceived;
        public event Action<string> eventScreenRecordStart;
        public event Action<string> eventScreenRecordStop;
        public event Action<string> eventApplicationBlocked;
        public event STMLockWindowCreating eventLockWindowCreating;
        public event Action eventKeyboardDriverError;
        public event Action<IUser, CMCApplicationList> eventApplicationListReceived;
        public event Action<TAnnotationCallType, IPlayerAnnotation> eventPlayerAnnotationCallback;
        public event Action<TEventCallback> eventPlayerEventCallback;
        public event Action<TimelineInfo> eventPlayerTimelineInfo;
        public event Action<object, object> eventMixerVolumeChanged;
        public event Action<object, object> eventMixerSidetoneChanged;
        public event Action<object, object> eventMixerAudioDeviceEventOccured;
        public event Action<FileListReceivedEventArgs> eventFileListReceived;
        public event Action<ShareListReceivedEventArgs> eventShareListReceived;
        public event Action<FileStartEventArgs> eventFileStartSend;
        public event Action<FileStartEventArgs> eventFileStartReceive;
        public event Action<FolderUpdatedEventArgs> eventFolderUpdated;
        public event Action eventMarkerClosed;
        public event Action<StreamerServer[]> eventStreamerServersReceived;
        public event Action<string, string> eventUpdateFileTransferStarted;
        public event Action<string, string> eventUpdateFileTransferFinished;
        public event Action<string, string, string> eventUpdateFileTransferError;

        public void RaiseAudioLevelChanged(int a_iMicLevel, int a_iSpeakerLevel) { Queue(eventAudioLevelChanged, a_iMicLevel, a_iSpeakerLevel); }

        public void RaiseScreenTransferStart(IUser a_pUser, ref ScreenTransfer.ScreenView a_pView)
        {
            if (eventScreenTransferStart != null)
                eventScreenTransferStart(a_pUser, ref a_pView);
        }

        public void RaiseScreenTransferStop(IUser a_pUser) { Queue(eventScreenTransferStop, a_pUser); }

        public void RaiseThumbnailReceiveStart(IUser a_pUser, ref int a_iWindow)
        {
            if (eventThumbnailReceiveStart != null)
                eventThumbnailReceiveStart(a_pUser, ref a_iWindow);
        }

        public void RaiseThumbnailReceiveStop(IUser a_pUser) { Queue(eventThumbnailReceiveStop, a_pUser); }
        public void RaiseThumbnailReceived(IClassRoom a_pClassRoom, IUser a_pUser, Bitmap a_pBitmap) { Queue(eventThumbnailReceived, a_pClassRoom, a_pUser, a_pBitmap); }
        public void RaiseSnapshotReceived(IClassRoom a_pClassRoom, IUser a_pUser, Bitmap a_pBitmap) { Queue(eventSnapshotReceived, a_pClassRoom, a_pUser, a_pBitmap); }
        public void RaiseScreenRecordStart(string a_strFile) { Queue(eventScreenRecordStart, a_strFile); }
        public void RaiseScreenRecordStop(string a_strFile) { Queue(eventScreenRecordStop, a_strFile); }
        public void RaiseApplicationBlocked(string a_strApplication) { Queue(eventApplicationBlocked, a_strApplication); }

        public void RaiseLockWindowCreating(ref object a_MainWindowControl)
        {
            if (eventLockWindowCreating != null)
                eventLockWindowCreating(ref a_MainWindowControl);
        }

        public void RaiseKeyboardDriverError() { Queue(eventKeyboardDriverError); }
        public void RaiseApplicationListReceived(IUser a_pUser, CMCApplicationList a_pList) { Queue(eventApplicationListReceived, a_pUser, a_pList); }
        public void RaisePlayerAnnotationCallback(TAnnotationCallType a_Type, IPlayerAnnotation a_pAnnotation) { Queue(eventPlayerAnnotationCallback, a_Type, a_pAnnotation); }
        public void RaisePlayerEventCallback(TEventCallback a_Event) { Queue(eventPlayerEventCallback, a_Event); }
        public void RaisePlayerTimelineInfo(TimelineInfo a_pInfo) { Queue(eventPlayerTimelineInfo, a_pInfo); }
        public void RaiseMixerVolumeChanged(object a_Sender, object a_Args) { Queue(eventMixerVolumeChanged, a_Sender, a_Args); }
        public void RaiseMixerSidetoneChanged(object a_Sender, object a_Args) { Queue(eventMixerSidetoneChanged, a_Sender, a_Args); }
        public void RaiseMixerAudioDeviceEventOccured(object a_Sender, object a_Args) { Queue(eventMixerAudioDeviceEventOccured, a_Sender, a_Args); }
        public void RaiseFileFileListReceived(FileListReceivedEventArgs a_pArgs) { Queue(eventFileListReceived, a_pArgs); }
        public void RaiseFileShareListReceived(ShareListReceivedEventArgs a_pArgs) { Queue(eventShareListReceived, a_pArgs); }
        public void RaiseFileStartSend(FileStartEventArgs a_pArgs) { Queue(eventFileStartSend, a_pArgs); }
        public void RaiseFileStartReceive(FileStartEventArgs a_pArgs) { Queue(eventFileStartReceive, a_pArgs); }
        public void RaiseFolderUpdated(FolderUpdatedEventArgs a_pArgs) { Queue(eventFolderUpdated, a_pArgs); }
        public void RaiseMarkerClosed() { Queue(eventMarkerClosed); }
        public void RaiseStreamerServersReceived(StreamerServer[] a_Servers) { Queue(eventStreamerServersReceived, new object[] { a_Servers }); }
        public void RaiseUpdateFileTransferStarted(string a_strSource, string a_strDestination) { Queue(eventUpdateFileTransferStarted, a_strSource, a_strDestination); }
        public void RaiseUpdateFileTransferFinished(string a_strSource, string a_strDestination) { Queue(eventUpdateFileTransferFinished, a_strSource, a_strDestination); }
        public void RaiseUpdateFileTransferError(string a_strSource, string a_strDestination, string a_strError) { Queue(eventUpdateFileTransferError, a_strSource, a_strDestination, a_strError); }
        #endregion
    }
}
